/*
 * Tests the room's girlfriend features by running the real frame loop. Each test starts the game,
 * or uses StartWithGirlfriend to put a saved girlfriend in the room. It then fakes taps, long
 * presses and button clicks, and polls with Engine.RunUntil until the expected state appears or a
 * frame limit runs out. The helpers look up scene objects by name, tag or type each time they are
 * read, so they still work after ReloadRoom rebuilds the scene. A talk goes in a fixed order:
 * TalkToHer, then Answer, then EndTalk. Each step waits on VIDE_Data.nodeData or on the answer
 * button's state before it acts.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Lean.Touch;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The Room's girlfriend part as the start builds it: dressing up, the girlfriend, her dialogues and her walks.</summary>
public class GirlTests : GameTest
{
    /// <summary>
    /// This is found by name on every read, so after a reload it returns the new room's player and
    /// not a destroyed one.
    /// </summary>
    private static GameObject Player { get { return GameObject.Find("Player"); } }

    private static ViewMenu Menu { get { return Object.FindObjectOfType<ViewMenu>(); } }

    /// <summary>
    /// Transform.Find returns null for an unknown path, so a wrong cloth name throws here and fails
    /// the test.
    /// </summary>
    private static GameObject Cloth(string name) { return Player.transform.Find("Clothes/" + name).gameObject; }

    private static Button MenuButton(string name) { return Menu.charcterCustomizePanel.transform.Find(name).GetComponent<Button>(); }

    /// <summary>Holds a finger on the player for 20 frames, then waits for the outfit menu (after the camera's move).</summary>
    private static void LongPressPlayer()
    {
        // The press aims one unit above the player's position, projected to the screen through the
        // main camera.
        var finger = new LeanFinger { ScreenPosition = Camera.main.WorldToScreenPoint(Player.transform.position + Vector3.up) };
        LeanTouch.OnFingerDown(finger);
        // The 20 frames between down and up are the hold itself.
        Engine.RunFrames(20);
        LeanTouch.OnFingerUp(finger);
        // This allows up to 120 frames for the menu to open after the camera moves. RunUntil gives
        // false on timeout, which fails the assert.
        Assert.True(Engine.RunUntil(() => Menu.charcterCustomizePanel.activeSelf, 120));
    }

    /// <summary>
    /// FindObjectOfType gives null when she is absent, so reading this before she exists throws.
    /// </summary>
    private static GameObject Girl { get { return Object.FindObjectOfType<BabeBehaviour>().gameObject; } }

    private static DialogViewPresenter Dialogues { get { return Object.FindObjectOfType<DialogViewPresenter>(); } }

    /// <summary>The answer button of the current node's player comment (the options run in reverse order).</summary>
    private static Button Option(int comment)
    {
        Transform options = Dialogues.options;
        // The index is reversed. For example, with three option children, comment 0 maps to child
        // 2 and comment 2 maps to child 0.
        return options.GetChild(options.childCount - 1 - comment).GetComponent<Button>();
    }

    /// <summary>Starts with a girlfriend in the room (and the items given): her magazines claimed, her reward saved, the room loaded again.</summary>
    private static void StartWithGirlfriend(params (string name, Vector3 position)[] items)
    {
        // The rewards go into the live model after the first load. The reload at the end is what
        // builds the room with them.
        StartGame();
        Model.collectionClaimed.Add("items_magazines1");
        // She is saved at (-3, 0, -3), the spawn point the walking test later checks she stays on.
        Model.saveReward.Add(new SaveReward("girlfriend1", new Vector3(-3f, 0f, -3f), Vector3.zero, Vector3.one));
        foreach ((string name, Vector3 position) in items) Model.saveReward.Add(new SaveReward(name, position, Vector3.zero, Vector3.one));
        ReloadRoom();
    }

    private static void ReloadRoom()
    {
        // The old menu is kept so the wait needs it destroyed (Unity's bool check turns false) and
        // a new one found. The old scene's menu therefore can't satisfy the condition.
        ViewMenu old = Menu;
        MainRoot.Instance.ReloadScene();
        Assert.True(Engine.RunUntil(() => !old && Menu != null, 300));
        // Fifteen more frames run before the caller uses the new room.
        Engine.RunFrames(15);
    }

    /// <summary>Taps her; the player walks up, the camera turns to them, and she speaks first.</summary>
    private static void TalkToHer()
    {
        // The tap lands one unit above her position and goes through GameTest.Tap, which uses the
        // main camera.
        Tap(Girl.transform.position + Vector3.up);
        // The talk counts as started once nodeData is set, which BeginDialogue does through GoTo.
        // Up to 600 frames are allowed for the walk up to her.
        Assert.True(Engine.RunUntil(() => VIDE_Data.nodeData != null, 600));
    }

    /// <summary>Waits for the answers and picks one.</summary>
    private static void Answer(int comment)
    {
        // The button is fetched before the wait. The wait also needs a player node, because Next
        // reads selectedOption only on player nodes.
        Button option = Option(comment);
        Assert.True(Engine.RunUntil(() => option.gameObject.activeSelf && option.interactable && VIDE_Data.nodeData.currentIsPlayer, 600));
        option.onClick.Invoke();
    }

    /// <summary>Waits for her last line and its End button, and ends the talk.</summary>
    private static void EndTalk()
    {
        Button end = Option(0);
        // End is the last child, the same slot as comment 0. The wait checks its label as well as
        // its visibility.
        Assert.True(Engine.RunUntil(() => end.gameObject.activeSelf && end.interactable && end.GetComponentInChildren<Text>().text == "End", 600));
        end.onClick.Invoke();
        // The room state going back to nothing marks the talk as fully closed.
        Assert.True(Engine.RunUntil(() => ServiceShareData.roomState == RoomState.nothing, 120));
    }

    private static Image Icon { get { return GameObject.FindGameObjectWithTag("GirlNotification").GetComponent<Image>(); } }

    private static void Claim(string collection)
    {
        MainRoot.Instance.CollectionClaimed(ServiceXml.Instance.GetCollectionById(collection));
    }

    /// <summary>
    /// This is the distance in the ground plane with height ignored. For example, (0,5,0) and
    /// (3,0,4) are 5 apart.
    /// </summary>
    private static float Flat(Vector3 a, Vector3 b) { return Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z)); }

    [Fact]
    public void ALongPressOnThePlayerOpensTheOutfitsWhoseArrowsGoThroughOwnedClothesAndConfirmSavesThem()
    {
        StartGame();
        // Owning the pirate collection adds exactly one hat beside the empty one, so the arrow
        // states below are fully known.
        Model.collectionClaimed.Add("items_pirate");
        Engine.RunFrames(15);

        LongPressPlayer();
        Assert.Equal(RoomState.character, ServiceShareData.roomState);
        Assert.True(Cloth("empty_headwear").activeSelf);
        // At the start the empty hat is worn and the right arrow is disabled.
        Assert.False(MenuButton("hatRight").interactable);

        MenuButton("hatLeft").onClick.Invoke();
        Assert.True(Cloth("items_pirate_hat_headwear").activeSelf);
        Assert.False(Cloth("empty_headwear").activeSelf);
        // One left step reaches the pirate hat. The left arrow then disables, because no further
        // owned hat exists.
        Assert.False(MenuButton("hatLeft").interactable);

        // "ConfrimBtn" is the button's name in the scene.
        MenuButton("ConfrimBtn").onClick.Invoke();
        Assert.Equal("items_pirate_hat_headwear", Model.headWear);
        Assert.False(Menu.charcterCustomizePanel.activeSelf);
        Assert.True(Engine.RunUntil(() => ServiceShareData.roomState == RoomState.nothing, 120));
    }

    [Fact]
    public void ATapOnHerStartsADialogueWhoseAnswerMovesAndSavesHerLoveAndWhoseEndCountsTheConversation()
    {
        StartWithGirlfriend();
        Quest talk = ServiceXml.Instance.GetQuests().First(q => q.valueName == ServiceShareData.QUEST_GIRLFRIEND_CONVERSATION);
        // This is a copy of the XML quest with current left unset. The 1 asserted later is
        // therefore the talk's own count.
        Model.currentQuests.Add(new Quest { id = talk.id, valueName = talk.valueName, level = talk.level, goal = talk.goal });
        // A level of 68 selects a medium dialogue, checked by the two asserts after the talk
        // starts.
        Model.lovelevel = 68;

        TalkToHer();
        Assert.True(Menu.dialoguePanel.activeSelf);
        Assert.Equal(RoomState.dialogues, ServiceShareData.roomState);
        Assert.StartsWith("babe1_medium_", ServiceVIDE.Instance.assign.assignedDialogue);
        Assert.DoesNotContain("default", ServiceVIDE.Instance.assign.assignedDialogue);

        Answer(0);
        // Answer 0 raises her love from 68 to 73.
        Assert.Equal(73, Model.lovelevel);
        EndTalk();
        Assert.False(Menu.dialoguePanel.activeSelf);
        Assert.Equal(1, Model.currentQuests.Last().current);
        Assert.Equal(1, Model.achievements.First(a => a.id == "achbestgirlconversation").steps);
        Assert.Equal(0, Model.achievements.First(a => a.id == "achworstgirlconversation").steps);
        Assert.Equal(1, Model.finishedDialoguesCount);
        // timeFromLastDialogue holds DateTime ticks. The check is that it was set within the last
        // minute.
        Assert.True(DateTime.Now.Ticks - Model.timeFromLastDialogue < TimeSpan.FromMinutes(1).Ticks);
    }

    [Fact]
    public void CancelPutsTheSavedOutfitBackAndAfterTheMenuIsReenabledOneClickIsOneStep()
    {
        StartGame();
        Engine.RunFrames(15);
        GameObject torso = Player.transform.Find("Body/torso").gameObject;
        Assert.False(torso.activeSelf);

        LongPressPlayer();
        MenuButton("outerRight").onClick.Invoke();
        Assert.True(Cloth("empty_outerwear").activeSelf);
        Assert.True(torso.activeSelf);
        MenuButton("CancelBtn").onClick.Invoke();
        Assert.Equal("items_clothingtorso_tshirt_outerwear", Model.outerWear);
        Assert.True(Cloth("items_clothingtorso_tshirt_outerwear").activeSelf);
        Assert.False(Cloth("empty_outerwear").activeSelf);
        Assert.False(torso.activeSelf);
        Assert.True(Engine.RunUntil(() => ServiceShareData.roomState == RoomState.nothing, 120));

        // The tutorials switch the menu off and on again; the arrows still step one cloth a click.
        CustomizerPlayer customizer = Player.GetComponent<CustomizerPlayer>();
        customizer.enabled = false;
        customizer.enabled = true;
        Model.collectionClaimed.Add("items_pirate");
        Model.collectionClaimed.Add("items_spy");
        LongPressPlayer();
        MenuButton("hatLeft").onClick.Invoke();
        Assert.True(Cloth("items_spy_glasses_headwear").activeSelf);
        Assert.False(Cloth("items_pirate_hat_headwear").activeSelf);
        Assert.True(MenuButton("hatLeft").interactable);
    }

    [Fact]
    public void ClaimingAMagazineCollectionBringsTheGirlfriendInOnceTheClaimIsClosedAndSavesHer()
    {
        StartGame();
        Engine.RunFrames(15);
        GameObject claim = SceneKit.Get<GameObject>(Object.FindObjectOfType<PresenterGirl>(), "panelCollectionClaim");
        Claim("items_magazines1");
        Engine.RunFrames(10);
        Assert.Null(Object.FindObjectOfType<BabeBehaviour>());

        claim.SetActive(true);
        Engine.RunFrames(5);
        claim.SetActive(false);
        Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<BabeBehaviour>() != null, 30));
        Assert.Equal(RoomState.cutscene, ServiceShareData.roomState);
        Assert.True(Engine.RunUntil(() => ServiceShareData.roomState == RoomState.nothing, 300));
        Assert.Equal("girlfriend1(Clone)", Girl.name);
        Assert.Single(Model.saveReward, r => r.GetName.StartsWith("girlfriend"));
        Assert.Equal("girlfriend1", Model.saveReward.Last().GetName);

        // The next visit of the room puts her back from the save, and only her.
        ReloadRoom();
        Assert.Single(Object.FindObjectsOfType<BabeBehaviour>());
        Assert.Equal("girlfriend1", Girl.name);
        Assert.Single(Model.saveReward, r => r.GetName.StartsWith("girlfriend"));
    }

    [Fact]
    public void HerLoveStaysWithin0And100AndTheWorstConversationIsCounted()
    {
        StartWithGirlfriend();
        // Starting at 98, answer 0 would pass 100, so the test expects the level capped at 100.
        Model.lovelevel = 98;
        TalkToHer();
        Assert.Equal("babe1_high_1", ServiceVIDE.Instance.assign.assignedDialogue);
        Answer(0);
        // Two frames pass before the Animator flag is read.
        Engine.RunFrames(2);
        Assert.Equal(100, Model.lovelevel);
        Assert.True(Girl.GetComponent<Animator>().GetBool("LoveAnimationHigh"));
        EndTalk();

        // Moving the last talk 21 minutes back puts it past the cooldown, which the next test
        // shows at 19 to 20 minutes right after a talk.
        Model.timeFromLastDialogue -= TimeSpan.FromMinutes(21).Ticks;
        // Starting at 3, answer 1 would go below 0, so the expected level is 0 and the
        // worst-conversation achievement gains a step.
        Model.lovelevel = 3;
        TalkToHer();
        Assert.Equal("babe1_low_1", ServiceVIDE.Instance.assign.assignedDialogue);
        Answer(1);
        Engine.RunFrames(2);
        Assert.Equal(0, Model.lovelevel);
        Assert.True(Girl.GetComponent<Animator>().GetBool("LoveAnimationLow"));
        EndTalk();
        Assert.Equal(1, Model.achievements.First(a => a.id == "achworstgirlconversation").steps);
    }

    [Fact]
    public void WithinTheCooldownOnlyAShortTalkIsPickedAndAfterItADialogueAlreadyDoneIsNotRepeated()
    {
        StartWithGirlfriend();
        TalkToHer();
        string first = ServiceVIDE.Instance.assign.assignedDialogue;
        Answer(0);
        EndTalk();
        long lastTalk = Model.timeFromLastDialogue;

        TalkToHer();
        Assert.Equal("babe1_medium_default_1", ServiceVIDE.Instance.assign.assignedDialogue);
        // The cooldown text reads minutes:seconds, with 19 or 20 minutes left just after a full
        // talk.
        Assert.Matches(new Regex(@"^(19|20):\d\d$"), SceneKit.Get<TMPro.TextMeshProUGUI>(Dialogues, "cooldownTimer").text);
        EndTalk();
        // The short talk leaves the last-talk time unchanged, yet the next line shows it still
        // counts as a finished dialogue.
        Assert.Equal(lastTalk, Model.timeFromLastDialogue);
        Assert.Equal(2, Model.finishedDialoguesCount);

        Model.timeFromLastDialogue -= TimeSpan.FromMinutes(21).Ticks;
        TalkToHer();
        string second = ServiceVIDE.Instance.assign.assignedDialogue;
        Assert.StartsWith("babe1_medium_", second);
        Assert.DoesNotContain("default", second);
        Assert.NotEqual(first, second);
    }

    [Fact]
    public void ASecondMagazineCollectionLeadsToTheBreakUpDialogueWhichSwapsHerForTheOther()
    {
        StartWithGirlfriend();
        Claim("items_magazines2");
        // A single frame is enough for the claim to set isReadyForBreakUp and show her
        // notification icon.
        Engine.Step();
        Assert.True(Model.isReadyForBreakUp);
        Assert.True(Icon.enabled);

        TalkToHer();
        // The icon hides as soon as the talk begins.
        Assert.False(Icon.enabled);
        Assert.Equal("Change_Girl", ServiceVIDE.Instance.assign.assignedDialogue);
        Answer(0);
        EndTalk();
        Assert.False(Model.isReadyForBreakUp);
        // Null-conditional access lets the wait pass through frames where no BabeBehaviour exists
        // during the swap.
        Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<BabeBehaviour>()?.name == "girlfriend2(Clone)", 60));
        Assert.Single(Object.FindObjectsOfType<BabeBehaviour>());
        Assert.Single(Model.saveReward, r => r.GetName.StartsWith("girlfriend"));
        Assert.Equal("girlfriend2", Model.saveReward.Last().GetName);
    }

    [Fact]
    public void DecliningTheBreakUpKeepsHerAndTheBreakUpButtonAsksAgain()
    {
        StartWithGirlfriend();
        Claim("items_magazines2");
        TalkToHer();
        // Answer 1 declines the break-up. The expected state is that she stays and the break-up
        // button becomes available.
        Answer(1);
        EndTalk();
        Assert.False(Model.isReadyForBreakUp);
        Assert.True(Model.isBreakUpBtnAvailable);
        Assert.Equal("girlfriend1", Girl.name);

        TalkToHer();
        Button breakUp = SceneKit.Get<GameObject>(Dialogues, "btnBreakUp").GetComponent<Button>();
        Assert.True(breakUp.gameObject.activeSelf);
        // The button starts the Change_Girl dialogue again and moves the flags back: ready, no
        // longer available.
        breakUp.onClick.Invoke();
        Assert.Equal("Change_Girl", ServiceVIDE.Instance.assign.assignedDialogue);
        Assert.True(Model.isReadyForBreakUp);
        Assert.False(Model.isBreakUpBtnAvailable);
        Engine.RunFrames(10);
        Assert.False(breakUp.gameObject.activeSelf);
    }

    [Fact]
    public void SheWalksToAnActionPointOnHerTimerFacesThePlayerInADialogueAndHerIconFollowsHer()
    {
        Vector3 armchair = new Vector3(-8f, 0.5f, -9f);
        StartWithGirlfriend(("items_furniture1_armchair", armchair));
        // Marks the Girlfriend tutorial as done in the model before her timer is watched.
        Model.tutorialProgress["Girlfriend"] = true;
        Animator animator = Girl.GetComponent<Animator>();
        // For 540 frames she stays within 0.01 of her spawn point.
        Engine.RunFrames(30 * 18);
        Assert.True(Flat(Girl.transform.position, new Vector3(-3f, 0f, -3f)) < 0.01f);

        // Within 360 more frames she reaches the armchair (within 0.2) and her Journal flag is
        // set.
        Assert.True(Engine.RunUntil(() => animator.GetBool("Journal"), 30 * 12));
        Assert.True(Flat(Girl.transform.position, armchair) <= 0.2f);
        // One step lets the icon update after her last move, before its screen position is
        // compared.
        Engine.Step();
        Assert.Equal(Camera.main.WorldToScreenPoint(Girl.transform.position + Vector3.up * 3.5f), Icon.transform.position);

        TalkToHer();
        Assert.True(animator.GetBool("Dialog"));
        Assert.False(animator.GetBool("Journal"));
        Vector3 toPlayer = Player.transform.position - Girl.transform.position;
        // The height difference is dropped, so only horizontal facing is compared. Unit vectors
        // less than 0.02 apart point almost the same way.
        toPlayer.y = 0f;
        Assert.True(Vector3.Distance(Girl.transform.forward, toPlayer.normalized) < 0.02f);
    }
}

/*
 * Plays a new player's tutorials in the Room and Unboxing scenes and checks, step by step, which
 * hint shows, which buttons work and which tutorialProgress flags get set. The helpers read each
 * tutorial's private "tutorials" list through SceneKit to see the active hints. They press
 * buttons, EventTrigger entries and LeanTouch fingers directly, and wait with Engine.RunUntil
 * frame budgets written as 30 × seconds. The Room test fakes the unboxing steps by setting their
 * flags, so GoToUnboxing must run before EnterUnboxing there. The static unboxing state is cleared
 * for each test instance.
 */
using System.Collections.Generic;
using System.Linq;
using Lean.Touch;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The tutorials of a new player, in the Room and in Unboxing, and the switch that turns them off.</summary>
public class TutorialTests : GameTest
{
    public TutorialTests()
    {
        // PresenterUnboxing.state is static, so it outlives a test; clearing it keeps a leftover
        // Tapping state from satisfying OpenNextBox's wait before a new box exists.
        PresenterUnboxing.state = default(UnboxingState);
    }

    /// <summary>
    /// Read through Scenes on each use rather than kept in a field, so the view asked for is the
    /// one Scenes gives now.
    /// </summary>
    private static ViewUnboxing View { get { return Scenes.UnboxingView; } }

    /// <summary>
    /// The hint objects come from a private field found by its name, "tutorials"; renaming that
    /// field breaks every hint check.
    /// </summary>
    private static List<GameObject> Hints(MonoBehaviour tutorial) { return SceneKit.Get<List<GameObject>>(tutorial, "tutorials"); }

    /// <summary>The names of the hints showing.</summary>
    private static string[] Shown(MonoBehaviour tutorial) { return Hints(tutorial).Where(h => h.activeSelf).Select(h => h.name).ToArray(); }

    /// <summary>
    /// Tests the component's enabled flag, not interactable, and keeps the list's order, so the
    /// expected arrays must follow the order of the tutorial's button lists.
    /// </summary>
    private static string[] Enabled(IEnumerable<Button> buttons) { return buttons.Where(b => b.enabled).Select(b => b.name).ToArray(); }

    private static void TapUnboxing()
    {
        // A tap on a hidden click area fails here instead of firing a handler the player could not
        // reach.
        Assert.True(View.btnClickArea.gameObject.activeInHierarchy);
        // The pointer is placed before the click is invoked directly, since the event system's
        // raycast is bypassed.
        Input.SetMouse(new Vector3(540f, 960f, 0f));
        View.btnClickArea.onClick.Invoke();
    }

    private static void EnterUnboxing()
    {
        // The view check uses Unity's object truth test, which is false for a destroyed view; the
        // budget is 60 × 30 frames, a minute at 30 frames a second.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Unboxing" && View && !PreloaderScene.Instance.isClosing(), 60 * 30));
    }

    /// <summary>A tap that brings the next box (from the selection or the last one's reveal), then taps until it breaks.</summary>
    private static void OpenNextBox()
    {
        TapUnboxing();
        // Waits at most 90 frames for a box in the Tapping state with health left; the loop below
        // has no cap and ends only once boxHealth reaches 0.
        Assert.True(Engine.RunUntil(() => PresenterUnboxing.state == UnboxingState.Tapping && MainRoot.Instance.unboxingModel.boxHealth.Value > 0, 30 * 3));
        while (MainRoot.Instance.unboxingModel.boxHealth.Value > 0) TapUnboxing();
    }

    /// <summary>Runs the EventTrigger entries of that kind on the object (a press or a release on it).</summary>
    private static void Pointer(Component target, EventTriggerType type)
    {
        // GetComponentsInChildren is narrowed to the target's own object, so triggers on children
        // are left out. The entries are copied to a list before they run, and each gets a
        // PointerEventData with no EventSystem.
        foreach (EventTrigger trigger in target.gameObject.GetComponentsInChildren<EventTrigger>().Where(t => t.gameObject == target.gameObject))
            foreach (EventTrigger.Entry entry in trigger.triggers.Where(e => e.eventID == type).ToList()) entry.callback.Invoke(new PointerEventData(null));
    }

    /// <summary>The first step of a new player: the camera sweeps the room, then the way to the unboxing opens 2 s after its hint.</summary>
    private static void GoToUnboxing()
    {
        // Nothing in inactiveButtons may work before the first hint; the hint gets up to 9 s, and
        // by then the camera must be at the player's start x, checked to 3 decimal places.
        var tutorial = Object.FindObjectOfType<TutorialRoom>();
        Assert.Empty(Enabled(tutorial.inactiveButtons));
        Next(tutorial, "GoToUnboxing", 9);
        Assert.Equal(Scenes.PlayerStart.x, Camera.main.transform.position.x, 3);
        // 61 frames is 2 s at 30 frames a second plus one, just past the moment btnUnboxing should
        // come on.
        Engine.RunFrames(61);
        Assert.Equal(new[] { "btnUnboxing" }, Enabled(tutorial.inactiveButtons));
        Scenes.RoomMenu.btnUnboxing.onClick.Invoke();
        Assert.True(Model.tutorialProgress["GoToUnboxing"]);
    }

    /// <summary>Loads the room again, as on coming back to it.</summary>
    private static TutorialRoom ReloadRoom()
    {
        // The old tutorial is kept so the wait can tell the reloaded room from the one being torn
        // down: it ends when the old one is destroyed and a new one exists, within 20 s.
        TutorialRoom old = Object.FindObjectOfType<TutorialRoom>();
        MainRoot.Instance.ReloadScene();
        Assert.True(Engine.RunUntil(() => !old && Object.FindObjectOfType<TutorialRoom>(), 30 * 20));
        return Object.FindObjectOfType<TutorialRoom>();
    }

    /// <summary>Waits for the next hint and checks which it is.</summary>
    private static void Next(MonoBehaviour tutorial, string hint, int seconds = 5)
    {
        // The hint's name is the assertion message, so a timeout reports which step never came.
        Assert.True(Engine.RunUntil(() => Shown(tutorial).Contains(hint), 30 * seconds), hint);
    }

    [Fact]
    public void ANewPlayersRoomTutorialRunsItsStepsInTurnAndMarksEach()
    {
        // tutorial: true gives a new player's tutorials; the room starts in the tutorial state.
        StartGame(tutorial: true);
        Assert.Equal(RoomState.tutorial, ServiceShareData.roomState);
        GoToUnboxing();

        // The unboxing (its tutorial's own test) done: a collection claimed and the quests done.
        foreach (string step in new[] { "UnboxingTutorial", "Upgrade", "CollectionClaim" }) Model.tutorialProgress[step] = true;
        // Claiming a collection and filling every current quest to its goal sets up the state the
        // later Quests step claims from.
        Model.collectionClaimed.Add("items_furniture1");
        foreach (Quest quest in Model.currentQuests) QuestManager.Instance.AddQuestValue(quest.valueName, quest.goal);
        EnterUnboxing();
        View.btnToMainMenu.onClick.Invoke();
        // Leaving Unboxing by its main-menu button loads the Room; the wait also needs a
        // TutorialRoom there, within 30 s.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Room" && Object.FindObjectOfType<TutorialRoom>(), 30 * 30));
        var tutorial = Object.FindObjectOfType<TutorialRoom>();
        ViewMenu menu = Scenes.RoomMenu;
        var storage = Object.FindObjectOfType<PresenterStorageNew>();
        EventGenerator bar = Scenes.RoomBar;

        // Customizing: the storage, its customize tab, the first floor reward held, placed, turned and confirmed.
        Next(tutorial, "OpenStorage");
        Assert.Equal(new[] { "btnStorage" }, Enabled(tutorial.inactiveButtons));
        menu.storageBtn.onClick.Invoke();
        Assert.Equal(new[] { "OpenCustomize" }, Shown(tutorial));
        Assert.Equal(new[] { "CustomizeButton" }, Enabled(tutorial.customizeButtons));
        storage.btnCustomize.onClick.Invoke();
        Next(tutorial, "SelectItemCustomize");
        RewardItem first = storage.floorCustItems[0];
        // Only the first floor reward's trigger is enabled, so the player can hold nothing else.
        Assert.Equal(new[] { first }, storage.floorCustItems.Where(r => r.trigger.enabled));
        Pointer(first.trigger, EventTriggerType.PointerDown);
        // The press is held 15 frames, half a second, before the drag hint is checked.
        Engine.RunFrames(15);
        Assert.Equal(new[] { "DragReward" }, Shown(tutorial));
        Image anchor = SceneKit.Get<Image>(bar, "anchor");
        // The drop point is the world spot (2, 0, -9) on screen, moved down 200 pixels; pressing
        // the anchor hides every hint until the release.
        Input.SetMouse(Camera.main.WorldToScreenPoint(new Vector3(2f, 0f, -9f)) - new Vector3(0f, 200f, 0f));
        Pointer(anchor, EventTriggerType.PointerDown);
        Assert.Empty(Shown(tutorial));
        Engine.RunFrames(3);
        // The release after 3 frames places the reward and brings the rotate hint.
        Pointer(anchor, EventTriggerType.PointerUp);
        Assert.Equal(new[] { "RotateReward" }, Shown(tutorial));
        Slider rotate = SceneKit.Get<Slider>(bar, "rotateSlider");
        Pointer(rotate, EventTriggerType.PointerDown);
        // The value changes between the press and release, as a drag of the slider would.
        rotate.value = 90f;
        Pointer(rotate, EventTriggerType.PointerUp);
        Next(tutorial, "ConfirmCustomize");
        SceneKit.Get<Button>(bar, "confirmBtn").onClick.Invoke();
        Assert.True(Model.tutorialProgress["CustomizeRoom"]);
        // The placed reward is saved under the id of the item that was held.
        Assert.Contains(Model.saveReward, r => r.GetName == first.reward.id);

        // The long tap: the camera goes to the bin, the only thing that can be held, then delete.
        Next(tutorial, "LongTap");
        Assert.Equal(RoomState.longtap, ServiceShareData.roomState);
        GameObject bin = GameObject.Find("room_D0_trashbin");
        // Among all RewardTransformations only the bin's collider is on, so a long press can hit
        // nothing else.
        Assert.Equal(new[] { bin }, Object.FindObjectsOfType<RewardTransformation>().Where(r => r.GetComponent<Collider>().enabled).Select(r => r.gameObject));
        var finger = new LeanFinger { ScreenPosition = Camera.main.WorldToScreenPoint(bin.transform.position) };
        // Held once the placing bar has gone.
        Assert.True(Engine.RunUntil(() => !bar.gameObject.activeSelf, 30 * 3));
        // Down, 20 frames held, then up makes the long press that selects the bin.
        LeanTouch.OnFingerDown(finger);
        Engine.RunFrames(20);
        LeanTouch.OnFingerUp(finger);
        Assert.Equal(new[] { "Delete" }, Shown(tutorial));
        Assert.Equal(new[] { "DeleteBtn" }, Enabled(tutorial.customizeButtons));
        SceneKit.Get<Button>(bar, "deleteBtn").onClick.Invoke();
        Assert.True(Model.tutorialProgress["LongTap"]);

        // The quests: open them, claim, and close once the next ones are in.
        Next(tutorial, "Quests");
        Assert.Equal(new[] { "btnQuest" }, Enabled(tutorial.inactiveButtons));
        menu.btnQuests.onClick.Invoke();
        Assert.Equal(new[] { "ClaimQuests" }, Shown(tutorial));
        // Closing the quests stays off until the claim is made, so the player can't leave with
        // quests unclaimed.
        Assert.False(menu.btnCloseQuests.enabled);
        tutorial.btnClaimQuests.onClick.Invoke();
        Next(tutorial, "CloseQuests");
        menu.btnCloseQuests.onClick.Invoke();
        Assert.True(Model.tutorialProgress["Quests"]);
        Assert.Equal(new[] { "YouAreFree" }, Shown(tutorial));
        // The tutorial already counts as over while YouAreFree still shows; that hint goes within
        // 6 s.
        Assert.False(MainRoot.Instance.IsTutorialRunning());
        Assert.Equal(RoomState.nothing, ServiceShareData.roomState);
        Engine.RunFrames(30 * 6);
        Assert.Empty(Shown(tutorial));

        // Later: level 6, duplicates, and the magazines, the spy and the casino claimed; the room again.
        Model.level = 6;
        // Two cartridges give duplicates for the recycle step; level 6 and the claimed collections
        // meet the later room steps.
        Model.itemStorage.AddRange(Enumerable.Repeat("items_retrogames_cartridge", 2));
        Model.collectionClaimed.AddRange(new[] { "items_magazines1", "items_spy", "items_casino" });
        tutorial = ReloadRoom();
        // The menu, bar and anchor are fetched again, since the old references belonged to the
        // unloaded room.
        menu = Scenes.RoomMenu;
        bar = Scenes.RoomBar;
        anchor = SceneKit.Get<Image>(bar, "anchor");

        // The girlfriend comes in, and a tap on her starts her first talk.
        Next(tutorial, "Girlfriend", 10);
        // The player's collider is off while the girlfriend hint shows, so a tap can only reach
        // her; it comes back on once her talk starts.
        Assert.False(GameObject.FindGameObjectWithTag("Player").GetComponent<Collider>().enabled);
        // The tap aims one unit above her position.
        Tap(Object.FindObjectOfType<BabeBehaviour>().transform.position + Vector3.up);
        Assert.True(Engine.RunUntil(() => ServiceShareData.roomState == RoomState.dialogues, 30 * 10));
        Assert.True(Model.tutorialProgress["Girlfriend"]);
        Assert.Empty(Shown(tutorial));
        Assert.True(GameObject.FindGameObjectWithTag("Player").GetComponent<Collider>().enabled);
        // Waits for dialogue node data to exist before Escape is held for one engine step and
        // released.
        Assert.True(Engine.RunUntil(() => VIDE_Data.nodeData != null, 30 * 10));
        Input.PressKey(KeyCode.Escape, true);
        Engine.Step();
        Input.PressKey(KeyCode.Escape, false);

        // Dressing up: a long press on the player opens his outfits, where only the hat's left arrow works.
        Next(tutorial, "CustomizeChar");
        Assert.Equal(RoomState.charCustomizeTutor, ServiceShareData.roomState);
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        finger = new LeanFinger { ScreenPosition = Camera.main.WorldToScreenPoint(player.transform.position + Vector3.up) };
        LeanTouch.OnFingerDown(finger);
        Engine.RunFrames(20);
        LeanTouch.OnFingerUp(finger);
        Next(tutorial, "SelectItem");
        Button hatLeft = tutorial.charCustomizeButtons.Find(b => b.name == "hatLeft");
        // hatLeft is the only enabled character button and must also be interactable.
        Assert.Equal(new[] { "hatLeft" }, Enabled(tutorial.charCustomizeButtons));
        Assert.True(hatLeft.interactable);
        hatLeft.onClick.Invoke();
        Assert.True(Model.tutorialProgress["CharacterCustomization"]);
        tutorial.charCustomizeButtons.Find(b => b.name == "ConfrimBtn").onClick.Invoke();
        // After one hatLeft and the confirm, the saved headwear is the spy glasses.
        Assert.Equal("items_spy_glasses_headwear", Model.headWear);

        // Recycling: the duplicates sent, and the blue container's reward claimed.
        Next(tutorial, "OpenRecycle");
        Assert.Equal(new[] { "btnRecycle" }, Enabled(tutorial.inactiveButtons));
        var recycle = Object.FindObjectOfType<PresenterRecycle>();
        var previews = new List<object>();
        // The subscription starts before the recycle opens, so it catches every next-reward
        // preview the recycling sends.
        MessageBroker.Default.Receive<MessageBase>().Where(m => m.id == ServiceShareData.MSG_NEXT_REWARD_PREVIEW).Subscribe(m => previews.Add(m.data));
        menu.btnRecycle.onClick.Invoke();
        Assert.Equal(new[] { "Dublicates" }, Shown(tutorial));
        Assert.Equal(new[] { "duplicatesButton" }, Enabled(tutorial.recycleButtons));
        recycle.btnDuplicates.onClick.Invoke();
        Assert.Equal(new[] { "ConfirmRecycle" }, Shown(tutorial));
        recycle.btnConfirmYes.onClick.Invoke();
        Next(tutorial, "ClaimRecycle", 15);
        // The previews come in order: the duplicate prize first, then the other.
        Assert.Equal(new object[] { TypePrize.dublicate, TypePrize.other }, previews);
        recycle.btnBlueClaim.onClick.Invoke();
        Assert.True(Model.tutorialProgress["Recycle"]);

        // The slots: the casino's machine placed from the storage, then the camera shows it.
        Next(tutorial, "OpenStorage");
        menu.storageBtn.onClick.Invoke();
        storage = Object.FindObjectOfType<PresenterStorageNew>();
        storage.btnCustomize.onClick.Invoke();
        first = storage.floorCustItems[0];
        // With the floor reward placed before, the first floor item is now the casino's slot
        // machine.
        Assert.Equal("items_casino_slots", first.reward.id);
        Pointer(first.trigger, EventTriggerType.PointerDown);
        Engine.RunFrames(15);
        // Same press, drag and release as before, this time dropped at (-3, 0, -9).
        Input.SetMouse(Camera.main.WorldToScreenPoint(new Vector3(-3f, 0f, -9f)) - new Vector3(0f, 200f, 0f));
        Pointer(anchor, EventTriggerType.PointerDown);
        Engine.RunFrames(3);
        Pointer(anchor, EventTriggerType.PointerUp);
        Next(tutorial, "ConfirmCustomize");
        SceneKit.Get<Button>(bar, "confirmBtn").onClick.Invoke();
        GameObject slots = GameObject.Find("items_casino_slots");
        // The Slots flag gets up to 60 frames; then the camera must face the machine and its
        // finger hint show, and a tap on it opens the game notification.
        Assert.True(Engine.RunUntil(() => Model.tutorialProgress["Slots"], 60));
        Assert.Equal(slots.transform.position.x, Camera.main.transform.position.x, 3);
        Assert.True(tutorial.slotFinger.activeSelf);
        Tap(slots.transform.position);
        Assert.True(SceneKit.Get<GameObject>(Object.FindObjectOfType<GameInteraction>(), "notificationGame").activeSelf);

        // Done: the next visit of the room runs none of them again.
        tutorial = ReloadRoom();
        // 10 s in a finished room shows no hint and keeps the room out of any tutorial state.
        Engine.RunFrames(30 * 10);
        Assert.Empty(Shown(tutorial));
        Assert.Equal(RoomState.nothing, ServiceShareData.roomState);
        Assert.False(MainRoot.Instance.IsTutorialRunning());
    }

    [Fact]
    public void TheFirstUnboxingGuidesTheFirstBoxTheUpgradeAndTheClaimThenTheWayBack()
    {
        StartGame(tutorial: true);
        // The second box's broccoli completes the vegetables.
        Model.itemStorage.AddRange(new[] { "items_vegetables_corn", "items_vegetables_carrot", "items_vegetables_potato" });
        GoToUnboxing();
        EnterUnboxing();
        var tutorial = Object.FindObjectOfType<TutorialUnboxing>();
        // Before the first tap no scene button works and no hint shows.
        Assert.Empty(Enabled(tutorial.sceneButtons));
        Assert.Empty(Shown(tutorial));
        Assert.True(MainRoot.Instance.IsTutorialRunning());

        // The tap that starts the box switches the click area off until the box is there.
        TapUnboxing();
        // The start tap hides the click area until the box arrives and the Unboxing hint appears;
        // the tutorial stops counting as running once that flag is set.
        Assert.False(View.btnClickArea.gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => Shown(tutorial).Length > 0, 30 * 5));
        Assert.Equal(new[] { "Unboxing" }, Shown(tutorial));
        Assert.True(Model.tutorialProgress["UnboxingTutorial"]);
        Assert.False(MainRoot.Instance.IsTutorialRunning());
        while (MainRoot.Instance.unboxingModel.boxHealth.Value > 0) TapUnboxing();
        // One step after the box breaks, the click area is still off while the upgrade step is
        // waiting.
        Engine.Step();
        Assert.False(View.btnClickArea.gameObject.activeSelf);

        // The upgrade: its button, three tap upgrades, then close (the tap hint goes after 20 taps).
        Engine.RunFrames(45);
        // Contains, not an exact list: the tap hint may still show beside the upgrade one.
        Assert.Contains("UpgradeButton", Shown(tutorial));
        Assert.Equal(new[] { "btnUpgrade" }, Enabled(tutorial.sceneButtons));
        View.btnUpgrade.onClick.Invoke();
        Assert.Equal(new[] { "UpgradeTap" }, Shown(tutorial));
        ViewItemUpgrade tap = View.itemsUpgradingView.Find(v => v.itemName == "tap active");
        Assert.Equal(new[] { tap }, View.itemsUpgradingView.Where(v => v.btnUpgrade.enabled));
        // Three upgrades from tap level 1 give level 4, and the close hint follows the third.
        for (int i = 0; i < 3; i++) tap.btnUpgrade.onClick.Invoke();
        Assert.Equal(4, MainRoot.Instance.unboxingModel.tapActiveLVL.Value);
        Assert.Equal(new[] { "CloseUpgrades" }, Shown(tutorial));
        View.btnCloseUpgrade.onClick.Invoke();
        Assert.True(Model.tutorialProgress["Upgrade"]);
        Assert.Empty(Shown(tutorial));
        // After Upgrade the six scene buttons work, in the list's order; only the level info stays
        // off.
        Assert.Equal(new[] { "btnUpgrade", "closeBTN", "btnStore", "btnRecycle", "btnSettings", "btnAchievements" }, Enabled(tutorial.sceneButtons));

        // The second box completes a collection: claim, close, and back to the room.
        Engine.RunFrames(45);
        // The second box is already tapping 45 frames later; the added corn, carrot and potato
        // mean its reward claims a collection.
        Assert.Equal(UnboxingState.Tapping, PresenterUnboxing.state);
        while (MainRoot.Instance.unboxingModel.boxHealth.Value > 0) TapUnboxing();
        Assert.True(Engine.RunUntil(() => Shown(tutorial).Length > 0, 30 * 10));
        Assert.Equal(new[] { "CollectionClaim" }, Shown(tutorial));
        // The claim presenter sits on the claim panel's parent.
        var claim = Scenes.UnboxingClaimPanel.transform.parent.GetComponent<ShowCollectionClaimPresenter>();
        claim.btnClaim.onClick.Invoke();
        // 60 frames pass between the claim and the close, and the click area stays off so the way
        // back is the only way on.
        Engine.RunFrames(60);
        claim.btnClosePanel.onClick.Invoke();
        Assert.True(Model.tutorialProgress["CollectionClaim"]);
        Assert.Equal(new[] { "BackToRoom" }, Shown(tutorial));
        Assert.Equal(new[] { "btnToTheRoom" }, Enabled(tutorial.sceneButtons));
        Assert.False(View.btnClickArea.gameObject.activeSelf);
        View.btnToMainMenu.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Room", 30 * 30));
    }

    [Fact]
    public void LaterUnboxingsPointAtTheLevelAtLevel2TheRareListsAt3AndRecyclingAt6()
    {
        // Every flag but these three counts as done, so only the level, rare-list and recycle
        // steps can run.
        string[] pending = { "LevelUp", "RareList", "Recycle" };
        StartWithSave(m =>
        {
            foreach (string step in m.tutorialProgress.Keys.ToList()) m.tutorialProgress[step] = !pending.Contains(step);
            // level × 150 − 1, so 149 at level 1; the test expects one box to reach level 2.
            m.exp = m.level * 150 - 1;
            m.itemStorage.AddRange(Enumerable.Repeat("items_retrogames_cartridge", 2));
        }, tutorial: true);
        Scenes.RoomMenu.btnUnboxing.onClick.Invoke();
        EnterUnboxing();
        var tutorial = Object.FindObjectOfType<TutorialUnboxing>();

        // Level 2: everything waits for the level-up panel, then only the level button works.
        OpenNextBox();
        Engine.Step();
        Assert.Equal(2, Model.level);
        // Just after the level-up no scene button works, until the level-up panel and its hint
        // appear.
        Assert.Empty(Enabled(tutorial.sceneButtons));
        Next(tutorial, "OpenLvlUp");
        Assert.True(View.levelUpPanel.activeSelf);
        Assert.Equal(new[] { "level" }, Enabled(tutorial.sceneButtons));
        View.btnLevelInfo.onClick.Invoke();
        Assert.Equal(new[] { "LvlUpTut" }, Shown(tutorial));
        // 3 s plus one frame after the info opens, the LevelUp flag is set and the hint goes.
        Engine.RunFrames(30 * 3 + 1);
        Assert.True(Model.tutorialProgress["LevelUp"]);
        Assert.Empty(Shown(tutorial));
        tutorial.rareListButtons.Find(b => b.name == "btnOk").onClick.Invoke();
        Assert.False(View.levelUpPanel.activeSelf);

        // Level 3: once the level-up panel has closed, the store and a rare list's purchase.
        Model.exp = ServiceXml.Instance.GetLevel(2).exp - 1;
        OpenNextBox();
        Assert.True(Engine.RunUntil(() => View.levelUpPanel.activeSelf, 30 * 5));
        // No hint while the level-up panel is open; the store hint waits for its OK.
        Assert.Empty(Shown(tutorial));
        tutorial.rareListButtons.Find(b => b.name == "btnOk").onClick.Invoke();
        Next(tutorial, "OpenStore");
        int soft = Model.softCurrency;
        View.btnStore.onClick.Invoke();
        Assert.True(View.panelStore.activeSelf);
        // Opening the store in this step grants 200 soft currency for the purchase.
        Assert.Equal(soft + 200, Model.softCurrency);
        Assert.Equal(new[] { "BuyRareList" }, Shown(tutorial));
        // Only the buy button, its confirm and the panel's OK work, in the list's order.
        Assert.Equal(new[] { "Button", "YesBTN", "btnOk" }, Enabled(tutorial.rareListButtons));
        tutorial.rareListButtons.Find(b => b.name == "Button").onClick.Invoke();
        Assert.Equal(new[] { "ConfirmBuy" }, Shown(tutorial));
        tutorial.rareListButtons.Find(b => b.name == "YesBTN").onClick.Invoke();
        Assert.True(Model.tutorialProgress["RareList"]);

        // Level 6: the duplicates recycled, faster while the tutorial waits for the first reward.
        Model.level = 5;
        Model.exp = ServiceXml.Instance.GetLevel(5).exp - 1;
        OpenNextBox();
        Assert.True(Engine.RunUntil(() => View.levelUpPanel.activeSelf, 30 * 5));
        tutorial.rareListButtons.Find(b => b.name == "btnOk").onClick.Invoke();
        Next(tutorial, "OpenRecycle");
        View.btnRecycle.onClick.Invoke();
        Assert.Equal(new[] { "Dublicates" }, Shown(tutorial));
        var recycle = Object.FindObjectOfType<PresenterRecycle>();
        recycle.btnDuplicates.onClick.Invoke();
        recycle.btnConfirmYes.onClick.Invoke();
        // Here the claim hint is given 5 s, against 15 s in the room.
        Next(tutorial, "ClaimRecycle", 5);
        recycle.btnBlueClaim.onClick.Invoke();
        Assert.True(Model.tutorialProgress["Recycle"]);
        // The click area is back on once the recycle step ends.
        Assert.True(View.btnClickArea.gameObject.activeSelf);
    }

    [Fact]
    public void WithTheTutorialDisabledEveryStepCountsAsDoneAndNoneRuns()
    {
        StartGame();
        // StartGame without the tutorial sets disableTutorial, which marks every tutorialProgress
        // step done.
        Assert.True(MainRoot.Instance.disableTutorial);
        Assert.All(Model.tutorialProgress.Values, Assert.True);
        var room = Object.FindObjectOfType<TutorialRoom>();
        Engine.RunFrames(30 * 10);
        Assert.Empty(Shown(room));
        Assert.Equal(RoomState.nothing, ServiceShareData.roomState);
        // Only the level info waits for level 2.
        Assert.Equal(room.inactiveButtons.Select(b => b.name).Where(n => n != "level"), Enabled(room.inactiveButtons));

        Scenes.RoomMenu.btnUnboxing.onClick.Invoke();
        EnterUnboxing();
        var unboxing = Object.FindObjectOfType<TutorialUnboxing>();
        TapUnboxing();
        Engine.RunFrames(30 * 3);
        Assert.Empty(Shown(unboxing));
        Assert.True(View.btnClickArea.gameObject.activeSelf);
        // Unboxing matches the room: no hint, the click area stays on, and every scene button but
        // the level info works.
        Assert.Equal(unboxing.sceneButtons.Select(b => b.name).Where(n => n != "level"), Enabled(unboxing.sceneButtons));
        Assert.False(MainRoot.Instance.IsTutorialRunning());
    }

    [Fact]
    public void AGameLeftBetweenTheWayToTheUnboxingAndTheQuestsStartsOverFromANewProfile()
    {
        StartGame(tutorial: true);
        // A value the new profile must not keep.
        Model.softCurrency = 1234;
        GoToUnboxing();
        // Quitting right after GoToUnboxing leaves the game between that step and the quests.
        Engine.Quit();

        Engine.Reset();
        // isFirstPlay is static and set again, so the restart counts as a first play.
        PreloaderScene.isFirstPlay = true;
        StartGame(tutorial: true);
        Assert.False(Model.tutorialProgress["GoToUnboxing"]);
        // A fresh profile: the first step is unset, the currency is back at 2000, and its hint
        // shows again within 9 s.
        Assert.Equal(2000, Model.softCurrency);
        Next(Object.FindObjectOfType<TutorialRoom>(), "GoToUnboxing", 9);
    }
}

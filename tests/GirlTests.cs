using System;
using System.Linq;
using Lean.Touch;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The Room's girlfriend part as the start builds it: dressing up, the girlfriend, her dialogues and her walks.</summary>
public class GirlTests : GameTest
{
    private static GameObject Player { get { return GameObject.Find("Player"); } }

    private static ViewMenu Menu { get { return Object.FindObjectOfType<ViewMenu>(); } }

    private static GameObject Cloth(string name) { return Player.transform.Find("Clothes/" + name).gameObject; }

    private static Button MenuButton(string name) { return Menu.charcterCustomizePanel.transform.Find(name).GetComponent<Button>(); }

    /// <summary>Holds a finger on the player for 20 frames, then waits for the outfit menu (after the camera's move).</summary>
    private static void LongPressPlayer()
    {
        var finger = new LeanFinger { ScreenPosition = Camera.main.WorldToScreenPoint(Player.transform.position + Vector3.up) };
        LeanTouch.OnFingerDown(finger);
        Engine.RunFrames(20);
        LeanTouch.OnFingerUp(finger);
        Assert.True(Engine.RunUntil(() => Menu.charcterCustomizePanel.activeSelf, 120));
    }

    private static GameObject Girl { get { return Object.FindObjectOfType<BabeBehaviour>().gameObject; } }

    private static DialogViewPresenter Dialogues { get { return Object.FindObjectOfType<DialogViewPresenter>(); } }

    /// <summary>The answer button of the current node's player comment (the options run in reverse order).</summary>
    private static Button Option(int comment)
    {
        Transform options = Dialogues.options;
        return options.GetChild(options.childCount - 1 - comment).GetComponent<Button>();
    }

    /// <summary>Starts with a girlfriend in the room: her magazines claimed, her reward saved, the room loaded again.</summary>
    private static void StartWithGirlfriend()
    {
        StartGame();
        Model.collectionClaimed.Add("items_magazines1");
        Model.saveReward.Add(new SaveReward("girlfriend1", new Vector3(-3f, 0f, -3f), Vector3.zero, Vector3.one));
        ViewMenu old = Menu;
        MainRoot.Instance.ReloadScene();
        Assert.True(Engine.RunUntil(() => !old && Menu != null, 300));
        Engine.RunFrames(15);
    }

    /// <summary>Taps her; the player walks up, the camera turns to them, and she speaks first.</summary>
    private static void TalkToHer()
    {
        Tap(Girl.transform.position + Vector3.up);
        Assert.True(Engine.RunUntil(() => VIDE_Data.nodeData != null, 600));
    }

    /// <summary>Waits for the answers and picks one.</summary>
    private static void Answer(int comment)
    {
        Button option = Option(comment);
        Assert.True(Engine.RunUntil(() => option.gameObject.activeSelf && option.interactable && VIDE_Data.nodeData.currentIsPlayer, 600));
        option.onClick.Invoke();
    }

    /// <summary>Waits for her last line and its End button, and ends the talk.</summary>
    private static void EndTalk()
    {
        Button end = Option(0);
        Assert.True(Engine.RunUntil(() => end.gameObject.activeSelf && end.interactable && end.GetComponentInChildren<Text>().text == "End", 600));
        end.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => ServiceShareData.roomState == RoomState.nothing, 120));
    }

    [Fact]
    public void ALongPressOnThePlayerOpensTheOutfitsWhoseArrowsGoThroughOwnedClothesAndConfirmSavesThem()
    {
        StartGame();
        Model.collectionClaimed.Add("items_pirate");
        Engine.RunFrames(15);

        LongPressPlayer();
        Assert.Equal(RoomState.character, ServiceShareData.roomState);
        Assert.True(Cloth("empty_headwear").activeSelf);
        Assert.False(MenuButton("hatLeft").interactable);

        MenuButton("hatRight").onClick.Invoke();
        Assert.True(Cloth("items_pirate_hat_headwear").activeSelf);
        Assert.False(Cloth("empty_headwear").activeSelf);
        Assert.False(MenuButton("hatRight").interactable);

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
        Model.currentQuests.Add(new Quest { id = talk.id, valueName = talk.valueName, level = talk.level, goal = talk.goal });
        Model.lovelevel = 68;

        TalkToHer();
        Assert.True(Menu.dialoguePanel.activeSelf);
        Assert.Equal(RoomState.dialogues, ServiceShareData.roomState);
        Assert.StartsWith("babe1_medium_", ServiceVIDE.Instance.assign.assignedDialogue);
        Assert.DoesNotContain("default", ServiceVIDE.Instance.assign.assignedDialogue);

        Answer(0);
        Assert.Equal(73, Model.lovelevel);
        EndTalk();
        Assert.False(Menu.dialoguePanel.activeSelf);
        Assert.Equal(1, Model.currentQuests.Last().current);
        Assert.Equal(1, Model.achievements.First(a => a.id == "achbestgirlconversation").steps);
        Assert.Equal(0, Model.achievements.First(a => a.id == "achworstgirlconversation").steps);
        Assert.Equal(1, Model.finishedDialoguesCount);
        Assert.True(DateTime.Now.Ticks - Model.timeFromLastDialogue < TimeSpan.FromMinutes(1).Ticks);
    }
}

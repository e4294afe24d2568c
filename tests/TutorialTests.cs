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
        PresenterUnboxing.state = default(UnboxingState);
    }

    private static ViewUnboxing View { get { return Scenes.UnboxingView; } }

    private static List<GameObject> Hints(MonoBehaviour tutorial) { return SceneKit.Get<List<GameObject>>(tutorial, "tutorials"); }

    /// <summary>The names of the hints showing.</summary>
    private static string[] Shown(MonoBehaviour tutorial) { return Hints(tutorial).Where(h => h.activeSelf).Select(h => h.name).ToArray(); }

    private static string[] Enabled(IEnumerable<Button> buttons) { return buttons.Where(b => b.enabled).Select(b => b.name).ToArray(); }

    private static void TapUnboxing()
    {
        Assert.True(View.btnClickArea.gameObject.activeInHierarchy);
        Input.SetMouse(new Vector3(540f, 960f, 0f));
        View.btnClickArea.onClick.Invoke();
    }

    private static void EnterUnboxing()
    {
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Unboxing" && View && !PreloaderScene.Instance.isClosing(), 60 * 30));
    }

    /// <summary>Runs the EventTrigger entries of that kind on the object (a press or a release on it).</summary>
    private static void Pointer(Component target, EventTriggerType type)
    {
        foreach (EventTrigger trigger in target.gameObject.GetComponentsInChildren<EventTrigger>().Where(t => t.gameObject == target.gameObject))
            foreach (EventTrigger.Entry entry in trigger.triggers.Where(e => e.eventID == type).ToList()) entry.callback.Invoke(new PointerEventData(null));
    }

    /// <summary>Waits for the next hint and checks which it is.</summary>
    private static void Next(MonoBehaviour tutorial, string hint, int seconds = 5)
    {
        Assert.True(Engine.RunUntil(() => Shown(tutorial).Contains(hint), 30 * seconds), hint);
    }

    [Fact]
    public void ANewPlayersRoomTutorialRunsItsStepsInTurnAndMarksEach()
    {
        StartGame(tutorial: true);
        var tutorial = Object.FindObjectOfType<TutorialRoom>();
        ViewMenu menu = Scenes.RoomMenu;
        Assert.Empty(Enabled(tutorial.inactiveButtons));
        Assert.Equal(RoomState.tutorial, ServiceShareData.roomState);

        // The camera sweeps the room, then points at the way to the unboxing, which opens 2 s later.
        Next(tutorial, "GoToUnboxing", 9);
        Assert.Equal(Scenes.PlayerStart.x, Camera.main.transform.position.x, 3);
        Engine.RunFrames(61);
        Assert.Equal(new[] { "btnUnboxing" }, Enabled(tutorial.inactiveButtons));
        menu.btnUnboxing.onClick.Invoke();
        Assert.True(Model.tutorialProgress["GoToUnboxing"]);

        // The unboxing (its tutorial's own test) done: a collection claimed and the quests done.
        foreach (string step in new[] { "UnboxingTutorial", "Upgrade", "CollectionClaim" }) Model.tutorialProgress[step] = true;
        Model.collectionClaimed.Add("items_furniture1");
        foreach (Quest quest in Model.currentQuests) QuestManager.Instance.AddQuestValue(quest.valueName, quest.goal);
        EnterUnboxing();
        View.btnToMainMenu.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Room" && Object.FindObjectOfType<TutorialRoom>(), 30 * 30));
        tutorial = Object.FindObjectOfType<TutorialRoom>();
        menu = Scenes.RoomMenu;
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
        Assert.Equal(new[] { first }, storage.floorCustItems.Where(r => r.trigger.enabled));
        Pointer(first.trigger, EventTriggerType.PointerDown);
        Engine.RunFrames(15);
        Assert.Equal(new[] { "DragReward" }, Shown(tutorial));
        GameObject item = GameObject.Find(first.reward.prefab);
        Image anchor = SceneKit.Get<Image>(bar, "anchor");
        Input.SetMouse(Camera.main.WorldToScreenPoint(new Vector3(2f, 0f, -9f)) - new Vector3(0f, 200f, 0f));
        Pointer(anchor, EventTriggerType.PointerDown);
        Assert.Empty(Shown(tutorial));
        Engine.RunFrames(3);
        Pointer(anchor, EventTriggerType.PointerUp);
        Assert.Equal(new[] { "RotateReward" }, Shown(tutorial));
        Slider rotate = SceneKit.Get<Slider>(bar, "rotateSlider");
        Pointer(rotate, EventTriggerType.PointerDown);
        rotate.value = 90f;
        Pointer(rotate, EventTriggerType.PointerUp);
        Next(tutorial, "ConfirmCustomize");
        SceneKit.Get<Button>(bar, "confirmBtn").onClick.Invoke();
        Assert.True(Model.tutorialProgress["CustomizeRoom"]);
        Assert.Contains(Model.saveReward, r => r.GetName == first.reward.id);

        // The long tap: the camera goes to the bin, the only thing that can be held, then delete.
        Next(tutorial, "LongTap");
        Assert.Equal(RoomState.longtap, ServiceShareData.roomState);
        GameObject bin = GameObject.Find("room_D0_trashbin");
        Assert.Equal(new[] { bin }, Object.FindObjectsOfType<RewardTransformation>().Where(r => r.GetComponent<Collider>().enabled).Select(r => r.gameObject));
        var finger = new LeanFinger { ScreenPosition = Camera.main.WorldToScreenPoint(bin.transform.position) };
        // Held once the placing bar has gone.
        Assert.True(Engine.RunUntil(() => !bar.gameObject.activeSelf, 30 * 3));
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
        Assert.False(menu.btnCloseQuests.enabled);
        tutorial.btnClaimQuests.onClick.Invoke();
        Next(tutorial, "CloseQuests");
        menu.btnCloseQuests.onClick.Invoke();
        Assert.True(Model.tutorialProgress["Quests"]);
        Assert.Equal(new[] { "YouAreFree" }, Shown(tutorial));
        Assert.False(MainRoot.Instance.IsTutorialRunning());
        Assert.Equal(RoomState.nothing, ServiceShareData.roomState);
        Engine.RunFrames(30 * 6);
        Assert.Empty(Shown(tutorial));
    }

    [Fact]
    public void TheFirstUnboxingGuidesTheFirstBoxTheUpgradeAndTheClaimThenTheWayBack()
    {
        StartGame(tutorial: true);
        // The second box's broccoli completes the vegetables.
        Model.itemStorage.AddRange(new[] { "items_vegetables_corn", "items_vegetables_carrot", "items_vegetables_potato" });
        Scenes.RoomMenu.btnUnboxing.onClick.Invoke();
        EnterUnboxing();
        var tutorial = Object.FindObjectOfType<TutorialUnboxing>();
        Assert.Empty(Enabled(tutorial.sceneButtons));
        Assert.Empty(Shown(tutorial));
        Assert.True(MainRoot.Instance.IsTutorialRunning());

        // The tap that starts the box switches the click area off until the box is there.
        TapUnboxing();
        Assert.False(View.btnClickArea.gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => Shown(tutorial).Length > 0, 30 * 5));
        Assert.Equal(new[] { "Unboxing" }, Shown(tutorial));
        Assert.True(Model.tutorialProgress["UnboxingTutorial"]);
        Assert.False(MainRoot.Instance.IsTutorialRunning());
        while (MainRoot.Instance.unboxingModel.boxHealth.Value > 0) TapUnboxing();
        Engine.Step();
        Assert.False(View.btnClickArea.gameObject.activeSelf);

        // The upgrade: its button, three tap upgrades, then close (the tap hint goes after 20 taps).
        Engine.RunFrames(45);
        Assert.Contains("UpgradeButton", Shown(tutorial));
        Assert.Equal(new[] { "btnUpgrade" }, Enabled(tutorial.sceneButtons));
        View.btnUpgrade.onClick.Invoke();
        Assert.Equal(new[] { "UpgradeTap" }, Shown(tutorial));
        ViewItemUpgrade tap = View.itemsUpgradingView.Find(v => v.itemName == "tap active");
        Assert.Equal(new[] { tap }, View.itemsUpgradingView.Where(v => v.btnUpgrade.enabled));
        for (int i = 0; i < 3; i++) tap.btnUpgrade.onClick.Invoke();
        Assert.Equal(4, MainRoot.Instance.unboxingModel.tapActiveLVL.Value);
        Assert.Equal(new[] { "CloseUpgrades" }, Shown(tutorial));
        View.btnCloseUpgrade.onClick.Invoke();
        Assert.True(Model.tutorialProgress["Upgrade"]);
        Assert.Empty(Shown(tutorial));
        Assert.Equal(new[] { "btnUpgrade", "closeBTN", "btnStore", "btnRecycle", "btnSettings", "btnAchievements" }, Enabled(tutorial.sceneButtons));

        // The second box completes a collection: claim, close, and back to the room.
        Engine.RunFrames(45);
        while (MainRoot.Instance.unboxingModel.boxHealth.Value > 0) TapUnboxing();
        Assert.True(Engine.RunUntil(() => Shown(tutorial).Length > 0, 30 * 10));
        Assert.Equal(new[] { "CollectionClaim" }, Shown(tutorial));
        var claim = Scenes.UnboxingClaimPanel.transform.parent.GetComponent<ShowCollectionClaimPresenter>();
        claim.btnClaim.onClick.Invoke();
        Engine.RunFrames(60);
        claim.btnClosePanel.onClick.Invoke();
        Assert.True(Model.tutorialProgress["CollectionClaim"]);
        Assert.Equal(new[] { "BackToRoom" }, Shown(tutorial));
        Assert.Equal(new[] { "btnToTheRoom" }, Enabled(tutorial.sceneButtons));
        Assert.False(View.btnClickArea.gameObject.activeSelf);
        View.btnToMainMenu.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Room", 30 * 30));
    }
}

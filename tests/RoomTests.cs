/*
 * Drives the Room scene frame by frame through Engine, Input and the UniRx MessageBroker. It
 * checks the menu, saved rewards, placing, walking, props, the mini-game prompt, camera moves and
 * the rate-us panel. Each test starts with StartRoom or a scene build. RestartGame rebuilds the
 * room as a new run from the save, while ReloadRoom rebuilds it within the same run. Menu, Player
 * and Bar look up live objects on every access, because a reload destroys and recreates them. UI
 * is driven by invoking onClick or EventTrigger callbacks directly, and private members are read
 * by name through Field.
 */
using System;
using System.Linq;
using Cinemachine;
using Lean.Touch;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The Room scene as the start builds it: menu, saved room, placing rewards, walking and props, mini-game prompt, rate us.</summary>
public class RoomTests : GameTest
{
    /// <summary>Starts the game and lets the room's objects start (and their delayed set-up run).</summary>
    private static void StartRoom()
    {
        StartGame();
        // Fifteen frames is the margin these tests allow for that set-up; a check made sooner can
        // see objects that are not yet set up.
        Engine.RunFrames(15);
    }

    /// <summary>Saves, quits, and starts the game again from that save (a new run).</summary>
    private static void RestartGame()
    {
        // Quit comes before Reset so the run is saved before the engine is cleared; isFirstPlay
        // set back to true makes the next start count as a new run, which the rate-us tests tell
        // apart from ReloadRoom.
        Engine.Quit();
        Engine.Reset();
        PreloaderScene.isFirstPlay = true;
        StartRoom();
    }

    /// <summary>Loads the room again, as the preloader does when the scene is reloaded.</summary>
    private static void ReloadRoom()
    {
        // The old menu is kept so the wait can tell the scenes apart: a destroyed Unity object
        // compares as false, so !old holds only once the previous scene is gone, and Menu != null
        // then needs the new one.
        ViewMenu old = Menu;
        MainRoot.Instance.ReloadScene();
        // RunUntil returns false after 300 frames, which fails the test instead of letting it
        // hang.
        Assert.True(Engine.RunUntil(() => !old && Menu != null, 300));
        Engine.RunFrames(15);
    }

    /// <summary>Puts a reward in the room's save (as a confirmed placing leaves it) and reloads the room.</summary>
    private static void PlaceSaved(params (string name, Vector3 position)[] items)
    {
        // Zero rotation and unit scale match a reward confirmed without turning or scaling; each
        // tuple is appended, even if the same name is already saved.
        foreach ((string name, Vector3 position) in items) Model.saveReward.Add(new SaveReward(name, position, Vector3.zero, Vector3.one));
        ReloadRoom();
    }

    /// <summary>
    /// Looked up on each access, so after a reload it returns the new scene's menu.
    /// </summary>
    private static ViewMenu Menu { get { return Object.FindObjectOfType<ViewMenu>(); } }

    private static GameObject Player { get { return GameObject.Find("Player"); } }

    private static Animator PlayerAnimator { get { return Player.GetComponent<Animator>(); } }

    /// <summary>
    /// Reached through the current menu, so it also follows reloads.
    /// </summary>
    private static EventGenerator Bar { get { return Menu.rewardTranformationBar.GetComponent<EventGenerator>(); } }

    /// <summary>
    /// Reads a member by name through SceneKit, which gives the tests the bar's buttons, sliders
    /// and images.
    /// </summary>
    private static T Field<T>(object target, string name) { return SceneKit.Get<T>(target, name); }

    private static void Send(int id, object data = null)
    {
        // Publishes with a null sender; subscribers filter on the id, and several tests assert
        // right after Send without running a frame.
        MessageBroker.Default.Publish(MessageBase.Create(null, id, data));
    }

    private static void PressBack()
    {
        // The key is held for exactly one Step so a per-frame key check sees a single press;
        // releasing it afterwards keeps a second PressBack a separate press.
        Input.PressKey(KeyCode.Escape, true);
        Engine.Step();
        Input.PressKey(KeyCode.Escape, false);
    }

    /// <summary>Runs the object's EventTrigger entries of that kind (a press or a release on it).</summary>
    private static void Pointer(Component target, EventTriggerType type)
    {
        // Callbacks get null event data, so Drag sets the mouse position first for handlers that
        // read it; this throws if the object has no EventTrigger.
        foreach (EventTrigger.Entry entry in target.GetComponent<EventTrigger>().triggers.Where(e => e.eventID == type)) entry.callback.Invoke(null);
    }

    /// <summary>The storage's long press hands the reward over (1073); the new item waits at the parking spot.</summary>
    private static GameObject StartPlacing(string rewardId)
    {
        Send(ServiceShareData.MSG_SET_CUSTOMIZE_ITEM, ServiceXml.Instance.GetReward(rewardId));
        Engine.RunFrames(15);
        // Single throws unless exactly one RewardTransformation is active, so a placing left open
        // by an earlier step fails here.
        return GameObject.FindObjectsOfType<RewardTransformation>().Single(r => r.isActiveTransformation).gameObject;
    }

    /// <summary>Drags the bar's anchor so that the point 200 px above the finger (where the item goes) is over the spot.</summary>
    private static void Drag(Vector3 spot)
    {
        Image anchor = Field<Image>(Bar, "anchor");
        Input.SetMouse(Camera.main.WorldToScreenPoint(spot) - new Vector3(0f, 200f, 0f));
        Pointer(anchor, EventTriggerType.PointerDown);
        // Three frames between press and release give the bar time to move the item under the
        // pointer.
        Engine.RunFrames(3);
        Pointer(anchor, EventTriggerType.PointerUp);
    }

    private static void Confirm()
    {
        Field<Button>(Bar, "confirmBtn").onClick.Invoke();
        // One frame lets the confirm's effects on the model and bar settle before assertions.
        Engine.RunFrames(1);
    }

    /// <summary>
    /// Distance on the floor plane only, so height is ignored: (0, 0, -9) and (0, 0.5, -9.005) are
    /// 0.005 apart.
    /// </summary>
    private static float Flat(Vector3 a, Vector3 b) { return Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z)); }

    private static Quest CustomizeQuest()
    {
        // Adds a copy of the table's customize quest with a goal of 3 and returns that copy, which
        // is the object whose progress the game updates; First throws if the tables hold no such
        // quest.
        Quest quest = ServiceXml.Instance.GetQuests().First(q => q.valueName == ServiceShareData.QUEST_CUSTOMIZE);
        Model.currentQuests.Add(new Quest { id = quest.id, valueName = quest.valueName, level = quest.level, goal = 3 });
        return Model.currentQuests.Last();
    }

    [Fact]
    public void MenuShowsTheHudOpensEachPanelClosesTheInnermostOnBackFollowsTheRoomStateAndShowsBadges()
    {
        StartRoom();
        ViewMenu view = Menu;
        // A fresh save starts at level 1 with 2000 soft and 20 hard currency.
        Assert.Equal("1", view.txtLevel.text);
        Assert.Equal("2000", view.txtSoftCurrency.text);
        Assert.Equal("20", view.txtHardCurrency.text);
        Model.softCurrency = 2500;
        Model.hardCurrency = 25;
        MainRoot.Instance.AddExperience(75);
        // One Step after changing the model is enough for the texts and the bar to catch up.
        Engine.Step();
        Assert.Equal("2500", view.txtSoftCurrency.text);
        Assert.Equal("25", view.txtHardCurrency.text);
        // The bar is experience over the level-1 threshold; with a threshold of 150, 75 exp would
        // fill half of it.
        Assert.Equal(75f / ServiceXml.Instance.GetLevel(1).exp, view.barExp.fillAmount);

        // Each button is paired with the panel it opens; at level 1, store and recycle open their
        // not-available panels.
        var buttons = new (Button, GameObject)[]
        {
            (view.settingsBtn, view.settingsPanel), (view.achievementsBtn, view.achievementsPanel), (view.friendsBtn, view.friendsPanel),
            (view.storageBtn, view.storagePanel), (view.btnQuests, view.panelQuests), (view.levelInfoBtn, view.levelInfoPanel),
            (view.storeBtn, view.storeNotAvailablePanel), (view.btnRecycle, view.panelRecycleNotAvailable),
        };
        foreach ((Button button, GameObject panel) in buttons)
        {
            button.onClick.Invoke();
            Assert.True(panel.activeSelf, button.name);
            // Single over all pairs checks that opening one panel closes whichever one was open
            // before.
            Assert.Single(buttons, b => b.Item2.activeSelf);
        }
        view.btnCloseRecycleNotAvailable.onClick.Invoke();
        // Closing the last panel leaves none open, which the back-key checks below need.
        Assert.False(view.CheckIfAnyPanelOpened());

        // Back over the bare room asks to quit; back again closes that question first.
        PressBack();
        Assert.True(view.quitPanel.activeSelf);
        PressBack();
        Assert.False(view.quitPanel.activeSelf);

        // Dressing up (1031) slides the bars away and the room state follows a frame later; the
        // room's main view (1005) brings them back and frees the room.
        Send(ServiceShareData.MSG_CHARACTER_CUSTOMIZATION);
        // Twenty frames let the bars finish sliding; -300 is the hidden position of the navigation
        // panel.
        Engine.RunFrames(20);
        Assert.Equal(RoomState.character, ServiceShareData.roomState);
        Assert.Equal(-300f, view.navigationPanel.GetComponent<RectTransform>().anchoredPosition.y);
        Send(ServiceShareData.MSG_ROOM_MAIN);
        Engine.RunFrames(20);
        Assert.Equal(RoomState.nothing, ServiceShareData.roomState);
        Assert.Equal(0f, view.navigationPanel.GetComponent<RectTransform>().anchoredPosition.y);

        // Badge messages carry the count as data, and the storage badge shows it as text.
        Send(ServiceShareData.MSG_NOTIFICATION_STORAGE, 4);
        Assert.True(view.storageNotification.activeSelf);
        Assert.Equal("4", view.txtStorageNotification.text);
        Send(ServiceShareData.MSG_NOTIFICATION_ACHIEVEMENT, 2);
        Assert.True(view.achievementsNotification.activeSelf);
        // A count of zero hides the badge.
        Send(ServiceShareData.MSG_NOTIFICATION_ACHIEVEMENT, 0);
        Assert.False(view.achievementsNotification.activeSelf);

        view.btnUnboxing.onClick.Invoke();
        // The scene switch is not immediate, so the test waits up to 300 frames for the active
        // scene name.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == ServiceShareData.SCENE_UNBOXING, 300));
    }

    [Fact]
    public void TheMenuTellsTheStorageAndRecyclePresentersWhenItOpensAndClosesTheirPanels()
    {
        StartRoom();
        // Level 6 is set before the presses; at level 1 the first test sees the recycle
        // not-available panel instead.
        Model.level = 6;
        // The subscription below is tied to the menu with AddTo, so it is disposed when the menu
        // is destroyed.
        var sent = new System.Collections.Generic.List<int>();
        // The storage presenter answers with its badge count (1083), which is not the menu's.
        MessageBroker.Default.Receive<MessageBase>().Where(m => m.id != ServiceShareData.MSG_NOTIFICATION_STORAGE).Subscribe(m => sent.Add(m.id)).AddTo(Menu);

        // Storage is opened and closed by its back button, then recycle is pressed twice so it
        // opens and closes by toggling.
        Menu.storageBtn.onClick.Invoke();
        Menu.storageBackBtn.onClick.Invoke();
        Menu.btnRecycle.onClick.Invoke();
        Menu.btnRecycle.onClick.Invoke();

        // Each press sends the general message and then the open or close one; the second recycle
        // press sends only MSG_RECYCLE, yet the panel ends closed.
        Assert.Equal(new[] { ServiceShareData.MSG_ROOM_STORAGE, ServiceShareData.MSG_STORAGE_OPEN, ServiceShareData.MSG_ROOM_STORAGE, ServiceShareData.MSG_STORAGE_CLOSE,
            ServiceShareData.MSG_RECYCLE, ServiceShareData.MSG_RECYCLE_OPEN, ServiceShareData.MSG_RECYCLE }, sent);
        Assert.False(Menu.panelRecycle.activeSelf);
    }

    [Fact]
    public void TheRoomPutsTheSavedRewardsBackWhereTheyWereSaved()
    {
        StartRoom();
        // Each saved entry needs a scene object of the same name at the saved pose; rotation is
        // compared by forward direction, since different Euler angles can describe the same
        // rotation.
        foreach (SaveReward saved in Model.saveReward)
        {
            Transform item = GameObject.Find(saved.GetName).transform;
            Assert.True(Vector3.Distance(saved.GetPosition, item.position) < 1e-3f, saved.GetName);
            Assert.True(Vector3.Distance(Quaternion.Euler(saved.GetRotation) * Vector3.forward, item.forward) < 1e-3f, saved.GetName);
            Assert.Equal(saved.GetScale, item.localScale);
        }

        // FindIndex returns -1 if the default save has no bin, and the indexer below would then
        // throw.
        int bin = Model.saveReward.FindIndex(r => r.GetName == "room_D0_trashbin");
        // Moved and grown by a fifth, standing on the floor (the bin is 1.26 high).
        Model.saveReward[bin] = new SaveReward("room_D0_trashbin", new Vector3(-3f, 0.756f, -8f), new Vector3(0f, 90f, 0f), Vector3.one * 1.2f);
        // A full restart rather than a reload checks that the change survives saving and loading.
        RestartGame();

        Transform moved = GameObject.Find("room_D0_trashbin").transform;
        Assert.True(Vector3.Distance(new Vector3(-3f, 0.756f, -8f), moved.position) < 1e-3f);
        // A yaw of 90 turns forward from (0, 0, 1) to (1, 0, 0), which is Vector3.right.
        Assert.True(Vector3.Distance(Vector3.right, moved.forward) < 1e-3f);
        Assert.Equal(Vector3.one * 1.2f, moved.localScale);
    }

    [Fact]
    public void APlacedRewardMovesTurnsAndScalesWithinItsLimitsSavesOnConfirmPaysOnceAndDeletes()
    {
        StartRoom();
        Quest customize = CustomizeQuest();
        Reward table = ServiceXml.Instance.GetReward("items_furniture1_table");
        // Baselines, so the later checks measure only what this placing adds.
        int soft = Model.softCurrency, hard = Model.hardCurrency, count = Model.currentCountItemsRoom;

        GameObject item = StartPlacing(table.id);
        Assert.Equal(table.prefab, item.name);
        Assert.Equal(Scenes.ParkingSpot, item.transform.position);
        Assert.True(Bar.gameObject.activeSelf);

        Vector3 spot = new Vector3(0f, 0f, -9f);
        Drag(spot);
        // Only the floor-plane position is checked, since the item keeps its own height.
        Assert.True(Flat(spot, item.transform.position) < 0.01f);

        Slider rotate = Field<Slider>(Bar, "rotateSlider");
        // The value is set between the press and release callbacks, as during a real slider drag.
        Pointer(rotate, EventTriggerType.PointerDown);
        rotate.value = 90f;
        Pointer(rotate, EventTriggerType.PointerUp);
        // Compared to three decimal places: a slider value of 90 gives a yaw of 90 degrees.
        Assert.Equal(90f, item.transform.eulerAngles.y, 3);
        // Set without press events: a slider value of 5 gives a local scale of 1.3, so the slider
        // value is not the scale itself.
        Field<Slider>(Bar, "scaleSlider").value = 5f;
        Assert.Equal(1.3f, item.transform.localScale.x, 3);

        Confirm();
        // Single fails if confirming saved the table more than once.
        SaveReward saved = Model.saveReward.Single(r => r.GetName == table.id);
        Assert.Equal(item.transform.position, saved.GetPosition);
        Assert.Equal(item.transform.localScale, saved.GetScale);
        Assert.Equal(count + 1, Model.currentCountItemsRoom);
        // The first placing pays the table's soft and hard rewards and moves the customize quest
        // one step.
        Assert.Equal(soft + table.softreward, Model.softCurrency);
        Assert.Equal(hard + table.hardreward, Model.hardCurrency);
        Assert.Equal(1, customize.current);
        // The id is recorded among the placed rewards; the second placing below, which pays
        // nothing, runs with it still there.
        Assert.Contains(table.id, Model.werePlacedRewards);

        // Once the bar has gone, a long press on the item takes it up again, and delete takes it out.
        Engine.RunFrames(90);
        Assert.False(Bar.gameObject.activeSelf);
        // The finger is put on the item's screen point so the touch lands on it; 20 frames between
        // down and up make it a long press.
        var finger = new LeanFinger { ScreenPosition = Camera.main.WorldToScreenPoint(item.transform.position) };
        LeanTouch.OnFingerDown(finger);
        Engine.RunFrames(20);
        LeanTouch.OnFingerUp(finger);
        Assert.True(item.GetComponent<RewardTransformation>().isActiveTransformation);
        Assert.True(Bar.gameObject.activeSelf);
        Field<Button>(Bar, "deleteBtn").onClick.Invoke();
        Engine.Step();
        // !item is true once Unity has destroyed the object, which has happened by the Step after
        // delete.
        Assert.True(!item);
        Assert.Equal(count, Model.currentCountItemsRoom);
        Assert.DoesNotContain(Model.saveReward, r => r.GetName == table.id);

        // Placed again, it is saved and counted but pays nothing and counts no quest step.
        Engine.RunFrames(60);
        // Sixty frames let the bar from the delete finish hiding before a new placing starts.
        GameObject again = StartPlacing(table.id);
        Drag(new Vector3(0f, 0f, -7f));
        Confirm();
        Assert.Equal(again.transform.position, Model.saveReward.Single(r => r.GetName == table.id).GetPosition);
        // The count is back to one above the baseline and the currencies stay at their once-paid
        // values.
        Assert.Equal(count + 1, Model.currentCountItemsRoom);
        Assert.Equal(soft + table.softreward, Model.softCurrency);
        Assert.Equal(hard + table.hardreward, Model.hardCurrency);
        Assert.Equal(1, customize.current);
    }

    [Fact]
    public void ARewardDroppedOnAnotherGoesBackToItsSpotAndConfirmingThereDropsItUnpaid()
    {
        StartRoom();
        // The armchair is saved at the spot the table is dragged to, so the two overlap.
        PlaceSaved(("items_furniture1_armchair", new Vector3(0f, 0.5f, -9f)));
        int soft = Model.softCurrency, count = Model.saveReward.Count;
        GameObject item = StartPlacing("items_furniture1_table");

        Image anchor = Field<Image>(Bar, "anchor");
        // The same offset as Drag, but the release waits until the bar's state over the armchair
        // has been checked.
        Input.SetMouse(Camera.main.WorldToScreenPoint(new Vector3(0f, 0f, -9f)) - new Vector3(0f, 200f, 0f));
        Pointer(anchor, EventTriggerType.PointerDown);
        Engine.RunFrames(3);
        // While the item overlaps, the anchor shows the unavailable sprite and confirm is
        // disabled.
        Assert.Same(Field<Sprite>(Bar, "anchorUnvailable"), anchor.sprite);
        Assert.False(Field<Button>(Bar, "confirmBtn").interactable);
        Pointer(anchor, EventTriggerType.PointerUp);
        // Released over an occupied spot, the item returns to ParkingSpot.
        Assert.Equal(Scenes.ParkingSpot, item.transform.position);

        // onClick.Invoke runs even though the button is not interactable; confirming at the
        // parking spot removes the item with no payment and no new save entry.
        Confirm();
        Assert.True(!item);
        Assert.Equal(soft, Model.softCurrency);
        Assert.Equal(count, Model.saveReward.Count);
    }

    [Fact]
    public void ATapOnTheFloorWalksThePlayerThereAndATapOnAPropWalksHimToItsFrontWhereHePlaysIt()
    {
        StartRoom();
        Vector3 spot = new Vector3(3f, 0f, -7f);
        Tap(spot);
        // Arrival is checked on the floor plane within 0.6 of the spot.
        Assert.True(Engine.RunUntil(() => Flat(Player.transform.position, spot) < 0.6f, 300));

        // Read through the PropBehaviour base type, because only front, the spot the player must
        // reach, is used.
        PropBehaviour fridge = GameObject.Find("room_D0_refrigerator").GetComponent<DrinkInteraction>();
        Tap(fridge.transform.position);
        // Up to 600 frames, since the walk comes before the Drinking flag is set.
        Assert.True(Engine.RunUntil(() => PlayerAnimator.GetBool("Drinking"), 600));
        Assert.True(Flat(Player.transform.position, fridge.front.position) < 1f);
    }

    [Fact]
    public void EachPropPlaysItsOwnAction()
    {
        StartRoom();
        // Four props 2.5 apart in one row, so each tap reaches only one.
        PlaceSaved(("items_furniture1_armchair", new Vector3(-5f, 0.5f, -9f)), ("items_furniture3_tvstand", new Vector3(-2.5f, 0.5f, -9f)),
            ("items_toys_robot", new Vector3(2.5f, 0.5f, -9f)), ("items_pirate_hook", new Vector3(5f, 0.5f, -9f)));

        // The hook is kept out of this loop because it also swaps objects.
        foreach ((string prop, string action) in new[] { ("items_furniture1_armchair", "Sit"), ("items_furniture3_tvstand", "Observe"), ("items_toys_robot", "Dancing") })
        {
            Tap(GameObject.Find(prop).transform.position);
            Assert.True(Engine.RunUntil(() => PlayerAnimator.GetBool(action), 600), prop);
        }

        GameObject hook = GameObject.Find("items_pirate_hook");
        // Transform.Find is used because it finds the child even while it is inactive, which
        // GameObject.Find does not.
        GameObject weapon = Player.transform.Find("items_pirate_hook").gameObject;
        Tap(hook.transform.position);
        Assert.True(Engine.RunUntil(() => PlayerAnimator.GetBool("Weapons"), 600));
        Assert.True(weapon.activeSelf);
        Assert.False(hook.activeSelf);

        // Walking off puts the weapon back.
        Tap(new Vector3(0f, 0f, -6f));
        // One Step after tapping the floor is enough for the swap back.
        Engine.Step();
        Assert.False(weapon.activeSelf);
        Assert.True(hook.activeSelf);
    }

    [Fact]
    public void TapsDoNothingOverAnOpenPanelOrWhileTheRoomIsBusy()
    {
        StartRoom();
        Vector3 start = Player.transform.position;
        Vector3 fridge = GameObject.Find("room_D0_refrigerator").transform.position;

        Menu.settingsBtn.onClick.Invoke();
        // overGui marks the tap as over UI; with settings open, neither the floor nor the fridge
        // may move the player.
        Tap(new Vector3(3f, 0f, -7f), overGui: true);
        Tap(fridge, overGui: true);
        Engine.RunFrames(60);
        // Sixty frames are enough for a walk to begin, so an unchanged position shows no walk
        // started.
        Assert.Equal(start, Player.transform.position);

        Menu.settingsBackBtn.onClick.Invoke();
        // With the room in its character state, taps not over UI are ignored too.
        Send(ServiceShareData.MSG_CHARACTER_CUSTOMIZATION);
        Engine.Step();
        Tap(new Vector3(3f, 0f, -7f));
        Tap(fridge);
        Engine.RunFrames(60);
        Assert.Equal(start, Player.transform.position);
    }

    [Fact]
    public void ATapOnAMiniGameMachineAsksToPlayNoClosesTheQuestionAndYesLoadsThatGame()
    {
        StartRoom();
        PlaceSaved(("items_casino_slots", new Vector3(-3f, 0.5f, -9f)), ("items_retrogames_arcade", new Vector3(3f, 0.5f, -9f)));
        GameInteraction game = Object.FindObjectOfType<GameInteraction>();
        // The one prompt read here is used for both machines below.
        GameObject prompt = Field<GameObject>(game, "notificationGame");

        Tap(GameObject.Find("items_casino_slots").transform.position);
        Assert.True(prompt.activeSelf);
        prompt.transform.Find("btnNo").GetComponent<Button>().onClick.Invoke();
        Assert.False(prompt.activeSelf);
        Engine.RunFrames(60);
        // Sixty frames after No, the Room is still the active scene, so No loads nothing.
        Assert.Equal(ServiceShareData.SCENE_ROOM, SceneManager.GetActiveScene().name);

        Tap(GameObject.Find("items_retrogames_arcade").transform.position);
        Assert.True(prompt.activeSelf);
        prompt.transform.Find("btnYes").GetComponent<Button>().onClick.Invoke();
        Assert.False(prompt.activeSelf);
        // Yes on the arcade leads to the BubbleUp scene.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == ServiceShareData.SCENE_BUBBLEUP, 300));
    }

    [Fact]
    public void YesIsRefusedWhileAPanelIsOpen()
    {
        StartRoom();
        PlaceSaved(("items_casino_slots", new Vector3(-3f, 0.5f, -9f)));
        // Waiting until the preloader has finished closing means a refusal below can only come
        // from the open panel.
        Assert.True(Engine.RunUntil(() => !PreloaderScene.Instance.isClosing(), 300));
        GameObject prompt = Field<GameObject>(Object.FindObjectOfType<GameInteraction>(), "notificationGame");
        Tap(GameObject.Find("items_casino_slots").transform.position);
        Menu.achievementsBtn.onClick.Invoke();
        prompt.transform.Find("btnYes").GetComponent<Button>().onClick.Invoke();
        Engine.RunFrames(60);
        Assert.Equal(ServiceShareData.SCENE_ROOM, SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Found anew on each access, because restarts rebuild the RateUs object.
    /// </summary>
    private static GameObject RatePanel { get { return Field<GameObject>(Object.FindObjectOfType<RateUs>(), "panel"); } }

    private static void Answer(string button)
    {
        Field<Button>(Object.FindObjectOfType<RateUs>(), button).onClick.Invoke();
        // Every answer must hide the panel at once.
        Assert.False(RatePanel.activeSelf);
    }

    [Fact]
    public void RateUsAsksFromTheSecondRunAgainAfterLaterAndRecordsTheAnswer()
    {
        StartRoom();
        // The first run never asks.
        Assert.False(RatePanel.activeSelf);

        RestartGame();
        Assert.True(RatePanel.activeSelf);
        Answer("laterBtn");
        // The answer is kept in PlayerPrefs under rate_us, which outlasts RestartGame.
        Assert.Equal("later", PlayerPrefs.GetString("rate_us"));

        RestartGame();
        Assert.True(RatePanel.activeSelf);
        Answer("neverBtn");
        Assert.Equal("never", PlayerPrefs.GetString("rate_us"));

        RestartGame();
        // After never, no later run asks.
        Assert.False(RatePanel.activeSelf);
    }

    [Fact]
    public void RateUsAsksOncePerRunAndNotAgainOnceRated()
    {
        StartRoom();
        RestartGame();
        Assert.True(RatePanel.activeSelf);
        ReloadRoom();
        // A reload within the same run does not ask again.
        Assert.False(RatePanel.activeSelf);

        RestartGame();
        Answer("rateBtn");
        Assert.Equal("rate", PlayerPrefs.GetString("rate_us"));
        RestartGame();
        // After rate, no later run asks.
        Assert.False(RatePanel.activeSelf);
    }

    [Fact]
    public void ACameraRequestMakesItsCameraLiveAndAnswersOnceTheBlendIsOver()
    {
        StartRoom();
        CinemachineBrain brain = Camera.main.GetComponent<CinemachineBrain>();
        // CMMain is the live virtual camera after start.
        Assert.Equal("CMMain", brain.ActiveVirtualCamera.name);

        bool arrived = false;
        // The payload names the target virtual camera and a callback, which here sets arrived.
        Send(ServiceShareData.MSG_ROOM_CAMERA_MOVE, new CameraData("CMCustomize", () => arrived = true));
        Engine.RunFrames(30);
        Assert.Equal("CMCustomize", brain.ActiveVirtualCamera.name);
        // After 30 frames the new camera is live, but the callback waits for the blend to finish.
        Assert.False(arrived);
        // It runs within the next 60 frames, and by then the brain has stopped blending.
        Assert.True(Engine.RunUntil(() => arrived, 60));
        Assert.False(brain.IsBlending);

        Send(ServiceShareData.MSG_ROOM_MAIN);
        Engine.RunFrames(5);
        // The room's main view returns the live camera to CMMain.
        Assert.Equal("CMMain", brain.ActiveVirtualCamera.name);
    }

    [Fact]
    public void TheGameBeginsWithTheSplashWhichLoadsThePreloader()
    {
        Scenes.Join();
        // The splash is built on its own, without StartGame, so MainRoot does not exist yet.
        Scenes.BuildSplash();
        Engine.RunFrames(30);
        // MainRoot compares as false during the splash and only appears once the preloader runs.
        Assert.False(MainRoot.Instance);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Preloader", 60));
        Engine.Step();
        Assert.True(PreloaderScene.Instance);
        Assert.True(MainRoot.Instance);
    }
}

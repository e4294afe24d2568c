/*
 * Drives the Room's storage panel, the collections and claim presenters, level info and the item
 * reveal through Scenes, Model and the MessageBroker. Tests change Model first and then call
 * ReloadRoom, so the presenters are rebuilt from that model. Record subscribes to one message id
 * and collects the payloads for later checks. BuyPirates goes through the store's confirmation,
 * and claim, badge and level-up checks follow from it. OpenStorage and the customize and
 * collections buttons lead into the tabs.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The storage (customize and collections tabs), the collection claim and the level info.</summary>
public class StorageTests : GameTest
{
    /// <summary>
    /// Found on each access, so these follow reloads.
    /// </summary>
    private static PresenterStorageNew Storage { get { return Object.FindObjectOfType<PresenterStorageNew>(); } }

    private static CollectionPresenter Collections { get { return Object.FindObjectOfType<CollectionPresenter>(); } }

    private static ShowCollectionClaimPresenter ClaimPanel { get { return Object.FindObjectOfType<ShowCollectionClaimPresenter>(); } }

    private static List<string> ItemsOf(string collection)
    {
        return ServiceXml.Instance.GetItemsByCollectionId(collection).Select(i => i.id).ToList();
    }

    private static List<object> Record(int id)
    {
        var sent = new List<object>();
        // Never disposed, so it records until the test ends.
        MessageBroker.Default.Receive<MessageBase>().Where(m => m.id == id).Subscribe(m => sent.Add(m.data));
        return sent;
    }

    /// <summary>The Room is built anew (as on coming back from another scene), from the model as it is.</summary>
    private static void ReloadRoom()
    {
        PresenterStorageNew old = Storage;
        MainRoot.Instance.ReloadScene();
        // Waits, within 600 frames, for a storage presenter that is not the old one.
        Assert.True(Engine.RunUntil(() => Storage != null && Storage != old, 600));
        Engine.RunFrames(2);
    }

    /// <summary>The menu's storage button.</summary>
    private static void OpenStorage()
    {
        Scenes.RoomMenu.storageBtn.onClick.Invoke();
        Engine.Step();
        // The panel must be open right after one Step.
        Assert.True(Scenes.RoomPanels["storagePanel"].activeSelf);
    }

    private static string[] Frames()
    {
        // Names of the active frames under collectionsParent in child order, which is the page
        // currently shown.
        return Collections.collectionsParent.transform.Cast<Transform>().Select(t => t.gameObject).Where(g => g.activeSelf).Select(g => g.name).ToArray();
    }

    private static string[] Shown(RewardItem[] slots)
    {
        return slots.Where(s => s.gameObject.activeSelf).Select(s => s.reward.id).ToArray();
    }

    private static void Press(RewardItem slot, EventTriggerType type)
    {
        // Invokes the first matching entry with event data on a null event system; First throws if
        // the slot has no such entry.
        slot.trigger.triggers.First(e => e.eventID == type).callback.Invoke(new PointerEventData(null));
    }

    /// <summary>The store's first rare offer at level 1, the pirates, bought as the player buys it.</summary>
    private static void BuyPirates()
    {
        GameObject store = Scenes.RoomPanels["storePanel"];
        // The store panel is switched on directly and given two frames to fill its offers.
        store.SetActive(true);
        Engine.RunFrames(2);
        ViewStore view = store.GetComponent<ViewStore>();
        Assert.Equal("items_pirate", view.topCollection.id);
        // Picks the top offer's button, then confirms the purchase.
        view.topCollectionList.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
        Engine.Step();
        view.confirmationYesBTN.onClick.Invoke();
        Engine.Step();
        store.SetActive(false);
    }

    [Fact]
    public void CollectionsTabListsClaimableThenStoredThenClaimedFourToAPage()
    {
        StartGame();
        // Paintings fully stored, one ball stored and breakfast claimed give one claimable, one
        // partly stored and one claimed collection.
        Model.itemStorage.AddRange(ItemsOf("items_paintings1"));
        Model.itemStorage.Add("items_balls_baseball");
        Model.collectionClaimed.Add("items_breakfast");
        ReloadRoom();
        OpenStorage();

        Storage.btnCollections.onClick.Invoke();
        Assert.True(Storage.collectionsPanel.activeSelf);
        // Claimable Paintings comes first, then Balls with a stored item, then collections with
        // nothing stored; four fit on a page.
        Assert.Equal(new[] { "Paintings", "Balls", "Furniture", "Vegetables" }, Frames());
        Assert.Equal("1 of 2", Collections.txtCollPage.text);
        StorageCollectionListItem balls = Collections.collectionsParent.transform.GetChild(1).GetComponent<StorageCollectionListItem>();
        // Only the stored baseball shows a count; the other slots stay blank.
        Assert.Equal(new[] { "x1", "", "" }, balls.items.Take(3).Select(v => v.counter.text));
        // First page: previous and first are disabled, next and last enabled.
        Assert.Equal(new[] { false, true, false, true }, new[] { Collections.btnCollPrevious, Collections.btnCollNext, Collections.btnCollFirst, Collections.btnCollLast }.Select(b => b.interactable));

        Collections.btnCollNext.onClick.Invoke();
        Engine.Step();
        Assert.Equal(new[] { "Magazines", "Breakfast" }, Frames());
        // Only the claimed Breakfast, placed last, shows the claim sign.
        Assert.Equal(new[] { false, true }, Collections.collectionsParent.transform.Cast<Transform>().Select(t => t.GetComponent<StorageCollectionListItem>().claimSign.activeSelf));
        Assert.Equal("2 of 2", Collections.txtCollPage.text);
        Assert.Equal(new[] { true, false, true, false }, new[] { Collections.btnCollPrevious, Collections.btnCollNext, Collections.btnCollFirst, Collections.btnCollLast }.Select(b => b.interactable));

        Collections.btnCollFirst.onClick.Invoke();
        Engine.Step();
        Assert.Equal("Paintings", Frames()[0]);
    }

    [Fact]
    public void BuyingACollectionWhoseItemsAreAllStoredClaimsItPutsItsRoomRewardsInCustomizeAndShowsTheClaimPanel()
    {
        StartGame();
        // Every pirate item is stored before the purchase, so buying completes the collection.
        Model.itemStorage.AddRange(ItemsOf("items_pirate"));
        List<object> updates = Record(ServiceShareData.MSG_STORAGE_UPDATE);

        BuyPirates();

        // From 0, the claim leaves the model at 120 experience.
        Assert.Equal(120, Model.exp);
        Assert.Equal("items_pirate", Model.collectionClaimed[0]);
        // Exactly one storage update is sent, and it carries the Collection.
        Assert.Equal("items_pirate", ((Collection)updates.Single()).id);
        Assert.True(Scenes.RoomPanels["panelCollectionClaim"].activeSelf);
        Assert.Equal("Pirate", ClaimPanel.collectionName.text);

        OpenStorage();
        Storage.btnCustomize.onClick.Invoke();
        // The collection's room rewards now appear in the customize lists.
        Assert.Equal(new[] { "items_pirate_cursedcoin" }, Shown(Storage.surfaceCustItems));
        Assert.Equal("items_pirate_hook", Shown(Storage.floorCustItems)[0]);
        Storage.btnCustomizeBack.onClick.Invoke();
        Storage.btnCollections.onClick.Invoke();
        Collections.btnCollLast.onClick.Invoke();
        Engine.Step();
        // The claimed collection sorts to the end of the last page.
        Assert.Equal("Pirate", Frames().Last());
    }

    [Fact]
    public void ACollectionStillMissingItemsIsNotClaimed()
    {
        StartGame();
        // Skip(1) leaves one pirate item unstored.
        Model.itemStorage.AddRange(ItemsOf("items_pirate").Skip(1));

        BuyPirates();

        // The bought collection goes to collectionStorage, not collectionClaimed.
        Assert.Equal("items_pirate", Model.collectionStorage[0]);
        Assert.Empty(Model.collectionClaimed);
        Assert.False(Scenes.RoomPanels["panelCollectionClaim"].activeSelf);
        OpenStorage();
        Storage.btnCustomize.onClick.Invoke();
        Assert.Empty(Shown(Storage.surfaceCustItems));
    }

    [Fact]
    public void ACollectionThatABoxCompletesShowsOnTheClaimPanelThereAndItsRewardsAreInCustomizeBackInTheRoom()
    {
        StartGame();
        // Only one paintings item is stored; the test expects the box opened here to complete the
        // collection.
        Model.itemStorage.Add("items_paintings1_2");
        MainRoot.Instance.SwitchScene("Unboxing");
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Unboxing" && Scenes.UnboxingView, 60 * 30));
        Engine.RunFrames(2);
        Input.SetMouse(new Vector3(540f, 960f, 0f));
        Scenes.UnboxingView.btnClickArea.onClick.Invoke();
        Engine.RunFrames(90);
        // Clicks until the box health reaches zero, bounded at 1000 clicks.
        for (int i = 0; i < 1000 && MainRoot.Instance.unboxingModel.boxHealth.Value > 0; i++) Scenes.UnboxingView.btnClickArea.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => ClaimPanel.panel.activeSelf, 30 * 5));

        Assert.Equal("Paintings", ClaimPanel.collectionName.text);
        Assert.Equal("items_paintings1", Model.collectionClaimed[0]);

        Scenes.UnboxingView.btnToMainMenu.onClick.Invoke();
        // Waits for the Room and a storage presenter after leaving Unboxing.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Room" && Storage, 30 * 30));
        Engine.RunFrames(2);
        OpenStorage();
        Storage.btnCustomize.onClick.Invoke();
        Assert.Equal(new[] { "items_paintings1_2", "items_paintings1_3" }, Shown(Storage.wallCustItems).Take(2));
    }

    [Fact]
    public void CustomizeListsClaimedRewardsAndHouseDefaultsByTypeFifteenToAPage()
    {
        StartGame();
        // Nine claimed collections give more surface rewards than one page of fifteen holds.
        Model.collectionClaimed.AddRange(new[] { "items_balls", "items_vegetables", "items_breakfast", "items_fastfood1", "items_kitchen", "items_toys", "items_books", "items_furniture1", "items_paintings1" });
        ReloadRoom();
        OpenStorage();

        Storage.btnCustomize.onClick.Invoke();
        Assert.True(Storage.customizePanel.activeSelf);
        Assert.Equal(15, Shown(Storage.surfaceCustItems).Length);
        Assert.Equal("1 of 2", Storage.txtCustSurfPage.text);
        Assert.True(Storage.btnCustSurfNext.interactable);
        Storage.btnCustSurfNext.onClick.Invoke();
        // The second page holds only the sixteenth.
        Assert.Equal(new[] { "items_books_comics" }, Shown(Storage.surfaceCustItems));
        Assert.False(Storage.btnCustSurfNext.interactable);

        // Floor order: claimed rewards first (the robot, then furniture1's rewards), then the
        // house defaults.
        Assert.Equal(new[] { "items_toys_robot" }.Concat(ServiceXml.Instance.GetCollectionById("items_furniture1").rewardId).Concat(new[] { "room_D0_refrigerator", "room_D0_trashbin" }), Shown(Storage.floorCustItems));
        Assert.Equal(new[] { "items_paintings1_2", "items_paintings1_3", "room_D0_shelf1", "room_D0_shelf2", "room_D0_shelf3" }, Shown(Storage.wallCustItems));
        Assert.Equal("1 of 1", Storage.txtCustWallPage.text);
        // Placed defaults can be taken out; unplaced rewards can be long pressed.
        Assert.True(Storage.floorCustItems[5].deleteButton.gameObject.activeSelf);
        // An unplaced reward has no delete button but its trigger is on.
        Assert.False(Storage.floorCustItems[0].deleteButton.gameObject.activeSelf);
        Assert.True(Storage.floorCustItems[0].trigger.enabled);

        // In house 2 the defaults of the houses below come too, both house-1 bookshelves among them.
        Model.collectionClaimed.Clear();
        // With nothing claimed, only defaults fill the list, so the first five show the lower
        // house's items.
        Model.currentNumberHouse = 2;
        ReloadRoom();
        OpenStorage();
        Storage.btnCustomize.onClick.Invoke();
        Assert.Equal(new[] { "room_D0_refrigerator", "room_D0_trashbin", "room_D1_bookshelf1", "room_D1_bookshelf2", "room_D1_refrigerator" }, Shown(Storage.floorCustItems).Take(5));
    }

    [Fact]
    public void ALongPressStartsPlacingTheRewardInTheRoom()
    {
        StartGame();
        Model.collectionClaimed.Add("items_balls");
        ReloadRoom();
        OpenStorage();
        Storage.btnCustomize.onClick.Invoke();
        List<object> placing = Record(ServiceShareData.MSG_SET_CUSTOMIZE_ITEM);

        RewardItem slot = Storage.surfaceCustItems[0];
        // After five frames the fill is past half but nothing has been sent; the press completes
        // after ten.
        Press(slot, EventTriggerType.PointerDown);
        Engine.RunFrames(5);
        Assert.Empty(placing);
        Assert.True(slot.fill.fillAmount > 0.5f);
        Engine.RunFrames(5);

        Assert.Equal("items_balls_baseball", ((Reward)placing.Single()).id);
        // Completion resets the fill, closes the storage, sets isLongTap and stops camera moves
        // while placing.
        Assert.Equal(0f, slot.fill.fillAmount);
        Assert.False(Scenes.RoomPanels["storagePanel"].activeSelf);
        Assert.True(RewardPresenter.isLongTap);
        Assert.False(CameraMotor.isMoveCamera);
        Engine.RunFrames(15);
        Assert.Equal("items_balls_baseball", Object.FindObjectsOfType<RewardTransformation>().Single(r => r.isActiveTransformation).name);

        // The first placing's reward popup shows while placing; the bar hides it on back.
        GameObject popup = SceneKit.Get<GameObject>(Storage, "rewardPlacement");
        Assert.True(popup.activeInHierarchy);
        // The hardware back message is published directly.
        MessageBroker.Default.Publish(MessageBase.Create(null, ServiceShareData.MSG_HARDWARE_BACK));
        Engine.Step();
        Assert.False(popup.activeSelf);
    }

    [Fact]
    public void AShortPressOrOneAtTheHouseLimitPlacesNothing()
    {
        StartGame();
        Model.collectionClaimed.Add("items_balls");
        ReloadRoom();
        OpenStorage();
        Storage.btnCustomize.onClick.Invoke();
        List<object> placing = Record(ServiceShareData.MSG_SET_CUSTOMIZE_ITEM);
        RewardItem slot = Storage.surfaceCustItems[0];

        // Released after five frames, before the fill completes, so nothing is sent.
        Press(slot, EventTriggerType.PointerDown);
        Engine.RunFrames(5);
        Press(slot, EventTriggerType.PointerUp);
        Engine.RunFrames(10);
        Assert.Empty(placing);

        // Puts the room count at the limit listed at the next index; the popup text then reads 60
        // / 60.
        Model.currentCountItemsRoom = Model.custimizeLimitItems[Model.currentNumberHouse + 1];
        Input.SetMouse(slot.transform.position);
        Press(slot, EventTriggerType.PointerDown);
        GameObject popup = SceneKit.Get<GameObject>(Storage, "ExceedingLimitPopup");
        Assert.True(popup.activeSelf);
        Assert.Equal("60 / 60", SceneKit.Get<TMPro.TextMeshProUGUI>(Storage, "countLimitTextExceeding").text);
        // The popup hides by itself within 45 frames, nothing is sent and the storage stays open.
        Engine.RunFrames(45);
        Assert.Empty(placing);
        Assert.False(popup.activeSelf);
        Assert.True(Scenes.RoomPanels["storagePanel"].activeSelf);
    }

    [Fact]
    public void RemovingARewardFromTheRoomDropsItsSaveAndLowersTheCount()
    {
        StartGame();
        OpenStorage();
        Storage.btnCustomize.onClick.Invoke();
        List<object> removed = Record(ServiceShareData.MSG_REMOVE_CUSTOMIZE_ITEM);
        // The first floor slot is the placed fridge.
        RewardItem fridge = Storage.floorCustItems[0];
        Assert.Equal("room_D0_refrigerator", fridge.reward.id);
        Assert.NotNull(GameObject.Find("room_D0_refrigerator"));

        fridge.deleteButton.onClick.Invoke();
        Engine.Step();

        Assert.Equal("room_D0_refrigerator", ((Reward)removed.Single()).id);
        Assert.DoesNotContain(Model.saveReward, r => r.GetName == "room_D0_refrigerator");
        // Five default rewards minus the fridge leave 4, shown against a limit of 60.
        Assert.Equal(4, Model.currentCountItemsRoom);
        Assert.Equal("4 / 60", SceneKit.Get<TMPro.TextMeshProUGUI>(Storage, "countLimitText").text);
        // The fridge slot turns back into an unplaced reward that can be long pressed.
        Assert.False(fridge.deleteButton.gameObject.activeSelf);
        Assert.True(fridge.trigger.enabled);
        Assert.Null(GameObject.Find("room_D0_refrigerator"));
    }

    [Fact]
    public void TheNewRewardsCountAndTheClaimableCollectionsCountReachTheBadges()
    {
        StartGame();
        List<object> storageBadge = Record(ServiceShareData.MSG_NOTIFICATION_STORAGE);
        Model.itemStorage.AddRange(ItemsOf("items_paintings1"));
        Model.itemStorage.AddRange(ItemsOf("items_balls"));
        // Both collections are fully stored, so the reload counts two claimable collections.
        ReloadRoom();

        Assert.Equal(5, storageBadge.Last());
        Assert.Equal("5", Scenes.RoomMenu.txtStorageNotification.text);
        Assert.True(Scenes.RoomMenu.storageNotification.activeSelf);
        Assert.Equal("2", Storage.txtCollectionsNotification.text);
        Assert.Equal("5", Storage.txtCustomizeNotification.text);

        Model.itemStorage.AddRange(ItemsOf("items_pirate"));
        BuyPirates();
        // Claiming the pirates raises the storage badge to 7, while the claimable count stays at
        // 2.
        Assert.Equal("7", Scenes.RoomMenu.txtStorageNotification.text);
        Assert.Equal("2", Storage.txtCollectionsNotification.text);
    }

    [Fact]
    public void LevelInfoShowsSevenLevelsWithTheCurrentMarkedAndALevelUpRefreshesIt()
    {
        StartGame();
        GameObject panel = Scenes.RoomPanels["levelInfoPanel"];
        Scenes.RoomMenu.levelInfoBtn.onClick.Invoke();
        Engine.RunFrames(2);
        Assert.True(panel.activeSelf);
        PresenterLevelInfo info = panel.GetComponent<PresenterLevelInfo>();

        // A fresh save shows 0 of the 150 experience that level 1 needs.
        Assert.Equal("0/150xp", info.txtExp.text);
        Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "7" }, info.levelItems.Select(l => l.levelTxt.text));
        Assert.Equal(info.currentSprite, info.levelItems[0].level.sprite);
        Assert.Equal(info.lockedSprite, info.levelItems[1].level.sprite);
        Assert.Equal(info.rareSprite, info.levelItems[4].item1.sprite);
        // Level 1's second and third items show unlock sprites 6 and 2.
        Assert.Equal(new[] { info.unlockSprites[6], info.unlockSprites[2] }, new[] { info.levelItems[0].item2.sprite, info.levelItems[0].item3.sprite });
        Assert.False(info.levelItems[1].item2.gameObject.activeSelf);

        // A claim that levels up: the claim panel holds the level-up back until it closes.
        Model.itemStorage.AddRange(ItemsOf("items_pirate"));
        // Worked through: 100 + 120 from the claim = 220; less the 150 of level 1 that leaves
        // level 2 at 70 of 300.
        Model.exp = 100;
        BuyPirates();
        Assert.Equal(2, Model.level);
        Assert.Equal("70/300xp", info.txtExp.text);
        // Until the claim panel closes, the list still marks level 1 as current.
        Assert.Equal(info.currentSprite, info.levelItems[0].level.sprite);
        Engine.RunFrames(30);
        ClaimPanel.btnClaim.onClick.Invoke();
        // Thirty frames, the claim button and then 75 frames let the close button become
        // interactable.
        Engine.RunFrames(75);
        Assert.True(ClaimPanel.btnClosePanel.interactable);
        ClaimPanel.btnClosePanel.onClick.Invoke();

        Assert.False(Scenes.RoomPanels["panelCollectionClaim"].activeSelf);
        Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "7" }, info.levelItems.Select(l => l.levelTxt.text));
        // After closing, level 1 is marked unlocked and level 2 current.
        Assert.Equal(info.unlockedSprite, info.levelItems[0].level.sprite);
        Assert.Equal(info.currentSprite, info.levelItems[1].level.sprite);
    }

    [Fact]
    public void AFoundItemShowsWithItsCollectionProgressThenTheScreenThatAskedForItComesBack()
    {
        StartGame();
        // Fifteen frames let the room's delayed set-up finish before the reveal is asked for.
        Engine.RunFrames(15);
        Model.itemStorage.AddRange(new[] { "items_balls_baseball", "items_balls_american" });
        List<object> followUp = Record(ServiceShareData.MSG_FRIENDS_PANEL_OPEN);
        ShowItemPresenter reveal = Object.FindObjectOfType<ShowItemPresenter>();

        // As the friends panel hands over the item a friend sent, to be opened again afterwards.
        MessageBroker.Default.Publish(MessageBase.Create(null, ServiceShareData.MSG_SHOW_ITEM,
            new ShowItemPack(ShowItemEntry.ShowItemType.Item, "items_balls_american", ServiceShareData.MSG_FRIENDS_PANEL_OPEN)));
        Engine.RunFrames(3);

        Assert.True(Scenes.RoomPanels["showItemPanel"].activeSelf);
        Assert.False(Scenes.RoomMenu.storageBtn.interactable);
        Assert.Equal("American", reveal.txtItemName.text);
        ViewCollection progress = reveal.viewCollection;
        Assert.Equal("Balls", progress.txtCollectionName.text);
        // The first three slots differ in frame and opacity; a fourth slot is hidden.
        Assert.Equal(new[] { false, false, true }, progress.itemCollectionList.Take(3).Select(v => v.frame.activeSelf));
        Assert.Equal(new[] { 1f, 0.35f, 1f }, progress.itemCollectionList.Take(3).Select(v => v.preview.color.a));
        Assert.False(progress.itemCollectionList[3].gameObject.activeSelf);
        Assert.Equal("CollectionCommonLocked", progress.collectionState.sprite.name);
        Assert.StartsWith("items_balls_american", reveal.itemParent.transform.GetChild(0).name);
        // Nothing follows while the reveal is open.
        Assert.Empty(followUp);

        reveal.btnRevealItem.onClick.Invoke();
        Engine.Step();
        Assert.False(Scenes.RoomPanels["showItemPanel"].activeSelf);
        Assert.True(Scenes.RoomMenu.storageBtn.interactable);
        // Closing sends the follow-up exactly once, with null data.
        Assert.Null(Assert.Single(followUp));
    }

    [Fact]
    public void InUnboxingTheRevealPutsTheScreenAndTheBoxCooldownAsideUntilItCloses()
    {
        StartGame();
        // The last delivery is set to an hour ago in milliseconds (3600 × 1000); with it the
        // cooldown panel shows in Unboxing.
        MainRoot.Instance.boxSpawnerModel.lastDeliveryTime = MainRoot.Instance.GetLongTime() - 3600L * 1000;
        MainRoot.Instance.SwitchScene("Unboxing");
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Unboxing" && Scenes.UnboxingView, 60 * 30));
        Engine.RunFrames(2);
        GameObject cooldown = Scenes.UnboxingBoxSpawner.cooldownPanel;
        Assert.True(cooldown.activeSelf);
        ShowItemPresenter reveal = Object.FindObjectOfType<ShowItemPresenter>();

        MessageBroker.Default.Publish(MessageBase.Create(null, ServiceShareData.MSG_SHOW_ITEM, new ShowItemPack(ShowItemEntry.ShowItemType.Item, "items_balls_baseball")));
        Engine.RunFrames(3);
        Assert.True(reveal.panel.activeSelf);
        // The reveal hides the unboxing view and the cooldown panel.
        Assert.False(Scenes.UnboxingView.gameObject.activeSelf);
        Assert.False(cooldown.activeSelf);

        reveal.btnRevealItem.onClick.Invoke();
        Engine.Step();
        Assert.False(reveal.panel.activeSelf);
        // Closing the reveal shows both again.
        Assert.True(Scenes.UnboxingView.gameObject.activeSelf);
        Assert.True(cooldown.activeSelf);
    }
}

/*
 * Drives the Room's friends panel through its buttons and the Escape key and checks what it shows.
 * Each test reaches the Room with StartGame, then SignedIn writes the player, the friends and fbOK
 * into ServiceGameSparks before OpenFriends clicks the menu button, so the panel is built from
 * that data. Click and PressBack wrap an action with the frames the presenter needs to react.
 * Published must subscribe to MessageBroker before the action it watches. The last test follows a
 * visit into the VisitRoom scene and back to Room.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The Room's friends panel, opened by the menu's friends button, and the visit. The server is
/// offline, so what it would hand over after a Facebook login (the player, the friends, their
/// requests and rooms) is set where ServiceGameSparks receives it.
/// </summary>
public class FriendsTests : GameTest
{
    static FacebookPresenter OpenFriends()
    {
        // Two frames run before the panel is checked; the assert fails here, before any caller
        // uses the returned presenter.
        Scenes.RoomMenu.friendsBtn.onClick.Invoke();
        Engine.RunFrames(2);
        Assert.True(Scenes.RoomPanels["friendsPanel"].activeSelf);
        return Scenes.RoomPanels["friendsPanel"].GetComponent<FacebookPresenter>();
    }

    static void PressBack()
    {
        // Escape is held for one step and released on the next, so one call is one Back press; the
        // Back test relies on each call closing exactly one layer.
        Input.PressKey(KeyCode.Escape, true);
        Engine.Step();
        Input.PressKey(KeyCode.Escape, false);
        Engine.Step();
    }

    static void Click(Button button)
    {
        // onClick.Invoke runs the listeners without checking interactable, so this fires even a
        // disabled button; tests that care assert interactable first. The frame lets work the
        // click schedules run.
        button.onClick.Invoke();
        Engine.RunFrames(1);
    }

    static List<MessageBase> Published(int id)
    {
        var got = new List<MessageBase>();
        // Only messages published after this subscription are collected, so call it before the
        // action under test and read the list afterwards.
        MessageBroker.Default.Receive<MessageBase>().Where(m => m.id == id).Subscribe(got.Add);
        return got;
    }

    static ItemRequest Request(string id, string itemId, int level = 1)
    {
        // Level defaults to 1, the signed-in player's level; a request at level 2 is above it.
        return new ItemRequest { requestID = id, itemID = itemId, level = level };
    }

    static UserInfo Friend(string id, string name, ItemRequest request = null)
    {
        // Every friend is level 4 with last name Doe, so a row reads "Ann\nDoe" and "Level 4". A
        // friend without a request gets an empty ItemRequest rather than null, which the row shows
        // as no request.
        return new UserInfo { id = id, name = name, first_name = name, last_name = "Doe", level = 4, itemRequest = request ?? new ItemRequest() };
    }

    /// <summary>A Facebook login's answers: ConnectFacebook's player, GetPlayerRequest's request, LoadFriends' and GetPlayer's friends (with the Graph's names), then fbOK.</summary>
    static void SignedIn(ItemRequest own, params UserInfo[] friends)
    {
        ServiceGameSparks gs = ServiceGameSparks.Instance;
        // The own request is kept by reference, so a test that later changes own's fields changes
        // what the panel reads.
        gs.mainUserInfo = new UserInfo { id = "me", name = "Me", level = 1, itemRequest = own };
        // ToList makes a new list, which tests may then change through
        // ServiceGameSparks.Instance.friendsInfo.
        gs.friendsInfo = friends.ToList();
        gs.fbOK = true;
    }

    static FriendInfo Row(FacebookPresenter friends, int index)
    {
        // Inactive rows are included; the index follows the order the friends were given.
        return friends.friendsScrollParent.GetComponentsInChildren<FriendInfo>(true)[index];
    }

    /// <summary>
    /// Server time in seconds; cooldowns are set relative to it, e.g. Now + 3725.
    /// </summary>
    static long Now { get { return ServiceGameSparks.Instance.GetTimeLong(); } }

    [Fact]
    public void NotLoggedInThePanelShowsTheConnectScreenAndConnectingIsCancelledBySignIn()
    {
        StartGame();
        // Subscribed before the connect click so its login message is caught.
        List<MessageBase> loggedIn = Published(ServiceShareData.MSG_FACEBOOK_LOGGEDIN);
        FacebookPresenter friends = OpenFriends();
        Assert.True(friends.connectPanel.activeSelf);
        Assert.False(friends.friendsPanel.activeSelf);

        Click(friends.connectBtn);
        Engine.RunFrames(30);

        // One login message is published, yet nobody is logged in, fbOK stays false and the panel
        // stays on the connect screen.
        Assert.Single(loggedIn);
        Assert.False(ServiceFacebook.Instance.IsLoggedIn());
        Assert.False(ServiceGameSparks.Instance.fbOK);
        Assert.True(friends.panel.activeSelf);
        Assert.True(friends.connectPanel.activeSelf);
        Assert.False(friends.friendsPanel.activeSelf);
        // Cast<Transform> lists the direct children; none means no friend row was built.
        Assert.Empty(friends.friendsScrollParent.transform.Cast<Transform>());
    }

    [Fact]
    public void FriendRowsShowTheirRequestsAndTheRequestButtonFollowsTheOwnRequestsStateAndTime()
    {
        StartGame();
        // Storing the baseball makes Ann's request sendable while Bob's hook is not.
        Model.itemStorage.Add("items_balls_baseball");
        ItemRequest own = new ItemRequest();
        // Ann asks for a stored item at level 1, Bob for an item not stored, Cid for a stored item
        // at level 2, Dan for nothing.
        SignedIn(own,
            Friend("f1", "Ann", Request("r1", "items_balls_baseball")),
            Friend("f2", "Bob", Request("r2", "items_pirate_hook")),
            Friend("f3", "Cid", Request("r3", "items_balls_baseball", 2)),
            Friend("f4", "Dan"));
        FacebookPresenter friends = OpenFriends();

        Assert.False(friends.connectPanel.activeSelf);
        Assert.True(friends.friendsPanel.activeSelf);
        Assert.Equal("Ann\nDoe", Row(friends, 0).nameBox.text);
        Assert.Equal("Level 4", Row(friends, 0).levelBox.text);
        // Sendable: asked at my level or below, and in my storage.
        Assert.True(Row(friends, 0).sendItemButton.gameObject.activeSelf);
        Assert.Equal(Color.white, Row(friends, 0).desiringItem.color);
        // Not in storage, or above my level: shown greyed, not sendable.
        foreach (int i in new[] { 1, 2 })
        {
            Assert.False(Row(friends, i).sendItemButton.gameObject.activeSelf);
            Assert.True(Row(friends, i).nonAvailableRequest.gameObject.activeSelf);
        }
        Assert.True(Row(friends, 3).noRequestImage.gameObject.activeSelf);
        Assert.False(Row(friends, 3).desiringItem.gameObject.activeSelf);

        // The request button is read only after frames run, so each change to own is followed by
        // 16 frames.
        Engine.RunFrames(16);
        Assert.Equal("Request Item", friends.requestButtonText.text);
        Assert.True(friends.requestButton.interactable);

        own.requestID = "REQUEST_1";
        own.itemID = "items_pirate_hook";
        // 3725 s is 1 h 2 min 5 s; the text may read 01:02:04 if a second ticks during the frames.
        own.dateCooldownReady = Now + 3725;
        Engine.RunFrames(16);
        Assert.Contains(friends.requestButtonText.text, new[] { "01:02:05", "01:02:04" });
        Assert.False(friends.requestButton.interactable);

        // Rewarded while the cooldown still runs: the button turns to Claim and is enabled.
        own.isRewarded = true;
        Engine.RunFrames(16);
        Assert.Equal("Claim", friends.requestButtonText.text);
        Assert.True(friends.requestButton.interactable);

        // Once the cooldown is past, it reads Request Item again even though isRewarded is still
        // true.
        own.dateCooldownReady = Now - 1;
        Engine.RunFrames(16);
        Assert.Equal("Request Item", friends.requestButtonText.text);

        // A friend who arrives after the rows were built gets none; the other rows still update.
        ServiceGameSparks.Instance.friendsInfo.Insert(0, Friend("f5", "Eve"));
        // Index 1 is Ann now that Eve sits at 0, yet row 0 shows her new level 5.
        ServiceGameSparks.Instance.friendsInfo[1].level = 5;
        // No frame runs before the asserts, so the rows must update within Publish.
        MessageBroker.Default.Publish(MessageBase.Create(null, ServiceShareData.MSG_FRIENDS_PANEL_UPDATE));
        Assert.Equal("Level 5", Row(friends, 0).levelBox.text);
        Assert.Equal(4, friends.friendsScrollParent.GetComponentsInChildren<FriendInfo>(true).Length);
    }

    [Fact]
    public void RequestingSendingAndClaimingEachGoToTheServerWhichIsOfflineSoNothingChangesAndAnAcceptedClaimIsRevealedThenTheScreenComesBack()
    {
        StartGame();
        Model.itemStorage.Add("items_balls_baseball");
        ItemRequest own = new ItemRequest();
        SignedIn(own, Friend("f1", "Ann", Request("r1", "items_balls_baseball")));
        FacebookPresenter friends = OpenFriends();
        // Kept to show that sending gives no experience.
        int exp = Model.exp;

        // Request: pick an item missing from a collection, confirm.
        Click(friends.requestButton);
        Assert.True(friends.requestPanel.activeSelf);
        // The picker test shows item 1 of the first collection enabled when only the baseball is
        // stored.
        Button missing = friends.collectionsParent.GetComponentsInChildren<StorageCollectionListItem>()[0].items[1].button;
        Assert.True(missing.interactable);
        Click(missing);
        Assert.True(friends.dialogBoxPanel.activeSelf);
        Assert.Equal("Request Basketball from friends?", friends.dialogBoxMessageText.text);
        Click(friends.dlgBoxYesBtn);
        Assert.False(friends.requestPanel.activeSelf);
        Assert.True(friends.friendsPanel.activeSelf);
        // The picker closes on confirm, but with the server offline own.requestID stays unset.
        Assert.Null(own.requestID);

        // Send: the friend's request, confirmed. One click opens the dialog once.
        Click(Row(friends, 0).sendItemButton);
        // DOTween.Kill returns how many tweens it stopped; exactly one on the dialog shows one
        // click started one opening.
        Assert.Equal(1, DG.Tweening.DOTween.Kill(friends.dialogBoxPanel.transform));
        Assert.Equal("Send Baseball to friend?", friends.dialogBoxMessageText.text);
        Click(friends.dlgBoxYesBtn);
        // The baseball stays in storage, exp is unchanged and the friend's request is not
        // rewarded.
        Assert.Equal(new[] { "items_balls_baseball" }, Model.itemStorage);
        Assert.Equal(exp, Model.exp);
        Assert.False(ServiceGameSparks.Instance.friendsInfo[0].itemRequest.isRewarded);

        // Claim: a friend has sent my item, the cooldown still runs.
        own.requestID = "REQUEST_1";
        own.itemID = "items_pirate_hook";
        own.isRewarded = true;
        own.dateCooldownReady = Now + 100;
        Engine.RunFrames(16);
        Click(friends.requestButton);
        // Claiming changes nothing locally: the hook is not added and own is not marked claimed.
        Assert.DoesNotContain("items_pirate_hook", Model.itemStorage);
        Assert.False(own.isClaimed);

        // A claim the server accepted asks for the reveal: the item shows, then the friends screen comes back.
        MessageBroker.Default.Publish(MessageBase.Create(null, ServiceShareData.MSG_FRIENDS_PANEL_REVEAL_ITEM));
        Engine.RunFrames(3);
        ShowItemPresenter reveal = Object.FindObjectOfType<ShowItemPresenter>();
        Assert.False(friends.panel.activeSelf);
        Assert.True(reveal.panel.activeSelf);
        Assert.Equal("Hook", reveal.txtItemName.text);
        reveal.btnRevealItem.onClick.Invoke();
        // One step after the reveal button, the reveal closes and the friends list is back.
        Engine.Step();
        Assert.False(reveal.panel.activeSelf);
        Assert.True(friends.panel.activeSelf);
        Assert.True(friends.friendsPanel.activeSelf);
    }

    [Fact]
    public void BackClosesOnlyTheTopLayerThePanelsBackButtonClosesItAllAndLogoutReturnsToConnect()
    {
        StartGame();
        SignedIn(new ItemRequest(), Friend("f1", "Ann"));

        // The panel's back button closes the picker with the panel, so it reopens on the list.
        FacebookPresenter friends = OpenFriends();
        // Opens the picker, a layer above the list.
        Click(friends.requestButton);
        Click(friends.backBtn);
        Assert.False(friends.panel.activeSelf);
        Assert.False(friends.requestPanel.activeSelf);

        // Opened a second time, one Back still closes one layer.
        friends = OpenFriends();
        Click(friends.requestButton);
        // Picking an item opens the dialog, making three layers: dialog, picker, list.
        Click(friends.collectionsParent.GetComponentsInChildren<StorageCollectionListItem>()[0].items[1].button);

        // Each Back closes only the top layer: the dialog, then the picker, then the panel.
        PressBack();
        Assert.False(friends.dialogBoxPanel.activeSelf);
        Assert.True(friends.requestPanel.activeSelf);
        PressBack();
        Assert.False(friends.requestPanel.activeSelf);
        Assert.True(friends.friendsPanel.activeSelf);
        PressBack();
        Assert.False(friends.panel.activeSelf);

        friends = OpenFriends();
        // Logging out switches to the connect screen without running a frame.
        ServiceFacebook.Instance.LogOut();
        Assert.True(friends.connectPanel.activeSelf);
        Assert.False(friends.friendsPanel.activeSelf);
    }

    [Fact]
    public void ThePickerShowsFourCollectionsAPageAndOffersOnlyTheItemsNotOwned()
    {
        StartGame();
        Model.itemStorage.Add("items_balls_baseball");
        SignedIn(new ItemRequest(), Friend("f1", "Ann"));
        FacebookPresenter friends = OpenFriends();
        Click(friends.requestButton);

        StorageCollectionListItem[] frames = friends.collectionsParent.GetComponentsInChildren<StorageCollectionListItem>();
        // The first page holds the first four collections in the model's order.
        Assert.Equal(Model.collectionStorage.Take(4), frames.Select(f => f.collection.id));
        // Of the first collection, only items 1 and 2 can be picked.
        Assert.Equal(new[] { false, true, true, false }, frames[0].items.Select(i => i.button.interactable));
        Assert.False(friends.btnCollPrevious.interactable);
        Assert.True(friends.btnCollLast.interactable);

        // Last jumps to the final page, page 2, which holds the collections after the first four.
        Click(friends.btnCollLast);
        Engine.RunFrames(1);
        frames = friends.collectionsParent.GetComponentsInChildren<StorageCollectionListItem>();
        Assert.Equal(Model.collectionStorage.Skip(4), frames.Select(f => f.collection.id));
        Assert.Equal("2", friends.txtCollPage.text);
        Assert.False(friends.btnCollNext.interactable);
        Assert.True(friends.btnCollFirst.interactable);
    }

    [Fact]
    public void VisitingAFriendLaysOutTheirHouseAndSavedItemsAndHomeReturnsToTheOwnRoom()
    {
        StartGame();
        // GetPlayer's answer for the friend: the house and the items placed in it.
        UserInfo ann = Friend("f1", "Ann");
        // House 2 selects the third child of Rooms, the only one asserted active during the visit.
        ann.currentNumberHouse = 2;
        // The bin and armchair are placed at their saved transforms; girlfriend2 is asserted not
        // to appear.
        ann.saveReward = new List<SaveReward>
        {
            new SaveReward("room_D0_trashbin", new Vector3(6f, 0.63f, -2f), new Vector3(0f, 90f, 0f), Vector3.one),
            new SaveReward("items_furniture1_armchair", new Vector3(-3f, 0.5f, -6f), Vector3.zero, new Vector3(1.2f, 1.2f, 1.2f)),
            new SaveReward("girlfriend2", new Vector3(-3f, 0f, -3f), Vector3.zero, Vector3.one),
        };
        SignedIn(new ItemRequest(), ann);
        FacebookPresenter friends = OpenFriends();
        Click(Row(friends, 0).visitFriendButton);
        Assert.Equal("Visit Ann?", friends.dialogBoxMessageText.text);
        Click(friends.dlgBoxYesBtn);
        // Until the preloader's box has opened (0.667 s), the home button is not heard.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "VisitRoom", 600));
        // Extra frames let the visited room finish laying out.
        Engine.RunFrames(30);

        Assert.Same(ann, ServiceGameSparks.Instance.visitedUserInfo);
        Assert.Equal(new[] { false, false, true, false, false }, GameObject.Find("Rooms").transform.Cast<Transform>().Select(t => t.gameObject.activeSelf));
        GameObject bin = GameObject.Find("room_D0_trashbin");
        Assert.Equal(new Vector3(6f, 0.63f, -2f), bin.transform.position);
        Assert.Equal(90f, bin.transform.eulerAngles.y, 3);
        // The bin's collider is off during the visit and on again back home.
        Assert.False(bin.GetComponent<Collider>().enabled);
        Assert.Equal(new Vector3(1.2f, 1.2f, 1.2f), GameObject.Find("items_furniture1_armchair").transform.localScale);
        Assert.Null(GameObject.Find("girlfriend2"));
        // The menu shows the player's own soft currency, not the friend's.
        Assert.Equal(Model.softCurrency.ToString(), Object.FindObjectOfType<ViewMenu>().txtSoftCurrency.text);

        Object.FindObjectOfType<VisitPresenter>().homeButton.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Room", 600));
        Engine.RunFrames(15);
        // Back home the player's own house is active and the friend's armchair is gone.
        Assert.True(GameObject.Find("Rooms").transform.GetChild(Model.currentNumberHouse).gameObject.activeSelf);
        Assert.Null(GameObject.Find("items_furniture1_armchair"));
        Assert.True(GameObject.Find("room_D0_trashbin").GetComponent<Collider>().enabled);
    }
}

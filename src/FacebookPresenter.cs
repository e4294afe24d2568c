/*
 * Drives a friends screen: it waits until ServiceGameSparks reports fbOK, builds one row per entry
 * of ServiceGameSparks.Instance.friendsInfo, and lets the player visit a friend, send a friend the
 * item that friend asked for, or request an item they lack from a paged list of their own
 * collections. Open, close, update, reveal, logout and hardware-back arrive as MessageBroker
 * messages subscribed once in Awake. Button clicks and a half-second refresh timer are subscribed
 * in OnEnable and disposed in OnDisable. Actions needing consent share one dialog box: a Confirm
 * method stores the chosen item, request or friend in a field, opens the box and sets
 * dialogBoxCallback, which DialogBoxYes runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class FacebookPresenter : MonoBehaviour
{
    //My friends menu
    [Header("My friends menu")]
    public GameObject panel;
    public GameObject connectPanel;
    public GameObject friendsPanel;
    public GameObject friendsScrollParent;
    public GameObject prefab;
    public FriendInfo detailInfo;
    public Button connectBtn;
    public Button backBtn;
    
    //Invite friend menu
    [Header("Invite friend menu")]
    public Button inviteBtn;

    //Request item menu
    [Header("Request item menu")]
    public GameObject requestPanel;
    public Button requestButton;
    public TextMeshProUGUI requestButtonText;

    public Image imgRequestedItem;

    public Button requestButtonBack;

    public Button btnCollNext;
    public Button btnCollPrevious;
    public Button btnCollFirst;
    public Button btnCollLast;
    /// <summary>
    /// One-based page of the collection picker; page n shows collectionStorage entries (n-1)*4 up
    /// to n*4-1. It keeps its value when the picker closes, because ShowCollectionsPanel does not
    /// reset it.
    /// </summary>
    private int currentPage = 1;
    public TextMeshProUGUI txtCollPage;

    public GameObject collectionsParent;
    public GameObject collectionPrefabCommon, collectionPrefabRare;

    //DialogBox menu
    [Header("DialogBox menu")]
    public GameObject dialogBoxPanel;
    public TextMeshProUGUI dialogBoxMessageText;
    public Button dlgBoxYesBtn;
    public Button dlgBoxNoBtn;
    public Image dlgBoxPreview;

    /// <summary>
    /// Holds the click and timer subscriptions of one enable period. A new one is made in each
    /// OnEnable, because UniRx disposes at once anything added to a CompositeDisposable that is
    /// already disposed.
    /// </summary>
    private CompositeDisposable disposable;
    /// <summary>
    /// Maps a friend's user id to the row component InitItems made for that friend. UpdateItems
    /// refreshes only friends found here, and the map is null until InitItems first runs.
    /// </summary>
    private Dictionary<string, FriendInfo> friendInfos;

    private FriendInfo meInfo;

    /// <summary>
    /// True once InitItems has built the rows. While it is set InitItems returns at once, and until
    /// it is set UpdateItems does nothing. LogOutFacebook clears it so the next connection rebuilds
    /// the list.
    /// </summary>
    private bool inited;
    /// <summary>
    /// Set by RequestItemConfirm and read by RequestItem when Yes is pressed; DialogBoxNo clears
    /// it.
    /// </summary>
    private Item selectedItem;
    
    /// <summary>
    /// Set by FullfillRequestConfirm and VisitFriendConfirm before the dialog opens. DialogBoxNo
    /// clears the request id but leaves the friend id.
    /// </summary>
    private string selectedRequestId, selectedFriendId;
    /// <summary>
    /// Item id stored by ClaimRequest; the REVEAL_ITEM message uses it once and then empties it.
    /// </summary>
    private string itemIdToReveal;
    
    /// <summary>
    /// Action that DialogBoxYes runs. Each Confirm method assigns it after opening the box, and
    /// DialogBoxNo sets it to null.
    /// </summary>
    private Action dialogBoxCallback;


    /// <summary>
    /// Everything subscribed here goes into disposable, so it all ends in OnDisable.
    /// UpdateFriendsData asks for fresh friend data, and WaitToConnect builds the rows once fbOK
    /// turns true.
    /// </summary>
    private void OnEnable()
    {
        this.disposable = new CompositeDisposable();
        ServiceGameSparks.Instance.UpdateFriendsData();
        inviteBtn.OnClickAsObservable().Subscribe(_ => InviteFriends()).AddTo(this.disposable);
        connectBtn.OnClickAsObservable().Subscribe(dis => Connect()).AddTo(this.disposable);
        backBtn.OnClickAsObservable().Subscribe(_ => MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_FRIENDS_PANEL_CLOSE))).AddTo(this.disposable);
        requestButton.OnClickAsObservable().Subscribe(dis => RequestButtonPressed()).AddTo(this.disposable);
        requestButtonBack.OnClickAsObservable().Subscribe(dis => CloseRequestPanel()).AddTo(this.disposable);
        btnCollNext.OnClickAsObservable().Subscribe(_ => NextCollPage()).AddTo(this.disposable);
        btnCollPrevious.OnClickAsObservable().Subscribe(_ => PreviousCollPage()).AddTo(this.disposable);
        btnCollFirst.OnClickAsObservable().Subscribe(_ => FirstCollPage()).AddTo(this.disposable);
        btnCollLast.OnClickAsObservable().Subscribe(_ => LastCollPage()).AddTo(this.disposable);
        // Timer emits once and completes, and RepeatSafe subscribes again, so UpdateRequestButton
        // runs about every half second while the component is enabled.
        Observable.Timer(TimeSpan.FromSeconds(0.5)).RepeatSafe().Subscribe(_ => UpdateRequestButton()).AddTo(disposable);

        dlgBoxYesBtn.OnClickAsObservable().Subscribe(dis => DialogBoxYes()).AddTo(this.disposable);
        dlgBoxNoBtn.OnClickAsObservable().Subscribe(dis => DialogBoxNo()).AddTo(this.disposable);

        StartCoroutine(WaitToConnect());
    }

    private void Awake()
    {
        // These subscriptions are made once and tied to the GameObject, not to the disposable, so
        // they last across disable and enable.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == (int) ServiceShareData.MSG_FRIENDS_PANEL_OPEN).Subscribe(_ => { panel.SetActive(true); OpenPanel(); }).AddTo(this);
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == (int) ServiceShareData.MSG_FRIENDS_PANEL_UPDATE).Subscribe(_ => UpdateItems()).AddTo(this);
        // Acts only after ClaimRequest has stored an item id. It closes this panel, publishes
        // MSG_SHOW_ITEM with a pack that carries the item id and MSG_FRIENDS_PANEL_OPEN, then
        // empties the id so a repeated message shows nothing.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == (int) ServiceShareData.MSG_FRIENDS_PANEL_REVEAL_ITEM).Subscribe(_ => 
        {
            if(!string.IsNullOrEmpty(itemIdToReveal)) {
                ShowItemPack sip = new ShowItemPack(ShowItemEntry.ShowItemType.Item, itemIdToReveal, (int) ServiceShareData.MSG_FRIENDS_PANEL_OPEN);
                ClosePanel();
                MessageBroker.Default.Publish(MessageBase.Create(this, (int) ServiceShareData.MSG_SHOW_ITEM, sip));
                itemIdToReveal = string.Empty;
            }
        }).AddTo(this);

        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == (int) ServiceShareData.MSG_FRIENDS_PANEL_CLOSE).Subscribe(_ =>
        {
            ClosePanel();
        }).AddTo(this);

        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == (int) ServiceShareData.MSG_FACEBOOK_LOGOUT).Subscribe(_ =>
        {
            LogOutFacebook();
        }).AddTo(this);

        // Back closes only the topmost open layer: the dialog first, then the request panel, then
        // the whole panel. When the panel is hidden the message is ignored.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == (int) ServiceShareData.MSG_HARDWARE_BACK).Subscribe(msg => {
            if(panel.activeSelf) {
                if(dialogBoxPanel.activeSelf) {
                    DialogBoxNo();
                } else if(requestPanel.activeSelf) {
                    CloseRequestPanel();
                } else {
                    ClosePanel();
                }
            }
        }).AddTo(this);
    }

    private void OnDisable()
    {
        this.disposable.Dispose();
    }

    /// <summary>
    /// Login state picks the subpanel. When logged in it also starts WaitToConnect, which still
    /// waits for fbOK before building rows.
    /// </summary>
    private void OpenPanel()
    {
        if (ServiceFacebook.Instance != null && ServiceFacebook.Instance.IsLoggedIn())
        {
            this.connectPanel.SetActive(false);
            this.friendsPanel.SetActive(true);
            StartCoroutine(WaitToConnect());
        }
        else
        {
            this.connectPanel.SetActive(true);
            this.friendsPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Starts a login only when not logged in already; the rows appear once WaitToConnect sees
    /// fbOK.
    /// </summary>
    private void Connect()
    {
        AkSoundEngine.PostEvent("ButtonUI", this.gameObject);
        if (ServiceFacebook.Instance.IsLoggedIn() == false)
        {
            ServiceFacebook.Instance.Login();
            StartCoroutine(WaitToConnect());
        }
    }

    /// <summary>
    /// Checks fbOK every frame. Several of these coroutines can run at the same time (from
    /// OnEnable, OpenPanel and Connect), and the inited guard in InitItems keeps the rows from
    /// being built twice.
    /// </summary>
    private IEnumerator WaitToConnect()
    {
        yield return new WaitUntil(() => ServiceGameSparks.Instance.fbOK);
        this.connectPanel.SetActive(false);
        this.friendsPanel.SetActive(true);
        InitItems();
    }

    /// <summary>
    /// The button is enabled with "Request Item" when the player has no request or its cooldown end
    /// has passed. Otherwise it is disabled and shows the remaining time, unless the request is
    /// rewarded and unclaimed, which turns it into an enabled "Claim". Example: a cooldown end 1000
    /// seconds after GetTimeLong shows "00:16:40".
    /// </summary>
    private void UpdateRequestButton()
    {
        if(ServiceGameSparks.Instance.mainUserInfo != null) {
            ItemRequest myrequest = ServiceGameSparks.Instance.mainUserInfo.itemRequest;
            // Must stay the same test as in RequestButtonPressed, which decides from it what a
            // click does.
            if(string.IsNullOrEmpty(myrequest.requestID) || myrequest.dateCooldownReady < ServiceGameSparks.Instance.GetTimeLong()) {
                requestButton.interactable = true;
                requestButtonText.text = "Request Item";
            } else {
                //cooldown
                requestButton.interactable = false;
                requestButtonText.text = TimeString(myrequest.dateCooldownReady - ServiceGameSparks.Instance.GetTimeLong());
                if(myrequest.isRewarded && !myrequest.isClaimed) {
                    requestButtonText.text = "Claim";
                    imgRequestedItem.color = Color.white;
                    requestButton.interactable = true;
                } else {
                    imgRequestedItem.color = new Color(1f, 1f, 1f, 0.5f);
                }
            }
        }
    }
    
    /// <summary>
    /// Splits a count of seconds into hours, minutes and seconds, each padded to two digits. Hours
    /// are not capped at 24: 90061 gives 25 hours, remainder 61, so the result is "25:01:01".
    /// </summary>
    private string TimeString(long time) {
        string s = string.Empty;
        long hour = time / 3600;
        long min = (time % 3600) / 60;
        long sec = time % 60;

        s = string.Format("{0:00}:{1:00}:{2:00}", hour, min, sec);
        return s;
    }

    /// <summary>
    /// Clearing inited lets the next fbOK rebuild the rows. OpenPanel then shows the connect panel
    /// if the player is no longer logged in.
    /// </summary>
    private void LogOutFacebook() {
        inited = false;
        OpenPanel();
    }

    /// <summary>
    /// With no request, or once the cooldown has passed, a click opens the collection picker.
    /// During the cooldown only a rewarded, unclaimed request reacts, by being claimed; any other
    /// click does nothing.
    /// </summary>
    private void RequestButtonPressed() {
        ItemRequest myrequest = ServiceGameSparks.Instance.mainUserInfo.itemRequest;
        if(string.IsNullOrEmpty(myrequest.requestID) || myrequest.dateCooldownReady < ServiceGameSparks.Instance.GetTimeLong()) {
            ShowCollectionsPanel();
        } else {
            //cooldown
            if(myrequest.isRewarded && !myrequest.isClaimed) {
                ClaimRequest(myrequest.requestID);
            }
        }
    }

    /// <summary>
    /// Shows the player's own requested item unless there is no request or it is claimed. The image
    /// is full opacity when rewarded and half opacity otherwise. The "Claim" text set here is
    /// rewritten by UpdateRequestButton on the next timer tick.
    /// </summary>
    private void UpdateRequest() {
        ItemRequest myrequest = ServiceGameSparks.Instance.mainUserInfo.itemRequest;
        if(string.IsNullOrEmpty(myrequest.requestID) || myrequest.isClaimed) {
            imgRequestedItem.gameObject.SetActive(false);
        } else {
            imgRequestedItem.gameObject.SetActive(true);
            Item item = ServiceXml.Instance.GetItemById(myrequest.itemID);
            imgRequestedItem.sprite = ServiceSprites.Instance.GetPreview(item.preview);
            if(myrequest.isRewarded) {
                requestButtonText.text = "Claim";
                imgRequestedItem.color = Color.white;
            } else {
                imgRequestedItem.color = new Color(1f, 1f, 1f, 0.5f);
            }
        }
    }

    /// <summary>
    /// Destroys any old rows and creates one row per friend, keyed by id, then calls UpdateItems to
    /// fill in names, levels and avatars. A friend with no open request (none, claimed or rewarded)
    /// gets the no-request image. Otherwise the row shows the wanted item, and it offers the send
    /// button only if the player can give it.
    /// </summary>
    private void InitItems()
    {
        if(inited) return;
        foreach (Transform child in this.friendsScrollParent.transform) GameObject.Destroy(child.gameObject);
        this.friendInfos = new Dictionary<string, FriendInfo>();

        UpdateRequest();

        foreach (UserInfo user in ServiceGameSparks.Instance.friendsInfo)
        {
            GameObject li = GameObject.Instantiate(this.prefab, this.friendsScrollParent.transform);
            FriendInfo fInfo = li.GetComponent<FriendInfo>();
            fInfo.nameBox.text = user.name;
            // Dictionary.Add throws if two friends share an id.
            friendInfos.Add(user.id, fInfo);

            ItemRequest request = user.itemRequest;
            fInfo.visitFriendButton.onClick.RemoveAllListeners();
            fInfo.visitFriendButton.onClick.AddListener(() => {
                VisitFriendConfirm(user.name, user.id);
            });

            if(string.IsNullOrEmpty(request.requestID) || request.isClaimed || request.isRewarded) {
                fInfo.noRequestImage.gameObject.SetActive(true);
                fInfo.nonAvailableRequest.gameObject.SetActive(false);
                fInfo.desiringItem.gameObject.SetActive(false);
                fInfo.sendItemButton.gameObject.SetActive(false);
                fInfo.giftIcon.gameObject.SetActive(false);
            } else {
                fInfo.noRequestImage.gameObject.SetActive(false);
                Item item = ServiceXml.Instance.GetItemById(request.itemID);
                fInfo.desiringItem.sprite = ServiceSprites.Instance.GetPreview(item.preview);
                // Sendable only when the request level is at most the player's level and the
                // player's itemStorage holds the item. Example: a request of level 5 with the
                // player at level 5 is sendable, while level 6 shows faded with
                // nonAvailableRequest.
                if(request.level <= MainRoot.Instance.mainModel.level && MainRoot.Instance.mainModel.itemStorage.Contains(request.itemID)) {
                    fInfo.sendItemButton.gameObject.SetActive(true);
                    fInfo.desiringItem.color = Color.white;
                    fInfo.nonAvailableRequest.gameObject.SetActive(false);
                    fInfo.giftIcon.gameObject.SetActive(true);
                    
                    // Copied into locals so the click lambda keeps the ids as they are now.
                    var localId = request.requestID;
                    var localItem = request.itemID;
                    // The click subscription is tied to this component's lifetime, not to the row;
                    // UpdateItems, which runs next, replaces it.
                    fInfo.sendItemButton.OnClickAsObservable().Subscribe(_ =>
                    {
                        FullfillRequestConfirm(localId, localItem);
                        fInfo.sendItemAnimator.SetTrigger("PlayAnim");
                    }).AddTo(this);
                } else {
                    fInfo.sendItemButton.gameObject.SetActive(false);
                    fInfo.nonAvailableRequest.gameObject.SetActive(true);
                    fInfo.giftIcon.gameObject.SetActive(false);
                    fInfo.desiringItem.color = new Color(1f, 1f, 1f, 0.5f);
                }
                fInfo.desiringItem.gameObject.SetActive(true);
            }
        }
        inited = true;
        UpdateItems();
    }

    /// <summary>
    /// Does nothing until InitItems has run. It refreshes the text, level, avatar and request state
    /// of existing rows after InitItems and whenever MSG_FRIENDS_PANEL_UPDATE arrives.
    /// </summary>
    private void UpdateItems() {
        if(friendInfos == null || ServiceGameSparks.Instance == null || !inited) {
            return;
        }

        UpdateRequest();

        foreach (UserInfo user in ServiceGameSparks.Instance.friendsInfo) {
            // A friend added after InitItems ran has no row until the next login builds the rows.
            FriendInfo fInfo;
            if (!friendInfos.TryGetValue(user.id, out fInfo)) continue;
            // Replaces the single name set in InitItems with first and last name on two lines; the
            // visit dialog still uses user.name.
            fInfo.nameBox.text = user.first_name + "\n" + user.last_name;
            fInfo.levelBox.text = "Level " + user.level;
            fInfo.visitFriendButton.onClick.RemoveAllListeners();
            fInfo.visitFriendButton.onClick.AddListener(() => {
                VisitFriendConfirm(user.name, user.id);
            });
            // The avatar switches only when a picture exists, and nothing here switches a row back
            // to the default avatar.
            if (user.picture != null)
            {
                fInfo.fbAvatar.sprite = user.picture;
                fInfo.fbAvatar.gameObject.SetActive(true);
                fInfo.defaultAvatar.gameObject.SetActive(false);
            }

            ItemRequest request = user.itemRequest;
            if(string.IsNullOrEmpty(request.requestID) || request.isClaimed || request.isRewarded) {
                fInfo.noRequestImage.gameObject.SetActive(true);
                fInfo.nonAvailableRequest.gameObject.SetActive(false);
                fInfo.desiringItem.gameObject.SetActive(false);
                fInfo.sendItemButton.gameObject.SetActive(false);
                fInfo.giftIcon.gameObject.SetActive(false);
            } else {
                fInfo.noRequestImage.gameObject.SetActive(false);
                Item item = ServiceXml.Instance.GetItemById(request.itemID);
                fInfo.desiringItem.sprite = ServiceSprites.Instance.GetPreview(item.preview);
                if(request.level <= MainRoot.Instance.mainModel.level && MainRoot.Instance.mainModel.itemStorage.Contains(request.itemID)) {
                    fInfo.sendItemButton.gameObject.SetActive(true);
                    fInfo.nonAvailableRequest.gameObject.SetActive(false);
                    fInfo.desiringItem.color = Color.white;
                    fInfo.giftIcon.gameObject.SetActive(true);
                    
                    var localId = request.requestID;
                    var localItem = request.itemID;                    
                    // Replaces the earlier click subscription, so one click sends one request, the
                    // current one.
                    fInfo.sendItemButton.onClick.RemoveAllListeners();
                    fInfo.sendItemButton.OnClickAsObservable().Subscribe(_ =>
                    {
                        FullfillRequestConfirm(localId, localItem);
                        fInfo.sendItemAnimator.SetTrigger("PlayAnim");
                    }).AddTo(this);
                } else {
                    fInfo.sendItemButton.gameObject.SetActive(false);
                    fInfo.nonAvailableRequest.gameObject.SetActive(true);
                    fInfo.giftIcon.gameObject.SetActive(false);
                    fInfo.desiringItem.color = new Color(1f, 1f, 1f, 0.5f);
                }
                fInfo.desiringItem.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Leaves the collection picker and shows the friends list again.
    /// </summary>
    public void CloseRequestPanel() {
        AkSoundEngine.PostEvent("ButtonUI", this.gameObject);
        this.requestPanel.SetActive(false);
        this.friendsPanel.SetActive(true);
    }

    /// <summary>
    /// Builds the current page of the picker and sets the paging buttons to match it.
    /// </summary>
    public void ShowCollectionsPanel() {
        AkSoundEngine.PostEvent("ButtonUI", this.gameObject);
        requestPanel.SetActive(true);
        friendsPanel.SetActive(false);
        RenderPageItems();
        CheckCollButtons();
    }    
    /// <summary>
    /// True when the player's itemStorage holds each of the collection's first four items. Items
    /// past index 3 are not checked, and a collection with no items counts as full.
    /// </summary>
    public bool CheckFull(Collection collection) {
        bool full = true;
        List<Item> _items = ServiceXml.Instance.GetItemsByCollectionId(collection.id);
        for (int j = 0; j<4; j++) {
            if(j < _items.Count) {
                var find = MainRoot.Instance.mainModel.itemStorage.FindAll(q => q == _items[j].id).Count;
                if (find == 0) {
                    full = false;
                    break;
                }
            }
        }
        return full;
    }

    /// <summary>
    /// Within the first four slots, each item the player lacks gets an enabled button that opens
    /// the request dialog. Owned slots are left as Initialize and Check set them. c.items needs at
    /// least min(4, item count) entries.
    /// </summary>
    private void CollectionItemsSetButtons(StorageCollectionListItem c) {
        List<Item> _items = ServiceXml.Instance.GetItemsByCollectionId(c.collection.id);
        for (int j = 0; j<4; j++) {
            if(j < _items.Count) {
                var find = MainRoot.Instance.mainModel.itemStorage.FindAll(q => q == _items[j].id).Count;
                if (find == 0) {
                    c.items[j].button.interactable = true;
                    // The for variable j is shared by all iterations, so a lambda reading
                    // _items[j] would see j after the loop, which is 4. This local keeps the item
                    // of this slot.
                    Item item = _items[j];
                    c.items[j].button.OnClickAsObservable().Subscribe(_ => RequestItemConfirm(item)).AddTo(this);
                }
            }
        }
    }

    /// <summary>
    /// Asks the server to claim only while the request is rewarded and unclaimed, using the id on
    /// mainUserInfo. It stores the item id either way, so a later REVEAL_ITEM message shows it.
    /// </summary>
    private void ClaimRequest(string requestId)
    {
        Debug.Log("claim");
        if (ServiceGameSparks.Instance.mainUserInfo.itemRequest.isRewarded && !ServiceGameSparks.Instance.mainUserInfo.itemRequest.isClaimed)
        {
            ServiceGameSparks.Instance.ClaimRequest(ServiceGameSparks.Instance.mainUserInfo.itemRequest.requestID);
        }
        itemIdToReveal = ServiceGameSparks.Instance.mainUserInfo.itemRequest.itemID;
    }

    /// <summary>
    /// Stores the item and opens the dialog; the request is sent only if Yes is pressed.
    /// </summary>
    private void RequestItemConfirm(Item item) {
        this.selectedItem = item;
        Sprite preview = ServiceSprites.Instance.GetPreview(item.preview);
        OpenDialogBox("Request " + item.name + " from friends?", preview);
        dialogBoxCallback = RequestItem;
    }

    /// <summary>
    /// Sends the item id together with the level of the item's collection. Friends' rows later
    /// compare that level with their own level before allowing a send.
    /// </summary>
    private void RequestItem() {
        if(this.selectedItem != null) {
            ServiceGameSparks.Instance.CreateRequest(this.selectedItem.id, ServiceXml.Instance.GetCollectionById(this.selectedItem.collectionId).level);
            this.requestPanel.SetActive(false);
            this.friendsPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Runs on Yes and sends the request id stored by FullfillRequestConfirm.
    /// </summary>
    private void FullfillRequest() {
        if(this.selectedRequestId != null) {
            ServiceGameSparks.Instance.FullFillRequest(this.selectedRequestId);
        }
    }

    /// <summary>
    /// Stores only the request id; the item id is used just for the dialog's name and picture.
    /// </summary>
    private void FullfillRequestConfirm(string requestId, string itemId) {
        this.selectedRequestId = requestId;
        Item item = ServiceXml.Instance.GetItemById(itemId);
        Sprite preview = ServiceSprites.Instance.GetPreview(item.preview);
        OpenDialogBox("Send " + item.name + " to friend?", preview);
        dialogBoxCallback = FullfillRequest;
    }

    /// <summary>
    /// Stores the friend id for VisitFriend; the dialog shows no picture.
    /// </summary>
    private void VisitFriendConfirm(string name, string friendId) {
        this.selectedFriendId = friendId;
        OpenDialogBox("Visit " + name + "?", null);
        dialogBoxCallback = VisitFriend;
    }

    /// <summary>
    /// Marks the chosen friend as visited and switches to the visit scene.
    /// </summary>
    private void VisitFriend() {
        ServiceGameSparks.Instance.SetVisitedFriend(this.selectedFriendId);
        MainRoot.Instance.SwitchScene(ServiceShareData.SCENE_VISIT_ROOM);
    }

    /// <summary>
    /// Scale is reset to one before the punch (0.2 larger, 0.1 seconds, vibrato 10, elasticity 1).
    /// Because a punch moves around the current scale, each opening starts from the same size. The
    /// preview is shown only when a sprite is given.
    /// </summary>
    private void OpenDialogBox(string message, Sprite preview = null) {
        dialogBoxPanel.transform.localScale = Vector3.one;
        dialogBoxPanel.SetActive(true);
        dialogBoxPanel.transform.DOPunchScale(0.2f * Vector3.one, 0.1f, 10, 1f);
        dialogBoxMessageText.text = message;
        if(preview != null) {
            dlgBoxPreview.sprite = preview;
            dlgBoxPreview.gameObject.SetActive(true);
        } else {
            dlgBoxPreview.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the box and then runs the stored action; the selection fields stay set.
    /// </summary>
    private void DialogBoxYes() {
        AkSoundEngine.PostEvent("ButtonUI", this.gameObject);
        this.dialogBoxPanel.SetActive(false);
        this.dialogBoxCallback();
    }

    /// <summary>
    /// Cancels: hides the box and drops the pending action and selections, so a later Yes cannot
    /// act on them.
    /// </summary>
    private void DialogBoxNo() {
        AkSoundEngine.PostEvent("ButtonUI", this.gameObject);

        this.dialogBoxPanel.SetActive(false);
        this.dialogBoxCallback = null;
        this.selectedItem = null;
        this.selectedRequestId = null; 
    }

    /// <summary>
    /// Hides the whole panel and the collection picker, so the next opening does not start inside
    /// the picker.
    /// </summary>
    private void ClosePanel()
    {
        panel.SetActive(false);
        requestPanel.SetActive(false);
    }
    
    /// <summary>
    /// Uses the common prefab when rareness is exactly "common" and the rare prefab otherwise.
    /// Request buttons are set after Initialize and Check, so their changes are the last applied
    /// here.
    /// </summary>
    private void InstantiateColllectionFrame(Collection collection, bool isClaimed) {
        if(collection.rareness == "common")
        {
            GameObject li = Instantiate(collectionPrefabCommon, collectionsParent.transform);
            StorageCollectionListItem storageCollection = li.GetComponent<StorageCollectionListItem>();
            storageCollection.Initialize(collection, isClaimed);
            storageCollection.Check();
            CollectionItemsSetButtons(storageCollection);
            li.name = collection.name;
        } 
        else
        {
            GameObject li = Instantiate(collectionPrefabRare, collectionsParent.transform);
            StorageCollectionListItem storageCollection = li.GetComponent<StorageCollectionListItem>();
            storageCollection.Initialize(collection, isClaimed);
            storageCollection.Check();
            CollectionItemsSetButtons(storageCollection);
            li.name = collection.name;

        }
    }

    /// <summary>
    /// Destroys the previous page and builds frames for one page, each marked claimed or not from
    /// collectionClaimed. Example: with 10 collections, page 3 runs i from 8 to min(10, 12) = 10,
    /// giving two frames.
    /// </summary>
    private void RenderPageItems() {
        foreach (Transform child in collectionsParent.transform) GameObject.Destroy(child.gameObject);
        int iLim = (MainRoot.Instance.mainModel.collectionStorage.Count < currentPage * 4) ? MainRoot.Instance.mainModel.collectionStorage.Count : currentPage * 4;
        for (int i = (currentPage -1)*4; i<iLim; i++)
        {
            Collection collection = ServiceXml.Instance.GetCollectionById(MainRoot.Instance.mainModel.collectionStorage[i]);
            if(MainRoot.Instance.mainModel.collectionClaimed.Contains(MainRoot.Instance.mainModel.collectionStorage[i]))
            {
                InstantiateColllectionFrame(collection, true);
            } 
            else
            { //NOT CLAIMED
                InstantiateColllectionFrame(collection, false);
            }
        }

        txtCollPage.text = currentPage.ToString();
    }

    /// <summary>
    /// The page is not clamped here; CheckCollButtons disables Next and Last on the final page.
    /// </summary>
    void NextCollPage()
    {
        currentPage += 1;
        RenderPageItems();
        CheckCollButtons();
    }

    void PreviousCollPage()
    {
        currentPage -= 1;
        RenderPageItems();
        CheckCollButtons();
    }

    void LastCollPage()
    {
        // Integer division gives the page count: 8 collections give 1 + 7/4 = 2, 9 give 3, and 0
        // give 1 + (-1)/4 = 1, because C# truncates toward zero.
        currentPage = 1+ (MainRoot.Instance.mainModel.collectionStorage.Count-1)/4;
        RenderPageItems();
        CheckCollButtons();
    }

    void FirstCollPage()
    {
        currentPage = 1;
        RenderPageItems();
        CheckCollButtons();
    }

    /// <summary>
    /// Example with 9 collections: page 3 disables Next and Last, and page 1 disables Previous and
    /// First. With 4 or fewer collections, page 1 disables all four.
    /// </summary>
    void CheckCollButtons()
    {
        if (currentPage == 1+ (MainRoot.Instance.mainModel.collectionStorage.Count-1)/4) {
            btnCollNext.interactable = false;
            btnCollLast.interactable = false;
        } else {
            btnCollNext.interactable = true;
            btnCollLast.interactable = true;
        }

        if (currentPage == 1) {
            btnCollPrevious.interactable = false;
            btnCollFirst.interactable = false;
        } else {
            btnCollPrevious.interactable = true;
            btnCollFirst.interactable = true;
        }
    }

    /// <summary>
    /// Asks GetFriendFB for friend data and waits while the returned reference is null.
    /// </summary>
    private IEnumerator ShowMyFriendsList()
    {
        ServiceGameSparks.ShareData<Friend> friends = ServiceGameSparks.Instance.GetFriendFB(" facebookID ");
        yield return new WaitWhile(() => friends == null);
        yield return null;
    }

    private void HideMyFriendsList()
    {
    }

    /// <summary>
    /// Gets the friends' requests, waits while the returned reference is null, then shows the
    /// detail view.
    /// </summary>
    private IEnumerator ShowFriendMenu(Friend friend)
    {
        ServiceGameSparks.ShareData<List<ItemRequest>> data = ServiceGameSparks.Instance.GetFriendsRequests();
        yield return new WaitWhile(() => data == null);
        this.detailInfo.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the detail view that ShowFriendMenu shows.
    /// </summary>
    private void HideFriendMenu()
    {
        this.detailInfo.gameObject.SetActive(false);
    }

    private void FullFill()
    {
    }

    private void Visit()
    {
    }

    /// <summary>
    /// Runs from inviteBtn: it opens the invite flow of ServiceFacebook and plays the button sound.
    /// </summary>
    private void InviteFriends()
    {
        ServiceFacebook.Instance.InviteFriends();
        AkSoundEngine.PostEvent("ButtonUI", this.gameObject);
    }

    /// <summary>
    /// Same calls as InviteFriends, run as a coroutine that finishes after one frame.
    /// </summary>
    private IEnumerator ShowInviteMenu()
    {
        ServiceFacebook.Instance.InviteFriends();
        AkSoundEngine.PostEvent("ButtonUI", this.gameObject);
        yield return null;
    }

    private void HideInviteMenu()
    {
    }
}

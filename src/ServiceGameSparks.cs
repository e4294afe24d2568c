/*
 * Wraps the GameSparks backend for the game. Most public methods build one request, send it, and
 * return a holder (SparksIntermedium or the nested ShareData) whose state the response callback
 * sets to complite or incomplite; LoadPlayer can also set error. The two coroutines here wait with
 * WaitWhile until that state leaves unknown and then branch on it. Player progress goes up as one
 * SAVE_PLAYER event built from MainRoot's main and unboxing models, and comes back through
 * LoadPlayer, which rebuilds both models and installs them on MainRoot. Facebook connection,
 * friend lists and friend item requests share the mainUserInfo and friendsInfo fields; callbacks
 * fill these in and announce changes through MessageBroker with MSG_FRIENDS_PANEL_UPDATE.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Globalization;
using UnityEngine;
using UniRx;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

/// <summary>
/// Kept as one persistent instance by Awake, and other code reaches it through the static Instance
/// property.
/// </summary>
public class ServiceGameSparks : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake. Later duplicates destroy themselves before reaching the
    /// assignment, so they leave it unchanged.
    /// </summary>
    public static ServiceGameSparks Instance { get; private set; }
    /// <summary>
    /// Assigned only at the end of ConnectFB, and true when the friend list request succeeded
    /// there. UpdateFriendsData does nothing while it is false.
    /// </summary>
    public bool fbOK;
    /// <summary>
    /// LoadFriends replaces this with a new empty list before its request is sent and fills it when
    /// the response arrives. GetPlayer, FullFillRequest and SetVisitedFriend search it by id, so
    /// lookups made in between find nothing.
    /// </summary>
    public List<UserInfo> friendsInfo;
    /// <summary>
    /// The signed-in player's own profile, created in the ConnectFacebook callback. ClaimRequest,
    /// CreateRequest and GetPlayerRequest read and write its itemRequest, so they depend on that
    /// connection having run first.
    /// </summary>
    public UserInfo mainUserInfo;
    /// <summary>
    /// Holds whichever friendsInfo entry SetVisitedFriend last matched, or null when no entry had
    /// the given id.
    /// </summary>
    public UserInfo visitedUserInfo;
    public bool backFromFriend;

    /// <summary>
    /// A second copy destroys its own GameObject and returns before touching Instance. The first
    /// copy is marked DontDestroyOnLoad, so the cached user and friend data survive scene loads.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Reads the GameSparks connection flag as it stands at the moment of the call; it does not
    /// wait for a connection or retry.
    /// </summary>
    public bool GSAvailiable() //Check Server Connect
    {
        bool _returnValue = GameSparks.Core.GS.Available;
        return _returnValue;
    }

    #region CONNECT FUNCTIONS
    /// <summary>
    /// Starts the Facebook flow and returns at once. The outcome shows only in fbOK, the
    /// SparkUserID preference and whatever the called loads install.
    /// </summary>
    public void ConnectFacebookToGS(string token)
    {
        StartCoroutine(ConnectFB(token));
    }

    /// <summary>
    /// Runs the Facebook login sequence and decides whether local or server progress wins. The
    /// SparkUserID preference holds the backend user id of the last account synced on this device.
    /// When it is empty or differs from the id returned by the connection, the server copy is
    /// loaded; if the server has no save, the local model is uploaded instead. When it matches,
    /// only friends are refreshed. The id is written only after a load or save succeeds, so a
    /// failure makes the next attempt take the same branch again.
    /// </summary>
    IEnumerator ConnectFB(string token)
    {
        ShareData<object> fbLogin = ConnectFacebook(token);
        // Each wait in this coroutine polls every frame until the response callback moves the
        // state off unknown. A request that never gets an answer therefore keeps the coroutine
        // parked here.
        yield return new WaitWhile (() => fbLogin.state == RequestState.unknown);
        // Any result other than complite, such as incomplite for a rejected token, ends the
        // sequence and leaves fbOK as it was.
        if (fbLogin.state != RequestState.complite) yield break;
        // Example: the preference holds account A's id, and the player now connects as account B.
        // The ids differ, so this branch pulls B's progress from the server instead of keeping A's
        // local progress.
        if(string.IsNullOrEmpty(PlayerPrefs.GetString("SparkUserID", string.Empty)) || !PlayerPrefs.GetString("SparkUserID", string.Empty).Equals(fbLogin.main.ToString()))
        {
            // LoadPlayer replaces MainRoot's models inside its callback. By the time this wait
            // ends with complite, the local progress has already been overwritten with the server
            // copy.
            var loadPlayer = Instance.LoadPlayer();
            yield return new WaitWhile (() => loadPlayer.state == RequestState.unknown);
            if(loadPlayer.state == RequestState.complite)
            {
                // Recorded only after a successful load, so a failed load is tried again on the
                // next connection.
                PlayerPrefs.SetString("SparkUserID", fbLogin.main.ToString());
                var getFriends = LoadFriends();
                yield return new WaitWhile (() => getFriends.state == RequestState.unknown);
                // fbOK reflects only whether the friend list itself arrived. Each friend's level,
                // rewards and request come later through the GetPlayer callbacks that LoadFriends
                // starts.
                fbOK = getFriends.state == RequestState.complite;

            }
            else if(loadPlayer.state == RequestState.error)
            {
                // Reached when LoadPlayer got an answer with no player_Data, i.e. this account has
                // no save yet, so the current local progress becomes its first save. An incomplite
                // load matches neither branch, and nothing is recorded.
                var savePlayer = Instance.SavePlayer(MainRoot.Instance.mainModel);
                yield return new WaitWhile (() => savePlayer.state == RequestState.unknown);

                if(savePlayer.state == RequestState.complite)
                {
                    PlayerPrefs.SetString("SparkUserID", fbLogin.main.ToString());
                    var getFriends = LoadFriends();
                    yield return new WaitWhile (() => getFriends.state == RequestState.unknown);
                    fbOK = getFriends.state == RequestState.complite;
                }
            }
        }
        else
        {
            // Same account as the last sync: local progress is kept, and only the friend list is
            // refreshed.
            var getFriends = LoadFriends();
            yield return new WaitWhile (() => getFriends.state == RequestState.unknown);
            fbOK = getFriends.state == RequestState.complite;
        }
        
    }

    /// <summary>
    /// Registers a new account with display name, user name and password. The holder carries only
    /// success or failure; unlike SignIn, no user id is returned.
    /// </summary>
    public SparksIntermedium SignUp(string displayName, string userName, string password)
    {
        SparksIntermedium intermedium = new SparksIntermedium();
        new RegistrationRequest().SetDisplayName(displayName)
            .SetPassword(password)
            .SetUserName(userName)
                .Send((response) =>
            {
                if (response.HasErrors)
                {
                    intermedium.state = RequestState.incomplite;
                    return;
                }
                else
                {
                    intermedium.state = RequestState.complite;
                    return;
                }
            });
        return intermedium;
    }

    /// <summary>
    /// User name and password login. On success main holds the backend user id from the response.
    /// On failure main stays the plain object that the ShareData constructor created.
    /// </summary>
    public ShareData<object> SignIn(string userName, string password)
    {
        ShareData<object> intermedium = new ShareData<object>();
        new AuthenticationRequest().SetUserName(userName)
                                    .SetPassword(password)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    intermedium.state = RequestState.incomplite;
                    return;
                }
                else
                {
                    intermedium.state = RequestState.complite;
                    intermedium.main = response.UserId;
                    return;
                }
            });
        return intermedium;
    }

    /// <summary>
    /// Device-based login. Besides the user id, it copies the response's NewPlayer flag into
    /// newPlayer, which ResetDataCoroutine uses to tell a freshly created account from an existing
    /// one.
    /// </summary>
    public ShareData<object> DeviceSignIn()
    {
        ShareData<object> intermedium = new ShareData<object>();
        new DeviceAuthenticationRequest()
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    intermedium.state = RequestState.incomplite;
                    return;
                }
                else
                {
                    intermedium.state = RequestState.complite;
                    intermedium.main = response.UserId;
                    
                    // NewPlayer is a nullable flag, and reading Value assumes the response carries
                    // it.
                    if (response.NewPlayer.Value)
                    {
                        intermedium.newPlayer = true;
                    }
                    else
                    {
                        intermedium.newPlayer = false;
                    }
                        return;
                }
            });
        return intermedium;
    }

    /// <summary>
    /// Facebook login that passes true to SetDoNotLinkToCurrentPlayer, where ConnectFacebook passes
    /// false. It builds no user profile; only the state and user id are reported.
    /// </summary>
    public ShareData<object> SignInWithFB(string token)
    {
        ShareData<object> intermedium = new ShareData<object>();
        new FacebookConnectRequest()
            .SetAccessToken(token)
            .SetDoNotLinkToCurrentPlayer(true)
            .SetSwitchIfPossible(true)
            .Send((fbauth_response) =>
            {
                if (!fbauth_response.HasErrors)
                {
                    intermedium.state = RequestState.complite;
                    intermedium.main = fbauth_response.UserId;
                }
                else
                {
                    intermedium.state = RequestState.incomplite;
                }
            });
        return intermedium;
    }

    /// <summary>
    /// The Facebook connection used by ConnectFB. Besides reporting the user id, it rebuilds
    /// mainUserInfo from the response, the Facebook service's user id and the current local level.
    /// It then starts two follow-up loads without waiting for either of them.
    /// </summary>
    public ShareData<object> ConnectFacebook(string token)
    {
        ShareData<object> intermedium = new ShareData<object>();
        new FacebookConnectRequest()
            .SetAccessToken(token)
            .SetSwitchIfPossible(true)
            .SetDoNotLinkToCurrentPlayer(false)
            .Send((fbauth_response) =>
            {
                if (!fbauth_response.HasErrors)
                {
                    intermedium.state = RequestState.complite;
                    intermedium.main = fbauth_response.UserId;
                    // A fresh UserInfo replaces any earlier profile, including its item request,
                    // until GetPlayerRequest fills that in again.
                    mainUserInfo = new UserInfo();
                    mainUserInfo.id = fbauth_response.UserId;
                    mainUserInfo.name = fbauth_response.DisplayName;
                    mainUserInfo.fbID = ServiceFacebook.Instance.UserID();
                    // The level comes from the local model at connect time. If ConnectFB then
                    // loads the server copy, LoadPlayer overwrites this with the server level.
                    mainUserInfo.level = MainRoot.Instance.mainModel.level;
                    // Has to follow the assignment of mainUserInfo, because the
                    // GET_PLAYER_REQUESTS callback writes into mainUserInfo.itemRequest.
                    GetPlayerRequest();
                    ServiceFacebook.Instance.LoadUserInfo();

                }
                else
                {
                    intermedium.state = RequestState.incomplite;
                }
            });
        return intermedium;
    }
    #endregion

    #region Save Functions
    /// <summary>
    /// Uploads the whole progress as one SAVE_PLAYER event. The main model comes from the argument,
    /// but the unboxing model is always taken from MainRoot, with a default used when MainRoot has
    /// none. Dictionaries are first flattened into lists of key/value records, and each collection
    /// travels as a JSON string attribute. Some floats and flags go as strings or as 1/0 integers,
    /// and LoadPlayer reverses each of these conversions when reading back.
    /// </summary>
    public SparksIntermedium SavePlayer(MainModel modelMain)
    {
        SparksIntermedium intermedium = new SparksIntermedium();

        var modelUnboxing = MainRoot.Instance.unboxingModel;
        // CheckNull is called on whichever model was chosen, before any of its dictionaries are
        // enumerated below.
        if (modelUnboxing == null) modelUnboxing = ModelUnboxing.SetDefault();
        modelUnboxing.CheckNull();

        // Each dictionary becomes a list of key/value records. For example, an entry with key "a"
        // and value "b" becomes one SceneObject with key "a" and value "b", and LoadPlayer adds
        // the records back into a new dictionary one by one.
        var currentObjectOnScene = new List<SceneObject>();
        foreach (var key in modelMain.currentObjectsOnScene.Keys)
        {
            currentObjectOnScene.Add(new SceneObject() { key = key, value = modelMain.currentObjectsOnScene[key] });
        }

        var houseValue = new List<HouseData>();
        foreach (var key in modelMain.houseValue.Keys)
        {
            houseValue.Add(new HouseData() { key = key, value = modelMain.houseValue[key] });
        }

        var selectedRoomRewards = new List<RewardData>();
        foreach (var key in modelMain.selectedRoomRewards.Keys)
        {
            selectedRoomRewards.Add(new RewardData() { key = key, value = modelMain.selectedRoomRewards[key] });
        }

        var tutorialProgress = new List<TutorialData>();
        foreach (var key in modelMain.tutorialProgress.Keys)
        {
            tutorialProgress.Add(new TutorialData() { key = key, value = modelMain.tutorialProgress[key] });
        }

        var boostCooldowns = new List<FloatReactivePropertyData>();
        foreach (var key in modelUnboxing.boostsCooldowns.Keys)
        {
            // Cooldowns store the reactive property object itself as the value. The two level
            // dictionaries below store only .Value, and LoadPlayer wraps that int in a new
            // IntReactiveProperty.
            boostCooldowns.Add(new FloatReactivePropertyData() { key = key, value = modelUnboxing.boostsCooldowns[key] });
        }

        var boostLVLs = new List<IntReactivePropertyData>();
        foreach (var key in modelUnboxing.boostsLVLs.Keys)
        {
            // Logs every boost key with its level each time a save is built.
            Debug.Log(key + " " + modelUnboxing.boostsLVLs[key].Value);
            boostLVLs.Add(new IntReactivePropertyData() { key = key, value = modelUnboxing.boostsLVLs[key].Value });
        }

        var helpersLvls = new List<IntReactivePropertyData>();
        foreach (var key in modelUnboxing.helpersLVLs.Keys)
        {
            helpersLvls.Add(new IntReactivePropertyData() { key = key, value = modelUnboxing.helpersLVLs[key].Value });
        }

        var completedDialogues = new List<CompletedDialogsData>();
        foreach (var key in modelMain.completedDialogues.Keys)
        {
            // Each dialogue queue is written as an array in dequeue order. LoadPlayer builds a
            // Queue from that array, so the order survives the round trip.
            completedDialogues.Add(new CompletedDialogsData() { key = key, value = modelMain.completedDialogues[key].ToArray() });
        }

        var saveReward = new List<GSSaveReward>();
        foreach (var el in modelMain.saveReward)
        {
            // Each SaveReward is copied into a GSSaveReward record holding its name, position,
            // rotation and scale, which is the form that is serialised.
            saveReward.Add(SaveRewardConversion(el));
        }

        // Attribute names here are upper case, while LoadPlayer reads lower camel-case keys from
        // player_Data: GOLD fills softCurrency from gold, and HARDCURRANCY fills hardCurrency from
        // hardCurrancy. Dog stats, box health and fortune chance go as float.ToString text, which
        // ParseSavedFloat reads back. The two break-up flags go as 1 or 0.
        new GameSparks.Api.Requests.LogEventRequest().SetDurable(true).SetEventKey("SAVE_PLAYER")
            .SetEventAttribute("LEVEL", modelMain.level)
            .SetEventAttribute("EXP", modelMain.exp)
            .SetEventAttribute("GOLD", modelMain.softCurrency)
            .SetEventAttribute("ITEMS_STORAGE", JsonHelper.ToJson(modelMain.itemStorage.ToArray(), false))
            .SetEventAttribute("COLLECTIONS_STORAGE", JsonHelper.ToJson(modelMain.collectionStorage.ToArray(), false))
            .SetEventAttribute("HARDCODEDITEMS", JsonHelper.ToJson(modelMain.hardCodedItems.ToArray(), false))
            .SetEventAttribute("COLLECTIONS_CLAIMED", JsonHelper.ToJson(modelMain.collectionClaimed.ToArray(), false))
            .SetEventAttribute("ACHIEVEMENTS", JsonHelper.ToJson(modelMain.achievements.ToArray(), false))
            .SetEventAttribute("HARDCURRANCY", modelMain.hardCurrency)
            .SetEventAttribute("FINISHEDQUESTS", JsonHelper.ToJson(modelMain.finishedQuests.ToArray(), false))
            .SetEventAttribute("CURRENTQUESTS", JsonHelper.ToJson(modelMain.currentQuests.ToArray(), false))
            .SetEventAttribute("TIMEFROMLASTDIALOGUE", modelMain.timeFromLastDialogue)
            .SetEventAttribute("COMPLETEDDIALOGUES", JsonHelper.ToJson(completedDialogues.ToArray(), false))
            .SetEventAttribute("CURRENTOBJECTSONSCENE", JsonHelper.ToJson(currentObjectOnScene.ToArray(), false))
            .SetEventAttribute("DIALOGUEID", modelMain.dialogueID)
            .SetEventAttribute("CURRENTNUMBERHOUSE", modelMain.currentNumberHouse)
            .SetEventAttribute("DOGLEVEL", modelMain.dogLevel)
            .SetEventAttribute("DOGHUNGER", modelMain.dogHunger.ToString())
            .SetEventAttribute("DOGPLEASURE", modelMain.dogPleasure.ToString())
            .SetEventAttribute("DOGHYGIENE", modelMain.dogHygiene.ToString())
            .SetEventAttribute("DOGEXP", modelMain.dogExp)
            .SetEventAttribute("SELECTEDROOMREWARDS", JsonHelper.ToJson(selectedRoomRewards.ToArray(), false))
            .SetEventAttribute("HOUSEVALUE", JsonHelper.ToJson(houseValue.ToArray(), false))
            .SetEventAttribute("BUBBLEUPRECORD", modelMain.bubbleUpRecord)
            .SetEventAttribute("DAYSINGAME", modelMain.daysInGame)
            .SetEventAttribute("CURRENTFLOOR", modelMain.currentFloor)
            .SetEventAttribute("CURRENTWALLS", modelMain.currentWalls)
            .SetEventAttribute("LASTLOGIN", modelMain.lastLogin)
            .SetEventAttribute("LOVEMETER", modelMain.lovelevel)
            .SetEventAttribute("LOVEMETER2", modelMain.lovelevel2)
            .SetEventAttribute("READYFORBREAKUP", modelMain.isReadyForBreakUp ? 1 : 0)
            .SetEventAttribute("BREAKUPBTN", modelMain.isBreakUpBtnAvailable ? 1 : 0)
            .SetEventAttribute("TUTORIAL", JsonHelper.ToJson(tutorialProgress.ToArray(), false))
            .SetEventAttribute("HEADWEAR", modelMain.headWear)
            .SetEventAttribute("OUTERWEAR", modelMain.outerWear)
            .SetEventAttribute("SHOESWEAR", modelMain.shoesWear)
            .SetEventAttribute("UNDERWEAR", modelMain.underWear)
            .SetEventAttribute("QUESTSREWARDCLAIMED", modelMain.questsRewardClaimed.ToString())
            .SetEventAttribute("LASTASSIGNEDQUESTDATETIME", modelMain.lastClaimedQuestDateTime)

            .SetEventAttribute("BOOSTCOOLDOWNS", JsonHelper.ToJson(boostCooldowns.ToArray(), false))
            .SetEventAttribute("BOOSTLVLS", JsonHelper.ToJson(boostLVLs.ToArray(), false))
            .SetEventAttribute("BOXHEALTH", modelUnboxing.boxHealth.Value.ToString())
            .SetEventAttribute("BOXHEALTHTOTAL", modelUnboxing.boxHealthTotal.ToString())
            .SetEventAttribute("BOXITEMS", JsonHelper.ToJson(modelUnboxing.boxItems.ToArray(), false))
            .SetEventAttribute("BOXTYPE", modelUnboxing.boxType)
            .SetEventAttribute("FORTUNECHANCE", modelUnboxing.fortuneChance.ToString())
            .SetEventAttribute("HELPERSLVLS", JsonHelper.ToJson(helpersLvls.ToArray(), false))
            .SetEventAttribute("TAPACTIVELVL", modelUnboxing.tapActiveLVL.Value)
            .SetEventAttribute("TIMEPAST", modelUnboxing.timePast)
            .SetEventAttribute("INVITEDFRIENDS", JsonHelper.ToJson(modelMain.invitedFriends.ToArray(), false))
            .SetEventAttribute("SAVEREWARD", JsonHelper.ToJson(saveReward.ToArray(), false))
            .SetEventAttribute("WEREPLACEDREWARDS", JsonHelper.ToJson(modelMain.werePlacedRewards.ToArray(), false))

            .SetEventAttribute("GREENCONTAINERLEVEL", modelMain.greenContainerLevel)
            .SetEventAttribute("CRITICALCHANCELEVEL", modelMain.criticalChanceLevel)
            .Send((response) =>
            {
                // Only the send result is recorded; the models passed in are not modified here.
                if (!response.HasErrors)
                {
                    intermedium.state = RequestState.complite;
                }
                else
                {
                    intermedium.state = RequestState.incomplite;
                }
            });
        return intermedium;
    }
    #endregion

    #region Friends Functions
    /// <summary>
    /// Fetches the game-friend list. For each friend it records the id, display name and the
    /// external id stored under FB, then asks GetPlayer for that friend's details. The holder
    /// becomes complite as soon as the list is built, before any of those detail replies are
    /// handled.
    /// </summary>
    public SparksIntermedium LoadFriends()
    {
        // The list is replaced before the request goes out, so friendsInfo reads empty until the
        // response arrives, and stays empty if the request fails.
        friendsInfo = new List<UserInfo>();

        SparksIntermedium intermedium = new SparksIntermedium();
        new ListGameFriendsRequest().Send((response) =>
        {
            if (response.HasErrors)
            {
                intermedium.state = RequestState.incomplite;
            }
            else
            {
                var _friends = response.Friends;
                GSData _data = response.ScriptData;
                foreach (var p in _friends)
                {
                    UserInfo fInfo = new UserInfo();
                    fInfo.id = p.Id;
                    fInfo.name = p.DisplayName;
                    fInfo.fbID = p.ExternalIds.GetString("FB");

                    // This only starts the request. Its reply finds this entry by id in
                    // friendsInfo and fills in level, rewards, house number and item request.
                    GetPlayer(fInfo.id);

                    friendsInfo.Add(fInfo);
                }
                // Called once every friend entry has been added to friendsInfo.
                ServiceFacebook.Instance.LoadFriendsInfo();
                intermedium.state = RequestState.complite;
            }
        });
        return intermedium;
    }

    /// <summary>
    /// Fulfils a friend's item request. Local changes happen only after the server accepts, so a
    /// failed call leaves the inventory unchanged. On success it adds the item's experience to the
    /// player, removes one copy of the item id from itemStorage and marks the friend's request
    /// rewarded. It then updates the achievement, refreshes the friends panel and logs analytics.
    /// </summary>
    public SparksIntermedium FullFillRequest(string requestID)
    {
        SparksIntermedium intermedium = new SparksIntermedium();
        new LogEventRequest().SetEventKey("FULFILL_REQUEST")
            .SetEventAttribute("REQUEST_ID", requestID)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    intermedium.state = RequestState.incomplite;
                }
                else
                {
                    intermedium.state = RequestState.complite;
                    // The friend is found by matching request id, not by player id, so the request
                    // has to be present in friendsInfo, as filled by GetPlayer.
                    UserInfo requestUser = friendsInfo.Find(f => f.itemRequest.requestID == requestID);
                    Item itemReward = ServiceXml.Instance.GetItemById(requestUser.itemRequest.itemID);
                    MainRoot.Instance.AddExperience(itemReward.exp);
                    // List.Remove drops only the first matching id. If the player holds three
                    // copies of an item, two remain.
                    MainRoot.Instance.mainModel.itemStorage.Remove(itemReward.id); 
                    requestUser.itemRequest.isRewarded = true;
                        ServiceAchievementSystem.Instance.UpdateAchievement("achitemssendedtofriends");
                        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_FRIENDS_PANEL_UPDATE));
                        ServiceGameAnalytics.Instance.LogFulfillRequest(itemReward.id);
                }
            });
        return intermedium;
    }

    /// <summary>
    /// Collects the item sent for the player's own request. On success the request is marked
    /// claimed, one copy of the item id is appended to itemStorage, and the panel is told to
    /// refresh and to reveal the item.
    /// </summary>
    public SparksIntermedium ClaimRequest(string requestID)
    {
        SparksIntermedium intermedium = new SparksIntermedium();
        new LogEventRequest().SetEventKey("CLAIM_REQUEST")
            .SetEventAttribute("REQUEST_ID", requestID)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    intermedium.state = RequestState.incomplite;
                }
                else
                {
                    intermedium.state = RequestState.complite;
                    mainUserInfo.itemRequest.isClaimed = true;
                    // The item id comes from mainUserInfo.itemRequest, which GetPlayerRequest or
                    // CreateRequest last filled.
                    Item reward = ServiceXml.Instance.GetItemById(mainUserInfo.itemRequest.itemID);

                    MainRoot.Instance.mainModel.itemStorage.Add(reward.id);
                    MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_FRIENDS_PANEL_UPDATE));
                    MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_FRIENDS_PANEL_REVEAL_ITEM));
                    ServiceGameAnalytics.Instance.LogClaimRequest(reward.id);
                }
            });
        return intermedium;
    }

    /// <summary>
    /// Opens a new item request for the player under an id made of REQUEST_ and a generated value,
    /// sent with the item id and level. Nothing local changes until the server accepts. Then
    /// mainUserInfo.itemRequest is overwritten with the new request, and its claimed and rewarded
    /// flags are cleared.
    /// </summary>
    public SparksIntermedium CreateRequest(string itemID, int itemLevel)
    {
        SparksIntermedium intermedium = new SparksIntermedium();
            string requestId = "REQUEST_" + GenerateRandomUniqueID();
            new LogEventRequest().SetEventKey("CREATE_REQUEST")
            .SetEventAttribute("REQUEST_ID", requestId)
            .SetEventAttribute("ITEM_ID", itemID)
            .SetEventAttribute("LEVEL", itemLevel)
            .Send((response) =>
            {

                if (response.HasErrors)
                {
                    intermedium.state = RequestState.incomplite;
                    Debug.Log("Error with creating new request...");
                }
                else
                {
                    intermedium.state = RequestState.complite;
                    mainUserInfo.itemRequest.dateCreation = GetTimeLong();
                    mainUserInfo.itemRequest.isClaimed = false;
                    mainUserInfo.itemRequest.isRewarded = false;
                    mainUserInfo.itemRequest.itemID = itemID;
                    mainUserInfo.itemRequest.level = itemLevel;
                    // The cooldown is fixed at 28800 seconds, eight hours, and dates are kept in
                    // epoch seconds from GetTimeLong. Example: created at second 1,000,000, the
                    // request becomes ready at 1,028,800.
                    mainUserInfo.itemRequest.timeLeft = 28800L;
                    mainUserInfo.itemRequest.requestID = requestId;
                    mainUserInfo.itemRequest.dateCooldownReady = GetTimeLong() + mainUserInfo.itemRequest.timeLeft;
                        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_FRIENDS_PANEL_UPDATE));
                        ServiceGameAnalytics.Instance.LogCreateRequest(itemID);
                }
            });
        return intermedium;
    }

    /// <summary>
    /// Fetches the player's own open item request into mainUserInfo.itemRequest. The returned
    /// holder's main is never filled, so only its state is meaningful. When the script data has no
    /// player_Data entry, the state is still complite and mainUserInfo is left untouched.
    /// </summary>
    public ShareData<Auction> GetPlayerRequest()
    {
        ShareData<Auction> shareData = new ShareData<Auction>();
        new LogEventRequest().SetEventKey("GET_PLAYER_REQUESTS")
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    shareData.state = RequestState.incomplite;
                }
                else
                {
                    shareData.state = RequestState.complite;
                    var request = response.ScriptData.GetGSData("player_Data");
                    if (request != null)
                    {
                        mainUserInfo.itemRequest.playerID = request.GetString("playerID");
                        mainUserInfo.itemRequest.requestID = request.GetString("requestId");
                        mainUserInfo.itemRequest.itemID = request.GetString("itemId");
                        mainUserInfo.itemRequest.helperID = request.GetString("helperId");
                        mainUserInfo.itemRequest.level = request.GetInt("level").Value;
                        mainUserInfo.itemRequest.isRewarded = request.GetBoolean("isRewarded").Value;
                        mainUserInfo.itemRequest.isClaimed = request.GetBoolean("isClaimed").Value;
                        mainUserInfo.itemRequest.timeLeft = request.GetLong("timeLeft").Value;
                        // timeLeft is divided by 1000 here, i.e. treated as milliseconds, before
                        // being added to epoch seconds, and integer division drops the remainder.
                        // Example: 90,500 left at second 1,000,000 gives a ready time of
                        // 1,000,090. The stored timeLeft keeps the undivided value.
                        mainUserInfo.itemRequest.dateCooldownReady = GetTimeLong() + mainUserInfo.itemRequest.timeLeft/1000;
                            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_FRIENDS_PANEL_UPDATE));
                    }
                }
            });
        return shareData;
    }

    /// <summary>
    /// Lists friends' open item requests. Each entry becomes a new ItemRequest appended to the list
    /// that ShareData pre-built in main; no timing fields are read. The state becomes complite only
    /// after the loop, so a caller that sees complite also sees the whole list.
    /// </summary>
    public ShareData<List<ItemRequest>> GetFriendsRequests()
    {
        ShareData<List<ItemRequest>> shareData = new ShareData<List<ItemRequest>>();
        new LogEventRequest().SetEventKey("GET_REQUESTS_FB")
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    shareData.state = RequestState.incomplite;
                }
                else
                {
                    var _requests = response.ScriptData.GetGSDataList("player_Data");

                    foreach (var r in _requests)
                    {
                        ItemRequest request = new ItemRequest();
                        request.playerID = r.GetString("playerID");
                        request.requestID = r.GetString("requestId");
                        request.itemID = r.GetString("itemId");
                        request.helperID = r.GetString("helperId");
                        request.level = r.GetInt("level").Value;
                        request.isRewarded = r.GetBoolean("isRewarded").Value;
                        request.isClaimed = r.GetBoolean("isClaimed").Value;
                        
                        shareData.main.Add(request);
                    }
                    shareData.state = RequestState.complite;
                }
            });
        return shareData;
    }
#endregion

    #region Auction
    /// <summary>
    /// Lists auctions for one level. Each player_Data entry's JSON is parsed with JsonUtility,
    /// which matches JSON keys to Auction field names, so a key with no matching field is ignored
    /// and the field keeps its default.
    /// </summary>
    public ShareData<List<Auction>> GetAuctions(int level)
    {
        ShareData<List<Auction>> shareData = new ShareData<List<Auction>>();
        new LogEventRequest().SetEventKey("GET_AUCTIONS")
                             .SetEventAttribute("LEVEL", level)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    shareData.state = RequestState.incomplite;
                }
                else
                {
                    var player_data = response.ScriptData;
                    var scriptLst = player_data.GetGSDataList("player_Data");
                    foreach (var a in scriptLst)
                    {
                        // A fresh Auction is parsed per entry and appended to the list that
                        // ShareData created up front.
                        Auction auction = JsonUtility.FromJson<Auction>(a.JSON);
                        shareData.main.Add(auction);
                    }
                    shareData.state = RequestState.complite;
                }
            });
        return shareData;
    }

    /// <summary>
    /// Fetches the player's own auction. Without player_Data, main keeps the empty Auction made by
    /// the ShareData constructor and the state is still complite, so "no auction" shows up as an
    /// Auction with default fields.
    /// </summary>
    public ShareData<Auction> GetPlayerAuction()
    {
        ShareData<Auction> shareData = new ShareData<Auction>();
        new LogEventRequest().SetEventKey("GET_PLAYER_AUCTION")                            
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    shareData.state = RequestState.incomplite;
                }
                else
                {
                    var player_data = response.ScriptData.GetGSData("player_Data");
                    shareData.main = player_data == null ? shareData.main : JsonUtility.FromJson<Auction>(player_data.JSON);
                    shareData.state = RequestState.complite;
                }
            });
        return shareData;
    }
    
    
    /// <summary>
    /// Parses the GET_SUBSCRIBED_AUCTIONS reply the same way GetAuctions does, one Auction per
    /// player_Data entry.
    /// </summary>
    public ShareData<List<Auction>> GetSubscribedAuctions()
    {
        ShareData<List<Auction>> shareData = new ShareData<List<Auction>>();
        new LogEventRequest().SetEventKey("GET_SUBSCRIBED_AUCTIONS")
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    shareData.state = RequestState.incomplite;
                }
                else
                {
                    var player_data = response.ScriptData;
                    var scriptLst = player_data.GetGSDataList("player_Data");
                    foreach (var a in scriptLst)
                    {
                        Auction auction = JsonUtility.FromJson<Auction>(a.JSON);
                        shareData.main.Add(auction);
                    }
                    shareData.state = RequestState.complite;
                }
            });
        return shareData;
    }

    /// <summary>
    /// Fetches one auction by id and parses its player_Data JSON into main, as GetAuctions does for
    /// each entry.
    /// </summary>
    public ShareData<Auction> GetAuction(string auctionID)
    {
        ShareData<Auction> shareData = new ShareData<Auction>();
        new LogEventRequest().SetEventKey("GET_AUCTION")
            .SetEventAttribute("AUCTION_ID", auctionID)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    shareData.state = RequestState.incomplite;
                }
                else
                {
                    var player_data = response.ScriptData.GetGSData("player_Data");
                    shareData.main = JsonUtility.FromJson<Auction>(player_data.JSON);
                    shareData.state = RequestState.complite;
                }
            });
        return shareData;
    }

    /// <summary>
    /// Sends a new auction whose id is AUCTION_ followed by a generated value. The id is neither
    /// kept nor returned, so the caller learns only success or failure.
    /// </summary>
    public SparksIntermedium CreateAuction(string itemID, int itemLevel, int price)
    {
        SparksIntermedium intermedium = new SparksIntermedium();
        new LogEventRequest().SetEventKey("CREATE_AUCTION")
            .SetEventAttribute("AUCTION_ID", "AUCTION_" + GenerateRandomUniqueID())
            .SetEventAttribute("ITEM_ID", itemID)
            .SetEventAttribute("PRICE", price)
            .SetEventAttribute("LEVEL", itemLevel)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    intermedium.state = RequestState.incomplite;
                }
                else
                {
                    intermedium.state = RequestState.complite;
                }
            });
        return intermedium;
    }

    /// <summary>
    /// Claims an auction by id; the caller receives only the success state.
    /// </summary>
    public SparksIntermedium ClaimAuction(string auctionID)
    {
        SparksIntermedium intermedium = new SparksIntermedium();
        new LogEventRequest().SetEventKey("CLAIM_AUCTION")
            .SetEventAttribute("AUCTION_ID", auctionID)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    intermedium.state = RequestState.incomplite;
                }
                else
                {
                    intermedium.state = RequestState.complite;

                    var player_data = response.ScriptData;
                    Auction auction = new Auction();
                    auction.playerID = player_data.GetString("playerID");
                    auction.auctionId = player_data.GetString("auctionID");
                    auction.itemId = player_data.GetString("itemID");
                    auction.price = player_data.GetInt("price").Value;
                    auction.priceMax = player_data.GetInt("priceMax").Value;
                    auction.dateCreation = player_data.GetLong("dateCreation").Value;
                    auction.bidderId = player_data.GetString("bidderID");
                    auction.dateBid = player_data.GetLong("dateBid").Value;
                    auction.isEnded = player_data.GetBoolean("isEnded").Value;
                    auction.isClaimed = player_data.GetBoolean("isClaimed").Value;
                    auction.isRewarded = player_data.GetBoolean("isRewarded").Value;
                }
            });
        return intermedium;
    }

    /// <summary>
    /// Sends a bid of myPrice on the given auction; the holder reports only whether the server
    /// accepted the event.
    /// </summary>
    public SparksIntermedium BidAuction(string auctionID, int myPrice)
    {
        SparksIntermedium intermedium = new SparksIntermedium();
        new LogEventRequest().SetEventKey("BID_AUCTION")
            .SetEventAttribute("AUCTION_ID", auctionID)
            .SetEventAttribute("PRICE", myPrice)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    intermedium.state = RequestState.incomplite;
                }
                else
                {
                    intermedium.state = RequestState.complite;
                }
            });
        return intermedium;
    }

    /// <summary>
    /// Requests the reward for an auction through the REWARD_AUCTION event; only acceptance is
    /// reported.
    /// </summary>
    public SparksIntermedium GetAuctionReward(string auctionID)
    {
        SparksIntermedium intermedium = new SparksIntermedium();
        new LogEventRequest().SetEventKey("REWARD_AUCTION")
            .SetEventAttribute("AUCTION_ID", auctionID)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    intermedium.state = RequestState.incomplite;
                }
                else
                {
                    intermedium.state = RequestState.complite;
                }
            });
        return intermedium;
    }
    #endregion

    #region Leaderboard Funcrions
    /// <summary>
    /// Requests the top five HIGHEST_LEVEL leaderboard entries. The holder reports only whether the
    /// request succeeded.
    /// </summary>
    public SparksIntermedium LoadlLeaderBoard()
    {
        int max_count = 5;
        SparksIntermedium intermedium = new SparksIntermedium();
        new LeaderboardDataRequest_HIGHEST_LEVEL()
            .SetEntryCount(max_count)
            .Send((response) =>
            {
                if(!response.HasErrors)
                {
                    intermedium.state = RequestState.complite;
                }else{
                    intermedium.state = RequestState.incomplite;
                }
            });
        return intermedium;
    }

    /// <summary>
    /// Posts the given level under the LEADERBOARD_LVL event and reports only acceptance.
    /// </summary>
    public SparksIntermedium PostScore(int level)
    {
        SparksIntermedium intermedium = new SparksIntermedium();
        new LogEventRequest().SetEventKey("LEADERBOARD_LVL")
            .SetEventAttribute("LEVEL", level)
            .Send((response) =>
            {
                if(!response.HasErrors)
                {
                    intermedium.state = RequestState.complite;
                }else
                {
                    intermedium.state = RequestState.incomplite;
                }
            });
        return intermedium;
    }
    #endregion

    /// <summary>
    /// Fetches another player's data with GET_PLAYER into a fresh MainModel. It reads the level
    /// from the capitalised Level key and the scene objects from CurrentObjectOnScene, which are
    /// cased differently from the keys LoadPlayer reads for the same data.
    /// </summary>
    public SparksIntermedium LoadFriend(string playerID)
    {
        SparksIntermedium intermedium = new SparksIntermedium();
        new LogEventRequest().SetEventKey("GET_PLAYER")
            .SetEventAttribute("USER_ID", playerID)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    intermedium.state = RequestState.incomplite;
                }
                else
                {
                    intermedium.state = RequestState.complite;

                    var player_data = response.ScriptData.GetGSData("player_Data");

                    MainModel modelMain = new MainModel();
                    modelMain.level = player_data.GetInt("Level").Value;
                    // Cleared first, so only the fetched player's objects end up in the
                    // dictionary.
                    modelMain.currentObjectsOnScene.Clear();

                    var currentObjectOnScene = JsonHelper.FromJsonWrapped<SceneObject>(player_data.GetString("CurrentObjectOnScene")).ToList();
                    currentObjectOnScene.ForEach(box => modelMain.currentObjectsOnScene.Add(box.key, box.value));


                }
            });
        return intermedium;
    }

    /// <summary>
    /// Replaces local progress with the server copy. A response without player_Data is reported as
    /// error, which ConnectFB treats as an account with no save. Otherwise a fresh MainModel and
    /// ModelUnboxing are built, and each field is overwritten only when its key is present, so
    /// missing keys keep the models' defaults. Both models are then installed on MainRoot, the
    /// unboxing model is saved locally, progress is saved and MSG_POST_LOAD is published.
    /// </summary>
    public SparksIntermedium LoadPlayer()
    {
        SparksIntermedium intermedium = new SparksIntermedium();
        new LogEventRequest().SetEventKey("LOAD_PLAYER")
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    intermedium.state = RequestState.incomplite;
                }
                else
                {
                    var player_data = response.ScriptData.GetGSData("player_Data");
                    if (player_data == null)
                    {
                        intermedium.state = RequestState.error;
                        return;
                    }

                    MainModel modelMain = new MainModel();

                    // Each ContainsKey guard skips an absent key; without it, .Value on the
                    // missing nullable would throw and stop the load.
                    if (player_data.ContainsKey("level"))
                        modelMain.level = player_data.GetInt("level").Value;
                    
                    if (player_data.ContainsKey("exp"))
                        modelMain.exp = player_data.GetInt("exp").Value;

                    if (player_data.ContainsKey("gold"))
                        modelMain.softCurrency = player_data.GetInt("gold").Value;

                    if (player_data.ContainsKey("hardCurrancy"))
                        modelMain.hardCurrency = player_data.GetInt("hardCurrancy").Value;

                    if (player_data.ContainsKey("itemsStorage"))
                        modelMain.itemStorage = JsonHelper.FromJsonWrapped<string>(player_data.GetString("itemsStorage")).ToList();

                    if (player_data.ContainsKey("collectionsStorage"))
                        modelMain.collectionStorage = JsonHelper.FromJsonWrapped<string>(player_data.GetString("collectionsStorage")).ToList();

                    if (player_data.ContainsKey("collectionsClaimed"))
                        modelMain.collectionClaimed = JsonHelper.FromJsonWrapped<string>(player_data.GetString("collectionsClaimed")).ToList();

                    if (player_data.ContainsKey("achievements"))
                        modelMain.achievements = JsonHelper.FromJsonWrapped<Achievement>(player_data.GetString("achievements")).ToList();

                    if (player_data.ContainsKey("currentQuests"))
                        modelMain.currentQuests = JsonHelper.FromJsonWrapped<Quest>(player_data.GetString("currentQuests")).ToList();

                    if (player_data.ContainsKey("finishedQuests"))
                        modelMain.finishedQuests = JsonHelper.FromJsonWrapped<int>(player_data.GetString("finishedQuests")).ToList();

                    if (player_data.ContainsKey("currentObjectsOnScene"))
                    {
                        // Dictionary.Add throws on a repeated key, so saved data holding the same
                        // key twice stops this callback, and nothing after it in the load runs.
                        modelMain.currentObjectsOnScene = new Dictionary<string, string>();
                        List<SceneObject> currentObjectOnScene = JsonHelper.FromJsonWrapped<SceneObject>(player_data.GetString("currentObjectsOnScene")).ToList();
                        currentObjectOnScene.ForEach(tuple => modelMain.currentObjectsOnScene.Add(tuple.key, tuple.value));
                    }


                    if (player_data.ContainsKey("loveMeter"))
                        modelMain.lovelevel = player_data.GetInt("loveMeter").Value;

                    if (player_data.ContainsKey("loveMeter2"))
                        modelMain.lovelevel2 = player_data.GetInt("loveMeter2").Value;

                    // Flags come back as the 1/0 integers SavePlayer sends. Any value other than 1
                    // reads as false.
                    if (player_data.ContainsKey("isReadyForBreakUp"))
                        modelMain.isReadyForBreakUp = player_data.GetInt("isReadyForBreakUp").Value == 1;

                    if (player_data.ContainsKey("isBreakUpBtnAvailable"))
                        modelMain.isBreakUpBtnAvailable = player_data.GetInt("isBreakUpBtnAvailable").Value == 1;

                    if (player_data.ContainsKey("dialogueID"))
                        modelMain.dialogueID = player_data.GetInt("dialogueID").Value;

                    if (player_data.ContainsKey("lastLogin"))
                        modelMain.lastLogin = player_data.GetString("lastLogin");

                    if (player_data.ContainsKey("timeFromLastDialogue"))
                        modelMain.timeFromLastDialogue = player_data.GetLong("timeFromLastDialogue").Value;

                    if (player_data.ContainsKey("hardCodedItems"))
                        modelMain.hardCodedItems = JsonHelper.FromJsonWrapped<string>(player_data.GetString("hardCodedItems")).ToList();

                    if (player_data.ContainsKey("currentNumberHouse"))
                        modelMain.currentNumberHouse = player_data.GetInt("currentNumberHouse").Value;

                    if (player_data.ContainsKey("dogLevel"))
                        modelMain.dogLevel = player_data.GetInt("dogLevel").Value;

                    // Floats are stored as text. ParseSavedFloat accepts either a comma or a dot
                    // as the decimal separator.
                    if (player_data.ContainsKey("dogHunger"))
                        modelMain.dogHunger = ParseSavedFloat(player_data.GetString("dogHunger"));

                    if (player_data.ContainsKey("dogPleasure"))
                        modelMain.dogPleasure = ParseSavedFloat(player_data.GetString("dogPleasure"));

                    if (player_data.ContainsKey("dogHygiene"))
                        modelMain.dogHygiene = ParseSavedFloat(player_data.GetString("dogHygiene"));

                    if (player_data.ContainsKey("dogExp"))
                        modelMain.dogExp = player_data.GetInt("dogExp").Value;


                    if (player_data.ContainsKey("bubbleUpRecord"))
                        modelMain.bubbleUpRecord = player_data.GetInt("bubbleUpRecord").Value;

                    if (player_data.ContainsKey("lastDogDate"))
                        modelMain.lastDogDate = player_data.GetString("lastDogDate");

                    if (player_data.ContainsKey("daysInGame"))
                        modelMain.daysInGame = player_data.GetInt("daysInGame").Value;

                    if (player_data.ContainsKey("currentFloor"))
                        modelMain.currentFloor =  player_data.GetString("currentFloor");

                    if (player_data.ContainsKey("currentWalls"))
                        modelMain.currentWalls =  player_data.GetString("currentWalls");

                    if (player_data.ContainsKey("headWear"))
                        modelMain.headWear = player_data.GetString("headWear");

                    if (player_data.ContainsKey("outerWear"))
                        modelMain.outerWear = player_data.GetString("outerWear");

                    if (player_data.ContainsKey("shoesWear"))
                        modelMain.shoesWear = player_data.GetString("shoesWear");

                    if (player_data.ContainsKey("underWear"))
                        modelMain.underWear = player_data.GetString("underWear");

                    if (player_data.ContainsKey("questsRewardClaimed"))
                        modelMain.questsRewardClaimed =  player_data.GetBoolean("questsRewardClaimed").Value;

                    if (player_data.ContainsKey("lastAssignedQuestDateTime"))
                        modelMain.lastClaimedQuestDateTime =  player_data.GetLong("lastAssignedQuestDateTime").Value;

                    if (player_data.ContainsKey("invitedFriends"))
                        modelMain.invitedFriends = JsonHelper.FromJsonWrapped<string>(player_data.GetString("invitedFriends")).ToList();

                    if (player_data.ContainsKey("greenContainerLevel"))
                        modelMain.greenContainerLevel = player_data.GetInt("greenContainerLevel").Value;

                    if (player_data.ContainsKey("criticalChanceLevel"))
                        modelMain.criticalChanceLevel = player_data.GetInt("criticalChanceLevel").Value;

                    if (player_data.ContainsKey("werePlacedRewards"))
                        modelMain.werePlacedRewards = JsonHelper.FromJsonWrapped<string>(player_data.GetString("werePlacedRewards")).ToList();

                    if (player_data.ContainsKey("saveReward"))
                    {
                        // Saved rewards are read as GSSaveReward records and rebuilt as SaveReward
                        // objects from the same four fields, the reverse of SaveRewardConversion.
                        var saveRewardList = JsonHelper.FromJsonWrapped<GSSaveReward>(player_data.GetString("saveReward")).ToList();
                        modelMain.saveReward = new List<SaveReward>();
                        foreach (var el in saveRewardList)
                        {
                            modelMain.saveReward.Add(new SaveReward(el.name, el.transformPos, el.transformRot, el.transformScale));
                        }
                    }

                    if (player_data.ContainsKey("selectedRoomRewards"))
                    {
                        modelMain.selectedRoomRewards = new Dictionary<string, string>();
                        var selectedRewards = JsonHelper.FromJsonWrapped<RewardData>(player_data.GetString("selectedRoomRewards")).ToList();
                        selectedRewards.ForEach(tuple => modelMain.selectedRoomRewards.Add(tuple.key, tuple.value));
                    }

                    if (player_data.ContainsKey("houseValue"))
                    {
                        modelMain.houseValue = new Dictionary<int, int>();
                        var houseVal = JsonHelper.FromJsonWrapped<HouseData>(player_data.GetString("houseValue")).ToList();
                        houseVal.ForEach(tuple => modelMain.houseValue.Add(tuple.key, tuple.value));
                    }


                    if (player_data.ContainsKey("tutorial"))
                    {
                        modelMain.tutorialProgress = new Dictionary<string, bool>();
                        var tutorial = JsonHelper.FromJsonWrapped<TutorialData>(player_data.GetString("tutorial")).ToList();
                        tutorial.ForEach(tuple => modelMain.tutorialProgress.Add(tuple.key, tuple.value));
                    }

                    if (player_data.ContainsKey("completedDialogues"))
                    {
                        modelMain.completedDialogues = new Dictionary<string, Queue<string>>();
                        var completed = JsonHelper.FromJsonWrapped<CompletedDialogsData>(player_data.GetString("completedDialogues")).ToList();
                        // Each saved array becomes a Queue in the same order, reversing
                        // SavePlayer's ToArray.
                        completed.ForEach(tuple => modelMain.completedDialogues.Add(tuple.key, new Queue<string>(tuple.value)));
                    }

                    intermedium.state = RequestState.complite;
                    // CheckNull runs after every key has been applied and before MainRoot receives
                    // the model.
                    modelMain.CheckNull();
                    MainRoot.Instance.mainModel = modelMain;

                    // The unboxing model is rebuilt from scratch the same way; anything absent
                    // from player_Data keeps ModelUnboxing's defaults.
                    ModelUnboxing modelUnboxing = new ModelUnboxing();
                    if (player_data.ContainsKey("boostCooldowns"))
                    {
                        modelUnboxing.boostsCooldowns = new Dictionary<string, UniRx.FloatReactiveProperty>();
                        var boostCooldowns = JsonHelper.FromJsonWrapped<FloatReactivePropertyData>(player_data.GetString("boostCooldowns")).ToList();
                        // Cooldowns are added as the stored FloatReactiveProperty values directly,
                        // while the two level dictionaries wrap plain ints in new
                        // IntReactiveProperty instances.
                        boostCooldowns.ForEach(tuple =>  modelUnboxing.boostsCooldowns.Add(tuple.key, tuple.value ) );
                    }
                    if (player_data.ContainsKey("boostLvls"))
                    {
                        modelUnboxing.boostsLVLs = new Dictionary<string, UniRx.IntReactiveProperty>();
                        var boostLvls = JsonHelper.FromJsonWrapped<IntReactivePropertyData>(player_data.GetString("boostLvls")).ToList();
                        boostLvls.ForEach(tuple =>  modelUnboxing.boostsLVLs.Add(tuple.key, new UniRx.IntReactiveProperty(tuple.value)));
                    }
                    if (player_data.ContainsKey("helpersLevels"))
                    {
                        modelUnboxing.helpersLVLs = new Dictionary<string, UniRx.IntReactiveProperty>();
                        var helpersLvls = JsonHelper.FromJsonWrapped<IntReactivePropertyData>(player_data.GetString("helpersLevels")).ToList();
                        helpersLvls.ForEach(tuple => modelUnboxing.helpersLVLs.Add(tuple.key, new UniRx.IntReactiveProperty(tuple.value)));
                    }
                    if (player_data.ContainsKey("boxHealth"))
                        modelUnboxing.boxHealth = new UniRx.FloatReactiveProperty(ParseSavedFloat(player_data.GetString("boxHealth")));

                    if (player_data.ContainsKey("boxHealthTotal"))
                        modelUnboxing.boxHealthTotal = ParseSavedFloat(player_data.GetString("boxHealthTotal"));

                    if (player_data.ContainsKey("boxItems"))
                        modelUnboxing.boxItems = new List<string>(JsonHelper.FromJsonWrapped<string>(player_data.GetString("boxItems")).ToList());

                    if (player_data.ContainsKey("boxType"))
                        modelUnboxing.boxType = player_data.GetString("boxType");

                    if (player_data.ContainsKey("fortuneChance"))
                        modelUnboxing.fortuneChance = ParseSavedFloat(player_data.GetString("fortuneChance"));

                    if (player_data.ContainsKey("tapActiveLvl"))
                        modelUnboxing.tapActiveLVL = new UniRx.IntReactiveProperty(player_data.GetInt("tapActiveLvl").Value);
                    
                    if (player_data.ContainsKey("timePast"))
                        modelUnboxing.timePast = player_data.GetLong("timePast").Value;

                    modelUnboxing.CheckNull();
                    MainRoot.Instance.unboxingModel = modelUnboxing;

                    // The unboxing model is also written to local storage under SG_MODEL_UNBOXING
                    // before MainRoot saves its progress.
                    ServiceGameSave.Instance.Save(modelUnboxing, "SG_MODEL_UNBOXING");

                    MainRoot.Instance.SaveProgress();
                    // Published last, after both models are installed and saved, so listeners read
                    // the loaded data.
                    MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_POST_LOAD));

                    // mainUserInfo is created in ConnectFacebook, so it can still be null here,
                    // and then the level sync is skipped.
                    if(mainUserInfo != null){
                        mainUserInfo.level = modelMain.level;
                    }
                }
            });
        return intermedium;
    }

    /// <summary>
    /// Fetches one friend's data and writes it into the matching friendsInfo entry: level from the
    /// capitalised Level key, saved rewards and house number. When the script data also holds
    /// player_Request, the friend's item request is copied as well. If no entry has this id,
    /// nothing is written, but the panel update is still published.
    /// </summary>
    public SparksIntermedium GetPlayer(string userId)
    {
        SparksIntermedium intermedium = new SparksIntermedium();
        new LogEventRequest().SetEventKey("GET_PLAYER")
            .SetEventAttribute("USER_ID", userId)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    intermedium.state = RequestState.incomplite;
                }
                else
                {
                    intermedium.state = RequestState.complite;

                    var player_data = response.ScriptData.GetGSData("player_Data");
                    // Matches on the backend id recorded by LoadFriends. A friend list reloaded in
                    // the meantime may hold a different entry object for the same id.
                    UserInfo f = friendsInfo.Find(fr => fr.id == userId);
                    if (f != null)
                    {
                        f.level = player_data.GetInt("Level").Value;  
                            // The friend's reward list is replaced as a whole, not merged.
                            var saveRewardList = JsonHelper.FromJsonWrapped<GSSaveReward>(player_data.GetString("saveReward")).ToList();
                        f.saveReward = new List<SaveReward>();
                        foreach (var el in saveRewardList)
                        {
                            f.saveReward.Add(new SaveReward(el.name, el.transformPos, el.transformRot, el.transformScale));
                        }
                        f.currentNumberHouse = player_data.GetInt("currentNumberHouse").Value;

                        // The request sits beside player_Data under player_Request, not inside it.
                        var request = response.ScriptData.GetGSData("player_Request");
                        if (request != null)
                        {
                            Debug.Log(request.JSON);
                            f.itemRequest.playerID = request.GetString("playerID");
                            f.itemRequest.requestID = request.GetString("requestId");
                            f.itemRequest.itemID = request.GetString("itemId");
                            f.itemRequest.helperID = request.GetString("helperId");
                            f.itemRequest.level = request.GetInt("level").Value;
                            f.itemRequest.isRewarded = request.GetBoolean("isRewarded").Value;
                            f.itemRequest.isClaimed = request.GetBoolean("isClaimed").Value;
                            
                        }
                    }
                        // Published whether or not a matching friend was found.
                        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_FRIENDS_PANEL_UPDATE));
                }
            });

        return intermedium;
           
    }

    /// <summary>
    /// Deletes the player's server data. ResetDataCoroutine calls it before signing in again by
    /// device.
    /// </summary>
    public SparksIntermedium DeletePlayer()
    {
        SparksIntermedium intermedium = new SparksIntermedium();
        new LogEventRequest().SetEventKey("DELETE_PLAYER")
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    intermedium.state = RequestState.incomplite;
                }
                else
                {
                    intermedium.state = RequestState.complite;
                }
            });
        return intermedium;
    }

    /// <summary>
    /// Sends user feedback, adding the device's operating system from SystemInfo and the
    /// application version from Application.
    /// </summary>
    public SparksIntermedium SendFeedback(string name, string email, string message, string device)
    {
        SparksIntermedium intermedium = new SparksIntermedium();
        new LogEventRequest().SetEventKey("SUBMIT_FEEDBACK")
            .SetEventAttribute("NAME", name)
            .SetEventAttribute("EMAIL", email)
            .SetEventAttribute("MESSAGE", message)
            .SetEventAttribute("DEVICE", device)
            .SetEventAttribute("OPERATING_SYSTEM", SystemInfo.operatingSystem)
            .SetEventAttribute("VERSION", Application.version)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    intermedium.state = RequestState.incomplite;
                }
                else
                {
                    intermedium.state = RequestState.complite;
                }
            });
        return intermedium;
    }

    /// <summary>
    /// Looks a player up by Facebook id and puts their level and claimed collections into a new
    /// Friend's model. On failure main stays the Friend built by the ShareData constructor.
    /// </summary>
    public ShareData<Friend> GetFriendFB(string facebookId)
    {
        ShareData<Friend> shareData = new ShareData<Friend>();
        new LogEventRequest().SetEventKey("GET_FRIEND_FB")
            .SetEventAttribute("FB_ID", facebookId)
            .Send((response) =>
            {
                if (!response.HasErrors)
                {
                    var player_data = response.ScriptData.GetGSData("player_Data");

                    MainModel modelMain = new MainModel();
                    modelMain.level = player_data.GetInt("level").Value;
                    modelMain.collectionClaimed = JsonHelper.FromJsonWrapped<string>(player_data.GetString("collectionsClaimed")).ToList();

                    shareData.main = new Friend();
                    shareData.state = RequestState.complite;
                    shareData.main.model = modelMain;
                }
                else
                {
                    shareData.state = RequestState.incomplite;
                }
            });
        return shareData;
    }
#region BubbleUp
    /// <summary>
    /// Submits a mini-game score under SCORE_BUBBLEUP_ATTR, the attribute name
    /// GetBubbleUpLeaderboard reads back from each row.
    /// </summary>
    public SparksIntermedium SendBubbleUpScore(int score)
    {
        SparksIntermedium intermedium = new SparksIntermedium();
        new LogEventRequest().SetEventKey("SCORE_BUBBLEUP_EVT")
            .SetEventAttribute("SCORE_BUBBLEUP_ATTR", score)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    intermedium.state = RequestState.incomplite;
                }
                else
                {
                    intermedium.state = RequestState.complite;
                }
            });
        return intermedium;
    }

    /// <summary>
    /// Reads up to 50 rows of the HIGH_SCORE_BUBBLEUP_LB leaderboard. Each row's score is read from
    /// its JSON under the same attribute name SendBubbleUpScore uses and kept as a string. The rank
    /// is cast to int. The state becomes complite after all rows are added.
    /// </summary>
    public ShareData<List<BubbleUpLeaderboard>> GetBubbleUpLeaderboard()
    {
        ShareData<List<BubbleUpLeaderboard>> shareData = new ShareData<List<BubbleUpLeaderboard>>();
        new LeaderboardDataRequest()
        .SetLeaderboardShortCode("HIGH_SCORE_BUBBLEUP_LB")
        .SetEntryCount(50)
            .Send((response) =>
            {
                if (!response.HasErrors)
                {
                    foreach (LeaderboardDataResponse._LeaderboardData e in response.Data)
                    {
                        BubbleUpLeaderboard board = new BubbleUpLeaderboard(e.UserId, e.JSONData["SCORE_BUBBLEUP_ATTR"].ToString(), e.When, e.City, e.Country,  e.UserName, (int) e.Rank);
                        shareData.main.Add(board);
                    }
                    shareData.state = RequestState.complite;
                }
                else
                {
                    shareData.state = RequestState.incomplite;
                }
            });
        return shareData;
    }
    #endregion

    /// <summary>
    /// Refreshes friend details only after a successful Facebook flow. One GetPlayer request goes
    /// out per friend, and each updates its own entry when it returns. The cached own level is
    /// synced from the local model immediately.
    /// </summary>
    public void UpdateFriendsData()
    {
        if(friendsInfo != null && fbOK)
        {
            foreach (UserInfo user in friendsInfo)
            {
                GetPlayer(user.id);
            }

            if(mainUserInfo != null){
                mainUserInfo.level = MainRoot.Instance.mainModel.level;
            }
        }
    }

    /// <summary>
    /// List.Find returns null when no friend has this id, so visitedUserInfo can become null.
    /// </summary>
    public void SetVisitedFriend(string friendId)
    {
        visitedUserInfo = friendsInfo.Find(f => f.id == friendId);
    }

    /// <summary>
    /// Starts the reset sequence and returns at once. Its outcome shows only in server state and
    /// the SparkUserID preference.
    /// </summary>
    public void ResetData()
    {
        StartCoroutine(ResetDataCoroutine());
    }

    /// <summary>
    /// Wipes the account and starts over. It deletes the server player and signs in by device; only
    /// if the backend reports a new player does it upload the current local model and record the
    /// new id. A failed step, or a device login to an existing player, ends the sequence with
    /// SparkUserID unchanged.
    /// </summary>
    IEnumerator ResetDataCoroutine ()
    {
        var deletePlayer = DeletePlayer();
        yield return new WaitWhile (() => deletePlayer.state == RequestState.unknown);
        if(deletePlayer.state == RequestState.complite)
        {
            var deviceLogin = DeviceSignIn();
            yield return new WaitWhile (() => deviceLogin.state == RequestState.unknown);
            // The local model is uploaded only to a brand-new account, so an existing account's
            // server data is not overwritten here.
            if(deviceLogin.state == RequestState.complite && deviceLogin.newPlayer)
            {
                var savePlayer = SavePlayer(MainRoot.Instance.mainModel);
                yield return new WaitWhile (() => savePlayer.state == RequestState.unknown);
                if(savePlayer.state == RequestState.complite) 
                {
                    PlayerPrefs.SetString("SparkUserID", deviceLogin.main.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Copies a SaveReward's name, position, rotation and scale into the record type that
    /// SavePlayer serialises.
    /// </summary>
    public GSSaveReward SaveRewardConversion(SaveReward saveReward)
    {
        GSSaveReward result = new GSSaveReward()
        {
            name = saveReward.GetName,
            transformPos = saveReward.GetPosition,
            transformRot = saveReward.GetRotation,
            transformScale = saveReward.GetScale
        };
        return result;
    }

    /// <summary>
    /// Whole seconds since the Unix epoch in UTC, with the fraction truncated: 12.9 seconds after a
    /// given second still counts as that second. Request creation and cooldown times use this
    /// scale.
    /// </summary>
    public long GetTimeLong()
    {
        var currentEpochTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;

        return currentEpochTime;
    }


    /// <summary>
    /// Parses floats that ToString may have written under a comma-decimal culture. The comma is
    /// swapped for a dot and the text is read with the invariant culture, so "0,75" and "0.75" both
    /// give 0.75. A null value throws at Replace.
    /// </summary>
    private static float ParseSavedFloat(string value)
    {
        return float.Parse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A new GUID in the N format: 32 hexadecimal digits without hyphens.
    /// </summary>
    private string GenerateRandomLogin()
    {
        string unic = Guid.NewGuid().ToString("N");
        return unic;
    }
    /// <summary>
    /// Joins ID, Unity's Random.value in the range 0 to 1 as text, and the current epoch
    /// milliseconds into one string, and returns GIEncryptor.Encrypt of it.
    /// </summary>
    private string GenerateRandomToken()
    {
        string data =
            "ID" + UnityEngine.Random.value.ToString()
                + string.Empty
                + (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
        return GIEncryptor.Encrypt(data);
    }

    /// <summary>
    /// Built the same way with epoch seconds instead of milliseconds. CreateRequest and
    /// CreateAuction put the result after their REQUEST_ or AUCTION_ prefix, so two calls within
    /// the same second differ only through Random.value.
    /// </summary>
    private string GenerateRandomUniqueID()
    {
        string data =
            "ID" + UnityEngine.Random.value.ToString()
                + GetTimeLong();
        return GIEncryptor.Encrypt(data);
    }

    /// <summary>
    /// Result holder for requests that return data. main is constructed up front, which is why T
    /// needs the new() constraint, so list results can be appended directly. state starts at
    /// unknown, the value the coroutines' WaitWhile loops wait on. newPlayer is set only by
    /// DeviceSignIn.
    /// </summary>
    public sealed class ShareData<T> where T : new()
    {
        public ShareData()
        {
            state = RequestState.unknown;
            // Creating main here lets callbacks append to lists without a null check, and leaves
            // an empty T in place when a request fails or returns nothing.
            main = new T();
        }
        public T main;
        public RequestState state;
        public bool newPlayer;
    }
}

/*
 * A persistent Unity singleton that starts Firebase, seeds and fetches Remote Config values,
 * copies them into PlayerPrefs, and sends gameplay analytics events. Start checks dependencies
 * asynchronously. On success, InitializeFirebase hooks the messaging handlers, sets defaults and
 * calls FetchData, whose continuation FetchComplete activates the fetched values and stores them
 * under the same keys the Get methods read. Screen time totals live in screensTime, measured from
 * sessionStart. LogPlacedRewards, LogRemovedRewards and LogScreens send only when more than 60
 * seconds have passed since sessionStart, and LogScreens resets both. Most other Log methods wrap
 * one LogEvent call with fixed event and parameter names.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Firebase;
using Firebase.Analytics;
using Firebase.Messaging;
using Firebase.RemoteConfig;

public class ServiceFirebaseAnalytics : MonoBehaviour
{
    /// <summary>
    /// Assigned by the first Awake to run and null before that, so callers that run earlier than
    /// that Awake get a null reference here.
    /// </summary>
    public static ServiceFirebaseAnalytics Instance { get; private set; }
    /// <summary>
    /// Stays UnavailableOther until the dependency check's continuation writes the result, which
    /// may happen off the Unity main thread.
    /// </summary>
    DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;

    const string EventRecycleReward = "recycle_reward_claimed";
    const string EventRecycleUpgrade = "recycle_upgrade";
    const string EventQuestReward = "quest_reward_claimed";
    const string EventUnboxingUpgrade = "unboxing_upgrade";
    /// <summary>
    /// Used as the parameter name that carries the count in LogRecycleReward, not as a container
    /// identifier.
    /// </summary>
    const string ParameterRecycleReward = "container";
    const string EventTruckArrived = "truck_arrived";
    /// <summary>
    /// Parameter name for how the truck arrived: a caller value, or "cooldown", "ads" or
    /// "hard_currency" from the fixed variants.
    /// </summary>
    const string ParameterTruckArrived = "manner";
    const string EventClaimedCollections = "collections_claimed";
    const string EventAchievementClaimed = "achievement_claimed";
    const string EventRareCollectionBought = "rare_collection_bought";
    const string EventStoreClick = "store_click";
    const string EventRewardsPlaced = "placed_rewards";
    const string EventRewardsRemoved = "removed_rewards";
    const string EventDroneWatchAd = "drone_watch";
    const string EventCasinoIncome = "slots_income";
    const string EventCasinoBet = "slots_spin_bet";
    const string EventSceneTime = "scene_time";
    const string EventTutorialComplete = "tutorial_complete";
    const string EventNoAdsAvailable = "no_ads_available";
    const string EventLevel10 = "level10_reached";
    const string EventClaimedGirlfriend = "girlfriend_claimed";
    const string EventClaimedSecondGirlfriend = "second_girlfriend_claimed";
    const string EventGirlfriendFinishedDialogues = "finished_dialogues";
    const string EventClaimedSlots = "slots_claimed";
    const string EventClaimedBubbleUp = "bubbleup_claimed";
    const string EventAdsWatched = "rewarded_ads_watched";

    /// <summary>
    /// Holds seconds per screen under seven fixed keys created in Start; LogScreens indexes those
    /// keys directly, so the two key lists must stay identical or a KeyNotFoundException is thrown.
    /// </summary>
    private Dictionary<string, double> screensTime;
    /// <summary>
    /// Start of the current reporting window, which LogScreens moves forward after each flush, so
    /// it is not the app launch time after the first flush.
    /// </summary>
    private DateTime sessionStart;

    /// <summary>
    /// LogScreens adds the seconds since previousScreenDateTime to this screen's total when the
    /// name is one of the known keys.
    /// </summary>
    private string previousScreen;
    private DateTime previousScreenDateTime;

    /// <summary>
    /// A second instance destroys its own GameObject so only the first survives, and
    /// DontDestroyOnLoad keeps that first one alive across scene loads.
    /// </summary>
    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
    }

    private void Start()
    {
        // The continuation runs on a thread-pool thread, not Unity's main thread. If the check
        // task faulted, reading Result throws inside the continuation and neither branch runs.
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            dependencyStatus = task.Result;
            if (dependencyStatus == DependencyStatus.Available)
            {
                InitializeFirebase();
            }
            else
            {
                Debug.LogError("Could not resolve all Firebase dependencies: " +
                  dependencyStatus);
            }
        });

        // These are set synchronously, right after scheduling the check, so the timing fields
        // exist before any Log call even while Firebase is still initializing.
        sessionStart = DateTime.Now;
        screensTime = new Dictionary<string, double>();
        screensTime.Add("Storage", 0);
        screensTime.Add("Store", 0);
        screensTime.Add("Settings", 0);
        screensTime.Add("Achievements", 0);
        screensTime.Add("Quests", 0);
        screensTime.Add("Friends", 0);
        screensTime.Add("Dialogues", 0);
    }

    /// <summary>
    /// Handlers are hooked and defaults are set before FetchData runs, so GetValue has values even
    /// if the fetch never succeeds.
    /// </summary>
    void InitializeFirebase()
    {
        FirebaseMessaging.TokenReceived += OnTokenReceived;
        FirebaseMessaging.MessageReceived += OnMessageReceived;
        Debug.Log("Enabling data collection.");
        FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);

        // These defaults match the fallbacks in the Get methods (1000, 0, 0, true, 1), so Remote
        // Config and PlayerPrefs agree when nothing has been fetched.
        Dictionary<string, object> defaults = new Dictionary<string, object>();
        defaults.Add("store_box_price", 1000);
        defaults.Add("collections_xml_id", 0);
        defaults.Add("boxes_xml_id", 0);
        defaults.Add("slots_ad", true);
        defaults.Add("ads_rate", 1);
        FirebaseRemoteConfig.SetDefaults(defaults);
        FetchData();
    }

    void FetchData()
    {
        Debug.Log("Fetching data...");
        // A zero cache expiration requests fresh values on every call, which the service may
        // throttle; FetchComplete logs the throttled case.
        Task fetchTask = FirebaseRemoteConfig.FetchAsync(TimeSpan.Zero);
        fetchTask.ContinueWith(FetchComplete);
    }

    /// <summary>
    /// The task-state branches only log. The real outcome is read from Info.LastFetchStatus.
    /// IsCompleted is also true for canceled and faulted tasks, so the third branch is reached only
    /// when neither of those holds.
    /// </summary>
    void FetchComplete(Task fetchTask)
    {
        if (fetchTask.IsCanceled)
        {
            Debug.Log("Fetch canceled.");
        }
        else if (fetchTask.IsFaulted)
        {
            Debug.Log("Fetch encountered an error.");
        }
        else if (fetchTask.IsCompleted)
        {
            Debug.Log("Fetch completed successfully!");
        }

        var info = FirebaseRemoteConfig.Info;
        switch (info.LastFetchStatus)
        {
            case LastFetchStatus.Success:
                // Activation must come before the GetValue reads, or they return the previously
                // active values or the defaults.
                FirebaseRemoteConfig.ActivateFetched();
                Debug.Log(String.Format("Remote data loaded and ready (last fetch time {0}).", info.FetchTime));
                try
                {
                    // The unchecked cast from long keeps the low 32 bits, so a value such as 1000
                    // is stored unchanged. slots_ad is stored as 1 or 0 because PlayerPrefs has no
                    // bool type.
                    PlayerPrefs.SetInt("store_box_price", (int)FirebaseRemoteConfig.GetValue("store_box_price").LongValue);
                    PlayerPrefs.SetInt("collections_xml_id", (int)FirebaseRemoteConfig.GetValue("collections_xml_id").LongValue);
                    PlayerPrefs.SetInt("boxes_xml_id", (int)FirebaseRemoteConfig.GetValue("boxes_xml_id").LongValue);
                    PlayerPrefs.SetInt("slots_ad", FirebaseRemoteConfig.GetValue("slots_ad").BooleanValue ? 1 : 0);
                    PlayerPrefs.SetInt("ads_rate", (int)FirebaseRemoteConfig.GetValue("ads_rate").LongValue);
                    // Runs only after all five writes succeed. If any read throws, the catch skips
                    // the remaining writes and this call, while keys already written keep their
                    // new values.
                    PreloaderScene.Instance.UpdateVersion();
                }
                catch
                {
                    Debug.Log("Firebase Remote Config did it again.");
                }
                break;
            case LastFetchStatus.Failure:
                // Only Error and Throttled are logged; any other failure reason falls through
                // without output.
                switch (info.LastFetchFailureReason)
                {
                    case FetchFailureReason.Error:
                        Debug.Log("Fetch failed for unknown reason");
                        break;
                    case FetchFailureReason.Throttled:
                        Debug.Log("Fetch throttled until " + info.ThrottledEndTime);
                        break;
                }
                break;
            case LastFetchStatus.Pending:
                Debug.Log("Latest Fetch call still pending.");
                break;
        }
    }

    /// <summary>
    /// The Get methods read PlayerPrefs, so they return the values from the last successful fetch,
    /// even from an earlier run, or these fallbacks before any fetch.
    /// </summary>
    public int GetBoxPrice()
    {
        return PlayerPrefs.GetInt("store_box_price", 1000);
    }
    public int GetCollectionXmlId()
    {
        return PlayerPrefs.GetInt("collections_xml_id", 0);
    }
    public int GetBoxXmlId()
    {
        return PlayerPrefs.GetInt("boxes_xml_id", 0);
    }
    public bool GetSlotsInterstitial()
    {
        // With no stored value, the fallback 1 makes this return true, matching the slots_ad
        // default.
        return PlayerPrefs.GetInt("slots_ad", 1) == 1;
    }
    public int GetAdsRate()
    {
        return PlayerPrefs.GetInt("ads_rate", 1);
    }

    public void OnTokenReceived(object sender, TokenReceivedEventArgs token)
    {
        UnityEngine.Debug.Log("Received Registration Token: " + token.Token);
    }

    public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        UnityEngine.Debug.Log("Received a new message from: " + e.Message.From);
    }

    public void LogTutorialComplete(string tutorial)
    {
        FirebaseAnalytics.LogEvent(EventTutorialComplete, "tutorial", tutorial);
    }

    public void LogWatchAdDrone(string result)
    {
        FirebaseAnalytics.LogEvent(EventDroneWatchAd, "result", result);
    }

    /// <summary>
    /// Dropped during the first 60 seconds of each window. For example, if LogScreens reset
    /// sessionStart at t=100, a call at t=130 sends nothing, while one at t=161 is sent. The count
    /// goes out both as a number and as a string.
    /// </summary>
    public void LogPlacedRewards(int count)
    {
        if ((DateTime.Now - sessionStart).TotalSeconds > 60)
        {
            FirebaseAnalytics.LogEvent(EventRewardsPlaced,
                new Parameter("count", count),
                new Parameter("count_str", count.ToString()));
        }
    }

    public void LogRemovedRewards(int count)
    {
        if ((DateTime.Now - sessionStart).TotalSeconds > 60)
        {
            FirebaseAnalytics.LogEvent(EventRewardsRemoved,
                new Parameter("count", count),
                new Parameter("count_str", count.ToString()));
        }
    }

    public void LogRareCollectionBought(string id)
    {
        FirebaseAnalytics.LogEvent(EventRareCollectionBought, "id", id);
    }

    /// <summary>
    /// The id is prefixed with the group, so group "boxes" and id "7" send id "boxes_7".
    /// </summary>
    public void LogStoreClick(string group, string id)
    {
        FirebaseAnalytics.LogEvent(EventStoreClick,
            new Parameter("group", group),
            new Parameter("id", group + "_" + id));
    }

    public void LogAchievementClaimed(string id, int level)
    {
        FirebaseAnalytics.LogEvent(EventAchievementClaimed,
              new Parameter("id", id),
            new Parameter(FirebaseAnalytics.ParameterLevel, level));
    }

    public void LogClaimedCollections(int level, int count)
    {
        FirebaseAnalytics.LogEvent(EventClaimedCollections,
            new Parameter(FirebaseAnalytics.ParameterLevel, level),
            new Parameter("count", count),
            new Parameter("count_str", count.ToString()));
    }

    /// <summary>
    /// The count goes under the "container" parameter name, with a string copy in count_str.
    /// </summary>
    public void LogRecycleReward(int count)
    {
        FirebaseAnalytics.LogEvent(EventRecycleReward,
            new Parameter(ParameterRecycleReward, count),
            new Parameter("count_str", count.ToString()));
    }
    public void LogRecycleUpgrade(int level)
    {
        FirebaseAnalytics.LogEvent(EventRecycleUpgrade,
            new Parameter(FirebaseAnalytics.ParameterLevel, level),
            new Parameter(FirebaseAnalytics.ParameterLevel + "_str", level.ToString()));
    }

    /// <summary>
    /// These three share the event name with LogRecycleReward and differ only by which parameter
    /// name carries the value 1.
    /// </summary>
    public void LogRecycleRewardFirst()
    {
        FirebaseAnalytics.LogEvent(EventRecycleReward, "first", 1);
    }
    public void LogRecycleRewardSecond()
    {
        FirebaseAnalytics.LogEvent(EventRecycleReward, "second", 1);
    }
    public void LogRecycleRewardThird()
    {
        FirebaseAnalytics.LogEvent(EventRecycleReward, "third", 1);
    }

    public void LogLevelUp(int level)
    {
        // Uses the standard level_up event, with the level both as a number and as level_str text.
        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLevelUp,
            new Parameter(FirebaseAnalytics.ParameterLevel, level),
            new Parameter(FirebaseAnalytics.ParameterLevel + "_str", level.ToString()));
    }

    public void LogLevel10()
    {
        FirebaseAnalytics.LogEvent(EventLevel10, "level10", 1);
    }

    public void LogClaimedGirlfriend(int level)
    {
        FirebaseAnalytics.LogEvent(EventClaimedGirlfriend, "claimed", level);
    }

    public void LogClaimedSecondGirlfriend(int level)
    {
        FirebaseAnalytics.LogEvent(EventClaimedSecondGirlfriend, "claimed", level);
    }

    public void LogGirlfriendFinishedDialogues(int count)
    {
        FirebaseAnalytics.LogEvent(EventGirlfriendFinishedDialogues, "count", count);
    }

    public void LogClaimedSlots(int level)
    {
        FirebaseAnalytics.LogEvent(EventClaimedSlots, "claimed", level);
    }

    public void LogClaimedBubbleUp(int level)
    {
        FirebaseAnalytics.LogEvent(EventClaimedBubbleUp, "claimed", level);
    }

    /// <summary>
    /// The float time is passed to the numeric Parameter constructor, so it is sent as a
    /// floating-point value.
    /// </summary>
    public void LogSceneTime(string sceneName, float time)
    {
        FirebaseAnalytics.LogEvent(EventSceneTime,
           new Parameter("scene", sceneName),
           new Parameter("time", time));
    }

    /// <summary>
    /// The caller's name becomes the parameter name, so each upgrade type gets its own parameter;
    /// name "speed" and level 3 send speed=3 and speed_str="3".
    /// </summary>
    public void LogUpgradeUnboxing(string name, int level)
    {
        FirebaseAnalytics.LogEvent(EventUnboxingUpgrade,
            new Parameter(name, level),
            new Parameter(name + "_str", level.ToString()));
    }

    public void LogQuestClaimed(int level)
    {
        FirebaseAnalytics.LogEvent(EventQuestReward,
           new Parameter(FirebaseAnalytics.ParameterLevel, level),
           new Parameter(FirebaseAnalytics.ParameterLevel + "_str", level.ToString()));
    }

    public void LogTruckArrived(string value)
    {
        FirebaseAnalytics.LogEvent(EventTruckArrived,
            ParameterTruckArrived, value);
    }

    public void LogTruckArrivedCooldown()
    {
        FirebaseAnalytics.LogEvent(EventTruckArrived,
           ParameterTruckArrived, "cooldown");
    }

    public void LogTruckArrivedAds()
    {
        FirebaseAnalytics.LogEvent(EventTruckArrived,
           ParameterTruckArrived, "ads");
    }

    public void LogTruckArrivedPaid()
    {
        FirebaseAnalytics.LogEvent(EventTruckArrived,
           ParameterTruckArrived, "hard_currency");
    }

    public void LogCasinoIncome(int income)
    {
        FirebaseAnalytics.LogEvent(EventCasinoIncome, "income", income);
    }

    public void LogCasinoSpinBet(int bet)
    {
        FirebaseAnalytics.LogEvent(EventCasinoBet, "bet", bet);
    }

    public void LogNoAdsAvailable()
    {
        FirebaseAnalytics.LogEvent(EventNoAdsAvailable, "no_ads", 1);
    }

    /// <summary>
    /// Reuses the standard post_score event and tags it with the character "BubbleUp" to separate
    /// it from other scores.
    /// </summary>
    public void LogBubbleUpScore(int score)
    {
        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventPostScore,
            new Parameter(FirebaseAnalytics.ParameterCharacter, "BubbleUp"),
                           new Parameter(FirebaseAnalytics.ParameterScore, score));
    }

    /// <summary>
    /// The four currency methods differ only in the event (spend or earn) and the currency label
    /// "soft" or "hard".
    /// </summary>
    public void LogSpendSoftCurrency(string item, int value)
    {
        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency,
            new Parameter(FirebaseAnalytics.ParameterItemName, item),
            new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, "soft"),
            new Parameter(FirebaseAnalytics.ParameterValue, value));
    }

    public void LogSpendHardCurrency(string item, int value)
    {
        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency,
            new Parameter(FirebaseAnalytics.ParameterItemName, item),
            new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, "hard"),
            new Parameter(FirebaseAnalytics.ParameterValue, value));
    }
    public void LogEarnSoftCurrency(string item, int value)
    {
        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEarnVirtualCurrency,
            new Parameter(FirebaseAnalytics.ParameterItemName, item),
            new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, "soft"),
            new Parameter(FirebaseAnalytics.ParameterValue, value));
    }

    public void LogEarnHardCurrency(string item, int value)
    {
        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEarnVirtualCurrency,
            new Parameter(FirebaseAnalytics.ParameterItemName, item),
            new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, "hard"),
            new Parameter(FirebaseAnalytics.ParameterValue, value));
    }

    public void LogRewardedAdsWatched(string reward)
    {
        FirebaseAnalytics.LogEvent(EventAdsWatched, "reward", reward);
    }

    public void SetCurrentScreen(string name)
    {
    }

    /// <summary>
    /// Inside a window of 60 seconds or less, nothing is sent and the totals keep growing.
    /// Otherwise it sends seven ScreenTime events, one per screen, then zeroes the totals and
    /// restarts the window. Example: with sessionStart at 10:00:00 and previousScreen "Store" since
    /// 10:01:00, a call at 10:02:30 adds 90 to Store and flushes.
    /// </summary>
    public void LogScreens()
    {
        Debug.Log("Logging");
        if ((DateTime.Now - sessionStart).TotalSeconds > 60)
        {
            // The ContainsKey check matters because += on a missing key would throw
            // KeyNotFoundException.
            if (!string.IsNullOrEmpty(previousScreen) && screensTime.ContainsKey(previousScreen))
            {
                screensTime[previousScreen] += (DateTime.Now - previousScreenDateTime).TotalSeconds;
            }
            FirebaseAnalytics.LogEvent("ScreenTime", "Storage", screensTime["Storage"]);
            FirebaseAnalytics.LogEvent("ScreenTime", "Store", screensTime["Store"]);
            FirebaseAnalytics.LogEvent("ScreenTime", "Settings", screensTime["Settings"]);
            FirebaseAnalytics.LogEvent("ScreenTime", "Achievements", screensTime["Achievements"]);
            FirebaseAnalytics.LogEvent("ScreenTime", "Quests", screensTime["Quests"]);
            FirebaseAnalytics.LogEvent("ScreenTime", "Friends", screensTime["Friends"]);
            FirebaseAnalytics.LogEvent("ScreenTime", "Dialogues", screensTime["Dialogues"]);
            screensTime["Storage"] = 0;
            screensTime["Store"] = 0;
            screensTime["Settings"] = 0;
            screensTime["Achievements"] = 0;
            screensTime["Quests"] = 0;
            screensTime["Friends"] = 0;
            screensTime["Dialogues"] = 0;
            // Restarting the window here also delays the next reward events, since they share this
            // 60-second gate.
            sessionStart = DateTime.Now;
        }
    }

    /// <summary>
    /// Sets the CustomizeLimit user property once, when the current room's item count equals the
    /// limit at index currentNumberHouse + 1. The PlayerPrefs key then makes later calls skip the
    /// check.
    /// </summary>
    public void CheckCustomizeLimit()
    {
        try
        {
            if (!PlayerPrefs.HasKey("CustomizeLimit"))
            {
                // Any exception here, such as a null Instance or an index out of range, is
                // swallowed by the empty catch. The flag stays unset, so the next call tries
                // again.
                if (MainRoot.Instance.mainModel.currentCountItemsRoom == MainRoot.Instance.mainModel.custimizeLimitItems[MainRoot.Instance.mainModel.currentNumberHouse + 1])
                {
                    FirebaseAnalytics.SetUserProperty("CustomizeLimit", "limited");
                    PlayerPrefs.SetInt("CustomizeLimit", 1);
                }
            }
        }
        catch
        {
        }
    }

    private void OnApplicationQuit()
    {
        // Reads the default Firebase app on quit and logs its name.
        Debug.Log(FirebaseApp.DefaultInstance.Name);
    }

    void SetPar()
    {
        // Sets the TutorialSkip user property to the fixed text "test".
        FirebaseAnalytics.SetUserProperty("TutorialSkip", "test");
    }
}

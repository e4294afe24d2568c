/*
 * Sends GameAnalytics design events for gameplay, ads, economy and UI actions from one persistent
 * object reached through the static Instance. Each Log method appends its argument to a fixed id
 * prefix and sends the result, with a value of 1 unless a time, count or amount is passed as the
 * value. Three counters grow through the Increment methods during play. SessionEnd turns them into
 * bucketed events and zeroes them. RestartSession, EndSession and StartSession hand session
 * control straight to the SDK.
 */
using GameAnalyticsSDK;
using UnityEngine;

public class ServiceGameAnalytics : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run and then kept across scene loads, so code that runs before any
    /// Awake reads null here.
    /// </summary>
    public static ServiceGameAnalytics Instance
    {
        get;
        private set;
    }

    /// <summary>
    /// Most prefixes end in a colon and the Log method's argument follows it directly.
    /// EVENT_CASINO_INCOME, EVENT_NO_ADS_AVAILABLE and the three truck ids have no colon and are
    /// sent as they stand.
    /// </summary>
    private const string EVENT_LEVEL_START = "EVENT_LEVEL_START:";
    private const string EVENT_LEVEL_END = "EVENT_LEVEL_END:";
    public const string EVENT_LEVEL_HEALTH = "EVENT_LEVEL_HEALTH:";
    public const string EVENT_LEVEL_DAMAGE = "EVENT_LEVEL_DAMAGE:";
    private const string EVENT_WAR_START = "EVENT_WAR_START:";
    private const string EVENT_WAR_END = "EVENT_WAR_END:";
    private const string EVENT_BOSS_WIN = "EVENT_BOSS_WIN:";
    private const string EVENT_BOSS_LOSE = "EVENT_BOSS_LOSE:";
    public const string EVENT_SWITCH_SCENE = "EVENT_SWITCH_SCENE:";
    public const string EVENT_SCENE_TIME = "EVENT_SCENE_TIME:";
    public const string EVENT_SELECT_BRANCH = "EVENT_SELECT_BRANCH:";
    public const string EVENT_BOOST_CLICK = "EVENT_BOOST_CLICK:";
    public const string EVENT_WATCH_AD = "EVENT_WATCH_AD:";
    public const string EVENT_WATCH_AD_DRONE = "EVENT_WATCH_AD_DRONE:";
    public const string EVENT_WATCH_AD_DRONE_HARD = "EVENT_WATCH_AD_DRONE_HARD:";
    public const string EVENT_WATCH_AD_DRONE_SOFT = "EVENT_WATCH_AD_DRONE_SOFT:";
    public const string EVENT_WATCH_AD_TV = "EVENT_WATCH_AD_TV:";
    public const string EVENT_INVITE_FRIENDS = "EVENT_INVITE_FRIENDS:";
    public const string EVENT_RATE_US = "EVENT_RATE_US:";

    /// <summary>
    /// Suffix strings for the watch-ad ids. For example, LogWatchAd(WATCH_AD_RESULT_WATCH) would
    /// send "EVENT_WATCH_AD:WATCH".
    /// </summary>
    public const string WATCH_AD_RESULT_WATCH = "WATCH";
    public const string WATCH_AD_RESULT_CLOSE = "CLOSE";

    public const string BOOST_TYPE_DRONE = "BOOST_DRONE";

    public const string RATE_US_RATED = "RATED";
    public const string RATE_US_REMIND = "REMIND";
    public const string RATE_US_DECLINED = "DECLINED";

    public const string EVENT_REQUEST_CREATED = "EVENT_REQUEST_CREATED:";
    public const string EVENT_REQUEST_FULFILLED = "EVENT_REQUEST_FULFILLED:";
    public const string EVENT_REQUEST_CLAIMED = "EVENT_REQUEST_CLAIMED:";

    public const string EVENT_BOOST_LEVEL_UP = "EVENT_BOOST_LEVEL_UP:";
    public const string EVENT_HELPER_LEVEL_UP = "EVENT_HELPER_LEVEL_UP:";
    public const string EVENT_TAP_ACTIVE_LEVEL_UP = "EVENT_TAP_ACTIVE_LEVEL_UP:";
    public const string EVENT_DOG_LEVEL_UP = "EVENT_DOG_LEVEL_UP:";

    public const string EVENT_SESSION_SOFTCURRENCY_INCOME = "EVENT_SESSION_SOFTCURRENCY_INCOME:";
    public const string EVENT_SESSION_HARDCURRENCY_INCOME = "EVENT_SESSION_HARDCURRENCY_INCOME:";
    public const string EVENT_SESSION_DOG_TAPS = "EVENT_SESSION_DOG_TAPS:";
    public const string EVENT_CLAIMED_COLLECTIONS_ON_LEVELUP = "EVENT_CLAIMED_COLLECTIONS_ON_LEVELUP:";
    public const string EVENT_GIRLFRIEND_FINISHED_DIALOGUES = "EVENT_GIRLFRIEND_FINISHED_DIALOGUES:";

    public const string EVENT_SECOND_GIRLFRIEND_CLAIMED = "EVENT_SECOND_GIRLFRIEND_CLAIMED:";
    public const string EVENT_GIRLFRIEND_CLAIMED = "EVENT_GIRLFRIEND_CLAIMED:";
    public const string EVENT_SLOTS_CLAIMED = "EVENT_SLOTS_CLAIMED:";
    public const string EVENT_BUBBLEUP_CLAIMED = "EVENT_BUBBLEUP_CLAIMED:";

    public const string EVENT_CASINO_INCOME = "EVENT_CASINO_INCOME";
    public const string EVENT_CASINO_SPIN_BET = "EVENT_CASINO_SPIN_BET:";

    public const string EVENT_RECYCLE_REWARD_CLAIMED = "EVENT_RECYCLE_REWARD_CLAIMED:";

    public const string EVENT_RECYCLE_UPGRADE = "EVENT_RECYCLE_UPGRADE:";

    public const string EVENT_TUTORIAL_COMPLETE = "EVENT_TUTORIAL_COMPLETE:";

    public const string EVENT_TRUCK_ARRIVED_COOLDOWN = "EVENT_TRUCK_ARRIVED_COOLDOWN";
    public const string EVENT_TRUCK_ARRIVED_ADS = "EVENT_TRUCK_ARRIVED_ADS";
    public const string EVENT_TRUCK_ARRIVED_PAID = "EVENT_TRUCK_ARRIVED_PAID";

    public const string EVENT_ACHIEVEMENT_CLAIMED = "EVENT_ACHIEVEMENT_CLAIMED:";
    public const string EVENT_QUEST_CLAIMED = "EVENT_QUEST_CLAIMED:";

    public const string EVENT_RARE_COLLECTION_BOUGHT = "EVENT_RARE_COLLECTION_BOUGHT:";
    public const string EVENT_STORE_CLICK = "EVENT_STORE_CLICK:";
    public const string EVENT_REWARDS_PLACED = "EVENT_REWARDS_PLACED:";
    public const string EVENT_REWARDS_REMOVED = "EVENT_REWARDS_REMOVED:";

    public const string EVENT_NO_ADS_AVAILABLE = "EVENT_NO_ADS_AVAILABLE";
    private const string EVENT_REWARDED_ADS_WATCHED = "EVENT_REWARDED_ADS_WATCHED:";

    /// <summary>
    /// Per-session totals, added to by the three Increment methods and read and zeroed only by
    /// SessionEnd once the app has run past 60 seconds.
    /// </summary>
    private int softCurrency;
    private int hardCurrency;
    private int dogTaps;

    /// <summary>
    /// A second copy destroys its own GameObject, and the first one stays and survives scene loads.
    /// GameAnalytics.Initialize sits outside both branches, so a duplicate also calls it before
    /// Unity removes the object at the end of the frame.
    /// </summary>
    private void Awake()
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
        GameAnalytics.Initialize();
    }

    public void Init()
    {
    }

    public void LogLevelStart(int level)
    {
        // The int is appended as text: LogLevelStart(3) sends "EVENT_LEVEL_START:3" with value 1.
        GameAnalytics.NewDesignEvent(EVENT_LEVEL_START + level, 1f);
    }

    public void LogLevelEnd(int level)
    {
        GameAnalytics.NewDesignEvent(EVENT_LEVEL_END + level, 1f);
    }

    public void LogLevelHealth(int level)
    {
        GameAnalytics.NewDesignEvent(EVENT_LEVEL_HEALTH + level, 1f);
    }

    public void LogLevelDamage(int level)
    {
        GameAnalytics.NewDesignEvent(EVENT_LEVEL_DAMAGE + level, 1f);
    }

    /// <summary>
    /// A null string joins as empty, so LogWarStart(null) sends just "EVENT_WAR_START:".
    /// </summary>
    public void LogWarStart(string level)
    {
        GameAnalytics.NewDesignEvent(EVENT_WAR_START + level, 1f);
    }

    public void LogWarEnd(string level)
    {
        GameAnalytics.NewDesignEvent(EVENT_WAR_END + level, 1f);
    }

    public void LogBossWin(string level)
    {
        GameAnalytics.NewDesignEvent(EVENT_BOSS_WIN + level, 1f);
    }

    public void LogBossLose(string level)
    {
        GameAnalytics.NewDesignEvent(EVENT_BOSS_LOSE + level, 1f);
    }

    public void LogSwitchScene(string sceneName)
    {
        GameAnalytics.NewDesignEvent(EVENT_SWITCH_SCENE + sceneName, 1f);
    }

    public void LogSceneTime(string sceneName, float time)
    {
        // The time goes in the value, not the id: LogSceneTime("Map", 12.5f) sends
        // "EVENT_SCENE_TIME:Map" with value 12.5.
        GameAnalytics.NewDesignEvent(EVENT_SCENE_TIME + sceneName, time);
    }

    public void LogSelectBranch(string branchName)
    {
        GameAnalytics.NewDesignEvent(EVENT_SELECT_BRANCH + branchName, 1f);
    }

    public void LogBoostClick(string boostName)
    {
        GameAnalytics.NewDesignEvent(EVENT_BOOST_CLICK + boostName, 1f);
    }

    public void LogWatchAd(string result)
    {
        GameAnalytics.NewDesignEvent(EVENT_WATCH_AD + result, 1f);
    }

    public void LogWatchAdDrone(string result)
    {
        GameAnalytics.NewDesignEvent(EVENT_WATCH_AD_DRONE + result, 1f);
    }

    public void LogWatchAdDroneHard(string result)
    {
        GameAnalytics.NewDesignEvent(EVENT_WATCH_AD_DRONE_HARD + result, 1f);
    }

    public void LogWatchAdDroneSoft(string result)
    {
        GameAnalytics.NewDesignEvent(EVENT_WATCH_AD_DRONE_SOFT + result, 1f);
    }

    public void LogWatchAdTV(string result)
    {
        GameAnalytics.NewDesignEvent(EVENT_WATCH_AD_TV + result, 1f);
    }

    public void LogInviteFriends(int friendCount)
    {
        GameAnalytics.NewDesignEvent(EVENT_INVITE_FRIENDS + friendCount, 1f);
    }

    public void LogRateUs(string result)
    {
        GameAnalytics.NewDesignEvent(EVENT_RATE_US + result, 1f);
    }

    public void LogCreateRequest(string itemId)
    {
        GameAnalytics.NewDesignEvent(EVENT_REQUEST_CREATED + itemId, 1f);
    }

    public void LogFulfillRequest(string itemId)
    {
        GameAnalytics.NewDesignEvent(EVENT_REQUEST_FULFILLED + itemId, 1f);
    }

    public void LogClaimRequest(string itemId)
    {
        GameAnalytics.NewDesignEvent(EVENT_REQUEST_CLAIMED + itemId, 1f);
    }

    public void LogBoostLevelUp(string boostId, int level)
    {
        // The id and the level are joined with a colon: LogBoostLevelUp("drone", 4) sends
        // "EVENT_BOOST_LEVEL_UP:drone:4".
        GameAnalytics.NewDesignEvent(EVENT_BOOST_LEVEL_UP + boostId + ":" + level, 1f);
    }

    public void LogHelperLevelUp(string helperId, int level)
    {
        GameAnalytics.NewDesignEvent(EVENT_HELPER_LEVEL_UP + helperId + ":" + level, 1f);
    }

    public void LogTapActiveLevelUp(int level)
    {
        GameAnalytics.NewDesignEvent(EVENT_TAP_ACTIVE_LEVEL_UP + level, 1f);
    }

    public void LogDogLevelUp(int level)
    {
        GameAnalytics.NewDesignEvent(EVENT_DOG_LEVEL_UP + level, 1f);
    }

    public void LogClaimedCollections(int level, int count)
    {
        // The level goes in the id and the count becomes the value, so (5, 3) sends
        // "EVENT_CLAIMED_COLLECTIONS_ON_LEVELUP:5" with value 3.
        GameAnalytics.NewDesignEvent(EVENT_CLAIMED_COLLECTIONS_ON_LEVELUP + level, count * 1f);
    }

    public void LogGirlfriendFinishedDialogues(int count)
    {
        GameAnalytics.NewDesignEvent(EVENT_GIRLFRIEND_FINISHED_DIALOGUES + count, 1f);
    }

    public void LogSecondGirlfriendClaimed(int level)
    {
        GameAnalytics.NewDesignEvent(EVENT_SECOND_GIRLFRIEND_CLAIMED + level, 1f);
    }
    public void LogGirlfriendClaimed(int level)
    {
        GameAnalytics.NewDesignEvent(EVENT_GIRLFRIEND_CLAIMED + level, 1f);
    }
    public void LogSlotsClaimed(int level)
    {
        GameAnalytics.NewDesignEvent(EVENT_SLOTS_CLAIMED + level, 1f);
    }
    public void LogBubbleUpClaimed(int level)
    {
        GameAnalytics.NewDesignEvent(EVENT_BUBBLEUP_CLAIMED + level, 1f);
    }

    public void LogNoAdsAvailable()
    {
        GameAnalytics.NewDesignEvent(EVENT_NO_ADS_AVAILABLE, 1f);
    }

    public void LogCasinoIncome(int income)
    {
        // The id carries no suffix and the int income is converted to the float value, so every
        // income amount is summed under the same id.
        GameAnalytics.NewDesignEvent(EVENT_CASINO_INCOME, income);
    }

    public void LogCasinoSpinBet(int bet)
    {
        GameAnalytics.NewDesignEvent(EVENT_CASINO_SPIN_BET + bet, 1f);
    }

    public void LogClaimedRecycleReward(int count)
    {
        GameAnalytics.NewDesignEvent(EVENT_RECYCLE_REWARD_CLAIMED + count, 1f);
    }

    public void LogRecycleUpgrade(int level)
    {
        GameAnalytics.NewDesignEvent(EVENT_RECYCLE_UPGRADE + level, 1f);
    }

    public void LogCompletedTutorial(string tutorial)
    {
        GameAnalytics.NewDesignEvent(EVENT_TUTORIAL_COMPLETE + tutorial, 1f);
    }

    public void LogTruckArrivedCooldown()
    {
        GameAnalytics.NewDesignEvent(EVENT_TRUCK_ARRIVED_COOLDOWN, 1f);
    }

    public void LogTruckArrivedAds()
    {
        GameAnalytics.NewDesignEvent(EVENT_TRUCK_ARRIVED_ADS, 1f);
    }

    public void LogTruckArrivedPaid()
    {
        GameAnalytics.NewDesignEvent(EVENT_TRUCK_ARRIVED_PAID, 1f);
    }

    public void LogAchievementClaimed(string id, int level)
    {
        // The id and the level are appended back to back: ("gold", 3) sends
        // "EVENT_ACHIEVEMENT_CLAIMED:gold3".
        GameAnalytics.NewDesignEvent(EVENT_ACHIEVEMENT_CLAIMED + id + level, 1f);
    }

    public void LogQuestClaimed(int level)
    {
        GameAnalytics.NewDesignEvent(EVENT_QUEST_CLAIMED + level, 1f);
    }

    public void LogRareCollectionBought(int count)
    {
        GameAnalytics.NewDesignEvent(EVENT_RARE_COLLECTION_BOUGHT + count, 1f);
    }

    public void LogStoreClick(string group, string id)
    {
        // Group and id are joined with a colon: ("packs", "p1") sends
        // "EVENT_STORE_CLICK:packs:p1".
        GameAnalytics.NewDesignEvent(EVENT_STORE_CLICK + group + ":" + id, 1f);
    }

    public void LogPlacedRewards(int count)
    {
        GameAnalytics.NewDesignEvent(EVENT_REWARDS_PLACED + count, 1f);
    }
    public void LogRemovedRewards(int count)
    {
        GameAnalytics.NewDesignEvent(EVENT_REWARDS_REMOVED + count, 1f);
    }

    public void LogRewardedAdsWatched(string reward)
    {
        GameAnalytics.NewDesignEvent(EVENT_REWARDED_ADS_WATCHED + reward, 1f);
    }

    public void RestartSession()
    {
        // GameAnalytics acts on EndSession and StartSession only under manual session handling.
        // The mode is switched on for this pair and off again afterwards, so automatic handling
        // resumes.
        GameAnalytics.SetEnabledManualSessionHandling(true);
        GameAnalytics.EndSession();
        GameAnalytics.StartSession();
        GameAnalytics.SetEnabledManualSessionHandling(false);
    }

    public void EndSession()
    {
        // Called directly, without the manual-mode switch that RestartSession wraps around the
        // same call.
        GameAnalytics.EndSession();
    }

    public void StartSession()
    {
        GameAnalytics.StartSession();
    }

    public void SoftCurrencyIncrement(int value)
    {
        // The int addition is unchecked, so a total past int.MaxValue wraps to a negative number.
        softCurrency += value;
    }

    public void HardCurrencyIncrement(int value)
    {
        hardCurrency += value;
    }

    public void DogTapsIncrement(int value)
    {
        dogTaps += value;
    }

    public void SessionEnd()
    {
        // Reports only after more than 60 seconds of real time since app start. Before that
        // nothing is sent, and the counters keep growing into the next call.
        if (Time.realtimeSinceStartup > 60)
        {
            // Integer division drops the remainder before the "k": 2500 sends "2k", and 999 sends
            // "0k".
            GameAnalytics.NewDesignEvent(EVENT_SESSION_SOFTCURRENCY_INCOME + softCurrency / 1000 + "k", 1f);
            // Rounds down to whole hundreds: 250 gives 2 + "00" = "200", and 50 gives "000".
            GameAnalytics.NewDesignEvent(EVENT_SESSION_HARDCURRENCY_INCOME + hardCurrency / 100 + "00", 1f);
            // Taps are capped at 10, so 14 is sent as "10" and 7 as "7".
            GameAnalytics.NewDesignEvent(EVENT_SESSION_DOG_TAPS + (dogTaps < 10 ? dogTaps : 10), 1f);
            // Zeroed only after sending, so the next report counts from here.
            softCurrency = 0;
            hardCurrency = 0;
            dogTaps = 0;
        }
    }
}

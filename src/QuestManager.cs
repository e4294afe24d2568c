/*
 * Keeps three current quests in the MainRoot model and a single instance that persists across
 * scenes. A broker message or CheckQuestsDate triggers AssignNewQuests, which rebuilds the quest
 * pool by level and unlocked collections and then draws three. AddQuestValue advances a quest by
 * its value name and records finished ids. CheckIfReadyToClaim reports when all three are done.
 * ClaimReward pays hard currency from the level data, sets the claimed flag and logs the claim.
 * Progress changes, new assignments and notifications go out as MessageBroker messages.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Fabric.Crashlytics;

public class QuestManager : MonoBehaviour
{
    /// <summary>
    /// Read as minutes by CheckQuestsDate; ClaimReward sets it to 10.
    /// </summary>
    public float cooldown;

    public static QuestManager Instance { get; private set; }

    void Awake()
    {
        // Any later copy is destroyed, so the first instance stays the only one across scene
        // loads.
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

    void Start()
    {
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_REQUEST_NEW_QUESTS).Subscribe(msg =>
        {
            AssignNewQuests();

        }).AddTo(this);
    }
    
    
    public void AddQuestValue(string valueName, int amount)
    {
        // Find returns the first current quest with this name, or null when none tracks it.
        Quest currentQuest = MainRoot.Instance.mainModel.currentQuests.Find(q => q.valueName == valueName);

        // A finished quest ignores further progress.
        if (currentQuest != null && currentQuest.current < currentQuest.goal)
        {
            currentQuest.current += amount;

            // Overshoot is clamped. For example, goal 10, current 8 and amount 5 give 13, which is
            // set to 10, and the quest id is then recorded as finished.
            if (currentQuest.current >= currentQuest.goal)
            {
                currentQuest.current = currentQuest.goal;
                MainRoot.Instance.mainModel.finishedQuests.Add(currentQuest.id);

                // This counts the current quests whose id is finished; a count of 3 means all
                // three are done.
                int c = 0;
                foreach (Quest q in MainRoot.Instance.mainModel.currentQuests)
                {
                    if (MainRoot.Instance.mainModel.finishedQuests.Contains(q.id))
                    {
                        c++;
                    }
                }

                if (c == 3)
                {
                    Reward();
                }
            }
            // The update is sent only when a quest actually changed.
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_QUEST_DATA_UPDATED, currentQuest));
        }

        // Sent on every call, even when the name matched no quest.
        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_QUEST_OPEN_CHEST));
    }

    void Reward()
    {
    }

    public void ClaimReward()
    {
        cooldown = 10f;

        ServiceAchievementSystem.Instance.UpdateAchievement("achquestsdone");

        // The reward amount comes from the level entry for the player's current level.
        var level = ServiceXml.Instance.GetLevel(MainRoot.Instance.mainModel.level);

        MainRoot.Instance.mainModel.hardCurrency += level.questReward;

        // This flag enables CheckQuestsDate, which returns early until it is set.
        MainRoot.Instance.mainModel.questsRewardClaimed = true;

        ServiceGameAnalytics.Instance.HardCurrencyIncrement(level.questReward);
        ServiceFirebaseAnalytics.Instance.LogQuestClaimed(level.level);
        ServiceGameAnalytics.Instance.LogQuestClaimed(level.level);
        ServiceFirebaseAnalytics.Instance.LogEarnHardCurrency("quest_reward", level.questReward);

        Crashlytics.Log("quest_reward " + level.level);
    }

    private void AssignNewQuests()
    {
        Debug.Log("AssignNewQuests");

        MainRoot.Instance.mainModel.currentQuests.Clear();
        MainRoot.Instance.mainModel.finishedQuests.Clear();
        MainRoot.Instance.mainModel.questsRewardClaimed = false;
        MainRoot.Instance.mainModel.sawNewQuests = false;

        List<Quest> defaultQuests = ServiceXml.Instance.GetQuests();
        List<Quest> availableQuests = new List<Quest>();


        // The quests drawn below are these objects, so each one starts at zero progress.
        foreach (Quest q in defaultQuests)
        {
            q.current = 0;
        }

        // A first play and level 1 get fixed sets of three quests instead of drawing from the
        // pool.
        if (MainRoot.Instance.mainModel.isFirstPlay)
        {
            availableQuests.Add(defaultQuests.Find(q => q.valueName == "experience" && q.level == 1));
            availableQuests.Add(defaultQuests.Find(q => q.valueName == "containeroftypecardboard" && q.level == 1));
            availableQuests.Add(defaultQuests.Find(q => q.valueName == "upgradeboost" && q.level == 1));
        }
        else if (MainRoot.Instance.mainModel.level == 1)
        {
            availableQuests.Add(defaultQuests.Find(q => q.valueName == "customize" && q.level == 1));
            availableQuests.Add(defaultQuests.Find(q => q.valueName == "containeroftypecardboard" && q.level == 1));
            availableQuests.Add(defaultQuests.Find(q => q.valueName == "upgradeboost" && q.level == 1));

        }
        else
        {
            foreach (Quest q in defaultQuests)
            {
                if (q.level == MainRoot.Instance.mainModel.level)
                {
                    // Names outside this list join the pool whenever their level matches; names in
                    // it need an unlocked collection or a minimum level.
                    if (q.valueName != "girlfriendconversation" && q.valueName != "slotspin"
                        && q.valueName != "bubbleupheight" && q.valueName != "bubbleupgold"
                        && q.valueName != "upgradeboost" && q.valueName != "usedboostrage"
                        && q.valueName != "usedboostjackhammer" && q.valueName != "usedboosthammer"
                        && q.valueName != "containeroftypemetal" && q.valueName != "containeroftypesilver"
                        && q.valueName != "containeroftypestone" && q.valueName != "recycleitems" && q.valueName != "customize")
                    {
                        availableQuests.Add(q);
                    }
                    else
                    {
                        if (q.valueName == "girlfriendconversation")
                        {
                            if (MainRoot.Instance.mainModel.collectionClaimed.Contains("items_magazines1") || MainRoot.Instance.mainModel.collectionClaimed.Contains("items_magazines2"))
                            {
                                availableQuests.Add(q);
                            }
                        }
                        if (q.valueName == "slotspin")
                        {
                            if (MainRoot.Instance.mainModel.collectionClaimed.Contains("items_casino"))
                            {
                                availableQuests.Add(q);
                            }
                        }
                        else if (q.valueName == "bubbleupheight" || q.valueName == "bubbleupgold")
                        {
                            if (MainRoot.Instance.mainModel.collectionClaimed.Contains("items_retrogames"))
                            {
                                availableQuests.Add(q);
                            }
                        }

                        // Level thresholds: at level 5, for example, jackhammer and metal are in
                        // the pool but silver (6) and hammer (12) are not.
                        if (q.valueName == "upgradeboost" && MainRoot.Instance.mainModel.level >= 2)
                        {
                            availableQuests.Add(q);
                        }
                        if (q.valueName == "usedboostrage" && MainRoot.Instance.mainModel.level >= 18)
                        {
                            availableQuests.Add(q);
                        }
                        if (q.valueName == "usedboostjackhammer" && MainRoot.Instance.mainModel.level >= 5)
                        {
                            availableQuests.Add(q);
                        }
                        if (q.valueName == "usedboosthammer" && MainRoot.Instance.mainModel.level >= 12)
                        {
                            availableQuests.Add(q);
                        }

                        if (q.valueName == "containeroftypemetal" && MainRoot.Instance.mainModel.level >= 4)
                        {
                            availableQuests.Add(q);
                        }
                        if (q.valueName == "containeroftypesilver" && MainRoot.Instance.mainModel.level >= 6)
                        {
                            availableQuests.Add(q);
                        }
                        if (q.valueName == "containeroftypestone" && MainRoot.Instance.mainModel.level >= 10)
                        {
                            availableQuests.Add(q);
                        }

                        if (q.valueName == "recycleitems" && MainRoot.Instance.mainModel.level >= 6)
                        {
                            availableQuests.Add(q);
                        }
                    }
                }
            }
        }

        // Removing each pick keeps the three quests distinct. The pool needs at least three
        // entries, because Range(0, 0) returns 0 and indexing an empty list throws.
        for (int i = 0; i < 3; i++)
        {
            Quest q = availableQuests[Random.Range(0, availableQuests.Count)];
            MainRoot.Instance.mainModel.currentQuests.Add(q);
            availableQuests.Remove(q);
        }
        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_NEW_QUESTS_ASSIGNED));

        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_NOTIFICATION_QUESTS, true));
    }

    public void CheckQuestsDate()
    {
        if (!MainRoot.Instance.mainModel.questsRewardClaimed) //jei seno quest panelio neissiemi tai tsg checkqwuest dates nieko nedaro
        {
            return;
        }

        // A stored value of 0 means no claim time was recorded, so new quests are assigned at
        // once.
        if (MainRoot.Instance.mainModel.lastClaimedQuestDateTime == 0)
        {
            AssignNewQuests();
            return;
        }

        // Ticks are 100 ns units, so a cooldown of 10 minutes is 6,000,000,000 ticks.
        var nowTicks = System.DateTime.Now.Ticks;
        var difference = nowTicks - MainRoot.Instance.mainModel.lastClaimedQuestDateTime;
        if (difference > System.TimeSpan.FromMinutes(cooldown).Ticks)
        {
            AssignNewQuests();
        }
    }

    /// <summary>
    /// Counts by progress reaching the goal rather than by the finished id list, and is true once
    /// three quests qualify.
    /// </summary>
    public bool CheckIfReadyToClaim()
    {
        List<Quest> quests = MainRoot.Instance.mainModel.currentQuests;
        var finishedQuestsCount = 0;
        for (var i = 0; i < quests.Count; i++)
        {
            if (quests[i].current >= quests[i].goal)
            {
                finishedQuestsCount++;
            }
        }
        return finishedQuestsCount >= 3;
    }
}

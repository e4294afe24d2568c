using System;
using UnityEngine;
using UniRx;

/// <summary>
/// Counts achievement progress on the player's saved achievements. Each achievement has up to
/// three levels in the XML table; its steps are a running total, and a level is reached once the
/// total comes to that level's steps. A level reached is announced and unlocked on Google Play.
/// </summary>
public class ServiceAchievementSystem : MonoBehaviour
{
    public static ServiceAchievementSystem Instance { get; private set; }

    /// <summary>The achievements list of the loaded room, which shows progress and claims.</summary>
    private AchievementsStorage storage;

    void Awake()
    {
        Instance = this;
    }

    public void SetStorage(AchievementsStorage storage)
    {
        this.storage = storage;
    }

    public void UpdateAchievement(string id, int amount = 1)
    {
        Achievement achievement = MainRoot.Instance.mainModel.achievements.Find(a => a.id == id);
        if (achievement == null)
        {
            return;
        }

        achievement.steps += amount;
        ReachLevels(achievement);
    }

    /// <summary>
    /// For achievements measured by a record (a height, a score) rather than a running total: the
    /// progress becomes value when value is higher.
    /// </summary>
    public void UpdateAchievementNonIncremental(string id, int value)
    {
        Achievement achievement = MainRoot.Instance.mainModel.achievements.Find(a => a.id == id);
        if (achievement == null || value <= achievement.steps)
        {
            return;
        }

        achievement.steps = value;
        ReachLevels(achievement);
    }

    private void ReachLevels(Achievement achievement)
    {
        AchievementXML next = ServiceXml.Instance.GetAchievementByID(achievement.id, achievement.level);
        bool reached = false;
        while (next != null && achievement.steps >= next.steps)
        {
            achievement.level++;
            reached = true;
            ServiceGooglePlayGames.Instance.UnlockAchievement(achievement.id, achievement.level);
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_ACHIEVEMENT_GOTTEN, achievement));
            next = ServiceXml.Instance.GetAchievementByID(achievement.id, achievement.level);
        }

        if (storage != null)
        {
            storage.UpdateAchievementBoxByID(achievement.id, reached);
        }
    }

    /// <summary>
    /// Pays a reached level (1-based) of the achievement once: its hard currency, then marks it
    /// claimed; claiming the top level also records the claim date.
    /// </summary>
    public void ClaimAchievement(string id, int level)
    {
        Achievement achievement = MainRoot.Instance.mainModel.achievements.Find(a => a.id == id);
        if (achievement == null || level < 1 || level > achievement.level || achievement.levelsClaimed[level - 1])
        {
            return;
        }

        AchievementXML claimed = ServiceXml.Instance.GetAchievementByID(id, level - 1);
        achievement.levelsClaimed[level - 1] = true;
        MainRoot.Instance.mainModel.hardCurrency += claimed.hardCurrency;
        if (level == achievement.levelsClaimed.Length)
        {
            achievement.isClaimed = true;
            achievement.claimedDate = DateTime.Now.ToString();
        }

        if (storage != null)
        {
            storage.UpdateAchievementBoxByID(id);
        }
    }

    public void NotificationDelay()
    {
        if (storage != null)
        {
            storage.StartDelay();
        }
    }

    public void DeactivateNotificationButton()
    {
        if (storage != null)
        {
            storage.StopNotification();
        }
    }

    public bool CheckIfNotifBtnActive()
    {
        return storage != null && storage.IsNotifBtnActive();
    }
}

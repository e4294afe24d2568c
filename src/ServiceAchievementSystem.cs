using UnityEngine;
using UniRx;

/// <summary>
/// Counts achievement progress on the player's saved achievements. Each achievement has up to
/// three levels in the XML table; its steps are a running total, and a level is reached once the
/// total comes to that level's steps.
/// </summary>
public class ServiceAchievementSystem : MonoBehaviour
{
    public static ServiceAchievementSystem Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    public void UpdateAchievement(string id, int amount = 1)
    {
        Achievement achievement = MainRoot.Instance.mainModel.achievements.Find(a => a.id == id);
        if (achievement == null)
        {
            return;
        }

        achievement.steps += amount;

        AchievementXML next = ServiceXml.Instance.GetAchievementByID(id, achievement.level);
        while (next != null && achievement.steps >= next.steps)
        {
            achievement.level++;
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_ACHIEVEMENT_GOTTEN, achievement));
            next = ServiceXml.Instance.GetAchievementByID(id, achievement.level);
        }
    }
}

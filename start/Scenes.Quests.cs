// The Room's quests, achievements and settings panels, as the scene file holds them: each
// presenter sits on an object that stays active, and the panel it shows or hides is the object
// that ViewMenu's field of that name opens and closes.
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void BuildQuestPanels()
    {
        GameObject coin = SceneKit.Prefab<Image>("HardCurrency").gameObject;

        // Quests: three rows, the claim button (in its claim panel) and the countdown, all in the panel.
        GameObject quests = SceneKit.Root("Quests");
        PresenterQuest presenter = quests.AddComponent<PresenterQuest>();
        presenter.hardCurrencyPrefab = coin;
        presenter.questPanel = SceneKit.Child(quests, "questPanel");
        presenter.claimPanel = SceneKit.Child(presenter.questPanel, "claimPanel");
        presenter.btnClaim = SceneKit.Child<Button>(presenter.claimPanel, "btnClaim").gameObject;
        presenter.waitPanel = SceneKit.Child(presenter.questPanel, "waitPanel");
        presenter.countDown = SceneKit.Child<TMPro.TextMeshProUGUI>(presenter.questPanel, "countDown");
        SceneKit.Fill(presenter);
        presenter.viewList = new System.Collections.Generic.List<ViewQuest>();
        for (int i = 0; i < 3; i++)
        {
            presenter.viewList.Add(SceneKit.Add<ViewQuest>(SceneKit.Child(presenter.questPanel, "Quest" + i)));
        }
        presenter.questPanel.SetActive(false);
        RoomPanels["panelQuests"] = presenter.questPanel;

        // Achievements: the list (a header row, then one row per achievement) inside the panel.
        GameObject achievements = SceneKit.Root("Achievements");
        AchievementsStorage list = achievements.AddComponent<AchievementsStorage>();
        list.storage = SceneKit.Child<RectTransform>(achievements, "Panel");
        list.scroller = SceneKit.Child<EnhancedScroller>(list.storage.gameObject, "Scroller");
        list.scrollRect = list.scroller.gameObject.AddComponent<ScrollRect>();
        list.cellViewPrefab = AchievementCell<ViewAchievement>("AchievementCell");
        list.headerPrefab = AchievementCell<Header>("AchievementsHeader");
        list.hardCurrencyPrefab = coin;
        SceneKit.Fill(list);
        GameObject notification = SceneKit.Get<GameObject>(list, "notificationButton");
        notification.AddComponent<Image>().enabled = false;
        notification.AddComponent<Button>();
        SceneKit.Set(list, "notificationDelay", 3f);
        list.storage.gameObject.SetActive(false);
        RoomPanels["achievementsPanel"] = list.storage.gameObject;

        // Settings: the panel ("self") with its switches, name field, reset and feedback forms.
        GameObject settings = SceneKit.Root("Settings");
        AchieverSettings settingsView = SceneKit.Add<AchieverSettings>(settings);
        SceneKit.Set(settingsView, "tintColor", new Color(0.5f, 0.5f, 0.5f, 1f));
        foreach (string slider in new[] { "soundSliderRangeX", "musicSliderRangeX", "facebookSliderRangeX", "googleSliderRangeX" })
        {
            SceneKit.Set(settingsView, slider, 40f);
        }
        settingsView.confirmPanel.SetActive(false);
        settingsView.feedbackPanel.SetActive(false);
        settingsView.feedbackResultPanel.SetActive(false);
        GameObject self = SceneKit.Get<GameObject>(settingsView, "self");
        self.SetActive(false);
        RoomPanels["settingsPanel"] = self;
    }

    /// <summary>A row prefab of the achievements list, with its three stars (each with its animator).</summary>
    static T AchievementCell<T>(string name) where T : ViewAchievement
    {
        GameObject prefab = SceneKit.Prefab(name);
        T cell = SceneKit.Add<T>(prefab);
        cell.stars = new Image[3];
        for (int i = 0; i < cell.stars.Length; i++)
        {
            cell.stars[i] = SceneKit.Child<Image>(prefab, "Star" + i);
            cell.stars[i].gameObject.AddComponent<Animator>();
        }
        return cell;
    }
}

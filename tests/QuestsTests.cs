/*
 * Drives the Room's quests, achievements and settings panels through their buttons, fields and
 * broker messages. It then checks the model, the panel views and the log. Each test starts a game
 * and opens a panel with Open, which switches on the stored panel object, steps one frame and
 * finds the component. Received and the LogMark/LogSince pair record what a step produced: broker
 * payloads by message id, and the log text written after a mark. Neither looks back, so both must
 * be set up before the action they observe.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The Room's quests, achievements and settings panels, opened as the menu opens them.</summary>
public class QuestsTests : GameTest
{
    /// <summary>
    /// Returns a list that keeps filling as matching messages arrive, so call it before the action.
    /// Each payload is cast to T, which throws if a message with that id carries another type.
    /// </summary>
    private static List<T> Received<T>(int id)
    {
        var got = new List<T>();
        MessageBroker.Default.Receive<MessageBase>().Where(m => m.id == id).Subscribe(m => got.Add((T)m.data));
        return got;
    }

    /// <summary>What the stand-ins have written to Player.log from the mark on.</summary>
    private static string LogSince(long mark)
    {
        // The whole log is read each time and cut at the mark. Math.Min turns a mark past the end
        // into an empty result instead of an out-of-range error.
        string text = File.ReadAllText(Path.Combine(Application.persistentDataPath, "Player.log"));
        return text.Substring((int)Math.Min(mark, text.Length));
    }

    /// <summary>
    /// The mark is the log's current length in characters, or 0 when no log exists yet, in which
    /// case LogSince returns the whole file.
    /// </summary>
    private static long LogMark()
    {
        string log = Path.Combine(Application.persistentDataPath, "Player.log");
        return File.Exists(log) ? File.ReadAllText(log).Length : 0;
    }

    private static T Open<T>(string panel) where T : Component
    {
        // ViewMenu opens a panel by activating the object held in its field of that name.
        Scenes.RoomPanels[panel].SetActive(true);
        Engine.Step();
        // The Step lets the panel run its activation code before the lookup. FindObjectOfType
        // returns only active objects, so the panel must be switched on.
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    [Fact]
    public void QuestsPanelShowsProgressEnablesTheClaimPaysAndAssignsNewQuestsAfterTheCountdown()
    {
        StartGame();
        // Subscribed before any progress so every quest badge change is caught.
        List<bool> badge = Received<bool>(ServiceShareData.MSG_NOTIFICATION_QUESTS);
        PresenterQuest panel = Open<PresenterQuest>("panelQuests");
        List<Quest> quests = Model.currentQuests.ToList();
        ViewQuest row = panel.viewList[0];
        Assert.Equal(quests[0].description, row.description.text);
        Assert.Equal("0/" + quests[0].goal, row.stepsPanel.text);
        Assert.False(panel.btnClaim.activeSelf);

        // One step on the first quest: for a goal of 4 the text reads 1/4 and the bar fills to
        // 0.25, compared to four decimals.
        QuestManager.Instance.AddQuestValue(quests[0].valueName, 1);
        Assert.Equal("1/" + quests[0].goal, row.stepsPanel.text);
        Assert.Equal(1f / quests[0].goal, row.stick.fillAmount, 4);
        // Partial progress sends no quest notification.
        Assert.Empty(badge);

        // Adding goal + 5 overshoots every quest, but progress stops at each goal. Completing them
        // all makes the claim button active and interactable, and every badge message is true.
        foreach (Quest q in quests) QuestManager.Instance.AddQuestValue(q.valueName, q.goal + 5);
        Assert.All(quests, q => Assert.Equal(q.goal, q.current));
        Button claim = panel.btnClaim.GetComponent<Button>();
        Assert.True(panel.btnClaim.activeSelf && claim.interactable);
        Assert.Equal(new[] { true }, badge.Distinct());

        int hard = Model.hardCurrency;
        claim.onClick.Invoke();
        // The reward is the questReward of the level table entry for the player's current level,
        // paid in hard currency.
        Assert.Equal(hard + ServiceXml.Instance.GetLevel(Model.level).questReward, Model.hardCurrency);
        Assert.True(Model.questsRewardClaimed);
        // The claim time is stored as DateTime ticks and must lie within five seconds of now.
        Assert.InRange(DateTime.Now.Ticks - Model.lastClaimedQuestDateTime, 0, TimeSpan.FromSeconds(5).Ticks);
        Assert.False(badge.Last());
        // After these frames the wait view replaces the claim view, and its countdown begins 09:5.
        Engine.RunFrames(90);
        Assert.True(panel.waitPanel.activeSelf);
        Assert.False(panel.claimPanel.activeSelf);
        Assert.StartsWith("09:5", panel.countDown.text);

        // Moving the stored claim time back by the whole cooldown makes it expire at once. The
        // next frames reset the claimed flag, deal three fresh quests at zero and refresh the same
        // row view.
        Model.lastClaimedQuestDateTime = DateTime.Now.AddMinutes(-QuestManager.Instance.cooldown).Ticks;
        Engine.RunFrames(45);
        Assert.False(Model.questsRewardClaimed);
        Assert.True(panel.claimPanel.activeSelf);
        Assert.Equal(3, Model.currentQuests.Count);
        Assert.All(Model.currentQuests, q => Assert.Equal(0, q.current));
        Assert.Equal("0/" + Model.currentQuests[0].goal, row.stepsPanel.text);
    }

    [Fact]
    public void AfterARestartDuringTheCooldownTheClaimButtonCannotBeReached()
    {
        // The save records a claim one minute ago, so after loading the countdown begins 08:.
        StartWithSave(m => m.lastClaimedQuestDateTime = DateTime.Now.AddMinutes(-1).Ticks);
        PresenterQuest panel = Open<PresenterQuest>("panelQuests");
        Engine.RunFrames(45);
        Assert.True(panel.waitPanel.activeInHierarchy);
        Assert.StartsWith("08:", panel.countDown.text);
        // activeInHierarchy also counts the parents, so this holds whether the button itself or a
        // panel above it is off.
        Assert.False(panel.btnClaim.activeInHierarchy);
    }

    private static AchievementsStorage OpenAchievements(out List<ViewAchievement> rows)
    {
        AchievementsStorage list = Open<AchievementsStorage>("achievementsPanel");
        // The first row is a Header; the tests below treat the rest as one row per achievement.
        rows = list.scroller.GetComponentsInChildren<ViewAchievement>().ToList();
        return list;
    }

    [Fact]
    public void AchievementProgressReachesLevelsByTheTableAnnouncesThemAndARecordOnlyRises()
    {
        StartGame();
        List<Achievement> gotten = Received<Achievement>(ServiceShareData.MSG_ACHIEVEMENT_GOTTEN);
        Achievement earn = Model.achievements.Find(a => a.id == "achearncurrency");

        // 9999 steps stay below the first threshold of 10000. One more step reaches level 1 and
        // announces the achievement exactly once.
        MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(9999);
        Assert.Equal(9999, earn.steps);
        Assert.Equal(0, earn.level);
        Assert.Empty(gotten);
        MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(1);
        Assert.Equal(1, earn.level);
        Assert.Same(earn, gotten.Single());

        Achievement height = Model.achievements.Find(a => a.id == "achbubbleupheight");
        // A non-incremental update sets steps to the value. Here 210 passes two thresholds at
        // once, each announced, giving three announcements with the earlier one.
        ServiceAchievementSystem.Instance.UpdateAchievementNonIncremental("achbubbleupheight", 210);
        Assert.Equal(210, height.steps);
        Assert.Equal(2, height.level);
        Assert.Equal(3, gotten.Count);
        // A lower value is ignored, so steps and level keep the record of 210.
        ServiceAchievementSystem.Instance.UpdateAchievementNonIncremental("achbubbleupheight", 60);
        Assert.Equal(210, height.steps);
        Assert.Equal(2, height.level);
    }

    [Fact]
    public void AchievementsListHasARowEachAndClaimingPaysOnceAndRefreshesTheRowAndTheBadge()
    {
        StartGame();
        List<int> badge = Received<int>(ServiceShareData.MSG_NOTIFICATION_ACHIEVEMENT);
        OpenAchievements(out List<ViewAchievement> rows);
        Assert.IsType<Header>(rows[0]);
        // Rows after the header follow the achievements' order, with duplicate ids dropped.
        Assert.Equal(Model.achievements.Select(a => a.id).Distinct(), rows.Skip(1).Select(r => r.id));
        ViewAchievement row = rows.Single(r => r.id == "achearncurrency");
        Assert.Equal("0/10000", row.steps.text);
        Assert.False(row.buttonClaim.gameObject.activeSelf);

        // Reaching 10000 shows the claim button with a reward of 5 after the sprite tag, and the
        // badge count becomes 1.
        MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(10000);
        Assert.True(row.buttonClaim.gameObject.activeSelf);
        Assert.Equal("<sprite=3>5", row.hardCurrency.text);
        Assert.Equal(1, badge.Last());

        int hard = Model.hardCurrency;
        row.buttonClaim.onClick.Invoke();
        Engine.RunFrames(60);
        Assert.Equal(hard + 5, Model.hardCurrency);
        Achievement earn = Model.achievements.Find(a => a.id == "achearncurrency");
        // Only level 1 is marked claimed. The row hides the button and shows progress toward the
        // next threshold, 100000, written as 100K. The badge count falls back to 0.
        Assert.Equal(new[] { true, false, false }, earn.levelsClaimed);
        Assert.False(row.buttonClaim.gameObject.activeSelf);
        Assert.Equal("10000/100K", row.steps.text);
        Assert.Equal(0, badge.Last());
    }

    [Fact]
    public void SettingsSwitchSoundAndMusicKeepTheNameAndAnswerFacebookNotLoggedIn()
    {
        StartGame();
        AchieverSettings settings = Open<AchieverSettings>("settingsPanel");
        // A new profile's name is Player, in both the field and the model.
        Assert.Equal("Player", SceneKit.Get<TMP_InputField>(settings, "naming").text);
        Assert.Equal("Player", Model.playerName);

        long mark = LogMark();
        // The first taps turn sound and music off and the second turn them back on; the log shows
        // music resuming rather than starting.
        SceneKit.Get<Button>(settings, "sound").onClick.Invoke();
        SceneKit.Get<Button>(settings, "music").onClick.Invoke();
        Assert.False(Model.soundEffectsAreOn);
        Assert.False(Model.musicIsOn);
        Assert.Contains("Wwise: event StopSFX", LogSince(mark));
        Assert.Contains("Wwise: event StopMusic", LogSince(mark));
        SceneKit.Get<Button>(settings, "sound").onClick.Invoke();
        SceneKit.Get<Button>(settings, "music").onClick.Invoke();
        Assert.True(Model.soundEffectsAreOn);
        Assert.True(Model.musicIsOn);
        Assert.Contains("Wwise: event PlaySFX", LogSince(mark));
        Assert.Contains("Wwise: event ResumeMusic", LogSince(mark));

        Image facebook = SceneKit.Get<Image>(settings, "facebookSlider");
        // Without a logged-in session the tap leaves the user logged out. The slider stays tinted
        // with the panel's tintColor at x = -40.
        SceneKit.Get<Button>(settings, "facebook").onClick.Invoke();
        Engine.RunFrames(30);
        Assert.False(ServiceFacebook.Instance.IsLoggedIn());
        Assert.Equal(SceneKit.Get<Color>(settings, "tintColor"), facebook.color);
        Assert.Equal(-40f, facebook.rectTransform.anchoredPosition.x);

        // The edited name reaches the model only when the panel closes on the hardware back
        // message, which is handled on the next step.
        SceneKit.Get<TMP_InputField>(settings, "naming").text = "Ann";
        MessageBroker.Default.Publish(MessageBase.Create(settings, ServiceShareData.MSG_HARDWARE_BACK));
        Engine.Step();
        Assert.False(Scenes.RoomPanels["settingsPanel"].activeSelf);
        Assert.Equal("Ann", Model.playerName);
    }

    [Fact]
    public void ResetProgressAsksFirstThenDeletesTheSaveStartsADefaultProfileAndReloadsTheRoom()
    {
        StartGame();
        AchieverSettings settings = Open<AchieverSettings>("settingsPanel");
        // Saving first makes sure a save file exists to be deleted.
        MainRoot.Instance.SaveProgress();
        string save = Path.Combine(Application.persistentDataPath, "SaveGame", "SG_MODEL_MAIN.bin");
        Assert.True(File.Exists(save));
        Model.softCurrency = 5;

        // The delete button only asks. No closes the question and keeps the changed balance of 5.
        settings.deleteBtn.onClick.Invoke();
        Assert.True(settings.confirmPanel.activeSelf);
        settings.dlgBoxNoBtn.onClick.Invoke();
        Assert.False(settings.confirmPanel.activeSelf);
        Assert.Equal(5, Model.softCurrency);

        settings.deleteBtn.onClick.Invoke();
        // Yes deletes the save and builds a default profile at once, with 2000 soft currency and
        // three quests, before the Room reloads.
        settings.dlgBoxYesBtn.onClick.Invoke();
        Assert.False(File.Exists(save));
        Assert.Equal(2000, Model.softCurrency);
        Assert.Equal(3, Model.currentQuests.Count);
        GameObject panel = Scenes.RoomPanels["settingsPanel"];
        // A reload makes a new settings panel object, so a stored panel that differs from the old
        // one shows the Room was rebuilt. The wait is bounded at 3600 frames.
        Assert.True(Engine.RunUntil(() => Scenes.RoomPanels["settingsPanel"] != panel && SceneManager.GetActiveScene().name == "Room", 60 * 60));
    }

    [Fact]
    public void FeedbackNeedsAMessageAndAnEmailWithAtThenGoesToTheOfflineServer()
    {
        StartGame();
        AchieverSettings settings = Open<AchieverSettings>("settingsPanel");
        settings.sendFeedbackBtn.onClick.Invoke();
        Assert.True(settings.feedbackPanel.activeSelf);

        // The send button's state is refreshed on a frame, so each text change is followed by a
        // Step.
        Engine.Step();
        Assert.False(settings.applyFeedbackBtn.interactable);
        settings.messageTxt.text = "Hello";
        // A message with an email lacking @ is refused. With @ it is accepted, and an empty email
        // is accepted too, so the email is optional.
        settings.emailTxt.text = "player.example.com";
        Engine.Step();
        Assert.False(settings.applyFeedbackBtn.interactable);
        settings.emailTxt.text = "player@example.com";
        Engine.Step();
        Assert.True(settings.applyFeedbackBtn.interactable);
        settings.emailTxt.text = string.Empty;
        Engine.Step();
        Assert.True(settings.applyFeedbackBtn.interactable);

        // Sending closes the form, shows the result panel and clears the message; OK then closes
        // the result.
        settings.applyFeedbackBtn.onClick.Invoke();
        Assert.False(settings.feedbackPanel.activeSelf);
        Assert.True(settings.feedbackResultPanel.activeSelf);
        Assert.Equal(string.Empty, settings.messageTxt.text);
        settings.feedbackResultOkBtn.onClick.Invoke();
        Assert.False(settings.feedbackResultPanel.activeSelf);
    }

    [Fact]
    public void AReachedLevelIsReportedToGooglePlayThroughItsAssociationWhichIsNotSignedIn()
    {
        StartGame();
        long mark = LogMark();
        // 100000 soft currency reaches levels 1 and 2 of the currency achievement, at 10000 and
        // 100000, and each level is reported under its own id. Level 3 is not reached.
        MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(100000);
        // One step of this other achievement adds no report, since only two report lines appear in
        // all.
        ServiceAchievementSystem.Instance.UpdateAchievement("achitemssendedtofriends");
        Engine.Step();
        string log = LogSince(mark);
        Assert.Contains("Google Play Games: achievement GPG_ACHIEVEMENT_ID_25_1 100 not reported, not signed in", log);
        Assert.Contains("Google Play Games: achievement GPG_ACHIEVEMENT_ID_25_2 100 not reported, not signed in", log);
        Assert.DoesNotContain("GPG_ACHIEVEMENT_ID_25_3", log);
        Assert.Equal(2, log.Split('\n').Count(l => l.Contains("Google Play Games: achievement")));

        OpenAchievements(out List<ViewAchievement> rows);
        ((Header)rows[0]).googleButton.onClick.Invoke();
        Assert.Contains("Service GooglePlayGames not logged in", LogSince(mark));
    }

    [Fact]
    public void AnAchievementLevelIsPaidOnlyOnceReachedOnlyOnceAndTheTopClaimShowsItsDate()
    {
        StartGame();
        OpenAchievements(out List<ViewAchievement> rows);
        ViewAchievement row = rows.Single(r => r.id == "achgirlsclaim");
        Achievement girls = Model.achievements.Find(a => a.id == "achgirlsclaim");
        int hard = Model.hardCurrency;

        // A claim for a level not yet reached pays nothing.
        ServiceAchievementSystem.Instance.ClaimAchievement("achgirlsclaim", 1);
        Assert.Equal(hard, Model.hardCurrency);
        // Three steps reach all three levels. A repeated claim of level 1 pays nothing more, and
        // the row then offers the next reward, 10.
        ServiceAchievementSystem.Instance.UpdateAchievement("achgirlsclaim", 3);
        ServiceAchievementSystem.Instance.ClaimAchievement("achgirlsclaim", 1);
        ServiceAchievementSystem.Instance.ClaimAchievement("achgirlsclaim", 1);
        Assert.Equal(hard + 5, Model.hardCurrency);
        Assert.Equal("<sprite=3>10", row.hardCurrency.text);

        ServiceAchievementSystem.Instance.ClaimAchievement("achgirlsclaim", 2);
        // Levels 2 and 3 pay 10 and 20, so 5 + 10 + 20 = 35 in all. With the top level claimed,
        // the row shows the max image, hides the button and shows the claim date, month first, in
        // place of the steps.
        ServiceAchievementSystem.Instance.ClaimAchievement("achgirlsclaim", 3);
        Assert.Equal(hard + 35, Model.hardCurrency);
        Assert.True(girls.isClaimed);
        Assert.True(row.maxClaimedImg.activeSelf);
        Assert.False(row.buttonClaim.gameObject.activeSelf);
        Assert.Equal(DateTime.Now.ToString("MM.dd.yyyy"), row.steps.text);
    }

    [Fact]
    public void TheAchievementNotificationButtonShowsAfterTheAnimationAndHidesAfterItsDelayOrWhenStopped()
    {
        StartGame();
        ServiceAchievementSystem achievements = ServiceAchievementSystem.Instance;
        Assert.False(achievements.CheckIfNotifBtnActive());
        // NotificationDelay shows the notification button at once, and it hides again after 120
        // frames.
        achievements.NotificationDelay();
        Assert.True(achievements.CheckIfNotifBtnActive());
        Engine.RunFrames(30 * 4);
        Assert.False(achievements.CheckIfNotifBtnActive());

        achievements.NotificationDelay();
        // Deactivating hides it at once, before its delay ends.
        achievements.DeactivateNotificationButton();
        Assert.False(achievements.CheckIfNotifBtnActive());
    }

    [Fact]
    public void QuestDatesAreCheckedForAQuestManagerCreatedAfterMainRootStarts()
    {
        // The scene is built without StartGame so the QuestManager can be removed before it deals
        // quests; with none, the model stays without quests.
        Scenes.Join();
        FirstScene.Build();
        UnityEngine.Object.DestroyImmediate(QuestManager.Instance.gameObject);
        Engine.RunFrames(5);
        Assert.Empty(Model.currentQuests);

        // A QuestManager added later with the scene's cooldown still runs the quest check within
        // two frames and deals three quests.
        new GameObject("QuestManager").AddComponent<QuestManager>().cooldown = FirstScene.QuestCooldown;
        Engine.RunFrames(2);
        Assert.Equal(3, Model.currentQuests.Count);
    }
}

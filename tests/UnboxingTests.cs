/*
 * Runs the Unboxing scene from a fresh game and checks box delivery, tapping, helpers, boosts,
 * upgrades, offline progress, the drone and saving. Each fact passes EnterUnboxing a setup that
 * runs after StartGame and before the scene loads, so the scene's start reads the state the fact
 * prepared. The shared helpers reach the models and views through MainRoot and Scenes. Tap invokes
 * the click area directly with no frame in between, so damage is read right away, while StartBox
 * and BreakBox run frames until the presenter's state moves on. PresenterUnboxing.state is static,
 * so it is reset for every new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The Unboxing scene's jobs, from the start through the scene the start builds.</summary>
public class UnboxingTests : GameTest
{
    /// <summary>
    /// These read through MainRoot and Scenes on every access, so after a scene reload or an engine
    /// reset they return the current objects.
    /// </summary>
    private static ModelUnboxing Unboxing { get { return MainRoot.Instance.unboxingModel; } }
    private static ModelBoxSpawner Spawner { get { return MainRoot.Instance.boxSpawnerModel; } }
    private static ViewUnboxing View { get { return Scenes.UnboxingView; } }
    private static BoxSpawner BoxSpawner { get { return Scenes.UnboxingBoxSpawner; } }

    /// <summary>A new run of the game, as each test is, starts with the presenter's state at its default.</summary>
    public UnboxingTests()
    {
        // The state is a static field, so it outlives the game the previous test ran. Without this
        // reset, a new scene would start from wherever the last test left it.
        PresenterUnboxing.state = default(UnboxingState);
    }

    /// <summary>
    /// Finds the achievement with this id and returns how many steps it has counted so far.
    /// </summary>
    private static int Steps(string achievement) { return Model.achievements.Find(a => a.id == achievement).steps; }

    /// <summary>
    /// Finds the upgrade row whose itemName matches the name shown on it, such as "girl" or "tap
    /// active".
    /// </summary>
    private static ViewItemUpgrade UpgradeRow(string name) { return View.itemsUpgradingView.Find(v => v.itemName == name); }

    /// <summary>The game started, the saved state set as the test needs, then "Unboxing" loaded as the room's button loads it.</summary>
    private static void EnterUnboxing(Action profile = null)
    {
        StartGame();
        // The setup runs before SwitchScene, so the delivery and offline checks made when the
        // scene starts already see its values.
        profile?.Invoke();
        MainRoot.Instance.SwitchScene("Unboxing");
        // The wait ends once the active scene is Unboxing and its view exists. The cap is 60
        // seconds at 30 frames a second.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Unboxing" && View, 60 * 30));
        Engine.RunFrames(2);
    }

    /// <summary>A tap on the click area at the middle of the screen.</summary>
    private static void Tap()
    {
        // The pointer is placed at 540, 960 before the click, so any effect the tap places at the
        // mouse position appears mid-screen.
        Input.SetMouse(new Vector3(540f, 960f, 0f));
        View.btnClickArea.onClick.Invoke();
    }

    /// <summary>A tap in the selection starts the next delivered box; the tap prompt comes once the camera has blended.</summary>
    private static void StartBox()
    {
        bool ready = false;
        // The using block disposes the subscription, so later READY_TO_TAP messages cannot set a
        // local that is no longer in use.
        using (MessageBroker.Default.Receive<MessageBase>().Where(m => m.id == ServiceShareData.MSG_READY_TO_TAP).Subscribe(_ => ready = true))
        {
            Tap();
            Assert.True(Engine.RunUntil(() => ready, 30 * 5));
        }
    }

    /// <summary>Taps until the box breaks and its items are shown.</summary>
    private static void BreakBox()
    {
        // It taps while health stays above zero and stops after 1000 taps at most. One more second
        // then lets the break play out into the Preview state.
        for (int i = 0; i < 1000 && Unboxing.boxHealth.Value > 0; i++) Tap();
        Engine.RunFrames(30);
        Assert.Equal(UnboxingState.Preview, PresenterUnboxing.state);
    }

    [Fact]
    public void FirstVisitDeliversBoxesForLevelAndHouseATapStartsOneAndALaterCheckShowsTheCooldown()
    {
        // With no saved boxes, the first visit delivers 15 cardboard boxes, stamps the delivery
        // time, and writes the box list to the save at once.
        EnterUnboxing();

        Assert.Equal(UnboxingState.Selection, PresenterUnboxing.state);
        Assert.Equal(Enumerable.Repeat("box_cardboard", 15), Spawner.boxes);
        Assert.InRange(MainRoot.Instance.GetLongTime() - Spawner.lastDeliveryTime, 0, 5000);
        Assert.Equal(15, ((ModelBoxSpawner)ServiceGameSave.Instance.Load("SG_MODEL_BOX_SPAWNER")).boxes.Count);
        Assert.False(BoxSpawner.cooldownPanel.activeSelf);
        Assert.Equal("15/15", View.txtBoxesLeft.text);

        // Starting a box takes one from the list, which leaves 14, and loads its health of 20 and
        // its three items.
        StartBox();
        Assert.Equal(UnboxingState.Tapping, PresenterUnboxing.state);
        Assert.Equal("box_cardboard", Unboxing.boxType);
        Assert.Equal(14, Spawner.boxes.Count);
        Assert.Equal(20f, Unboxing.boxHealth.Value);
        Assert.Equal(20f, Unboxing.boxHealthTotal);
        Assert.Equal(3, Unboxing.boxItems.Count);

        // The others used up: after this box the selection comes back, with nothing new inside the refresh time.
        Spawner.boxes.Clear();
        BreakBox();
        Tap();
        Engine.RunFrames(30 * 3);
        Assert.Equal(UnboxingState.Selection, PresenterUnboxing.state);
        Assert.Empty(Spawner.boxes);
        Assert.True(BoxSpawner.cooldownPanel.activeSelf);
        Assert.Matches(@"^0(4:00:00|3:59:\d\d)$", BoxSpawner.txtCooldown.text);
        // In Selection with no boxes left, a tap starts nothing.
        Tap();
        Assert.Equal(UnboxingState.Selection, PresenterUnboxing.state);
    }

    [Fact]
    public void EachTapTakesTheTapDamageOrACriticalTenfoldCountsItAndHelpersHitEverySecondNeverBelowZero()
    {
        // Critical chance level 5 makes critical taps likely enough to appear in 60 taps. Girl
        // level 1 adds the helper damage checked below.
        EnterUnboxing(() => { Model.criticalChanceLevel = 5; Unboxing.helpersLVLs["girl"].Value = 1; });
        StartBox();
        // 1000 health means 60 taps of at most 10 each cannot break the box during the check.
        Unboxing.boxHealthTotal = Unboxing.boxHealth.Value = 1000f;
        int taps = Steps("achtapsamount"), damage = Steps("achdamagedone");

        var hits = new List<float>();
        for (int i = 0; i < 60; i++)
        {
            float before = Unboxing.boxHealth.Value;
            Tap();
            hits.Add(before - Unboxing.boxHealth.Value);
        }
        // A normal tap deals 1 and a critical deals ten times that. Each tap also adds one step to
        // the taps achievement and its damage to the damage achievement.
        Assert.All(hits, hit => Assert.Contains(hit, new[] { 1f, 10f }));
        Assert.Contains(10f, hits);
        Assert.Contains(1f, hits);
        Assert.Equal(taps + 60, Steps("achtapsamount"));
        Assert.Equal(damage + (int)hits.Sum(), Steps("achdamagedone"));

        // The girl at level 1 deals 2 a second.
        float health = Unboxing.boxHealth.Value;
        Engine.RunFrames(30);
        Assert.Equal(health - 2f, Unboxing.boxHealth.Value);

        Unboxing.boxHealth.Value = 1f;
        // Health starts at 1 and the girl deals 2 a second, so after a second and a half health
        // stays at 0 and does not go negative.
        Engine.RunFrames(45);
        Assert.Equal(0f, Unboxing.boxHealth.Value);
    }

    [Fact]
    public void ABrokenBoxPutsTheScriptedItemsInStoragePaysCoinsClaimsCompletedCollectionsAndTheNextBoxFollows()
    {
        // The player already owns paintings item 2. The scripted items supply the rest of the
        // paintings collection, so breaking this box completes it.
        EnterUnboxing(() => Model.itemStorage.Add("items_paintings1_2"));
        int scripted = Model.hardCodedItems.Count;
        StartBox();
        int soft = Model.softCurrency;
        List<Collection> claimed = null;
        using (MessageBroker.Default.Receive<MessageBase>().Where(m => m.id == ServiceShareData.MSG_COLLECTION_CLAIMED)
            .Subscribe(m => claimed = (List<Collection>)m.data))
        {
            BreakBox();

            // baseball, paintings 3 and armchair: paintings 3 completes the paintings, which are claimed.
            Assert.Equal(new[] { "items_balls_baseball", "items_furniture1_armchair" }, Model.itemStorage);
            // Completing the paintings claims them and removes their items from itemStorage, so
            // only the baseball and the armchair are left.
            Assert.Equal(new[] { "items_paintings1" }, Model.collectionClaimed);
            Assert.DoesNotContain("items_paintings1", Model.collectionStorage);
            // The three items give 3 experience each and the paintings claim adds 60, for 69 in
            // total.
            Assert.Equal(3 * 3 + 60, Model.exp);
            Assert.InRange(Model.softCurrency - soft, 20, 39);
            // Each scripted item is consumed as it is handed out, so three fewer remain.
            Assert.Equal(scripted - 3, Model.hardCodedItems.Count);
            Assert.Empty(Unboxing.boxItems);
            Assert.Equal(1, Model.currentQuests.Find(q => q.valueName == "containeroftypecardboard").current);
            Assert.Equal(1, Steps("achcontaineroftypecardboard"));
            Assert.True(View.panelShowItems.activeSelf);

            Engine.RunFrames(60);
            // The claim message for the paintings arrives only after the frames that show the
            // items.
            Assert.Equal("items_paintings1", Assert.Single(claimed).id);
        }

        Tap();
        Engine.RunFrames(45);
        Assert.Equal(UnboxingState.Tapping, PresenterUnboxing.state);
        // Tapping past the preview starts the next box. 15 delivered, minus 1 for the first box
        // and 1 for this one, leaves 13, and the new box has full cardboard health of 20.
        Assert.Equal(13, Spawner.boxes.Count);
        Assert.Equal(20f, Unboxing.boxHealth.Value);
    }

    [Fact]
    public void AFourItemBoxThatCompletesACollectionSendsTheClaimAndTheLevelUpOnceItsItemsAreShown()
    {
        EnterUnboxing(() =>
        {
            Model.level = 2;
            // The player sits 72 experience below 300, which the box's items and the furniture
            // claim are expected to cover, raising the level to 3.
            Model.exp = 300 - 72;
            Model.hardCodedItems = new List<string> { "items_furniture1_armchair", "items_furniture1_table", "items_furniture1_kitchenchair", "items_furniture1_kitchentable" };
        });
        // The wood box goes to the front of the list, so StartBox takes it and its four scripted
        // furniture items.
        Spawner.boxes.Insert(0, "box_wood");
        StartBox();
        Assert.Equal(4, Unboxing.boxItems.Count);
        var shown = new List<int>();
        using (MessageBroker.Default.Receive<MessageBase>().Where(m => m.id == ServiceShareData.MSG_COLLECTION_CLAIMED
            || m.id == ServiceShareData.MSG_LEVEL_UP || m.id == ServiceShareData.MSG_LEVEL_UP_PREVIEW).Subscribe(m => shown.Add(m.id)))
        {
            BreakBox();
            Assert.Equal(new[] { "items_furniture1" }, Model.collectionClaimed);
            Assert.Equal(3, Model.level);
            Engine.RunFrames(60);
        }

        // Only the claim and then the level-up are sent, in that order, and no level-up preview
        // message is sent.
        Assert.Equal(new[] { ServiceShareData.MSG_COLLECTION_CLAIMED, ServiceShareData.MSG_LEVEL_UP }, shown);
        Assert.True(Scenes.UnboxingClaimPanel.activeSelf);
    }

    [Fact]
    public void UpgradesRiseALevelForTheirPriceAndWithoutEnoughCoinsNothingChanges()
    {
        EnterUnboxing();
        View.btnUpgrade.onClick.Invoke();
        Assert.True(View.panelUpgrade.activeSelf);

        UpgradeRow("tap active").btnUpgrade.onClick.Invoke();
        UpgradeRow("girl").btnUpgrade.onClick.Invoke();
        UpgradeRow("dynamite").btnUpgrade.onClick.Invoke();
        UpgradeRow("critical hit").btnUpgrade.onClick.Invoke();

        // The four upgrades cost 50, 200, 200 and 300 out of the starting 2000. Each one rises by
        // a single level, so tap active goes from 1 to 2 and the others from 0 or 1 by one step.
        Assert.Equal(2, Unboxing.tapActiveLVL.Value);
        Assert.Equal(1, Unboxing.helpersLVLs["girl"].Value);
        Assert.Equal(1, Unboxing.boostsLVLs["dynamite"].Value);
        Assert.Equal(2, Model.criticalChanceLevel);
        Assert.Equal(2000 - 50 - 200 - 200 - 300, Model.softCurrency);
        Assert.True(View.helperPreviewPanel.activeSelf);
        // The first helper level opens the helper preview, and the first dynamite level shows its
        // boost button.
        Assert.True(View.boostsView.Find(b => b.boostName == "dynamite").btnBoost.gameObject.activeSelf);
        Assert.Equal(1, Model.currentQuests.Find(q => q.valueName == "upgradeboost").current);
        foreach (string a in new[] { "achupgradetapactive", "achopendhelpers", "achupgradehelpergirl", "achupgradeboostdynamite" })
            Assert.Equal(1, Steps(a));

        Model.softCurrency = 10;
        // With only 10 coins neither upgrade goes through. The levels and the balance stay as they
        // were, and the confirmation panel opens.
        UpgradeRow("tap active").btnUpgrade.onClick.Invoke();
        UpgradeRow("girl").btnUpgrade.onClick.Invoke();
        Assert.Equal(2, Unboxing.tapActiveLVL.Value);
        Assert.Equal(1, Unboxing.helpersLVLs["girl"].Value);
        Assert.Equal(10, Model.softCurrency);
        Assert.True(View.confirmationPanel.activeSelf);

        // The new tap damage: 2, or 20 on a critical hit.
        View.btnUpgrade.onClick.Invoke();
        StartBox();
        float health = Unboxing.boxHealth.Value;
        Tap();
        // Tap active level 2 deals 2 per tap, or 20 on a critical.
        Assert.Contains(health - Unboxing.boxHealth.Value, new[] { 2f, 20f });
    }

    [Fact]
    public void BoostsDealTheirDamageStartTheirCooldownsAndCountTheirUse()
    {
        string[] boosts = { "dynamite", "hammer", "jackhammer", "rage" };
        EnterUnboxing(() =>
        {
            foreach (string b in boosts) Unboxing.boostsLVLs[b].Value = 1;
            // Only quests whose valueName starts with usedboost are added, so the counts checked
            // at the end have a place to land.
            Model.currentQuests.AddRange(ServiceXml.Instance.GetQuests().Where(q => q.valueName.StartsWith("usedboost")));
        });
        StartBox();
        // 100000 health keeps the box whole through every boost and tap in this test.
        Unboxing.boxHealthTotal = Unboxing.boxHealth.Value = 100000f;
        Func<string, UnityEngine.UI.Button> button = name => View.boostsView.Find(b => b.boostName == name).btnBoost;
        Func<string, float> cooldown = name => Unboxing.boostsCooldowns[name].Value;

        float health = Unboxing.boxHealth.Value;
        button("dynamite").onClick.Invoke();
        // Dynamite takes its 100 at once. Its 50-second cooldown then counts down, so it reads
        // between 49 and 50 after a second and a half, and the button stays disabled meanwhile.
        Assert.Equal(health - 100f, Unboxing.boxHealth.Value);
        Engine.RunFrames(45);
        Assert.InRange(cooldown("dynamite"), 49f, 50f);
        Assert.False(button("dynamite").interactable);

        health = Unboxing.boxHealth.Value;
        button("hammer").onClick.Invoke();
        Engine.RunFrames(30 * 4);
        // Over four seconds the hammer lands six hits of 20 each, and its cooldown starts at 75.
        Assert.Equal(health - 6 * 20f, Unboxing.boxHealth.Value);
        Assert.InRange(cooldown("hammer"), 74f, 75f);

        health = Unboxing.boxHealth.Value;
        button("jackhammer").onClick.Invoke();
        Engine.RunFrames(30 * 3);
        float jackhammer = health - Unboxing.boxHealth.Value;
        // Jackhammer hits deal 3 each, so the total is a multiple of 3. Between 11 and 13 hits
        // land in three seconds, depending on when they fall.
        Assert.Equal(0f, jackhammer % 3f);
        Assert.InRange(jackhammer, 3f * 11, 3f * 13);
        Assert.InRange(cooldown("jackhammer"), 99f, 100f);

        button("rage").onClick.Invoke();
        health = Unboxing.boxHealth.Value;
        Tap();
        // While rage is active a tap deals triple, so 3, or 30 on a critical.
        Assert.Contains(health - Unboxing.boxHealth.Value, new[] { 3f, 30f });
        Engine.RunFrames(30 * 6);
        // Once its six seconds are over, rage's cooldown reads exactly 180, and taps are back to 1
        // or 10.
        Assert.Equal(180f, cooldown("rage"));
        health = Unboxing.boxHealth.Value;
        Tap();
        Assert.Contains(health - Unboxing.boxHealth.Value, new[] { 1f, 10f });
        Assert.Equal(179f, cooldown("rage"));

        foreach (string b in boosts)
        {
            Assert.Equal(1, Steps("achuseboost" + b));
            Quest quest = Model.currentQuests.Find(q => q.valueName == "usedboost" + b);
            // The quest for a boost may not be among the current quests, so its count is only
            // checked when it is present.
            if (quest != null) Assert.Equal(1, quest.current);
        }
    }

    [Fact]
    public void TimeAwayLowersCooldownsBreaksBoxesIntoTheIdleListAndAClaimMovesThemToStorage()
    {
        string[] boxItems = { "items_balls_baseball", "items_paintings1_2", "items_vegetables_corn" };
        EnterUnboxing(() =>
        {
            // Both the delivery time and timePast are set two hours back, so the scene's start
            // treats the player as away for that long.
            long twoHoursAgo = MainRoot.Instance.GetLongTime() - 2L * 3600 * 1000;
            Spawner.lastDeliveryTime = twoHoursAgo;
            Spawner.boxes.AddRange(new[] { "box_cardboard", "box_cardboard", "box_cardboard" });
            Unboxing.boxHealthTotal = Unboxing.boxHealth.Value = 20f;
            Unboxing.boxItems = boxItems.ToList();
            Unboxing.helpersLVLs["girl"].Value = 1;
            Unboxing.boostsCooldowns["dynamite"].Value = 100f;
            Unboxing.boostsCooldowns["hammer"].Value = 10000f;
            Unboxing.boostsCooldowns["rage"].Value = 50f;
            Unboxing.timePast = twoHoursAgo;
        });

        // Two hours at 2 a second (the first at full, the second at half rate) break all four boxes.
        Assert.Equal(0f, Unboxing.boostsCooldowns["dynamite"].Value);
        // Cooldowns lose the seconds spent away. 100 goes down to 0 and stays there, and 10000
        // less 7200 leaves about 2800.
        Assert.InRange(Unboxing.boostsCooldowns["hammer"].Value, 2799f, 2800f);
        Assert.Equal(50f, Unboxing.boostsCooldowns["rage"].Value);
        Assert.Empty(Spawner.boxes);
        Assert.Empty(Unboxing.boxItems);
        // Four boxes are broken while away: the three items of the box in progress plus three
        // items from each of the three waiting boxes. The first three entries are the in-progress
        // box's items, in their order.
        Assert.Equal(3 + 3 * 3, Spawner.idleItemsList.Count);
        Assert.Equal(boxItems, Spawner.idleItemsList.Take(3));
        Assert.True(Spawner.idleCurrency > 0);
        Assert.True(View.idleItemsNotificationBTN.gameObject.activeSelf);
        Assert.Equal(UnboxingState.Selection, PresenterUnboxing.state);
        Assert.True(BoxSpawner.cooldownPanel.activeSelf);

        List<string> idle = Spawner.idleItemsList.ToList();
        int exp = Model.exp;
        View.idleItemsNotificationBTN.onClick.Invoke();
        Assert.True(View.idleItemsPanel.activeSelf);
        Assert.Equal(idle.Count, View.idleItemScroll.childCount);
        Assert.Empty(Spawner.idleItemsList);
        // Each claimed idle item either sits in itemStorage or belongs to a collection that the
        // claim completed.
        Assert.All(idle, item => Assert.True(Model.itemStorage.Contains(item)
            || Model.collectionClaimed.Contains(ServiceXml.Instance.GetItemById(item).collectionId)));
        Assert.True(Model.exp > exp || Model.level > 1);

        View.closeIdleItemsBTN.onClick.Invoke();
        Assert.False(View.idleItemsPanel.activeSelf);
        Assert.False(View.idleItemsNotificationBTN.gameObject.activeSelf);
    }

    [Fact]
    public void TheDroneFliesOnItsTimerWhileTappingPaysByItsSequenceAndWithNoAdShowsTheNoAdsPanel()
    {
        // Starting at step 1 makes the first drone visit a plain coin gift, and the next step is
        // the one that offers an ad.
        EnterUnboxing(() => Spawner.droneCurrentStep = 1);
        DroneBehaviour drone = UnityEngine.Object.FindObjectOfType<DroneBehaviour>();

        // Not while the boxes are being chosen.
        Engine.RunFrames(30 * 61);
        // After 61 seconds of Selection the drone still has zero scale, so it never appeared while
        // boxes were being chosen.
        Assert.Equal(Vector3.zero, drone.drone.localScale);

        StartBox();
        // Hidden and shown again, it still flies on its timer.
        drone.gameObject.SetActive(false);
        drone.gameObject.SetActive(true);
        Assert.True(Engine.RunUntil(() => drone.drone.localScale == Vector3.one, 30 * 61));
        int soft = Model.softCurrency;
        drone.droneButton.onClick.Invoke();
        // The gift pays 50 coins, moves to step 2, and counts one step of the drone achievement.
        Assert.Equal(soft + 50, Model.softCurrency);
        Assert.Equal(2, Spawner.droneCurrentStep);
        Assert.Equal(1, Steps("achpresentfromdron"));

        // The next step offers an ad; with none ready the coins are paid and the step waits.
        Assert.True(Engine.RunUntil(() => drone.drone.localScale == Vector3.zero, 30 * 61));
        Assert.True(Engine.RunUntil(() => drone.drone.localScale == Vector3.one, 30 * 61));
        drone.droneButton.onClick.Invoke();
        Assert.Equal(soft + 100, Model.softCurrency);
        Assert.Equal(2, Spawner.droneCurrentStep);
        Assert.False(drone.window.activeSelf);

        drone.adButton.onClick.Invoke();
        // With no ad available, the ad button opens the no-ads panel and pays nothing. The panel
        // hides itself within four seconds.
        Assert.True(drone.noAdsPanel.gameObject.activeSelf);
        Assert.Equal(soft + 100, Model.softCurrency);
        Engine.RunFrames(30 * 4);
        Assert.False(drone.noAdsPanel.gameObject.activeSelf);
    }

    [Fact]
    public void TheWayBackToTheRoomSavesTheBoxesTheUnboxingModelAndTheTime()
    {
        EnterUnboxing();
        StartBox();
        // One tap after starting leaves the box damaged, so the saved health differs from a fresh
        // box's.
        Tap();
        long before = MainRoot.Instance.GetLongTime();

        View.btnToMainMenu.onClick.Invoke();

        var boxes = (ModelBoxSpawner)ServiceGameSave.Instance.Load("SG_MODEL_BOX_SPAWNER");
        var unboxing = (ModelUnboxing)ServiceGameSave.Instance.Load("SG_MODEL_UNBOXING");
        Assert.Equal(14, boxes.boxes.Count);
        Assert.Equal(Spawner.lastDeliveryTime, boxes.lastDeliveryTime);
        // The saved timePast must be taken at the moment of leaving, between the reading before
        // the click and the current time.
        Assert.InRange(unboxing.timePast, before, MainRoot.Instance.GetLongTime());
        Assert.Equal(Unboxing.boxHealth.Value, unboxing.boxHealth.Value);
        Assert.Equal(Unboxing.boxItems, unboxing.boxItems);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Room", 30 * 30));
    }

    [Theory]
    [InlineData(5, 1, 2, 25)]
    [InlineData(1, 3, 0, 15)]
    [InlineData(1, 4, 0, 0)]
    public void ADeliveryIsDueAfterTheRefreshTimeOrALevelGainedAndBringsBoxesForTheLevelAndHouse(int hoursAgo, int lastLevel, int house, int delivered)
    {
        EnterUnboxing(() =>
        {
            Model.level = 4;
            Model.currentNumberHouse = house;
            Spawner.lastDeliveryTime = MainRoot.Instance.GetLongTime() - hoursAgo * 3600L * 1000;
            Spawner.lastDeliveryLevel = lastLevel;
        });

        Assert.Equal(UnboxingState.Selection, PresenterUnboxing.state);
        Assert.Equal(delivered, Spawner.boxes.Count);
        Assert.Equal(delivered == 0, BoxSpawner.cooldownPanel.activeSelf);
        Assert.Equal(delivered == 0 ? lastLevel : 4, Spawner.lastDeliveryLevel);
        // At level 4 only these three box types come, and any delivery mixes at least two of them.
        Assert.Subset(new HashSet<string> { "box_cardboard", "box_wood", "box_metall" }, new HashSet<string>(Spawner.boxes));
        if (delivered > 0) Assert.True(Spawner.boxes.Distinct().Count() > 1);
    }

    [Fact]
    public void TheCooldownDeliversWhenItRunsOut()
    {
        // One hour into the four-hour refresh the cooldown reads 03:00:00, or a few seconds less.
        EnterUnboxing(() => Spawner.lastDeliveryTime = MainRoot.Instance.GetLongTime() - 3600L * 1000);
        Assert.True(BoxSpawner.cooldownPanel.activeSelf);
        Assert.Matches(@"^0(3:00:00|2:59:\d\d)$", BoxSpawner.txtCooldown.text);

        // Moving the delivery time three more hours back makes the refresh due, and a single
        // engine step delivers 15 boxes and hides the cooldown.
        Spawner.lastDeliveryTime -= 3 * 3600L * 1000;
        Engine.Step();
        Assert.Equal(15, Spawner.boxes.Count);
        Assert.False(BoxSpawner.cooldownPanel.activeSelf);
        StartBox();
        Assert.Equal(14, Spawner.boxes.Count);
    }

    [Fact]
    public void AfterTheScriptedItemsABoxHoldsItemsOfCollectionsUpToThePlayersLevel()
    {
        // With no scripted items left, box contents are drawn from the collections, and a level-1
        // player only gets items from level-1 collections.
        EnterUnboxing(() => Model.hardCodedItems.Clear());
        StartBox();

        Assert.Equal(3, Unboxing.boxItems.Count);
        Assert.All(Unboxing.boxItems, item =>
            Assert.Equal(1, ServiceXml.Instance.GetCollectionById(ServiceXml.Instance.GetItemById(item).collectionId).level));
    }

    [Theory]
    [InlineData(10, 80f)]
    [InlineData(-3600, 100f)]
    public void OfflineDamageBelowTheBoxsHealthOnlyWearsItAndAClockSetBackChangesNothing(int secondsAgo, float health)
    {
        EnterUnboxing(() =>
        {
            Spawner.lastDeliveryTime = MainRoot.Instance.GetLongTime();
            Spawner.boxes.Add("box_cardboard");
            Unboxing.boxHealthTotal = Unboxing.boxHealth.Value = 100f;
            Unboxing.boxItems = new List<string> { "items_balls_baseball" };
            Unboxing.helpersLVLs["girl"].Value = 1;
            Unboxing.boostsCooldowns["dynamite"].Value = 30f;
            Unboxing.timePast = MainRoot.Instance.GetLongTime() - secondsAgo * 1000L;
        });

        Assert.InRange(Unboxing.boxHealth.Value, health - 2f, health);
        // The dynamite cooldown drops by the seconds away and never by a negative amount. For 10
        // seconds it reads between 19.5 and 20.
        Assert.InRange(Unboxing.boostsCooldowns["dynamite"].Value, 29.5f - (secondsAgo > 0 ? secondsAgo : 0), 30f - (secondsAgo > 0 ? secondsAgo : 0));
        Assert.Empty(Spawner.idleItemsList);
        Assert.Single(Spawner.boxes);
        // Damage below the box's health only wears it down, so the saved box is resumed in Tapping
        // and nothing goes to the idle list.
        Assert.Equal(UnboxingState.Tapping, PresenterUnboxing.state);
    }

    [Fact]
    public void ASavedBoxIsTappedOnAfterARestartAndAnOldSaveWithoutUnboxingDecorLoads()
    {
        EnterUnboxing();
        StartBox();
        // A null unboxingDecor stands in for a save made before the decor field existed, and it is
        // written when the engine quits.
        Model.unboxingDecor = null;
        Engine.Quit();

        Engine.Reset();
        // The reset game is marked as a first play, and the static presenter state is cleared
        // again, since the constructor ran only once.
        PreloaderScene.isFirstPlay = true;
        PresenterUnboxing.state = default(UnboxingState);
        EnterUnboxing();

        // Loading an old save gives an empty decor list, so the Decor flag is off.
        Assert.Empty(Model.unboxingDecor);
        Assert.False(UnityEngine.Object.FindObjectOfType<UnboxingCustomizer>().unboxingDecor["Decor"]);
        float health = Unboxing.boxHealth.Value;
        Tap();
        // The box saved in progress is resumed, and a tap lowers its health.
        Assert.True(Unboxing.boxHealth.Value < health);
    }

    [Fact]
    public void PastLevelTenTheLevelsGoOnAtTwelveTheHammerUnlocksTheNextDeliveryBringsTheLevelsBoxesAndItsQuestsFollow()
    {
        EnterUnboxing(() =>
        {
            Model.level = 10;
            // 4700 + 5700 - 60 plus the 60 from the claim and 9 from the items clears level 10's
            // 4700 and level 11's 5700. That leaves level 12 with 9 experience.
            Model.exp = 4700 + 5700 - 60;
            Model.itemStorage.Add("items_paintings1_2");
        });
        StartBox();
        Spawner.boxes.Clear();
        // The hammer row stays locked below level 12 and unlocks once that level is reached.
        Assert.True(UpgradeRow("hammer").lockIMG.gameObject.activeSelf);

        // The paintings' claim (60) pays level 10's 4700, the items (9) level 11's 5700.
        BreakBox();
        Assert.Equal(12, Model.level);
        Assert.Equal(9, Model.exp);
        Assert.False(UpgradeRow("hammer").lockIMG.gameObject.activeSelf);
        View.btnLevelInfo.onClick.Invoke();
        Engine.RunFrames(1);
        PresenterLevelInfo info = View.panelLevelInfo.GetComponent<PresenterLevelInfo>();
        // Level 12 needs 6800 experience. The level list shows seven entries, for levels 11
        // through 17.
        Assert.Equal("9/6800xp", info.txtExp.text);
        Assert.Equal(Enumerable.Range(11, 7).Select(l => l.ToString()), info.levelItems.Select(l => l.levelTxt.text));
        View.btnCloseLevelInfo.onClick.Invoke();

        Tap();
        Engine.RunFrames(30 * 3);
        // The level gain makes a delivery due as soon as the preview closes, so 15 boxes arrive,
        // drawn from the five types open at level 12.
        Assert.Equal(15, Spawner.boxes.Count);
        Assert.Subset(new HashSet<string> { "box_cardboard", "box_wood", "box_metall", "box_silver", "box_stone" }, new HashSet<string>(Spawner.boxes));
        Assert.Equal(12, Spawner.lastDeliveryLevel);
        Assert.False(BoxSpawner.cooldownPanel.activeSelf);

        // Back in the room, a set of quests claimed an hour ago is followed by the level's own.
        Model.questsRewardClaimed = true;
        // The quest reward is marked as claimed an hour ago, so the room hands out a new set:
        // three quests, all at level 12.
        Model.lastClaimedQuestDateTime = DateTime.Now.AddHours(-1).Ticks;
        View.btnToMainMenu.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Room", 30 * 30));
        Engine.RunFrames(45);
        Assert.Equal(3, Model.currentQuests.Count);
        Assert.All(Model.currentQuests, q => Assert.Equal(12, q.level));
    }
}

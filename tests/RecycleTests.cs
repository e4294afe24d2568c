/*
 * Exercises the Room's recycle panel by opening it through its broker message and tapping its
 * buttons, then checks the queue, the three colored containers, the rewards and the upgrade level
 * in the model. Duplicates from item storage go into a queue, which is processed one item per
 * recycle interval. Time spent away is caught up when the game starts or regains focus. Each item
 * adds points to the containers, and a container past 1000 holds a reward, drawn from the reward
 * table, until it is claimed. The confirm dialog carries the pending action for both Duplicates
 * and Upgrade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Recycling in the Room: sending duplicates, processing, rewards, upgrades, the dialog.</summary>
public class RecycleTests : GameTest
{
    /// <summary>
    /// Looked up on each use, so it reflects the presenter that is live at that moment.
    /// </summary>
    private static PresenterRecycle Recycle { get { return UnityEngine.Object.FindObjectOfType<PresenterRecycle>(); } }

    /// <summary>Opens the panel as its opener does, with MSG_RECYCLE_OPEN, and lets it count the duplicates.</summary>
    private static void OpenPanel()
    {
        MessageBroker.Default.Publish(MessageBase.Create(null, ServiceShareData.MSG_RECYCLE_OPEN));
        Engine.RunFrames(1);
        Assert.True(Scenes.RoomPanels["panelRecycle"].activeSelf);
    }

    /// <summary>
    /// Item definitions come from the XML service by id; queued entries are these objects, while
    /// storage holds id strings.
    /// </summary>
    private static Item Item(string id) { return ServiceXml.Instance.GetItemById(id); }

    [Fact]
    public void DuplicatesGoToTheQueueUpToItsStorageAndCountForQuestAndAchievement()
    {
        StartGame();
        // The recycle quest is added so its progress can be checked alongside the achievement.
        Model.currentQuests.Add(ServiceXml.Instance.GetQuests().Find(q => q.valueName == "recycleitems"));
        Model.itemStorage.Clear();
        OpenPanel();
        Recycle.btnDuplicates.onClick.Invoke();
        // With empty storage only an OK button is offered, and nothing is queued.
        Assert.Equal("You have no duplicates \nto recycle now.", Recycle.txtConfirmMessage.text);
        Assert.True(Recycle.btnConfirmOk.gameObject.activeSelf);
        Recycle.btnConfirmOk.onClick.Invoke();
        Assert.Empty(Model.queueRecycle);

        MessageBroker.Default.Publish(MessageBase.Create(null, ServiceShareData.MSG_HARDWARE_BACK));
        Assert.False(Recycle.recyclePanel.activeSelf);
        Engine.RunFrames(1);
        // Storage holds 4 baseballs and 10 armchairs, 12 duplicates beyond one of each, but the
        // queue takes only 10. That is all 3 spare baseballs and 7 armchairs, leaving one baseball
        // and three armchairs in storage.
        Model.itemStorage.AddRange(Enumerable.Repeat("items_balls_baseball", 4).Concat(Enumerable.Repeat("items_furniture1_armchair", 10)));
        OpenPanel();
        Recycle.btnDuplicates.onClick.Invoke();
        Assert.Equal("Send 10 duplicates to recycle ? ", Recycle.txtConfirmMessage.text);
        Recycle.btnConfirmYes.onClick.Invoke();

        Assert.Equal(Enumerable.Repeat("items_balls_baseball", 3).Concat(Enumerable.Repeat("items_furniture1_armchair", 7)), Model.queueRecycle.Select(i => i.id));
        Assert.Equal(new[] { "items_balls_baseball" }.Concat(Enumerable.Repeat("items_furniture1_armchair", 3)), Model.itemStorage);
        // The quest reads 5 while the achievement counts all 10 items sent.
        Assert.Equal(5, Model.currentQuests.Find(q => q.valueName == "recycleitems").current);
        Assert.Equal(10, Model.achievements.Find(a => a.id == "achrecycleitems").steps);
        Assert.False(Recycle.confirmPanel.activeSelf);
    }

    [Fact]
    public void EachRecycleTimeOneQueuedItemIsSharedOutAndTimeAwayIsCaughtUpOnStart()
    {
        StartWithSave(m =>
        {
            m.queueRecycle = new Queue<Item>(Enumerable.Repeat(Item("items_balls_baseball"), 5));
            // 35 seconds away covers three items, leaving two queued. Each baseball adds 2 blue
            // and 1 yellow, so blue is 990 + 6 and yellow is 3.
            m.lastRecycleDate = DateTime.Now.AddSeconds(-35).ToString();
        });
        Assert.Equal(2, Model.queueRecycle.Count);
        Assert.Equal(990 + 3 * 2, Model.blueContainer);
        Assert.Equal(3 * 1, Model.yellowContainer);
        Assert.Equal(0, Model.redContainer);

        // The next 300 frames process nothing yet and 60 more process one item, making blue 998
        // and yellow 4. The last item brings blue to 1000.
        Engine.RunFrames(30 * 10);
        Assert.Equal(2, Model.queueRecycle.Count);
        Engine.RunFrames(30 * 2);
        Assert.Single(Model.queueRecycle);
        Assert.Equal(998, Model.blueContainer);
        Assert.Equal(4, Model.yellowContainer);
        Engine.RunFrames(30 * 10);
        Assert.Empty(Model.queueRecycle);
        Assert.Equal(1000, Model.blueContainer);
    }

    [Fact]
    public void AContainerPastItsThresholdGivesARewardAndClaimingItPaysAndTellsTheMenu()
    {
        StartGame();
        // The two cartridges add 210 / 5 = 42 blue and 210 / 20 = 10 red in integer division. Blue
        // goes from 990 to 1032 and red from 995 to 1005. Each crosses 1000, keeps a reward and
        // drops 1000, leaving 32 and 5.
        Model.redContainer = 995;
        Model.itemStorage.AddRange(Enumerable.Repeat("items_retrogames_cartridge", 2));
        OpenPanel();
        Recycle.btnDuplicates.onClick.Invoke();
        Recycle.btnConfirmYes.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => Model.queueRecycle.Count == 0, 30 * 12));

        RecycleReward blue = ServiceXml.Instance.GetRecycleReward("blue");
        RecycleReward red = ServiceXml.Instance.GetRecycleReward("red");
        Assert.Equal(990 + 210 / 5 - 1000, Model.blueContainer);
        Assert.Equal(995 + 210 / 20 - 1000, Model.redContainer);
        Assert.Equal(1, Model.countReadyRecycleBlue);
        Assert.InRange(Model.currencySoftBlueContainer, blue.softMin, blue.softMax);
        Assert.InRange(Model.currencyHardBlueContainer, blue.hardMin, blue.hardMax);
        Assert.InRange(Model.currencySoftRedContainer, red.softMin, red.softMax);
        Assert.InRange(Model.currencyHardRedContainer, red.hardMin, red.hardMax);
        Assert.Equal(0, Model.countReadyRecycleYellow);
        Assert.False(Recycle.btnYellowClaim.interactable);
        Assert.True(Recycle.recycleNotification.activeSelf);
        // The badge counts ready containers, here blue and red.
        Assert.Equal("2", Recycle.txtRecycleNotification.text);

        var menu = new List<int>();
        // Records every message id from here on, to see what the claim tells the menu.
        MessageBroker.Default.Receive<MessageBase>().Subscribe(m => menu.Add(m.id));
        int soft = Model.softCurrency + Model.currencySoftBlueContainer;
        int hard = Model.hardCurrency + Model.currencyHardBlueContainer;
        // Claiming blue adds its stored soft and hard amounts to the balances and clears them. Red
        // stays ready, and the badge falls to 1.
        Recycle.btnBlueClaim.onClick.Invoke();

        Assert.Equal(soft, Model.softCurrency);
        Assert.Equal(hard, Model.hardCurrency);
        Assert.Equal(0, Model.countReadyRecycleBlue);
        Assert.Equal(0, Model.currencySoftBlueContainer);
        Assert.Equal(0, Model.currencyHardBlueContainer);
        Assert.Equal(1, Model.countReadyRecycleRed);
        Assert.False(Recycle.btnBlueClaim.interactable);
        Assert.Contains(ServiceShareData.MSG_ROOM_MODEL_VALUES_CHANGED, menu);
        Assert.Contains(ServiceShareData.MSG_RECYCLE, menu);
        Assert.Equal("1", Recycle.txtRecycleNotification.text);
    }

    [Fact]
    public void UpgradingCostsTheNextLevelsPriceInHardCurrencyAndNothingWithoutIt()
    {
        StartGame();
        OpenPanel();
        // The dialog shows the next level's price of 20. The starting hard currency covers it
        // exactly, leaving 0 at level 2, and the next price is 30.
        Recycle.btnUpgrade.onClick.Invoke();
        Assert.Equal("<sprite=3>20", Recycle.btnUpgradeText.text);
        Recycle.btnConfirmYes.onClick.Invoke();

        Assert.Equal(0, Model.hardCurrency);
        Assert.Equal(2, Model.greenContainerLevel);
        Assert.Equal("<sprite=3>30", Recycle.txtUpgrade.text);

        // With 29 against a price of 30, nothing is paid or raised, and the dialog stays open with
        // a message.
        Model.hardCurrency = 29;
        Recycle.btnUpgrade.onClick.Invoke();
        Recycle.btnConfirmYes.onClick.Invoke();
        Assert.Equal(29, Model.hardCurrency);
        Assert.Equal(2, Model.greenContainerLevel);
        Assert.Equal("Not enough <sprite=3>!", Recycle.txtConfirmMessage.text);
        Assert.True(Recycle.confirmPanel.activeSelf);
    }

    [Fact]
    public void TheConfirmDialogsYesAndNoRunTheirActionOncePerTap()
    {
        StartGame();
        Model.itemStorage.AddRange(Enumerable.Repeat("items_balls_baseball", 3));
        OpenPanel();

        Recycle.btnDuplicates.onClick.Invoke();
        // No closes the dialog and drops the pending action, so a later Yes does nothing.
        Recycle.btnConfirmNo.onClick.Invoke();
        Assert.False(Recycle.confirmPanel.activeSelf);
        Recycle.btnConfirmYes.onClick.Invoke();
        Assert.Empty(Model.queueRecycle);

        Recycle.btnDuplicates.onClick.Invoke();
        Recycle.btnConfirmYes.onClick.Invoke();
        Assert.Equal(2, Model.queueRecycle.Count);
        // Yes ran its action once. A further Yes after adding two more baseballs queues nothing,
        // leaving the one kept plus the two added in storage.
        Model.itemStorage.AddRange(Enumerable.Repeat("items_balls_baseball", 2));
        Recycle.btnConfirmYes.onClick.Invoke();
        Assert.Equal(2, Model.queueRecycle.Count);
        Assert.Equal(3, Model.itemStorage.Count);
    }

    // The rules the jobs rest on.

    [Fact]
    public void ARewardNeedsMoreThanAThousandAndComesOneBatchATick()
    {
        StartGame();
        Model.blueContainer = 1000;
        Model.itemStorage.AddRange(Enumerable.Repeat("items_balls_baseball", 3));
        OpenPanel();
        Recycle.btnDuplicates.onClick.Invoke();
        Recycle.btnConfirmYes.onClick.Invoke();
        // The queued baseballs are not processed within these 31 frames, and blue stays at exactly
        // 1000, which earns no reward.
        Engine.RunFrames(31);
        Assert.Equal(0, Model.countReadyRecycleBlue);
        Assert.Equal(1000, Model.blueContainer);

        // From 2500, each 31-frame window yields one reward of 1000 points rather than all at
        // once: 2500 to 1500 to 500.
        Model.blueContainer = 2500;
        Assert.True(Engine.RunUntil(() => Model.countReadyRecycleBlue > 0, 31));
        Assert.Equal(1, Model.countReadyRecycleBlue);
        Assert.Equal(1500, Model.blueContainer);
        Assert.True(Engine.RunUntil(() => Model.countReadyRecycleBlue > 1, 31));
        Assert.Equal(2, Model.countReadyRecycleBlue);
        Assert.Equal(500, Model.blueContainer);
    }

    [Fact]
    public void CatchingUpStopsAtTheQueueAndRunsAgainOnRegainingFocus()
    {
        StartWithSave(m =>
        {
            m.queueRecycle = new Queue<Item>(Enumerable.Repeat(Item("items_balls_baseball"), 2));
            // An hour away covers more than two items, but catching up stops when the queue is
            // empty, giving blue 990 + 2 * 2.
            m.lastRecycleDate = DateTime.Now.AddHours(-1).ToString();
        });
        Assert.Empty(Model.queueRecycle);
        Assert.Equal(990 + 2 * 2, Model.blueContainer);

        foreach (Item item in Enumerable.Repeat(Item("items_balls_baseball"), 3)) Model.queueRecycle.Enqueue(item);
        // With 25 seconds since the last item, regaining focus processes two of the three new
        // items, so blue rises by another 4.
        Model.lastRecycleDate = DateTime.Now.AddSeconds(-25).ToString();
        Engine.Focus(true);
        Assert.Single(Model.queueRecycle);
        Assert.Equal(990 + 4 * 2, Model.blueContainer);
    }

    [Fact]
    public void AtTheTopLevelTheUpgradeShowsMaxAndHides()
    {
        StartWithSave(m =>
        {
            // Level 4 with 100 hard currency. Upgrading to 5 costs 50, after which the upgrade
            // text reads Max, its button hides and the dialog closes.
            m.greenContainerLevel = 4;
            m.hardCurrency = 100;
        });
        OpenPanel();
        Recycle.btnUpgrade.onClick.Invoke();
        Recycle.btnConfirmYes.onClick.Invoke();

        Assert.Equal(5, Model.greenContainerLevel);
        Assert.Equal(50, Model.hardCurrency);
        Assert.Equal("Max", Recycle.txtUpgrade.text);
        Assert.False(Recycle.btnUpgrade.gameObject.activeSelf);
        Assert.False(Recycle.confirmPanel.activeSelf);
    }
}

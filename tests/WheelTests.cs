/*
 * Integration tests that drive the Room's wheel by invoking its buttons, publishing broker
 * messages as the ad services would and stepping frames through Engine, then check what the saved
 * Model holds. Most tests start from a save whose last spin is 19 hours old, so the wheel button
 * is showing. OpenWheelOn has to run before AdWatchedForTheWheel, because the sprite it settles on
 * decides what the spin pays. The last scene test reads and writes the preloader's
 * lastInterstitial field through SceneKit to check when interstitials are asked for across scene
 * switches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The wheel of fortune in the Room, and the interstitials between the Room and Unboxing.</summary>
public class WheelTests : GameTest
{
    /// <summary>
    /// Looked up again on every access rather than cached, so after Engine.Reset and a new save it
    /// finds the ViewWheel that is live now.
    /// </summary>
    private static ViewWheel View { get { return UnityEngine.Object.FindObjectOfType<ViewWheel>(); } }

    /// <summary>
    /// The prize slot on the wheel: its sprite says which kind of prize is showing, and its
    /// TextMeshPro child holds the amount that the soft and hard tests parse.
    /// </summary>
    private static Image Reward { get { return View.wheel.Find("Reward").GetComponent<Image>(); } }

    private static void StartWithTheWheelDue()
    {
        // Nineteen hours is one hour past the eighteen-hour threshold checked below, so the button
        // is due with room to spare.
        StartWithSave(m => m.lastWheelSpinDate = DateTime.Now.AddHours(-19).ToString());
    }

    /// <summary>Taps the wheel button until the wheel shows the prize sprite asked for.</summary>
    private static void OpenWheelOn(Sprite prize)
    {
        // Stops as soon as the sprite matches, or after 5000 taps so the test cannot hang; if the
        // prize never came up, the Assert.Same below fails instead.
        for (int i = 0; i < 5000 && Reward.sprite != prize; i++)
        {
            View.btnOpenAdOffer.onClick.Invoke();
        }
        Assert.Same(prize, Reward.sprite);
        Assert.True(View.wheelCanvas.activeSelf);
        Assert.True(View.offerCanvas.activeSelf);
    }

    /// <summary>The ad service's answer once the rewarded video it was asked for by the wheel has played.</summary>
    private static void AdWatchedForTheWheel()
    {
        // The sender is the Google Mobile Ads service and the data is the wheel's presenter; the
        // hard-prize test shows that a message from another ad service, carrying the view as data,
        // pays nothing.
        MessageBroker.Default.Publish(MessageBase.Create(ServiceGoogleMobileAds.Instance, ServiceShareData.MSG_AD_WATCHED, View.GetComponent<PresenterWheel>()));
    }

    [Fact]
    public void TheWheelButtonShowsEighteenHoursAfterTheLastSpinAndHidesBefore()
    {
        // Seventeen hours is under the threshold, so the button stays hidden.
        StartWithSave(m => m.lastWheelSpinDate = DateTime.Now.AddHours(-17).ToString());
        Assert.False(View.btnOpenAdOffer.gameObject.activeSelf);

        // Resets before loading the second save so that it starts from a fresh state.
        Engine.Reset();
        StartWithTheWheelDue();
        Assert.True(View.btnOpenAdOffer.gameObject.activeSelf);
    }

    [Fact]
    public void ASpinNeedsTheRewardedVideoAndABoxPaysItemsExpCoinsAndClaimsCollections()
    {
        StartWithTheWheelDue();
        int soft = Model.softCurrency, hard = Model.hardCurrency;
        string date = Model.lastWheelSpinDate;
        var adRequests = new List<MessageBase>();
        MessageBroker.Default.Receive<MessageBase>().Where(m => m.id == ServiceShareData.MSG_START_AD).Subscribe(adRequests.Add);

        // Tapping watch without an ad arriving closes the wheel after 180 frames, sends no
        // MSG_START_AD, pays nothing and leaves the spin date as it was.
        View.btnOpenAdOffer.onClick.Invoke();
        View.btnWatch.onClick.Invoke();
        Engine.RunFrames(30 * 6);
        Assert.False(View.wheelCanvas.activeSelf);
        Assert.Empty(adRequests);
        Assert.Equal(soft, Model.softCurrency);
        Assert.Equal(hard, Model.hardCurrency);
        Assert.Equal(date, Model.lastWheelSpinDate);

        // Owning every item of these four collections lets the box complete them; the asserts
        // below require each claimed collection to be one of these and to be absent from
        // collectionStorage.
        string[] commons = { "items_balls", "items_paintings1", "items_furniture1", "items_vegetables" };
        Model.itemStorage.AddRange(commons.SelectMany(c => ServiceXml.Instance.GetItemsByCollectionId(c)).Select(i => i.id));
        int items = Model.itemStorage.Count;
        // Level 1, type 3 is the box whose item count and currency range the payout is checked
        // against.
        StoreBox box = ServiceXml.Instance.GetStoreBoxByLevelAndType(1, 3);
        OpenWheelOn(View.boxSprite);
        AdWatchedForTheWheel();
        // 151 frames, one past 150, leaves time for the spin to finish and pay.
        Engine.RunFrames(30 * 5 + 1);

        Assert.NotEqual(date, Model.lastWheelSpinDate);
        Assert.False(View.btnOpenAdOffer.gameObject.activeSelf);
        Assert.True(View.itemPreviewPanel.activeSelf);
        Assert.NotEmpty(Model.collectionClaimed);
        Assert.All(Model.collectionClaimed, c => Assert.Contains(c, commons));
        Assert.All(Model.collectionClaimed, c => Assert.DoesNotContain(c, Model.collectionStorage));
        int claimedItems = Model.collectionClaimed.Sum(c => ServiceXml.Instance.GetItemsByCollectionId(c).Count);
        // For example, 100 items before, a box of 3 and one claimed collection of 10 items gives
        // 100 + 3 - 10 = 93.
        Assert.Equal(items + box.itemAmount - claimedItems, Model.itemStorage.Count);
        Assert.InRange(Model.softCurrency - soft, box.SoftMin, box.SoftMax);
        int claimedExp = Model.collectionClaimed.Sum(c => ServiceXml.Instance.GetCollectionById(c).exp);
        // Experience counts 3 to 6 per box item plus each claimed collection's exp; a box of 2
        // with 50 claimed exp gives a range of 56 to 62.
        Assert.InRange(Model.achievements.Find(a => a.id == "achexperience").steps, box.itemAmount * 3 + claimedExp, box.itemAmount * 6 + claimedExp);
    }

    [Fact]
    public void DismissingTheWheelShowsTheClaimedCollectionsAndLevelUpOrNothingNew()
    {
        StartWithTheWheelDue();
        var shown = new List<MessageBase>();
        MessageBroker.Default.Receive<MessageBase>().Where(m => m.id == ServiceShareData.MSG_COLLECTION_CLAIMED
            || m.id == ServiceShareData.MSG_LEVEL_UP || m.id == ServiceShareData.MSG_LEVEL_UP_PREVIEW).Subscribe(shown.Add);

        OpenWheelOn(View.softSprite);
        // The expected balance is read from the prize text before the ad pays it.
        int soft = Model.softCurrency + int.Parse(Reward.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        AdWatchedForTheWheel();
        Engine.RunFrames(30 * 5 + 1);
        Assert.Equal(soft, Model.softCurrency);
        Assert.True(View.btnCloseWheel.gameObject.activeSelf);
        View.btnCloseWheel.onClick.Invoke();
        Assert.False(View.wheelCanvas.activeSelf);
        // A soft-currency prize publishes none of the three messages.
        Assert.Empty(shown);

        Model.itemStorage.AddRange(new[] { "items_balls", "items_paintings1", "items_furniture1", "items_vegetables" }
            .SelectMany(c => ServiceXml.Instance.GetItemsByCollectionId(c)).Select(i => i.id));
        // One point short of the level 1 threshold, so the box's experience causes a level-up.
        Model.exp = ServiceXml.Instance.GetLevel(1).exp - 1;
        OpenWheelOn(View.boxSprite);
        AdWatchedForTheWheel();
        Engine.RunFrames(30 * 5 + 1);
        Assert.True(Engine.RunUntil(() => View.btnCloseBoxPreview.gameObject.activeSelf, 30 * 10));
        View.btnCloseBoxPreview.onClick.Invoke();

        // The claimed message comes before the level-up, and no preview message is sent here.
        Assert.Equal(new[] { ServiceShareData.MSG_COLLECTION_CLAIMED, ServiceShareData.MSG_LEVEL_UP }, shown.Select(m => m.id));
        // Compared without regard to order, since only set equality with collectionClaimed is
        // required.
        Assert.Equal(Model.collectionClaimed.OrderBy(c => c), ((List<Collection>)shown[0].data).Select(c => c.id).OrderBy(c => c));
        Assert.False(View.wheelCanvas.activeSelf);
        Assert.False(View.itemPreviewPanel.activeSelf);

        // A later box spin in the same session shows the box again.
        View.btnOpenAdOffer.onClick.Invoke();
        OpenWheelOn(View.boxSprite);
        AdWatchedForTheWheel();
        Engine.RunFrames(30 * 5 + 1);
        Assert.True(View.goldBox.gameObject.activeSelf);
    }

    [Fact]
    public void InterstitialsBetweenRoomAndUnboxingAreAskedForAtMostEveryTwoMinutesWhenTheAdsRateAllows()
    {
        StartGame();
        PreloaderScene preloader = PreloaderScene.Instance;
        // Reads the preloader's lastInterstitial field by name.
        DateTime Last() { return SceneKit.Get<DateTime>(preloader, "lastInterstitial"); }
        void SwitchTo(string scene)
        {
            MainRoot.Instance.SwitchScene(scene);
            // Waits up to 600 frames for the scene to become active and the preloader to finish
            // closing.
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == scene && !preloader.isClosing(), 600));
        }

        // 121 seconds, so the two minutes have strictly passed.
        DateTime twoMinutesAgo = DateTime.Now.AddSeconds(-121);
        SceneKit.Set(preloader, "lastInterstitial", twoMinutesAgo);
        SwitchTo("Unboxing");
        DateTime asked = Last();
        // A later timestamp shows that an interstitial was asked for and the time was reset to
        // about now.
        Assert.True(asked > twoMinutesAgo.AddSeconds(120));

        SwitchTo("Room");
        // Going back to the Room within two minutes leaves the timestamp untouched.
        Assert.Equal(asked, Last());

        SceneKit.Set(preloader, "lastInterstitial", twoMinutesAgo);
        // With ads_rate at 0 no interstitial is asked for, even when one is due.
        PlayerPrefs.SetInt("ads_rate", 0);
        SwitchTo("Unboxing");
        Assert.Equal(twoMinutesAgo, Last());

        PlayerPrefs.SetInt("ads_rate", 1);
        // Slots lies outside the Room–Unboxing path, so nothing is asked for even with the rate
        // restored.
        SwitchTo("Slots");
        Assert.Equal(twoMinutesAgo, Last());
    }

    // The rules the jobs rest on.

    [Fact]
    public void ASaveWithoutTheSpinDateIsPatchedAndTheButtonWaits()
    {
        StartWithSave(m => m.lastWheelSpinDate = null);

        // The patched date is recent enough that the button stays hidden.
        Assert.NotNull(Model.lastWheelSpinDate);
        Assert.False(View.btnOpenAdOffer.gameObject.activeSelf);
    }

    [Fact]
    public void OnlyTheAdWatchedForThisWheelSpinsItAndAHardPrizePaysHardCurrency()
    {
        StartWithTheWheelDue();
        string date = Model.lastWheelSpinDate;
        int hard = Model.hardCurrency;
        OpenWheelOn(View.hardSprite);
        int prize = int.Parse(Reward.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);

        // From the wrong service and with the view rather than the presenter as data, so it is
        // ignored and the offer stays open.
        MessageBroker.Default.Publish(MessageBase.Create(ServiceUnityAds.Instance, ServiceShareData.MSG_AD_WATCHED, View));
        Engine.RunFrames(30 * 6);
        Assert.Equal(hard, Model.hardCurrency);
        Assert.Equal(date, Model.lastWheelSpinDate);
        Assert.True(View.offerCanvas.activeSelf);

        AdWatchedForTheWheel();
        Engine.RunFrames(30 * 5 + 1);
        Assert.Equal(hard + prize, Model.hardCurrency);
        Assert.NotEqual(date, Model.lastWheelSpinDate);
    }

    [Fact]
    public void ALevelUpFromABoxWithoutCollectionsIsShownSilently()
    {
        StartWithTheWheelDue();
        var shown = new List<int>();
        MessageBroker.Default.Receive<MessageBase>().Where(m => m.id == ServiceShareData.MSG_COLLECTION_CLAIMED
            || m.id == ServiceShareData.MSG_LEVEL_UP || m.id == ServiceShareData.MSG_LEVEL_UP_PREVIEW).Subscribe(m => shown.Add(m.id));
        // Emptying collectionStorage leaves nothing for the box to claim.
        Model.collectionStorage.Clear();
        Model.exp = ServiceXml.Instance.GetLevel(1).exp - 1;

        OpenWheelOn(View.boxSprite);
        AdWatchedForTheWheel();
        Engine.RunFrames(30 * 5 + 1);
        Assert.True(Engine.RunUntil(() => View.btnCloseBoxPreview.gameObject.activeSelf, 30 * 10));
        View.btnCloseBoxPreview.onClick.Invoke();

        Assert.Equal(2, Model.level);
        Assert.Empty(Model.collectionClaimed);
        // With no collections claimed, only the level-up preview is published.
        Assert.Equal(new[] { ServiceShareData.MSG_LEVEL_UP_PREVIEW }, shown);
    }
}

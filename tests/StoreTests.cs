/*
 * Drives the Room's store panel the way a player would and checks what each purchase does to the
 * model and the view. OpenStore activates the panel and lets frames run, and every later action
 * goes through Click, so each button's handlers finish before anything is asserted. Each fact
 * starts its own game, changes the model directly, and then reads both Model fields and ViewStore
 * widgets. Published records messages from the time it is called, so it must be called before the
 * actions whose messages it should catch.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>The Room's store, opened as the menu opens it (its panel activated), then used through its buttons.</summary>
public class StoreTests : GameTest
{
    /// <summary>
    /// Activating the panel and then running two frames lets the view's enable and first-frame
    /// setup finish before the test reads its lists, arrows and buttons.
    /// </summary>
    static ViewStore OpenStore()
    {
        GameObject panel = Scenes.RoomPanels["storePanel"];
        panel.SetActive(true);
        Engine.RunFrames(2);
        return panel.GetComponent<ViewStore>();
    }

    static void Click(Button button)
    {
        // The button's listeners are invoked directly, and the frame that follows lets any
        // reaction that waits for the next update happen before the caller asserts.
        button.onClick.Invoke();
        Engine.RunFrames(1);
    }

    static Button ListButton(Transform list)
    {
        // The first Button found under the list's transform stands for the collection shown there,
        // which is the entry a player would tap.
        return list.GetComponentInChildren<Button>();
    }

    static List<T> Published<T>(int id)
    {
        var got = new List<T>();
        // The subscription is never disposed, so it keeps adding every message with this id for
        // the rest of the test. A message whose data is not a T throws at the cast.
        MessageBroker.Default.Receive<MessageBase>().Where(m => m.id == id).Subscribe(m => got.Add((T)m.data));
        return got;
    }

    [Fact]
    public void RareCollectionsOfTheLevelNotYetOwnedAreListedTwoAPageAndBoughtForSoftCurrency()
    {
        // At level 3 there are four rare offers, two to a page. Buying one on the last page leaves
        // three, so the second page keeps only a top entry and hides its bottom list.
        StartGame();
        Model.level = 3;
        ViewStore view = OpenStore();

        Assert.Equal("items_pirate", view.topCollection.id);
        Assert.Equal("items_spy", view.bottomCollection.id);
        // On the first page the left arrow is disabled, and on the last page the right arrow is.
        Assert.False(view.leftArrow.interactable);

        Click(view.rightArrow);
        Assert.Equal("items_southpark", view.topCollection.id);
        Assert.Equal("items_moderngames", view.bottomCollection.id);
        Assert.False(view.rightArrow.interactable);

        Click(ListButton(view.topCollectionList));
        Click(view.confirmationYesBTN);

        // A balance of zero means the whole balance went on the one collection, and the bought id
        // is the first entry in collectionStorage.
        Assert.Equal(0, Model.softCurrency);
        Assert.Equal("items_southpark", Model.collectionStorage[0]);
        Assert.False(view.confirmationPanel.activeSelf);
        // The bought collection is dropped from the offers, so the one that was below it moves up
        // to the top slot.
        Assert.Equal("items_moderngames", view.topCollection.id);
        Assert.False(view.bottomCollectionList.gameObject.activeSelf);
    }

    [Fact]
    public void ACollectionCostingMoreThanTheSoftCurrencyIsRefusedAtTheOfferAndAtTheBuy()
    {
        StartGame();
        Model.softCurrency = 999;
        ViewStore view = OpenStore();

        // At 999 the offer shows only the OK button, which marks it as refused. The next step
        // shows that 1000 is enough to get the offer.
        Click(ListButton(view.topCollectionList));
        Assert.True(view.confirmationOkBTN.gameObject.activeSelf);
        Assert.False(view.confirmationYesBTN.gameObject.activeSelf);
        Click(view.confirmationOkBTN);

        // Offered while it could be paid, bought after the currency went elsewhere.
        Model.softCurrency = 1000;
        Click(ListButton(view.topCollectionList));
        Model.softCurrency = 999;
        Click(view.confirmationYesBTN);

        // The balance is checked again at the Yes press, so nothing is charged and the collection
        // is still offered.
        Assert.Equal(999, Model.softCurrency);
        Assert.DoesNotContain("items_pirate", Model.collectionStorage);
        Assert.Equal("items_pirate", view.topCollection.id);
    }

    [Fact]
    public void AnOfferLeftByTheBackButtonIsNotBoughtByALaterYesEvenAfterABoxPopUp()
    {
        StartGame();
        Model.softCurrency = 5000;
        ViewStore view = OpenStore();

        Click(ListButton(view.topCollectionList));
        // The hardware back message is published the way the platform's back key would send it,
        // and it closes the open confirmation.
        MessageBroker.Default.Publish(MessageBase.Create(null, ServiceShareData.MSG_HARDWARE_BACK));
        Engine.RunFrames(1);
        Assert.False(view.confirmationPanel.activeSelf);
        Click(view.goldboxBTNs[0]);
        Click(view.closeBoxPopUpBTN);

        Click(ListButton(view.bottomCollectionList));
        Click(view.confirmationYesBTN);

        // 5000 minus the 1000 for the spy collection leaves 4000. The pirate offer left by the
        // back button is not bought along with it.
        Assert.Equal(4000, Model.softCurrency);
        Assert.Equal("items_spy", Model.collectionStorage[0]);
        Assert.DoesNotContain("items_pirate", Model.collectionStorage);
    }

    [Fact]
    public void ABoxCostsItsPriceAndGivesCoinsAndItemsWithTheirExperienceAndAnotherBuyChargesOnlyForItself()
    {
        StartGame();
        ViewStore view = OpenStore();

        // The gold box (250) with 20: refused.
        Click(view.goldboxBTNs[2]);
        Click(view.buyBoxBTN);
        Assert.True(view.confirmationOkBTN.gameObject.activeSelf);
        Assert.Equal(20, Model.hardCurrency);
        Assert.Empty(Model.itemStorage);
        Click(view.confirmationOkBTN);
        Click(view.closeBoxPopUpBTN);

        // The copper box (50) later: charged 50, five items of the level's collections.
        Model.hardCurrency = 300;
        Click(view.goldboxBTNs[0]);
        Click(view.buyBoxBTN);

        // The copper box costs 50, so 300 drops to 250. The popup closes and the five items land
        // in itemStorage.
        Assert.Equal(250, Model.hardCurrency);
        Assert.False(view.boxesPopUp.activeSelf);
        Assert.Equal(5, Model.itemStorage.Count);
        List<Item> items = Model.itemStorage.Select(id => ServiceXml.Instance.GetItemById(id)).ToList();
        Assert.All(items, i => Assert.True(ServiceXml.Instance.GetCollectionById(i.collectionId).level <= Model.level));
        // Starting from zero experience, the experience gained equals the sum of the items' own
        // exp values.
        Assert.Equal(items.Sum(i => i.exp), Model.exp);
        // This is a range and not a single value because the coins the box pays vary from one
        // purchase to the next.
        Assert.InRange(Model.softCurrency, 2200, 2500);

        Assert.True(view.itemPreviewPanel.activeSelf);
        // The close button appears only after the reveal plays, and 30 frames make one second of
        // game time, so the wait is capped at ten seconds.
        Assert.True(Engine.RunUntil(() => view.closeBTN.gameObject.activeSelf, 30 * 10));
        Assert.Equal(5, view.rows.Sum(r => r.childCount));
        Click(view.closeBTN);
        Assert.False(view.itemPreviewPanel.activeSelf);

        // The gold box's fifteen items fill every row; the next copper box hides the rows it leaves empty.
        Click(view.goldboxBTNs[2]);
        Click(view.buyBoxBTN);
        Assert.True(Engine.RunUntil(() => view.closeBTN.gameObject.activeSelf, 30 * 10));
        Assert.All(view.rows, r => Assert.True(r.gameObject.activeSelf));
        Click(view.closeBTN);
        // The gold box used up the 250, so the balance is set to exactly the copper box's price.
        Model.hardCurrency = 50;
        Click(view.goldboxBTNs[0]);
        Click(view.buyBoxBTN);
        Assert.True(Engine.RunUntil(() => view.closeBTN.gameObject.activeSelf, 30 * 10));
        // The five copper items fill only the first two rows. The two rows the gold box had filled
        // are hidden again and not left showing.
        Assert.Equal(new[] { true, true, false, false }, view.rows.Select(r => r.gameObject.activeSelf));
    }

    [Fact]
    public void ABoxThatCompletesABoughtCollectionClaimsItWhenThePreviewCloses()
    {
        StartGame();
        string[] common = { "items_balls", "items_paintings1", "items_furniture1", "items_vegetables" };
        // Every item of four level-1 collections is placed in storage, so a copper box item from
        // one of them completes that collection.
        foreach (string c in common) Model.itemStorage.AddRange(ServiceXml.Instance.GetItemsByCollectionId(c).Select(i => i.id));
        Model.hardCurrency = 50;
        List<List<Collection>> claimed = Published<List<Collection>>(ServiceShareData.MSG_COLLECTION_CLAIMED);
        ViewStore view = OpenStore();

        Click(view.goldboxBTNs[0]);
        Click(view.buyBoxBTN);

        // The collections the box completes are marked claimed right away and left out of
        // collectionStorage, but their claim message is held back.
        List<string> completed = Model.collectionClaimed.ToList();
        Assert.NotEmpty(completed);
        Assert.All(completed, c => Assert.Contains(c, common));
        Assert.All(completed, c => Assert.DoesNotContain(c, Model.collectionStorage));
        Assert.Empty(claimed);

        Assert.True(Engine.RunUntil(() => view.closeBTN.gameObject.activeSelf, 30 * 10));
        Click(view.closeBTN);
        // Closing the preview sends a single claim message that lists every completed collection.
        // The ids are sorted on both sides because their order is not part of the check.
        Assert.Equal(completed.OrderBy(c => c), Assert.Single(claimed).Select(c => c.id).OrderBy(c => c));
    }

    [Fact]
    public void HousesBoughtInARowCostTheirValueMoveThereKeepTheGirlfriendGiveTheirItemsAndReloadTheRoom()
    {
        // One rare offer left: the store hides its bottom list as it opens, before its Start.
        StartWithSave(m => m.collectionClaimed.Add("items_pirate"));
        // House 0 costs 10000, so 12000 leaves 2000. Later house 1 costs 30000, so 31000 leaves
        // 1000.
        Model.softCurrency = 12000;
        Model.saveReward.Add(new SaveReward("girlfriend_1", Vector3.zero, Vector3.zero, Vector3.one));
        ViewStore view = OpenStore();

        Click(view.houseBTNs[0]);
        Click(view.confirmationYesBTN);

        Assert.Equal(2000, Model.softCurrency);
        Assert.Equal(1, Model.currentNumberHouse);
        // The girlfriend's saved reward stays first, and the three room items the house gives are
        // added after it. currentCountItemsRoom counts those three.
        Assert.Equal(new[] { "girlfriend_1", "room_D1_bookshelf1", "room_D1_bookshelf2", "room_D1_refrigerator" }, Model.saveReward.Select(r => r.GetName));
        Assert.Equal(3, Model.currentCountItemsRoom);

        // Buying a house reloads the room. A destroyed Unity object tests false, so the wait lasts
        // until the old view is gone and a new store panel exists, with a cap of 30 seconds.
        Assert.True(Engine.RunUntil(() => !view && Scenes.RoomPanels["storePanel"], 30 * 30));
        view = OpenStore();
        // Once a house is owned its button is disabled. The next house's label is TextMeshPro's
        // sprite tag followed by the price.
        Assert.False(view.houseBTNs[0].enabled);
        Assert.Equal("<sprite=0>30000", view.houseBTNs[1].transform.GetChild(0).GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text);
        // The reload does not add or lose any saved reward, so there are still four.
        Assert.Equal(4, Model.saveReward.Count);

        Model.softCurrency = 31000;
        Click(view.houseBTNs[1]);
        Click(view.confirmationYesBTN);
        Assert.Equal(1000, Model.softCurrency);
        Assert.Equal(2, Model.currentNumberHouse);
        Assert.Equal("girlfriend_1", Model.saveReward[0].GetName);
    }

    [Fact]
    public void OnlyTheNextHouseIsOfferedAndOnlyWhenItsValueCanBePaid()
    {
        StartGame();
        Model.softCurrency = 9999;
        ViewStore view = OpenStore();

        // House 1 is not next while house 0 is unowned, so clicking it opens no confirmation at
        // all.
        Click(view.houseBTNs[1]);
        Assert.False(view.confirmationPanel.activeSelf);

        Click(view.houseBTNs[0]);
        // At 9999, one short of house 0's 10000, the store shows only the OK refusal. No money and
        // no house change hands.
        Assert.True(view.confirmationOkBTN.gameObject.activeSelf);
        Assert.False(view.confirmationYesBTN.gameObject.activeSelf);
        Click(view.confirmationOkBTN);

        Assert.Equal(9999, Model.softCurrency);
        Assert.Equal(0, Model.currentNumberHouse);
    }

    [Fact]
    public void AHardCurrencyPackIsUnpaidUnlessTheTestPaysThenItAddsItsCurrencyAndFliesTheCoins()
    {
        StartGame();
        ViewStore view = OpenStore();
        Button pack = view.inAppElements[0].GetComponent<Button>();

        Click(pack);
        // With no price loaded from billing the confirmation shows this text, and pressing Yes
        // adds no currency and starts no coin animation.
        Assert.Equal("Can't load price", view.confirmationTXT.text);
        Click(view.confirmationYesBTN);
        Engine.RunFrames(5);
        Assert.Equal(20, Model.hardCurrency);
        Assert.Equal(1, view.inAppElements[0].childCount);

        // PayNext arranges for the next purchase of this product to succeed, which adds its 250 to
        // the 20 already held.
        Billing.PayNext(IAPManager.PRODUCT_250_HARD_CURRENCY);
        Click(pack);
        Click(view.confirmationYesBTN);

        Assert.Equal(270, Model.hardCurrency);
        // While the coins fly they are extra children of the pack element, and after three seconds
        // only the one original child is left.
        Assert.True(view.inAppElements[0].childCount > 1);
        Engine.RunFrames(30 * 3);
        Assert.Equal(1, view.inAppElements[0].childCount);
    }

    [Fact]
    public void TheGetMoreButtonsOpenTheStoreScrolledToASectionEachTime()
    {
        StartGame();
        Model.level = 3;
        ViewMenu menu = Object.FindObjectOfType<ViewMenu>();
        GameObject panel = Scenes.RoomPanels["storePanel"];
        RectTransform content = panel.GetComponent<ViewStore>().scrollContent;
        var scrolls = new List<float>();
        // Each menu button is paired with the section the store should scroll to when it opens.
        foreach (var (getMore, section) in new[] { (menu.btnGetMoreSoftCRNC, "Currency Exchange"), (menu.btnGetMoreHardCRNC, "Hard Currencies") })
        {
            Click(getMore);
            Engine.RunFrames(2);
            Assert.True(panel.activeSelf);
            scrolls.Add(content.anchoredPosition.y);
            // The expected scroll is the negated anchored y of the section minus 900. The back
            // message then closes the panel before the next button is tried.
            Assert.Equal(-content.Find(section).GetComponent<RectTransform>().anchoredPosition.y - 900f, scrolls[^1]);
            MessageBroker.Default.Publish(MessageBase.Create(null, ServiceShareData.MSG_HARDWARE_BACK));
            Engine.RunFrames(1);
            Assert.False(panel.activeSelf);
        }
        // The two buttons have to produce different scroll positions, so a constant scroll cannot
        // pass this check.
        Assert.NotEqual(scrolls[0], scrolls[1]);
    }
}

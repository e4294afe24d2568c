/*
 * Drives the store screen: it wires the store buttons to a confirmation step, then either changes
 * currency locally or publishes a purchase message for other code to act on, and plays the coin
 * fly-in and box-opening animations. Start subscribes the fixed buttons once and starts box,
 * currency-exchange and in-app setup; the in-app part waits in a coroutine until IAPManager
 * reports ready. The shared buttonsDisposable holds only the subscription of the offer currently
 * on screen, so each new confirmation or box popup disposes the previous one, and the No, OK and
 * close buttons dispose it too. Collection lists and the house row are redrawn from MainRoot's
 * model, and ShowItems plays the box reveal that CloseItemPreview tears down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using TMPro;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UniRx;
using Spine;
using Fabric.Crashlytics;
using Random = UnityEngine.Random;

public class ViewStore : MonoBehaviour
{
    public GameObject mainStorePanel;
    public GameObject notAvailablePanel;
    public GameObject mainCanvas;
    public RectTransform scrollContent;

    [Header("Rare lists")]
    public GameObject rareListsPanel;
    public Button leftArrow;
    public Button rightArrow;
    public Transform topCollectionList;
    public Transform bottomCollectionList;
    /// <summary>
    /// Set by ShowTopCollection and ShowBottomCollection; a null value hides that list and makes
    /// its buy button do nothing beyond the click sound.
    /// </summary>
    public Collection topCollection;
    public Collection bottomCollection;

    [Header("Boxes")]
	public GameObject boxesPanel;
	public Button[] goldboxBTNs;

    [Header("Houses")]
    public GameObject housesPanel;
    public List<Button> houseBTNs;
    public List<Sprite> houseSprites;
    public Sprite alreadyBoughtHouse;

    [Header("Are you sure panel")]
    public GameObject confirmationPanel;
    public Button confirmationYesBTN;
    public Button confirmationNoBTN;
    public Button confirmationOkBTN;
    public TextMeshProUGUI confirmationTXT;

    [Header("In-app purchasing panel")]
    public List<Transform> inAppElements;
    public GameObject hardCurrencyPrefab;
    public Transform hardCurrencyDestination;
    public List<TextMeshProUGUI> prices;
    /// <summary>
    /// Pairs a hard-currency amount with its product ID, filled in order by
    /// InitializeInAppPurchasing; the same index selects the price label, the inAppElements entry
    /// and the index given to FlyHardCurrency.
    /// </summary>
    List<KeyValuePair<int, string>> inAppRates = new List<KeyValuePair<int, string>>();

    [Header("Currency exchange panel")]
    public List<Transform> exchangeElements;
    public GameObject coinPrefab;
    public Transform coinDestination;
    /// <summary>
    /// Key is the hard-currency price, Value the soft currency received; indexed in step with
    /// exchangeElements, so that list holds at most as many entries as the rates added.
    /// </summary>
    List<KeyValuePair<int, int>> exchangeRates = new List<KeyValuePair<int, int>>();

    [Header("Item preview from store boxes")]
    public GameObject itemPreviewPanel;
    /// <summary>
    /// Rows of the reveal grid; ShowBoxAndItems places up to four previews in each and clears old
    /// children before reuse.
    /// </summary>
    public Transform[] rows;
    public GameObject itemPreviewPrefab;
    public Sprite rareItemBackSprite, commonItemBackSprite;
    public Button closeBTN;
    public TextMeshProUGUI coinsTxt;

    [Header("Boxes animations")]
    public SkeletonGraphic copperBox, goldBox, platinumBox;
    public SkeletonGraphic backgroundSpotLight, backgroundLight, sparkles, itemBGLight;

    [Header("Boxes PopUp")]
    public GameObject boxesPopUp;
    public Button buyBoxBTN;
    public Button closeBoxPopUpBTN;
    public Image boxIMG;
    public TextMeshProUGUI boxPriceTXT;
    public TextMeshProUGUI boxItemsTXT;
    public TextMeshProUGUI boxRareItemsTXT;
    public TextMeshProUGUI boxCurrencyTXT;

    [Header("Boxes Images")]
    public Sprite copperBoxSprite;
    public Sprite goldBoxSprite;
    public Sprite platinumBoxSprite;

    /// <summary>
    /// Holds only the Yes or buy subscription of the offer on screen. Null until the first offer,
    /// which is why both panel methods and OnDisable check it before disposing.
    /// </summary>
    CompositeDisposable buttonsDisposable;

    void Start()
    {
        // The top list's buy button only checks that soft currency covers the price before asking;
        // nothing here deducts currency, the purchase happens wherever MSG_COLLECTION_BUY is
        // handled.
        topCollectionList.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ =>
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            if (topCollection != null)
            {
                if (topCollection.price <= MainRoot.Instance.mainModel.softCurrency)
                {
                    string offer = "Buy the " + topCollection.name + " collection list for <sprite=0>" + topCollection.price.ToString() + "?";
                    ConfirmationPanel(offer, true, ()=>
                    {
                        // topCollection is read when Yes is pressed, not when the offer opened, so
                        // a ShowTopCollection call in between changes which collection the message
                        // carries.
                        MessageBroker.Default.Publish(MessageBase.Create(this,ServiceShareData.MSG_COLLECTION_BUY, topCollection));
                    });
                }
                else
                {
                    string offer = "Not Enough <sprite=0>";
                    ConfirmationPanel(offer, false);
                }

                #region Tracking

                // Tracking runs whether or not the player could afford the collection.
                ServiceFirebaseAnalytics.Instance.LogStoreClick("rare_collections", topCollection.id);
                ServiceGameAnalytics.Instance.LogStoreClick("rare_collections", topCollection.id);
                Crashlytics.Log("store_click rare_" + topCollection.id);

                #endregion
            }
        }).AddTo(this);

        // Same flow as the top list, against bottomCollection.
        bottomCollectionList.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ =>
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            if (bottomCollection != null)
            {
                if (bottomCollection.price <= MainRoot.Instance.mainModel.softCurrency)
                {
                    string offer = "Buy the " + bottomCollection.name + " collection list for <sprite=0>" + bottomCollection.price.ToString() + "?";
                    ConfirmationPanel(offer, true, ()=>
                    {
                        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_COLLECTION_BUY, bottomCollection));
                    });
                }
                else
                {
                    string offer = "Not Enough <sprite=0>";
                    ConfirmationPanel(offer, false);
                }
                #region Tracking

                ServiceFirebaseAnalytics.Instance.LogStoreClick("rare_collections", bottomCollection.id);
                ServiceGameAnalytics.Instance.LogStoreClick("rare_collections", bottomCollection.id);
                Crashlytics.Log("store_click rare_" + bottomCollection.id);

                #endregion

            }
        }).AddTo(this);

        // The arrows only publish a page step of -1 or +1; this class redraws the lists only
        // through ShowTopCollection and ShowBottomCollection.
        leftArrow.OnClickAsObservable().Subscribe(_ => 
        {
            AkSoundEngine.PostEvent("ArrowButton", gameObject);
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_CHOSE_COLLECTION_PAGE, -1));
        }).AddTo(this);

        rightArrow.OnClickAsObservable().Subscribe(_ => 
        {
            AkSoundEngine.PostEvent("ArrowButton", gameObject);
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_CHOSE_COLLECTION_PAGE, 1));
        }).AddTo(this);

        for (var i = 0; i < houseBTNs.Count; i++)
        {
            // Copied per iteration so each lambda keeps its own button index instead of the loop's
            // final value.
            var number = i;
            houseBTNs[number].OnClickAsObservable().Subscribe(_ =>
            {
                AkSoundEngine.PostEvent("ButtonUI", gameObject);
                // Only the button at currentNumberHouse, the next house to buy, reacts; clicks on
                // bought or locked houses play the sound and nothing else, not even tracking.
                if (number == MainRoot.Instance.mainModel.currentNumberHouse)
                {
                    // The price is houseValue[currentNumberHouse + 1], the same entry
                    // InitializeHouseMenu prints on that button as houseValue[i + 1] with i equal
                    // to currentNumberHouse.
                    if (MainRoot.Instance.mainModel.houseValue[MainRoot.Instance.mainModel.currentNumberHouse + 1] <= MainRoot.Instance.mainModel.softCurrency)
                    {
                        string offer = "Buy new house for <sprite=0>" + MainRoot.Instance.mainModel.houseValue[MainRoot.Instance.mainModel.currentNumberHouse + 1] + "?";

                        ConfirmationPanel(offer, true, ()=>
                        {
                            // The message carries no payload; no currency is deducted here.
                            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_BUY_NEW_HOUSE, null));
                        });
                    }
                    else
                    {
                        var offer = "Not Enough <sprite=0>";
                        ConfirmationPanel(offer, false);
                    }
                    #region Tracking

                    ServiceFirebaseAnalytics.Instance.LogStoreClick("houses", number.ToString());
                    ServiceGameAnalytics.Instance.LogStoreClick("houses", number.ToString());
                    Crashlytics.Log("store_click houses" + number);

                    #endregion
                }
            }).AddTo(this);
        }

        closeBTN.OnClickAsObservable().Subscribe(_ => 
        {
            CloseItemPreview();
        }).AddTo(this);

        // Box and exchange buttons are wired right away; the in-app buttons get no subscription
        // until the coroutine's wait ends, so until then they do nothing.
        InitializeBoxes();
        InitializeCurrencyExchange();

        StartCoroutine(InitializeInAppPurchasing());
	}

    void InitializeBoxes()
    {
        // i is the box type: 1 picks the copper sprite, 2 platinum, 3 gold, the same mapping
        // ShowBoxAndItems uses for its animation. goldboxBTNs needs at least three entries.
        for (int i = 1; i <= 3; i++)
        {
            Sprite thisBox;
            var number = i;
            // Box data is read once at start for level 1, so the popup shows and charges these
            // captured numbers for the object's life.
            StoreBox settingsStoreBox = ServiceXml.Instance.GetStoreBoxByLevelAndType(1, number);
            var price = settingsStoreBox.price;
            var items = settingsStoreBox.itemAmount;
            var rareItems = settingsStoreBox.RareMin;
            var softMin = settingsStoreBox.SoftMin;
            // The price label sits at the button's first child's first child.
            goldboxBTNs[number - 1].transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "<sprite=1>" + price.ToString();
            if (i == 1) thisBox = copperBoxSprite;
            else if (i == 2) thisBox = platinumBoxSprite;
            else thisBox = goldBoxSprite;
            goldboxBTNs[number - 1].OnClickAsObservable().Subscribe(_ =>
            {
                AkSoundEngine.PostEvent("ButtonUI", gameObject);
                ConfirmationPanelBoxes(thisBox, price, items, rareItems, softMin, () =>
                {
                    // Affordability is checked only when Buy is pressed, unlike collections and
                    // exchange which check before opening the dialog. The box message goes out
                    // first, then hard currency is lowered locally and
                    // MSG_ROOM_MODEL_VALUES_CHANGED announces the change.
                    if (price <= MainRoot.Instance.mainModel.hardCurrency)
                    {
                        AkSoundEngine.PostEvent("ButtonUI", gameObject);
                        AkSoundEngine.PostEvent("GoldBox", gameObject);
                        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_STORE_BUY_GOLDBOX, number));
                        MainRoot.Instance.mainModel.hardCurrency -= price;
                        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_ROOM_MODEL_VALUES_CHANGED, null));
                        boxesPopUp.SetActive(false);

                        #region Tracking

                        // The captured sprite identifies the box type for tracking, matching the
                        // mapping chosen above.
                        if (thisBox == copperBoxSprite) ServiceFirebaseAnalytics.Instance.LogSpendHardCurrency("copper_box", price);
                        else if (thisBox == platinumBoxSprite) ServiceFirebaseAnalytics.Instance.LogSpendHardCurrency("platinum_box", price);
                        else ServiceFirebaseAnalytics.Instance.LogSpendHardCurrency("gold_box", price);

                        #endregion

                        buttonsDisposable.Dispose();
                    }
                    else
                    {
                        // The generic panel opens over the box popup, which stays open.
                        // ConfirmationPanel replaces buttonsDisposable, so the Dispose that
                        // follows this callback in ConfirmationPanelBoxes hits the new, empty
                        // container.
                        var offer = "Not Enough <sprite=1> ";
                        ConfirmationPanel(offer, false);
                    }
                });

                #region Tracking

                if (thisBox == copperBoxSprite)
                {
                    ServiceFirebaseAnalytics.Instance.LogStoreClick("boxes", "copper");
                    ServiceGameAnalytics.Instance.LogStoreClick("boxes", "copper");
                    Crashlytics.Log("store_click boxes_copper");
                }
                else if (thisBox == platinumBoxSprite)
                {
                    ServiceFirebaseAnalytics.Instance.LogStoreClick("boxes", "platinum");
                    ServiceGameAnalytics.Instance.LogStoreClick("boxes", "platinum");
                    Crashlytics.Log("store_click boxes_platinum");
                }

                else
                {
                    ServiceFirebaseAnalytics.Instance.LogStoreClick("boxes", "gold");
                    ServiceGameAnalytics.Instance.LogStoreClick("boxes", "gold");
                    Crashlytics.Log("store_click boxes_gold");
                }

                #endregion
            }).AddTo(this);
        }

        // No and OK are subscribed once for the object's life; besides hiding the panel they
        // dispose the current offer container so an abandoned Yes never fires later.
        confirmationNoBTN.OnClickAsObservable().Subscribe(_ =>
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            HideConfirmationPanel();
            buttonsDisposable.Dispose();
        }).AddTo(this);

        confirmationOkBTN.OnClickAsObservable().Subscribe(_ =>
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            HideConfirmationPanel();
            buttonsDisposable.Dispose();
        }).AddTo(this);

        // Closing the box popup also drops its pending buy subscription.
        closeBoxPopUpBTN.OnClickAsObservable().Subscribe(_ =>
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            boxesPopUp.SetActive(false);
            buttonsDisposable.Dispose();
        }).AddTo(this);
    }

    /// <summary>
    /// Only redraws the house row; collections are drawn by their own Show methods.
    /// </summary>
    public void InititalizePanels()
    {
        InitializeHouseMenu();
    }

    /// <summary>
    /// Houses are redrawn on every show so bought, current and locked states follow the model.
    /// </summary>
    public void ShowStore()
    {
        InitializeHouseMenu();
        mainStorePanel.SetActive(true);
    }

    public void HideStore()
    {
        mainStorePanel.SetActive(false);
    }

    public void RareCollections(bool state)
    {
        rareListsPanel.SetActive(state);
    }

    /// <summary>
    /// Layout of the list transform: child 0 is the name, child 1 holds the item slots, child 2
    /// holds the price text. A null collection only hides the list after storing null.
    /// </summary>
    public void ShowTopCollection(Collection collection)
    {
        topCollection = collection;

        if (collection == null)
            topCollectionList.gameObject.SetActive(false);
        else
        {
            topCollectionList.gameObject.SetActive(true);
          

            topCollectionList.GetChild(0).GetComponent<TextMeshProUGUI>().text = collection.name.ToUpperLetterSpace();
            topCollectionList.GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>().text = "<sprite=0>" + collection.price;

            var items = ServiceXml.Instance.GetItemsByCollectionId(collection.id);
            // One pass per slot: slots beyond the item count are hidden, and items beyond the slot
            // count are not shown.
            for(var j = 0; j < topCollectionList.GetChild(1).childCount; j++)
            {
                if (j < items.Count)
                {
                    topCollectionList.GetChild(1).GetChild(j).gameObject.SetActive(true);
                    var backSprite = ServiceSprites.Instance.GetPreview(items[j].preview);
                    topCollectionList.GetChild(1).GetChild(j).GetChild(0).GetComponent<Image>().sprite = backSprite;

                    // Owned items are drawn at full alpha, the rest at alpha 127 of 255.
                    if (MainRoot.Instance.mainModel.itemStorage.Contains(items[j].id))
                        topCollectionList.GetChild(1).GetChild(j).GetChild(0).GetComponent<Image>().color = new Color(1, 1, 1, 1);
                    else
                        topCollectionList.GetChild(1).GetChild(j).GetChild(0).GetComponent<Image>().color = new Color32(255, 255, 255, 127);
                }
                else
                {
                    topCollectionList.GetChild(1).GetChild(j).gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Mirror of ShowTopCollection for the bottom list and bottomCollection.
    /// </summary>
    public void ShowBottomCollection(Collection collection)
    {
        bottomCollection = collection;

        if (collection == null)
            bottomCollectionList.gameObject.SetActive(false);
        else
        {
            bottomCollectionList.gameObject.SetActive(true);

            bottomCollectionList.GetChild(0).GetComponent<TextMeshProUGUI>().text = collection.name.ToUpperLetterSpace();
            bottomCollectionList.GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>().text = "<sprite=0>" + collection.price;

            var items = ServiceXml.Instance.GetItemsByCollectionId(collection.id);
            for (var j = 0; j < bottomCollectionList.GetChild(1).childCount; j++)
            {
                if (j < items.Count)
                {
                    bottomCollectionList.GetChild(1).GetChild(j).gameObject.SetActive(true);
                    var backSprite = ServiceSprites.Instance.GetPreview(items[j].preview);
                    bottomCollectionList.GetChild(1).GetChild(j).GetChild(0).GetComponent<Image>().sprite = backSprite;

                    if (MainRoot.Instance.mainModel.itemStorage.Contains(items[j].id))
                        bottomCollectionList.GetChild(1).GetChild(j).GetChild(0).GetComponent<Image>().color = new Color(1, 1, 1, 1);
                    else
                        bottomCollectionList.GetChild(1).GetChild(j).GetChild(0).GetComponent<Image>().color = new Color32(255, 255, 255, 127);
                }
                else
                {
                    bottomCollectionList.GetChild(1).GetChild(j).gameObject.SetActive(false);
                }
            }
        }
    }

    void InitializeHouseMenu()
    {
        // currentNumberHouse equal to the button count means every house is bought, so the whole
        // panel is hidden and nothing else is drawn.
        if(MainRoot.Instance.mainModel.currentNumberHouse == houseBTNs.Count)
        {
            housesPanel.SetActive(false);
            return;
        }
        else
        {
            // Example with currentNumberHouse 2: buttons 0 and 1 are bought, 1 is labelled
            // Current, button 2 is buyable at houseValue[3], buttons 3 and up are locked with
            // their prices shown.
            for (int i = 0; i < houseBTNs.Count; i++)
            {
                if(i < MainRoot.Instance.mainModel.currentNumberHouse)
                {
                    // Bought houses disable the Button component itself; the other branches set
                    // interactable instead.
                    houseBTNs[i].enabled = false;
                    houseBTNs[i].GetComponent<Image>().sprite = alreadyBoughtHouse;
                    // Sprites are found by name with an offset of 2, so button 0 looks for
                    // "StoreHouse2"; locked buttons add the "Unavailable" suffix.
                    houseBTNs[i].transform.GetChild(1).GetComponent<Image>().sprite = houseSprites.Find(h => h.name == "StoreHouse" + (i + 2).ToString());
                    houseBTNs[i].transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = string.Empty;
                    houseBTNs[i].transform.GetChild(2).gameObject.SetActive(false);
                }
                else if(i == MainRoot.Instance.mainModel.currentNumberHouse)
                {
                    houseBTNs[i].interactable = true;
                    houseBTNs[i].transform.GetChild(1).GetComponent<Image>().sprite = houseSprites.Find(h => h.name == "StoreHouse" + (i + 2).ToString());
                    houseBTNs[i].transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "<sprite=0>" + MainRoot.Instance.mainModel.houseValue[i + 1];

                }
                else if (i > MainRoot.Instance.mainModel.currentNumberHouse)
                {
                    houseBTNs[i].interactable = false;
                    houseBTNs[i].transform.GetChild(1).GetComponent<Image>().sprite = houseSprites.Find(h => h.name == "StoreHouse" + (i + 2).ToString() + "Unavailable");
                    houseBTNs[i].transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "<sprite=0>" + MainRoot.Instance.mainModel.houseValue[i + 1];
                }

                // Child 2 is shown only on the current house and the next one to buy.
                if(i == (MainRoot.Instance.mainModel.currentNumberHouse - 1) || i == MainRoot.Instance.mainModel.currentNumberHouse)
                    houseBTNs[i].transform.GetChild(2).gameObject.SetActive(true);
                else
                    houseBTNs[i].transform.GetChild(2).gameObject.SetActive(false);

                // Runs after the branches above, replacing the cleared label of the latest bought
                // house with "Current".
                if (i == MainRoot.Instance.mainModel.currentNumberHouse - 1)
                    houseBTNs[i].transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "Current";
            }
        }

    }

    void InitializeCurrencyExchange()
    {
        // Example: the first exchange element charges 5 hard currency for 100 soft.
        exchangeRates.Add(new KeyValuePair<int, int>(5, 100));
        exchangeRates.Add(new KeyValuePair<int, int>(50, 1000));
        exchangeRates.Add(new KeyValuePair<int, int>(100, 10000));

        for (var i = 0; i < exchangeElements.Count; i++)
        {
            var number = i;
            var priceHard = exchangeRates[number].Key;
            var softValue = exchangeRates[number].Value;
            exchangeElements[number].GetChild(2).GetComponent<TextMeshProUGUI>().text = "<sprite=1>" + priceHard.ToString();
            exchangeElements[number].GetChild(1).GetComponent<TextMeshProUGUI>().text = softValue.ToString();
            exchangeElements[number].GetComponent<Button>().OnClickAsObservable().Subscribe(_ =>
            {
                AkSoundEngine.PostEvent("ButtonUI", gameObject);
                var canExchange = false;
                // Checked at click time against the live hard-currency balance, before the dialog
                // opens.
                canExchange = priceHard <= MainRoot.Instance.mainModel.hardCurrency;

                if (canExchange)
                {
                    var offer = "Exchange <sprite=1> " + priceHard + " for <sprite=0>" + softValue + "?";

                    ConfirmationPanel(offer, true, () =>
                    {
                        AkSoundEngine.PostEvent("CashFly", gameObject);
                        // Coins start from the clicked element; the currency change below happens
                        // at once and does not wait for the animation.
                        StartCoroutine(CoinsFlight(softValue, exchangeElements[number]));
                        // Hard currency is lowered directly on the model, while soft currency goes
                        // through MainRoot so quests and achievements see it.
                        MainRoot.Instance.mainModel.hardCurrency -= priceHard;
                        MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(softValue);
                        ServiceGameAnalytics.Instance.SoftCurrencyIncrement(softValue);
                        // ConfirmationPanel's Yes handler does not hide the panel, so this
                        // callback does it.
                        HideConfirmationPanel();

                        #region Tracking

                        ServiceFirebaseAnalytics.Instance.LogSpendHardCurrency("soft_" + softValue, priceHard);

                        #endregion

                    });
                }
                else
                {
                    var offer = "Not enough <sprite=1> ";
                    ConfirmationPanel(offer, false);
                }

                #region Tracking

                ServiceFirebaseAnalytics.Instance.LogStoreClick("soft_currency", softValue.ToString());
                ServiceGameAnalytics.Instance.LogStoreClick("soft_currency", softValue.ToString());
                Crashlytics.Log("store_click soft_currency_" + softValue);

                #endregion
            }).AddTo(this);
        }
    }

    IEnumerator InitializeInAppPurchasing()
    {
        // Order matters: index i here selects prices[i], inAppElements[i] and FlyHardCurrency(i),
        // so those lists need at least six entries.
        inAppRates.Add(new KeyValuePair<int, string>(250, IAPManager.PRODUCT_250_HARD_CURRENCY));
        inAppRates.Add(new KeyValuePair<int, string>(500, IAPManager.PRODUCT_500_HARD_CURRENCY));
        inAppRates.Add(new KeyValuePair<int, string>(1000, IAPManager.PRODUCT_1000_HARD_CURRENCY));
        inAppRates.Add(new KeyValuePair<int, string>(2500, IAPManager.PRODUCT_2500_HARD_CURRENCY));
        inAppRates.Add(new KeyValuePair<int, string>(5000, IAPManager.PRODUCT_5000_HARD_CURRENCY));
        inAppRates.Add(new KeyValuePair<int, string>(10000, IAPManager.PRODUCT_10000_HARD_CURRENCY));

        // Suspends until IAPManager reports ready; the button loop below runs only after that.
        yield return new WaitWhile(() => !IAPManager.CheckIfReady());

        for (var i = 0; i < inAppRates.Count; ++i)
        {
            var hardValue = inAppRates[i].Key;
            var productID = inAppRates[i].Value;
            // Declared inside the loop, so each click lambda captures the metadata of its own
            // product.
            ProductMetadata metadata = null;

            metadata = IAPManager.Instance.GetProductMetaData(productID);

            // With no metadata the price label keeps whatever text it already had.
            if (metadata != null)
            {
                prices[i].text = metadata.isoCurrencyCode + " " + metadata.localizedPrice;
            }
            inAppElements[i].GetComponent<Button>().OnClickAsObservable().Subscribe(_ =>
            {
                AkSoundEngine.PostEvent("ButtonUI", gameObject);
                // Without metadata the offer text falls back to this message, yet Yes is still
                // shown and still starts the purchase.
                var offer = "Can't load price";
                if (metadata != null)
                {
                    offer = "Buy " + "<sprite=1>" + hardValue + " for " + metadata.isoCurrencyCode + " " + metadata.localizedPrice + "?";
                }

                ConfirmationPanel(offer, true, () =>
                {
                    // Only starts the purchase; no currency changes in this class.
                    IAPManager.Instance.BuyProductID(productID);
                    HideConfirmationPanel();
                });

                #region Tracking

                ServiceFirebaseAnalytics.Instance.LogStoreClick("hard_currency", hardValue.ToString());
                ServiceGameAnalytics.Instance.LogStoreClick("hard_currency", hardValue.ToString());
                Crashlytics.Log("store_click hard_currency" + hardValue);
                #endregion

            }).AddTo(this);
        }
    }

    void ConfirmationPanel(string offer, bool isEnoughMoney, Action callback = null)
    {
        // Disposes any earlier container first, so an offer left open cannot fire on this Yes.
        if (buttonsDisposable != null) buttonsDisposable.Dispose();
        buttonsDisposable = new CompositeDisposable();

        confirmationPanel.SetActive(true);
        confirmationTXT.text = offer;

        // With enough money, Yes and No are shown and only Yes is bound to the callback; otherwise
        // only OK is shown and the callback is ignored.
        if (isEnoughMoney)
        {
            confirmationOkBTN.gameObject.SetActive(false);
            confirmationYesBTN.gameObject.SetActive(true);
            confirmationYesBTN.OnClickAsObservable().Subscribe(_ =>
            {
                AkSoundEngine.PostEvent("ButtonUI", gameObject);
                // The callback is called without a null check, so callers passing isEnoughMoney
                // true pass a callback.
                callback();
                buttonsDisposable.Dispose();
            }).AddTo(buttonsDisposable);
            confirmationNoBTN.gameObject.SetActive(true);
        }
        else
        {
            confirmationYesBTN.gameObject.SetActive(false);
            confirmationNoBTN.gameObject.SetActive(false);
            confirmationOkBTN.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Box version of the dialog: fills price, item count, minimum rare items and minimum currency
    /// (the last two with a trailing +), then binds only the buy button; closing goes through
    /// closeBoxPopUpBTN wired in InitializeBoxes.
    /// </summary>
    void ConfirmationPanelBoxes(Sprite type, int price, int items, int rareItems, int minCurrency, Action callback = null)
    {
        if (buttonsDisposable != null) buttonsDisposable.Dispose();
        buttonsDisposable = new CompositeDisposable();

        boxesPopUp.SetActive(true);
        boxPriceTXT.text = "<sprite=1>" + price.ToString();
        boxItemsTXT.text = items.ToString();
        boxRareItemsTXT.text = rareItems.ToString() + "+";
        boxCurrencyTXT.text = minCurrency.ToString() + "+";
        boxIMG.sprite = type;
        buyBoxBTN.OnClickAsObservable().Subscribe(_ =>
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            callback();
            buttonsDisposable.Dispose();
        }).AddTo(buttonsDisposable);
    }

    /// <summary>
    /// Disabling the store drops any offer still waiting for Yes or Buy.
    /// </summary>
    void OnDisable()
    {
        if(buttonsDisposable != null)
        {
            buttonsDisposable.Dispose();
        }
    }

    public void HideConfirmationPanel()
    {
        confirmationPanel.SetActive(false);
    }

    /// <summary>
    /// name is looked up with Transform.Find under scrollContent, so a plain name matches a direct
    /// child.
    /// </summary>
    public void ScrollToPosition(string name)
    {
        var yPos = scrollContent.transform.Find(name).GetComponent<RectTransform>().anchoredPosition.y;
        StartCoroutine(Scroll(yPos));
    }

    IEnumerator Scroll(float y)
    {
        // Waits until the store panel is active before moving the content.
        yield return new WaitUntil(() => mainStorePanel.activeSelf == true);
        // Mirrors the target's anchored y and shifts it by a fixed 900; a child at y -1500 gives a
        // content y of 600.
        scrollContent.anchoredPosition = new Vector2(0f, -1f * y - 900f);
    }
    IEnumerator CoinsFlight(int softCurrencyN, Transform startPosition)
    {
        // Always five coins for amounts of 5 or more: the step is n/5 and the bound is 5 times
        // that, so 100 gives i = 0, 20, 40, 60, 80. Amounts below 5 give a bound of 0 and no
        // coins.
        var coinsAmoumtInOneIteration = softCurrencyN / 5;
        for (int i = 0; i < (softCurrencyN - softCurrencyN % 5); i += coinsAmoumtInOneIteration)
        {
            var coin = Instantiate(coinPrefab, startPosition);
            coin.transform.localPosition = Vector3.zero;
            coin.transform.localScale = 0.35f * Vector3.one;
            coin.transform.DOScale(0.25f * Vector3.one, 0.75f);
            coin.transform.DOMove(coinDestination.transform.position, 1).SetEase(Ease.OutQuart).OnComplete(() =>
            {
                // Each coin destroys itself when its move ends; the fade runs 1.1 s against a 1 s
                // move.
                Destroy(coin);
            });
            coin.GetComponent<Image>().DOFade(0, 1.1f);
            yield return new WaitForSeconds(0.17f);
        }



    }

    /// <summary>
    /// index follows the order of inAppRates, so 0 is the 250 pack.
    /// </summary>
    public void FlyHardCurrency(int index)
    {
        AkSoundEngine.PostEvent("CashFly", gameObject);
        StartCoroutine(HardFlight(inAppRates[index].Key, inAppElements[index]));
    }

    IEnumerator HardFlight(int hardCurrencyN, Transform startPosition)
    {
        // Same five-icon rule as CoinsFlight; 250 gives a step of 50.
        var coinsAmoumtInOneIteration = hardCurrencyN / 5;
        for (int i = 0; i < (hardCurrencyN - hardCurrencyN % 5); i += coinsAmoumtInOneIteration)
        {
            var coin = Instantiate(hardCurrencyPrefab, startPosition);
            coin.transform.localPosition = Vector3.zero;
            coin.transform.localScale = 0.7f * Vector3.one;
            coin.transform.DOScale(0.4f * Vector3.one, 0.75f);
            coin.transform.DOMove(hardCurrencyDestination.transform.position, 1).SetEase(Ease.OutQuart).OnComplete(() =>
            {
                Destroy(coin);
            });
            coin.GetComponent<Image>().DOFade(0, 1.1f);
            yield return new WaitForSeconds(0.17f);
        }
    }

    /// <summary>
    /// Undoes everything ShowBoxAndItems turned on: destroys previews, hides box and light
    /// animations, restores the main canvas and announces the close.
    /// </summary>
    void CloseItemPreview()
    {
        

        for (int i = 0; i < rows.Length; i++)
        {
            foreach (Transform item in rows[i])
            {
                Destroy(item.gameObject);
            }
        }
        AkSoundEngine.PostEvent("ButtonUI", gameObject);

        copperBox.gameObject.SetActive(false);
        goldBox.gameObject.SetActive(false);
        platinumBox.gameObject.SetActive(false);
        backgroundSpotLight.gameObject.SetActive(false);
        backgroundLight.gameObject.SetActive(false);
        sparkles.gameObject.SetActive(false);
        itemBGLight.gameObject.SetActive(false);

        // Tracks are emptied so the next reveal starts from a clean state.
        backgroundSpotLight.AnimationState.SetEmptyAnimation(0,0);
        backgroundSpotLight.AnimationState.ClearTrack(0);
        backgroundLight.AnimationState.SetEmptyAnimation(0,0);
        backgroundLight.AnimationState.ClearTrack(0);
        sparkles.AnimationState.SetEmptyAnimation(0,0);
        sparkles.AnimationState.ClearTrack(0);
        itemBGLight.AnimationState.SetEmptyAnimation(0,0);
        itemBGLight.AnimationState.ClearTrack(0);

        mainCanvas.SetActive(true);
        itemPreviewPanel.SetActive(false);
        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_STORE_CLOSE_GOLDBOX, null));
    }

    /// <summary>
    /// The coroutine consumes items with RemoveAt(0), so the caller's list is empty once all
    /// previews are placed.
    /// </summary>
    public void ShowItems(List<Item> items, int soft, int type)
    {
        StartCoroutine(ShowBoxAndItems(items, soft, type));
    }

    IEnumerator ShowBoxAndItems(List<Item> items, int soft, int type)
    {
        // The close button stays hidden until the reveal ends, so CloseItemPreview cannot run
        // midway.
        closeBTN.gameObject.SetActive(false);
        mainCanvas.SetActive(false);
        itemPreviewPanel.SetActive(true);
        coinsTxt.text = "<sprite=0>" + soft;
        // The coin total is filled now but its panel is shown only after all previews.
        coinsTxt.transform.parent.gameObject.SetActive(false);

        SkeletonGraphic animation;
        {
            if (type == 1)
            {
                copperBox.gameObject.SetActive(true);
                animation = copperBox;
            }
            else if (type == 2)
            {
                platinumBox.gameObject.SetActive(true);
                animation = platinumBox;
            }
            else
            {
                goldBox.gameObject.SetActive(true);
                animation = goldBox;
            }
            // The box is reset, plays "boxOpen" once, and the wait ends half a second before that
            // animation finishes so the lights start while it is still playing.
            animation.AnimationState.SetEmptyAnimation(0, 0);
            animation.AnimationState.ClearTrack(0);
            animation.AnimationState.SetAnimation(0, "boxOpen", false);
            yield return new WaitForSeconds(animation.AnimationState.GetCurrent(0).Animation.Duration - 0.5f);
        }

        backgroundSpotLight.gameObject.SetActive(true);
        backgroundLight.gameObject.SetActive(true);
        sparkles.gameObject.SetActive(true);
        itemBGLight.gameObject.SetActive(true);
        backgroundSpotLight.AnimationState.SetAnimation(0, "backgroundSpotLight", false);
        sparkles.AnimationState.SetAnimation(0, "sparkles", true);
        backgroundLight.AnimationState.SetAnimation(0, "loop", true);
        itemBGLight.AnimationState.SetAnimation(0, "itemBGLight", false);

        yield return new WaitForSeconds(0.1f);

        // Taken before the list is consumed; it times the wait after the grid.
        int itemCount = items.Count;
        for (int i = 0; i < rows.Length; i++)
        {
            // Rows fill in order. Every row reached with no items left is hidden.
            if (items.Count > 0)
            {
                rows[i].gameObject.SetActive(true);
                foreach (Transform item in rows[i])
                {
                    Destroy(item.gameObject);
                }
            }
            else
            {
                rows[i].gameObject.SetActive(false);
                continue;
            }

            // At most four previews per row; each takes the list's first item and then removes it.
            for (int j = 0; j < 4; j++)
            {
                if (items.Count > 0)
                {
                    // Rareness comes from the item's collection: "common" gets the common back
                    // sprite, any other value the rare one.
                    var collection = ServiceXml.Instance.GetCollectionById(items[0].collectionId);

                    GameObject item = Instantiate(itemPreviewPrefab, rows[i]);
                    if (collection.rareness == "common")
                    {
                        item.transform.GetChild(1).GetComponent<Image>().sprite = commonItemBackSprite;

                    }
                    else
                    {
                        item.transform.GetChild(1).GetComponent<Image>().sprite = rareItemBackSprite;
                    }
                   
                    item.transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite = ServiceSprites.Instance.GetPreview(items[0].preview);
                    // Row and column are passed so each preview can time its own entrance.
                    StartCoroutine(AnimatePreview(item.transform,i,j));
                    items.RemoveAt(0);
                }
                else
                    break;
            }
        }
        // Waits a quarter second per item, so 6 items wait 1.5 s before the coin panel pops in.
        yield return new WaitForSeconds(itemCount * 0.25f);

        coinsTxt.transform.parent.gameObject.SetActive(true);
        coinsTxt.transform.parent.localScale = 0.95f * Vector3.one;
        Sequence coinsPanel = DOTween.Sequence();
        coinsPanel.Append(coinsTxt.transform.parent.DOScale(1.1f * Vector3.one, 0.21f));
        coinsPanel.Append(coinsTxt.transform.parent.DOScale(1 * Vector3.one, 0.17f));

        yield return new WaitForSeconds(0.1f);

        closeBTN.gameObject.SetActive(true);
        closeBTN.transform.localScale = 0.95f * Vector3.one;
        // Starts transparent; the sequence below fades it in during the first 0.17 s of the scale
        // pop.
        closeBTN.transform.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        Sequence closeBtn = DOTween.Sequence();
        closeBtn.Append(closeBTN.transform.DOScale(1.1f * Vector3.one, 0.21f));
        closeBtn.Append(closeBTN.transform.DOScale(1 * Vector3.one, 0.17f));
        closeBtn.Insert(0, closeBTN.transform.GetComponent<Image>().DOFade(1, 0.17f));
        

    }

    /// <summary>
    /// Child 0 is the glow behind the item, child 1 the item art with its back sprite. Both start
    /// hidden and appear after 0.2 s + 1 s per row + 0.25 s per column; row 1, column 2 waits 1.7
    /// s.
    /// </summary>
    IEnumerator AnimatePreview(Transform preview,int i,int j)
    {
        preview.GetChild(0).gameObject.SetActive(false);
        preview.GetChild(1).gameObject.SetActive(false);
        yield return new WaitForSeconds(0.2f + i * 1 + j * 0.25f);
        preview.GetChild(1).gameObject.SetActive(true);

        Sequence scaleSequence = DOTween.Sequence();
        preview.GetChild(1).localScale = 0.5f * Vector3.one;
        scaleSequence.Append(preview.GetChild(1).DOScale(1.15f * Vector3.one, 0.25f)).SetEase(Ease.InCubic);
        scaleSequence.Append(preview.GetChild(1).DOScale(1 * Vector3.one, 0.17f)).SetEase(Ease.OutSine);
        

        // The art tilts from -10 to 9 degrees and back to 0 while scaling from 0.5 past 1.15 and
        // rising from 50 below to 25 above its spot.
        preview.GetChild(1).localRotation = Quaternion.Euler(-10 * Vector3.forward);
        Sequence rotationSequence = DOTween.Sequence();
        rotationSequence.Append(preview.GetChild(1).DOLocalRotate(9 * Vector3.forward, 0.25f)).SetEase(Ease.InCubic);
        rotationSequence.Append(preview.GetChild(1).DOLocalRotate(-0 * Vector3.forward, 0.17f)).SetEase(Ease.OutSine);

        preview.GetChild(1).GetComponent<RectTransform>().anchoredPosition = 50 * Vector2.down;
        Sequence positionSequence = DOTween.Sequence();
        positionSequence.Append(preview.GetChild(1).GetComponent<RectTransform>().DOAnchorPos(25 * Vector2.up, 0.25f)).SetEase(Ease.InCubic);
        positionSequence.Append(preview.GetChild(1).GetComponent<RectTransform>().DOAnchorPos(0 * Vector2.up, 0.17f)).SetEase(Ease.OutSine);
        preview.GetChild(0).gameObject.SetActive(true);
        preview.GetChild(0).GetComponent<Image>().color = new Color(1, 1, 1, 0);
        preview.GetChild(0).GetComponent<Image>().DOColor(Color.white, 0.13f);
        Sequence scaleSequenceLight = DOTween.Sequence();
        {
            preview.GetChild(0).localScale = 0.5f * Vector3.one;
            scaleSequenceLight.Append(preview.GetChild(0).DOScale(1 * Vector3.one, 0.13f)).SetEase(Ease.InCubic);
        }

        preview.GetChild(0).localRotation = Quaternion.Euler(-10 * Vector3.forward);
        Sequence rotationSequenceLight = DOTween.Sequence();
        rotationSequenceLight.Append(preview.GetChild(0).DOLocalRotate(9 * Vector3.forward, 0.25f)).SetEase(Ease.InCubic);
        rotationSequenceLight.Append(preview.GetChild(0).DOLocalRotate(-0 * Vector3.forward, 0.17f)).SetEase(Ease.OutSine);

        preview.GetChild(0).GetComponent<RectTransform>().anchoredPosition = 50 * Vector2.down;
        Sequence positionSequenceLight = DOTween.Sequence();
        positionSequenceLight.Append(preview.GetChild(0).GetComponent<RectTransform>().DOAnchorPos(25 * Vector2.up, 0.25f)).SetEase(Ease.InCubic);
        // When the glow's entrance ends it starts an endless pulse: 0.5 s to 1.05 scale and 0.8
        // alpha, then 0.5 s back to 1 and full alpha.
        positionSequenceLight.Append(preview.GetChild(0).GetComponent<RectTransform>().DOAnchorPos(0 * Vector2.up, 0.17f).OnComplete(() =>
        {
            var seq = DOTween.Sequence();
            seq.Append(preview.GetChild(0).DOScale(1.05f * Vector3.one, 0.5f));
            seq.Insert(0, preview.GetChild(0).GetComponent<Image>().DOFade(0.8f, 0.5f));
            seq.Append(preview.GetChild(0).DOScale(1f * Vector3.one, 0.5f));
            seq.Insert(0.5f, preview.GetChild(0).GetComponent<Image>().DOFade(1f, 0.5f));
            seq.SetLoops(-1, LoopType.Restart);
        })).SetEase(Ease.OutSine);
        // 0.42 s is the length of the entrance sequences (0.25 + 0.17).
        yield return new WaitForSeconds(0.42f);

        Sequence positionLoop = DOTween.Sequence();
        Sequence positionLoopLight = DOTween.Sequence();
        // Neighbouring previews start in opposite phase, so alternate items bob up and down
        // against each other in 2 s loops.
        if ((i + j) % 2 == 0)
        {
            positionLoop.Append(preview.GetChild(1).DOLocalMove(5 * Vector3.up, 1));
            positionLoop.Append(preview.GetChild(1).DOLocalMove(0 * Vector3.up, 1));

            positionLoopLight.Append(preview.GetChild(0).DOLocalMove(5 * Vector3.up, 1));
            positionLoopLight.Append(preview.GetChild(0).DOLocalMove(0 * Vector3.up, 1));
        }
        else
        {
            preview.GetChild(1).localPosition = 5 * Vector3.up;
            positionLoop.Append(preview.GetChild(1).DOLocalMove(0 * Vector3.up, 1));
            positionLoop.Append(preview.GetChild(1).DOLocalMove(5 * Vector3.up, 1));

            preview.GetChild(0).localPosition = 5 * Vector3.up;
            positionLoopLight.Append(preview.GetChild(0).DOLocalMove(0 * Vector3.up, 1));
            positionLoopLight.Append(preview.GetChild(0).DOLocalMove(5 * Vector3.up, 1));
        }
        positionLoop.SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear);
        positionLoopLight.SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear);
    }
}

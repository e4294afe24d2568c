/*
 * Drives the unboxing screen's UI. Button taps become messages on the UniRx MessageBroker, except
 * quests, quit and the confirmation panel, which are handled by direct calls. Other code calls its
 * Render, Toggle and Show methods to update text, bars and panels, and most Toggle methods close
 * the other overlay panels when they open one. ShowItems lays the revealed items out row by row
 * and starts timed coroutines that pop each preview in, fly coins to the counter and fire a
 * callback after the last preview. HideItems later closes that panel unless a newer reveal cancels
 * it, and a per-frame watch on panel visibility reports screen views to Firebase Analytics and
 * Crashlytics.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Firebase.Analytics;
using Fabric.Crashlytics;
using Spine.Unity;
using System;

/// <summary>
/// Keeps no game state of its own beyond hideCoroutine. Box counts, level, tutorial and quest flags
/// are read from MainRoot.Instance and its models, the sawNewQuests flag is also written here, and
/// user intent leaves through MessageBroker.
/// </summary>
public class ViewUnboxing : MonoBehaviour
{
    [Header("General UI:")]
    public TextMeshProUGUI txtLevel;
    public TextMeshProUGUI txtSoftCurrency;
    public TextMeshProUGUI txtHardCurrency;
    public Image barExp;
    public Button btnToMainMenu;
    public Button btnGetMoreSoftCRNC;
    public Button btnGetMoreHardCRNC;
    public GameObject bottomPanel;
    public TextMeshProUGUI txtBoxesLeft;

    [Header("Box UI:")]
    public GameObject panelBarHealth;
    public ViewBarHealth viewBarHealth;
    public Button btnClickArea;

    [Header("Upgrade panel: ")]
    public GameObject panelUpgrade;
    public Button btnUpgrade;
    public Button btnCloseUpgrade;
    public Transform upgradesScrollContent;
    public GameObject itemUpgradingViewPrefab;
    /// <summary>
    /// Entries that FillUpgradeMenu names by position, starting at index 0.
    /// </summary>
    public List<ViewItemUpgrade> itemsUpgradingView;

    [Header("Recycle panel: ")]
    public GameObject panelRecycle;
    public GameObject panelRecycleNotAvailable;
    public Button btnRecycle;
    public Button btnCloseRecycle;
    public Button btnCloseRecycleNotAvailable;

    [Header("Reveal Item UI:")]
    public GameObject panelShowItems;
    /// <summary>
    /// Rows of the reveal panel, filled top to bottom with up to four previews each; ShowItems
    /// leaves any items beyond rows.Length * 4 unshown.
    /// </summary>
    public Transform[] rows;
    public GameObject itemPreviewPrefab;
    public Sprite rareItemBackSprite;
    public Sprite commonItemBackSprite;
    public TextMeshProUGUI coinsTxt;
    public GameObject coinPrefab;
    /// <summary>
    /// Coins are created under this transform's parent and start at its world position;
    /// coinEndPosition is the world point they fly to.
    /// </summary>
    public Transform coinStartPosition;
    public Transform coinEndPosition;

    [Space]
    [Header("Boosts view :")]
    public GameObject boostsPanel;
    public List<ViewBoost> boostsView;

    [Header("Helpers :")]
    public List<Helper> helpers;
    [Space]
    [Header("Idle items panel")]
    public Button idleItemsNotificationBTN;
    public Button closeIdleItemsBTN;
    public GameObject idleItemPrefab;
    public GameObject idleItemPrefabRare;
    public Transform idleItemScroll;
    public GameObject idleItemsPanel;

    [Space]
    [Header("Store: ")]
    public Button btnStore;
    public GameObject panelStore;
    public GameObject panelStoreNotAvailable;
    public Button btnCloseStore;
    public Button btnCloseStoreNotAvailable;

    [Space]
    [Header("Achievements: ")]
    public Button btnAchievements;
    public Button btnCloseAchievements;
    public Button btnNotification;
    public GameObject panelAchievements;
    public TextMeshProUGUI txtAchievementsNotification;
    public GameObject achievementsNotification;

    [Space]
    [Header("Settings: ")]
    public Button btnSettings;
    public Button btnCloseSettings;
    public GameObject panelSettings;

    [Space]
    [Header("Quests: ")]
    public Button btnQuests;
    public Button btnCloseQuests;
    public GameObject panelQuests;
    public GameObject notificationQuests;

    [Space]
    [Header("Quit Panel: ")]
    public GameObject quitPanel;
    public Button btnQuit;
    public Button btnContinue;

    [Space]
    [Header("LevelUp: ")]
    public GameObject levelUpPanel;

    [Space]
    [Header("HelperPreview")]
    public GameObject helperPreviewPanel;
    public TextMeshProUGUI helpernameTxt;
    public Image helperImage;
    public Button btnCloseHelperPreview;

    [Space]
    [Header("LevelInfo")]
    public Button btnLevelInfo;
    public Button btnCloseLevelInfo;
    public GameObject panelLevelInfo;

    /// <summary>
    /// Searched by sprite name, which must be "helperPreview_" followed by the helper id for
    /// HelperPreview to find a match.
    /// </summary>
    public List<Sprite> helperPreviews;
    public SkeletonGraphic spotlight;
    public SkeletonGraphic backgroundLight;
    public SkeletonGraphic sparkles;

    [Tooltip("Load of the mutable objects")]
    public List<GameObject> modifyItemList;

    [Header("No enough money panel")]
    public GameObject confirmationPanel;
    public Button confirmationOkBTN;

    /// <summary>
    /// Handle of the pending HideItemsCoroutine. It is kept so that a new ShowItems can stop it
    /// before it closes the freshly filled panel.
    /// </summary>
    private Coroutine hideCoroutine;

    /// <summary>
    /// Hides the reveal panel, then wires every button. All but the helper preview's close button
    /// go through OnClick, which tells buttons apart by instance id. AddTo(this) ties each
    /// subscription to this component, so it is disposed when the component is destroyed.
    /// </summary>
    void Start()
    {
        panelShowItems.SetActive(false);

        // Each lambda passes the button's own instance id, which must match the comparison for
        // that button in OnClick, or the tap is ignored.
        btnUpgrade
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnUpgrade.GetInstanceID()); })
            .AddTo(this);

        btnRecycle
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnRecycle.GetInstanceID()); })
            .AddTo(this);

        btnCloseRecycle
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnCloseRecycle.GetInstanceID()); })
            .AddTo(this);

        btnCloseRecycleNotAvailable
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnCloseRecycleNotAvailable.GetInstanceID()); })
            .AddTo(this);

        btnToMainMenu
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnToMainMenu.GetInstanceID()); })
            .AddTo(this);

        btnCloseUpgrade
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnCloseUpgrade.GetInstanceID()); })
            .AddTo(this);

        idleItemsNotificationBTN
            .OnClickAsObservable()
            .Subscribe(_ => OnClick(idleItemsNotificationBTN.GetInstanceID()))
            .AddTo(this);

        closeIdleItemsBTN
            .OnClickAsObservable()
            .Subscribe(_ => OnClick(closeIdleItemsBTN.GetInstanceID()))
            .AddTo(this);

        btnStore
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnStore.GetInstanceID()); })
            .AddTo(this);

        btnCloseStore
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnCloseStore.GetInstanceID()); })
            .AddTo(this);

        btnCloseStoreNotAvailable
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnCloseStoreNotAvailable.GetInstanceID()); })
            .AddTo(this);

        btnSettings
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnSettings.GetInstanceID()); })
            .AddTo(this);

        btnLevelInfo
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnLevelInfo.GetInstanceID()); })
            .AddTo(this);

        btnAchievements
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnAchievements.GetInstanceID()); })
            .AddTo(this);

        btnCloseAchievements
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnCloseAchievements.GetInstanceID()); })
            .AddTo(this);

        btnNotification
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnNotification.GetInstanceID()); })
            .AddTo(this);

        btnCloseSettings
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnCloseSettings.GetInstanceID()); })
            .AddTo(this);

        btnCloseLevelInfo
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnCloseLevelInfo.GetInstanceID()); })
            .AddTo(this);

        btnQuests
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnQuests.GetInstanceID()); })
            .AddTo(this);

        btnCloseQuests
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnCloseQuests.GetInstanceID()); })
            .AddTo(this);

        btnGetMoreSoftCRNC
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnGetMoreSoftCRNC.GetInstanceID()); })
            .AddTo(this);

        btnGetMoreHardCRNC
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnGetMoreHardCRNC.GetInstanceID()); })
            .AddTo(this);

        btnQuit
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnQuit.GetInstanceID()); })
            .AddTo(this);

        btnContinue
            .OnClickAsObservable()
            .Subscribe(_ => { OnClick(btnContinue.GetInstanceID()); })
            .AddTo(this);

        // This button skips OnClick and closes the preview directly.
        btnCloseHelperPreview
            .OnClickAsObservable()
            .Subscribe(_ => CloseHelperPreview())
            .AddTo(this);

        confirmationOkBTN.OnClickAsObservable()
            .Subscribe(_ => OnClick(confirmationOkBTN.GetInstanceID()))
            .AddTo(this);

        btnClickArea.OnClickAsObservable()
            .Subscribe(_ => OnClick(btnClickArea.GetInstanceID()))
            .AddTo(this);

        // ObserveEveryValueChanged checks the box count every frame and emits only when it
        // changes, so the label is rewritten on spawn or removal rather than every frame. The
        // capacity grows by five per house: with currentNumberHouse 2 the label reads, for
        // example, "7/25".
        MainRoot.Instance.boxSpawnerModel.boxes.ObserveEveryValueChanged(q => q.Count)
            .Subscribe(_ =>
            {
                txtBoxesLeft.text = MainRoot.Instance.boxSpawnerModel.boxes.Count.ToString() + "/" +
                                    (15 + 5 * MainRoot.Instance.mainModel.currentNumberHouse);
            }).AddTo(this);

        // Starts the per-frame analytics watchers on panel visibility, which live as long as this
        // component.
        SetFirebaseScreenListeners();
    }

    /// <summary>
    /// Names the upgrade entries by position. Index 0 becomes "tap active", the next ones take the
    /// boost keys in the order the key collection yields them, then one entry becomes "critical
    /// hit", and the following ones take the helper keys. With 3 boosts and 2 helpers, indices 0 to
    /// 6 are named in that order.
    /// </summary>
    public void FillUpgradeMenu(ModelUnboxing model)
    {
        // clubCounter walks the entries one step ahead of each name, so the name order above maps
        // directly onto list order.
        int clubCounter = 0;
        ViewItemUpgrade upTap = itemsUpgradingView[clubCounter++];
        upTap.itemName = "tap active";
        // The keys are copied into an array so that they can be read by position.
        string[] keys = new string[model.boostsLVLs.Keys.Count];
        model.boostsLVLs.Keys.CopyTo(keys, 0);
        for (int i = 0; i < keys.Length; i++)
        {
            var one = itemsUpgradingView[clubCounter++];
            one.itemName = keys[i];
            itemsUpgradingView.Add(one);
        }

        // "critical hit" sits right after the last boost entry: with 3 boosts it lands on index 4.
        ViewItemUpgrade upCrit = itemsUpgradingView[clubCounter++];
        upCrit.itemName = "critical hit";
        itemsUpgradingView.Add(upCrit);

        keys = new string[model.helpersLVLs.Keys.Count];
        model.helpersLVLs.Keys.CopyTo(keys, 0);
        for (int i = 0; i < keys.Length; i++)
        {
            var one = itemsUpgradingView[clubCounter++];
            one.itemName = keys[i];
            itemsUpgradingView.Add(one);
        }
    }

    public void SetEnableQuestPanel(bool isActive)
    {
        panelQuests.SetActive(isActive);
    }

    /// <summary>
    /// Shows a boost's button only when that boost's level is above zero. Each ViewBoost's
    /// boostName is used as the key into boostsLVLs.
    /// </summary>
    public void SetBoosts(ModelUnboxing model)
    {
        foreach (ViewBoost boostView in boostsView)
            if (model.boostsLVLs[boostView.boostName].Value == 0)
                boostView.btnBoost.gameObject.SetActive(false);
            else
                boostView.btnBoost.gameObject.SetActive(true);
    }

    /// <summary>
    /// Compares the id against each button in turn, and only the first match runs. Toggle buttons
    /// publish the negation of their panel's current activeSelf, so one press opens a closed panel
    /// and the next closes it. Close buttons always publish false. Nearly every branch first posts
    /// the "ButtonUI" sound event to AkSoundEngine on this object.
    /// </summary>
    private void OnClick(int buttonId)
    {
        if (buttonId == btnUpgrade.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish
                (MessageBase.Create(this, ServiceShareData.MSG_UPGRADE,
                    !panelUpgrade.activeSelf));
        }
        else if (buttonId == btnRecycle.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            // Recycling is gated below level 6. At level 5 the tap toggles the not-available
            // notice instead of the recycle panel.
            if (MainRoot.Instance.mainModel.level < 6)
                MessageBroker.Default.Publish
                    (MessageBase.Create(this, ServiceShareData.MSG_RECYCLE_NOT_AVAILABLE, !panelRecycleNotAvailable.activeSelf));
            else
                MessageBroker.Default.Publish
                    (MessageBase.Create(this, ServiceShareData.MSG_RECYCLE, !panelRecycle.activeSelf));
        }
        else if (buttonId == btnCloseRecycle.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish
                (MessageBase.Create(this, ServiceShareData.MSG_RECYCLE, false));
        }
        else if (buttonId == btnCloseRecycleNotAvailable.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish
                (MessageBase.Create(this, ServiceShareData.MSG_RECYCLE_NOT_AVAILABLE, false));
        }
        else if (buttonId == btnCloseUpgrade.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish
                (MessageBase.Create(this, ServiceShareData.MSG_UPGRADE, false));
        }
        else if (buttonId == btnToMainMenu.GetInstanceID())
            {
            // Asks for the "Room" scene through the scene-change message rather than loading it
            // here.
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish
                (MessageBase.Create(this, ServiceShareData.CHANGE_SCENE, "Room"));
        }
        else if (buttonId == idleItemsNotificationBTN.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            // The idle items notification only ever opens the preview; closeIdleItemsBTN below is
            // what closes it.
            MessageBroker.Default.Publish
                (MessageBase.Create(this, ServiceShareData.MSG_IDLE_ITEMS_PREVIEW, true));
            
        }
        else if (buttonId == closeIdleItemsBTN.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish
                (MessageBase.Create(this, ServiceShareData.MSG_IDLE_ITEMS_PREVIEW, false));
        }
        else if (buttonId == btnStore.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            // Below level 3 the store notice is always opened, not toggled; from level 3 on the
            // store panel toggles.
            if (MainRoot.Instance.mainModel.level < 3)
                MessageBroker.Default.Publish
                    (MessageBase.Create(this, ServiceShareData.MSG_STORE_NOT_AVAILABLE, true));
            else
                MessageBroker.Default.Publish
                    (MessageBase.Create(this, ServiceShareData.MSG_STORE, !panelStore.activeSelf));
            
        }
        else if (buttonId == btnCloseStore.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish
                (MessageBase.Create(this, ServiceShareData.MSG_STORE, false));
        }
        else if (buttonId == btnCloseStoreNotAvailable.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish
                (MessageBase.Create(this, ServiceShareData.MSG_STORE_NOT_AVAILABLE, false));
        }
        else if (buttonId == btnAchievements.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            // Toggles achievements against the panel's current state, like the other panel
            // buttons.
            MessageBroker.Default.Publish
                (MessageBase.Create(this, ServiceShareData.MSG_ACHIEVEMENT, !panelAchievements.activeSelf));

        }
        else if (buttonId == btnCloseAchievements.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish
                (MessageBase.Create(this, ServiceShareData.MSG_ACHIEVEMENT, false));
        }
        else if (buttonId == btnSettings.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish
                (MessageBase.Create(this, ServiceShareData.MSG_SETTINGS, !panelSettings.activeSelf));
        }
        else if (buttonId == btnLevelInfo.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish
                (MessageBase.Create(this, ServiceShareData.MSG_LEVEL_INFO, !panelLevelInfo.activeSelf));
        }
        else if (buttonId == btnCloseSettings.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish
                (MessageBase.Create(this, ServiceShareData.MSG_SETTINGS, false));
        }
        else if (buttonId == btnCloseLevelInfo.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish
                (MessageBase.Create(this, ServiceShareData.MSG_LEVEL_INFO, false));
        }
        else if (buttonId == btnQuests.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            // Quests are toggled on this view instead of through a message, so the seen-flag logic
            // in ToggleQuests runs on every tap.
            ToggleQuests(!panelQuests.activeSelf);
        }
        else if (buttonId == btnCloseQuests.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            ToggleQuests(false);
        }
        else if (buttonId == btnGetMoreSoftCRNC.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            // Uses the same level 3 gate as the store button. Past the gate, the store is opened
            // and then asked to scroll to the "Currency Exchange" section, published in that
            // order.
            if (MainRoot.Instance.mainModel.level < 3)
                MessageBroker.Default.Publish
                    (MessageBase.Create(this, ServiceShareData.MSG_STORE_NOT_AVAILABLE, true));
            else
            {
                MessageBroker.Default.Publish
            (MessageBase.Create(this, ServiceShareData.MSG_STORE, true));
                MessageBroker.Default.Publish
            (MessageBase.Create(this, ServiceShareData.MSG_SCROLL_TO_POSITION, "Currency Exchange"));
            }
        }
        else if (buttonId == btnGetMoreHardCRNC.GetInstanceID())
            {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            // Same flow as the soft-currency button, but the scroll target is the "Hard
            // Currencies" section.
            if (MainRoot.Instance.mainModel.level < 3)
                MessageBroker.Default.Publish
                    (MessageBase.Create(this, ServiceShareData.MSG_STORE_NOT_AVAILABLE, true));
            else
            {
                MessageBroker.Default.Publish
            (MessageBase.Create(this, ServiceShareData.MSG_STORE, true));
                MessageBroker.Default.Publish
            (MessageBase.Create(this, ServiceShareData.MSG_SCROLL_TO_POSITION, "Hard Currencies"));

            }
        }
        else if (buttonId == btnNotification.GetInstanceID())
            {
            // The notification badge posts its own "ButtonUI2" sound and only opens achievements,
            // never closes them.
            AkSoundEngine.PostEvent("ButtonUI2", gameObject);
            MessageBroker.Default.Publish
                (MessageBase.Create(this, ServiceShareData.MSG_ACHIEVEMENT, true));
        }
        else if (buttonId == btnQuit.GetInstanceID())
            {
                AkSoundEngine.PostEvent("ButtonUI", gameObject);
                // Application.Quit ends the player on device builds; in the Editor it does
                // nothing.
                Application.Quit();
        }
        else if (buttonId == btnContinue.GetInstanceID())
            {
                AkSoundEngine.PostEvent("ButtonUI", gameObject);
                QuitPanelSetActive(false);
        }
        else if (buttonId == confirmationOkBTN.GetInstanceID())
            {
                AkSoundEngine.PostEvent("ButtonUI", gameObject);
                NotEnoughPanel(false);
        }
        else if (buttonId == btnClickArea.GetInstanceID())
            {
            // While the delivered boxes wait, a tap starts the next of them; otherwise the tap
            // goes to the box, with its screen position.
            if (PresenterUnboxing.state == UnboxingState.Selection)
            {
                // With no boxes left, a tap during selection does nothing.
                if (MainRoot.Instance.boxSpawnerModel.boxes.Count > 0)
                    MessageBroker.Default.Publish
                        (MessageBase.Create(this, ServiceShareData.MSG_START_TAPPING, null));
            }
            else
                MessageBroker.Default.Publish
                    (MessageBase.Create(this, ServiceShareData.MSG_CLICK_AREA, (Vector2)Input.mousePosition));
        }
    }
    public void NotEnoughPanel(bool active)
    {
        confirmationPanel.SetActive(active);
    }

    /// <summary>
    /// Showing the health bar also hides the coin counter that ShowItems turns on.
    /// </summary>
    public void BarHealthShow()
    {
        panelBarHealth.SetActive(true);
        coinsTxt.transform.parent.gameObject.SetActive(false);
    }

    public void BarHealthHide()
    {
        panelBarHealth.SetActive(false);
    }

    /// <summary>
    /// Consumes items from the front of the caller's list, so afterwards the list holds only what
    /// did not fit into the rows. Each preview is delayed by its row and column: the item at row 1,
    /// column 2 appears after 0.2 + 1 + 0.5 = 1.7 s. The coin counter is set and pulsed, and the
    /// coin flight starts at once, independent of the previews.
    /// </summary>
    public void ShowItems(int softCurrency, List<Item> items, Action callback)
    {
        if (hideCoroutine != null)
        {
            // Without this, a hide still pending from an earlier reveal could close this one
            // partway through.
            StopCoroutine(hideCoroutine);
        }

        // The panel is activated before its rows are filled, so the previews are created under an
        // active hierarchy.
        panelShowItems.SetActive(true);
        for (int row = 0; row < rows.Length; row++)
        {
            // Clears the old previews of a row only when there is something left to show. Every
            // row with nothing left is hidden, so no row keeps the previews of an earlier reveal.
            if (items.Count > 0)
            {
                rows[row].gameObject.SetActive(true);
                foreach (Transform t in rows[row])
                    Destroy(t.gameObject);
            }
            else
            {
                rows[row].gameObject.SetActive(false);
                continue;
            }

            // Four columns per row; the break leaves the remaining slots of the last row empty.
            for (int column = 0; column < 4; column++)
            {
                if (items.Count > 0)
                {
                    // Rareness comes from the item's collection: "common" gets the common back
                    // sprite, and any other value gets the rare one.
                    var collection = ServiceXml.Instance.GetCollectionById(items[0].collectionId);
                    var preview = Instantiate(itemPreviewPrefab, rows[row]);
                    if (collection.rareness == "common")
                    {
                        preview.transform.GetChild(1).GetComponent<Image>().sprite = commonItemBackSprite;
                    }
                    else
                    {
                        preview.transform.GetChild(1).GetComponent<Image>().sprite = rareItemBackSprite;
                    }

                    // Child 1 holds the back sprite and its first child holds the item picture;
                    // AnimatePreview relies on the same child order.
                    preview.transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite =
                        ServiceSprites.Instance.GetPreview(items[0].preview);
                    // Row and column set both the preview's start delay and its bob phase.
                    StartCoroutine(AnimatePreview(preview.transform, row, column));

                    // Removing from the front keeps items[0] as the next item to place, so the
                    // loops need no separate index into the list.
                    items.RemoveAt(0);
                    // The callback is scheduled once, at the slot just after the last item, also
                    // when that item fills its row. An empty list schedules nothing.
                    if (items.Count == 0)
                        StartCoroutine(CallbackAfterItemPreview(callback, row, column + 1));
                }
                else
                {
                    break;
                }
            }
        }

        // <sprite=0> is a TextMeshPro inline sprite tag that draws sprite 0 of the text's sprite
        // asset before the number.
        coinsTxt.text = "<sprite=0>" + softCurrency.ToString();
        coinsTxt.transform.parent.gameObject.SetActive(true);

        // The counter starts slightly shrunk at 0.95, grows to 1.1 in 0.21 s, then settles at 1 in
        // 0.17 s, 0.38 s in all.
        coinsTxt.transform.parent.localScale = .95f * Vector3.one;
        Sequence coinCountSequence = DOTween.Sequence();
        coinCountSequence.Append(coinsTxt.transform.parent.DOScale(1.1f * Vector3.one, 0.21f));
        coinCountSequence.Append(coinsTxt.transform.parent.DOScale(1f * Vector3.one, 0.17f));

        StartCoroutine(FlySoftCurrency());
    }

    /// <summary>
    /// Hides both children, waits for its slot, then pops child 1 in. It starts at half size,
    /// tilted -10 degrees and 50 units low, overshoots to 1.15 scale, +9 degrees and 25 up in 0.25
    /// s, and settles in 0.17 s. Child 0, which the sequences call Light, fades in from transparent
    /// and makes the same tilt and rise, then pulses in an endless loop. After those 0.42 s both
    /// children start an endless two-second bob.
    /// </summary>
    private IEnumerator AnimatePreview(Transform preview, int i, int j)
    {
        preview.GetChild(0).gameObject.SetActive(false);
        preview.GetChild(1).gameObject.SetActive(false);
        // Slot delay is 0.2 s, plus 1 s per row, plus 0.25 s per column; (0,0) waits 0.2 s and
        // (2,3) waits 2.95 s.
        yield return new WaitForSeconds(0.2f + i * 1f + j * 0.25f);
        // A newer ShowItems may have destroyed this preview while it waited. Unity's == null is
        // true for destroyed objects, so the coroutine stops instead of touching it.
        if (preview == null)
        {
            yield break;
        }

        preview.GetChild(1).gameObject.SetActive(true);

        //Scale animation
        Sequence scaleSequence = DOTween.Sequence();
        preview.GetChild(1).localScale = .5f * Vector3.one;
        scaleSequence.Append(preview.GetChild(1).DOScale(1.15f * Vector3.one, 0.25f)).SetEase(Ease.InCubic);
        scaleSequence.Append(preview.GetChild(1).DOScale(1f * Vector3.one, 0.17f)).SetEase(Ease.OutSine);

        //Rotation animation
        preview.GetChild(1).localRotation = Quaternion.Euler(-10f * Vector3.forward);
        Sequence rotationSequence = DOTween.Sequence();
        rotationSequence.Append(preview.GetChild(1).DOLocalRotate(9f * Vector3.forward, 0.25f)).SetEase(Ease.InCubic);
        rotationSequence.Append(preview.GetChild(1).DOLocalRotate(Vector3.zero, 0.17f)).SetEase(Ease.OutSine);

        //Position animation
        preview.GetChild(1).GetComponent<RectTransform>().anchoredPosition = 50f * Vector2.down;
        Sequence positionSequence = DOTween.Sequence();
        positionSequence.Append(preview.GetChild(1).GetComponent<RectTransform>()
                .DOAnchorPos(25f * Vector2.up, 0.25f, false))
            .SetEase(Ease.InCubic);
        positionSequence.Append(preview.GetChild(1).GetComponent<RectTransform>()
                .DOAnchorPos(0f * Vector2.up, 0.17f, false))
            .SetEase(Ease.OutSine);


        // Child 0 is made active only now, after child 1 has started its pop-in, and its alpha is
        // zeroed so it fades in over 0.13 s.
        preview.GetChild(0).gameObject.SetActive(true);
        preview.GetChild(0).GetComponent<Image>().color = new Color(1, 1, 1, 0);
        preview.GetChild(0).GetComponent<Image>().DOColor(Color.white, 0.13f);

        //Scale animation
        Sequence scaleSequenceLight = DOTween.Sequence();
        preview.GetChild(0).localScale = .5f * Vector3.one;
        scaleSequenceLight.Append(preview.GetChild(0).DOScale(1f * Vector3.one, 0.13f)).SetEase(Ease.InCubic);

        //Rotation animation
        preview.GetChild(0).localRotation = Quaternion.Euler(-10f * Vector3.forward);
        Sequence rotationSequenceLight = DOTween.Sequence();
        rotationSequenceLight.Append(preview.GetChild(0).DOLocalRotate(9f * Vector3.forward, 0.25f)).SetEase(
            Ease.InCubic);
        rotationSequenceLight.Append(preview.GetChild(0).DOLocalRotate(Vector3.zero, 0.17f)).SetEase(Ease.OutSine);

        //Position animation
        preview.GetChild(0).GetComponent<RectTransform>().anchoredPosition = 50f * Vector2.down;
        Sequence positionSequenceLight = DOTween.Sequence();
        positionSequenceLight.Append(preview.GetChild(0).GetComponent<RectTransform>()
                .DOAnchorPos(25f * Vector2.up, 0.25f, false))
            .SetEase(Ease.InCubic);
        positionSequenceLight.Append(preview.GetChild(0).GetComponent<RectTransform>()
                .DOAnchorPos(0f * Vector2.up, 0.17f, false).OnComplete(() =>
                {
                    // The glow runs two halves on one timeline: scale to 1.05 and alpha to 0.8
                    // over 0 to 0.5 s, then back to scale 1 and alpha 1 over 0.5 to 1 s,
                    // restarting without end.
                    Sequence glowSequence = DOTween.Sequence();
                    glowSequence.Append(preview.GetChild(0).DOScale(1.05f * Vector3.one, 0.5f));
                    glowSequence.Insert(0, preview.GetChild(0).GetComponent<Image>().DOFade(.8f, 0.5f));
                    glowSequence.Append(preview.GetChild(0).DOScale(1f * Vector3.one, 0.5f));
                    glowSequence.Insert(0.5f, preview.GetChild(0).GetComponent<Image>().DOFade(1f, 0.5f));
                    glowSequence.SetLoops(-1, LoopType.Restart);
                }))
            .SetEase(Ease.OutSine);

        // 0.42 s is the 0.25 s overshoot plus the 0.17 s settle, so the bob begins once the pop-in
        // has ended. The null check repeats because the preview can be destroyed during this wait
        // too.
        yield return new WaitForSeconds(0.42f);
        if (preview == null)
        {
            yield break;
        }

        Sequence positionLoop = DOTween.Sequence();
        Sequence positionLoopLight = DOTween.Sequence();
        //Upside-Down
        if ((i + j) % 2 == 0)
        {
            positionLoop.Append(preview.GetChild(1).DOLocalMove(5f * Vector3.up, 1f));
            positionLoop.Append(preview.GetChild(1).DOLocalMove(Vector3.zero, 1f));
            positionLoopLight.Append(preview.GetChild(0).DOLocalMove(5f * Vector3.up, 1f));
            positionLoopLight.Append(preview.GetChild(0).DOLocalMove(Vector3.zero, 1f));
        }
        else //Downside-Up
        {
            preview.GetChild(1).localPosition = 5f * Vector3.up;
            positionLoop.Append(preview.GetChild(1).DOLocalMove(Vector3.zero, 1f));
            positionLoop.Append(preview.GetChild(1).DOLocalMove(5f * Vector3.up, 1f));
            preview.GetChild(0).localPosition = 5f * Vector3.up;
            positionLoopLight.Append(preview.GetChild(0).DOLocalMove(Vector3.zero, 1f));
            positionLoopLight.Append(preview.GetChild(0).DOLocalMove(5f * Vector3.up, 1f));
        }

        // Loops of -1 repeat until the tween is killed. Each leg lasts 1 s, so one cycle is 2 s.
        positionLoop.SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear);
        positionLoopLight.SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Spawns three transparent coins at coinStartPosition and launches them in reverse index
    /// order, 0.13 s and then 0.08 s apart. Each coin pops out to the left while fading in over 0.2
    /// s, then flies to coinEndPosition in 0.57 s. During the flight it fades out over its last
    /// 0.06 s and grows to 1 before shrinking to 0.7.
    /// </summary>
    private IEnumerator FlySoftCurrency()
    {
        yield return new WaitForSeconds(0.04f);
        List<GameObject> coins = new List<GameObject>();
        for (int i = 0; i < 3; i++)
        {
            var coin = Instantiate(coinPrefab, coinStartPosition.parent);
            coin.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            coin.transform.localScale = new Vector3(.4f, .4f, .4f);
            coin.transform.position = coinStartPosition.position;
            coins.Add(coin);
        }

        // Offsets are taken from the shared start point: coin 2 moves 120 left and 5 up, coin 1
        // moves 115 left and 15 up, and coin 0 moves 159 left and 25 up, so the three fan out
        // before flying.
        coins[2].transform.DOScale(new Vector3(.8f, .8f, .8f), 0.2f).SetEase(Ease.OutCubic);
        coins[2].transform.DOLocalMove(new Vector3(coins[2].transform.localPosition.x - 120,
            coins[2].transform.localPosition.y + 5,
            coins[2].transform.localPosition.z), 0.17f, false).SetEase(Ease.OutCubic);
        coins[2].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            // The fly-out runs only after the fade-in completes. The second DOScale waits 0.4 s,
            // the length of the first, so the coin grows to 1 and then shrinks to 0.7 without the
            // two tweens overlapping.
            coins[2].transform.DOMove(coinEndPosition.position, 0.57f, false).SetEase(Ease.InCubic);
            coins[2].GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), 0.06f).SetDelay(.54f)
                .SetEase(Ease.OutCubic);
            coins[2].transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.InCubic);
            coins[2].transform.DOScale(new Vector3(.7f, .7f, .7f), 0.2f).SetDelay(.4f)
                .SetEase(Ease.OutCubic);
        });
        // Gap before the second coin; the third follows 0.08 s after that.
        yield return new WaitForSeconds(0.13f);
        //Scale change
        coins[1].transform.DOScale(new Vector3(.8f, .8f, .8f), 0.2f).SetEase(Ease.OutCubic);
        coins[1].transform.DOLocalMove(new Vector3(coins[1].transform.localPosition.x - 115,
            coins[1].transform.localPosition.y + 15,
            coins[1].transform.localPosition.z), 0.17f, false).SetEase(Ease.OutCubic);
        coins[1].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            coins[1].transform.DOMove(coinEndPosition.position, 0.57f, false).SetEase(Ease.InCubic);
            coins[1].GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), 0.06f).SetDelay(.54f)
                .SetEase(Ease.OutCubic);
            coins[1].transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.InCubic);
            coins[1].transform.DOScale(new Vector3(.7f, .7f, .7f), 0.2f).SetDelay(.4f)
                .SetEase(Ease.OutCubic);
        });

        yield return new WaitForSeconds(0.08f);
        //Scale change
        coins[0].transform.DOScale(new Vector3(.8f, .8f, .8f), 0.2f).SetEase(Ease.OutCubic);
        coins[0].transform.DOLocalMove(new Vector3(coins[0].transform.localPosition.x - 159,
            coins[0].transform.localPosition.y + 25,
            coins[0].transform.localPosition.z), 0.17f, false).SetEase(Ease.OutCubic);
        coins[0].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            coins[0].transform.DOMove(coinEndPosition.position, 0.57f, false).SetEase(Ease.InCubic);
            coins[0].GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), 0.06f).SetDelay(.54f)
                .SetEase(Ease.OutCubic);
            coins[0].transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.InCubic);
            coins[0].transform.DOScale(new Vector3(.7f, .7f, .7f), 0.2f).SetDelay(.4f)
                .SetEase(Ease.OutCubic);
        });

        // Coin 2 starts at 0.04 s and finishes near 0.04 + 0.2 + 0.6 = 0.84 s. Coin 0 starts at
        // 0.25 s and finishes near 1.05 s, before all three are destroyed at about 1.25 s.
        yield return new WaitForSeconds(1);
        foreach (var coin in coins)
        {
            Destroy(coin);
        }

        coins.Clear();
    }

    /// <summary>
    /// Uses the preview delay formula with 0.6 in place of 0.2 and is passed the slot after the
    /// last item. For a last item at row 0, column 2, it gets column 3, giving 0.6 + 0.75 = 1.35 s.
    /// That preview appeared at 0.7 s and finished its 0.42 s pop-in at 1.12 s.
    /// </summary>
    private IEnumerator CallbackAfterItemPreview(Action callback, int i, int j)
    {
        yield return new WaitForSeconds(0.6f + i * 1f + j * 0.25f);

        // A null callback throws a NullReferenceException here, so callers that pass items must
        // pass a callback.
        callback();
    }

    /// <summary>
    /// Stores the handle so that ShowItems can cancel this hide if another reveal starts first.
    /// </summary>
    public void HideItems(float time)
    {
        hideCoroutine = StartCoroutine(HideItemsCoroutine(time));
    }

    private IEnumerator HideItemsCoroutine(float time)
    {
        yield return new WaitForSeconds(time);

        // Closing the reveal also brings back the boxes-left counter.
        ToggleBoxTracker(true);
        panelShowItems.SetActive(false);
    }

    public void RenderBarHealth(string text, float fillAmount)
    {
        viewBarHealth.RenderBarHealth(text, fillAmount);
    }

    public void RenderLevel(int level)
    {
        txtLevel.text = level.ToString();
    }

    public void RenderExp(int expCurrent, int expTotal)
    {
        // The float cast avoids integer division: 30 of 120 gives 0.25 instead of 0.
        barExp.fillAmount = expCurrent / (float)expTotal;
    }

    public void RenderSoftCurrency(int softCurrency)
    {
        txtSoftCurrency.text = softCurrency.ToString();
    }

    public void RenderHardCurrency(int hardCurrency)
    {
        txtHardCurrency.text = hardCurrency.ToString();
    }

    public void SetBackButton(bool value)
    {
        btnToMainMenu.gameObject.SetActive(value);
    }

    public void SetUpgradePanel(bool value)
    {
        panelUpgrade.gameObject.SetActive(value);
    }

    public void SetBoostPanel(bool value)
    {
        boostsPanel.SetActive(value);
    }

    /// <summary>
    /// The counter's parent object is toggled, so its surrounding frame hides along with the label.
    /// </summary>
    public void ToggleBoxTracker(bool state)
    {
        txtBoxesLeft.transform.parent.gameObject.SetActive(state);
    }

    /// <summary>
    /// Opening the upgrade panel closes the overlays listed below and calls
    /// CheckUnboxingInterstitial on the ads service; closing touches only this panel.
    /// </summary>
    public void ToggleUpgrade(bool state)
    {
        panelUpgrade.SetActive(state);

        if (state)
        {
            panelSettings.SetActive(false);
            panelAchievements.SetActive(false);
            panelStore.SetActive(false);
            idleItemsPanel.SetActive(false);
            panelQuests.SetActive(false);
            panelRecycle.SetActive(false);
            panelStoreNotAvailable.SetActive(false);
            panelRecycleNotAvailable.SetActive(false);
            panelLevelInfo.SetActive(false);
            ServiceGoogleMobileAds.Instance.CheckUnboxingInterstitial();
        }
    }


    /// <summary>
    /// Opening recycle closes the panels listed below; closing touches only this panel.
    /// </summary>
    public void ToggleRecycle(bool state)
    {
        panelRecycle.SetActive(state);

        if (state)
        {
            panelSettings.SetActive(false);
            panelAchievements.SetActive(false);
            panelStore.SetActive(false);
            panelQuests.SetActive(false);
            panelUpgrade.SetActive(false);
            panelStoreNotAvailable.SetActive(false);
            panelLevelInfo.SetActive(false);
        }
    }

    /// <summary>
    /// Opening the recycle notice also closes the recycle panel itself, so the two never show
    /// together from this call.
    /// </summary>
    public void ToggleRecycleNotAvailable(bool state)
    {
        panelRecycleNotAvailable.SetActive(state);

        if (state)
        {
            panelRecycle.SetActive(false);
            panelSettings.SetActive(false);
            panelAchievements.SetActive(false);
            panelStore.SetActive(false);
            panelQuests.SetActive(false);
            panelUpgrade.SetActive(false);
            panelStoreNotAvailable.SetActive(false);
            panelLevelInfo.SetActive(false);
        }
    }

    public void ToggleIdleItemButton(bool state)
    {
        idleItemsNotificationBTN.gameObject.SetActive(state);
    }

    /// <summary>
    /// Hides the notification button and adds one entry per item id under idleItemScroll. The rare
    /// prefab is used for any collection whose rareness is not "common". The other overlays are
    /// then closed.
    /// </summary>
    public void ShowIdleItemsPanel(List<string> items, int currency)
    {
        idleItemsPanel.SetActive(true);
        ToggleIdleItemButton(false);

        foreach (var item in items)
        {
            var itemModel = ServiceXml.Instance.GetItemById(item);
            var sprite = ServiceSprites.Instance.GetPreview(itemModel.preview);
            var rareMod = ServiceXml.Instance.GetCollectionById(itemModel.collectionId);
            if (rareMod.rareness == "common")
            {
                var itemBG = Instantiate(idleItemPrefab, idleItemScroll);
                // Child 0 of either prefab is the image that receives the item picture.
                itemBG.transform.GetChild(0).GetComponent<Image>().sprite = sprite;
            }
            else
            {
                var itemBG = Instantiate(idleItemPrefabRare, idleItemScroll);
                itemBG.transform.GetChild(0).GetComponent<Image>().sprite = sprite;
            }
        }

        panelStore.SetActive(false);
        panelAchievements.SetActive(false);
        panelUpgrade.SetActive(false);
        panelSettings.SetActive(false);
        panelQuests.SetActive(false);
        panelStoreNotAvailable.SetActive(false);
        panelRecycleNotAvailable.SetActive(false);
        panelLevelInfo.SetActive(false);
    }

    public void HideIdleItemsPanel()
    {
        idleItemsPanel.SetActive(false);
    }

    /// <summary>
    /// Child 1 of the upgrade button is the badge. Its count is written only when the badge is
    /// shown, into the first TextMeshProUGUI found under the button.
    /// </summary>
    public void ToggleUpgradeNotification(bool state, int number = 0)
    {
        btnUpgrade.transform.GetChild(1).gameObject.SetActive(state);

        if (state)
        {
            btnUpgrade.transform.GetComponentInChildren<TextMeshProUGUI>().text = number.ToString();
        }
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so a show request turns into a hide in two cases. One is
    /// when the new quests are not yet seen but the quest panel is open. The other is when the
    /// "LongTap" tutorial step is not done. In either case sawNewQuests is set to true.
    /// </summary>
    public void ToggleQuestsNotification(bool state)
    {
        if (state && (!MainRoot.Instance.mainModel.sawNewQuests && panelQuests.activeSelf ||
                      !MainRoot.Instance.mainModel.tutorialProgress["LongTap"]))
        {
            MainRoot.Instance.mainModel.sawNewQuests = true;
            state = false;
        }

        notificationQuests.SetActive(state);
    }

    /// <summary>
    /// While a tutorial runs, a close request is ignored and the store stays open; opening still
    /// works.
    /// </summary>
    public void ToggleStore(bool state)
    {
        if (MainRoot.Instance.IsTutorialRunning() && !state)
            return;

        panelStore.SetActive(state);

        if (state)
        {
            panelSettings.SetActive(false);
            panelAchievements.SetActive(false);
            panelUpgrade.SetActive(false);
            idleItemsPanel.SetActive(false);
            panelQuests.SetActive(false);
            panelRecycle.SetActive(false);
            panelRecycleNotAvailable.SetActive(false);
            panelLevelInfo.SetActive(false);
        }
    }
    /// <summary>
    /// Opening the store notice closes the listed overlays, but the store panel itself is not among
    /// them.
    /// </summary>
    public void ToggleStoreNotAvailable(bool state)
    {
        panelStoreNotAvailable.SetActive(state);

        if (state)
        {
            panelSettings.SetActive(false);
            panelAchievements.SetActive(false);
            panelUpgrade.SetActive(false);
            idleItemsPanel.SetActive(false);
            panelQuests.SetActive(false);
            panelRecycle.SetActive(false);
            panelRecycleNotAvailable.SetActive(false);
            panelLevelInfo.SetActive(false);
        }
    }

    /// <summary>
    /// Opening settings closes the listed overlays; closing touches only this panel.
    /// </summary>
    public void ToggleSettings(bool state)
    {
        panelSettings.SetActive(state);

        if (state)
        {
            panelStore.SetActive(false);
            panelAchievements.SetActive(false);
            panelUpgrade.SetActive(false);
            idleItemsPanel.SetActive(false);
            panelQuests.SetActive(false);
            panelRecycle.SetActive(false);
            panelStoreNotAvailable.SetActive(false);
            panelRecycleNotAvailable.SetActive(false);
            panelLevelInfo.SetActive(false);
        }
    }

    /// <summary>
    /// Opening level info closes the listed overlays, settings included; closing touches only this
    /// panel.
    /// </summary>
    public void ToggleLevelInfo(bool state)
    {
        panelLevelInfo.SetActive(state);

        if (state)
        {
            panelStore.SetActive(false);
            panelAchievements.SetActive(false);
            panelUpgrade.SetActive(false);
            idleItemsPanel.SetActive(false);
            panelQuests.SetActive(false);
            panelRecycle.SetActive(false);
            panelStoreNotAvailable.SetActive(false);
            panelRecycleNotAvailable.SetActive(false);
            panelSettings.SetActive(false);
        }
    }

    /// <summary>
    /// Opening achievements closes the listed overlays; closing touches only this panel.
    /// </summary>
    public void ToggleAchievements(bool state)
    {
        panelAchievements.SetActive(state);

        if (state)
        {
            panelStore.SetActive(false);
            panelSettings.SetActive(false);
            panelUpgrade.SetActive(false);
            idleItemsPanel.SetActive(false);
            panelQuests.SetActive(false);
            panelRecycle.SetActive(false);
            panelStoreNotAvailable.SetActive(false);
            panelRecycleNotAvailable.SetActive(false);
            panelLevelInfo.SetActive(false);
        }
    }
    /// <summary>
    /// Opening quests marks them seen and hides the badge only when the reward is not claimed and
    /// nothing is ready to claim. Otherwise the badge is left as it is for claimable rewards.
    /// </summary>
    public void ToggleQuests(bool state)
    {
        if (state && !MainRoot.Instance.mainModel.sawNewQuests &&
            !MainRoot.Instance.mainModel.questsRewardClaimed && !QuestManager.Instance.CheckIfReadyToClaim())
        {
            MainRoot.Instance.mainModel.sawNewQuests = true;
            ToggleQuestsNotification(false);
        }

        panelQuests.SetActive(state);

        if (state)
        {
            panelStore.SetActive(false);
            panelSettings.SetActive(false);
            panelUpgrade.SetActive(false);
            idleItemsPanel.SetActive(false);
            panelAchievements.SetActive(false);
            panelRecycle.SetActive(false);
            panelStoreNotAvailable.SetActive(false);
            panelRecycleNotAvailable.SetActive(false);
            panelLevelInfo.SetActive(false);
        }
    }

    public void QuitPanelSetActive(bool state)
    {
        quitPanel.SetActive(state);
    }

    /// <summary>
    /// Decides by priority. During a tutorial, the back key only toggles the quit panel. Otherwise,
    /// with none of the listed panels open it opens the quit panel, an open quit panel is closed,
    /// and an open upgrade panel is closed here. Any other open panel is left to whoever handles
    /// MSG_HARDWARE_BACK.
    /// </summary>
    public void HardwareBackButton()
    {
        if (MainRoot.Instance.IsTutorialRunning() && !quitPanel.activeSelf)
            QuitPanelSetActive(true);
        else if (MainRoot.Instance.IsTutorialRunning() && quitPanel.activeSelf)
            QuitPanelSetActive(false);
        else if (!panelQuests.activeSelf && !panelStore.activeSelf && !panelUpgrade.activeSelf && !panelAchievements.activeSelf &&
                 !panelSettings.activeSelf && !quitPanel.activeSelf && !levelUpPanel.activeSelf && !panelRecycle.activeSelf
                 && !panelRecycleNotAvailable.activeSelf && !panelStoreNotAvailable.activeSelf && !panelLevelInfo.activeSelf)
            QuitPanelSetActive(true);
        else if (quitPanel.activeSelf)
            QuitPanelSetActive(false);
        else if (panelUpgrade.activeSelf)
            ToggleUpgrade(false);
        else
            MessageBroker.Default.Publish
                (MessageBase.Create(this, ServiceShareData.MSG_HARDWARE_BACK, null));
    }

    /// <summary>
    /// Hides or shows the bottom bar and makes the two get-more-currency buttons non-interactive or
    /// interactive, while those buttons stay visible.
    /// </summary>
    public void ToggleBottomAndCurrency(bool state)
    {
        bottomPanel.SetActive(state);
        btnGetMoreSoftCRNC.interactable = state;
        btnGetMoreHardCRNC.interactable = state;
    }

    /// <summary>
    /// The count text is always written, but the badge shows only for counts above zero.
    /// </summary>
    public void AchievementsNotification(int count)
    {
        txtAchievementsNotification.text = count.ToString();
        achievementsNotification.SetActive(count > 0);
    }

    /// <summary>
    /// Each watcher polls one panel's activeSelf every frame and emits on change. Only the switch
    /// to active sends a screen name, with the current scene name, to Firebase Analytics and a line
    /// to Crashlytics. The boosts panel is reported as "Unboxing".
    /// </summary>
    public void SetFirebaseScreenListeners()
    {
        panelStore.ObserveEveryValueChanged(m => m.activeSelf)
            .Subscribe(n =>
            {
                if (n)
                {
                    FirebaseAnalytics.SetCurrentScreen("Store",
                        MainRoot.Instance.GetCurrentSceneName());
                    Crashlytics.Log("panel_opened store");
                }
            }).AddTo(this);
        panelAchievements.ObserveEveryValueChanged(m => m.activeSelf)
            .Subscribe(n =>
            {
                if (n)
                {
                    FirebaseAnalytics.SetCurrentScreen("Achievements",
                        MainRoot.Instance.GetCurrentSceneName());
                    Crashlytics.Log("panel_opened achievements");
                }
            }).AddTo(this);

        panelUpgrade.ObserveEveryValueChanged(m => m.activeSelf)
            .Subscribe(n =>
            {
                if (n)
                {
                    FirebaseAnalytics.SetCurrentScreen("Upgrade",
                        MainRoot.Instance.GetCurrentSceneName());
                    Crashlytics.Log("panel_opened upgrade");
                }
            })
            .AddTo(this);

        panelSettings.ObserveEveryValueChanged(m => m.activeSelf)
            .Subscribe(n =>
            {
                if (n)
                {
                    FirebaseAnalytics.SetCurrentScreen("Settings",
                        MainRoot.Instance.GetCurrentSceneName());
                    Crashlytics.Log("panel_opened settings");
                }
            })
            .AddTo(this);

        panelLevelInfo.ObserveEveryValueChanged(m => m.activeSelf)
            .Subscribe(n =>
            {
                if (n)
                {
                    FirebaseAnalytics.SetCurrentScreen("LevelInfo",
                        MainRoot.Instance.GetCurrentSceneName());
                    Crashlytics.Log("panel_opened level_info");
                }
            })
            .AddTo(this);
        panelQuests.ObserveEveryValueChanged(m => m.activeSelf)
            .Subscribe(n =>
            {
                if (n)
                {
                    FirebaseAnalytics.SetCurrentScreen("Quests",
                        MainRoot.Instance.GetCurrentSceneName());
                    Crashlytics.Log("panel_opened quests");
                }
            })
            .AddTo(this);

        boostsPanel.ObserveEveryValueChanged(m => m.activeSelf)
            .Subscribe(n =>
            {
                if (n)
                {
                    FirebaseAnalytics.SetCurrentScreen("Unboxing",
                        MainRoot.Instance.GetCurrentSceneName());
                    Crashlytics.Log("panel_opened unboxing");
                }
            })
            .AddTo(this);

        panelRecycle.ObserveEveryValueChanged(m => m.activeSelf)
            .Subscribe(n =>
            {
                if (n)
                {
                    FirebaseAnalytics.SetCurrentScreen("Recycle",
                        MainRoot.Instance.GetCurrentSceneName());
                    Crashlytics.Log("panel_opened recycle");
                }
            })
            .AddTo(this);
    }

    /// <summary>
    /// Starts the three Spine animations on track 0: the spotlight plays once, while the light and
    /// sparkles loop. It then picks the sprite named "helperPreview_" + id and bobs the image
    /// between y -25 and -35 in an endless two-second loop. If no sprite has that name, Find
    /// returns null and the image is left with no sprite.
    /// </summary>
    public void HelperPreview(string id, string name)
    {
        helperPreviewPanel.SetActive(true);
        spotlight.AnimationState.SetAnimation(0, "backgroundSpotLight", false);
        backgroundLight.AnimationState.SetAnimation(0, "loop", true);
        sparkles.AnimationState.SetAnimation(0, "sparkles", true);
        var currentSprite = helperPreviews.Find(p => p.name == "helperPreview_" + id);
        helperImage.sprite = currentSprite;
        helpernameTxt.text = name;
        Sequence moveSequence = DOTween.Sequence();
        moveSequence.Append(helperImage.transform.GetComponent<RectTransform>().DOAnchorPos(-25f * Vector2.up, 1f));
        moveSequence.Append(helperImage.transform.GetComponent<RectTransform>().DOAnchorPos(-35f * Vector2.up, 1f));
        // Tagging the sequence with the image's instance id lets CloseHelperPreview kill it by
        // that id without keeping a reference to it.
        moveSequence.SetId(helperImage.GetInstanceID());
        moveSequence.SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Empties and clears track 0 of each Spine graphic so the next HelperPreview starts from a
    /// clean track, then hides the panel and kills the bob loop.
    /// </summary>
    void CloseHelperPreview()
    {
        spotlight.AnimationState.SetEmptyAnimation(0, 0f);
        spotlight.AnimationState.ClearTrack(0);
        backgroundLight.AnimationState.SetEmptyAnimation(0, 0f);
        backgroundLight.AnimationState.ClearTrack(0);
        sparkles.AnimationState.SetEmptyAnimation(0, 0f);
        sparkles.AnimationState.ClearTrack(0);
        helperPreviewPanel.SetActive(false);
        DOTween.Kill(helperImage.GetInstanceID());
    }
}

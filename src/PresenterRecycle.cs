/*
 * Runs the recycle screen. Items from the player's storage are queued, and one item is consumed
 * every recycleTime seconds. Its price is split into blue, yellow and red container points, and
 * each container pays out currency once it passes 1000. Start wires the buttons, the
 * message-broker handlers and a one-second UniRx timer that drives CalculateContainers; UpdateUI
 * and CheckClaimButtons then refresh the sliders, phases and claim buttons. The queue, containers,
 * rewards and last-tick timestamp live on MainRoot.Instance.mainModel, so InitContainers can
 * replay time spent away. A confirm dialog holds one pending Action for upgrades and duplicate
 * sending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Recycle system presenter.
/// </summary>
public class PresenterRecycle : MonoBehaviour
{

    /// <summary>
    /// Shown by the 1096 message and hidden by the 1081 message. Every change of its activeSelf
    /// reloads itemList and the duplicate count through the observer set up in Start.
    /// </summary>
    public GameObject recyclePanel;
    public GameObject recycleNotAvailablePanel;
    public RecycleBlockBehaviour recycleBlockBehaviour;

    /// <summary>
    /// Badge showing the number of claimable containers. CheckClaimButtons shows it only while
    /// recycleNotification2 is hidden, so the badge and the pulsing hint below never appear
    /// together.
    /// </summary>
    public GameObject recycleNotification;
    public TextMeshProUGUI txtRecycleNotification;
    public Image recycleNotification2;
    public TextMeshProUGUI txtRecycleNotification2;

    /// <summary>
    ///  REACYCLABLE
    /// </summary>
    [Header("Recycle")]
    public Button btnRecFloorNext;
    public Button btnRecFloorPrevious;
    public Button btnRecFloorFirst;
    public Button btnRecFloorLast;
    public TextMeshProUGUI txtRecFloorPage;
    public StorageItem[] floorStorageItems;

    public Button btnRecSurfNext;
    public Button btnRecSurfPrevious;
    public Button btnRecSurfFirst;
    public Button btnRecSurfLast;
    public TextMeshProUGUI txtRecSurfPage;
    public StorageItem[] surfaceStorageItems;

    public Button btnRecWallNext;
    public Button btnRecWallPrevious;
    public Button btnRecWallFirst;
    public Button btnRecWallLast;
    public TextMeshProUGUI txtRecWallPage;
    public StorageItem[] wallStorageItems;

    public Button btnRecClothNext;
    public Button btnRecClothPrevious;
    public Button btnRecClothFirst;
    public Button btnRecClothLast;
    public TextMeshProUGUI txtRecClothPage;
    public StorageItem[] clothesStorageItems;

    public Button btnSelected;
    public Button btnDuplicates;

    private int currentRecFloorPage = 1;
    private int currentRecSurfacePage = 1;
    private int currentRecWallPage = 1;
    private int currentRecClothesPage = 1;

    /// <summary>
    ///  REACYCLABLE
    /// </summary>
    #region Fields

    private List<Item> itemList;
    /// <summary>
    /// Ids of items toggled by SelectItem. An id is added only when absent, so each id appears at
    /// most once. CreateRecycleItem reads this list to restore the selection mark on a view.
    /// </summary>
    private List<string> selectedItems;

    [Space]
    public TextMeshProUGUI txtGreen;
    public TextMeshProUGUI txtBlue;
    public TextMeshProUGUI txtYellow;
    public TextMeshProUGUI txtRed;
    public TextMeshProUGUI txtUpgrade;
    public TextMeshProUGUI txtEstimatingTime;

    public Button btnUpgrade;
    public TextMeshProUGUI btnUpgradeText;

    public Sprite confrimImageBtn;
    public Sprite emptyImageBtn;

    public GameObject confirmPanel;
    public Button btnConfirmYes;
    public Button btnConfirmNo;
    public Button btnConfirmOk;

    public TextMeshProUGUI txtConfirmMessage;
    public Button btnBlueClaim;
    public Button btnYellowClaim;
    public Button btnRedClaim;

    public GameObject notificationBlue;
    public GameObject notificationYellow;
    public GameObject notificationRed;
    public TextMeshProUGUI txtNotificationBlue;
    public TextMeshProUGUI txtNotificationYellow;
    public TextMeshProUGUI txtNotificationRed;
    public GameObject blueSecondPhase;
    public GameObject blueThirdPhase;
    public GameObject blueSmall;
    public GameObject yellowSecondPhase;
    public GameObject yellowThirdPhase;
    public GameObject yellowSmall;
    public GameObject redSecondPhase;
    public GameObject redThirdPhase;
    public GameObject redSmall;

    public GameObject blueParticle;
    public GameObject yellowParticle;
    public GameObject redParticle;

    /// <summary>
    /// Action the confirm dialog's Yes button will run. ConfirmPanelOpen sets it, and ConfirmYes,
    /// ConfirmNo and ConfirmOk always clear it to null afterwards. ConfirmYes compares it by
    /// delegate equality against SendDuplicates and UpgradeRecycle.
    /// </summary>
    private Action confirmAction;
    /// <summary>
    /// Current level, whose storage caps the queue length. nextRecycleLevel is the level after it;
    /// it is null when no further level exists, and UpgradeUIUpdate treats null as the maximum.
    /// </summary>
    private RecycleLevel recycleLevel;
    private RecycleLevel nextRecycleLevel;

    [SerializeField] private Slider sliderBlue;
    [SerializeField] private Slider sliderYellow;
    [SerializeField] private Slider sliderRed;

    [SerializeField] private TextMeshProUGUI softCurrencyBlueText;
    [SerializeField] private TextMeshProUGUI hardCurrencyBlueText;
    [SerializeField] private TextMeshProUGUI softCurrencyYellowText;
    [SerializeField] private TextMeshProUGUI hardCurrencyYellowText;
    [SerializeField] private TextMeshProUGUI softCurrencyRedText;
    [SerializeField] private TextMeshProUGUI hardCurrencyRedText;

    [SerializeField] private TextMeshProUGUI claimBlueText;
    [SerializeField] private TextMeshProUGUI claimYellowText;
    [SerializeField] private TextMeshProUGUI claimRedText;

    [Header("Preview Animation")]
    [SerializeField] public GameObject animatedPreviewParent;
    public Image[] animatedPreviews;
    [SerializeField] private Transform[] endPointsAnimatedPreview;

    [SerializeField] private Transform[] backgroundsRecycleBlock;

    [SerializeField] private GameObject emptyDuplicate;
    [Header("Recycle block")]
    [SerializeField] private Slider sliderValueLeft;
    [SerializeField] private Slider sliderValueRight;
    [SerializeField] private TextMeshProUGUI countDuplicatesTxt;
    [SerializeField] private TextMeshProUGUI generalCountDuplicates;
    /// <summary>
    /// Remaining seconds estimate for the whole queue: queue count times recycleTime, recomputed
    /// whenever the queue is refilled. UpdateEstimatingTimeUI decrements it on every call. Once it
    /// goes below zero, UpdateUI stops the background bounce and the particles.
    /// </summary>
    private int timeSeconds = 0;
    /// <summary>
    /// Number of spare copies found by InitDublicates. CalculateContainers and ButtonDuplicates
    /// read it, so it is only as fresh as the last InitDublicates call.
    /// </summary>
    private int countDuplicates = 0;

    #endregion

    /// <summary>
    /// Looping bounce sequences for the two recycle-block backgrounds. They are null while stopped,
    /// and UpdateUI uses that null check to create them only once.
    /// </summary>
    private Sequence tween0;
    private Sequence tween1;

    /// <summary>
    /// 1 block - 10 seconds
    /// </summary>
    private int recycleTime = 10;

    /// <summary>
    /// Tick counter advanced once per CalculateContainers call. When it equals recycleTime, one
    /// queued item is consumed and the counter restarts. ConfirmYes resets it to zero after a
    /// non-upgrade action.
    /// </summary>
    private int time = 0;
    /// <summary>
    /// Sum of ready blue, yellow and red rewards as of the last CheckClaimButtons call. It is also
    /// shown as the badge text.
    /// </summary>
    private int lastUpdatedNotification = -1;

    [Header("Currency Animation")]
    [Space(10)]

    [SerializeField]
    private GameObject hardCurrencyPrefab;
    [SerializeField]
    private GameObject softCurrencyPrefab;
    [SerializeField]
    private Transform hardCurrencyDestination;
    [SerializeField]
    private Transform softCurrencyDestination;
    /// <summary>
    /// Indexed 0, 1 and 2 by ClaimBlue, ClaimYellow and ClaimRed, so this array and
    /// softCurrencyStartPos need at least three entries.
    /// </summary>
    [SerializeField]
    private Transform[] hardCurrencyStartPos;
    [SerializeField]
    private Transform[] softCurrencyStartPos;

    ///<summary>
    ///Init recucle system.
    ///</summary>
    private void Start()
    {

        // Must exist before anything runs, because CreateRecycleItem and SelectItem read it.
        selectedItems = new List<string>();
        // Runs first because it loads recycleLevel. The timer, UpdateUI and the duplicate button
        // all dereference recycleLevel.storage.
        InitContainers();
        // Calls CalculateContainers once a second for the life of the component; AddTo(this)
        // disposes the subscription with it. RepeatSafe re-subscribes the one-shot timer after
        // each completion.
        Observable.Timer(TimeSpan.FromSeconds(1)).RepeatSafe().Subscribe(_ => CalculateContainers()).AddTo(this);
        btnUpgrade.OnClickAsObservable().Subscribe(_ => UpgradeRequest()).AddTo(this);
        btnConfirmYes.OnClickAsObservable().Subscribe(_ => ConfirmYes()).AddTo(this);
        btnConfirmNo.OnClickAsObservable().Subscribe(_ => ConfirmNo()).AddTo(this);
        btnConfirmOk.OnClickAsObservable().Subscribe(_ => ConfirmOk()).AddTo(this);
        btnBlueClaim.OnClickAsObservable().Subscribe(_ => ClaimBlue()).AddTo(this);
        btnYellowClaim.OnClickAsObservable().Subscribe(_ => ClaimYellow()).AddTo(this);
        btnRedClaim.OnClickAsObservable().Subscribe(_ => ClaimRed()).AddTo(this);

        // Receives lists of item ids to queue, including the list SendDuplicates publishes under
        // this same id. The data must be a List<string>, or the cast throws.
        MessageBroker
            .Default
            .Receive<MessageBase>()
            .Where(msg => msg.id == 1069)
            .Subscribe(msg => ReceiveItems((List<string>)msg.data))
            .AddTo(this);

        // Closes one layer per message. The not-available panel closes first if it is open.
        // Otherwise, with the recycle panel open, the confirm dialog is dismissed through
        // ConfirmNo if present, else the recycle panel itself closes.
        MessageBroker
            .Default
            .Receive<MessageBase>()
            .Where(msg => msg.id == 1081)
            .Subscribe(msg =>
            {
                if (recycleNotAvailablePanel.activeSelf)
                {
                    recycleNotAvailablePanel.SetActive(false);
                }
                else if (recyclePanel.activeSelf)
                {
                    if (confirmPanel.activeSelf)
                    {
                        ConfirmNo();
                    }
                    else
                    {
                        recyclePanel.SetActive(false);
                    }
                }
            })
            .AddTo(this);

        MessageBroker
            .Default
            .Receive<MessageBase>()
            .Where(msg => msg.id == 1096)
            .Subscribe(msg => { recyclePanel.SetActive(true); })
            .AddTo(this);
        // Replaces the seconds-per-item value. It affects later tick comparisons and time
        // estimates, but not the current timeSeconds until it is next recomputed. The data must be
        // boxed as an int.
        MessageBroker
            .Default
            .Receive<MessageBase>()
            .Where(msg => msg.id == 1101)
            .Subscribe(msg => { recycleTime = (int)msg.data; })
            .AddTo(this);

        btnDuplicates.OnClickAsObservable().Subscribe(_ => ButtonDuplicates()).AddTo(this);
        // Each open or close of the panel rebuilds itemList and then recounts duplicates. The
        // order matters, because InitDublicates walks itemList.
        recyclePanel.ObserveEveryValueChanged(x => x.activeSelf).Subscribe(_ =>
        {
            InitItems();
            InitDublicates();
        }).AddTo(this);

        // Example: 4 queued items with recycleTime 10 give a 40-second estimate.
        timeSeconds = MainRoot.Instance.mainModel.queueRecycle.Count * recycleTime;

        // Infinite yoyo loops make the second notification bob and fade between full and half
        // alpha. They are started once here and run even while the object is hidden.
        recycleNotification2.rectTransform.DOAnchorPosY(-5.5f, 0.5f).SetLoops(-1, LoopType.Yoyo);
        recycleNotification2.DOFade(0.5f, 0.5f).SetLoops(-1, LoopType.Yoyo);
        txtRecycleNotification2.DOFade(0.5f, 0.5f).SetLoops(-1, LoopType.Yoyo);
    }

    /// <summary>
    /// Regaining focus replays the seconds elapsed since lastRecycleDate. Items that would have
    /// finished while the app was unfocused are consumed at once.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            InitContainers();
        }
    }

    /// <summary>
    /// Stores the moment the component stopped, so the next InitContainers can measure time away.
    /// DateTime.Now.ToString() is culture-formatted, and InitContainers parses it with
    /// DateTime.Parse, so both must run under the same culture.
    /// </summary>
    private void OnDisable()
    {
        MainRoot.Instance.mainModel.lastRecycleDate = DateTime.Now.ToString();
    }

    /// <summary>
    /// Subscribes every storage view's button to SelectItem. Each lambda captures its own view, so
    /// a click toggles exactly that view's item.
    /// </summary>
    private void InitItemsViews()
    {
        foreach (var view in floorStorageItems)
        {
            view.button.OnClickAsObservable().Subscribe(_ => SelectItem(view));
        }

        foreach (var view in surfaceStorageItems)
        {
            view.button.OnClickAsObservable().Subscribe(_ => SelectItem(view));
        }

        foreach (var view in wallStorageItems)
        {
            view.button.OnClickAsObservable().Subscribe(_ => SelectItem(view));
        }


        foreach (var view in clothesStorageItems)
        {
            view.button.OnClickAsObservable().Subscribe(_ => SelectItem(view));
        }
    }


    /// <summary>
    /// Toggles the view's item id in selectedItems and mirrors the new state on the view's selected
    /// marker. The view must already have its item assigned, or view.item.id throws.
    /// </summary>
    private void SelectItem(StorageItem view)
    {
        if (selectedItems.Contains(view.item.id))
        {
            selectedItems.Remove(view.item.id);
            view.selected.SetActive(false);
        }
        else
        {
            selectedItems.Add(view.item.id);
            view.selected.SetActive(true);
        }
    }

    /// <summary>
    /// Ask to send duplicates to recycle.
    /// </summary>
    private void ButtonDuplicates()
    {
        AkSoundEngine.PostEvent("ButtonUI", this.gameObject);

        // A zero count from the last InitDublicates opens an information-only dialog instead of a
        // confirmation.
        if (countDuplicates != 0)
        {
            // When queue plus duplicates would exceed storage, the prompt names only the free
            // slots. For example, storage 20, queue 15 and 8 duplicates give 23 > 20, so it says
            // "Send 5". ReceiveItems stops enqueueing at capacity, which enforces that number.
            if (countDuplicates + MainRoot.Instance.mainModel.queueRecycle.Count > recycleLevel.storage)
            {
                ConfirmPanelOpen(SendDuplicates, "Send " + (recycleLevel.storage - MainRoot.Instance.mainModel.queueRecycle.Count).ToString() + " duplicates to recycle ? ");
                btnUpgradeText.gameObject.SetActive(false);
                // The confirm sprite is restored here because UpgradeRequest swaps it for an empty
                // image and hides nothing back.
                btnConfirmYes.GetComponent<Image>().sprite = confrimImageBtn;
            }
            else
            {
                btnUpgradeText.gameObject.SetActive(false);
                btnConfirmYes.GetComponent<Image>().sprite = confrimImageBtn;
                ConfirmPanelOpen(SendDuplicates, "Send all your duplicates to recycle ? ");
            }
        }
        else
        {
            ConfirmPanelOpenMessage("You have no duplicates \nto recycle now.");
        }
    }

    private void EmptyDuplicate()
    {

    }

    /// <summary>
    /// Count duplicates.
    /// </summary>
    private void InitDublicates()
    {
        // For each distinct item, every copy beyond the first counts as a duplicate. For example,
        // storage [a, a, a, b] adds a twice and b zero times, giving 2. An empty storage or
        // itemList yields 0.
        List<string> sentItems = new List<string>();
        foreach (var item in itemList)
        {
            int duplicates = MainRoot.Instance.mainModel.itemStorage.FindAll(it => it == item.id).Count;
            for (int i = 0; i < duplicates - 1; i++)
            {
                sentItems.Add(item.id);
            }
        }
        generalCountDuplicates.text = sentItems.Count.ToString();
        countDuplicates = sentItems.Count;
    }

    /// <summary>
    /// Send duplicates to the recucle blocks.
    /// </summary>
    private void SendDuplicates()
    {
        AkSoundEngine.PostEvent("Recycle", this.gameObject);

        // Builds the same spare-copy list as InitDublicates, from the itemList loaded before this
        // call.
        List<string> sentItems = new List<string>();

        foreach (var item in itemList)
        {
            int duplicates = MainRoot.Instance.mainModel.itemStorage.FindAll(it => it == item.id).Count;
            for (int i = 0; i < duplicates - 1; i++)
            {
                sentItems.Add(item.id);
            }
        }

        // Reloads itemList from storage. Storage has not changed yet at this point, so the loop
        // above used the list as it was.
        InitItems();

        // With nothing to send, the empty-duplicate object is shown, but the empty list is still
        // published below.
        if (sentItems.Count < 1)
        {
            emptyDuplicate.SetActive(true);
        }

        // The publish reaches this presenter's own 1069 subscription, which moves the ids into the
        // queue up to capacity and removes one stored copy per queued id.
        MessageBroker.Default.Publish(MessageBase.Create(this, 1069, sentItems));

        // Recounts duplicates so the counter text and countDuplicates reflect whatever
        // ReceiveItems removed.
        InitDublicates();

    }

    /// <summary>
    /// Get full items storage - categoryies and items.
    /// </summary>
    private void InitItems()
    {
        // Collects each distinct stored id once, in storage order, so itemList has one entry per
        // item kind. Each id's collection is looked up to copy its rareness onto the fetched item.
        // An unknown id or collection makes the lookups return values this code dereferences.
        List<String> loadedIds = new List<string>();

        itemList = new List<Item>();
        foreach (var id in MainRoot.Instance.mainModel.itemStorage)
        {
            if (!loadedIds.Contains(id))
            {
                Item item = ServiceXml.Instance.GetItemById(id);
                Collection col = ServiceXml.Instance.GetCollectionById(item.collectionId);
                item.rareness = col.rareness;
                itemList.Add(ServiceXml.Instance.GetItemById(id));
                loadedIds.Add(id);
            }
        }
    }

    /// <summary>
    /// Create item recucle views.
    /// </summary>
    /// <param name="item"></param>
    /// <param name="view"></param>
    private void CreateRecycleItem(Item item, StorageItem view)
    {
        // The rare marker shows only for the exact string "rare". The counter shows all stored
        // copies, for example "X3" for three.
        view.rare.SetActive(item.rareness == "rare");
        view.preview.sprite = ServiceSprites.Instance.GetPreview(item.preview);

        int count = MainRoot.Instance.mainModel.itemStorage.FindAll(q => q == item.id).Count;

        view.counter.text = "X" + count + string.Empty;
        view.name.text = NumberToNiceStringHelperExtension.ToUpperLetterSpace(item.name);

        view.item = item;
        view.selected.SetActive(selectedItems.Contains(item.id));
    }

    /// <summary>
    /// Receive selected items from recucle storage.
    /// </summary>
    /// <param name="items"></param>
    private void ReceiveItems(List<string> items)
    {
        // Queues items in order until the queue reaches recycleLevel.storage; ids beyond that are
        // silently skipped and stay in storage. Each queued id removes one stored copy. The ids
        // list places an id's first occurrence at the front and appends repeats, which sets the
        // order AnimatePreviews uses.
        List<string> ids = new List<string>();
        foreach (var id in items)
        {
            Item item = ServiceXml.Instance.GetItemById(id);
            if (MainRoot.Instance.mainModel.queueRecycle.Count < recycleLevel.storage)
            {
                MainRoot.Instance.mainModel.queueRecycle.Enqueue(item);
                MainRoot.Instance.mainModel.itemStorage.Remove(id);
                if (ids.Contains(id))
                {
                    ids.Add(id);
                }
                else
                {
                    ids.Insert(0, id);
                }
            }
        }

        // Recomputed after queueing so the countdown covers the whole queue. For example, 12 items
        // at 10 seconds give 120.
        timeSeconds = MainRoot.Instance.mainModel.queueRecycle.Count * recycleTime;

        // Quests and achievements advance by the number actually queued, not by the number
        // received.
        QuestManager.Instance.AddQuestValue("recycleitems", ids.Count);
        ServiceAchievementSystem.Instance.UpdateAchievement("achrecycleitems", ids.Count);

        AnimatePreviews(ids);
        UpdateContainersUI();
        UpdateEstimatingTimeUI();
    }

    private void AnimatePreviews(List<string> ids)
    {
        // Stops any running tweens on the five previews and makes them transparent, so a new batch
        // never inherits a half-finished flight.
        foreach (Image img in animatedPreviews)
        {
            DOTween.Kill(img);
            DOTween.Kill(img.rectTransform);
            img.color = new Color(1, 1, 1, 0);
        }

        // Default start slots for five items. These writes index 0–4 unconditionally, so
        // animatedPreviews and endPointsAnimatedPreview must each hold at least five entries.
        animatedPreviews[0].rectTransform.anchoredPosition = new Vector2(-238, 517);
        animatedPreviews[1].rectTransform.anchoredPosition = new Vector2(-151, 517);
        animatedPreviews[2].rectTransform.anchoredPosition = new Vector2(30, 517);
        animatedPreviews[3].rectTransform.anchoredPosition = new Vector2(161, 517);
        animatedPreviews[4].rectTransform.anchoredPosition = new Vector2(251, 517);

        // With one to three items, the used previews shift toward the middle slots: one item uses
        // x = -151, and three use -151, 30 and 161. Four or more keep the defaults.
        switch (ids.Count)
        {
            case 1:
                animatedPreviews[0].rectTransform.anchoredPosition = new Vector2(-151, 517);
                break;
            case 2:
                animatedPreviews[0].rectTransform.anchoredPosition = new Vector2(-151, 517);
                animatedPreviews[1].rectTransform.anchoredPosition = new Vector2(30, 517);
                break;
            case 3:
                animatedPreviews[0].rectTransform.anchoredPosition = new Vector2(-151, 517);
                animatedPreviews[1].rectTransform.anchoredPosition = new Vector2(30, 517);
                animatedPreviews[2].rectTransform.anchoredPosition = new Vector2(161, 517);
                break;
        }

        // The parent stays active after the flights; EndPreviewAnimation is the coroutine that
        // deactivates it after a delay.
        animatedPreviewParent.SetActive(true);

        Vector2 parabPoint = new Vector2(0, 40);

        // Only the first five ids animate. Each preview starts tilted 30° at half scale, fades in
        // while scaling to full size, then rotates to -20° and shrinks to 0.8. In parallel it
        // flies to its endpoint and fades out on arrival.
        if (ids.Count > 0)
        {
            Item item = ServiceXml.Instance.GetItemById(ids[0]);
            animatedPreviews[0].transform.eulerAngles = new Vector3(0, 0, 30);
            animatedPreviews[0].transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            animatedPreviews[0].sprite = ServiceSprites.Instance.GetPreview(item.preview);

            animatedPreviews[0].DOColor(Color.white, 0.21f).SetEase(Ease.OutCubic);
            animatedPreviews[0].transform.DOScale(new Vector3(1, 1, 1), 0.21f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                animatedPreviews[0].transform.DORotate(new Vector3(0, 0, -20), 0.37f).SetEase(Ease.InCubic);
                animatedPreviews[0].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.37f).SetEase(Ease.InCubic);
            }).SetEase(Ease.OutCubic).SetDelay(0.13f);

            // For slot 0, the flight starts after 0.34 s and takes 0.58 s, so the fade-out begins
            // at about 0.92 s and ends near 1.13 s.
            animatedPreviews[0].rectTransform.DOAnchorPos(endPointsAnimatedPreview[0].transform.localPosition, 0.58f).SetEase(Ease.InCubic).OnComplete(() =>
            {
                animatedPreviews[0].DOColor(new Color(1, 1, 1, 0), 0.21f).SetEase(Ease.OutCubic);
            }).SetEase(Ease.InCubic).SetDelay(0.34f);
        }

        if (ids.Count > 1)
        {
            Item item = ServiceXml.Instance.GetItemById(ids[1]);
            animatedPreviews[1].transform.eulerAngles = new Vector3(0, 0, 30);
            animatedPreviews[1].transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            animatedPreviews[1].sprite = ServiceSprites.Instance.GetPreview(item.preview);

            animatedPreviews[1].DOColor(Color.white, 0.21f).SetEase(Ease.OutCubic);
            animatedPreviews[1].transform.DOScale(new Vector3(1, 1, 1), 0.21f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                animatedPreviews[1].transform.DORotate(new Vector3(0, 0, -20), 0.37f).SetEase(Ease.InCubic);
                animatedPreviews[1].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.37f).SetEase(Ease.InCubic);
            }).SetEase(Ease.OutCubic);

            animatedPreviews[1].rectTransform.DOAnchorPos(endPointsAnimatedPreview[1].transform.localPosition, 0.58f).SetEase(Ease.InCubic).OnComplete(() =>
            {
                animatedPreviews[1].DOColor(new Color(1, 1, 1, 0), 0.21f).SetEase(Ease.OutCubic);
            }).SetEase(Ease.InCubic).SetDelay(0.21f);
        }

        if (ids.Count > 2)
        {
            Item item = ServiceXml.Instance.GetItemById(ids[2]);
            animatedPreviews[2].transform.eulerAngles = new Vector3(0, 0, 30);
            animatedPreviews[2].transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            animatedPreviews[2].sprite = ServiceSprites.Instance.GetPreview(item.preview);

            animatedPreviews[2].DOColor(Color.white, 0.21f).SetEase(Ease.OutCubic);
            animatedPreviews[2].transform.DOScale(new Vector3(1, 1, 1), 0.21f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                animatedPreviews[2].transform.DORotate(new Vector3(0, 0, -20), 0.37f).SetEase(Ease.InCubic);
                animatedPreviews[2].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.37f).SetEase(Ease.InCubic);
            }).SetEase(Ease.OutCubic).SetDelay(0.13f);

            animatedPreviews[2].rectTransform.DOAnchorPos(endPointsAnimatedPreview[2].transform.localPosition, 0.58f).SetEase(Ease.InCubic).OnComplete(() =>
            {
                animatedPreviews[2].DOColor(new Color(1, 1, 1, 0), 0.21f).SetEase(Ease.OutCubic);
            }).SetEase(Ease.InCubic).SetDelay(0.34f);
        }

        if (ids.Count > 3)
        {
            Item item = ServiceXml.Instance.GetItemById(ids[3]);
            animatedPreviews[3].transform.eulerAngles = new Vector3(0, 0, 30);
            animatedPreviews[3].transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            animatedPreviews[3].sprite = ServiceSprites.Instance.GetPreview(item.preview);

            animatedPreviews[3].DOColor(Color.white, 0.21f).SetEase(Ease.OutCubic);
            animatedPreviews[3].transform.DOScale(new Vector3(1, 1, 1), 0.21f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                animatedPreviews[3].transform.DORotate(new Vector3(0, 0, -20), 0.37f).SetEase(Ease.InCubic);
                animatedPreviews[3].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.37f).SetEase(Ease.InCubic);
            }).SetEase(Ease.OutCubic).SetDelay(0.04f);

            animatedPreviews[3].rectTransform.DOAnchorPos(endPointsAnimatedPreview[3].transform.localPosition, 0.58f).SetEase(Ease.InCubic).OnComplete(() =>
            {
                animatedPreviews[3].DOColor(new Color(1, 1, 1, 0), 0.21f).SetEase(Ease.OutCubic);
            }).SetEase(Ease.InCubic).SetDelay(0.214f);
        }
        if (ids.Count > 4)
        {
            Item item = ServiceXml.Instance.GetItemById(ids[4]);
            animatedPreviews[4].transform.eulerAngles = new Vector3(0, 0, 30);
            animatedPreviews[4].transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            animatedPreviews[4].sprite = ServiceSprites.Instance.GetPreview(item.preview);

            animatedPreviews[4].DOColor(Color.white, 0.21f).SetEase(Ease.OutCubic);
            animatedPreviews[4].transform.DOScale(new Vector3(1, 1, 1), 0.21f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                animatedPreviews[4].transform.DORotate(new Vector3(0, 0, -20), 0.37f).SetEase(Ease.InCubic);
                animatedPreviews[4].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.37f).SetEase(Ease.InCubic);
            }).SetEase(Ease.OutCubic).SetDelay(0.21f);

            animatedPreviews[4].rectTransform.DOAnchorPos(endPointsAnimatedPreview[4].transform.localPosition, 0.58f).SetEase(Ease.InCubic).OnComplete(() =>
            {
                animatedPreviews[4].DOColor(new Color(1, 1, 1, 0), 0.21f).SetEase(Ease.OutCubic);
            }).SetEase(Ease.InCubic).SetDelay(0.42f);
        }
    }

    /// <summary>
    /// Waits the given number of seconds, then hides the preview parent.
    /// </summary>
    private IEnumerator EndPreviewAnimation(float time)
    {
        yield return new WaitForSeconds(time);
        animatedPreviewParent.SetActive(false);
    }

    /// <summary>
    /// Add a value to a containers.
    /// </summary>
    private void CalculateContainers()
    {
        // With a non-empty queue, the first item is consumed on the 11th tick, because time starts
        // at 0 and must reach recycleTime. Later items are consumed every 10 ticks, since the
        // reset to 0 is followed by the increment to 1.
        if (MainRoot.Instance.mainModel.queueRecycle.Count > 0)
        {
            if (time == recycleTime)
            {
                Item item = MainRoot.Instance.mainModel.queueRecycle.Dequeue();
                // The price is split across the three containers. For example, a price of 100 adds
                // 20 blue, 10 yellow and 5 red.
                MainRoot.Instance.mainModel.blueContainer += item.price / 5;
                MainRoot.Instance.mainModel.yellowContainer += item.price / 10;
                MainRoot.Instance.mainModel.redContainer += item.price / 20;
                time = 0;
            }

            time++;
            // The pulsing hint is hidden while anything is recycling.
            recycleNotification2.gameObject.SetActive(false);
        }
        else if (countDuplicates > 0 && MainRoot.Instance.mainModel.level > 5)
        {
            // An empty queue with spare duplicates and player level above 5 shows the pulsing hint
            // and hides the badge.
            recycleNotification2.gameObject.SetActive(true);
            recycleNotification.SetActive(false);

        }
        UpdateUI();
    }

    /// <summary>
    /// Updates the UI.
    /// </summary>
    private void UpdateUI()
    {
        // Each call reaches UpdateEstimatingTimeUI, which decrements timeSeconds. Once the
        // estimate runs out and goes negative, the else branch stops the animations until a refill
        // resets timeSeconds.
        if (timeSeconds >= 0)
        {
            UpdateContainersUI();
            CheckClaimButtons();
            UpdateEstimatingTimeUI();

            if (!blueParticle.activeSelf)
                blueParticle.SetActive(true);
            if (!yellowParticle.activeSelf)
                yellowParticle.SetActive(true);
            if (!redParticle.activeSelf)
                redParticle.SetActive(true);

            // The null check keeps the bouncing sequences from being rebuilt every second. Each
            // sequence bobs one background block by a few units and loops forever in yoyo mode.
            if (tween0 == null)
            {
                tween0 = DOTween.Sequence();
                tween1 = DOTween.Sequence();
                tween0.Append(backgroundsRecycleBlock[0].DOLocalMoveY(backgroundsRecycleBlock[0].localPosition.y + 6, 0.21f).OnComplete(() => backgroundsRecycleBlock[0].DOLocalMoveY(backgroundsRecycleBlock[0].localPosition.y - 21, 0.12f)).SetEase(Ease.InCubic)
                  .OnComplete(() => backgroundsRecycleBlock[0].DOLocalMoveY(backgroundsRecycleBlock[0].localPosition.y + 20, 0.13f)).SetEase(Ease.OutCubic)
                  .OnComplete(() => backgroundsRecycleBlock[0].DOLocalMoveY(backgroundsRecycleBlock[0].localPosition.y - 5, 0.21f)).SetEase(Ease.InCubic).SetEase(Ease.OutCubic)).SetLoops(-1, LoopType.Yoyo);
                tween1.Append(backgroundsRecycleBlock[1].DOLocalMoveY(backgroundsRecycleBlock[1].localPosition.y + 6, 0.21f).OnComplete(() => backgroundsRecycleBlock[1].DOLocalMoveY(backgroundsRecycleBlock[1].localPosition.y - 21, 0.12f)).SetEase(Ease.InCubic)
                    .OnComplete(() => backgroundsRecycleBlock[1].DOLocalMoveY(backgroundsRecycleBlock[1].localPosition.y + 20, 0.13f)).SetEase(Ease.OutCubic)
                    .OnComplete(() => backgroundsRecycleBlock[1].DOLocalMoveY(backgroundsRecycleBlock[1].localPosition.y - 5, 0.21f)).SetEase(Ease.InCubic).SetEase(Ease.OutCubic)).SetLoops(-1, LoopType.Yoyo);
            }
        }
        else
        {
            // Both sequences are killed and nulled, so the next non-negative estimate recreates
            // them. The particles are hidden.
            tween0.Kill();
            tween0 = null;
            tween1.Kill();
            tween1 = null;
            blueParticle.SetActive(false);
            yellowParticle.SetActive(false);
            redParticle.SetActive(false);
        }

        // Shows queue fill against capacity, for example "7 / 20".
        countDuplicatesTxt.text = MainRoot.Instance.mainModel.queueRecycle.Count.ToString() + " / " + recycleLevel.storage;

        // Stamping every tick means a later focus-regain replay only covers the gap since the last
        // tick, not time already processed live.
        MainRoot.Instance.mainModel.lastRecycleDate = DateTime.Now.ToString();
    }

    /// <summary>
    /// Init containers when loogin.
    /// </summary>
    private void InitContainers()
    {
        // The elapsed seconds since lastRecycleDate are capped at the time needed to empty the
        // queue. This local time hides the tick-counter field, which stays unchanged.
        int tempTime = (int)(DateTime.Now - DateTime.Parse(MainRoot.Instance.mainModel.lastRecycleDate)).TotalSeconds;
        int time = tempTime > MainRoot.Instance.mainModel.queueRecycle.Count * recycleTime ? MainRoot.Instance.mainModel.queueRecycle.Count * recycleTime : tempTime;
        // One item is consumed per full recycleTime elapsed. For example, 5 queued items at 10
        // seconds with 37 seconds away give 3 items; 1000 seconds away is capped at 50 and gives
        // all 5.
        for (int i = 0; i < time / recycleTime; i++)
        {
            Item item = MainRoot.Instance.mainModel.queueRecycle.Dequeue();
            MainRoot.Instance.mainModel.blueContainer += item.price / 5;
            MainRoot.Instance.mainModel.yellowContainer += item.price / 10;
            MainRoot.Instance.mainModel.redContainer += item.price / 20;
        }
        // Levels load only after the replay loop, which reads no level data. nextRecycleLevel
        // comes from greenContainerLevel + 1.
        recycleLevel = ServiceXml.Instance.GetRecycleLevel(MainRoot.Instance.mainModel.greenContainerLevel);
        nextRecycleLevel = ServiceXml.Instance.GetRecycleLevel(MainRoot.Instance.mainModel.greenContainerLevel + 1);
        // The estimate is rebuilt from what remains in the queue after the replay.
        timeSeconds = MainRoot.Instance.mainModel.queueRecycle.Count * recycleTime;
        UpdateContainersUI();
        UpgradeUIUpdate();
        UpdateEstimatingTimeUI();
        CheckClaimButtons();
        UpdateUI();
    }

    /// <summary>
    /// Send upgrade request.
    /// </summary>
    private void UpgradeRequest()
    {
        AkSoundEngine.PostEvent("ButtonUI", this.gameObject);

        // The dialog shows both capacities, and the price goes on the Yes button with sprite 3 in
        // front of it. The empty button image lets that price text show, and ButtonDuplicates and
        // the failure path restore the normal image.
        ConfirmPanelOpen(UpgradeRecycle, "Upgrade recycle capacity \nfrom " + recycleLevel.storage + " to " + nextRecycleLevel.storage + "?");
        btnUpgradeText.text = "<sprite=3>" + nextRecycleLevel.price;
        btnUpgradeText.gameObject.SetActive(true);

        btnConfirmYes.GetComponent<Image>().sprite = emptyImageBtn;
    }

    /// <summary>
    /// Upgrade recycle.
    /// </summary>
    private void UpgradeRecycle()
    {
        // Hard currency is checked again at confirm time, since the balance may have changed after
        // the dialog opened.
        if (MainRoot.Instance.mainModel.hardCurrency >= nextRecycleLevel.price)
        {
            AkSoundEngine.PostEvent("RecycleUpgrade", this.gameObject);

            // Hard currency is paid, the stored level advances and the in-memory levels shift. The
            // next level is then fetched by recycleLevel.level + 1; a null result hides the button
            // in UpgradeUIUpdate.
            MainRoot.Instance.mainModel.hardCurrency -= nextRecycleLevel.price;
            MainRoot.Instance.mainModel.greenContainerLevel++;
            recycleLevel = nextRecycleLevel;
            nextRecycleLevel = ServiceXml.Instance.GetRecycleLevel(recycleLevel.level + 1);
            UpgradeUIUpdate();
            UpdateContainersUI();
            MessageBroker.Default.Publish(MessageBase.Create(this, 1016, null));
            // The analytics calls run after the shift, so recycleLevel.price here is the price
            // just paid.
            ServiceFirebaseAnalytics.Instance.LogRecycleUpgrade(recycleLevel.level);
            ServiceGameAnalytics.Instance.LogRecycleUpgrade(recycleLevel.level);
            ServiceFirebaseAnalytics.Instance.LogSpendHardCurrency("recycle_upgrade", recycleLevel.price);
            Fabric.Crashlytics.Crashlytics.Log("recycle_upgrade " + recycleLevel.level);
        }
        else
        {
            // The failure path switches the dialog to information mode, which hides Yes and No
            // until ConfirmOk restores them.
            ConfirmPanelOpenMessage("Not enough <sprite=3>!");
            btnUpgradeText.gameObject.SetActive(false);
            btnConfirmYes.GetComponent<Image>().sprite = confrimImageBtn;
        }
    }

    /// <summary>
    /// Update upgrade button state. If it's max destroy button.
    /// </summary>
    private void UpgradeUIUpdate()
    {
        // A null next level means the maximum is reached, so the button text reads "Max" and the
        // button itself is hidden.
        if (nextRecycleLevel != null)
        {
            txtUpgrade.text = "<sprite=3>" + nextRecycleLevel.price;
        }
        else
        {
            txtUpgrade.text = "Max";
            btnUpgrade.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Updates the containers ui.
    /// </summary>
    private void UpdateContainersUI()
    {
        // Both queue sliders use capacity as their maximum and the queue count as their value.
        sliderValueLeft.maxValue = recycleLevel.storage;
        sliderValueLeft.value = MainRoot.Instance.mainModel.queueRecycle.Count;

        sliderValueRight.maxValue = recycleLevel.storage;
        sliderValueRight.value = MainRoot.Instance.mainModel.queueRecycle.Count;

        txtGreen.text = MainRoot.Instance.mainModel.queueRecycle.Count + "/" + recycleLevel.storage;

        // The colour sliders show progress toward the next 1000. For example, a blue container of
        // 1530 shows 530.
        sliderBlue.value = MainRoot.Instance.mainModel.blueContainer % 1000;
        sliderYellow.value = MainRoot.Instance.mainModel.yellowContainer % 1000;
        sliderRed.value = MainRoot.Instance.mainModel.redContainer % 1000;

        // A phase turns on above 500 and the third phase above 800. For example, 850 activates
        // both.
        if (!blueSecondPhase.activeSelf && MainRoot.Instance.mainModel.blueContainer % 1000 > 500)
        {
            blueSecondPhase.SetActive(true);
        }
        if (!yellowSecondPhase.activeSelf && MainRoot.Instance.mainModel.yellowContainer % 1000 > 500)
        {
            yellowSecondPhase.SetActive(true);
        }
        if (!redSecondPhase.activeSelf && MainRoot.Instance.mainModel.redContainer % 1000 > 500)
        {
            redSecondPhase.SetActive(true);
        }

        if (!blueThirdPhase.activeSelf && MainRoot.Instance.mainModel.blueContainer % 1000 > 800)
        {
            blueThirdPhase.SetActive(true);
        }
        if (!yellowThirdPhase.activeSelf && MainRoot.Instance.mainModel.yellowContainer % 1000 > 800)
        {
            yellowThirdPhase.SetActive(true);
        }
        if (!redThirdPhase.activeSelf && MainRoot.Instance.mainModel.redContainer % 1000 > 800)
        {
            redThirdPhase.SetActive(true);
        }


        // Phases turn off only strictly below their threshold, so a value of exactly 500 or 800
        // keeps whatever state is already set.
        if (blueSecondPhase.activeSelf && MainRoot.Instance.mainModel.blueContainer % 1000 < 500)
        {
            blueSecondPhase.SetActive(false);
        }

        if (yellowSecondPhase.activeSelf && MainRoot.Instance.mainModel.yellowContainer % 1000 < 500)
        {
            yellowSecondPhase.SetActive(false);
        }
        if (redSecondPhase.activeSelf && MainRoot.Instance.mainModel.redContainer % 1000 < 500)
        {
            redSecondPhase.SetActive(false);
        }


        if (blueThirdPhase.activeSelf && MainRoot.Instance.mainModel.blueContainer % 1000 < 800)
        {
            blueThirdPhase.SetActive(false);
        }

        if (yellowThirdPhase.activeSelf && MainRoot.Instance.mainModel.yellowContainer % 1000 < 800)
        {
            yellowThirdPhase.SetActive(false);
        }
        if (redThirdPhase.activeSelf && MainRoot.Instance.mainModel.redContainer % 1000 < 800)
        {
            redThirdPhase.SetActive(false);
        }
    }

    /// <summary>
    /// Update estimating time to ui.
    /// </summary>
    private void UpdateEstimatingTimeUI()
    {
        // Post-decrement: the current value is shown, then one second is subtracted, so every call
        // to this method shortens the estimate.
        txtEstimatingTime.text = TimeString(timeSeconds--);
    }

    /// <summary>
    /// Check claim buttons to show or hide.
    /// </summary>
    private void CheckClaimButtons()
    {
        // Only one 1000-point chunk converts per colour per call, and only when strictly above
        // 1000. For example, 2500 needs two calls, leaving 500; exactly 1000 waits for more
        // points.
        if (MainRoot.Instance.mainModel.blueContainer > 1000)
        {
            MainRoot.Instance.mainModel.blueContainer -= 1000;

            RecycleReward blueRew = ServiceXml.Instance.GetRecycleReward("blue");
            // UnityEngine.Random.Range with ints excludes its maximum, so the +1 makes softMax and
            // hardMax reachable. Rewards from several chunks accumulate until claimed.
            int blueSoftReward = UnityEngine.Random.Range(blueRew.softMin, blueRew.softMax + 1);
            int blueHardReward = UnityEngine.Random.Range(blueRew.hardMin, blueRew.hardMax + 1);

            MainRoot.Instance.mainModel.currencyHardBlueContainer += blueHardReward;
            MainRoot.Instance.mainModel.currencySoftBlueContainer += blueSoftReward;

            MainRoot.Instance.mainModel.countReadyRecycleBlue++;
        }
        if (MainRoot.Instance.mainModel.yellowContainer > 1000)
        {
            MainRoot.Instance.mainModel.yellowContainer -= 1000;

            RecycleReward yelloRew = ServiceXml.Instance.GetRecycleReward("yellow");
            int yellowSoftReward = UnityEngine.Random.Range(yelloRew.softMin, yelloRew.softMax + 1);
            int yellowHardReward = UnityEngine.Random.Range(yelloRew.hardMin, yelloRew.hardMax + 1);

            MainRoot.Instance.mainModel.currencyHardYellowContainer += yellowHardReward;
            MainRoot.Instance.mainModel.currencySoftYellowContainer += yellowSoftReward;

            MainRoot.Instance.mainModel.countReadyRecycleYellow++;
        }
        if (MainRoot.Instance.mainModel.redContainer > 1000)
        {
            MainRoot.Instance.mainModel.redContainer -= 1000;
            RecycleReward redRew = ServiceXml.Instance.GetRecycleReward("red");
            int redSoftReward = UnityEngine.Random.Range(redRew.softMin, redRew.softMax + 1);
            int redHardReward = UnityEngine.Random.Range(redRew.hardMin, redRew.hardMax + 1);

            MainRoot.Instance.mainModel.currencyHardRedContainer += redHardReward;
            MainRoot.Instance.mainModel.currencySoftRedContainer += redSoftReward;

            MainRoot.Instance.mainModel.countReadyRecycleRed++;
        }
        // With a reward ready, the claim label moves up 26.2 units to make room for the currency
        // line. Otherwise the label is centred and the line hidden.
        if (MainRoot.Instance.mainModel.countReadyRecycleBlue > 0)
        {
            softCurrencyBlueText.gameObject.SetActive(true);
            claimBlueText.transform.localPosition = new Vector3(0, 26.2f, 0);
            softCurrencyBlueText.text = "<sprite=0>" + MainRoot.Instance.mainModel.currencySoftBlueContainer + " <sprite=1>" + MainRoot.Instance.mainModel.currencyHardBlueContainer;
        }
        else
        {
            claimBlueText.transform.localPosition = new Vector3(0, 0, 0);
            softCurrencyBlueText.gameObject.SetActive(false);
        }
        if (MainRoot.Instance.mainModel.countReadyRecycleYellow > 0)
        {
            claimYellowText.transform.localPosition = new Vector3(0, 26.2f, 0);
            softCurrencyYellowText.gameObject.SetActive(true);
            softCurrencyYellowText.text = "<sprite=0>" + MainRoot.Instance.mainModel.currencySoftYellowContainer + " <sprite=1>" + MainRoot.Instance.mainModel.currencyHardYellowContainer;
        }
        else
        {
            claimYellowText.transform.localPosition = new Vector3(0, 0, 0);
            softCurrencyYellowText.gameObject.SetActive(false);
        }
        if (MainRoot.Instance.mainModel.countReadyRecycleRed > 0)
        {
            claimRedText.transform.localPosition = new Vector3(0, 26.2f, 0);
            softCurrencyRedText.gameObject.SetActive(true);
            softCurrencyRedText.text = "<sprite=0>" + MainRoot.Instance.mainModel.currencySoftRedContainer + " <sprite=1>" + MainRoot.Instance.mainModel.currencyHardRedContainer;
        }
        else
        {
            claimRedText.transform.localPosition = new Vector3(0, 0, 0);
            softCurrencyRedText.gameObject.SetActive(false);
        }
        // A claim button is clickable only while at least one reward of its colour is waiting.
        btnBlueClaim.interactable = MainRoot.Instance.mainModel.countReadyRecycleBlue > 0;
        btnYellowClaim.interactable = MainRoot.Instance.mainModel.countReadyRecycleYellow > 0;
        btnRedClaim.interactable = MainRoot.Instance.mainModel.countReadyRecycleRed > 0;

        blueSmall.SetActive(MainRoot.Instance.mainModel.countReadyRecycleBlue > 0);
        yellowSmall.SetActive(MainRoot.Instance.mainModel.countReadyRecycleYellow > 0);
        redSmall.SetActive(MainRoot.Instance.mainModel.countReadyRecycleRed > 0);

        txtNotificationBlue.text = "x" + MainRoot.Instance.mainModel.countReadyRecycleBlue;
        txtNotificationYellow.text = "x" + MainRoot.Instance.mainModel.countReadyRecycleYellow;
        txtNotificationRed.text = "x" + MainRoot.Instance.mainModel.countReadyRecycleRed;

        // The badge total sums all three colours. For example, 2 blue and 1 red give 3.
        lastUpdatedNotification = MainRoot.Instance.mainModel.countReadyRecycleBlue + MainRoot.Instance.mainModel.countReadyRecycleYellow + MainRoot.Instance.mainModel.countReadyRecycleRed;
        recycleNotification.SetActive(lastUpdatedNotification > 0 && !recycleNotification2.gameObject.activeSelf);
        txtRecycleNotification.text = lastUpdatedNotification.ToString();
    }

    /// <summary>
    /// Claim blue container.
    /// </summary>
    private void ClaimBlue()
    {
        if (MainRoot.Instance.mainModel.countReadyRecycleBlue > 0)
        {
            // The amounts are captured before zeroing so the analytics below log what was actually
            // paid.
            var earnedSoft = MainRoot.Instance.mainModel.currencySoftBlueContainer;
            var earnedHard = MainRoot.Instance.mainModel.currencyHardBlueContainer;
            // The soft and hard totals are paid, and then the ready count and stored amounts are
            // reset. CheckClaimButtons then hides the currency line and disables the button.
            MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(MainRoot.Instance.mainModel.currencySoftBlueContainer);
            MainRoot.Instance.mainModel.hardCurrency += MainRoot.Instance.mainModel.currencyHardBlueContainer;
            MainRoot.Instance.mainModel.countReadyRecycleBlue = 0;
            MainRoot.Instance.mainModel.currencyHardBlueContainer = 0;
            MainRoot.Instance.mainModel.currencySoftBlueContainer = 0;


            CheckClaimButtons();
            UpdateContainersUI();

            MessageBroker.Default.Publish(MessageBase.Create(this, 1016, null));
            MessageBroker.Default.Publish(MessageBase.Create(this, 1095, true));
            // The pre-increment stores the new claim total on the model and passes it to the
            // game-analytics logger.
            ServiceGameAnalytics.Instance.LogClaimedRecycleReward(++MainRoot.Instance.mainModel.claimedRecycleRewards);

            AkSoundEngine.PostEvent("ClaimRecycle", this.gameObject);

            // The coins start from this colour's slot 0 and fly to the soft and hard currency
            // counters.
            StartCoroutine(FlySoftCurrency(softCurrencyPrefab, softCurrencyStartPos[0], new Vector3(-softCurrencyBlueText.GetComponent<RectTransform>().sizeDelta.x / 4, 0, 0), softCurrencyDestination));
            StartCoroutine(FlyHardCurrency(hardCurrencyPrefab, hardCurrencyStartPos[0], new Vector3(softCurrencyBlueText.GetComponent<RectTransform>().sizeDelta.x / 4, 0, 0), hardCurrencyDestination));

            ServiceFirebaseAnalytics.Instance.LogRecycleReward(MainRoot.Instance.mainModel.claimedRecycleRewards);
            ServiceFirebaseAnalytics.Instance.LogEarnHardCurrency("recycle_reward", earnedHard);
            ServiceFirebaseAnalytics.Instance.LogEarnSoftCurrency("recycle_reward", earnedSoft);
            Fabric.Crashlytics.Crashlytics.Log("recycle_reward first");
            AkSoundEngine.PostEvent("ClaimRecycle", this.gameObject);
        }
    }

    /// <summary>
    /// Claim yellow container.
    /// </summary>
    private void ClaimYellow()
    {
        // Pays out the yellow rewards through the same steps as ClaimBlue, using slot 1 for the
        // coin animation.
        if (MainRoot.Instance.mainModel.countReadyRecycleYellow > 0)
        {
            var earnedSoft = MainRoot.Instance.mainModel.currencySoftYellowContainer;
            var earnedHard = MainRoot.Instance.mainModel.currencyHardYellowContainer;
            MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(MainRoot.Instance.mainModel.currencySoftYellowContainer);
            MainRoot.Instance.mainModel.hardCurrency += MainRoot.Instance.mainModel.currencyHardYellowContainer;
            MainRoot.Instance.mainModel.countReadyRecycleYellow = 0;
            MainRoot.Instance.mainModel.currencyHardYellowContainer = 0;
            MainRoot.Instance.mainModel.currencySoftYellowContainer = 0;

            CheckClaimButtons();
            UpdateContainersUI();
            MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(MainRoot.Instance.mainModel.currencySoftYellowContainer);
            MessageBroker.Default.Publish(MessageBase.Create(this, 1016, null));
            MessageBroker.Default.Publish(MessageBase.Create(this, 1095, true));
            ServiceGameAnalytics.Instance.LogClaimedRecycleReward(++MainRoot.Instance.mainModel.claimedRecycleRewards);
            AkSoundEngine.PostEvent("ClaimRecycle", this.gameObject);

            StartCoroutine(FlySoftCurrency(softCurrencyPrefab, softCurrencyStartPos[1], new Vector3(-softCurrencyYellowText.GetComponent<RectTransform>().sizeDelta.x / 4, 0, 0), softCurrencyDestination));
            StartCoroutine(FlyHardCurrency(hardCurrencyPrefab, hardCurrencyStartPos[1], new Vector3(softCurrencyYellowText.GetComponent<RectTransform>().sizeDelta.x / 4, 0, 0), hardCurrencyDestination));

            ServiceFirebaseAnalytics.Instance.LogRecycleReward(MainRoot.Instance.mainModel.claimedRecycleRewards);
            ServiceFirebaseAnalytics.Instance.LogEarnHardCurrency("recycle_reward", earnedHard);
            ServiceFirebaseAnalytics.Instance.LogEarnSoftCurrency("recycle_reward", earnedSoft);
            Fabric.Crashlytics.Crashlytics.Log("recycle_reward second");
        }
    }

    /// <summary>
    /// Claim red container.
    /// </summary>
    private void ClaimRed()
    {
        // Pays out the red rewards through the same steps as ClaimBlue, using slot 2 for the coin
        // animation.
        if (MainRoot.Instance.mainModel.countReadyRecycleRed > 0)
        {
            var earnedSoft = MainRoot.Instance.mainModel.currencySoftRedContainer;
            var earnedHard = MainRoot.Instance.mainModel.currencyHardRedContainer;
            MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(MainRoot.Instance.mainModel.currencySoftRedContainer);
            MainRoot.Instance.mainModel.hardCurrency += MainRoot.Instance.mainModel.currencyHardRedContainer;
            MainRoot.Instance.mainModel.countReadyRecycleRed = 0;
            MainRoot.Instance.mainModel.currencyHardRedContainer = 0;
            MainRoot.Instance.mainModel.currencySoftRedContainer = 0;
            CheckClaimButtons();
            UpdateContainersUI();
            MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(MainRoot.Instance.mainModel.currencySoftRedContainer);

            MessageBroker.Default.Publish(MessageBase.Create(this, 1016, null));
            MessageBroker.Default.Publish(MessageBase.Create(this, 1095, true));
            ServiceGameAnalytics.Instance.LogClaimedRecycleReward(++MainRoot.Instance.mainModel.claimedRecycleRewards);
            AkSoundEngine.PostEvent("ClaimRecycle", this.gameObject);

            StartCoroutine(FlySoftCurrency(softCurrencyPrefab, softCurrencyStartPos[2], new Vector3(-softCurrencyRedText.GetComponent<RectTransform>().sizeDelta.x / 4, 0, 0), softCurrencyDestination));
            StartCoroutine(FlyHardCurrency(hardCurrencyPrefab, hardCurrencyStartPos[2], new Vector3(softCurrencyRedText.GetComponent<RectTransform>().sizeDelta.x / 4, 0, 0), hardCurrencyDestination));

            ServiceFirebaseAnalytics.Instance.LogRecycleReward(MainRoot.Instance.mainModel.claimedRecycleRewards);
            ServiceFirebaseAnalytics.Instance.LogEarnHardCurrency("recycle_reward", earnedHard);
            ServiceFirebaseAnalytics.Instance.LogEarnSoftCurrency("recycle_reward", earnedSoft);
            Fabric.Crashlytics.Crashlytics.Log("recycle_reward third");
        }
    }

    private IEnumerator FlySoftCurrency(GameObject currency, Transform parent, Vector3 startPos, Transform endPos)
    {
        List<GameObject> coins = new List<GameObject>();

        // Spawns three transparent coins at 0.4 scale under the start transform's parent, offset
        // slightly left and down. The list holds them for the final cleanup.
        for (int i = 0; i < 3; i++)
        {
            GameObject flyingCoin = Instantiate(currency, parent.parent);
            flyingCoin.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            flyingCoin.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
            flyingCoin.transform.position = new Vector3(parent.position.x - 5, parent.position.y - 4, 0);
            coins.Add(flyingCoin);
        }

        // The coins launch in order 2, 1, 0 after 0.04, 0.17 and 0.25 seconds. Each coin pops up,
        // and when its fade-in ends it flies to endPos and fades out near arrival.
        yield return new WaitForSeconds(0.04f);
        coins[2].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.OutCubic);
        coins[2].transform.DOMove(new Vector3(coins[2].transform.position.x + 20, coins[2].transform.position.y + 55, coins[2].transform.position.z), 0.17f).SetEase(Ease.OutCubic);
        coins[2].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            coins[2].transform.DOMove(endPos.position, 0.57f).SetEase(Ease.InCubic);
            coins[2].GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), 0.06f).SetDelay(0.54f).SetEase(Ease.OutCubic);
            coins[2].transform.DOScale(new Vector3(1f, 1, 1), 0.4f).SetEase(Ease.InCubic);
            coins[2].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f).SetDelay(0.4f).SetEase(Ease.OutCubic);
            coins[2].transform.DORotate(new Vector3(0, 0, 35), 0.54f);
        });

        yield return new WaitForSeconds(0.13f);
        coins[1].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.OutCubic);
        coins[1].transform.DOMove(new Vector3(coins[1].transform.position.x + 25, coins[1].transform.position.y + 45, coins[1].transform.position.z), 0.17f).SetEase(Ease.OutCubic);
        coins[1].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            coins[1].transform.DOMove(endPos.position, 0.57f).SetEase(Ease.InCubic);
            coins[1].GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), 0.06f).SetDelay(0.54f).SetEase(Ease.OutCubic);
            coins[1].transform.DOScale(new Vector3(1f, 1, 1), 0.4f).SetEase(Ease.InCubic);
            coins[1].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f).SetDelay(0.4f).SetEase(Ease.OutCubic);
            coins[1].transform.DORotate(new Vector3(0, 0, 35), 0.54f);
        });

        yield return new WaitForSeconds(0.08f);
        coins[0].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.OutCubic);
        coins[0].transform.DOMove(new Vector3(coins[0].transform.position.x - 19, coins[0].transform.position.y + 35, coins[0].transform.position.z), 0.17f).SetEase(Ease.OutCubic);
        coins[0].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            coins[0].transform.DOMove(endPos.position, 0.57f).SetEase(Ease.InCubic);
            coins[0].GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), 0.06f).SetDelay(0.54f).SetEase(Ease.OutCubic);
            coins[0].transform.DOScale(new Vector3(1f, 1, 1), 0.4f).SetEase(Ease.InCubic);
            coins[0].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f).SetDelay(0.4f).SetEase(Ease.OutCubic);
            coins[0].transform.DORotate(new Vector3(0, 0, 35), 0.54f);
        });

        // The last coin reaches the target at about 1.02 s, and destruction comes at 1.25 s. This
        // leaves time for the flight to finish before the objects are removed.
        yield return new WaitForSeconds(1.0f);
        foreach (GameObject coin in coins)
        {
            Destroy(coin);
        }
        coins.Clear();
    }

    private IEnumerator FlyHardCurrency(GameObject currency, Transform parent, Vector3 startPos, Transform endPos)
    {
        List<GameObject> coins = new List<GameObject>();

        for (int i = 0; i < 3; i++)
        {
            GameObject flyingCoin = Instantiate(currency, parent.parent);
            flyingCoin.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            flyingCoin.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
            flyingCoin.transform.position = new Vector3(parent.position.x + 5, parent.position.y - 4, 0);
            coins.Add(flyingCoin);
        }

        // Same pattern as FlySoftCurrency, but the coins start slightly right, launch at 0, 0.08
        // and 0.25 seconds, and spin while flying.
        coins[2].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.OutCubic);
        coins[2].transform.DOMove(new Vector3(coins[2].transform.position.x + 20, coins[2].transform.position.y + 55, coins[2].transform.position.z), 0.17f).SetEase(Ease.OutCubic);
        coins[2].transform.DORotate(new Vector3(0, 0, -15), 0.54f).SetEase(Ease.OutCubic);
        coins[2].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            coins[2].transform.DOMove(endPos.position, 0.57f).SetEase(Ease.InCubic);
            coins[2].GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), 0.06f).SetDelay(0.54f).SetEase(Ease.OutCubic);
            coins[2].transform.DOScale(new Vector3(1f, 1, 1), 0.4f).SetEase(Ease.InCubic);
            coins[2].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f).SetDelay(0.4f).SetEase(Ease.OutCubic);
            coins[2].transform.DORotate(new Vector3(0, 0, 30), 0.54f).SetEase(Ease.OutCubic);
        });

        yield return new WaitForSeconds(0.08f);
        coins[1].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.OutCubic);
        coins[1].transform.DOMove(new Vector3(coins[1].transform.position.x - 15, coins[1].transform.position.y + 45, coins[1].transform.position.z), 0.17f).SetEase(Ease.OutCubic);
        coins[1].transform.DORotate(new Vector3(0, 0, 10), 0.54f).SetEase(Ease.OutCubic);
        coins[1].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            coins[1].transform.DOMove(endPos.position, 0.57f).SetEase(Ease.InCubic);
            coins[1].GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), 0.06f).SetDelay(0.54f).SetEase(Ease.OutCubic);
            coins[1].transform.DOScale(new Vector3(1f, 1, 1), 0.4f).SetEase(Ease.InCubic);
            coins[1].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f).SetDelay(0.4f).SetEase(Ease.OutCubic);
            coins[1].transform.DORotate(new Vector3(0, 0, 0), 0.54f).SetEase(Ease.OutCubic);
        });

        yield return new WaitForSeconds(0.17f);
        coins[0].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.OutCubic);
        coins[0].transform.DOMove(new Vector3(coins[0].transform.position.x - 19, coins[0].transform.position.y + 40, coins[0].transform.position.z), 0.17f).SetEase(Ease.OutCubic);
        coins[0].transform.DORotate(new Vector3(0, 0, -15), 0.54f).SetEase(Ease.OutCubic);
        coins[0].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            coins[0].transform.DOMove(endPos.position, 0.57f).SetEase(Ease.InCubic);
            coins[0].GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), 0.06f).SetDelay(0.54f).SetEase(Ease.OutCubic);
            coins[0].transform.DOScale(new Vector3(1f, 1, 1), 0.4f).SetEase(Ease.InCubic);
            coins[0].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f).SetDelay(0.4f).SetEase(Ease.OutCubic);
            coins[0].transform.DORotate(new Vector3(0, 0, 30), 0.54f).SetEase(Ease.OutCubic);
        });

        // Coins are destroyed 1.25 s after launch began.
        yield return new WaitForSeconds(1.0f);
        foreach (GameObject coin in coins)
        {
            Destroy(coin);
        }
        coins.Clear();
    }

    /// <summary>
    /// Sets the pending action and shows the dialog without touching button visibility. An
    /// information-mode dialog must have been closed with ConfirmOk first so Yes and No are visible
    /// again.
    /// </summary>
    private void ConfirmPanelOpen(Action action, string message)
    {
        confirmAction = action;
        txtConfirmMessage.text = message;
        confirmPanel.SetActive(true);
    }

    /// <summary>
    /// Information mode: only the Ok button is shown, and confirmAction is left untouched until Ok
    /// clears it.
    /// </summary>
    private void ConfirmPanelOpenMessage(string message)
    {
        txtConfirmMessage.text = message;
        confirmPanel.SetActive(true);
        btnConfirmYes.gameObject.SetActive(false);
        btnConfirmNo.gameObject.SetActive(false);
        btnConfirmOk.gameObject.SetActive(true);
    }

    private void ConfirmYes()
    {
        AkSoundEngine.PostEvent("ButtonUI", this.gameObject);

        // The dialog closes when the next level is affordable or the pending action is
        // SendDuplicates; && binds before ||. A failed upgrade keeps it open so UpgradeRecycle can
        // switch it to the "Not enough" message.
        if (nextRecycleLevel != null && MainRoot.Instance.mainModel.hardCurrency >= nextRecycleLevel.price || confirmAction == SendDuplicates)
        {
            confirmPanel.SetActive(false);
        }
        if (confirmAction != null)
        {
            confirmAction();

            // After a duplicate send, the estimate is rebuilt from the refilled queue and the tick
            // counter restarts. An upgrade leaves both alone.
            if (confirmAction != UpgradeRecycle)
            {
                timeSeconds = MainRoot.Instance.mainModel.queueRecycle.Count * recycleTime;
                time = 0;
            }
        }
        confirmAction = null;
    }

    /// <summary>
    /// Closes the dialog and drops the pending action, so a later Yes cannot run it.
    /// </summary>
    private void ConfirmNo()
    {
        AkSoundEngine.PostEvent("ButtonUI", this.gameObject);
        confirmPanel.SetActive(false);
        confirmAction = null;
    }

    /// <summary>
    /// Restores Yes and No for the next ConfirmPanelOpen and hides Ok again.
    /// </summary>
    private void ConfirmOk()
    {
        AkSoundEngine.PostEvent("ButtonUI", this.gameObject);
        confirmPanel.SetActive(false);
        btnConfirmYes.gameObject.SetActive(true);
        btnConfirmNo.gameObject.SetActive(true);
        btnConfirmOk.gameObject.SetActive(false);
        confirmAction = null;
    }
    /// <summary>
    /// Creat a string with a timer in a long format.
    /// </summary>
    /// <param name="time">Time as a long.</param>
    /// <returns>Time as a string.</returns>
    private string TimeString(long time)
    {
        string timeString = string.Empty;
        // Only minutes and seconds are formatted, with minutes taken modulo an hour. For example,
        // 3725 gives hours 1, minutes 2 and seconds 5, shown as 02:05.
        long hours = time / 3600;
        long minutes = (time % 3600) / 60;
        long seconds = time % 60;

        timeString = string.Format("{0:00}:{1:00}", minutes, seconds);
        return timeString;
    }
}

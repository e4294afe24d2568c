/*
 * Runs the storage screen and its customize pages, where the player browses furniture rewards from
 * claimed collections and house defaults, then long-presses one to start placing it in the room.
 * Open, close, back and collection-bought events arrive on the UniRx MessageBroker and are handled
 * from Awake. Start then wires the item views, builds rewardList and draws the limit label and
 * badges. rewardList is the shared state: the floor, onplain and wall grids each filter it, and
 * UpdateNotifications counts its never-placed items and republishes that count. Removing a placed
 * item edits the saved room data in mainModel and then redraws everything that depends on it.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Firebase.Analytics;
using Fabric.Crashlytics;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// RewardPressed looks up a GraphicRaycaster and an EventSystem on this same GameObject, so both
/// components must sit here alongside this one.
/// </summary>
public class PresenterStorageNew : MonoBehaviour
{
    /// <summary>
    /// countLimitText shows "placed / allowed" for the room, and backgroundLimit switches between
    /// the blue and red sprites depending on whether that limit has been reached.
    /// </summary>
    [Header("Customize Limit")]
    [SerializeField] private TextMeshProUGUI countLimitText;
    [SerializeField] private Sprite blueBackgroundLimit;
    [SerializeField] private Sprite redBackgroundLimit;
    [SerializeField] private Image backgroundLimit;

    /// <summary>
    /// Popup flashed over a pressed item when the room limit is already reached; its background and
    /// text are faded to transparent by tweens and the popup then hides itself.
    /// </summary>
    [SerializeField] private TextMeshProUGUI countLimitTextExceeding;
    [SerializeField] private GameObject ExceedingLimitPopup;
    [SerializeField] private Image backgroundNotification;
    [SerializeField] private TextMeshProUGUI textNotification;



    /// <summary>
    /// Shown after a long press: the soft and hard reward of the chosen item, with rewardPlacement
    /// visible only for an item never placed before.
    /// </summary>
    [Header("Reward Placement")]
    [SerializeField] private TextMeshProUGUI textSoftCurrency;
    [SerializeField] private TextMeshProUGUI textHardCurrency;
    [SerializeField] private GameObject rewardPlacement;

    /// <summary>
    /// Set in StartPlacingToRoom to the chosen reward's soft and hard reward values; being static,
    /// other code can read them while the placement is under way.
    /// </summary>
    public static int softCurrency;
    public static int hardCurrency;
    
    
    /// <summary>
    /// panel is the whole screen; mainPanel, customizePanel and collectionsPanel are its views, and
    /// the handlers switch between them so that one view is shown at a time.
    /// </summary>
    public GameObject panel;
    public GameObject mainPanel;
    public GameObject customizePanel;
    public GameObject collectionsPanel;
    public Button btnClosePanel;
    public Button btnClosePanelCus;
    public Button btnClosePanelCol;
    public Button btnCustomize;
    public Button btnCollections;
    public Button btnCustomizeBack;
    public Button btnCollectionsBack;
    public RectTransform customizeScroll;

    /// <summary>
    /// customizeNotification is toggled by the never-placed count; the two texts show that count
    /// and collectionUpdates.
    /// </summary>
    public GameObject customizeNotification;
    public GameObject collectionsNotification;
    
    public TextMeshProUGUI txtCustomizeNotification;
    public TextMeshProUGUI txtCollectionsNotification;

    /// <summary>
    /// Generic yes/no dialog; the pending action waits in confirmAction until the player answers.
    /// </summary>
    [Header("Confirm")]
    public GameObject confirmPanel;
    public Button btnConfirmYes;
    public Button btnConfirmNo;
    public TextMeshProUGUI txtConfirmMessage;

    /// <summary>
    /// Fifteen-slot grid for floor rewards. The paging code indexes slots 0 to 14, so this array
    /// needs at least 15 entries; the surface and wall arrays follow the same rule.
    /// </summary>
    [Header("Customize")]
    public RewardItem[] floorCustItems;
    public Button btnCustFloorNext;
    public Button btnCustFloorPrevious;
    public Button btnCustFloorFirst;
    public Button btnCustFloorLast;
    public TextMeshProUGUI txtCustFloorPage;
    /// <summary>
    /// 1-based page number; reset to 1 by InitRewards and CloseStorage.
    /// </summary>
    private int currentCustFloorPage = 1;
    
    
    /// <summary>
    /// Same paging layout as the floor grid, for rewards whose location_name is "onplain".
    /// </summary>
    public RewardItem[] surfaceCustItems;
    public Button btnCustSurfNext;
    public Button btnCustSurfPrevious;
    public Button btnCustSurfFirst;
    public Button btnCustSurfLast;
    public TextMeshProUGUI txtCustSurfPage;
    private int currentCustSurfacePage = 1;
    
    /// <summary>
    /// Same paging layout again, for rewards whose location_name is "wall".
    /// </summary>
    public RewardItem[] wallCustItems;
    public Button btnCustWallNext;
    public Button btnCustWallPrevious;
    public Button btnCustWallFirst;
    public Button btnCustWallLast;
    public TextMeshProUGUI txtCustWallPage;
    private int currentCustWallPage = 1;
    


    /// <summary>
    /// Rebuilt by InitRewards and read by the paging and badge code, so it must exist before
    /// UpdateNotifications or any render runs.
    /// </summary>
    private List<Reward> rewardList;
    /// <summary>
    /// Set by ConfirmPanelOpen, invoked only by ConfirmYes, and cleared by both answers.
    /// </summary>
    private Action confirmAction;
    /// <summary>
    /// collectionUpdates comes from message 1071 and is only shown as text. customizeUpdates holds
    /// the number of newly bought placeable rewards from message 1079 and is zeroed when the
    /// customize view opens.
    /// </summary>
    private int collectionUpdates;
    private int customizeUpdates;
    /// <summary>
    /// Ids of placeable rewards from collections bought since the customize view was last opened;
    /// it grows with each 1079 message and is replaced by an empty list in OpenCustomizePanel.
    /// </summary>
    private List<string> newRewards = new List<string>();
    /// <summary>
    /// Hold timer: while lastRewardItem is set, Update adds each frame's time here until the 0.3 s
    /// hold completes.
    /// </summary>
    private float timePressed;
    private RewardItem lastRewardItem;
    /// <summary>
    /// Fetched from this GameObject on each press made at the limit and used only to find where to
    /// show the popup.
    /// </summary>
    GraphicRaycaster m_Raycaster;
    PointerEventData m_PointerEventData;
    EventSystem m_EventSystem;

    /// <summary>
    /// Only button and message handlers are wired here; data setup waits for Start. AddTo ties
    /// every subscription to this component, so they end when it is destroyed.
    /// </summary>
    private void Awake()
    {
        // Message 1071 carries the collections badge count as an int in data; any other type would
        // make the cast throw.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == 1071).Subscribe(msg =>
        {
            collectionUpdates = (int)msg.data;
            UpdateNotifications();
        }).AddTo(this);

        // 1006 only shows the panel, while 1091 closes it with the full reset done by
        // CloseStorage.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == 1006).Subscribe(msg =>
        {
            OpenStorage();
            UpdateNotifications();
        }).AddTo(this);

        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == 1091).Subscribe(msg =>
        {
            CloseStorage();
            UpdateNotifications();
        }).AddTo(this);

        // 1079 may carry a bought Collection. Only its floor, onplain and wall rewards count
        // toward the customize badge, and rewardList is rebuilt so the new rewards appear in the
        // grids.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == 1079).Subscribe(msg =>
        {

            if (msg.data != null)
            {
                //new collection has been bought
                Collection col = (Collection)msg.data;
                foreach (var item in col.rewardId)
                {
                    Reward rew = ServiceXml.Instance.GetReward(item);
                    if (rew.location_name == "floor" || rew.location_name == "onplain" || rew.location_name == "wall")
                    {
                        newRewards.Add(item);
                    }
                }
                // The count is cumulative: two purchases of three placeable rewards each leave
                // customizeUpdates at 6 until OpenCustomizePanel resets it.
                customizeUpdates = newRewards.Count;
                UpdateNotifications();
                InitRewards();
            }
            // Runs even when data is null. Invoke finds the method by its string name, so renaming
            // UpdateNotifications would silently stop this delayed refresh.
            Invoke("UpdateNotifications",0.1f);
        }).AddTo(this);
        
        // 1081 works as a back step, and only while the panel is open. It first dismisses the
        // confirm dialog, then returns from a sub-view to the main view, and closes the storage
        // only from the main view.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == 1081).Subscribe(msg =>
        {
            if (panel.activeSelf)
            {
                if (confirmPanel.activeSelf)
                {
                    ConfirmNo();
                }
                else
                {
                    if (!mainPanel.activeSelf)
                    {
                        mainPanel.SetActive(true);
                        customizePanel.SetActive(false);
                        collectionsPanel.SetActive(false);
                    }
                    else
                    {
                        CloseStorage();
                    }
                }
            }
        }).AddTo(this);

        // The main close button plays no sound, unlike the two sub-view close buttons below.
        btnClosePanel.OnClickAsObservable().Subscribe(_ => CloseStorage()).AddTo(this);
        btnClosePanelCus.OnClickAsObservable().Subscribe(_ =>
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            CloseStorage();
        }).AddTo(this);
        btnClosePanelCol.OnClickAsObservable().Subscribe(_ =>
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            CloseStorage();
        }).AddTo(this);
        btnCustomize.OnClickAsObservable().Subscribe(_ => OpenCustomizePanel()).AddTo(this);
        btnCustomizeBack.OnClickAsObservable().Subscribe(_ => CloseCustomizePanel()).AddTo(this);
        btnCollections.OnClickAsObservable().Subscribe(_ => OpenCollectionsPanel()).AddTo(this);
        btnCollectionsBack.OnClickAsObservable().Subscribe(_ => CloseCollectionsPanel()).AddTo(this);

        //customize
        btnCustFloorNext.OnClickAsObservable().Subscribe(_ => NextCustFloorPage()).AddTo(this);
        // Next and Previous have no bounds checks of their own; the Check*Buttons methods keep the
        // page in range by disabling those buttons on the last and first pages.
        btnCustFloorPrevious.OnClickAsObservable().Subscribe(_ => PreviousCustFloorPage()).AddTo(this);
        btnCustFloorFirst.OnClickAsObservable().Subscribe(_ => FirstCustFloorPage()).AddTo(this);
        btnCustFloorLast.OnClickAsObservable().Subscribe(_ => LastCustFloorPage()).AddTo(this);
        
        btnCustSurfNext.OnClickAsObservable().Subscribe(_ => NextCustSurfacePage()).AddTo(this);
        btnCustSurfPrevious.OnClickAsObservable().Subscribe(_ => PreviousCustSurfacePage()).AddTo(this);
        btnCustSurfLast.OnClickAsObservable().Subscribe(_ => LastCustSurfacePage()).AddTo(this);
        btnCustSurfFirst.OnClickAsObservable().Subscribe(_ => FirstCustSurfacePage()).AddTo(this);
        
        btnCustWallNext.OnClickAsObservable().Subscribe(_ => NextCustWallPage()).AddTo(this);
        btnCustWallPrevious.OnClickAsObservable().Subscribe(_ => PreviousCustWallPage()).AddTo(this);
        btnCustWallFirst.OnClickAsObservable().Subscribe(_ => FirstCustWallPage()).AddTo(this);
        btnCustWallLast.OnClickAsObservable().Subscribe(_ => LastCustWallPage()).AddTo(this);

        //confirm
        btnConfirmYes.OnClickAsObservable().Subscribe(_ => ConfirmYes()).AddTo(this);
        btnConfirmNo.OnClickAsObservable().Subscribe(_ => ConfirmNo()).AddTo(this);
    }

    /// <summary>
    /// Order matters. InitItemsViews must attach the EventTriggers before InitRewards renders,
    /// because CreateReward enables or disables view.trigger. rewardList must exist before
    /// UpdateNotifications reads it.
    /// </summary>
    private void Start()
    {
        InitItemsViews();
        InitRewards();
        InitializeCustomizeLimit();
        UpdateNotifications();

    }
    
    /// <summary>
    /// Index currentNumberHouse + 1 picks the limit for the current house, so house 0 reads
    /// custimizeLimitItems[1]. The background turns red only when the count equals the limit
    /// exactly: 12 / 12 is red, while 11 / 12 stays blue.
    /// </summary>
    private void InitializeCustomizeLimit()
    {
        countLimitText.text = MainRoot.Instance.mainModel.currentCountItemsRoom + " / " + MainRoot.Instance.mainModel.custimizeLimitItems[MainRoot.Instance.mainModel.currentNumberHouse + 1];
        if (MainRoot.Instance.mainModel.currentCountItemsRoom ==
                    MainRoot.Instance.mainModel.custimizeLimitItems[MainRoot.Instance.mainModel.currentNumberHouse + 1])
        {
            backgroundLimit.sprite = redBackgroundLimit;
        }
        else
        {
            backgroundLimit.sprite = blueBackgroundLimit;
        }
    }
    
    /// <summary>
    /// Writes the same "count / limit" text as the main label, but to the popup's label; the
    /// background sprite is not changed.
    /// </summary>
    private void InitializeCustomizeLimitExceeding()
    {
        countLimitTextExceeding.text = MainRoot.Instance.mainModel.currentCountItemsRoom + " / " + MainRoot.Instance.mainModel.custimizeLimitItems[MainRoot.Instance.mainModel.currentNumberHouse + 1];
    }

    /// <summary>
    /// The three loops are identical apart from the array. Each view gets its delete handler and a
    /// new EventTrigger, stored in view.trigger so CreateReward can switch long press off for
    /// placed items. Calling this method again would add a second trigger and duplicate every
    /// handler.
    /// </summary>
    private void InitItemsViews()
    {
        //customize
        foreach (var view in floorCustItems)
        {
            // The lambda reads view.reward at click time, so it removes whatever reward the slot
            // is showing then, not the one it held at setup.
            view.deleteButton.OnClickAsObservable().Subscribe(_ => RemoveFromRoom(view.reward)).AddTo(this);
            EventTrigger trigger = view.button.gameObject.AddComponent<EventTrigger>();
            view.trigger = trigger;

            //press
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            // PointerDown starts the hold; PointerUp and PointerExit both cancel it, so sliding
            // the pointer off the item resets the fill.
            entry.callback.AddListener(delegate (BaseEventData e) { RewardPressed(view); });
            trigger.triggers.Add(entry);

            //unpress
            EventTrigger.Entry entryUp = new EventTrigger.Entry();
            entryUp.eventID = EventTriggerType.PointerUp;
            entryUp.callback.AddListener(delegate (BaseEventData e) { RewardUnpressed(view); });
            trigger.triggers.Add(entryUp);
            
            EventTrigger.Entry entryMouse = new EventTrigger.Entry();
            entryMouse.eventID = EventTriggerType.PointerExit;
            entryMouse.callback.AddListener(delegate (BaseEventData e) { RewardUnpressed(view); });
            trigger.triggers.Add(entryMouse);
        }
        
        
        foreach (var view in surfaceCustItems)
        {
            view.deleteButton.OnClickAsObservable().Subscribe(_ => RemoveFromRoom(view.reward)).AddTo(this);
            EventTrigger trigger = view.button.gameObject.AddComponent<EventTrigger>();
            view.trigger = trigger;

            //press
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback.AddListener(delegate (BaseEventData e) { RewardPressed(view); });
            trigger.triggers.Add(entry);

            //unpress
            EventTrigger.Entry entryUp = new EventTrigger.Entry();
            entryUp.eventID = EventTriggerType.PointerUp;
            entryUp.callback.AddListener(delegate (BaseEventData e) { RewardUnpressed(view); });
            trigger.triggers.Add(entryUp);
            
            EventTrigger.Entry entryMouse = new EventTrigger.Entry();
            entryMouse.eventID = EventTriggerType.PointerExit;
            entryMouse.callback.AddListener(delegate (BaseEventData e) { RewardUnpressed(view); });
            trigger.triggers.Add(entryMouse);
        }
        
        
        foreach (var view in wallCustItems)
        {
            view.deleteButton.OnClickAsObservable().Subscribe(_ => RemoveFromRoom(view.reward)).AddTo(this);
            EventTrigger trigger = view.button.gameObject.AddComponent<EventTrigger>();
            view.trigger = trigger;

            //press
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback.AddListener(delegate (BaseEventData e) { RewardPressed(view); });
            trigger.triggers.Add(entry);

            //unpress
            EventTrigger.Entry entryUp = new EventTrigger.Entry();
            entryUp.eventID = EventTriggerType.PointerUp;
            entryUp.callback.AddListener(delegate (BaseEventData e) { RewardUnpressed(view); });
            trigger.triggers.Add(entryUp);
            
            EventTrigger.Entry entryMouse = new EventTrigger.Entry();
            entryMouse.eventID = EventTriggerType.PointerExit;
            entryMouse.callback.AddListener(delegate (BaseEventData e) { RewardUnpressed(view); });
            trigger.triggers.Add(entryMouse);
        }
    }

    /// <summary>
    /// Counts rewards in rewardList placed on floor, onplain or wall whose id is not yet in
    /// werePlacedRewards; a reward listed twice counts twice. Example: five defaults with two
    /// already placed gives 3. The count drives the customize badge and is published as message
    /// 1083 with the int as data.
    /// </summary>
    private void UpdateNotifications()
    {
        int customizeUpds = 0;
        foreach (var item in rewardList)
        {
            if (item.location_name == "floor" || item.location_name == "onplain" || item.location_name == "wall")
            {
                if (!MainRoot.Instance.mainModel.werePlacedRewards.Contains(item.id))
                {
                    customizeUpds++;
                }
            }
        }
        
        
        customizeNotification.SetActive(customizeUpds > 0);
        // collectionUpdates only sets the badge text here; the visibility of
        // collectionsNotification is not changed by this method.
        txtCollectionsNotification.text = collectionUpdates.ToString();
        txtCustomizeNotification.text = customizeUpds.ToString();

        MessageBroker.Default.Publish(MessageBase.Create(this, 1083, customizeUpds));
    }

    /// <summary>
    /// Drives the long press. The fill grows linearly over 0.3 s, so after 0.15 s fillAmount is
    /// 0.5. Once past 0.3 s StartPlacingToRoom runs, and its call to RewardUnpressed clears
    /// lastRewardItem, so each hold starts placing only once.
    /// </summary>
    private void Update()
    {
        if (lastRewardItem != null)
        {
            timePressed += Time.deltaTime;
            lastRewardItem.fill.fillAmount = timePressed / 0.3f;

            if (timePressed > 0.3f)
            {
                StartPlacingToRoom(lastRewardItem.reward);
            }
        }
    }

    /// <summary>
    /// Removes a placed reward and the items on it from the room. Message 1075 goes out first with
    /// the reward. Items found on the holder are then dropped from saveReward and from the room
    /// count, followed by the reward's own save entry and finally the holder object.
    /// </summary>
    private void RemoveFromRoom(Reward r)
    {
        MessageBroker.Default.Publish(MessageBase.Create(this, 1075, r));
        GameObject holder = RewardPresenter.ReturnHolder(r.prefab);
        //subtract items count total
       
      
        if (holder != null && holder.transform.childCount > 0)
        {
            // Children tagged "HasPlane" hold further items; each of their children on layer 15 is
            // treated as a placed item whose save entry has the same name. Example: one such child
            // holding two items lowers currentCountItemsRoom by 2 here and by 1 more below, 3 in
            // all.
            for (int i = 0; i < holder.transform.childCount; i++)
            {
                if (holder.transform.GetChild(i).tag == "HasPlane")
                {
                    for (int j = 0; j < holder.transform.GetChild(i).childCount; j++)
                    {
                        if (holder.transform.GetChild(i).GetChild(j).gameObject.layer == 15)
                        {
                            // If no entry has a matching name, Find returns null and the Remove
                            // call below removes nothing.
                            SaveReward sr = MainRoot.Instance.mainModel.saveReward.Find(x => x.GetName == holder.transform.GetChild(i).GetChild(j).name);

                            
               
                            MainRoot.Instance.mainModel.saveReward.Remove(sr);
                            
                            MainRoot.Instance.mainModel.currentCountItemsRoom--;


                        }
                    }
                }
            }
        }

        // The reward's own save entry is keyed by its id. Only when that entry exists are the
        // holder registration dropped and MainRoot told about the removal.
        SaveReward saveR = MainRoot.Instance.mainModel.saveReward.Find(x => x.GetName == r.id);
        if (saveR != null)
        {
            MainRoot.Instance.mainModel.saveReward.Remove(saveR);
            RewardPresenter.RemoveHolder(saveR.GetName);
            MainRoot.Instance.RewardRemoved();
            
            Crashlytics.Log("reward_removed from_storage");
        }
        Destroy(holder);
        // Redraws the grids so this slot hides its delete button and re-enables long press, since
        // its save entry is now gone.
        UpdateCustItems();
        
        // Decrement for the removed reward itself, made whether or not a save entry was found.
        MainRoot.Instance.mainModel.currentCountItemsRoom--;
        InitializeCustomizeLimit();
        UpdateNotifications();
    }

    /// <summary>
    /// Fetches the reward from ServiceXml by id, so the values shown and published come from that
    /// lookup. It cancels the hold, closes the storage, publishes 1073 with the reward, sets
    /// RewardPresenter.isLongTap and stops camera movement.
    /// </summary>
    private void StartPlacingToRoom(Reward r)
    {
        Reward reward = ServiceXml.Instance.GetReward(r.id);
        // Must run before anything else here; otherwise lastRewardItem stays set and Update would
        // call this method again on every following frame.
        RewardUnpressed(lastRewardItem);

        CloseStorage();
        MessageBroker.Default.Publish(MessageBase.Create(this, 1073, reward));
        RewardPresenter.isLongTap = true;
        CameraMotor.isMoveCamera = false;




        textSoftCurrency.text = reward.softreward.ToString();
        textHardCurrency.text = reward.hardreward.ToString();
        softCurrency = reward.softreward;
        hardCurrency = reward.hardreward;
        // The reward panel is shown only for a reward never placed before; an id already in
        // werePlacedRewards hides it.
        if (!MainRoot.Instance.mainModel.werePlacedRewards.Contains(reward.id))
        {
            rewardPlacement.SetActive(true);
        }
        else
        {
            rewardPlacement.SetActive(false);
        }

        UpdateNotifications();
    }

    /// <summary>
    /// Under the limit, this only records the item so Update can start the hold. At the limit, for
    /// example 12 of 12, no hold starts; the popup appears above what the pointer is over and fades
    /// out.
    /// </summary>
    private void RewardPressed(RewardItem rewardItem)
    {
        if (MainRoot.Instance.mainModel.currentCountItemsRoom < MainRoot.Instance.mainModel.custimizeLimitItems[MainRoot.Instance.mainModel.currentNumberHouse + 1])
        {
            lastRewardItem = rewardItem;
        }
        else
        {
            // DOTween.Clear kills every running tween, including any earlier fade of this popup,
            // which is why both colors are reset to opaque white before the new fade starts.
            DOTween.Clear();
            backgroundNotification.color = Color.white;
            textNotification.color = Color.white;
            m_Raycaster = GetComponent<GraphicRaycaster>();
            m_EventSystem = GetComponent<EventSystem>();
            m_PointerEventData = new PointerEventData(m_EventSystem);
            m_PointerEventData.position = Input.mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            // The popup is placed 20 units above the second entry in results, so the raycast at
            // the mouse position must hit at least two graphics.
            m_Raycaster.Raycast(m_PointerEventData, results);
            ExceedingLimitPopup.gameObject.SetActive(true);

            ExceedingLimitPopup.gameObject.transform.position = new Vector3(results[1].gameObject.transform.position.x,
                results[1].gameObject.transform.position.y + 20,
                results[1].gameObject.transform.position.z);
            
            // The popup rises 50 local units over 1 s while background and text fade to
            // transparent after a 0.2 s delay; the background tween's completion hides the popup.
            ExceedingLimitPopup.gameObject.transform.DOLocalMoveY(ExceedingLimitPopup.gameObject.transform.localPosition.y + 50, 1);
            backgroundNotification.DOColor(new Color(1, 1, 1, 0), 1).SetDelay(0.2f).OnComplete(delegate
            {
                ExceedingLimitPopup.SetActive(false);
            });
            textNotification.DOColor(new Color(1, 1, 1, 0), 1).SetDelay(0.2f);
            InitializeCustomizeLimitExceeding();
        }
    }

    /// <summary>
    /// Resets the hold timer and the fill. PointerUp, PointerExit and a completed hold all end
    /// here.
    /// </summary>
    private void RewardUnpressed(RewardItem rewardItem)
    {
        timePressed = 0;
        lastRewardItem = null;
        rewardItem.fill.fillAmount = 0;
    }

    /// <summary>
    /// Full close: it returns to the main view, resets all three pages to 1 and the scroll
    /// position, hides the panel and sets roomState to nothing. The grids are not redrawn here;
    /// OpenCustomizePanel redraws them on the next visit.
    /// </summary>
    private void CloseStorage()
    {
        mainPanel.SetActive(true);
        customizePanel.SetActive(false);
        collectionsPanel.SetActive(false);

        currentCustFloorPage = 1;
        currentCustSurfacePage = 1;
        currentCustWallPage = 1;
        customizeScroll.anchoredPosition = Vector2.zero;
        
        panel.SetActive(false);
        ServiceShareData.roomState = RoomState.nothing;
    }

    /// <summary>
    /// Hides the panel only, leaving views, pages and room state as they are, unlike CloseStorage.
    /// </summary>
    private void HideStorage()
    {
        panel.SetActive(false);;
    }

    private void OpenStorage()
    {
        panel.SetActive(true);
    }

    /// <summary>
    /// Opening customize redraws all three grids and clears the newly bought list and count, which
    /// is where that new-items state is consumed.
    /// </summary>
    private void OpenCustomizePanel()
    {
        AkSoundEngine.PostEvent("ButtonUI", gameObject);
        mainPanel.SetActive(false);
        customizePanel.SetActive(true);
        UpdateCustItems();
        newRewards = new List<string>();
        customizeUpdates = 0;
        UpdateNotifications();
        InitializeCustomizeLimit();
        FirebaseAnalytics.SetCurrentScreen("Customize", MainRoot.Instance.GetCurrentSceneName());
        Crashlytics.Log("panel_opened customize");
    }

    /// <summary>
    /// Opening and closing the sub-views also report the screen name to Firebase Analytics and
    /// write a Crashlytics log line.
    /// </summary>
    private void OpenCollectionsPanel()
    {
        AkSoundEngine.PostEvent("ButtonUI", gameObject);
        mainPanel.SetActive(false);
        collectionsPanel.SetActive(true);
        FirebaseAnalytics.SetCurrentScreen("Collections", MainRoot.Instance.GetCurrentSceneName());
        Crashlytics.Log("panel_opened collections");
    }

    private void CloseCustomizePanel()
    {
        AkSoundEngine.PostEvent("ButtonUI", gameObject);
        mainPanel.SetActive(true);
        customizePanel.SetActive(false);
        FirebaseAnalytics.SetCurrentScreen("Storage", MainRoot.Instance.GetCurrentSceneName());
        Crashlytics.Log("panel_opened storage");
    }

    private void CloseCollectionsPanel()
    {
        AkSoundEngine.PostEvent("ButtonUI", gameObject);
        mainPanel.SetActive(true);
        collectionsPanel.SetActive(false);
        FirebaseAnalytics.SetCurrentScreen("Storage", MainRoot.Instance.GetCurrentSceneName());
        Crashlytics.Log("panel_opened storage");
    }

    /// <summary>
    /// Rebuilds rewardList from scratch: each reward of every claimed collection, stamped with that
    /// collection's rareness, followed by the house defaults. Ids that resolve to null are skipped,
    /// and a reward listed by two claimed collections appears twice. Pages reset to 1 before the
    /// grids are redrawn.
    /// </summary>
    private void InitRewards()
    {
        rewardList = new List<Reward>();
        
        foreach (var claimedCollection in MainRoot.Instance.mainModel.collectionClaimed)
        {
            Collection col = ServiceXml.Instance.GetCollectionById(claimedCollection);    
            foreach (var reward in col.rewardId)
            {
                Reward r = ServiceXml.Instance.GetReward(reward);
                if (r != null)
                {
                    // CreateReward shows the rare marker only when this value equals "rare".
                    r.rareness = col.rareness;
                    rewardList.Add(r);
                }
            }
        }

        SetDefaultItems();

        currentCustFloorPage = 1;
        currentCustSurfacePage = 1;
        currentCustWallPage = 1;
        
        CheckCustFloorButtons();
        RenderCustFloorPageItems();
        
        CheckCustSurfaceButtons();
        RenderCustSurfacePageItems();

        CheckCustWallButtons();
        RenderCustWallPageItems();
        
        UpdateNotifications();
    }

    /// <summary>
    /// The defaults are cumulative: each house level lists every item of the lower levels plus its
    /// own. House 0 adds 5 rewards, house 2 adds 13 and house 4 adds 24. Any other
    /// currentNumberHouse adds none.
    /// </summary>
    private void SetDefaultItems()
    {
        switch (MainRoot.Instance.mainModel.currentNumberHouse)
        {
            case 0:
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_refrigerator"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_trashbin"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_shelf1"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_shelf2"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_shelf3"));
                break;
            case 1:
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_refrigerator"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_trashbin"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_shelf1"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_shelf2"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_shelf3"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D1_bookshelf1"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D1_bookshelf2"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D1_refrigerator"));
                break;
            case 2:
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_refrigerator"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_trashbin"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_shelf1"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_shelf2"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_shelf3"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D1_bookshelf1"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D1_bookshelf2"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D1_refrigerator"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D2_bookshelf1"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D2_bookshelf2"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D2_bookshelf3"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D2_refrigerator"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D2_shelf1"));
                break;
            case 3:
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_refrigerator"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_trashbin"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_shelf1"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_shelf2"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_shelf3"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D1_bookshelf1"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D1_bookshelf2"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D1_refrigerator"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D2_bookshelf1"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D2_bookshelf2"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D2_bookshelf3"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D2_shelf1"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D2_refrigerator"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D3_bookshelf1"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D3_bookshelf2"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D3_trashbin"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D3_refrigerator"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D3_washingmachine"));
                break;
            case 4:
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_refrigerator"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_trashbin"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_shelf1"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_shelf2"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D0_shelf3"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D1_bookshelf1"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D1_bookshelf2"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D1_refrigerator"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D2_bookshelf1"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D2_bookshelf2"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D2_bookshelf3"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D2_refrigerator"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D2_shelf1"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D3_bookshelf1"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D3_bookshelf2"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D3_trashbin"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D3_refrigerator"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D3_washingmachine"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D4_bookshelf1"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D4_bookshelf3"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D4_bookshelf4"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D4_piano"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D4_pianostool"));
                rewardList.Add(ServiceXml.Instance.GetReward("room_D4_refrigerator"));
                break;
        }
    }

    /// <summary>
    /// Redraws all three grids at their current pages and refreshes the badges; page numbers are
    /// not reset here.
    /// </summary>
    private void UpdateCustItems()
    {
        CheckCustFloorButtons();
        RenderCustFloorPageItems();
        
        CheckCustSurfaceButtons();
        RenderCustSurfacePageItems();

        CheckCustWallButtons();
        RenderCustWallPageItems();
        UpdateNotifications();
    }

    /// <summary>
    /// Binds one slot to a reward. The notification dot shows while the id is not in
    /// werePlacedRewards. A reward with a save entry is already in the room, so long press is off
    /// and the delete button shows, except for the two listed ids. Without a save entry, delete is
    /// hidden and long press is on.
    /// </summary>
    private void CreateReward(Reward reward, RewardItem view)
    {
        view.rare.SetActive(reward.rareness == "rare");
        view.preview.sprite = ServiceSprites.Instance.GetPreview(reward.preview);
        view.reward = reward;
        SaveReward sr = MainRoot.Instance.mainModel.saveReward.Find(q => q.GetName == reward.id);
        view.notification.SetActive(!MainRoot.Instance.mainModel.werePlacedRewards.Contains(reward.id));
        
        if (sr != null)
        {
            view.trigger.enabled = false;
            view.deleteButton.gameObject.SetActive(reward.id != "items_retrogames_arcade" && reward.id != "items_casino_slots");
        }
        else if (sr == null)
        {
            view.deleteButton.gameObject.SetActive(false);
            view.trigger.enabled = true;
        }
    }

    /// <summary>
    /// Shows up to 15 rewards of the current page. The start index is (page-1)*15, and the end is
    /// page*15, or start plus Count % 15 on a partly filled last page. Example: 20 floor rewards on
    /// page 2 run i = 15..19, filling slots 0..4 and hiding slots 5..14.
    /// </summary>
    private void RenderCustFloorPageItems()
    {
        List<Reward> floorRewards = rewardList.FindAll(r => r.location_name == "floor");

        int itemIndex = 0;
        for (int i = (currentCustFloorPage - 1) * 15;
            i < (floorRewards.Count < currentCustFloorPage * 15
                ? (currentCustFloorPage - 1) * 15 + floorRewards.Count % 15
                : currentCustFloorPage * 15);
            i++)
        {
            floorCustItems[itemIndex].gameObject.SetActive(true);
            CreateReward(floorRewards[i], floorCustItems[itemIndex]);
            itemIndex++;
        }
        for (; itemIndex < 15; itemIndex++)
        {
            floorCustItems[itemIndex].gameObject.SetActive(false);
        }

        // Page total rounds up, with an empty list still shown as one page: 30 rewards gives "of
        // 2", 31 gives "of 3" and 0 gives "of 1".
        txtCustFloorPage.text = currentCustFloorPage + " of " + (floorRewards.Count / 15 + (floorRewards.Count % 15 > 0 || floorRewards.Count == 0 ? 1 : 0));
    }

    private void FirstCustFloorPage()
    {
        AkSoundEngine.PostEvent("ArrowButton", gameObject);
        currentCustFloorPage = 1;
        RenderCustFloorPageItems();
        CheckCustFloorButtons();
    }

    /// <summary>
    /// (Count - 1) / 15 + 1 is the last page: 15 rewards gives 1, 16 gives 2, and 0 gives 1 because
    /// -1 / 15 truncates to 0.
    /// </summary>
    private void LastCustFloorPage()
    {
        AkSoundEngine.PostEvent("ArrowButton", gameObject);
        currentCustFloorPage = (rewardList.FindAll(r => r.location_name == "floor").Count - 1) / 15 + 1;
        RenderCustFloorPageItems();
        CheckCustFloorButtons();
    }

    /// <summary>
    /// No upper bound is checked here; this relies on CheckCustFloorButtons having disabled Next on
    /// the last page. The page renders before the buttons are rechecked.
    /// </summary>
    private void NextCustFloorPage()
    {
        AkSoundEngine.PostEvent("ArrowButton", gameObject);
        currentCustFloorPage++;
        RenderCustFloorPageItems();
        CheckCustFloorButtons();
    }

    private void PreviousCustFloorPage()
    {
        AkSoundEngine.PostEvent("ArrowButton", gameObject);
        currentCustFloorPage--;
        RenderCustFloorPageItems();
        CheckCustFloorButtons();
    }

    /// <summary>
    /// Disables Next and Last on the last page, and Previous and First on page 1; with a single
    /// page all four are disabled. It uses the same last-page formula as LastCustFloorPage.
    /// </summary>
    private void CheckCustFloorButtons()
    {
        if (currentCustFloorPage == (rewardList.FindAll(r => r.location_name == "floor").Count - 1) / 15 + 1)
        {
            btnCustFloorNext.interactable = false;
            btnCustFloorLast.interactable = false;
        }
        else
        {
            btnCustFloorNext.interactable = true;
            btnCustFloorLast.interactable = true;
        }

        if (currentCustFloorPage == 1)
        {
            btnCustFloorPrevious.interactable = false;
            btnCustFloorFirst.interactable = false;
        }
        else
        {
            btnCustFloorPrevious.interactable = true;
            btnCustFloorFirst.interactable = true;
        }
    }
    
    /// <summary>
    /// Same paging arithmetic as RenderCustFloorPageItems, applied to rewards whose location_name
    /// is "onplain".
    /// </summary>
    private void RenderCustSurfacePageItems()
    {
        List<Reward> onplainRewards = rewardList.FindAll(r => r.location_name == "onplain");

        int itemIndex = 0;
        for (int i = (currentCustSurfacePage - 1) * 15;
            i < (onplainRewards.Count < currentCustSurfacePage * 15
                ? (currentCustSurfacePage - 1) * 15 + onplainRewards.Count % 15
                : currentCustSurfacePage * 15);
            i++)
        {
            surfaceCustItems[itemIndex].gameObject.SetActive(true);
            CreateReward(onplainRewards[i], surfaceCustItems[itemIndex]);
            itemIndex++;
        }
        for (; itemIndex < 15; itemIndex++)
        {
            surfaceCustItems[itemIndex].gameObject.SetActive(false);
        }

        txtCustSurfPage.text = currentCustSurfacePage + " of " + (onplainRewards.Count / 15 + (onplainRewards.Count % 15 > 0 || onplainRewards.Count == 0 ? 1 : 0));
    }

    private void FirstCustSurfacePage()
    {
        AkSoundEngine.PostEvent("ArrowButton", gameObject);
        currentCustSurfacePage = 1;
        RenderCustSurfacePageItems();
        CheckCustSurfaceButtons();
    }

    /// <summary>
    /// Same last-page formula as the floor grid, over the "onplain" rewards.
    /// </summary>
    private void LastCustSurfacePage()
    {
        AkSoundEngine.PostEvent("ArrowButton", gameObject);
        currentCustSurfacePage = (rewardList.FindAll(r => r.location_name == "onplain").Count - 1) / 15 + 1;
        RenderCustSurfacePageItems();
        CheckCustSurfaceButtons();
    }

    private void NextCustSurfacePage()
    {
        AkSoundEngine.PostEvent("ArrowButton", gameObject);
        currentCustSurfacePage++;
        RenderCustSurfacePageItems();
        CheckCustSurfaceButtons();
    }

    private void PreviousCustSurfacePage()
    {
        AkSoundEngine.PostEvent("ArrowButton", gameObject);
        currentCustSurfacePage--;
        RenderCustSurfacePageItems();
        CheckCustSurfaceButtons();
    }

    /// <summary>
    /// Same rules as CheckCustFloorButtons, applied to the surface grid and its four buttons.
    /// </summary>
    private void CheckCustSurfaceButtons()
    {
        if (currentCustSurfacePage == (rewardList.FindAll(r => r.location_name == "onplain").Count - 1) / 15 + 1)
        {
            btnCustSurfLast.interactable = false;
            btnCustSurfNext.interactable = false;
        }
        else
        {
            btnCustSurfLast.interactable = true;
            btnCustSurfNext.interactable = true;
        }

        if (currentCustSurfacePage == 1)
        {
            btnCustSurfFirst.interactable = false;
            btnCustSurfPrevious.interactable = false;
        }
        else
        {
            btnCustSurfFirst.interactable = true;
            btnCustSurfPrevious.interactable = true;
        }
    }

    
    /// <summary>
    /// Same paging arithmetic as the floor grid, applied to rewards whose location_name is "wall".
    /// </summary>
    private void RenderCustWallPageItems()
    {
        List<Reward> wallRewards = rewardList.FindAll(r => r.location_name == "wall");

        int itemIndex = 0;
        for (int i = (currentCustWallPage - 1) * 15;
            i < (wallRewards.Count < currentCustWallPage * 15
                ? (currentCustWallPage - 1) * 15 + wallRewards.Count % 15
                : currentCustWallPage * 15);
            i++)
        {
            wallCustItems[itemIndex].gameObject.SetActive(true);
            CreateReward(wallRewards[i], wallCustItems[itemIndex]);
            itemIndex++;
        }
        
        for (; itemIndex < 15; itemIndex++)
        {
            wallCustItems[itemIndex].gameObject.SetActive(false);
        }

        txtCustWallPage.text = currentCustWallPage + " of " + (wallRewards.Count / 15 + (wallRewards.Count % 15 > 0 || wallRewards.Count == 0 ? 1 : 0));
    }

    private void FirstCustWallPage()
    {
        AkSoundEngine.PostEvent("ArrowButton", gameObject);
        currentCustWallPage = 1;
        RenderCustWallPageItems();
        CheckCustWallButtons();
    }

    /// <summary>
    /// Same last-page formula, over the "wall" rewards; an empty list still lands on page 1.
    /// </summary>
    private void LastCustWallPage()
    {
        AkSoundEngine.PostEvent("ArrowButton", gameObject);
        currentCustWallPage = (rewardList.FindAll(r => r.location_name == "wall").Count - 1) / 15 + 1;
        RenderCustWallPageItems();
        CheckCustWallButtons();
    }

    private void NextCustWallPage()
    {
        AkSoundEngine.PostEvent("ArrowButton", gameObject);
        currentCustWallPage++;
        RenderCustWallPageItems();
        CheckCustWallButtons();
    }

    private void PreviousCustWallPage()
    {
        AkSoundEngine.PostEvent("ArrowButton", gameObject);
        currentCustWallPage--;
        RenderCustWallPageItems();
        CheckCustWallButtons();
    }

    /// <summary>
    /// Same rules as CheckCustFloorButtons, applied to the wall grid.
    /// </summary>
    private void CheckCustWallButtons()
    {
        if (currentCustWallPage == (rewardList.FindAll(r => r.location_name == "wall").Count - 1) / 15 + 1)
        {
            btnCustWallNext.interactable = false;
            btnCustWallLast.interactable = false;
        }
        else
        {
            btnCustWallNext.interactable = true;
            btnCustWallLast.interactable = true;
        }

        if (currentCustWallPage == 1)
        {
            btnCustWallFirst.interactable = false;
            btnCustWallPrevious.interactable = false;
        }
        else
        {
            btnCustWallFirst.interactable = true;
            btnCustWallPrevious.interactable = true;
        }
    }

    /// <summary>
    /// The stored action runs only if the player answers yes; a second call before an answer
    /// replaces the pending action.
    /// </summary>
    private void ConfirmPanelOpen(Action action, string message)
    {
        confirmAction = action;
        txtConfirmMessage.text = message;
        confirmPanel.SetActive(true);
    }
    
    /// <summary>
    /// The null-conditional call means a yes with nothing pending just closes the dialog; clearing
    /// the action after it runs keeps it from firing twice.
    /// </summary>
    private void ConfirmYes()
    {
        AkSoundEngine.PostEvent("ButtonUI", gameObject);
        confirmAction?.Invoke();
        confirmPanel.SetActive(false);
        confirmAction = null;
    }

    /// <summary>
    /// Also reached through message 1081 while the dialog is open, so the back step discards the
    /// pending action without running it.
    /// </summary>
    private void ConfirmNo()
    {
        AkSoundEngine.PostEvent("ButtonUI", gameObject);
        confirmPanel.SetActive(false);
        confirmAction = null;
    }
}

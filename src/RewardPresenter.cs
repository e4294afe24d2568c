/*
 * Detects a long press on a registered reward holder and opens the transformation controls for the
 * object under the finger. Holders register by name into two static collections, which are shared
 * by every instance and emptied on disable. Each finger-down on a holder in an allowed room state
 * starts two timers: at 0.3 s a long-touch animation appears, and at 0.5 s the
 * RewardTransformation under the finger becomes the single active one and the delete, rotation and
 * scale controls are set up. Finger-up or moving onto another object cancels the 0.5 s timer.
 * ShowBar and HideBar fill and clear a scroll list of reward buttons for the current holder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Lean.Touch;

public sealed class RewardPresenter : MonoBehaviour
{
    public RectTransform     bar;
    public GameObject        uiPrefab;
    public RectTransform     scroll;

    [SerializeField]
    Animator longTouchAnimator;

    [SerializeField]
    GameObject cam;

    [SerializeField]
    Canvas myCanvas;

    [SerializeField]
    GameObject rewardTransformationBar;

    [SerializeField]
    GameObject deleteBtn;

    [SerializeField]
    Slider rewardRotation;

    [SerializeField]
    Slider rewardScale;

    /// <summary>
    /// Set true when a long press completes; in this class it is reset only in Start, and while it
    /// is true FingerDown starts no new long press.
    /// </summary>
    public static bool isLongTap;
    public static bool isGirlCommunication;

    /// <summary>
    /// Holds the pending 0.5 s selection timer; disposing it cancels the selection.
    /// </summary>
    CompositeDisposable longTouch;

    string rewardName;

    List<RewardView> rewardsView = new List<RewardView>();

    /// <summary>
    /// Mirrors the keys of allHolders; both are static, so every instance sees the same registry.
    /// </summary>
    static readonly List<String> rewardHolders = new List<string>();
    public static readonly Dictionary<String, RewardHolder> allHolders = new Dictionary<String, RewardHolder>();

    RewardHolder rewardHolder;
    List<RewardTransformation> listRewardTransformation;


    bool isTap;
    /// <summary>
    /// Counts finger-downs that reached the end of FingerDown since the last FingerUp; the early
    /// returns skip the increment.
    /// </summary>
    int countFinger;

    void Start()
    {
        isLongTap = false;
        isGirlCommunication = false;
        // ObserveEveryValueChanged checks activeSelf each frame and emits on change, so analytics
        // run each time the bar turns on; any exception from them is caught and dropped.
        rewardTransformationBar.ObserveEveryValueChanged(m => m.activeSelf)
            .Subscribe(n =>
            {
                if (n)
                {
                    try
                    {
						Firebase.Analytics.FirebaseAnalytics.SetCurrentScreen("Customize", MainRoot.Instance.GetCurrentSceneName());
                        ServiceFirebaseAnalytics.Instance.SetCurrentScreen("Customize");
                        Fabric.Crashlytics.Crashlytics.Log("panel_opened customize");
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }).AddTo(this);

        
    }

    public static void AddRewardHolder(RewardHolder holder)
    {
        // Duplicate names are ignored, so the first holder registered under a name is kept.
        if (allHolders.Keys.Contains(holder.name))
        {
            return;
        }

        rewardHolders.Add(holder.name);
        allHolders.Add(holder.name, holder);
    }

    /// <summary>
    /// Removing an unknown key leaves both collections unchanged.
    /// </summary>
    public static void RemoveHolder(string key)
    {
        rewardHolders.Remove(key);
        allHolders.Remove(key);
    }

    /// <summary>
    /// Unknown keys give null rather than an exception.
    /// </summary>
    public static GameObject ReturnHolder(string key)
    {
        if (allHolders.ContainsKey(key))
        {
            return allHolders[key].gameObject;
        }
        return null;
    }

    void OnEnable()
    {
        ServiceShareData.OnFingerDown += FingerDown;
        ServiceShareData.OnFingerUp += FingerUp;

        listRewardTransformation = new List<RewardTransformation>();

        MessageBroker.Default.Receive<MessageBase>().Where(msg =>
        msg.id == ServiceShareData.MSG_ROOM_SHOW_STICKERS_LIST ).Subscribe(msg =>
        {
            DeleteObjectListRewards();
        }).AddTo(this);

        MessageBroker.Default.Receive<MessageBase>().Where(msg =>
        msg.id == ServiceShareData.MSG_SHOW_BAR_CUSTOMIZE).Subscribe(msg =>
        {
            ShowRewardTransformationBar();
        }).AddTo(this);
    }

    void OnDisable()
    {
        // Static registries are emptied here, so holders must register again after this component
        // is re-enabled.
        rewardHolders.Clear();
        allHolders.Clear();
        ServiceShareData.OnFingerDown -= FingerDown;
        ServiceShareData.OnFingerUp -= FingerUp;
    }

    void FingerDown(LeanFinger finger)
    {

        if (finger == null) { return; }

        // Finger is unsubscribed again in FingerUp, so it only sees movement while a finger is
        // down.
        ServiceShareData.OnFinger += Finger;
        // Set before the state checks, so the 0.3 s timer's isTap guard holds until FingerUp
        // clears it.
        isTap = true;

        // Selection starts only from the room's free state (nothing) or the longtap tutorial state.
        if (ServiceShareData.roomState != RoomState.nothing && ServiceShareData.roomState != RoomState.longtap) { return; }

        if (!rewardHolders.Contains(ServiceShareData.gameObjectNameUnderFinger)){ return; }

        if (rewardHolders.Count == 0) { return; }

		rewardHolder = allHolders [ServiceShareData.gameObjectNameUnderFinger];
        rewardName = rewardHolder.name;
        
        Vector2 pixelPos;
        // Converts the mouse position to canvas-local space, then back to world space; the
        // animator is placed 0.08 units above that point on the world y axis.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvas.transform as RectTransform, Input.mousePosition, myCanvas.worldCamera, out pixelPos);
        longTouchAnimator.transform.position = new Vector3((myCanvas.transform.TransformPoint(pixelPos)).x, (myCanvas.transform.TransformPoint(pixelPos)).y + 0.08f, (myCanvas.transform.TransformPoint(pixelPos)).z);

        // Only the first finger starts a long press, and only while no long press has completed
        // yet.
        if (countFinger <= 1 && !isLongTap)
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_START_LONG_TAP_REWARD, null));

            // This timer is not added to longTouch, so FingerUp cannot cancel it; it relies on
            // isTap and countFinger being rechecked when it fires.
            Observable.Timer(TimeSpan.FromSeconds(0.3f)).Subscribe(_ =>
            {
                if (!rewardTransformationBar.activeSelf && 
                    isTap && 
                    countFinger <= 1 &&
                    ServiceShareData.gameObjectUnderFinger != null &&
                    ServiceShareData.gameObjectUnderFinger.GetComponent<RewardTransformation>() != null && !ServiceShareData.gameObjectUnderFinger.GetComponent<RewardTransformation>().isActiveTransformation)
                {
                    longTouchAnimator.gameObject.SetActive(true);
                }
            }).AddTo(this);

            LongTapActive();

        }

        countFinger++;
    }

    void LongTapActive()
    {
        // Cancels any earlier pending selection, so only one 0.5 s timer is live at a time.
        if (longTouch != null) { longTouch.Dispose(); }

        longTouch = new CompositeDisposable();
        Observable.Timer(TimeSpan.FromSeconds(0.5d)).Subscribe(t =>
        {
            // With the bar already open the timer does nothing, and isLongTap stays unchanged.
            if (!rewardTransformationBar.activeSelf)
            {
                // Reads the object under the finger when the timer fires, not at finger-down;
                // Finger cancels the timer if the name under the finger changed.
                RewardTransformation rw = ServiceShareData.gameObjectUnderFinger.GetComponent<RewardTransformation>();

                isLongTap = true;

                if (rw != null)
                {
                    // Keeps at most one active transformation: earlier ones are switched off
                    // before the new one is added, even if it is the same object.
                    if (listRewardTransformation.Count < 1)
                    {
                        listRewardTransformation.Add(rw);
                    }
                    else
                    {
                        foreach (RewardTransformation rt in listRewardTransformation)
                        {
                            rt.isActiveTransformation = false;
                            rt.DisableTransformationEvents();
                        }
                        listRewardTransformation.Clear();
                        listRewardTransformation.Add(rw);
                    }

                    rw.isActiveTransformation = true;
                    rw.EnableTransformationEvents();

                    RewardTransformation.isRewardTransformation = true;
                   
                    if (rw.isDeleteReward) { deleteBtn.SetActive(true); }
                    else { deleteBtn.SetActive(false); }

                    if (rw.isObjectRotation) { rewardRotation.gameObject.SetActive(true); }
                    else { rewardRotation.gameObject.SetActive(false); }

                    // With both percentages at zero the object cannot be scaled, so the scale
                    // slider is hidden.
                    if (rw.MaxPercentageScale == 0 && rw.MinPercentageScale == 0) { rewardScale.gameObject.SetActive(false); }
                    else { rewardScale.gameObject.SetActive(true); }

                    float scale = rw.transform.localScale.x;
                    // The slider range is built around 1. For example, Min 20 and Max 50 give a
                    // range of 0.8 to 1.5, and the value starts at the object's current x scale.
                    rewardScale.minValue = 1f - (rw.MinPercentageScale / 100f);
                    rewardScale.maxValue = 1f + (rw.MaxPercentageScale / 100f);
                    rewardScale.value = scale;

                    ShowRewardTransformationBar();

                    longTouchAnimator.gameObject.SetActive(false);

                    MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_ROOM_TRANSFORMATION_ITEM, rw.gameObject));

                    rw.CheckPerson(rw.gameObject.name);
                    rw.saveCurrentScale = new Vector3(scale, scale, scale);
                }

                // Camera movement stops once the timer fires with the bar closed, even if no
                // RewardTransformation was found.
                CameraMotor.isMoveCamera = false;

            }
              
        }).AddTo(longTouch);
    }

    void DeleteObjectListRewards()
    {
        if (listRewardTransformation.Count > 0)
        {
            foreach (RewardTransformation rt in listRewardTransformation)
            {
                rt.isActiveTransformation = false;
                rt.DisableTransformationEvents();
            }
            listRewardTransformation.Clear();
        }

        ShowRewardTransformationBar();
    }

    void Finger(LeanFinger finger)
    {
        // Runs on every finger update; once the finger moves onto an object with a different name,
        // the pending selection is dropped.
        if (ServiceShareData.gameObjectNameUnderFinger != rewardName && longTouch != null) { longTouch.Dispose(); }
    }


    /// <summary>
    /// Ends the gesture: it stops movement tracking, cancels the pending selection, hides the
    /// animation, and resets the tap state and finger count.
    /// </summary>
    void FingerUp(LeanFinger finger)
    {
        ServiceShareData.OnFinger -= Finger;
        if (longTouch != null)
        {
            longTouch.Dispose();
        }
        longTouchAnimator.gameObject.SetActive(false);
        isTap = false;
        countFinger = 0;
    }

    void FingerTap(LeanFinger finger)
    {
        if (finger.IsOverGui) { return; }
    }

    void ShowRewardTransformationBar()
    {
        // The static flag is set even when the bar reference is missing.
        InteractObjectPlayer.isInteractionObjects = true;

        if (rewardTransformationBar != null)
        {
            rewardTransformationBar.SetActive(true);
        }
    }


    void ShowBar()
    {
        // Only fills the list for a single-finger gesture; rewardHolder must already have been
        // chosen by FingerDown.
        if (countFinger <= 1)
        {
            ServiceShareData.OnFingerTap += FingerTap;
            bar.gameObject.SetActive(true);
            bar.DOAnchorPosY(0, 0.7f).SetEase(Ease.OutBounce, 0.3f);
            MessageBroker.Default.Publish(MessageBase.Create (this, ServiceShareData.MSG_ROOM_SHOP_BAR_OPEN, null));


            // Creates only the views that are missing. For example, 5 rewards and 3 children under
            // scroll create 2 new views.
            var diff = rewardHolder.rewardsInfoList.Count - scroll.childCount;
            if (diff > 0)
            {
                for (int i = 0; i < diff; i++)
                {
                    var o = Instantiate(uiPrefab, scroll);
                    var v = new RewardView(o);
                    // Each new view takes the index of its own position in rewardsView.
                    var index = this.rewardsView.Count;

                    // The click reads the reward at that index from the current holder, so a
                    // reused view creates the item it now shows.
                    v.button.OnClickAsObservable().Subscribe(_ => rewardHolder.MakeInstance(rewardHolder.rewardsInfoList[index].prefab, rewardHolder.rewardsInfoList[index].id)).AddTo(this);
                    this.rewardsView.Add(v);
                }
            }



            int count = 0;
            var l = rewardHolder.rewardsInfoList.Count;
            for (count = 0; count < l; count++)
            {
                var reward = rewardHolder.rewardsInfoList[count];
                var view = rewardsView[count];
                view.preview.sprite = reward.preview;
                view.self.SetActive(true);
            }

            // Views beyond the holder's reward count are kept but hidden, so they can be reused
            // later.
            if (rewardsView.Count - l > 0)
            {
                var c = rewardsView.Count;
                for (; count < c; ++count)
                    rewardsView[count].self.SetActive(false);
            }


            // Collects the rewards of every claimed collection and keeps those whose location_name
            // matches the object under the finger.
            var collectionId = MainRoot.Instance.mainModel.collectionClaimed;
            var coll = new List<Collection>();
            for (int i = 0; i < collectionId.Count; i++)
            {
                coll.Add(ServiceXml.Instance.GetCollectionById(collectionId[i]));
            }

            var rewards = new List<Reward>();
            foreach (var item in coll)
            {
                foreach (var rewId in item.rewardId)
                {
                    rewards.Add(ServiceXml.Instance.GetReward(rewId));
                }
            }

            var r = rewards.FindAll(q => q.location_name == ServiceShareData.gameObjectNameUnderFinger);

            for (int i = 0; i < r.Count; i++)
            {
                // Entries whose prefab name contains "pizza" get no button.
                if (!r[i].prefab.Contains("pizza"))
                {
                    var new_obj = new GameObject(r[i].prefab);
                    // Layer 5 is Unity's built-in UI layer.
                    new_obj.layer = 5;
                    new_obj.transform.SetParent(scroll);
                    new_obj.AddComponent<RectTransform>();
                    new_obj.AddComponent<Image>();
                    new_obj.GetComponent<RectTransform>().localScale = Vector3.one;
                    new_obj.GetComponent<Image>().sprite = ServiceSprites.Instance.GetPreview(r[i].preview);
                    new_obj.transform.localPosition = Vector3.zero;
                    new_obj.GetComponent<RectTransform>().sizeDelta = new Vector2(140, 140);
                    new_obj.GetComponent<RectTransform>().rotation = new Quaternion(0, 0, 0, 0);
                    // Copied into a local so each click handler keeps its own reward.
                    var reward = r[i];
                    new_obj.AddComponent<Button>().OnClickAsObservable().Subscribe(_ => 
                    {
                        rewardHolder.MakeInstance(ServiceResources.Load<GameObject>("ItemPrefabs/" + reward.prefab), reward.id);
                        // The location's key is removed before Add, so the new prefab takes the
                        // place of the earlier choice.
                        MainRoot.Instance.mainModel.selectedRoomRewards.Remove(reward.location_name);
                        MainRoot.Instance.mainModel.selectedRoomRewards.Add(reward.location_name, reward.prefab);
                    }).AddTo(this);
                }

            }
        }
    }

    void HideBar()
    {
        ServiceShareData.OnFingerTap -= FingerTap;

        // Slides the bar down by its own height over 0.7 s; it is deactivated and the close
        // message sent only after the tween completes.
        bar.DOAnchorPosY(-bar.rect.height, 0.7f).SetEase(Ease.OutBounce, 0.3f).OnComplete(() =>
        {
            bar.gameObject.SetActive(false);
            MessageBroker.Default.Publish(MessageBase.Create (this, ServiceShareData.MSG_ROOM_SHOP_BAR_CLOSE, null));
        });

		// Destroy takes effect at the end of the frame, so childCount stays the same during the
		// loop and every child is reached.
		for (int i = 0; i < scroll.transform.childCount; i++) {
			GameObject.Destroy (scroll.transform.GetChild (i).gameObject);
		}
		// Clearing the views makes the next ShowBar build them again.
		rewardsView.Clear();

    }

    /// <summary>
    /// Wraps one instantiated list item. The prefab needs a Button somewhere in its children and a
    /// direct child named "preview" with an Image; otherwise Find or GetComponent leaves a field
    /// null or throws.
    /// </summary>
    public sealed class RewardView
    {
        public string rewardID;
        public readonly GameObject self;
        public readonly Button button;
        public readonly Image preview;

        public RewardView(GameObject view)
        {
            this.self = view;
            this.button = view.GetComponentInChildren<Button>();
            this.preview = view.transform.Find("preview").GetComponent<Image>();
        }
    }

}

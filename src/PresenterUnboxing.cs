/*
 * Runs the unboxing scene: the current box's health lives in MainRoot.Instance.unboxingModel and
 * is reduced by taps, by helper damage once a second, by boosts, and by damage worked out for the
 * time spent away. When health reaches zero, isOpening turns true, particles play and
 * MSG_REVEAL_ITEM comes back through OnMessage, which credits the items, experience and coins. The
 * next tap after the reveal pulls the next box type from boxSpawnerModel.boxes, or switches to box
 * selection when that queue is empty. OnEnable must run before Start, because it creates the
 * CompositeDisposable that most of Start's subscriptions are added to. Messages, timers and button
 * streams all funnel into the shared model, the static state field and the isRage and isUnboxing
 * flags.
 */
using Cinemachine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using DG.Tweening;
using Spine.Unity;
using Fabric.Crashlytics;

/// <summary>
/// Presenter between the unboxing view and the models on MainRoot.Instance. Beyond the current
/// prefab instance and cached damage values it keeps no box data of its own, so the models hold the
/// state that Save persists.
/// </summary>
public class PresenterUnboxing : MonoBehaviour
{
    #region Components

    /// <summary>
    /// Unboxing view
    /// </summary>
    public ViewUnboxing unboxingView;

    /// <summary>
    /// Drone behaviour
    /// </summary>
    public DroneBehaviour droneController;

    /// <summary>
    /// Item's box parent
    /// </summary>
    public Transform parentBox;

    /// <summary>
    /// Box spawner
    /// </summary>
    [Space]
    public BoxSpawner boxSpawner;

    /// <summary>
    /// Spawns floating numbers for tap, critical, dynamite, jackhammer and hammer damage; each kind
    /// gets its own Spawn method.
    /// </summary>
    public FlyingDamageSpawner damageTextSpawner;

    #endregion



    #region Serialized Fields

    /// <summary>
    /// Camera brain
    /// </summary>
    [Header("Virtual cameras: ")]
    [SerializeField] CinemachineBrain cameraBrain;

    /// <summary>
    /// Tapping virtual camera
    /// </summary>
    [SerializeField] CinemachineVirtualCamera tappingVCam;

    /// <summary>
    /// Selecting virtual camera
    /// </summary>
    [SerializeField] CinemachineVirtualCamera selectingVCam;

    #endregion



    #region Private Fields

    /// <summary>
    /// Current level
    /// </summary>
    private Level lvl;

    /// <summary>
    /// Current box
    /// </summary>
    private Box box;

    /// <summary>
    /// Current damage
    /// </summary>
    private float dmgTapActive;

    /// <summary>
    /// Current damage
    /// </summary>
    private float dmgTapPassive;

    /// <summary>
    /// Is box opening
    /// </summary>
    private ReactiveProperty<bool> isOpening;

    /// <summary>
    /// Current box go
    /// </summary>
    private GameObject currentBox;

    /// <summary>
    /// Current box behaviour
    /// </summary>
    private BoxBehaviour boxBehaviour;

    /// <summary>
    /// Is player unboxing
    /// </summary>
    private bool isUnboxing = false;

    /// <summary>
    /// Is rage mode active
    /// </summary>
    private bool isRage = false;

    /// <summary>
    /// UnboxingState
    /// </summary>
    public static UnboxingState state;

    /// <summary>
    /// Pizza go
    /// </summary>
    [SerializeField] GameObject pizza;

    /// <summary>
    /// Player level at which each boost's upgrade entry unlocks. It is indexed with keys taken from
    /// boostsLVLs, so every boost key in the model must exist here, or the Dictionary indexer
    /// throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, int> boostsUnlockLVLs =
        new Dictionary<string, int>() {
            {"rage", 18},
            {"dynamite", 1},
            {"jackhammer", 5},
            {"hammer", 12}
        };

    /// <summary>
    /// Player level at which each helper's upgrade entry unlocks. It is indexed with keys from
    /// helpersLVLs in InitializeUpgradesAndAbilities and CheckUpgradeNotification, so every helper
    /// key in the model must appear here.
    /// </summary>
    private Dictionary<string, int> helpersUnlockLVLs =
        new Dictionary<string, int>() {
            {"girl", 1},
            {"grandpa", 3},
            {"gardener", 8},
            {"unicorn", 14},
            {"alien", 30},
            {"fighter", 20}
        };

    private float setCornerItems = 0f;

    /// <summary>
    /// Critical-hit data for the player's critical level. Its chance is a percentage read on every
    /// tap by ComputeTapActive, and it is replaced right after a critical upgrade is bought.
    /// </summary>
    private CriticalHit currentCriticalHit;

    /// <summary>
    /// Spine graphic shown for an achievement notification; it is enabled only while
    /// AchievementNotificationAnimation plays it.
    /// </summary>
    public SkeletonGraphic notificationSpine;

    /// <summary>
    /// Created in OnEnable and disposed in OnDisable. Anything added here stops when the component
    /// is disabled, while subscriptions added with AddTo(this) last until the GameObject is
    /// destroyed.
    /// </summary>
    private CompositeDisposable disposable;

    #endregion



    #region Click animations

    /// <summary>
    /// Pool of tap animations for normal taps. OnMessage plays the first entry whose IsAvailable is
    /// true and reuses entry 0 when none is, so the list must hold at least one entry.
    /// </summary>
    [SerializeField] List<AnimationClick> clickBasic = new List<AnimationClick>();

    /// <summary>
    /// Same pool scheme as clickBasic, but used while isRage is true.
    /// </summary>
    [SerializeField] List<AnimationClick> clickRage = new List<AnimationClick>();

    /// <summary>
    /// Taken from the same GameObject in Start; plays smoke, rage, dynamite, jackhammer and hammer
    /// effects and stops them in SwitchToBoxSelection.
    /// </summary>
    BoostVfxManager boostEffects;

    #endregion



    #region Particle systems

    /// <summary>
    /// The five particle systems below are stopped in Start and RefreshBox and are all played
    /// together when the box opens.
    /// </summary>
    [SerializeField] ParticleSystem lightParticle;

    [SerializeField] ParticleSystem fillParticle;

    [SerializeField] ParticleSystem openRaysParticle;

    [SerializeField] ParticleSystem coreLightParticle;

    [SerializeField] ParticleSystem itemPopUpParticle;

    #endregion



    #region Leveling

    /// <summary>
    /// Checks if after opening box player gained new level or not
    /// </summary>
    private bool hasLeveledUp = false;

    /// <summary>
    /// Collections completed during a reveal or an idle preview. They are published in one
    /// MSG_COLLECTION_CLAIMED message, after which the field gets a new list rather than being
    /// cleared, so the receiver keeps the list it was sent.
    /// </summary>
    private List<Collection> recentlyClaimedCollections = new List<Collection>();

    #endregion

    #region Private Functions

    /// <summary>
    /// OS calls after first frame
    /// </summary>
    private void Start()
    {
        // No opening effects may be visible while a box is still being tapped, so all five
        // particle systems start stopped.
        lightParticle.Stop();
        fillParticle.Stop();
        openRaysParticle.Stop();
        coreLightParticle.Stop();
        itemPopUpParticle.Stop();

        boostEffects = GetComponent<BoostVfxManager>();

        // The critical chance must be known before the first tap reaches ComputeTapActive.
        currentCriticalHit = ServiceXml.Instance.GetCriticalHitByLevel(MainRoot.Instance.mainModel.criticalChanceLevel);

        // Boost messages are ignored unless isUnboxing is true; SwitchToBoxSelection may set it
        // back to false later in Start.
        isUnboxing = true;
        // box is read from the saved box type and the player level, and its currency range is
        // later used by the reveal and by IdleBoxes. Health is not regenerated here, so the saved
        // boxHealth carries over.
        box = ServiceXml.Instance.GetBox(MainRoot.Instance.mainModel.level, MainRoot.Instance.unboxingModel.boxType);
        // Instantiates the prefab for the saved box and plays its drop animation.
        InitializeBox();

        // Data inited from model
        unboxingView.FillUpgradeMenu(MainRoot.Instance.unboxingModel);
        // Builds every upgrade entry and subscribes its buy button. This must come after
        // FillUpgradeMenu, since it looks up views in unboxingView.itemsUpgradingView.
        InitializeUpgradesAndAbilities();

        // Initialize boost active objects
        unboxingView.SetBoosts(MainRoot.Instance.unboxingModel);

        // Init
        RenderStats();
        // Both damage values must be set before IdleCalculations below, because dmgTapPassive is
        // the per-second rate used to apply offline damage.
        InitializeDamage();
        DefineHelperDamage();


        //////////////
        /// SUBSCRIBE
        //////////////

        // Soft currency observe
        MainRoot.Instance.mainModel.ObserveEveryValueChanged(mm => mm.softCurrency)
            .Subscribe(_ => RenderStats())
            .AddTo(disposable);

        // Hard currency observe
        MainRoot.Instance.mainModel.ObserveEveryValueChanged(mm => mm.hardCurrency)
            .Subscribe(_ => RenderStats())
            .AddTo(disposable);

        // Level observe
        MainRoot.Instance.mainModel.ObserveEveryValueChanged(mm => mm.exp)
            .Subscribe(_ => RenderStats())
            .AddTo(disposable);

        // isOpening is true whenever box health is zero or below. A UniRx ReactiveProperty only
        // notifies when its value actually changes, so the open handler further down fires once
        // per transition to true, not on every later hit.
        isOpening = MainRoot.Instance.unboxingModel.boxHealth.Select(x => x <= 0)
            .ToReactiveProperty();

        // Box damaging every tick
        MainRoot.Instance.unboxingModel.boxHealth.ObserveEveryValueChanged(x => x.Value)
            .Buffer(TimeSpan.FromSeconds(0.3f))
            .Subscribe(_ => 
            {
                // Helper, dynamite, jackhammer and hammer damage subtract without clamping, so
                // health can drop below zero. It is pulled back to zero here, once per buffer,
                // before it is shown.
                if (MainRoot.Instance.unboxingModel.boxHealth.Value < 0f)
                    MainRoot.Instance.unboxingModel.boxHealth.Value = 0f;

                // Changes to health are gathered into 0.3-second buffers; the buffered values are
                // ignored, and the current health is read again for the helpers, the bar and the
                // box. Only helpers with at least one level get DamageBox.
                unboxingView.helpers
                    .FindAll(h => h.level > 0)
                    .ForEach(h => h.DamageBox(MainRoot.Instance.unboxingModel.boxHealth.Value));

                // Bar fill is remaining over total, and the text rounds the remainder: for
                // example, health 37.6 of 100 gives the fill 0.376 and the text "38/100".
                float val = MainRoot.Instance.unboxingModel.boxHealth.Value / MainRoot.Instance.unboxingModel.boxHealthTotal;
                string txt = Math.Round(MainRoot.Instance.unboxingModel.boxHealth.Value, 0) + "/" + MainRoot.Instance.unboxingModel.boxHealthTotal;
                unboxingView.RenderBarHealth(txt, val);

                // boxBehaviour is null until InitializeBox has found the component on a spawned
                // prefab.
                if (boxBehaviour != null)
                {
                    boxBehaviour.TakeDamage(MainRoot.Instance.unboxingModel);
                }
            })
            .AddTo(this);

        // Helper dmging delay
        Observable.Timer(TimeSpan.FromSeconds(1f))
            .RepeatSafe()
            .Subscribe(_ =>
            { 
                // Helper damage is applied only while a box is being tapped, so no passive damage
                // lands during the reveal preview or box selection.
                if (isOpening.Value == false && state == UnboxingState.Tapping)
                {
                    SumHelperDamage();
                }
            })
            .AddTo(disposable);

        // Cooldown boosts
        Observable.Timer(TimeSpan.FromSeconds(0.25f))
            .RepeatSafe()
            .Subscribe(_ => 
            { 
                // This timer fires every 0.25 seconds and CalculateCooldowns subtracts 0.25 each
                // time, so boost cooldowns are counted in seconds.
                CalculateCooldowns();
            })
            .AddTo(disposable);

        // Applies the time since the last save. It needs dmgTapPassive and isOpening from above,
        // and it may already replace the box or switch to selection through IdleBoxes.
        IdleCalculations();

        // Box open
        isOpening.Where(x => x == true)
            .Subscribe(_ =>
            {
                // When no boxes are queued, the boost sound is stopped once the current box opens.
                if (MainRoot.Instance.boxSpawnerModel.boxes.Count == 0)
                    AkSoundEngine.PostEvent("StopBoostsSFX", this.gameObject);

                // boxItems is cleared at the end of the reveal, so quests and achievements are
                // counted only for a box that still held items. Box types not listed below count
                // toward no quest.
                if (MainRoot.Instance.unboxingModel.boxItems.Count > 0)
                {
                    if (boxBehaviour != null)
                    {
                        boxBehaviour.OnOpen();
                    }
                    if (MainRoot.Instance.unboxingModel.boxType == "box_cardboard")
                    {
                        QuestManager.Instance.AddQuestValue("containeroftypecardboard", 1);
                        ServiceAchievementSystem.Instance.UpdateAchievement("achcontaineroftypecardboard");
                    }
                    else if (MainRoot.Instance.unboxingModel.boxType == "box_wood")
                    {
                        QuestManager.Instance.AddQuestValue("containeroftypewood", 1);
                        ServiceAchievementSystem.Instance.UpdateAchievement("achcontaineroftypewood");
                    }
                    else if (MainRoot.Instance.unboxingModel.boxType == "box_stone")
                    {
                        QuestManager.Instance.AddQuestValue("containeroftypestone", 1);
                        ServiceAchievementSystem.Instance.UpdateAchievement("achcontaineroftypestone");
                    }
                    else if (MainRoot.Instance.unboxingModel.boxType == "box_silver")
                    {
                        QuestManager.Instance.AddQuestValue("containeroftypesilver", 1);
                        ServiceAchievementSystem.Instance.UpdateAchievement("achcontaineroftypesilver");
                    }
                    else if (MainRoot.Instance.unboxingModel.boxType == "box_metall")
                    {
                        QuestManager.Instance.AddQuestValue("containeroftypemetal", 1);
                        ServiceAchievementSystem.Instance.UpdateAchievement("achcontaineroftypemetal");
                    }
                }

                // Activate VFX
                lightParticle.Play();
                // The whole opening effect set plays at once; RefreshBox stops it again for the
                // next box.
                fillParticle.Play();
                openRaysParticle.Play();
                coreLightParticle.Play();
                itemPopUpParticle.Play();

                // Trigger Animation
                MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_REVEAL_ITEM, null));
            })
            .AddTo(this);

        // Helpers home hierarchy
        LoadModifyItem(MainRoot.Instance.mainModel.currentNumberHouse);

        // Boost inits
        InitializeBoosts();

        // Pizza render
        string pizzaState = MainRoot.Instance.mainModel.collectionClaimed.Find(x => x.Contains("items_bakingbread"));
        // List.Find returns null when no claimed collection id contains the text, so the pizza
        // stays hidden until such a collection is claimed.
        if (pizzaState != null)
        {
            pizza.SetActive(true);
        }

        // Detect Idle Timer
        if (MainRoot.Instance.boxSpawnerModel.lastDeliveryTime == 0)
        {
            // When lastDeliveryTime is zero, the scene opens in box selection. Otherwise a box
            // that already has no health, for example after offline damage, is replaced by the
            // next queued box, or by selection when the queue is empty.
            SwitchToBoxSelection();
        }
        else
        {
            if (MainRoot.Instance.unboxingModel.boxHealth.Value <= 0f)
            {
                if (MainRoot.Instance.boxSpawnerModel.boxes.Count == 0)
                {
                    SwitchToBoxSelection();
                }
                else
                {
                    RefreshBox();
                }
            }
        }

        //Exit game check
        Observable.EveryUpdate()
            .Where(_ => Input.GetKeyDown(KeyCode.Escape))
            .Subscribe(_ =>
            {
                // Unity reports the Android back key as KeyCode.Escape, so this per-frame check
                // forwards it to the view's back handling.
                unboxingView.HardwareBackButton();
            })
            .AddTo(disposable);
        // If selection mode was entered above, the selection camera is active and the boost panel
        // must stay hidden.
        if (selectingVCam.gameObject.activeSelf)
        {
            unboxingView.SetBoostPanel(false);
        }

        // Records the current time as the last interstitial time for the ad service.
        ServiceGoogleMobileAds.Instance.lastUnboxingInterstitial = DateTime.Now;
    }

    /// <summary>
    /// Called when is paused
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        // Saves only when the app goes to the background, not when it resumes.
        if (pause)
        {
            Save();
        }
    }

    /// <summary>
    /// Called when app going to quit
    /// </summary>
    private void OnApplicationQuit()
    {
        // Same save as on pause and on scene change, so the spawner and the idle timestamp are
        // stored on every way out.
        Save();
    }

    /// <summary>
    /// Activates only the entry of modifyItemList whose index equals the given house number and
    /// deactivates the rest; a number outside the list leaves all of them inactive.
    /// </summary>
    private void LoadModifyItem(int number)
    {
        for (int i = 0; i < unboxingView.modifyItemList.Count; i++)
        {
            if (i == number)
            {
                unboxingView.modifyItemList[i].SetActive(true);
            }
            else
            {
                unboxingView.modifyItemList[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Calls when object turn on
    /// </summary>
    private void OnEnable()
    {
        // A new CompositeDisposable is needed on every enable, because OnDisable disposes the old
        // one, and UniRx disposes anything later added to a disposed composite at once.
        disposable = new CompositeDisposable();

        // Only these ids reach OnMessage. An id handled there but missing from this filter would
        // never arrive, and MSG_QUESTS passes through to an empty branch.
        MessageBroker.Default.Receive<MessageBase>()
            .Where(msg => 
                msg.id == ServiceShareData.MSG_START_TAPPING            ||
                msg.id == ServiceShareData.MSG_REVEAL_ITEM              ||
                msg.id == ServiceShareData.MSG_BOOST                    ||
                msg.id == ServiceShareData.MSG_CLICK_AREA               ||
                msg.id == ServiceShareData.MSG_OPENBOX_ITEMS            ||
                msg.id == ServiceShareData.MSG_ACHIEVEMENT_GOTTEN       ||
                msg.id == ServiceShareData.MSG_IDLE_ITEMS_PREVIEW       ||
                msg.id == ServiceShareData.MSG_STORE                    ||
                msg.id == ServiceShareData.MSG_ACHIEVEMENT              ||
                msg.id == ServiceShareData.MSG_SETTINGS                 ||
                msg.id == ServiceShareData.MSG_LEVEL_INFO               ||
                msg.id == ServiceShareData.MSG_UPGRADE                  ||
                msg.id == ServiceShareData.MSG_QUESTS                   ||
                msg.id == ServiceShareData.MSG_NOTIFICATION_QUESTS      ||
                msg.id == ServiceShareData.MSG_RECYCLE                  ||
                msg.id == ServiceShareData.MSG_RECYCLE_NOT_AVAILABLE    ||
                msg.id == ServiceShareData.MSG_NOTIFICATION_ACHIEVEMENT ||
                msg.id == ServiceShareData.MSG_STORE_NOT_AVAILABLE      ||
                msg.id == ServiceShareData.MSG_LEVEL_UP_PREVIEW)
            .Subscribe(msg =>
            {
                OnMessage(msg);
            })
            .AddTo(disposable);

        MessageBroker.Default.Receive<MessageBase>()
            .Where(msg => msg.id == ServiceShareData.CHANGE_SCENE)
            .Subscribe(msg =>
            {
                // Progress is saved before the scene changes; msg.data must be the scene name as a
                // string.
                Save();
                SwitchScene((string) msg.data);
            })
            .AddTo(disposable);
    }

    /// <summary>
    /// Called when object being deactivated
    /// </summary>
    private void OnDisable()
    {
        // Ends every subscription added to disposable, including the helper and cooldown timers,
        // the message listeners and the upgrade buttons.
        disposable.Dispose();
    }

    private void SwitchScene(string sceneName)
    {
        MainRoot.Instance.SwitchScene(sceneName);
    }

    /// <summary>
    /// canStart is cleared, the spawner saves its queue, and the current time is stored in
    /// timePast, in the units IdleCalculations later divides by 1000 to get seconds. Then progress
    /// is saved.
    /// </summary>
    private void Save()
    {
        MainRoot.Instance.canStart = false;
        boxSpawner.Save();
        MainRoot.Instance.unboxingModel.timePast = MainRoot.Instance.GetLongTime();
        MainRoot.Instance.SaveProgressGameSparks();
    }

    /// <summary>
    /// Main click tapping processing
    /// </summary>
    private void OnMessage(MessageBase msg)
    {
        // Tap
        if (msg.id == ServiceShareData.MSG_CLICK_AREA)
        {
            // Dispatches every filtered message by id. MSG_CLICK_AREA data must be a Vector2
            // screen position, and it is cast before the state check, so a wrong type throws even
            // when the tap would be ignored.
            Vector2 mousePos = (Vector2)msg.data;
            // A tap damages only a box that is not opening and only in the Tapping state; a tap
            // during Preview moves on to the next box instead.
            if (isOpening.Value == false && state == UnboxingState.Tapping)
            {
                ComputeTapActive();

                if (isRage)
                {
                    int index = 0;
                    for (int i = 0; i < clickRage.Count; i++)
                    {
                        if (clickRage[i].IsAvailable())
                        {
                            index = i;
                            break;
                        }
                    }
                    clickRage[index].PlayClickRage();
                    Rect rect = (clickRage[index].transform.parent as RectTransform).rect;
                    // The screen position is scaled into the parent rect. For example, a tap at
                    // (540, 960) on a 1080×1920 screen with an 800×1200 rect gives the local
                    // position (400, 600).
                    clickRage[index].transform.localPosition = new Vector3(rect.width * (mousePos.x / Screen.width), rect.height * (mousePos.y / Screen.height), 0);
                }
                else
                {
                    int index = 0;
                    for (int i = 0; i < clickBasic.Count; i++)
                    {
                        if (clickBasic[i].IsAvailable())
                        {
                            index = i;
                            break;
                        }
                    }
                    clickBasic[index].PlayBasicClick();
                    Rect rect = (clickBasic[index].transform.parent as RectTransform).rect;
                    // Uses the same screen-to-rect scaling as the rage branch, applied to the
                    // basic animation.
                    clickBasic[index].transform.localPosition = new Vector3(rect.width * (mousePos.x / Screen.width), rect.height * (mousePos.y / Screen.height), 0);
                }

                // Tap Random Smoke
                if(UnityEngine.Random.Range(0, 100) <= 3)
                {
                    // Random.Range with int bounds excludes 100, so the values 0 to 3 give a 4 in
                    // 100 chance of smoke per tap.
                    boostEffects.RandomSmoke();
                }

                // The rage cooldown drains by one per tap rather than over time, since
                // CalculateCooldowns and IdleCalculations skip it. For example, 30 taps left of a
                // cooldown of 50 shows a fill of 0.6.
                if (MainRoot.Instance.unboxingModel.boostsCooldowns["rage"].Value > 0f)
                {
                    MainRoot.Instance.unboxingModel.boostsCooldowns["rage"].Value--;
                    ViewBoost view = unboxingView.boostsView.Find(b => b.boostName == "rage");
                    Boost boost = ServiceXml.Instance.GetBoost("rage", MainRoot.Instance.unboxingModel.boostsLVLs["rage"].Value);
                    float fill = MainRoot.Instance.unboxingModel.boostsCooldowns["rage"].Value / boost.cooldown;
                    view.imgCooldown.fillAmount = fill;
                }

                ServiceAchievementSystem.Instance.UpdateAchievement("achtapsamount");
            }
            else if(state == UnboxingState.Preview)
            {
                // state switches at once, so further taps fall into neither branch until
                // RefreshBox runs: isOpening is still true and the state is no longer Preview.
                state = UnboxingState.Tapping;

                if (MainRoot.Instance.boxSpawnerModel.boxes.Count == 0)
                {
                    // With an empty queue, the items stay on screen for 2 seconds and then go to
                    // box selection. Otherwise the next box arrives after 1 second and the items
                    // fade out over 2.5 seconds.
                    Observable.Timer(TimeSpan.FromSeconds(2f))
                    .Subscribe(_ => 
                    {
                        unboxingView.HideItems(0);
                        SwitchToBoxSelection();
                    })
                    .AddTo(disposable);
                }
                else
                {
                    Observable.Timer(TimeSpan.FromSeconds(1f))
                    .Subscribe(_ => 
                    {
                        RefreshBox();
                    })
                    .AddTo(disposable);

                    unboxingView.HideItems(2.5f);
                }
            }
        }

        // Set boost!
        else if (msg.id == ServiceShareData.MSG_BOOST)
        {
            string boostName = (string)msg.data;
            // Boost requests are dropped while not unboxing, for example during selection or
            // before waitTapping finishes.
            if (!String.IsNullOrEmpty(boostName) && isUnboxing)
            {
                OnBoostClick(boostName);
            }
        }

        //Collect coins mes
        else if (msg.id == ServiceShareData.MSG_REVEAL_ITEM)
        {
            unboxingView.SetUpgradePanel(false);
            unboxingView.SetBoostPanel(false);
            unboxingView.BarHealthHide();
            // Preview is what the next tap in the click branch looks for to move on to the next
            // box.
            state = UnboxingState.Preview;

            List<Item> savedItems = new List<Item>();

            int totalExp = 0;


            // Every item in the opened box is added to itemStorage and checked for completing its
            // collection, and its experience is summed for one AddExperience call.
            for (int i = 0; i < MainRoot.Instance.unboxingModel.boxItems.Count; i++)
            {
                string itemID = MainRoot.Instance.unboxingModel.boxItems[i];
                Item item = ServiceXml.Instance.GetItemById(itemID);
                totalExp += item.exp;
                MainRoot.Instance.mainModel.itemStorage.Add(item.id);

                savedItems.Add(item);

                Collection col = ServiceXml.Instance.GetCollectionById(item.collectionId);
                bool haveAllItems = false;
                // haveAllItems becomes true only when the collection is in collectionStorage, is
                // not yet claimed, and every one of its items is in itemStorage. The loop sets it
                // true after each item found and resets it and stops at the first missing item. An
                // empty item list leaves it false.
                if (!MainRoot.Instance.mainModel.collectionClaimed.Contains(col.id) &&
                    MainRoot.Instance.mainModel.collectionStorage.Contains(col.id))
                {
                    foreach (Item collectionItem in ServiceXml.Instance.GetItemsByCollectionId(col.id))
                    {
                        if (!MainRoot.Instance.mainModel.itemStorage.Contains(collectionItem.id))
                        {
                            haveAllItems = false;
                            break;
                        }
                        haveAllItems = true;
                    }
                }
                if (haveAllItems)
                {
                    // The result of CollectionClaimed is kept only while hasLeveledUp is false, so
                    // a true from an earlier claim or from experience is never overwritten by a
                    // later false.
                    if (!hasLeveledUp)
                    {
                        hasLeveledUp = MainRoot.Instance.CollectionClaimed(col);
                    }
                    else
                    {
                        MainRoot.Instance.CollectionClaimed(col);
                    }
                    recentlyClaimedCollections.Add(col);
                }
            }

            // Same keep-the-first-true rule for the box's total experience; the flag is cleared
            // only when a level-up message is published.
            if (!hasLeveledUp)
            {
                hasLeveledUp = MainRoot.Instance.AddExperience(totalExp);
            }
            else
            {
                MainRoot.Instance.AddExperience(totalExp);
            }

            unboxingView.ToggleBoxTracker(false);

            if (MainRoot.Instance.unboxingModel.boxItems.Count > 0)
            {
                // Random.Range with int bounds excludes the maximum: a box with minCurrency 10 and
                // maxCurrency 20 gives 10 to 19 coins, and equal bounds give exactly that amount.
                int coins = UnityEngine.Random.Range(box.minCurrency, box.maxCurrency);
                MainRoot.Instance.mainModel.softCurrency += coins;
                // After the view finishes showing the items, claimed collections are announced
                // first and any level-up follows as MSG_LEVEL_UP. With no collection, a level-up
                // is shown as MSG_LEVEL_UP_PREVIEW instead.
                unboxingView.ShowItems(coins, savedItems, () =>
                {
                    if (recentlyClaimedCollections.Count > 0)
                    {
                        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_COLLECTION_CLAIMED, recentlyClaimedCollections));
                        recentlyClaimedCollections = new List<Collection>();

                        if (hasLeveledUp)
                        {
                            hasLeveledUp = false;
                            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_LEVEL_UP, null));
                        }
                    }
                    else if (hasLeveledUp)
                    {
                        hasLeveledUp = false;
                        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_LEVEL_UP_PREVIEW, null));
                    }
                });
            }

            // Clearing the items keeps the same box from being rewarded twice, and it makes the
            // open handler skip quests for a box with no items left.
            MainRoot.Instance.unboxingModel.boxItems.Clear();
        }

        // New box
        else if (msg.id == ServiceShareData.MSG_START_TAPPING)
        {
            unboxingView.helpers.ForEach(h => h.Rest());

            // RefreshBox takes boxes[0] from the spawner queue, so this message must only come
            // when at least one box is queued.
            RefreshBox();

            // Turning off the selection camera makes Cinemachine blend back to the tapping camera;
            // waitTapping holds tapping until that blend ends.
            selectingVCam.gameObject.SetActive(false);

            StartCoroutine(waitTapping());

            unboxingView.SetBoosts(MainRoot.Instance.unboxingModel);
        }

        else if (msg.id == ServiceShareData.MSG_ACHIEVEMENT_GOTTEN)
        {
            // The achievement notification is held back until every listed panel is closed.
            StartCoroutine(WaitUntilReadyAch());
        }
        // IdleItems
        else if (msg.id == ServiceShareData.MSG_IDLE_ITEMS_PREVIEW)
        {
            // A true value credits the idle items exactly as a box reveal does. A false value
            // announces the resulting collections and level-ups and closes the panel.
            if ((bool) msg.data)
            {
                // The panel is shown with the idle currency, but this branch does not add that
                // currency to softCurrency.
                unboxingView.ShowIdleItemsPanel(MainRoot.Instance.boxSpawnerModel.idleItemsList,
                    MainRoot.Instance.boxSpawnerModel.idleCurrency);

                int totalIdleExp = 0;
                for (int i = 0; i < MainRoot.Instance.boxSpawnerModel.idleItemsList.Count; i++)
                {
                    string itemID = MainRoot.Instance.boxSpawnerModel.idleItemsList[i];
                    Item item = ServiceXml.Instance.GetItemById(itemID);
                    totalIdleExp += item.exp;
                    MainRoot.Instance.mainModel.itemStorage.Add(MainRoot.Instance.boxSpawnerModel.idleItemsList[i]);

                    bool haveAllItems = false;
                    Collection col = ServiceXml.Instance.GetCollectionById(item.collectionId);
                    // Uses the same collection-completion test as the box reveal above.
                    if (!MainRoot.Instance.mainModel.collectionClaimed.Contains(col.id) &&
                        MainRoot.Instance.mainModel.collectionStorage.Contains(col.id))
                    {
                        foreach (Item collectionItem in ServiceXml.Instance.GetItemsByCollectionId(col.id))
                        {
                            if (!MainRoot.Instance.mainModel.itemStorage.Contains(collectionItem.id))
                            {
                                haveAllItems = false;
                                break;
                            }
                            haveAllItems = true;
                        }
                    }
                    if (haveAllItems)
                    {
                        // Uses the same keep-the-first-true rule for hasLeveledUp as the box
                        // reveal.
                        if (!hasLeveledUp)
                        {
                            hasLeveledUp = MainRoot.Instance.CollectionClaimed(col);
                        }
                        else
                        {
                            MainRoot.Instance.CollectionClaimed(col);
                        }
                        recentlyClaimedCollections.Add(col);
                    }
                }

                if (!hasLeveledUp)
                {
                    hasLeveledUp = MainRoot.Instance.AddExperience(totalIdleExp);
                }
                else
                {
                    MainRoot.Instance.AddExperience(totalIdleExp);
                }

                // Clearing the list keeps the same idle items from being credited again on a later
                // preview.
                MainRoot.Instance.boxSpawnerModel.idleItemsList.Clear();
            }
            else
            {
                // Uses the same announce order as the reveal callback: collections with a possible
                // MSG_LEVEL_UP, or the level-up preview alone.
                if (recentlyClaimedCollections.Count > 0)
                {
                    MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_COLLECTION_CLAIMED, recentlyClaimedCollections));
                    recentlyClaimedCollections = new List<Collection>();

                    if (hasLeveledUp)
                    {
                        hasLeveledUp = false;
                        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_LEVEL_UP, null));
                    }
                }
                else if (hasLeveledUp)
                {
                    hasLeveledUp = false;
                    MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_LEVEL_UP_PREVIEW, null));
                }

                unboxingView.ToggleIdleItemButton(false);
                unboxingView.HideIdleItemsPanel();
            }
        }

        // Quests show/Hide msg
        else if (msg.id == ServiceShareData.MSG_QUESTS)
        {
        }

        // Store show/hide msg
        else if (msg.id == ServiceShareData.MSG_STORE)
        {
            bool val = (bool)msg.data;
            unboxingView.ToggleStore(val);
        }

        else if (msg.id == ServiceShareData.MSG_STORE_NOT_AVAILABLE)
        {
            unboxingView.ToggleStoreNotAvailable((bool)msg.data);
        }

        // Upgrades show/hide msg
        else if (msg.id == ServiceShareData.MSG_UPGRADE)
        {
            // A null payload opens the upgrade panel; otherwise the bool decides whether it opens
            // or closes.
            if (msg.data != null)
            {
                unboxingView.ToggleUpgrade((bool)msg.data);
            }
            else
            {
                unboxingView.ToggleUpgrade(true);
            }
        }

        // Achievements show/hide msg
        else if (msg.id == ServiceShareData.MSG_ACHIEVEMENT)
        {
            bool val = (bool)msg.data;
            unboxingView.ToggleAchievements(val);
        }

        // Settings show/hide msg
        else if (msg.id == ServiceShareData.MSG_SETTINGS)
        {
            bool val = (bool)msg.data;
            unboxingView.ToggleSettings(val);
        }

        // Level Area Show
        else if (msg.id == ServiceShareData.MSG_LEVEL_INFO)
        {
            bool val = (bool)msg.data;
            unboxingView.ToggleLevelInfo(val);
        }

        // Quest Notify
        else if (msg.id == ServiceShareData.MSG_NOTIFICATION_QUESTS)
        {
            unboxingView.ToggleQuestsNotification((bool)msg.data);
        }

        // Recycle show/Hide msg
        else if (msg.id == ServiceShareData.MSG_RECYCLE)
        {
            bool val = (bool)msg.data;
            unboxingView.ToggleRecycle(val);
        }

        // Recycle locked
        else if (msg.id == ServiceShareData.MSG_RECYCLE_NOT_AVAILABLE)
        {
            unboxingView.ToggleRecycleNotAvailable((bool)msg.data);
        }

        else if (msg.id == ServiceShareData.MSG_NOTIFICATION_ACHIEVEMENT)
        {
            // The payload is an int count passed to the achievement badge.
            unboxingView.AchievementsNotification((int)msg.data);
        }

        // A level reached: its panel shows until its own button closes it.
        else if (msg.id == ServiceShareData.MSG_LEVEL_UP_PREVIEW)
        {
            unboxingView.levelUpPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Sets isUnboxing only after the camera blend started by MSG_START_TAPPING has run. If the
    /// brain has not begun blending yet, the first wait covers those frames; the second waits until
    /// the blend is over.
    /// </summary>
    private IEnumerator waitTapping()
    {
        if(cameraBrain.ActiveBlend == null)
        {
            yield return new WaitWhile(() => cameraBrain.ActiveBlend == null);
        }

        yield return new WaitWhile(() => cameraBrain.ActiveBlend != null);
        isUnboxing = true;
        // Other listeners learn through this message that taps and boosts now apply.
        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_READY_TO_TAP, null));
    }

    /// <summary>
    /// Display numbers view
    /// </summary>
    private void RenderStats()
    {
        // Update level items
        lvl = ServiceXml.Instance.GetLevel(MainRoot.Instance.mainModel.level);

        // Store model
        MainModel _model = MainRoot.Instance.mainModel;

        // Render all views
        unboxingView.RenderLevel(_model.level);
        // Experience is shown against the exp value of the level entry for the current player
        // level.
        unboxingView.RenderExp(_model.exp, lvl.exp);
        unboxingView.RenderSoftCurrency(_model.softCurrency);
        unboxingView.RenderHardCurrency(_model.hardCurrency);
    }

    /// <summary>
    /// Initialize dmgs upon upgrades
    /// </summary>
    private void InitializeDamage()
    {
        // Tap damage is the only damage set here; helper damage has its own DefineHelperDamage.
        DefineTapActive();
    }

    /// <summary>
    /// Define helper damage after upgrade
    /// </summary>
    private void DefineHelperDamage()
    {
        // Reset before summing so that repeated calls after each helper upgrade don't add up.
        // Every helper key is included at whatever level it has, including 0.
        dmgTapPassive = 0;

        foreach (string helperName in MainRoot.Instance.unboxingModel.helpersLVLs.Keys)
        {
            dmgTapPassive += ServiceXml.Instance.GetHelperData(helperName, 
                MainRoot.Instance.unboxingModel.helpersLVLs[helperName].Value).damage;
        }
    }

    /// <summary>
    /// Define active tap damage after upgrade
    /// </summary>
    private void DefineTapActive()
    {
        // With isMegaDamage set, every tap deals a fixed 100000000 instead of the tap-upgrade
        // value.
        if (!MainRoot.Instance.isMegaDamage)
        {
            dmgTapActive = ServiceXml.Instance.GetTapActive(MainRoot.Instance.unboxingModel.tapActiveLVL.Value).dmg;
        }
        else
        {
            dmgTapActive = 100000000;
        }
    }

    /// <summary>
    /// Calc idle dmg
    /// </summary>
    private void IdleCalculations()
    {
        // Получаем количество секунд в которое геймер не играл (неважно, может быть вообще не заходил в игру).
        long tSec = MainRoot.Instance.unboxingModel.timePast;

        // Получаем тек. время.
        long cSec = MainRoot.Instance.GetLongTime();

        // A current time at or before the saved time applies nothing. Otherwise the gap is cut to
        // whole seconds: for example, a gap of 125,400 gives 125.
        if (cSec > tSec)
        {
            // Получаем разницу и переводим в секунды:
            int diff = (int) ((cSec - tSec) / 1000);

            // Уменьшаем кулдауны:
            foreach (string n in MainRoot.Instance.unboxingModel.boostsCooldowns.Keys)
            {
                // Rage is skipped because its cooldown drains per tap, not per second.
                if (n == "rage")
                    continue;

                // Cooldowns are floored at zero: 40 seconds left after 125 away gives 0, and 200
                // left gives 75.
                if (MainRoot.Instance.unboxingModel.boostsCooldowns[n].Value - diff < 0)
                {
                    MainRoot.Instance.unboxingModel.boostsCooldowns[n].Value = 0;
                }
                else
                {
                    MainRoot.Instance.unboxingModel.boostsCooldowns[n].Value -= diff;
                }
            }

            // Получаем нанесенный дамаг:
            float dmg = 0f;
            List<IdleDuration> durations = ServiceXml.Instance.GetDurations();

            // The away time fills the duration tiers in order, each tier dealing its percentage of
            // dmgTapPassive per second. With tiers (60 s, 100%) and (120 s, 50%), dmgTapPassive 10
            // and 125 seconds away, this gives 600, then 0.5 × 10 × 65 = 325, for 925 in all.
            // Seconds beyond the last tier add nothing.
            foreach (IdleDuration dur in durations)
            {
                if (diff > 0)
                {
                    if (diff > dur.duration)
                    {
                        diff -= dur.duration;
                        dmg += (dur.percentage / 100f) * dmgTapPassive * dur.duration;
                    }
                    else
                    {
                        dmg += (dur.percentage / 100f) * dmgTapPassive * diff;
                        diff = 0;
                    }
                }
            }

            // Получить ящики и предметы:
            if (dmg > 0)
            {
                // Damage larger than the remaining health goes to IdleBoxes. Damage equal to it
                // leaves health at exactly 0, which opens the box through isOpening as if it had
                // been tapped open.
                if (MainRoot.Instance.unboxingModel.boxHealth.Value - dmg < 0)
                {
                    IdleBoxes(dmg);
                }
                else
                {
                    MainRoot.Instance.unboxingModel.boxHealth.Value -= dmg;
                }
            }
            else
            {
                // With no offline damage there are no idle items to collect, so the button is
                // hidden.
                unboxingView.ToggleIdleItemButton(false);
            }
        }

        // Update cooldowns:
        ViewBoost viewRage = unboxingView.boostsView.Find(b => b.boostName == "rage");
        Boost cdRage = ServiceXml.Instance.GetBoost("rage",
            MainRoot.Instance.unboxingModel.boostsLVLs["rage"].Value);
        // Rage fill is remaining taps over its cooldown, and its button is usable only at zero.
        viewRage.imgCooldown.fillAmount = MainRoot.Instance.unboxingModel.boostsCooldowns["rage"].Value / cdRage.cooldown;
        viewRage.btnBoost.interactable = MainRoot.Instance.unboxingModel.boostsCooldowns["rage"].Value <= 0;

        ViewBoost viewDyno = unboxingView.boostsView.Find(b => b.boostName == "dynamite");
        Boost cdDyno = ServiceXml.Instance.GetBoost("dynamite",
            MainRoot.Instance.unboxingModel.boostsLVLs["dynamite"].Value);
        viewDyno.imgCooldown.fillAmount = MainRoot.Instance.unboxingModel.boostsCooldowns["dynamite"].Value / cdDyno.cooldown;
        MainRoot.Instance.unboxingModel.boostsCooldowns["dynamite"].Value += 0;
        // The fill then eases to 0 over the remaining seconds, matching CalculateCooldowns' drain
        // of one per second; the jackhammer and hammer blocks below do the same.
        viewDyno.imgCooldown.DOFillAmount(0, MainRoot.Instance.unboxingModel.boostsCooldowns["dynamite"].Value);
        viewDyno.btnBoost.interactable = MainRoot.Instance.unboxingModel.boostsCooldowns["dynamite"].Value <= 0;

        ViewBoost viewJack = unboxingView.boostsView.Find(b => b.boostName == "jackhammer");
        Boost cdJack = ServiceXml.Instance.GetBoost("jackhammer",
            MainRoot.Instance.unboxingModel.boostsLVLs["jackhammer"].Value);
        MainRoot.Instance.unboxingModel.boostsCooldowns["jackhammer"].Value += 0;
        viewJack.imgCooldown.fillAmount = MainRoot.Instance.unboxingModel.boostsCooldowns["jackhammer"].Value / cdJack.cooldown;
        viewJack.imgCooldown.DOFillAmount(0, MainRoot.Instance.unboxingModel.boostsCooldowns["jackhammer"].Value);
        viewJack.btnBoost.interactable = MainRoot.Instance.unboxingModel.boostsCooldowns["jackhammer"].Value <= 0;

        ViewBoost viewHammer = unboxingView.boostsView.Find(b => b.boostName == "hammer");
        Boost cdHammer = ServiceXml.Instance.GetBoost("hammer",
            MainRoot.Instance.unboxingModel.boostsLVLs["hammer"].Value);
        MainRoot.Instance.unboxingModel.boostsCooldowns["hammer"].Value += 0;
        viewHammer.imgCooldown.fillAmount = MainRoot.Instance.unboxingModel.boostsCooldowns["hammer"].Value / cdHammer.cooldown;
        viewHammer.imgCooldown.DOFillAmount(0, MainRoot.Instance.unboxingModel.boostsCooldowns["hammer"].Value);
        viewHammer.btnBoost.interactable = MainRoot.Instance.unboxingModel.boostsCooldowns["hammer"].Value <= 0;
    }

    /// <summary>
    /// Generates Boxes depending on party
    /// </summary>
    private void IdleBoxes(float dmgIdle)
    {
        int totalIdleCurrency = 0;

        // The current box's remaining health is paid first: 925 of damage against 300 health
        // leaves 625 for the queue.
        dmgIdle -= MainRoot.Instance.unboxingModel.boxHealth.Value;

        // Delete items from current box
        while (dmgIdle > 0 && MainRoot.Instance.unboxingModel.boxItems.Count > 0)
        {
            // Every item of the current box moves to the idle list without using more damage. The
            // box's coins are added once, when its last item is removed.
            string item = MainRoot.Instance.unboxingModel.boxItems[0];
            MainRoot.Instance.boxSpawnerModel.idleItemsList.Add(item);

            MainRoot.Instance.unboxingModel.boxItems.RemoveAt(0);

            if (MainRoot.Instance.unboxingModel.boxItems.Count == 0)
                totalIdleCurrency += UnityEngine.Random.Range(box.minCurrency, box.maxCurrency);
        }

        // Boxes and items...
        while (dmgIdle > 0)
        {
            // Each queued box whose health is strictly below the remaining damage is opened
            // offline: its items are rolled, its coins are added and it leaves the queue. The
            // first box the damage cannot break ends the loop, keeps its full health, and the
            // leftover is dropped. For example, 625 opens a box of 400, and the remaining 225 then
            // stops at a box of 500.
            Dictionary<string, int> collectionsRarity = new Dictionary<string, int>();
            Dictionary<string, int> itemsWeights = new Dictionary<string, int>();
            string myCollection = string.Empty;

            if (MainRoot.Instance.boxSpawnerModel.boxes.Count > 0)
            {
                string type = MainRoot.Instance.boxSpawnerModel.boxes[0];
                Box offlineBox = ServiceXml.Instance.GetBox(MainRoot.Instance.mainModel.level, type);
                if (dmgIdle > offlineBox.health)
                {
                    dmgIdle -= offlineBox.health;

                    for (int i = 0; i < offlineBox.itemsCount; i++)
                    {
                        // Random.value below rareChance picks from the rare collections for the
                        // player level, otherwise from the common ones. Unlike GenerateBoxItems,
                        // hardCodedItems are not used here.
                        if (UnityEngine.Random.value < offlineBox.rareChance)
                        {
                            collectionsRarity = ServiceXml.Instance.GetCollections(MainRoot.Instance.mainModel.level, "rare");
                        }
                        else
                        {
                            collectionsRarity = ServiceXml.Instance.GetCollections(MainRoot.Instance.mainModel.level, "common");
                        }
                        myCollection = collectionsRarity.From().TakeOne();

                        itemsWeights = ServiceXml.Instance.GetCollectionItems(myCollection);
                        string itemToAdd = itemsWeights.From().TakeOne();

                        MainRoot.Instance.boxSpawnerModel.idleItemsList.Add(itemToAdd);
                    }

                    totalIdleCurrency += UnityEngine.Random.Range(offlineBox.minCurrency, offlineBox.maxCurrency);
                    MainRoot.Instance.boxSpawnerModel.boxes.RemoveAt(0);
                }
                else
                {
                    dmgIdle = 0;
                }
            }
            else
            {
                break;
            }
        }

        // idleCurrency is overwritten with this run's total, and the collect button appears only
        // when at least one item was gathered.
        if (MainRoot.Instance.boxSpawnerModel.idleItemsList.Count > 0)
        {
            unboxingView.ToggleIdleItemButton(true);
            MainRoot.Instance.boxSpawnerModel.idleCurrency = totalIdleCurrency;
        }

        // Reload Boxes
        if (MainRoot.Instance.boxSpawnerModel.boxes.Count == 0)
        {
            // RefreshBox gives the next queued box full fresh health; with nothing left queued,
            // the scene goes to selection.
            SwitchToBoxSelection();
        }
        else
        {
            RefreshBox();
        }
    }

    /// <summary>
    /// Initialize boost buttons and subscribe
    /// </summary>
    private void InitializeBoosts()
    {
        // Every cooldown key needs a ViewBoost with the same boostName in boostsView, since the
        // Find result is used without a null check.
        foreach (string boost in MainRoot.Instance.unboxingModel.boostsCooldowns.Keys)
        {
            // View
            ViewBoost view = unboxingView.boostsView.Find(v => v.boostName == boost);
            Boost boostData = ServiceXml.Instance.GetBoost(boost, MainRoot.Instance.unboxingModel.boostsLVLs[boost].Value);

            // Set fill
            if (MainRoot.Instance.unboxingModel.boostsCooldowns[boost].Value > 0)
            {
                // A boost already cooling down shows its remaining share of the full cooldown as
                // the fill.
                view.imgCooldown.fillAmount = MainRoot.Instance.unboxingModel.boostsCooldowns[boost].Value / boostData.cooldown;
            }

            // Subscribe to CD
            MainRoot.Instance.unboxingModel.boostsCooldowns[boost].ObserveEveryValueChanged(x => x.Value)
                .Subscribe(x => 
                {
                    // The cooldown property is checked every frame. At zero or below the button is
                    // re-enabled, glows and clears its fill; above zero the text shows whole
                    // seconds, for example 12.75 shows "12".
                    if (x <= 0)
                    {
                        x = 0;
                        view.btnBoost.interactable = true;
                        view.btnBoost.animator.Play("Glow");
                        view.txtCooldown.text = string.Empty;
                        view.imgCooldown.fillAmount = 0;
                    }
                    else
                    {
                        // Update current CD
                        view.txtCooldown.text = ((int)x).ToString();
                    }
                })
                .AddTo(this);


            // Subscribe to boost push
            view.btnBoost.OnClickAsObservable()
                .Subscribe(_ => 
                {
                    // A press counts only when the cooldown is exactly 0. It then goes through
                    // MSG_BOOST to OnMessage, which also needs isUnboxing before calling
                    // OnBoostClick.
                    if (MainRoot.Instance.unboxingModel.boostsCooldowns[boost].Value == 0)
                    {
                        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_BOOST, view.boostName));
                    }
                })
                .AddTo(disposable);
        }
    }

    /// <summary>
    /// Init upgrade and ability items
    /// </summary>
    private void InitializeUpgradesAndAbilities()
    {
        // Tap Active
        ViewItemUpgrade viewUpgradeTapActive = unboxingView.itemsUpgradingView.Find(i => i.itemName == "tap active");
        TapUpgrade tap = ServiceXml.Instance.GetTapActive(MainRoot.Instance.unboxingModel.tapActiveLVL.Value);
        // Tap active and critical hit count as maxed at the level count, while helpers and boosts
        // below compare against the count minus one.
        bool maximum = tap.level >= ServiceXml.Instance.GetTapActiveCount();

        if (!maximum)
        {
            // Not maximum
            TapUpgrade tapNext = ServiceXml.Instance.GetTapActive(MainRoot.Instance.unboxingModel.tapActiveLVL.Value + 1);

            // A non-maxed entry shows the next price and the current damage with a " >> " suffix
            // for the next damage.
            viewUpgradeTapActive.Initialize("tap active", tap.level, maximum, tapNext.price,
                tap.dmg, "ui_unboxing_upgrade_tapActive");
            viewUpgradeTapActive.UpdateAbility(tap.level, maximum, tapNext.price, tap.dmg,
                " >> " + tapNext.dmg, string.Empty);
        }
        else
        {
            // Maximum
            viewUpgradeTapActive.Initialize("tap active", tap.level, maximum, 0,
                tap.dmg, "ui_unboxing_upgrade_tapActive");
            viewUpgradeTapActive.UpdateAbility(tap.level, maximum, 0, tap.dmg, string.Empty, string.Empty);
        }

        // Upg, base dmg click
        viewUpgradeTapActive.btnUpgrade.OnClickAsObservable()
            .Subscribe(_ => 
            {
                // tap is reassigned to the next level's data, shared with the code below it in
                // this handler, so the price checked and the level logged are those of the level
                // being bought.
                tap = ServiceXml.Instance.GetTapActive(MainRoot.Instance.unboxingModel.tapActiveLVL.Value + 1);
                if (MainRoot.Instance.mainModel.softCurrency >= tap.price)
                {
                    MainRoot.Instance.unboxingModel.tapActiveLVL.Value++;
                    MainRoot.Instance.mainModel.softCurrency -= tap.price;
                    ServiceFirebaseAnalytics.Instance.LogSpendSoftCurrency("tap_active_upgrade", tap.price);
                    ServiceFirebaseAnalytics.Instance.LogUpgradeUnboxing("tap_active", tap.level);
                    RenderStats();
                    // After the level rises, maximum and dmgTapActive are recomputed before the
                    // preview text is rebuilt.
                    maximum = MainRoot.Instance.unboxingModel.tapActiveLVL.Value >= ServiceXml.Instance.GetTapActiveCount();
                    InitializeDamage();

                    // Define text for upgrade preview:
                    tap = ServiceXml.Instance.GetTapActive(MainRoot.Instance.unboxingModel.tapActiveLVL.Value);
                    // Rebuilds the preview the same way as at setup, now from the new level.
                    if (!maximum)
                    {
                        TapUpgrade tapNext = ServiceXml.Instance.GetTapActive(MainRoot.Instance.unboxingModel.tapActiveLVL.Value + 1);
                        viewUpgradeTapActive.UpdateAbility(tap.level, maximum, tapNext.price, tap.dmg,
                            " >> " + tapNext.dmg, string.Empty);
                    }
                    else
                    {
                        viewUpgradeTapActive.UpdateAbility(tap.level, maximum, 0, tap.dmg, string.Empty, string.Empty);
                    }

                    AkSoundEngine.PostEvent("UpgradeButton", gameObject);

                    // GameAnaletics
                    ServiceGameAnalytics.Instance.LogTapActiveLevelUp(tap.level);

                    // Crashlytics
                    Crashlytics.Log("tap_active " + tap.level);

                    ServiceAchievementSystem.Instance.UpdateAchievement("achupgradetapactive");
                    QuestManager.Instance.AddQuestValue("upgradeboost", 1);
                }
                else
                {
                    // Shown whenever the player cannot afford the next level.
                    unboxingView.NotEnoughPanel(true);
                }
            });

        // Helpers
        foreach (string name in MainRoot.Instance.unboxingModel.helpersLVLs.Keys)
        {
            ViewItemUpgrade view = unboxingView.itemsUpgradingView.Find(i => i.itemName == name);
            // A helper counts as maxed one level below its data count: with 11 entries, level 10
            // is maxed.
            maximum = MainRoot.Instance.unboxingModel.helpersLVLs[name].Value >=
                ServiceXml.Instance.GetHelperDataCount(name) - 1;
            HelperData helperData = ServiceXml.Instance.GetHelperData(name,
                MainRoot.Instance.unboxingModel.helpersLVLs[name].Value);

            if (!maximum)
            {
                // Not maximum
                HelperData helperDataNext = ServiceXml.Instance.GetHelperData(name,
                    MainRoot.Instance.unboxingModel.helpersLVLs[name].Value + 1);

                view.Initialize(helperData.name, helperData.level, maximum, helperDataNext.price,
                    helperData.damage, helperData.preview);
                view.UpdateAbility(helperData.level, maximum, helperDataNext.price, helperData.damage,
                    " >> " + helperDataNext.damage, string.Empty);
            }
            else
            {
                // Maximum
                view.Initialize(helperData.name, helperData.level, maximum, 0, helperData.damage, helperData.preview);
                view.UpdateAbility(helperData.level, maximum, 0, helperData.damage, string.Empty, string.Empty);
            }

            // Observe model
            unboxingView.helpers.Find(h => h.hisName == helperData.id)
                .UpdateData(helperData);

            // Upg, damage passive
            view.btnUpgrade.OnClickAsObservable()
                .Subscribe(_ => 
                {
                    // helperData is declared inside the loop, so each button's closure has its own
                    // copy. It moves to the next level's data here but keeps its id, which the
                    // level subscription below relies on.
                    helperData = ServiceXml.Instance.GetHelperData(helperData.id,
                    MainRoot.Instance.unboxingModel.helpersLVLs[helperData.id].Value + 1);

                    if (MainRoot.Instance.mainModel.softCurrency >= helperData.price)
                    {
                        MainRoot.Instance.unboxingModel.helpersLVLs[helperData.id].Value++;

                        // Reaching level 1 means this helper was just unlocked, so its preview is
                        // shown.
                        if (MainRoot.Instance.unboxingModel.helpersLVLs[helperData.id].Value == 1)
                        {
                            unboxingView.HelperPreview(helperData.id, helperData.name);
                        }

                        MainRoot.Instance.mainModel.softCurrency -= helperData.price;

                        ServiceFirebaseAnalytics.Instance.LogSpendSoftCurrency(helperData.id, helperData.price);
                        ServiceFirebaseAnalytics.Instance.LogUpgradeUnboxing(helperData.id, helperData.level);

                        // GameAnaletics
                        ServiceGameAnalytics.Instance.LogHelperLevelUp(helperData.id, helperData.level);

                        // Crashlytics
                        Crashlytics.Log(helperData.id + " " + helperData.level);

                        RenderStats();

                        // After buying, maximum, helperData, the helper in the scene and
                        // dmgTapPassive are all refreshed to the new level before the preview text
                        // is rebuilt.
                        maximum = MainRoot.Instance.unboxingModel.helpersLVLs[helperData.id]
                            .Value >= ServiceXml.Instance.GetHelperDataCount(helperData.id) - 1;

                        helperData = ServiceXml.Instance.GetHelperData(helperData.id,
                            MainRoot.Instance.unboxingModel.helpersLVLs[helperData.id].Value);

                        // Observe model
                        unboxingView.helpers.Find(h => h.hisName == helperData.id)
                            .UpdateData(helperData);

                        DefineHelperDamage();

                        if (!maximum)
                        {
                            HelperData helperDataNext = ServiceXml.Instance.GetHelperData(helperData.id,
                                MainRoot.Instance.unboxingModel.helpersLVLs[helperData.id].Value + 1);

                            view.UpdateAbility(
                                MainRoot.Instance.unboxingModel.helpersLVLs[helperData.id].Value,
                                maximum, helperDataNext.price, helperData.damage,
                                " >> " + helperDataNext.damage, string.Empty);
                        }
                        else
                        {
                            view.UpdateAbility(
                                MainRoot.Instance.unboxingModel.helpersLVLs[helperData.id].Value,
                                maximum, helperData.price, helperData.damage,
                                string.Empty, string.Empty);
                        }

                        AkSoundEngine.PostEvent("UpgradeButton", gameObject);

                        // The helpers-opened achievement advances only on a helper's first level.
                        if (helperData.level == 1)
                        {
                            ServiceAchievementSystem.Instance.UpdateAchievement("achopendhelpers");
                        }
                        if (helperData.id == "alien")
                        {
                            ServiceAchievementSystem.Instance.UpdateAchievement("achupgradehelperalien");
                        }
                        else if (helperData.id == "fighter")
                        {
                            ServiceAchievementSystem.Instance.UpdateAchievement("achupgradehelperfighter");
                        }
                        else if (helperData.id == "gardener")
                        {
                            ServiceAchievementSystem.Instance.UpdateAchievement("achupgradehelpergardener");
                        }
                        else if (helperData.id == "girl")
                        {
                            ServiceAchievementSystem.Instance.UpdateAchievement("achupgradehelpergirl");
                        }
                        else if (helperData.id == "grandpa")
                        {
                            ServiceAchievementSystem.Instance.UpdateAchievement("achupgradehelpergrandpa");
                        }
                        else if (helperData.id == "unicorn")
                        {
                            ServiceAchievementSystem.Instance.UpdateAchievement("achupgradehelperunicorn");
                        }

                        // The badge on this entry is cleared, then CheckUpgradeNotification
                        // recounts the upgrades still waiting at level 0.
                        view.ToggleNotificaton(false);

                        // Событие об апгрейде:
                        CheckUpgradeNotification();
                    }
                    else
                    {
                        unboxingView.NotEnoughPanel(true);
                    }
                })
                .AddTo(disposable);


            // Subscription on change level of main
            MainRoot.Instance.mainModel.ObserveEveryValueChanged(m => m.level)
                .Subscribe(lvl =>
                {
                    // For example, player level 13 against the unicorn's 14 shows the entry as
                    // locked with "Level 14".
                    if (lvl >= helpersUnlockLVLs[helperData.id])
                    {
                        view.SetAvailabilityStatus(true, null);
                    }
                    else
                    {
                        view.SetAvailabilityStatus(false, "Level " + helpersUnlockLVLs[helperData.id]);
                    }
                })
                .AddTo(disposable);
        }


        // Boosts
        foreach (string name in MainRoot.Instance.unboxingModel.boostsLVLs.Keys)
        {
            // View generalization
            ViewItemUpgrade view = unboxingView.itemsUpgradingView.Find(i => i.itemName == name);
            // boost is per-loop, and its closure reassigns it to next-level data, so boost.id
            // stays the dictionary key while its level changes.
            var boost = ServiceXml.Instance.GetBoost(name, MainRoot.Instance.unboxingModel.boostsLVLs[name].Value);
            maximum = MainRoot.Instance.unboxingModel.boostsLVLs[name].Value >=
                ServiceXml.Instance.GetBoostCount(name) - 1;

            // Defining initing parameters
            if (!maximum)
            {
                var boostNext =
                    ServiceXml.Instance.GetBoost(name, MainRoot.Instance.unboxingModel.boostsLVLs[name].Value + 1);

                // Init per boost
                view.Initialize(name, boost.level, maximum, boostNext.price, boost.value, boost.preview);

                // Rage values are shown as multipliers with an "x" prefix.
                if (name == "rage")
                {
                    view.UpdateAbility(boost.level, maximum, boostNext.price, boost.value,
                        " >> x" + boostNext.value, "x");
                }
                else if (name == "hammer")
                {
                    // The hammer preview shows 6 × value: 1 + 2 + 3 is the sum of its first three
                    // escalating hits, each worth value × count in OnBoostClick.
                    view.UpdateAbility(boost.level, maximum, boostNext.price, (6 * boost.value),
                        " >> " + (6 * boostNext.value), string.Empty);
                }
                else if (name == "jackhammer")
                {
                    // The jackhammer preview is tap damage × (duration × 5 − 1) × value, where
                    // duration × 5 counts its 0.2-second ticks. For example, tap damage 10, a
                    // duration of 3 and a value of 2 give 10 × 14 × 2 = 280.
                    TapUpgrade tc = ServiceXml.Instance.GetTapActive(MainRoot.Instance.unboxingModel.tapActiveLVL.Value);
                    view.UpdateAbility(boost.level, maximum, boostNext.price,
                        (tc.dmg * ((boost.duration * 5f) - 1) * boost.value),
                        " >> " + (tc.dmg * ((boostNext.duration * 5 - 1)) * boostNext.value), string.Empty);
                }
                else
                {
                    // Dynamite
                    view.UpdateAbility(boost.level, maximum, boostNext.price, boost.value,
                        " >> " + boostNext.value, string.Empty);
                }
            }
            else
            {
                // A maxed boost has no next level, so it shows a price of 0 and no " >> " suffix.
                view.Initialize(name, boost.level, maximum, 0, boost.value, boost.preview);
                // Init per boost
                if (name == "rage")
                {
                    view.UpdateAbility(boost.level, maximum, 0, boost.value,
                        string.Empty, "x");
                }
                else if (name == "hammer")
                {
                    view.UpdateAbility(boost.level, maximum, 0, (6 * boost.value),
                         string.Empty, string.Empty);
                }
                else if (name == "jackhammer")
                {
                    TapUpgrade tc = ServiceXml.Instance.GetTapActive(MainRoot.Instance.unboxingModel.tapActiveLVL.Value);
                    view.UpdateAbility(boost.level, maximum, 0,
                        (tc.dmg * ((boost.duration * 5f) - 1) * boost.value),
                        string.Empty, string.Empty);
                }
                else
                {
                    // Dynamite
                    view.UpdateAbility(boost.level, maximum, 0, boost.value, string.Empty, string.Empty);
                }
            }


            // Click per update observe
            view.btnUpgrade.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    // The price checked is the next level's; boost keeps that data after a
                    // purchase.
                    boost = ServiceXml.Instance.GetBoost(boost.id, MainRoot.Instance.unboxingModel.boostsLVLs[boost.id].Value + 1);

                    if (MainRoot.Instance.mainModel.softCurrency >= boost.price)
                    {
                        MainRoot.Instance.unboxingModel.boostsLVLs[boost.id].Value++;
                        MainRoot.Instance.mainModel.softCurrency -= boost.price;

                        ServiceFirebaseAnalytics.Instance.LogSpendSoftCurrency(boost.id, boost.price);

                        RenderStats();

                        // boostCurrent is the data for the level just reached and feeds the
                        // preview and the analytics.
                        Boost boostCurrent = ServiceXml.Instance.GetBoost(boost.id, MainRoot.Instance.unboxingModel.boostsLVLs[boost.id].Value);
                        maximum = MainRoot.Instance.unboxingModel.boostsLVLs[boost.id].Value >=
                            ServiceXml.Instance.GetBoostCount(boost.id) - 1;


                        // Define preview text and its maximum
                        if (!maximum)
                        {
                            var boostNext =
                                ServiceXml.Instance.GetBoost(boost.id, MainRoot.Instance.unboxingModel.boostsLVLs[boost.id].Value + 1);

                            if (name == "rage")
                            {
                                view.UpdateAbility(boostCurrent.level, maximum, boostNext.price, boostCurrent.value,
                                    " >> x" + boostNext.value, "x");
                            }
                            else if (name == "hammer")
                            {
                                view.UpdateAbility(boost.level, maximum, boostNext.price, (6 * boostCurrent.value),
                                    " >> " + (6 * boostNext.value), string.Empty);
                            }
                            else if (name == "jackhammer")
                            {
                                TapUpgrade tc = ServiceXml.Instance.GetTapActive(MainRoot.Instance.unboxingModel.tapActiveLVL.Value);
                                view.UpdateAbility(boost.level, maximum, boostNext.price,
                                    (tc.dmg * ((boostCurrent.duration * 5f) - 1) * boostCurrent.value),
                                    " >> " + (tc.dmg * ((boostNext.duration * 5 - 1)) * boostNext.value), string.Empty);
                            }
                            else
                            {
                                // Dynamite
                                view.UpdateAbility(boost.level, maximum, boostNext.price, boostCurrent.value,
                                    " >> " + boostNext.value, string.Empty);
                            }
                        }
                        else
                        {
                            if (name == "rage")
                            {
                                view.UpdateAbility(boostCurrent.level, maximum, 0, boostCurrent.value,
                                    string.Empty, "x");
                            }
                            else if (name == "hammer")
                            {
                                view.UpdateAbility(boostCurrent.level, maximum, 0, (6 * boostCurrent.value),
                                    string.Empty, string.Empty);
                            }
                            else if (name == "jackhammer")
                            {
                                TapUpgrade tc = ServiceXml.Instance.GetTapActive(MainRoot.Instance.unboxingModel.tapActiveLVL.Value);
                                view.UpdateAbility(boostCurrent.level, maximum, 0,
                                    (tc.dmg * ((boostCurrent.duration * 5f) - 1) * boostCurrent.value),
                                    string.Empty, string.Empty);
                            }
                            else
                            {
                                // Dynamite
                                view.UpdateAbility(boostCurrent.level, maximum, 0, boostCurrent.value, 
                                    string.Empty, string.Empty);
                            }
                        }

                        AkSoundEngine.PostEvent("UpgradeButton", gameObject);

                        // GameAnaletics
                        ServiceGameAnalytics.Instance.LogBoostLevelUp(boostCurrent.id, boostCurrent.level);

                        // Crashlytics
                        Crashlytics.Log(boostCurrent.id + " " + boostCurrent.level);

                        ServiceFirebaseAnalytics.Instance.LogUpgradeUnboxing(boostCurrent.id, boostCurrent.level);
                        QuestManager.Instance.AddQuestValue("upgradeboost", 1);

                        if (boost.id == "rage")
                        {
                            ServiceAchievementSystem.Instance.UpdateAchievement("achupgradeboostrage");
                        }
                        else if (boost.id == "dynamite")
                        {
                            ServiceAchievementSystem.Instance.UpdateAchievement("achupgradeboostdynamite");
                        }
                        else if (boost.id == "jackhammer")
                        {
                            ServiceAchievementSystem.Instance.UpdateAchievement("achupgradeboostjackhammer");
                        }
                        else if (boost.id == "hammer")
                        {
                            ServiceAchievementSystem.Instance.UpdateAchievement("achupgradeboosthammer");
                        }

                        // The boost bar is refreshed so that the new level shows on it.
                        unboxingView.SetBoosts(MainRoot.Instance.unboxingModel);


                        view.ToggleNotificaton(false);
                        CheckUpgradeNotification();
                    }
                    else
                    {
                        unboxingView.NotEnoughPanel(true);
                    }
                })
                .AddTo(disposable);
            
            // Jackhammer damage is based on tap damage, so its preview is rebuilt whenever
            // tapActiveLVL changes. A UniRx ReactiveProperty also sends its current value on
            // Subscribe, so this runs once at setup.
            if(name == "jackhammer")
            {
                MainRoot.Instance.unboxingModel.tapActiveLVL.Subscribe(_ =>
                {
                    // The preview is refreshed only after the jackhammer's unlock level is
                    // reached.
                    if(MainRoot.Instance.mainModel.level >= boostsUnlockLVLs["jackhammer"])
                    {
                        Boost boostCurrent = ServiceXml.Instance.GetBoost("jackhammer", MainRoot.Instance.unboxingModel.boostsLVLs["jackhammer"].Value);
                        bool b_maximum = MainRoot.Instance.unboxingModel.boostsLVLs["jackhammer"].Value >=
                                ServiceXml.Instance.GetBoostCount("jackhammer") - 1;

                        if (!b_maximum)
                        {
                            var boostNext =
                                ServiceXml.Instance.GetBoost("jackhammer", MainRoot.Instance.unboxingModel.boostsLVLs["jackhammer"].Value + 1);

                            TapUpgrade tc = ServiceXml.Instance.GetTapActive(MainRoot.Instance.unboxingModel.tapActiveLVL.Value);
                            view.UpdateAbility(boostCurrent.level, b_maximum, boostNext.price,
                                (tc.dmg * ((boostCurrent.duration * 5f) - 1) * boostCurrent.value),
                                " >> " + (tc.dmg * ((boostNext.duration * 5 - 1)) * boostNext.value), string.Empty);
                        }
                        else
                        {
                            TapUpgrade tc = ServiceXml.Instance.GetTapActive(MainRoot.Instance.unboxingModel.tapActiveLVL.Value);
                            view.UpdateAbility(boostCurrent.level, b_maximum, 0,
                                (tc.dmg * ((boostCurrent.duration * 5f) - 1) * boostCurrent.value),
                                string.Empty, string.Empty);
                        }
                    }
                }).AddTo(disposable);
            }


            // Lock state is set at once here, then kept in step with the player level by the
            // subscription below.
            if (MainRoot.Instance.mainModel.level < boostsUnlockLVLs[boost.id])
            {
                view.SetAvailabilityStatus(false, "Level " + boostsUnlockLVLs[boost.id]);
            }
            else
            {
                view.SetAvailabilityStatus(true, null);
            }
            MainRoot.Instance.mainModel.ObserveEveryValueChanged(m => m.level)
                .Subscribe(lvl =>
                {
                    if (lvl >= boostsUnlockLVLs[boost.id])
                    {
                        view.SetAvailabilityStatus(true, null);
                    }
                    else
                    {
                        view.SetAvailabilityStatus(false, "Level " + boostsUnlockLVLs[boost.id]);
                    }
                })
                .AddTo(disposable);
        }

        // CriticalHit
        ViewItemUpgrade viewUpgradeCriticalHit = unboxingView.itemsUpgradingView.Find(i => i.itemName == "critical hit");
        CriticalHit ch = ServiceXml.Instance.GetCriticalHitByLevel(MainRoot.Instance.mainModel.criticalChanceLevel);
        // The critical hit counts as maxed at the full level count, like tap active.
        maximum = ch.level >= ServiceXml.Instance.GetCriticalHitsLevelCount();

        if (!maximum)
        {
            // Not maximum
            CriticalHit chNext = ServiceXml.Instance.GetCriticalHitByLevel(MainRoot.Instance.mainModel.criticalChanceLevel + 1);

            viewUpgradeCriticalHit.Initialize("critical hit", ch.level, maximum,
                chNext.price, ch.chance, "UpgradeIconTapCritical");
            viewUpgradeCriticalHit.UpdateAbility(ch.level, maximum, chNext.price, ch.chance,
                "% >> " + chNext.chance + "%", string.Empty);
        }
        else
        {
            // Maximum
            viewUpgradeCriticalHit.Initialize("critical hit", ch.level, maximum, 0,
                ch.chance, "UpgradeIconTapCritical");
            viewUpgradeCriticalHit.UpdateAbility(ch.level, maximum, 0, ch.chance, "%", string.Empty);
        }

        // Upg, base dmg click
        viewUpgradeCriticalHit.btnUpgrade.OnClickAsObservable()
            .Subscribe(_ =>
            {
                // ch becomes the next level's data for the price check.
                ch = ServiceXml.Instance.GetCriticalHitByLevel(MainRoot.Instance.mainModel.criticalChanceLevel + 1);

                if (MainRoot.Instance.mainModel.softCurrency >= ch.price)
                {
                    MainRoot.Instance.mainModel.criticalChanceLevel++;
                    MainRoot.Instance.mainModel.softCurrency -= ch.price;
                    ServiceFirebaseAnalytics.Instance.LogSpendSoftCurrency("critical_hit", ch.price);
                    ServiceFirebaseAnalytics.Instance.LogUpgradeUnboxing("critical_hit", ch.level);

                    // GameAnaletics
                    ServiceGameAnalytics.Instance.LogBoostLevelUp("critical_hit", ch.level);

                    // Crashlytics
                    Crashlytics.Log("critical_hit " + ch.level);

                    RenderStats();

                    // Define text for upgrade preview:
                    currentCriticalHit = ServiceXml.Instance.GetCriticalHitByLevel(MainRoot.Instance.mainModel.criticalChanceLevel);
                    // currentCriticalHit is refreshed first, so the next tap already uses the new
                    // chance; maximum is then recomputed from the raised level.
                    maximum = MainRoot.Instance.mainModel.criticalChanceLevel
                        >= ServiceXml.Instance.GetCriticalHitsLevelCount();

                    ch = ServiceXml.Instance.GetCriticalHitByLevel(MainRoot.Instance.mainModel.criticalChanceLevel + 1);

                    if (!maximum)
                    {
                        CriticalHit chNext = ServiceXml.Instance.GetCriticalHitByLevel(MainRoot.Instance.mainModel.criticalChanceLevel + 1);
                        viewUpgradeCriticalHit.UpdateAbility(currentCriticalHit.level, maximum, chNext.price,
                            currentCriticalHit.chance, "% >> " + chNext.chance + "%", string.Empty);
                    }
                    else
                    {
                        viewUpgradeCriticalHit.UpdateAbility(currentCriticalHit.level, maximum, 0,
                            currentCriticalHit.chance, "%", string.Empty);
                    }

                    AkSoundEngine.PostEvent("UpgradeButton", gameObject);
                }
                else
                {
                    unboxingView.NotEnoughPanel(true);
                }
            })
            .AddTo(disposable);

        // Subscribe to soft currency change
        MainRoot.Instance.mainModel.ObserveEveryValueChanged(m => m.softCurrency)
            .Subscribe(mon =>
            {
                // Every upgrade entry rechecks whether it is affordable each time soft currency
                // changes.
                foreach (ViewItemUpgrade ui in unboxingView.itemsUpgradingView)
                {
                    ui.IsAbleToBuy();
                }
            })
            .AddTo(disposable);

        MainRoot.Instance.mainModel.ObserveEveryValueChanged(m => m.level)
            .Subscribe(lvl => 
            {
                // A level change can unlock boosts or helpers, so the upgrade badges are
                // recounted.
                CheckUpgradeNotification();
            })
            .AddTo(disposable);
    }

    /// <summary>
    /// Delay cooldowns per tick
    /// </summary>
    private void CalculateCooldowns()
    {
        // Each 0.25-second tick subtracts 0.25 from every positive cooldown except rage, which
        // drains per tap: 2.5 seconds reaches 0 after ten ticks. Keys are compared ignoring case.
        foreach (string boostName in MainRoot.Instance.unboxingModel.boostsCooldowns.Keys)
        {
            if (boostName.ToLower() == "rage".ToLower()) continue;

            MainRoot.Instance.unboxingModel.boostsCooldowns[boostName].Value +=
                MainRoot.Instance.unboxingModel.boostsCooldowns[boostName].Value <= 0 ? 0 : -0.25f;
        }
    }

    /// <summary>
    /// Make click damage
    /// </summary>
    private void SumHelperDamage()
    {
        // The box plays its hit reaction only when helpers deal damage. Health is subtracted
        // without a clamp, and the buffered health handler in Start floors it at zero.
        if (dmgTapPassive > 0)
        {
            boxBehaviour.OnClick(MainRoot.Instance.unboxingModel);
        }
        MainRoot.Instance.unboxingModel.boxHealth.Value -= dmgTapPassive;
    }

    /// <summary>
    /// Take current tap damage, making effects
    /// </summary>
    private void ComputeTapActive()
    {
        // Random.value lies between 0 and 1, so a chance of 5 gives about a 5% critical. A
        // critical deals ten times dmgTapActive.
        if(UnityEngine.Random.value <= (0.01f * currentCriticalHit.chance))
        {
            // Health is clamped between 0 and the total: 30 health under a critical of 10 × 12 =
            // 120 becomes 0, which opens the box.
            MainRoot.Instance.unboxingModel.boxHealth.Value = Mathf.Clamp(MainRoot.Instance.unboxingModel.boxHealth.Value - 10 * dmgTapActive, 0, MainRoot.Instance.unboxingModel.boxHealthTotal);

            if (boxBehaviour != null)
            {
                boxBehaviour.OnClick(MainRoot.Instance.unboxingModel);
            }

            // The int casts drop fractions for the achievement and the number shown: 12.7 is
            // counted as 12.
            ServiceAchievementSystem.Instance.UpdateAchievement("achdamagedone", (int)(10 * dmgTapActive));
            damageTextSpawner.SpawnNumberCriticalHit((int)(10 * dmgTapActive));
            AkSoundEngine.PostEvent("CriticalHit", this.gameObject);
        }
        else
        {
            // A normal tap uses the same clamp with plain dmgTapActive.
            MainRoot.Instance.unboxingModel.boxHealth.Value = Mathf.Clamp(MainRoot.Instance.unboxingModel.boxHealth.Value - dmgTapActive, 0, MainRoot.Instance.unboxingModel.boxHealthTotal);

            if (boxBehaviour != null)
            {
                boxBehaviour.OnClick(MainRoot.Instance.unboxingModel);
            }

            ServiceAchievementSystem.Instance.UpdateAchievement("achdamagedone", (int)dmgTapActive);
            damageTextSpawner.SpawnNumber((int)dmgTapActive);
            AkSoundEngine.PostEvent("Tap", this.gameObject);
        }
    }

    /// <summary>
    /// Initiating selecting state
    /// </summary>
    private void SwitchToBoxSelection()
    {
        // Leaves tapping: hides the box bar and boosts, stops effects and removes the box, then
        // shows the bottom UI after one second.
        unboxingView.ToggleBoxTracker(true);
        unboxingView.SetBoostPanel(false);
        boostEffects.StopAllAnimations();
        unboxingView.BarHealthHide();

        // Destroy current box
        if (currentBox != null)
        {
            Destroy(currentBox);
        }

        Observable.Timer(TimeSpan.FromSeconds(1f))
            .Subscribe(_ =>
            {
                unboxingView.ToggleBottomAndCurrency(true);
            })
            .AddTo(this);

        // isUnboxing false blocks boosts, and Selection stops both tap damage and helper damage.
        isUnboxing = false;
        state = UnboxingState.Selection;

        droneController.DroneMissionAbort();
        boxSpawner.CheckBoxes();
        // Turning on the selection camera starts a blend; MSG_START_TAPPING later turns it off
        // again.
        selectingVCam.gameObject.SetActive(true);
    }

    /// <summary>
    /// Make new unopened box with animation
    /// </summary>
    private void InitializeBox()
    {
        unboxingView.BarHealthShow();

        Destroy(currentBox);
        // The prefab path is "Prefabs/" followed by the box's type.
        GameObject boxGo = ServiceResources.Load<GameObject>("Prefabs/" + box.type);

        currentBox = Instantiate(boxGo, parentBox);
        currentBox.transform.localPosition = Vector3.zero;
        boxBehaviour = currentBox.GetComponent<BoxBehaviour>();

        // Animaitons
        Sequence seq = DOTween.Sequence();
        // The box starts 3 units up and tilted 10 degrees. Drop and straightening run together
        // over 0.2 seconds, smoke plays on landing, and a squash to 0.8 height and back takes 0.4
        // seconds more, 0.6 seconds in all.
        currentBox.transform.localPosition = new Vector3(0, 3f, 0);
        currentBox.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 10f));
        seq.Append(currentBox.transform.DOLocalMoveY(0, 0.2f).OnComplete(() => { boostEffects.RandomSmoke(); }));
        seq.Insert(0, currentBox.transform.DOLocalRotate(Vector3.zero, 0.2f));
        seq.Append(currentBox.transform.DOScale(new Vector3(1f, 0.8f, 1f), 0.2f));
        seq.Append(currentBox.transform.DOScale(new Vector3(1f, 1f, 1f), 0.2f));
    }

    /// <summary>
    /// Make items in current box
    /// </summary>
    private void GenerateBoxItems()
    {
        // box is re-read for the new boxType and player level, and health and total are both reset
        // to its health, so the bar starts full.
        box = ServiceXml.Instance.GetBox(MainRoot.Instance.mainModel.level, MainRoot.Instance.unboxingModel.boxType);
        MainRoot.Instance.unboxingModel.boxHealth.Value = box.health;
        MainRoot.Instance.unboxingModel.boxHealthTotal = box.health;
        MainRoot.Instance.unboxingModel.boxItems = new List<string>();

        Dictionary<string, int> collectionsRarity = new Dictionary<string, int>();
        Dictionary<string, int> itemsWeights = new Dictionary<string, int>();
        string myCollection = string.Empty;

        for (int i = 0; i < box.itemsCount; i++)
        {
            // For example, a rareChance of 0.2 takes about one slot in five from the rare
            // collections.
            if (UnityEngine.Random.value < box.rareChance)
            {
                collectionsRarity = ServiceXml.Instance.GetCollections(MainRoot.Instance.mainModel.level, "rare");
            }
            else
            {
                collectionsRarity = ServiceXml.Instance.GetCollections(MainRoot.Instance.mainModel.level, "common");
            }

            myCollection = collectionsRarity.From().TakeOne();
            itemsWeights = ServiceXml.Instance.GetCollectionItems(myCollection);

            string itemToAdd;

            // HARDCODED
            if (MainRoot.Instance.mainModel.hardCodedItems.Count > 0)
            {
                // Queued hardCodedItems are used first, one per slot from the front, replacing the
                // roll. The collection is still rolled for that slot but goes unused.
                itemToAdd = MainRoot.Instance.mainModel.hardCodedItems[0];
                MainRoot.Instance.mainModel.hardCodedItems.RemoveAt(0);
            }
            else
            {
                itemToAdd = itemsWeights.From().TakeOne();
            }

            MainRoot.Instance.unboxingModel.boxItems.Add(itemToAdd);
        }
    }

    /// <summary>
    /// Re-generate box and renew animation shown
    /// </summary>
    private void RefreshBox()
    {
        // Starts the next box from the spawner queue: effects stop, boxes[0] becomes the current
        // type and is removed, so the queue must not be empty.
        lightParticle.Stop();
        fillParticle.Stop();
        openRaysParticle.Stop();
        coreLightParticle.Stop();
        itemPopUpParticle.Stop();

        state = UnboxingState.Tapping;
        MainRoot.Instance.unboxingModel.boxType = MainRoot.Instance.boxSpawnerModel.boxes[0];
        MainRoot.Instance.boxSpawnerModel.boxes.RemoveAt(0);
        // isOpening is cleared before GenerateBoxItems writes positive health, so the next drop to
        // zero registers as a change and opens the box again.
        isOpening.Value = false;

        if (currentBox != null)
        {
            Destroy(currentBox);
        }

        unboxingView.SetBoostPanel(true);
        unboxingView.ToggleBottomAndCurrency(true);
        unboxingView.SetBoosts(MainRoot.Instance.unboxingModel);

        isUnboxing = true;
        GenerateBoxItems();
        InitializeBox();
    }

    /// <summary>
    /// User push on boost
    /// </summary>
    private void OnBoostClick(string name)
    {
        // VIEW
        ViewBoost view = unboxingView.boostsView.Find(b => b.boostName == name);

        // DATA
        Boost boost = ServiceXml.Instance.GetBoost(name, MainRoot.Instance.unboxingModel.boostsLVLs[name].Value);

        // View decrease
        view.btnBoost.interactable = false;
        // The button stays disabled for the whole active time and cooldown. The fill runs
        // clockwise from 0 to 1 over the active time as a timer.
        view.imgCooldown.fillClockwise = true;

        // Push cooldown
        view.imgCooldown.DOFillAmount(1, boost.duration).ChangeStartValue(0f).SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                // When the active time ends the cooldown starts. Rage's cooldown then drains per
                // tap; the other boosts' fill eases from 1 to 0 over the cooldown in seconds.
                MainRoot.Instance.unboxingModel.boostsCooldowns[name].Value = boost.cooldown;
                view.imgCooldown.fillClockwise = false;

                if (name == "rage")
                {
                    // Ending rage recomputes tap damage from its level, undoing the multiplier
                    // applied at activation.
                    DefineTapActive();
                    isRage = false;
                    AkSoundEngine.PostEvent("RageOn", this.gameObject);
                    AkSoundEngine.SetState("InGameMusic", "Unbox");
                }
                else
                {
                    view.imgCooldown.DOFillAmount(0, boost.cooldown).ChangeStartValue(1f).SetEase(Ease.Linear);
                }
            });

        // Boost discharge
        Vector3 camTransform = tappingVCam.transform.position;
        // The camera position is captured before the shake, so each shake step ends by moving back
        // to it over 0.5 seconds.
        if (name == "rage")
        {
            tappingVCam.transform.DOShakePosition(1f, 0.5f, 15, 0f, false, true)
                .SetDelay(0.3f)
                .OnStepComplete(() =>
                {
                    tappingVCam.transform.DOMove(camTransform, 0.5f);
                });

            // Taps are multiplied until rage ends: 20 × 3 = 60 per tap.
            dmgTapActive *= boost.value;
            isRage = true;

            boostEffects.RageEffect();
            AkSoundEngine.PostEvent("RageOn", gameObject);
            AkSoundEngine.SetState("InGameMusic", "UnboxRage");
            QuestManager.Instance.AddQuestValue("usedboostrage", 1);
            ServiceAchievementSystem.Instance.UpdateAchievement("achuseboostrage");
        }
        else if (name == "dynamite")
        {
            // Dynamite is one unclamped hit of value; the buffered health handler floors the
            // result at zero.
            MainRoot.Instance.unboxingModel.boxHealth.Value -= boost.value;

            damageTextSpawner.SpawnDynamiteDamage((int)boost.value);
            boostEffects.DynamiteEffect();
            ServiceAchievementSystem.Instance.UpdateAchievement("achdamagedone", (int)boost.value);
            AkSoundEngine.PostEvent("BoostGeneric", gameObject);
            AkSoundEngine.PostEvent("BoostDynamite", gameObject);
            QuestManager.Instance.AddQuestValue("usedboostdynamite", 1);
            ServiceAchievementSystem.Instance.UpdateAchievement("achuseboostdynamite");
        }
        else if (name == "jackhammer")
        {
            // The per-tick damage is fixed when the boost starts and includes any rage multiplier
            // active at that moment. It lands every 0.2 seconds for the boost's duration.
            float dmg = dmgTapActive * boost.value;

            Observable.Timer(TimeSpan.FromSeconds(0.2f))
                .RepeatSafe()
                .Take(TimeSpan.FromSeconds(boost.duration))
                .Do(_ =>
                {
                    MainRoot.Instance.unboxingModel.boxHealth.Value -= dmg;
                    damageTextSpawner.SpawnJackHammerDamage((int)dmg);
                    ServiceAchievementSystem.Instance.UpdateAchievement("achdamagedone", (int)dmg);
                })
                .Subscribe()
                .AddTo(disposable);

            boostEffects.JackHammerEffect();
            AkSoundEngine.PostEvent("BoostGeneric", gameObject);
            AkSoundEngine.PostEvent("BoostJackHammer", gameObject);
            QuestManager.Instance.AddQuestValue("usedboostjackhammer", 1);
            ServiceAchievementSystem.Instance.UpdateAchievement("achuseboostjackhammer");
        }
        else if (name == "hammer")
        {
            // The hammer ticks every third of its duration and hits harder each time (value ×
            // count), and the stream's completion adds one more escalating hit. For example, a
            // value of 100 gives 100, then 200, and so on.
            float intervalAmount = boost.duration / 3;
            float dmg = 0;
            int count = 0;

            boostEffects.HammerEffect();

            Observable.Timer(TimeSpan.FromSeconds(intervalAmount))
                .RepeatSafe()
                .Take(TimeSpan.FromSeconds(boost.duration))
                .Do(_ =>
                {
                    count++;
                    dmg = boost.value * count;
                    MainRoot.Instance.unboxingModel.boxHealth.Value -= dmg;
                    damageTextSpawner.SpawnHammerDamage((int)dmg);
                    ServiceAchievementSystem.Instance.UpdateAchievement("achdamagedone", (int)dmg);
                })
                .DoOnCompleted(() =>
                {
                    count++;
                    dmg = boost.value * count;
                    MainRoot.Instance.unboxingModel.boxHealth.Value -= dmg;
                    damageTextSpawner.SpawnHammerDamage((int)dmg);
                    ServiceAchievementSystem.Instance.UpdateAchievement("achdamagedone", (int)boost.value);
                })
                .Subscribe()
                .AddTo(disposable);

            AkSoundEngine.PostEvent("BoostGeneric", gameObject);
            AkSoundEngine.PostEvent("BoostHammer",gameObject);
            QuestManager.Instance.AddQuestValue("usedboosthammer", 1);
            ServiceAchievementSystem.Instance.UpdateAchievement("achuseboosthammer");
        }
    }

    /// <summary>
    /// Get upg notification
    /// </summary>
    private void CheckUpgradeNotification()
    {
        // Counts boosts and helpers that are still at level 0 but unlocked for the player's level,
        // leaving out "girl". Each one is badged with its level-1 price. For example, at level 5
        // with nothing bought, dynamite, jackhammer and grandpa give a count of 3.
        bool showNotification = false;
        int count = 0;

        foreach (string boost in MainRoot.Instance.unboxingModel.boostsLVLs.Keys)
        {
            if(MainRoot.Instance.unboxingModel.boostsLVLs[boost].Value == 0
                && MainRoot.Instance.mainModel.level >= boostsUnlockLVLs[boost])
            {
                Boost boostNext = ServiceXml.Instance.GetBoost(boost, MainRoot.Instance.unboxingModel.boostsLVLs[boost].Value + 1);

                ViewItemUpgrade view = unboxingView.itemsUpgradingView.Find(i => i.itemName == boost);
                view.ToggleNotificaton(true);
                view.SetPrice(boostNext.price);
                showNotification = true;
                ++count;
            }
        }

        foreach (string helper in MainRoot.Instance.unboxingModel.helpersLVLs.Keys)
        {
            if (MainRoot.Instance.unboxingModel.helpersLVLs[helper].Value == 0
                && MainRoot.Instance.mainModel.level >= helpersUnlockLVLs[helper] && helper != "girl")
            {
                HelperData helperNext = ServiceXml.Instance.GetHelperData(helper, MainRoot.Instance.unboxingModel.helpersLVLs[helper].Value + 1);

                ViewItemUpgrade view = unboxingView.itemsUpgradingView.Find(i => i.itemName == helper);
                view.ToggleNotificaton(true);
                view.SetPrice(helperNext.price);
                showNotification = true;
                ++count;
            }
        }

        // The overall badge shows when at least one entry qualifies, along with the number of
        // entries.
        unboxingView.ToggleUpgradeNotification(showNotification, count);
    }

    private IEnumerator WaitUntilReadyAch()
    {
        // Waits until all six panels are closed, then pauses 0.2 seconds and checks again. If one
        // reopened, a new run of this coroutine starts and this one ends; otherwise the
        // notification plays.
        yield return new WaitWhile(() => 
        { 
            return unboxingView.panelStore.activeSelf    ||
            unboxingView.panelSettings.activeSelf        ||
            unboxingView.panelQuests.activeSelf          ||
            unboxingView.panelAchievements.activeSelf    ||
            unboxingView.panelUpgrade.activeSelf         ||
            unboxingView.panelRecycle.activeSelf;
        });

        yield return new WaitForSeconds(0.2f);

        if (unboxingView.panelStore.activeSelf           ||
            unboxingView.panelSettings.activeSelf        ||
            unboxingView.panelQuests.activeSelf          ||
            unboxingView.panelAchievements.activeSelf    ||
            unboxingView.panelUpgrade.activeSelf         ||
            unboxingView.panelRecycle.activeSelf)
        {
            StartCoroutine(WaitUntilReadyAch());
        }
        else
        {
            PlayNotification();
        }
    }

    /// <summary>
    /// Shared by AchievementNotificationAnimation and StopNotificationIfNeeded: true while the
    /// Spine animation is meant to play.
    /// </summary>
    private bool notifIsPlaying;

    /// <summary>
    /// Starts the animation together with a watcher that cuts it off if any panel opens while it
    /// runs.
    /// </summary>
    private void PlayNotification()
    {
        notifIsPlaying = true;
        StartCoroutine(AchievementNotificationAnimation());
        ServiceAchievementSystem.Instance.NotificationDelay();
        StartCoroutine(StopNotificationIfNeeded());
    }

    private IEnumerator AchievementNotificationAnimation()
    {
        notifIsPlaying = true;

        notificationSpine.gameObject.SetActive(true);
        notificationSpine.AnimationState.SetAnimation(0, notificationSpine.startingAnimation, false);
        // Waits for the length of the starting animation on track 0, then hides the Spine object.
        yield return new WaitForSeconds(notificationSpine.AnimationState.GetCurrent(0).Animation.Duration);

        notifIsPlaying = false;

        notificationSpine.gameObject.SetActive(false);
    }

    private IEnumerator StopNotificationIfNeeded()
    {
        // Runs every frame while the animation plays or the notification button is active. Opening
        // any listed panel empties track 0 and clears the flag; the loop ends once both conditions
        // are false.
        while (notifIsPlaying || ServiceAchievementSystem.Instance.CheckIfNotifBtnActive())
        {
            if (unboxingView.panelStore.activeSelf ||
                unboxingView.panelSettings.activeSelf ||
                unboxingView.panelQuests.activeSelf ||
                unboxingView.panelAchievements.activeSelf ||
                unboxingView.panelUpgrade.activeSelf ||
                unboxingView.panelRecycle.activeSelf)
            {
                StopAchNotif();
                notifIsPlaying = false;
            }

            yield return null;
        }
    }

    private void StopAchNotif()
    {
        // SetEmptyAnimation with a mix time of 0 clears track 0 at once, and the notification
        // button is then deactivated.
        notificationSpine.AnimationState.SetEmptyAnimation(0, 0);
        ServiceAchievementSystem.Instance.DeactivateNotificationButton();
    }

    #endregion
}

/*
 * Drives the room's guided tutorials as a chain of stages, each gated by a boolean in
 * mainModel.tutorialProgress and started by StartTutorAfterGirl, which picks the first unfinished
 * stage in a fixed order. Most stages disable inactiveButtons and often the camera and player
 * scripts, show one named hint object from the tutorials list, then enable one control at a time.
 * Each step subscribes to a click or a MessageBroker message from inside the previous step's
 * handler, until the last step marks the stage complete, logs it to analytics and usually calls
 * StartTutorAfterGirl again. The Girlfriend, CharacterCustomization and Recycle stages can also
 * start mid-session through watchers set up in StartTutor on claimed items, the level-up panel or
 * broker messages. Looping coroutines replay finger hints until a flag such as itemSelected flips,
 * while ServiceShareData.roomState and MainRoot.SetTutorialIsRunning tell the rest of the game a
 * tutorial is under way.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using DG.Tweening;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.EventSystems;
using System;
using UniRx;

public class TutorialRoom : MonoBehaviour {

    /// <summary>
    /// Hint objects, each found by its GameObject name (for example "GoToUnboxing", "OpenStorage",
    /// "DragReward", "YouAreFree"). A stage shows a hint by activating it, and HideAllTutors
    /// deactivates every entry. List.Find returns null for an absent name and most lookups use the
    /// result directly, so every name a stage asks for has to be present.
    /// </summary>
    public List<GameObject> tutorials;
    /// <summary>
    /// Room buttons locked while a stage runs by setting Button.enabled. Stages re-enable single
    /// buttons by name: "btnUnboxing", "btnStorage", "btnQuest" or "btnRecycle". The one named
    /// "level" is switched off at level 1 and skipped by several restore loops.
    /// </summary>
    public List<Button> inactiveButtons;
    /// <summary>
    /// Customize panel buttons, looked up by the names "CustomizeButton", "ConfrimBtn" and
    /// "DeleteBtn".
    /// </summary>
    public List<Button> customizeButtons;
    /// <summary>
    /// Panned along X by DOTween in several stages. Its CameraMotor, CameraBehaviour and CameraMove
    /// components are switched off before such a pan and back on in the tween's OnComplete.
    /// </summary>
    public Transform mainCamera;
    /// <summary>
    /// Long-press indicator shared by the LongTap and CharacterCustomization stages. Each stage
    /// moves it to its own local position before its hint loop starts.
    /// </summary>
    public Animator longTapAnimator;
    private CompositeDisposable disposable;

    /// <summary>
    /// Customize-stage references: the storage scroll view, three reward lists, three finger hints,
    /// the rotation and scale sliders, and the anchor image. Children of the reward lists carry
    /// RewardItem components. Floor child 0 is the item the player is guided to pick, and the
    /// customize stages disable the trigger and delete button of every other floor child.
    /// </summary>
    [Header ("Customize:")]
    public ScrollRect scrollCustomize;
    public Transform floorRewardList;
    public Transform wallRewardList;
    public Transform planeRewardList;
    public GameObject selectRewardFinger;
    public GameObject dragFinger;
    public GameObject rotateFinger;
    public Slider sliderRotation;
    public Slider sliderScale;
    /// <summary>
    /// The confirm steps wait until this image shows anchorAvailable (compared by reference) before
    /// offering the confirm button. Its raycastTarget is turned off once the item is placed.
    /// </summary>
    public Image imgAnchor;
    public Sprite anchorAvailable;
    /// <summary>
    /// Exit flag for SelectPuta, set when MSG_ROOM_DEFAULT_POSITION_ANCHOR arrives during a
    /// customize stage.
    /// </summary>
    private bool itemSelected;
    /// <summary>
    /// Taken from the GameObject carried by MSG_ROOM_DEFAULT_POSITION_ANCHOR. The confirm
    /// coroutines poll its isReadyToConfirmTutor.
    /// </summary>
    private RewardTransformation rewardTransformation;
    /// <summary>
    /// startSelectAnimationCor is the SelectPuta loop. selectAnimationCor is the most recent
    /// one-shot SelectAnimation it started, which the reward's pointer-down handler stops.
    /// </summary>
    private Coroutine startSelectAnimationCor;
    private Coroutine selectAnimationCor;
    /// <summary>
    /// tweenFill is the fill tween of the current SelectAnimation. Pointer down kills it without
    /// completing, then resets the fill to 0.
    /// </summary>
    private Tweener tweenFill;
    private Tweener tweenFade;
    /// <summary>
    /// Looping finger coroutines for the drag and rotate hints. Both loop forever and end only
    /// through StopCoroutine.
    /// </summary>
    private Coroutine dragAnimationCor;
    private Coroutine rotateAnimationCor;

    /// <summary>
    /// Unlike the other containers, this one comes from the field initializer rather than OnEnable.
    /// It holds the entire nested Quests chain, which disposes it after the close click.
    /// </summary>
    private CompositeDisposable questsDisposable = new CompositeDisposable();
    /// <summary>
    /// Claim and close buttons of the quest panel, driven step by step by QuestsTutor.
    /// </summary>
    [Header("Quests")]
    public Button btnClaimQuests;
    public Button btnCloseQuests;

    /// <summary>
    /// Character panel buttons, found by the names "btnClose", "hatLeft", "ConfrimBtn" and
    /// "CancelBtn". charCustomizeFinger is the finger for the long-press hint on the player.
    /// </summary>
    [Header ("CharCustomize")]
    public List<Button> charCustomizeButtons;
    public GameObject charCustomizeFinger;
    /// <summary>
    /// Exit flag for CharLongTapPuta, set when MSG_CHARACTER_CUSTOMIZATION arrives.
    /// </summary>
    private bool longTapCharSelected;
    private Coroutine startCharLongTapAnimationCor;
    private Coroutine charLongTapAnimationCor;
    /// <summary>
    /// Holds the claimed-items watcher from StartTutor, the btnClose hook and the btnOk hook made
    /// by WaitLvlUp. Disposing it ends all of them together.
    /// </summary>
    private CompositeDisposable claimedDisposable;
    /// <summary>
    /// Set once btnClose is hooked. The count watcher fires again on later claims and would
    /// otherwise add another btnClose subscription each time.
    /// </summary>
    private bool charCloseHooked;

    /// <summary>
    /// Recycle panel buttons, found by the names "btnOk", "duplicatesButton", "yesBTN" and "claim".
    /// </summary>
    [Header("Recycle")]
    public List<Button> recycleButtons;
    /// <summary>
    /// Holds the level-up panel watcher and any btnOk hooks it adds. The first btnOk click disposes
    /// it, ending them all.
    /// </summary>
    private CompositeDisposable lvlUpDisposable;

    /// <summary>
    /// lvlUpPanel's activeSelf is watched by StartTutor and checked by WaitLvlUp. view supplies the
    /// panels CloseTutor checks.
    /// </summary>
    [Space]
    public GameObject lvlUpPanel;
    public ViewMenu view;

    [Header("LongTap")]
    public GameObject longTapFinger;
    private Coroutine startLongTapAnimationCor;
    private Coroutine longTapAnimationCor;
    private bool longTapRewardSelected;
    private Coroutine finishTutorCor;
    private Coroutine closeTutorCor;

    /// <summary>
    /// MoveBackRTs is called on this presenter when the room returns to its main state after the
    /// girlfriend dialogue. claimedGFDisposable holds the two-step message hook from StartTutor.
    /// </summary>
    [Header("Girlfriend")]
    public PresenterGirl girlPresenter;
    private CompositeDisposable claimedGFDisposable;

    /// <summary>
    /// Shown over the casino slot object at the end of the slot stage.
    /// </summary>
    [Header("Slots")]
    public GameObject slotFinger;

    //////////////////////////////////////////////////////////////////

    private void OnEnable () {
        // Creates fresh containers each time the component is enabled, because OnDisable disposes
        // them and a disposed CompositeDisposable disposes anything added to it straight away.
        // Unity calls OnEnable before Start, so these exist when StartTutor subscribes into them.
        disposable = new CompositeDisposable ();
        claimedDisposable = new CompositeDisposable ();
        lvlUpDisposable = new CompositeDisposable ();
        claimedGFDisposable = new CompositeDisposable ();
    }

    /// <summary>
    /// Ends every subscription held in the field containers. Containers local to a stage method,
    /// such as customizeDisposable or recycleDisposable, are not reached from here.
    /// </summary>
    private void OnDisable () {
        disposable.Dispose ();
        claimedDisposable.Dispose ();
        lvlUpDisposable.Dispose ();
        questsDisposable.Dispose ();
        claimedGFDisposable.Dispose ();
    }

    /// <summary>
    /// Runs before Start, so StartTutor and StartTutorAfterGirl already see the reordered list.
    /// When a Slots entry exists and is false and "items_casino" has been claimed, that entry moves
    /// to index 0. For example, ["items_spy", "items_casino"] becomes ["items_casino",
    /// "items_spy"]. The ContainsKey guard lets a progress table without a Slots key skip this
    /// step.
    /// </summary>
    private void Awake () {
        if (MainRoot.Instance.mainModel.tutorialProgress.ContainsKey ("Slots") && !MainRoot.Instance.mainModel.tutorialProgress["Slots"] && MainRoot.Instance.mainModel.collectionClaimed.Contains ("items_casino")) {
            MainRoot.Instance.mainModel.collectionClaimed.Remove ("items_casino");
            MainRoot.Instance.mainModel.collectionClaimed.Insert (0, "items_casino");
        }
    }

    /// <summary>
    /// Clears the running flag before any stage decides whether to set it again.
    /// </summary>
    private void Start () {
        MainRoot.Instance.SetTutorialIsRunning (false);
        StartTutor ();
    }

    /// <summary>
    /// Sets up the event-driven triggers for later stages, then runs StartTutorAfterGirl once for
    /// whichever stage can start right away.
    /// </summary>
    private void StartTutor () {
        // At level 1 the button named "level" is switched off. Find can return null here, so the
        // result is checked.
        if (MainRoot.Instance.mainModel.level == 1) {
            var level = inactiveButtons.Find (b => b.name == "level");
            if (level != null) {
                level.enabled = false;
            }
        }

        // Two-step hook for the girlfriend stage. After MSG_GIRL_CLAIMED it waits for the next
        // MSG_LOCK_PLAYER_CONTROL, reruns StartTutorAfterGirl and disposes claimedGFDisposable,
        // which ends both subscriptions. Each MSG_GIRL_CLAIMED before that adds another inner
        // subscription to the same container.
        if (MainRoot.Instance.mainModel.tutorialProgress.ContainsKey ("Girlfriend") && !MainRoot.Instance.mainModel.tutorialProgress["Girlfriend"]) {
            MessageBroker.Default.Receive<MessageBase> ()
                .Where (msg => msg.id == ServiceShareData.MSG_GIRL_CLAIMED)
                .Subscribe (__ => {
                    MessageBroker.Default.Receive<MessageBase> ()
                        .Where(msg2 => msg2.id == ServiceShareData.MSG_LOCK_PLAYER_CONTROL)
                        .Subscribe(___ => {
                            StartCoroutine(StartTutorAfterGirl());
                            claimedGFDisposable.Dispose();
                        }).AddTo (claimedGFDisposable);
                        
                }).AddTo (claimedGFDisposable);
        }
        // Indexes "CharacterCustomization" without ContainsKey, so that key must exist.
        // ObserveEveryValueChanged checks collectionClaimed.Count each frame and emits the current
        // count, then every change. Once "items_spy" is claimed, btnClose is hooked to WaitLvlUp.
        // The exception is when the girlfriend stage is pending and both magazines are claimed:
        // then nothing is hooked and the watcher waits for a later change. Example: girlfriend
        // pending, claimed holds items_spy and items_magazines1 only, so the hook is made.
        if (!MainRoot.Instance.mainModel.tutorialProgress["CharacterCustomization"]) {
            MainRoot.Instance.mainModel.collectionClaimed.ObserveEveryValueChanged (c => c.Count)
                    .Subscribe (_ => {
                        if (!charCloseHooked && MainRoot.Instance.mainModel.collectionClaimed.Contains ("items_spy")) {
                            if (MainRoot.Instance.mainModel.tutorialProgress.ContainsKey ("Girlfriend") && !MainRoot.Instance.mainModel.tutorialProgress["Girlfriend"]) {
                                if (!MainRoot.Instance.mainModel.collectionClaimed.Contains ("items_magazines1") || !MainRoot.Instance.mainModel.collectionClaimed.Contains ("items_magazines2")) {
                                    charCloseHooked = true;
                                    // The Find result is used directly, so a button named
                                    // "btnClose" must be in charCustomizeButtons.
                                    charCustomizeButtons.Find (b => b.name == "btnClose").OnClickAsObservable ()
                                        .Subscribe (__ => {
                                            StartCoroutine (WaitLvlUp ());
                                        }).AddTo (claimedDisposable);
                                }
                            }
                            else {
                                charCloseHooked = true;
                                charCustomizeButtons.Find (b => b.name == "btnClose").OnClickAsObservable ()
                                    .Subscribe (__ => {
                                        StartCoroutine (WaitLvlUp ());
                                    }).AddTo (claimedDisposable);
                            }
                        }
                    }).AddTo (claimedDisposable);
        }
        
        // Watches the level-up panel's activeSelf, emitting the current value and then every open
        // and close. From level 6 on, it hooks btnOk to RecycleTutor in two cases. If the
        // girlfriend stage is pending, at least one magazine must be unclaimed, plus items_spy
        // unclaimed when CharacterCustomization is pending. Otherwise, either
        // CharacterCustomization must be done or items_spy unclaimed. Each qualifying emission
        // adds another btnOk subscription; the first click disposes lvlUpDisposable, removing them
        // all along with this watcher.
        if (!MainRoot.Instance.mainModel.tutorialProgress["Recycle"]) {
            lvlUpPanel.ObserveEveryValueChanged (p => p.activeSelf)
                    .Subscribe (_ => {
                        if (MainRoot.Instance.mainModel.level >= 6) {
                            if (MainRoot.Instance.mainModel.tutorialProgress.ContainsKey ("Girlfriend") && !MainRoot.Instance.mainModel.tutorialProgress["Girlfriend"]) {
                                if (!MainRoot.Instance.mainModel.collectionClaimed.Contains ("items_magazines1") || !MainRoot.Instance.mainModel.collectionClaimed.Contains ("items_magazines2")) {
                                    if (!MainRoot.Instance.mainModel.tutorialProgress["CharacterCustomization"]) {
                                        if (!MainRoot.Instance.mainModel.collectionClaimed.Contains ("items_spy")) {
                                            recycleButtons.Find (b => b.name == "btnOk").OnClickAsObservable ()
                                                .Subscribe (__ => {
                                                    // Sends MSG_LOCK_PLAYER_CONTROL with false before
                                                    // the stage starts. Disposing lvlUpDisposable
                                                    // afterwards ends this click subscription, its
                                                    // siblings and the panel watcher.
                                                    MessageBroker.Default.Publish (MessageBase.Create (this, ServiceShareData.MSG_LOCK_PLAYER_CONTROL, false));
                                                    RecycleTutor ();
                                                    lvlUpDisposable.Dispose ();
                                                }).AddTo (lvlUpDisposable);
                                        }
                                    }
                                    else {
                                        recycleButtons.Find (b => b.name == "btnOk").OnClickAsObservable ()
                                            .Subscribe (__ => {
                                                MessageBroker.Default.Publish (MessageBase.Create (this, ServiceShareData.MSG_LOCK_PLAYER_CONTROL, false));
                                                RecycleTutor ();
                                                lvlUpDisposable.Dispose ();
                                            }).AddTo (lvlUpDisposable);
                                    }
                                }
                            }
                            else if (!MainRoot.Instance.mainModel.tutorialProgress["CharacterCustomization"]){
                                if (!MainRoot.Instance.mainModel.collectionClaimed.Contains ("items_spy")) {
                                    recycleButtons.Find (b => b.name == "btnOk").OnClickAsObservable ()
                                        .Subscribe (__ => {
                                            MessageBroker.Default.Publish (MessageBase.Create (this, ServiceShareData.MSG_LOCK_PLAYER_CONTROL, false));
                                            RecycleTutor ();
                                            lvlUpDisposable.Dispose ();
                                        }).AddTo (lvlUpDisposable);
                                }
                            }
                            else {
                                // Reached when the girlfriend stage is done or absent and
                                // CharacterCustomization is done. This branch starts RecycleTutor
                                // without sending MSG_LOCK_PLAYER_CONTROL.
                                recycleButtons.Find (b => b.name == "btnOk").OnClickAsObservable ()
                                        .Subscribe (__ => {
                                            RecycleTutor ();
                                            lvlUpDisposable.Dispose ();
                                        }).AddTo (lvlUpDisposable);
                            }
                        }
                    }).AddTo (lvlUpDisposable);
        }
        
        // Starts the stage that needs no trigger; the subscriptions above only cover stages that
        // become due mid-session.
        StartCoroutine(StartTutorAfterGirl());
    }

    /// <summary>
    /// Starts at most one pending stage per call. If any claimed entry starts with
    /// "items_magazines", it first waits 0.5 s, then until roomState is no longer cutscene; the
    /// break makes one match enough. The first four stages run in fixed order: GoToUnboxing,
    /// CustomizeRoom, LongTap, Quests. Only when all four are done are Girlfriend,
    /// CharacterCustomization, Recycle and Slots tried, in that order. Completed stages call this
    /// again, so the chain moves on one stage at a time.
    /// </summary>
    private IEnumerator StartTutorAfterGirl(){
        // A reference to the live list, so the checks after the wait see claims made during it.
        var claimedList = MainRoot.Instance.mainModel.collectionClaimed;

        for(int i=0;i<claimedList.Count;i++){
            if(claimedList[i].StartsWith("items_magazines")){
                yield return new WaitForSeconds(0.5f);
                yield return new WaitWhile(() => ServiceShareData.roomState == RoomState.cutscene);
                break;
            }
        }
       
        // These four keys are indexed directly, so each must be in tutorialProgress.
        if(!MainRoot.Instance.mainModel.tutorialProgress["GoToUnboxing"]){
            GoToUnboxingTutor();
        } else if (!MainRoot.Instance.mainModel.tutorialProgress["CustomizeRoom"]){
            CustomizeRoomTutor();
        } else if (!MainRoot.Instance.mainModel.tutorialProgress["LongTap"]){
            LongTapTutor();
        } else if (!MainRoot.Instance.mainModel.tutorialProgress["Quests"]){
            QuestsTutor();
        } else {
            // Example: the first four stages are done, Girlfriend is false and claimed contains
            // "items_magazines2". The wait above runs, then claimedGFDisposable is disposed so the
            // StartTutor hook cannot start the stage again, and GirlfriendTutor begins.
            if (MainRoot.Instance.mainModel.tutorialProgress.ContainsKey ("Girlfriend") && !MainRoot.Instance.mainModel.tutorialProgress["Girlfriend"]
                && (claimedList.Contains ("items_magazines1") || claimedList.Contains ("items_magazines2"))) {
                claimedGFDisposable.Dispose ();
                GirlfriendTutor ();
            } else if (!MainRoot.Instance.mainModel.tutorialProgress["CharacterCustomization"] && MainRoot.Instance.mainModel.collectionClaimed.Contains ("items_spy")) {
                claimedDisposable.Dispose ();
                CharacterCustomization();
            } else if (!MainRoot.Instance.mainModel.tutorialProgress["Recycle"] && MainRoot.Instance.mainModel.level >= 6) {
                lvlUpDisposable.Dispose ();
                RecycleTutor ();
            } else if (MainRoot.Instance.mainModel.tutorialProgress.ContainsKey ("Slots") && !MainRoot.Instance.mainModel.tutorialProgress["Slots"] && claimedList.Contains ("items_casino")) {
                StartSlotTutor ();
            }
        }
        yield return null;
    }

    /// <summary>
    /// Started by the btnClose hook. After 0.1 s, if the level-up panel is showing, the character
    /// stage waits for that panel's btnOk click; otherwise it starts at once. Either path sends
    /// MSG_LOCK_PLAYER_CONTROL with false, then disposes claimedDisposable, which also ends the
    /// claimed-items watcher and the btnClose hook.
    /// </summary>
    private IEnumerator WaitLvlUp () {
        yield return new WaitForSeconds (0.1f);
        if (lvlUpPanel.activeSelf) {
            recycleButtons.Find (b => b.name == "btnOk").OnClickAsObservable ()
                .Subscribe (__ => {
                    MessageBroker.Default.Publish (MessageBase.Create (this, ServiceShareData.MSG_LOCK_PLAYER_CONTROL, false));
                    CharacterCustomization();
                    claimedDisposable.Dispose ();
                }).AddTo (claimedDisposable);
        }
        else {
            MessageBroker.Default.Publish (MessageBase.Create (this, ServiceShareData.MSG_LOCK_PLAYER_CONTROL, false));
            CharacterCustomization();
            claimedDisposable.Dispose ();
        }
    }

    /// <summary>
    /// First stage. The camera is placed at local x -13. A DOTween sequence then pans it to world x
    /// 13 over 5 s after a 0.3 s delay, and to the player's x over 2.5 s after another 0.25 s,
    /// about 8.05 s in all. Only then does the hint appear. Two seconds later its "finger" child
    /// shows and btnUnboxing is enabled; clicking it marks GoToUnboxing complete and clears the
    /// running flag.
    /// </summary>
    private void GoToUnboxingTutor () {
        MainRoot.Instance.SetTutorialIsRunning (true);

        foreach (var btn in inactiveButtons) {
            btn.enabled = false;
        }

        ServiceShareData.roomState = RoomState.tutorial;
        var player = GameObject.FindGameObjectWithTag ("Player");
        mainCamera.localPosition = new Vector3 (-13f, mainCamera.localPosition.y, mainCamera.localPosition.z);

        Sequence sequence = DOTween.Sequence ();

        sequence.Append (mainCamera.DOMoveX (13f, 5f).SetDelay (0.3f).SetEase (Ease.Linear));
        // The player's x is read while the sequence is built, so player movement during the first
        // pan does not change this target.
        sequence.Append (mainCamera.DOMoveX (player.transform.position.x, 2.5f).SetDelay (0.25f).SetEase (Ease.Linear));
        sequence.Play ().OnComplete (() => {
            var tutorial = tutorials.Find (t => t.name == "GoToUnboxing");
            tutorial.SetActive (true);

            // Observable.Timer fires once and completes, so this subscription is not stored.
            Observable.Timer (TimeSpan.FromSeconds (2)).Subscribe (_ => {
                var finger = tutorial.transform.Find("finger");
                finger.gameObject.SetActive (true);

                var unboxingBtn = inactiveButtons.Find (b => b.name == "btnUnboxing");
                unboxingBtn.enabled = true;

                // Local container that the click handler disposes, so the completion code runs for
                // one click only.
                var disposeBtn = new CompositeDisposable ();
                unboxingBtn.OnClickAsObservable ().Subscribe (act => {
                        ServiceShareData.roomState = RoomState.nothing;
                        MainRoot.Instance.mainModel.tutorialProgress["GoToUnboxing"] = true;
                        ServiceGameAnalytics.Instance.LogCompletedTutorial ("GoToUnboxing");
                        ServiceFirebaseAnalytics.Instance.LogTutorialComplete ("GoToUnboxing");
                        Fabric.Crashlytics.Crashlytics.Log ("tutorial_complete GoToUnboxing");

                        MainRoot.Instance.SetTutorialIsRunning (false);
                        disposeBtn.Dispose ();
                    }).AddTo (disposeBtn);
                
            });
        });

    }

    /// <summary>
    /// Guides the player through placing the first floor item. The steps are: open storage, open
    /// the customize panel, press the first floor reward, receive MSG_ROOM_DEFAULT_POSITION_ANCHOR,
    /// drag until MSG_CUSTOMIZE_PLACED reports true, press and release the rotation slider, then
    /// confirm in CheckReadyToConfirm. Each step subscribes the next from inside its handler, so
    /// they can only fire in this order.
    /// </summary>
    private void CustomizeRoomTutor () {
        MainRoot.Instance.SetTutorialIsRunning (true);

        ServiceShareData.roomState = RoomState.tutorial;

        foreach (var btn in inactiveButtons) {
            btn.enabled = false;
        }

        var tutorStorage = tutorials.Find (t => t.name == "OpenStorage");
        tutorStorage.SetActive (true);

        var btnStorage = inactiveButtons.Find (b => b.name == "btnStorage");
        btnStorage.enabled = true;

        // Holds the storage, customize and anchor subscriptions. The anchor handler disposes it,
        // so the opening part runs once.
        var customizeDisposable = new CompositeDisposable ();

        btnStorage.OnClickAsObservable ()
            .Subscribe (_ => {
                HideAllTutors ();
                btnStorage.enabled = false;

                foreach (var btn in customizeButtons) {
                    btn.enabled = false;
                }

                var tutorCustomize = tutorials.Find (t => t.name == "OpenCustomize");
                tutorCustomize.SetActive (true);

                var btnCustomizeFurniture = customizeButtons.Find (b => b.name == "CustomizeButton");
                btnCustomizeFurniture.enabled = true;

                btnCustomizeFurniture.OnClickAsObservable ()
                    .Subscribe (__ => {
                        HideAllTutors ();

                        scrollCustomize.enabled = false;

                        // Starts at 1, so child 0 stays the only selectable floor item.
                        for (int i = 1; i < floorRewardList.childCount; i++) {
                            floorRewardList.GetChild (i).GetComponent <RewardItem> ().trigger.enabled = false;
                            floorRewardList.GetChild (i).GetComponent <RewardItem> ().deleteButton.enabled = false;
                        }

                        // GetChild(0) needs at least one child in floorRewardList.
                        var reward = floorRewardList.GetChild (0).GetComponent <RewardItem> ();

                        // Starts the select hint loop, which repeats until itemSelected becomes
                        // true.
                        startSelectAnimationCor = StartCoroutine (SelectPuta (reward.fill));

                        // Pressing the reward stops the current hint cycle: the finger hides, the
                        // fill tweens are killed without completing, the fill is reset to empty
                        // and fully opaque, and the running SelectAnimation is stopped. The
                        // SelectPuta loop keeps running and can start a new cycle once no touch
                        // rests on "reward_common".
                        EventTrigger.Entry pointerDown = new EventTrigger.Entry ();
                        pointerDown.eventID = EventTriggerType.PointerDown;
                        pointerDown.callback.AddListener ((e) => {
                            selectRewardFinger.SetActive (false);
                            tweenFill.Kill (false);
                            tweenFade.Kill (false);
                            reward.fill.fillAmount = 0;
                            var color = reward.fill.color;
                            color.a = 1f;
                            reward.fill.color = color;
                            StopCoroutine (selectAnimationCor);
                        });

                        // Subscribed before the pointer-down entry is added at the end of this
                        // handler.
                        MessageBroker.Default.Receive<MessageBase> ()
                            .Where (msg => msg.id == ServiceShareData.MSG_ROOM_DEFAULT_POSITION_ANCHOR)
                            .Subscribe (msg => {
                                HideAllTutors ();

                                // Stops the loop. itemSelected is set as well, which would also
                                // end SelectPuta's while condition.
                                StopCoroutine (startSelectAnimationCor);

                                itemSelected = true;

                                // Detaches the pointer-down entry so later presses on the reward
                                // no longer reset its fill.
                                reward.trigger.triggers.Remove (pointerDown);

                                // If the message carries no GameObject, rewardTransformation keeps
                                // its earlier value. The pointer-up handler below only starts the
                                // confirm check when it is non-null.
                                var go = msg.data as GameObject;
                                if (go != null) {
                                    rewardTransformation = go.GetComponent <RewardTransformation> ();
                                }

                                // The slider stays off until the item has been placed.
                                sliderRotation.enabled = false;

                                StartDragAnimation ();

                                // PlaceRewardTutor stops the drag hint whenever the anchor is
                                // pressed. It stays subscribed until a successful placement
                                // removes it.
                                EventGenerator.onOnAnchorDown += PlaceRewardTutor;

                                var placeDisposable = new CompositeDisposable ();
                                // The data is cast to bool, so MSG_CUSTOMIZE_PLACED must carry a
                                // bool. True moves on to the rotate step; false replays the drag
                                // hint.
                                MessageBroker.Default.Receive<MessageBase> ()
                                    .Where (msg2 => msg2.id == ServiceShareData.MSG_CUSTOMIZE_PLACED)
                                    .Subscribe (msg2 => {
                                        if ((bool)msg2.data) {

                                            imgAnchor.raycastTarget = false;

                                            tutorials.Find (t4 => t4.name == "RotateReward").SetActive (true);
                                            rotateAnimationCor = StartCoroutine (StartRotateAnimationCor ());

                                            sliderRotation.enabled = true;

                                            // Adds a new EventTrigger to the slider. Its
                                            // pointer-down entry removes itself on the first press
                                            // and adds a pointer-up entry, which removes itself
                                            // after the release. As a result, CheckReadyToConfirm
                                            // is started for the first press-and-release only.
                                            var trigger = sliderRotation.gameObject.AddComponent <EventTrigger> ();

                                            EventTrigger.Entry pointerDownRotate = new EventTrigger.Entry ();
                                            pointerDownRotate.eventID = EventTriggerType.PointerDown;
                                            pointerDownRotate.callback.AddListener ((ee) => {
                                                StopCoroutine (rotateAnimationCor);
                                                HideAllTutors ();
                                                trigger.triggers.Remove (pointerDownRotate);

                                                EventTrigger.Entry pointerUpRotate = new EventTrigger.Entry ();
                                                pointerUpRotate.eventID = EventTriggerType.PointerUp;
                                                pointerUpRotate.callback.AddListener ((eee) => {
                                                    if (rewardTransformation != null) {

                                                        StartCoroutine (CheckReadyToConfirm ());

                                                    }
                                                    trigger.triggers.Remove (pointerUpRotate);
                                                });

                                                trigger.triggers.Add (pointerUpRotate);

                                            });

                                            trigger.triggers.Add (pointerDownRotate);

                                            EventGenerator.onOnAnchorDown -= PlaceRewardTutor;

                                            // Ends the placement subscription after the first
                                            // successful placement.
                                            placeDisposable.Dispose ();
                                        } else {
                                            StartDragAnimation ();
                                        }

                                    }).AddTo (placeDisposable);

                                customizeDisposable.Dispose ();

                            }).AddTo (customizeDisposable);

                        reward.trigger.triggers.Add (pointerDown);

                    }).AddTo (customizeDisposable);

            }).AddTo (customizeDisposable);
        
    }

    /// <summary>
    /// Shows the "DragReward" hint and keeps its coroutine in dragAnimationCor so PlaceRewardTutor
    /// can stop it.
    /// </summary>
    private void StartDragAnimation () {
        tutorials.Find (t => t.name == "DragReward").SetActive (true);
        dragAnimationCor = StartCoroutine (StartDragAnimationCor ());
    }

    /// <summary>
    /// Handler for EventGenerator.onOnAnchorDown during the customize stages. dragAnimationCor
    /// stays null until StartDragAnimation has run, hence the check.
    /// </summary>
    private void PlaceRewardTutor(){
        if(dragAnimationCor != null) {
            StopCoroutine (dragAnimationCor);
        }
        HideAllTutors ();
    }

    /// <summary>
    /// Repeats SelectAnimation until itemSelected is true. A new cycle starts only when nothing is
    /// touched or the object under the finger is not "reward_common". Each cycle waits 1.17 s, the
    /// length of SelectAnimation (0.25 + 0.67 + 0.125 + 0.125). While the player holds that reward,
    /// the loop just polls every 0.1 s.
    /// </summary>
    private IEnumerator SelectPuta (Image fill) {
        tutorials.Find (t => t.name == "SelectItemCustomize").SetActive (true);
        while (!itemSelected) {

            if (ServiceShareData.gameObjectNameUnderFinger != "reward_common" || Input.touchCount <= 0) {
                selectAnimationCor = StartCoroutine (SelectAnimation (fill));
                yield return new WaitForSeconds (1.17f);
            } else {
                yield return new WaitForSeconds (0.1f);
            }
        }
    }

    /// <summary>
    /// One cycle of the select hint. The finger's Spine "longTap" animation plays once and the
    /// reward's fill is reset to empty and opaque. After 0.25 s the fill tweens from 0 to 1 over
    /// 0.67 s. The coroutine then waits the tween time plus 0.125 s, makes the fill fully
    /// transparent and waits a final 0.125 s.
    /// </summary>
    private IEnumerator SelectAnimation (Image fill) {

        selectRewardFinger.SetActive (true);
        var selectTime = 0.67f;
        var selectAnim = selectRewardFinger.GetComponentInChildren <SkeletonGraphic> ();
        selectAnim.AnimationState.SetAnimation (0, "longTap", false);

        fill.fillAmount = 0;
        var color = fill.color;
        color.a = 1f;
        fill.color = color;

        yield return new WaitForSeconds (0.25f);

        fill.fillAmount = 0;
        // Stored so the pointer-down handler can kill it mid-fill.
        tweenFill = DOTween.To (() => fill.fillAmount, x => fill.fillAmount = x, 1f, selectTime);

        yield return new WaitForSeconds (selectTime);
        yield return new WaitForSeconds (0.125f);

        var color2 = fill.color;
        color2.a = 0f;
        fill.color = color2;

        yield return new WaitForSeconds (0.125f);

    }

    /// <summary>
    /// Endless drag hint loop, ended only by StopCoroutine. Each pass puts the finger at local (91,
    /// -383) and plays "longTap". After 0.25 s the anchor ghost shows at 0.7 alpha and the finger
    /// slides to (261, -318) over 0.67 s with InOutCubic. The Spine animation freezes 0.24 s after
    /// the slide, holds 0.5 s, and both fade out over 0.37 s. One pass lasts 0.25 + 0.67 + 0.24 +
    /// 0.5 + 0.37 = 2.03 s.
    /// </summary>
    private IEnumerator StartDragAnimationCor () {
        var dragAnim = dragFinger.GetComponentInChildren <SkeletonGraphic> ();
        // The first Image found on the finger object or its children serves as the anchor ghost.
        var imgAnchorGhost = dragFinger.GetComponentInChildren <Image> ();

        var originPosition = new Vector3 (91, -383, 0);
        var movePosition = new Vector3 (261, -318, 0);

        while (true) {
            // Colour and timeScale are reset at the start of each pass because the previous pass
            // faded the skeleton to 0 and froze it.
            dragFinger.transform.localPosition = originPosition;
            dragAnim.color = Color.white;
            dragAnim.timeScale = 1f;
            dragAnim.AnimationState.SetAnimation (0, "longTap", false);

            yield return new WaitForSeconds (0.25f);

            var color = Color.white;
            color.a = 0.7f;
            imgAnchorGhost.color = color;

            dragFinger.transform.DOLocalMove (movePosition, 0.67f).SetEase (Ease.InOutCubic);

            yield return new WaitForSeconds (0.67f);
            yield return new WaitForSeconds (0.24f);
            dragAnim.timeScale = 0.0f;

            yield return new WaitForSeconds (0.5f);

            dragAnim.DOFade (0f, 0.37f);
            imgAnchorGhost.DOFade (0f, 0.37f);

            yield return new WaitForSeconds (0.37f);
        }
    }

    /// <summary>
    /// Endless rotate hint loop, ended only by StopCoroutine. Each pass plays "tap" for 0.25 s,
    /// freezes it, and slides the finger to local x -10.8 over 0.4 s while its image fades in to
    /// 0.7. The finger then slides toward x 168 with InCubic, the image fades out in the last 0.1
    /// s, and the animation resumes. One pass lasts 0.25 + 0.4 + 0.3 + 0.1 + 0.25 = 1.3 s.
    /// </summary>
    private IEnumerator StartRotateAnimationCor () {
        var rotateAnim = rotateFinger.GetComponentInChildren <SkeletonGraphic> ();
        var imgRotate = rotateFinger.GetComponentInChildren <Image> ();

        while (true) {
            rotateAnim.AnimationState.SetAnimation (0, "tap", false);

            yield return new WaitForSeconds (0.25f);

            rotateAnim.timeScale = 0;

            rotateFinger.transform.DOLocalMoveX (-10.8f, 0.4f).SetEase (Ease.OutCubic);
            imgRotate.DOFade (0.7f, 0.1f);
            yield return new WaitForSeconds (0.4f);

            rotateFinger.transform.DOLocalMoveX (168f, 0.4f).SetEase (Ease.InCubic);
            yield return new WaitForSeconds (0.3f);
            imgRotate.DOFade (0f, 0.1f);

            yield return new WaitForSeconds (0.1f);

            rotateAnim.timeScale = 1f;

            yield return new WaitForSeconds (0.25f);
        }
    }

    /// <summary>
    /// Checks every frame until the placed item reports isReadyToConfirmTutor and the anchor shows
    /// anchorAvailable. rewardTransformation must be non-null, which the pointer-up handler checks
    /// before starting this. The confirm click marks CustomizeRoom complete and unlocks scrolling,
    /// the other floor items, the anchor, the slider and all buttons except "level".
    /// </summary>
    private IEnumerator CheckReadyToConfirm () {
        yield return new WaitUntil (() => rewardTransformation.isReadyToConfirmTutor () && imgAnchor.sprite == anchorAvailable);

        // The slider stays locked until the confirm click turns it back on.
        sliderRotation.enabled = false;

        var confirmDisposable = new CompositeDisposable ();

        tutorials.Find (t => t.name == "ConfirmCustomize").SetActive (true);
        var btnConfirm = customizeButtons.Find (b => b.name == "ConfrimBtn");
        btnConfirm.enabled = true;

        btnConfirm.OnClickAsObservable ()
            .Subscribe (_ => {
                HideAllTutors ();

                MainRoot.Instance.mainModel.tutorialProgress["CustomizeRoom"] = true;

                ServiceGameAnalytics.Instance.LogCompletedTutorial ("CustomizeRoom");
                ServiceFirebaseAnalytics.Instance.LogTutorialComplete ("CustomizeRoom");
                Fabric.Crashlytics.Crashlytics.Log ("tutorial_complete CustomizeRoom");

                MainRoot.Instance.SetTutorialIsRunning (false);

                scrollCustomize.enabled = true;

                for (int i = 1; i < floorRewardList.childCount; i++) {
                    floorRewardList.GetChild (i).GetComponent <RewardItem> ().trigger.enabled = true;
                    floorRewardList.GetChild (i).GetComponent <RewardItem> ().deleteButton.enabled = true;
                }

                foreach (var btn in inactiveButtons) {
                    if (btn.name != "level") {
                        btn.enabled = true;
                    }
                }
                foreach (var btn in customizeButtons) {
                    btn.enabled = true;
                }

                imgAnchor.raycastTarget = true;
                sliderRotation.enabled = true;

                // The next stage is started from here only while LongTap is still pending.
                if (!MainRoot.Instance.mainModel.tutorialProgress["LongTap"]) {
                    StartCoroutine (StartTutorAfterGirl ());
                }

                confirmDisposable.Dispose ();

            }).AddTo (confirmDisposable);
    }

    /// <summary>
    /// Third stage: long-pressing a placed item, then deleting it. The camera pans to world x 10.32
    /// over 1.5 s with its scripts and the player's CustomizerPlayer off. At the end, roomState
    /// becomes longtap and every RewardTransformation except "room_D0_trashbin" has its collider
    /// disabled, leaving the bin as the one such item that can be hit. MSG_ROOM_TRANSFORMATION_ITEM
    /// opens the delete step, and DeleteBtn completes the stage.
    /// </summary>
    private void LongTapTutor () {
        MainRoot.Instance.SetTutorialIsRunning(true);

        foreach (var btn in inactiveButtons) {
            btn.enabled = false;
        }

        ServiceShareData.roomState = RoomState.tutorial;
        mainCamera.GetComponent <CameraMotor>().enabled = false;
        mainCamera.GetComponent <CameraBehaviour>().enabled = false;
        mainCamera.GetComponent <CameraMove>().enabled = false;

        GameObject.FindGameObjectWithTag ("Player").GetComponent <CustomizerPlayer>().enabled = false;

        mainCamera.DOMoveX (10.32f, 1.5f).OnComplete (() => {
            mainCamera.GetComponent <CameraMotor>().enabled = true;
            mainCamera.GetComponent <CameraBehaviour>().enabled = true;
            mainCamera.GetComponent <CameraMove>().enabled = true;
            // Sets x to exactly 10.32 after the camera scripts are back on.
            mainCamera.transform.position = new Vector3 (10.32f, mainCamera.transform.position.y, mainCamera.transform.position.z);

            ServiceShareData.roomState = RoomState.longtap;

            var rtObjects = FindObjectsOfType <RewardTransformation> ();
            foreach (var rt in rtObjects) {
                if (rt.name != "room_D0_trashbin") {
                    rt.gameObject.GetComponent <Collider> ().enabled = false;
                }
            }

            // Local position of the long-press indicator for this stage.
            startLongTapAnimationCor = StartCoroutine(LongTapPuta(new Vector3(-71.68f,-389.6f,0)));

            var clickedOnRewardDisposable = new CompositeDisposable ();
            // MSG_START_LONG_TAP_REWARD hides the hint and stops the current LongTapAnimation. The
            // LongTapPuta loop keeps running and starts another cycle after its wait unless the
            // bin is being touched. This subscription lasts until the transformation handler below
            // disposes it.
            MessageBroker.Default.Receive<MessageBase> ()
                .Where (msg => msg.id == ServiceShareData.MSG_START_LONG_TAP_REWARD)
                .Subscribe (__ => {
                    longTapAnimator.gameObject.SetActive (false);
                    longTapFinger.gameObject.SetActive (false);
                    StopCoroutine (longTapAnimationCor);
                }).AddTo (clickedOnRewardDisposable);

            var transformationDisposable = new CompositeDisposable ();
            // Disposes its own container at the end, so it acts on the first message only. It
            // restores the other items' colliders, disables every customize button except
            // DeleteBtn along with the anchor and both sliders, and shows the "Delete" hint.
            MessageBroker.Default.Receive<MessageBase> ()
                .Where (msg => msg.id == ServiceShareData.MSG_ROOM_TRANSFORMATION_ITEM)
                .Subscribe (_ => {
                    clickedOnRewardDisposable.Dispose();
                    StopCoroutine (startLongTapAnimationCor);
                    HideAllTutors ();
                    longTapRewardSelected = true;

                    var rtObjs = FindObjectsOfType <RewardTransformation> ();
                    foreach (var rt in rtObjs) {
                        if (rt.name != "room_D0_trashbin") {
                            rt.gameObject.GetComponent <Collider> ().enabled = true;
                        }
                    }

                    // Stays null when no button is named "DeleteBtn"; the subscription below uses
                    // it directly.
                    Button deleteBtn = null;

                    foreach (var btn in customizeButtons) {
                        if (btn.name != "DeleteBtn") {
                            btn.enabled = false;
                        } else {
                            deleteBtn = btn;
                        }
                    }
                    imgAnchor.raycastTarget = false;
                    sliderRotation.enabled = false;
                    sliderScale.enabled = false;

                    tutorials.Find (t => t.name == "Delete").SetActive (true);
                    var deleteDisposable = new CompositeDisposable ();

                    // The delete click undoes the locks of this stage, leaving "level" off, marks
                    // LongTap complete and moves on through StartTutorAfterGirl.
                    deleteBtn.OnClickAsObservable ()
                        .Subscribe (__ => {
                            HideAllTutors ();

                            foreach (var btn in inactiveButtons) {
                                if (btn.name != "level") {
                                    btn.enabled = true;
                                }
                            }
                            foreach (var btn in customizeButtons) {
                                btn.enabled = true;
                            }
                            GameObject.FindGameObjectWithTag ("Player").GetComponent <CustomizerPlayer>().enabled = true;
                            imgAnchor.raycastTarget = true;
                            sliderRotation.enabled = true;
                            sliderScale.enabled = true;

                            MainRoot.Instance.mainModel.tutorialProgress["LongTap"] = true;

                            ServiceGameAnalytics.Instance.LogCompletedTutorial ("LongTap");
                            ServiceFirebaseAnalytics.Instance.LogTutorialComplete ("LongTap");
                            Fabric.Crashlytics.Crashlytics.Log ("tutorial_complete LongTap");
                            MainRoot.Instance.SetTutorialIsRunning (false);

                            StartCoroutine (StartTutorAfterGirl ());
                            deleteDisposable.Dispose ();

                        }).AddTo (deleteDisposable);
                    transformationDisposable.Dispose();
                }).AddTo (transformationDisposable);

        });
    }

    /// <summary>
    /// Same pattern as SelectPuta, aimed at the bin. It runs a LongTapAnimation cycle every 1.17 s
    /// (0.25 + 0.67 + 0.25) until longTapRewardSelected is true. While the bin is being touched,
    /// both indicator and finger are hidden and the loop polls every 0.1 s.
    /// </summary>
    private IEnumerator LongTapPuta (Vector3 _longTapPos) {

        tutorials.Find (t => t.name == "LongTap").SetActive (true);
        longTapAnimator.transform.localPosition = _longTapPos;

        while (!longTapRewardSelected) {
            if (ServiceShareData.gameObjectNameUnderFinger != "room_D0_trashbin" || Input.touchCount <= 0) {
                longTapAnimationCor = StartCoroutine(LongTapAnimation(longTapFinger.GetComponentInChildren <SkeletonGraphic>()));
                yield return new WaitForSeconds (1.17f);
            } else {
                longTapAnimator.gameObject.SetActive (false);
                longTapFinger.gameObject.SetActive (false);
                yield return new WaitForSeconds (0.1f);
            }
        }
    }

    /// <summary>
    /// Shows the finger and plays "longTap". After 0.25 s, if the reward still has not been
    /// selected, the long-press indicator shows for 0.67 s, followed by a 0.25 s pause.
    /// </summary>
    private IEnumerator LongTapAnimation (SkeletonGraphic longTapSG) {

        longTapFinger.gameObject.SetActive (true);
        longTapSG.AnimationState.SetAnimation (0, "longTap", false);

        yield return new WaitForSeconds (0.25f);

        if (!longTapRewardSelected) {
            longTapAnimator.gameObject.SetActive (true);
            yield return new WaitForSeconds (0.67f);
            longTapAnimator.gameObject.SetActive (false);

            yield return new WaitForSeconds (0.25f);
        }
    }

    /// <summary>
    /// Fourth stage, a nested chain. btnQuest opens the quest panel, btnClaimQuests zeroes
    /// QuestManager's cooldown, MSG_NEW_QUESTS_ASSIGNED enables btnCloseQuests, and its click marks
    /// Quests complete and starts FinishTutor. MSG_TUTORIAL with true is published first, and every
    /// link goes into questsDisposable, which the final click disposes.
    /// </summary>
    private void QuestsTutor () {
        MainRoot.Instance.SetTutorialIsRunning(true);

        MessageBroker.Default.Publish (MessageBase.Create (this, ServiceShareData.MSG_TUTORIAL, true));

        ServiceShareData.roomState = RoomState.tutorial;
        Button btnQuests = null;

        // Switches off every button except "btnQuest". btnQuests stays null if no button has that
        // name, and the subscription below uses it directly.
        foreach (var btn in inactiveButtons) {
            if (btn.name != "btnQuest") {
                btn.enabled = false;
            } else {
                btnQuests = btn;
            }
        }

        mainCamera.GetComponent <CameraMotor>().enabled = false;
        mainCamera.GetComponent <CameraBehaviour>().enabled = false;
        mainCamera.GetComponent <CameraMove>().enabled = false;
        GameObject.FindGameObjectWithTag ("Player").GetComponent <CustomizerPlayer>().enabled = false;

        tutorials.Find (t => t.name == "Quests").SetActive (true);
        btnQuests.OnClickAsObservable ()
            .Subscribe (_ => {
                // After the first click, the camera and player scripts are back on while btnQuest
                // and btnCloseQuests are off, leaving the claim button as the next step.
                mainCamera.GetComponent <CameraMotor>().enabled = true;
                mainCamera.GetComponent <CameraBehaviour>().enabled = true;
                mainCamera.GetComponent <CameraMove>().enabled = true;
                GameObject.FindGameObjectWithTag ("Player").GetComponent <CustomizerPlayer>().enabled = true;

                btnQuests.enabled = false;
                btnCloseQuests.enabled = false;
                HideAllTutors ();

                var claimQuestsTut = tutorials.Find (t => t.name == "ClaimQuests");
                // The claim and close hints are optional; an absent name is skipped.
                if (claimQuestsTut != null) {
                    claimQuestsTut.SetActive (true);
                }
                btnClaimQuests.OnClickAsObservable ()
                    .Subscribe (__ => {
                        HideAllTutors ();
                        // After this, the chain waits for MSG_NEW_QUESTS_ASSIGNED before the close
                        // button is re-enabled.
                        QuestManager.Instance.cooldown = 0f;

                        MessageBroker.Default.Receive<MessageBase> ()
                            .Where(msg => msg.id == ServiceShareData.MSG_NEW_QUESTS_ASSIGNED)
                            .Subscribe (___ => {
                                btnCloseQuests.enabled = true;

                                var closeQuestsTut = tutorials.Find (t => t.name == "CloseQuests");
                                if (closeQuestsTut != null) {
                                    closeQuestsTut.SetActive (true);
                                }

                                btnCloseQuests.OnClickAsObservable ()
                                    .Subscribe(____ => {
                                        HideAllTutors ();
                                        MainRoot.Instance.mainModel.tutorialProgress["Quests"] = true;
                                        ServiceGameAnalytics.Instance.LogCompletedTutorial ("Quests");
                                        ServiceFirebaseAnalytics.Instance.LogTutorialComplete ("Quests");
                                        Fabric.Crashlytics.Crashlytics.Log ("tutorial_complete Quests");

                                        // FinishTutor closes the fixed-order stages; it does not
                                        // call StartTutorAfterGirl, so the later stages start
                                        // through their own triggers.
                                        finishTutorCor = StartCoroutine (FinishTutor ());
                                        questsDisposable.Dispose ();
                                    }).AddTo (questsDisposable);

                            }).AddTo (questsDisposable);

                    }).AddTo (questsDisposable);

            }).AddTo (questsDisposable);
    }

    /// <summary>
    /// Runs in parallel with CloseTutor. It unlocks every button except "level", clears the running
    /// flag, sets roomState to nothing and shows "YouAreFree". After 5 s it stops CloseTutor and
    /// hides the hint. If CloseTutor finishes first, it stops this coroutine instead, so the hint
    /// goes away on whichever comes first.
    /// </summary>
    private IEnumerator FinishTutor () {
        foreach (var btn in inactiveButtons) {
            if (btn.name != "level") {
                btn.enabled = true;
            }
        }
        MainRoot.Instance.SetTutorialIsRunning(false);
        ServiceShareData.roomState = RoomState.nothing;

        tutorials.Find (t => t.name == "YouAreFree").SetActive (true);

        closeTutorCor = StartCoroutine (CloseTutor ());

        yield return new WaitForSeconds (5f);
        StopCoroutine (closeTutorCor);
        HideAllTutors ();
    }

    /// <summary>
    /// Finishes as soon as roomState leaves nothing or any of the listed panels is active;
    /// WaitWhile checks this each frame.
    /// </summary>
    private IEnumerator CloseTutor () {
        yield return new WaitWhile (() => ServiceShareData.roomState == RoomState.nothing && !view.storagePanel.activeSelf && !view.settingsPanel.activeSelf && !view.storePanel.activeSelf && !view.achievementsPanel.activeSelf
            && !view.panelQuests.activeSelf && !view.friendsPanel.activeSelf && !view.showItemPanel.activeSelf && !view.panelRecycle.activeSelf && !view.storeNotAvailablePanel.activeSelf && !view.panelRecycleNotAvailable.activeSelf);

        StopCoroutine (finishTutorCor);
        HideAllTutors ();
    }

    /// <summary>
    /// Long-press on the player, then pick a hat. With the camera and player scripts off, the
    /// camera pans to the player's x (read now) over 0.5 s after a 0.5 s delay. Afterwards
    /// roomState is charCustomizeTutor and the CharLongTapPuta loop runs.
    /// MSG_CHARACTER_CUSTOMIZATION locks every character button except "hatLeft". The hatLeft click
    /// unlocks everything and marks the stage complete. Then ConfrimBtn or CancelBtn moves on
    /// through StartTutorAfterGirl and disposes charCustDisposable, which holds these links.
    /// </summary>
    private void CharacterCustomization () {
        MainRoot.Instance.SetTutorialIsRunning(true);

        foreach (var btn in inactiveButtons) {
            btn.enabled = false;
        }

        mainCamera.GetComponent <CameraMotor>().enabled = false;
        mainCamera.GetComponent <CameraBehaviour>().enabled = false;
        mainCamera.GetComponent <CameraMove>().enabled = false;
        GameObject.FindGameObjectWithTag ("Player").GetComponent <CustomizerPlayer>().enabled = false;

        ServiceShareData.roomState = RoomState.tutorial;
        
        mainCamera.DOMoveX (GameObject.FindGameObjectWithTag ("Player").transform.position.x, 0.5f).SetDelay(0.5f).OnComplete (() => {
            mainCamera.GetComponent <CameraMotor>().enabled = true;
            mainCamera.GetComponent <CameraBehaviour>().enabled = true;
            mainCamera.GetComponent <CameraMove>().enabled = true;
            ServiceShareData.roomState = RoomState.charCustomizeTutor;

            GameObject.FindGameObjectWithTag ("Player").GetComponent <CustomizerPlayer>().enabled = true;

            // Local indicator position for this stage, distinct from the LongTap one.
            startCharLongTapAnimationCor = StartCoroutine(CharLongTapPuta(new Vector3(-53.5f,37.11f,0)));

            var clickedOnCharDisposable = new CompositeDisposable ();
            MessageBroker.Default.Receive<MessageBase> ()
                .Where (msg => msg.id == ServiceShareData.MSG_START_LONG_TAP_REWARD)
                .Subscribe (__ => {
                    longTapAnimator.gameObject.SetActive (false);
                    charCustomizeFinger.gameObject.SetActive (false);
                    StopCoroutine (charLongTapAnimationCor);
                }).AddTo (clickedOnCharDisposable);

            var charCustDisposable = new CompositeDisposable ();
            MessageBroker.Default.Receive<MessageBase> ()
                .Where (msg => msg.id == ServiceShareData.MSG_CHARACTER_CUSTOMIZATION)
                .Subscribe (_ => {

                    // Ends the indicator subscription and the hint loop; longTapCharSelected also
                    // stops CharLongTapPuta.
                    clickedOnCharDisposable.Dispose ();
                    StopCoroutine (startCharLongTapAnimationCor);
                    HideAllTutors ();
                    longTapCharSelected = true;

                    Button btnHatLeft = null;

                    // btnHatLeft stays null if no button is named "hatLeft"; the subscription
                    // below uses it directly.
                    foreach (var btn in charCustomizeButtons) {
                        if (btn.name == "hatLeft") {
                            btnHatLeft = btn;
                        } else {
                            btn.enabled = false;
                        }
                    }

                    tutorials.Find (t => t.name == "SelectItem").SetActive (true);

                    btnHatLeft.OnClickAsObservable ()
                        .Subscribe (__ => {
                            HideAllTutors ();

                            foreach (var btn in inactiveButtons) {
                                btn.enabled = true;
                            }

                            Button btnConfirm = null;
                            Button btnCancel = null;

                            // Finds ConfrimBtn and CancelBtn while switching every character
                            // button back on; both names must be present.
                            foreach (var btn in charCustomizeButtons) {
                                if (btn.name == "ConfrimBtn") {
                                    btnConfirm = btn;
                                } else if (btn.name == "CancelBtn") {
                                    btnCancel = btn;
                                }
                                btn.enabled = true;
                            }

                            // The stage is recorded as complete on the hat click, before confirm
                            // or cancel.
                            MainRoot.Instance.mainModel.tutorialProgress["CharacterCustomization"] = true;

                            ServiceGameAnalytics.Instance.LogCompletedTutorial ("CharacterCustomization");
                            ServiceFirebaseAnalytics.Instance.LogTutorialComplete ("CharacterCustomization");
                            Fabric.Crashlytics.Crashlytics.Log ("tutorial_complete CharacterCustomization");

                            MainRoot.Instance.SetTutorialIsRunning (false);

                            btnConfirm.OnClickAsObservable ()
                                .Subscribe (___ => {
                                    StartCoroutine (StartTutorAfterGirl ());
                                    charCustDisposable.Dispose ();
                                }).AddTo (charCustDisposable);

                            btnCancel.OnClickAsObservable ()
                                .Subscribe (___ => {
                                    StartCoroutine (StartTutorAfterGirl ());
                                    charCustDisposable.Dispose ();
                                }).AddTo (charCustDisposable);

                        }).AddTo (charCustDisposable);

                }).AddTo (charCustDisposable);

        });
    }

    /// <summary>
    /// Same loop as LongTapPuta, aimed at the player. It runs a cycle every 1.17 s until
    /// longTapCharSelected is true, pausing while the "Player" object is under a touch.
    /// </summary>
    private IEnumerator CharLongTapPuta (Vector3 _longTapPos) {

        tutorials.Find (t => t.name == "CustomizeChar").SetActive (true);
        longTapAnimator.transform.localPosition = _longTapPos;

        while (!longTapCharSelected) {
            if (ServiceShareData.gameObjectNameUnderFinger != "Player" || Input.touchCount <= 0) {
                charLongTapAnimationCor = StartCoroutine(CharLongTapAnimation(charCustomizeFinger.GetComponentInChildren <SkeletonGraphic>()));
                yield return new WaitForSeconds (1.17f);
            } else {
                longTapAnimator.gameObject.SetActive (false);
                charCustomizeFinger.gameObject.SetActive (false);
                yield return new WaitForSeconds (0.1f);
            }
        }
    }

    /// <summary>
    /// Same cycle as LongTapAnimation, using charCustomizeFinger.
    /// </summary>
    private IEnumerator CharLongTapAnimation (SkeletonGraphic charLongTapSG) {

        charCustomizeFinger.gameObject.SetActive (true);
        charLongTapSG.AnimationState.SetAnimation (0, "longTap", false);

        yield return new WaitForSeconds (0.25f);

        if (!longTapCharSelected) {
            longTapAnimator.gameObject.SetActive (true);
            yield return new WaitForSeconds (0.67f);
            longTapAnimator.gameObject.SetActive (false);

            yield return new WaitForSeconds (0.25f);
        }
    }

    /// <summary>
    /// Recycle stage, reached from StartTutorAfterGirl or a btnOk click. Only btnRecycle stays
    /// enabled. Its click disables every recycle button except "duplicatesButton", remembering
    /// "yesBTN" and the first "claim". Duplicates then enables yesBTN. Confirming publishes
    /// MSG_NEXT_REWARD_PREVIEW with TypePrize.dublicate and enables the claim button. Once that
    /// button is interactable, the preview switches to TypePrize.other, and its click completes the
    /// stage, unlocking all recycle and room buttons.
    /// </summary>
    private void RecycleTutor () {
        MainRoot.Instance.SetTutorialIsRunning(true);
        ServiceShareData.roomState = RoomState.tutorial;

        Button btnRecycle = null;

        foreach (var btn in inactiveButtons) {
            if (btn.name == "btnRecycle") {
                btnRecycle = btn;
            } else {
                btn.enabled = false;
            }
        }

        tutorials.Find (t => t.name == "OpenRecycle").SetActive (true);

        var recycleDisposable = new CompositeDisposable ();

        btnRecycle.OnClickAsObservable ()
            .Subscribe (_ => {
                HideAllTutors ();
                btnRecycle.enabled = false;

                Button btnDublicates = null;
                Button btnConfirm = null;
                Button btnBlueClaim = null;

                foreach (var btn in recycleButtons) {
                    if (btn.name == "duplicatesButton") {
                        btnDublicates = btn;
                    } else {
                        if (btn.name == "yesBTN") {
                            btnConfirm = btn;
                        } else if (btn.name == "claim" && btnBlueClaim == null) {
                            btnBlueClaim = btn;
                        }

                        btn.enabled = false;
                    }
                }

                tutorials.Find (t => t.name == "Dublicates").SetActive (true);

                btnDublicates.OnClickAsObservable ()
                    .Subscribe (__ => {
                        HideAllTutors ();
                        btnDublicates.enabled = false;
                        btnConfirm.enabled = true;

                        tutorials.Find (t => t.name == "ConfirmRecycle").SetActive (true);

                        btnConfirm.OnClickAsObservable ()
                            .Subscribe (___ => {
                                HideAllTutors ();
                                MessageBroker.Default.Publish (MessageBase.Create (this, ServiceShareData.MSG_NEXT_REWARD_PREVIEW, TypePrize.dublicate));
                                btnConfirm.enabled = false;
                                btnBlueClaim.enabled = true;

                                var btnBlueDisposable = new CompositeDisposable ();

                                // Fires with the current interactable value and again on each
                                // change. On the first true value, the claim hint and click hook
                                // are set up and btnBlueDisposable is disposed, so this happens
                                // once.
                                btnBlueClaim.ObserveEveryValueChanged (btn => btn.interactable)
                                    .Subscribe (____ => {
                                        if (btnBlueClaim.interactable) {
                                            MessageBroker.Default.Publish (MessageBase.Create (this, ServiceShareData.MSG_NEXT_REWARD_PREVIEW, TypePrize.other));

                                            tutorials.Find (t => t.name == "ClaimRecycle").SetActive (true);

                                            btnBlueClaim.OnClickAsObservable ()
                                                .Subscribe (_____ => {
                                                    HideAllTutors ();
                                                    MainRoot.Instance.mainModel.tutorialProgress["Recycle"] = true;

                                                    ServiceGameAnalytics.Instance.LogCompletedTutorial ("Recycle");
                                                    ServiceFirebaseAnalytics.Instance.LogTutorialComplete ("Recycle");
                                                    Fabric.Crashlytics.Crashlytics.Log ("tutorial_complete Recycle");
                                                    MainRoot.Instance.SetTutorialIsRunning (false);

                                                    foreach (var btn in recycleButtons) {
                                                        btn.enabled = true;
                                                    }
                                                    foreach (var btn in inactiveButtons) {
                                                        btn.enabled = true;
                                                    }
                                                    ServiceShareData.roomState = RoomState.nothing;
                                                    // Moves on to the next pending stage. Disposing
                                                    // recycleDisposable last ends the whole chain.
                                                    StartCoroutine (StartTutorAfterGirl ());
                                                    recycleDisposable.Dispose ();
                                                }).AddTo (recycleDisposable);

                                            btnBlueDisposable.Dispose ();
                                        }

                                    }).AddTo (btnBlueDisposable);

                            }).AddTo (recycleDisposable);

                    }).AddTo (recycleDisposable);
                
            }).AddTo (recycleDisposable);
    }

    /// <summary>
    /// Girlfriend stage. Switches off CameraMotor and CameraMove (CameraBehaviour stays on), every
    /// room button, and the colliders of the player, every "Floor"-tagged object and every
    /// RewardTransformation, then shows the "Girlfriend" hint. MSG_ROOM_DIALOGUE restores those
    /// same objects and marks the stage complete. The later MSG_ROOM_MAIN calls
    /// girlPresenter.MoveBackRTs and moves on through StartTutorAfterGirl.
    /// </summary>
    private void GirlfriendTutor(){
        MainRoot.Instance.SetTutorialIsRunning (true);

        mainCamera.GetComponent <CameraMotor> ().enabled = false;
        mainCamera.GetComponent <CameraMove>().enabled = false;

        foreach (var btn in inactiveButtons) {
            btn.enabled = false;
        }

        var player = GameObject.FindGameObjectWithTag ("Player");
        // FindGameObjectWithTag returns null when nothing has the tag, hence the check here and on
        // restore.
        if (player != null) {
            player.GetComponent <Collider> ().enabled = false;
        }
        // The objects found here are reused on restore, so one created after this call is neither
        // disabled nor re-enabled by this stage. GetComponent<Collider> is used without a check,
        // so each needs a collider.
        var floorObjects = GameObject.FindGameObjectsWithTag ("Floor").ToList ();
        if (floorObjects != null) {
            foreach (var floor in floorObjects) {
                floor.GetComponent <Collider> ().enabled = false;
            }
        }
        var rtObjects = FindObjectsOfType <RewardTransformation> ().ToList ();
        if (rtObjects != null) {
            foreach (var rt in rtObjects) {
                rt.gameObject.GetComponent <Collider> ().enabled = false;
            }
        }

        tutorials.Find (t => t.name == "Girlfriend").SetActive (true);

        CompositeDisposable dialoguesDisposable = new CompositeDisposable ();
        MessageBroker.Default.Receive<MessageBase> ()
            .Where (msg => msg.id == ServiceShareData.MSG_ROOM_DIALOGUE)
            .Subscribe (_ => {
                HideAllTutors ();

                mainCamera.GetComponent <CameraMotor> ().enabled = true;
                mainCamera.GetComponent <CameraMove>().enabled = true;

                foreach (var btn in inactiveButtons) {
                    btn.enabled = true;
                }

                if (player != null) {
                    player.GetComponent <Collider> ().enabled = true;
                }
                if (floorObjects != null) {
                    foreach (var floor in floorObjects) {
                        floor.GetComponent <Collider> ().enabled = true;
                    }
                }
                if (rtObjects != null) {
                    foreach (var rt in rtObjects) {
                        rt.gameObject.GetComponent <Collider> ().enabled = true;
                    }
                }

                // Subscribed inside the dialogue handler, so only a MSG_ROOM_MAIN after the
                // dialogue message counts.
                var endDialogueDisposable = new CompositeDisposable ();
                MessageBroker.Default.Receive<MessageBase> ()
                    .Where (msg2 => msg2.id == ServiceShareData.MSG_ROOM_MAIN)
                    .Subscribe (__ => {
                        girlPresenter.MoveBackRTs ();

                        StartCoroutine(StartTutorAfterGirl());
                        endDialogueDisposable.Dispose ();
                    }).AddTo (endDialogueDisposable);

                // The stage is recorded as complete when the dialogue message arrives, before
                // MSG_ROOM_MAIN.
                MainRoot.Instance.mainModel.tutorialProgress["Girlfriend"] = true;
                ServiceGameAnalytics.Instance.LogCompletedTutorial ("Girlfriend");
                ServiceFirebaseAnalytics.Instance.LogTutorialComplete ("Girlfriend");
                Fabric.Crashlytics.Crashlytics.SetKeyValue ("tutorial_complete", "Girlfriend");
                MainRoot.Instance.SetTutorialIsRunning (false);

                // Ends the dialogue subscription. The MSG_ROOM_MAIN subscription sits in its own
                // container and lasts until it fires.
                dialoguesDisposable.Dispose ();

            }).AddTo (dialoguesDisposable);
    }

    /// <summary>
    /// Slot stage, started when "items_casino" is claimed and Slots is pending. It repeats the
    /// opening of CustomizeRoomTutor, but also locks every wall and plane item and shows no drag or
    /// rotate hints. A true MSG_CUSTOMIZE_PLACED hides the hints and hands over to
    /// CheckReadyToConfirmAfterPlacingSlots; a false result does nothing here.
    /// </summary>
    private void StartSlotTutor () {
        MainRoot.Instance.SetTutorialIsRunning (true);
        ServiceShareData.roomState = RoomState.tutorial;

        foreach (var btn in inactiveButtons) {
            btn.enabled = false;
        }

        var tutorStorage = tutorials.Find (t => t.name == "OpenStorage");
        tutorStorage.SetActive (true);

        var btnStorage = inactiveButtons.Find (b => b.name == "btnStorage");
        btnStorage.enabled = true;

        var customizeDisposable = new CompositeDisposable ();

        btnStorage.OnClickAsObservable ()
            .Subscribe (_ => {
                HideAllTutors ();
                btnStorage.enabled = false;

                foreach (var btn in customizeButtons) {
                    btn.enabled = false;
                }

                var tutorCustomize = tutorials.Find (t => t.name == "OpenCustomize");
                tutorCustomize.SetActive (true);

                var btnCustomizeFurniture = customizeButtons.Find (b => b.name == "CustomizeButton");
                btnCustomizeFurniture.enabled = true;

                btnCustomizeFurniture.OnClickAsObservable ()
                    .Subscribe (__ => {
                        HideAllTutors ();

                        scrollCustomize.enabled = false;

                        for (int i = 1; i < floorRewardList.childCount; i++) {
                            floorRewardList.GetChild (i).GetComponent <RewardItem> ().trigger.enabled = false;
                            floorRewardList.GetChild (i).GetComponent <RewardItem> ().deleteButton.enabled = false;
                        }

                        // These loops start at 0, so no wall or plane item stays selectable.
                        for (int i = 0; i < wallRewardList.childCount; i++) {
                            wallRewardList.GetChild (i).GetComponent <RewardItem> ().trigger.enabled = false;
                            wallRewardList.GetChild (i).GetComponent <RewardItem> ().deleteButton.enabled = false;
                        }

                        for (int i = 0; i < planeRewardList.childCount; i++) {
                            planeRewardList.GetChild (i).GetComponent <RewardItem> ().trigger.enabled = false;
                            planeRewardList.GetChild (i).GetComponent <RewardItem> ().deleteButton.enabled = false;
                        }

                        // GetChild(0) needs at least one floor item.
                        var reward = floorRewardList.GetChild (0).GetComponent <RewardItem> ();

                        startSelectAnimationCor = StartCoroutine (SelectPuta (reward.fill));

                        EventTrigger.Entry pointerDown = new EventTrigger.Entry ();
                        pointerDown.eventID = EventTriggerType.PointerDown;
                        pointerDown.callback.AddListener ((e) => {
                            selectRewardFinger.SetActive (false);
                            tweenFill.Kill (false);
                            tweenFade.Kill (false);
                            reward.fill.fillAmount = 0;
                            var color = reward.fill.color;
                            color.a = 1f;
                            reward.fill.color = color;
                            StopCoroutine (selectAnimationCor);
                        });

                        MessageBroker.Default.Receive<MessageBase> ()
                            .Where (msg => msg.id == ServiceShareData.MSG_ROOM_DEFAULT_POSITION_ANCHOR)
                            .Subscribe (msg => {
                                HideAllTutors ();

                                StopCoroutine (startSelectAnimationCor);

                                itemSelected = true;

                                reward.trigger.triggers.Remove (pointerDown);

                                var go = msg.data as GameObject;
                                if (go != null) {
                                    rewardTransformation = go.GetComponent <RewardTransformation> ();
                                }

                                sliderRotation.enabled = false;

                                // Here PlaceRewardTutor mainly hides hints, since this stage
                                // starts no drag loop.
                                EventGenerator.onOnAnchorDown += PlaceRewardTutor;

                                var placeDisposable = new CompositeDisposable ();
                                MessageBroker.Default.Receive<MessageBase> ()
                                    .Where (msg2 => msg2.id == ServiceShareData.MSG_CUSTOMIZE_PLACED)
                                    .Subscribe (msg2 => {
                                        // The cast requires bool data, as in CustomizeRoomTutor.
                                        if ((bool)msg2.data) {

                                            imgAnchor.raycastTarget = false;

                                            HideAllTutors ();

                                            StartCoroutine(CheckReadyToConfirmAfterPlacingSlots());

                                            EventGenerator.onOnAnchorDown -= PlaceRewardTutor;

                                            placeDisposable.Dispose ();
                                        }
                                    }).AddTo (placeDisposable);

                                customizeDisposable.Dispose ();

                            }).AddTo (customizeDisposable);

                        reward.trigger.triggers.Add (pointerDown);

                    }).AddTo (customizeDisposable);

            }).AddTo (customizeDisposable);
        
    }

    /// <summary>
    /// Waits for the same ready condition as CheckReadyToConfirm, then offers ConfrimBtn. Its click
    /// locks the room again: running flag on, buttons, camera scripts and player off, and any
    /// object tagged "Girl" deactivated. The camera pans to the x of "items_casino_slots" over 1.5
    /// s. Then only RewardTransformations with that name keep their colliders, slotFinger is placed
    /// on the slot object, and Slots is marked complete.
    /// </summary>
    private IEnumerator CheckReadyToConfirmAfterPlacingSlots () {
        yield return new WaitUntil (() => rewardTransformation.isReadyToConfirmTutor () && imgAnchor.sprite == anchorAvailable);

        sliderRotation.enabled = false;

        var confirmDisposable = new CompositeDisposable ();

        tutorials.Find (t => t.name == "ConfirmCustomize").SetActive (true);
        var btnConfirm = customizeButtons.Find (b => b.name == "ConfrimBtn");
        btnConfirm.enabled = true;

        btnConfirm.OnClickAsObservable ()
            .Subscribe (_ => {
                HideAllTutors ();

                MainRoot.Instance.SetTutorialIsRunning (true);

                foreach (var btn in inactiveButtons) {
                    btn.enabled = false;
                }

                ServiceShareData.roomState = RoomState.tutorial;

                mainCamera.GetComponent <CameraMotor>().enabled = false;
                mainCamera.GetComponent <CameraBehaviour>().enabled = false;
                mainCamera.GetComponent <CameraMove>().enabled = false;

                var player = GameObject.FindGameObjectWithTag ("Player");
                player.GetComponent <CustomizerPlayer>().enabled = false;
                // GameObject.Find returns null when no active object has this name; the pan below
                // reads its transform without a check.
                var slotGO = GameObject.Find("items_casino_slots");
                var girl = GameObject.FindGameObjectWithTag("Girl");

                if(girl != null){
                    girl.SetActive(false);
                }
                
                mainCamera.DOMoveX (slotGO.transform.position.x, 1.5f).OnComplete (() => {
                    mainCamera.transform.position = new Vector3 (slotGO.transform.position.x, mainCamera.transform.position.y, mainCamera.transform.position.z);

                    var rtObjects = FindObjectsOfType <RewardTransformation> ();
                    foreach (var rt in rtObjects) {
                        if (rt.name != slotGO.name) {
                            rt.gameObject.GetComponent <Collider> ().enabled = false;
                        }
                    }

                    slotFinger.SetActive (true);
                    // Vector3.forward offsets the finger by one world unit along z from the slot
                    // object.
                    slotFinger.transform.position = slotGO.transform.position + Vector3.forward;

                    MainRoot.Instance.mainModel.tutorialProgress["Slots"] = true;
                });

                // Ends the confirm subscription after the first click while the camera pan carries
                // on.
                confirmDisposable.Dispose();

            }).AddTo (confirmDisposable);
    }

    /// <summary>
    /// Deactivates every hint in tutorials. Stages call it before showing the next hint, so only
    /// one is visible at a time.
    /// </summary>
    private void HideAllTutors(){
        foreach(var t in tutorials){
            t.SetActive(false);
        }
    }
}

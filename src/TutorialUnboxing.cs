/*
 * Runs a chain of first-play tutorials in one scene: unboxing, upgrade, collection claim,
 * level-up, rare list and recycle. Awake reads each tutorial's completion flag from the main
 * model. For every unfinished one, it subscribes either to message-broker ids or to changes of the
 * model's level. Each trigger starts a sequence that enables only the buttons the step needs,
 * shows one overlay from the tutorials list (looked up by name) and waits for clicks. The final
 * click sets the flag, logs completion, clears the tutorial-running flag, restores controls and
 * disposes the sequence's own subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class TutorialUnboxing : MonoBehaviour
{
    /// <summary>
    /// Overlay objects, found by GameObject name. Find returns null for a name that is absent, so
    /// each looked-up name must exist in the list. HideAllTutorials deactivates every entry.
    /// </summary>
    public List<GameObject> tutorials;
    /// <summary>
    /// Buttons are locked by setting Button.enabled, which stops click handling without changing
    /// interactable. The tutorials match them by names such as "level", "btnUpgrade", "closeBTN",
    /// "btnStore", "btnRecycle" and "btnToTheRoom".
    /// </summary>
    public List<Button> sceneButtons;
    /// <summary>
    /// Hidden while a step needs the player's attention on a specific button, and shown again when
    /// that step ends.
    /// </summary>
    [Space] public GameObject clickArea;

    /// <summary>
    /// During the upgrade step only the view whose itemName is "tap active" stays clickable.
    /// </summary>
    [Header("Upgrade")] public List<ViewItemUpgrade> upgradeViews;

    /// <summary>
    /// RareList keeps "btnOk", "YesBTN" and the first entry named "Button" usable and disables
    /// every other entry until the purchase is confirmed.
    /// </summary>
    [Header("RareList")] public List<Button> rareListButtons;
    /// <summary>
    /// Scrolling is switched off from the store click until the purchase is confirmed.
    /// </summary>
    [Space] public ScrollRect scrollStore;
    /// <summary>
    /// RecycleTutor uses the entries named "duplicatesButton", "yesBTN" and the first "claim" one,
    /// and disables all others until the claim.
    /// </summary>
    [Header("Recycle")] public List<Button> recycleButtons;
    /// <summary>
    /// The level-triggered coroutines poll this panel's activeSelf each frame to wait for it to
    /// open, and for rare list and recycle also to close.
    /// </summary>
    [Space] public GameObject lvlUpPanel;
    [Header("Claim")] public Button btnClaim;
    public Button btnClose;

    /// <summary>
    /// Holds the level-3 watcher that starts the rare list tutorial.
    /// </summary>
    private readonly CompositeDisposable lvlUpDisposable = new CompositeDisposable();
    private readonly CompositeDisposable collectionDisposable = new CompositeDisposable();
    /// <summary>
    /// Holds the level-6 watcher that starts the recycle tutorial.
    /// </summary>
    private readonly CompositeDisposable lvlUpDisposableRec = new CompositeDisposable();
    /// <summary>
    /// Holds the level-2 watcher that starts the level-up tutorial.
    /// </summary>
    private readonly CompositeDisposable lvlUpDisposableLvlUp = new CompositeDisposable();

    private void Awake()
    {
        MainRoot.Instance.SetTutorialIsRunning(false);
        // At level 1 the level button stays disabled until LevelUp enables it at level 2.
        if (MainRoot.Instance.mainModel.level == 1)
        {
            var targetButton = sceneButtons.Find(b => b.name == "level");
            if (targetButton != null)
                targetButton.enabled = false;
        }

        // StartTutor runs only while the unboxing flag is unset, so on later loads the scene
        // buttons are not locked.
        if (!MainRoot.Instance.mainModel.tutorialProgress["UnboxingTutorial"]) StartTutor();

        var readyDisposable = new CompositeDisposable();
        var revealDisposable = new CompositeDisposable();
        // The reveal listener is subscribed only after ready-to-tap arrives, so a reveal before
        // that does not start the upgrade step. Each stage disposes its own composite on its first
        // message, so StepTwoTuror runs at most once per Awake. AddTo(this) also ends both
        // subscriptions when this object is destroyed.
        if (!MainRoot.Instance.mainModel.tutorialProgress["Upgrade"])
            MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_READY_TO_TAP)
                .Subscribe(msg =>
                {
                    MessageBroker.Default.Receive<MessageBase>()
                        .Where(msgr => msgr.id == ServiceShareData.MSG_REVEAL_ITEM)
                        .Subscribe(msgr =>
                        {
                            StepTwoTuror();

                            // Disposing the composite from inside its own handler ends the
                            // subscription after the first reveal.
                            revealDisposable.Dispose();
                        }).AddTo(revealDisposable).AddTo(this);

                    readyDisposable.Dispose();
                }).AddTo(readyDisposable).AddTo(this);

        // This local shadows the field of the same name, so OnDisable does not dispose this
        // subscription; it ends when the first card details toggle runs ClaimTutor or when this
        // object is destroyed.
        var collectionDisposable = new CompositeDisposable();
        if (!MainRoot.Instance.mainModel.tutorialProgress["CollectionClaim"])
            MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_COLLECTION_CLAIMED)
                .Subscribe(msg =>
                {
                    ClaimTutor();
                    collectionDisposable.Dispose();
                }).AddTo(collectionDisposable).AddTo(this);

        // ObserveEveryValueChanged checks the level every frame and also emits the current value
        // when subscribed. A scene loaded at level 2 with this flag unset therefore starts the
        // coroutine at once. Each watcher fires on one exact level only.
        if (!MainRoot.Instance.mainModel.tutorialProgress["LevelUp"])
            MainRoot.Instance.mainModel.ObserveEveryValueChanged(mm => mm.level)
                .Subscribe(l =>
                {
                    // The watcher stays alive until the coroutine finishes and disposes
                    // lvlUpDisposableLvlUp.
                    if (l == 2) StartCoroutine(LevelUpTutorCoroutine());
                }).AddTo(lvlUpDisposableLvlUp);

        if (!MainRoot.Instance.mainModel.tutorialProgress["RareList"])
            MainRoot.Instance.mainModel.ObserveEveryValueChanged(mm => mm.level)
                .Subscribe(l =>
                {
                    if (l == 3) StartCoroutine(RareListTutorCoroutine());
                }).AddTo(lvlUpDisposable);

        if (!MainRoot.Instance.mainModel.tutorialProgress["Recycle"])
            MainRoot.Instance.mainModel.ObserveEveryValueChanged(mm => mm.level)
                .Subscribe(l =>
                {
                    if (l == 6) StartCoroutine(RecycleTutorCoroutine());
                }).AddTo(lvlUpDisposableRec);
    }

    /// <summary>
    /// Marks the tutorial as running and locks every scene button; only the click area remains for
    /// the first box.
    /// </summary>
    private void StartTutor()
    {
        MainRoot.Instance.SetTutorialIsRunning(true);
        foreach (var b in sceneButtons) b.enabled = false;

        var startTappingDisposables = new CompositeDisposable();
        // The click area's tap in the box selection starts the first box, so it is switched off
        // only once that box is on its way.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_START_TAPPING)
            .Subscribe(msg => clickArea.SetActive(false)).AddTo(startTappingDisposables);
        // Completion is recorded only when the unboxing tutorial publishes its finished message.
        // Until then, every scene button stays disabled, and the click area once the box comes.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_READY_TO_TAP)
            .Subscribe(msg =>
            {
                tutorials.Find(q => q.name == "Unboxing").SetActive(true);
                clickArea.SetActive(true);
                MainRoot.Instance.mainModel.tutorialProgress["UnboxingTutorial"] = true;
                ServiceGameAnalytics.Instance.LogCompletedTutorial("UnboxingTutorial");
                ServiceFirebaseAnalytics.Instance.LogTutorialComplete("UnboxingTutorial");
                Fabric.Crashlytics.Crashlytics.Log("tutorial_complete UnboxingTutorial");
                MainRoot.Instance.SetTutorialIsRunning(false);

                var counterDisposable = new CompositeDisposable();
                // The counter starts once the overlay is shown. On the 21st click-area message
                // (taps goes 1, 2 … 21, and 21 > 20) every overlay is hidden and the counter
                // unsubscribes.
                var taps = 0;
                MessageBroker.Default.Receive<MessageBase>().Where(msgclick => msgclick.id == ServiceShareData.MSG_CLICK_AREA)
                    .Subscribe(msgclick =>
                    {
                        taps++;
                        if (taps > 20)
                        {
                            HideAllTutorials();
                            counterDisposable.Dispose();
                        }
                    }).AddTo(counterDisposable);
                // Disposing this composite also removes the start-tapping listener, so later
                // start-tapping messages no longer hide the click area.
                startTappingDisposables.Dispose();
            }).AddTo(startTappingDisposables);
    }

    /// <summary>
    /// Hides the click area, waits 1.5 seconds, then chains four stages: upgrade button, three taps
    /// on the "tap active" upgrade, close button, unlock. All click listeners go into one
    /// composite, which the close handler disposes.
    /// </summary>
    private void StepTwoTuror()
    {
        MainRoot.Instance.SetTutorialIsRunning(true);
        clickArea.SetActive(false);

        Observable.Timer(TimeSpan.FromSeconds(1.5)).Subscribe(_ =>
        {
            tutorials.Find(q => q.name == "UpgradeButton").SetActive(true);
            var btnUpgrade = sceneButtons.Find(q => q.name == "btnUpgrade");
            btnUpgrade.enabled = true;
            var btnUpgradeDisposable = new CompositeDisposable();
            btnUpgrade.OnClickAsObservable().Subscribe(o =>
            {
                // Publishes a click-area message as if the area were tapped. If StartTutor's tap
                // counter is still subscribed, this click counts toward its 21.
                MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_CLICK_AREA, Vector2.zero));
                btnUpgrade.enabled = false;
                HideAllTutorials();
                tutorials.Find(q => q.name == "UpgradeTap").SetActive(true);
                var tapUpgrades = 0;
                // Every upgrade view except "tap active" is disabled. Only that one gets a click
                // listener, whose counter is captured per handler.
                foreach (var i in upgradeViews)
                    if (i.itemName != "tap active")
                    {
                        i.btnUpgrade.enabled = false;
                    }
                    else
                    {
                        i.btnUpgrade.OnClickAsObservable().Subscribe(__ =>
                        {
                            tapUpgrades++;
                            // The step advances on exactly the third click, and that view's button
                            // is disabled in the same branch, so the count cannot reach 4 through
                            // it.
                            if (tapUpgrades == 3)
                            {
                                HideAllTutorials();
                                i.btnUpgrade.enabled = false;
                                tutorials.Find(t => t.name == "CloseUpgrades").SetActive(true);
                                var closeBtn = sceneButtons.Find(q => q.name == "closeBTN");
                                closeBtn.enabled = true;
                                closeBtn.OnClickAsObservable().Subscribe(d =>
                                {
                                    HideAllTutorials();
                                    // These four buttons keep their current state here; later
                                    // tutorials enable the room button, the level button and
                                    // finally all scene buttons.
                                    foreach (var b in sceneButtons)
                                        if (b.name != "btnToTheRoom" && b.name != "btnGetMore" &&
                                            b.name != "btnQuest" && b.name != "level")
                                            b.enabled = true;

                                    clickArea.SetActive(true);
                                    foreach (var uv in upgradeViews) uv.btnUpgrade.enabled = true;

                                    MainRoot.Instance.mainModel.tutorialProgress["Upgrade"] = true;
                                    ServiceGameAnalytics.Instance.LogCompletedTutorial("Upgrade");
                                    ServiceFirebaseAnalytics.Instance.LogTutorialComplete("Upgrade");
                                    Fabric.Crashlytics.Crashlytics.Log("tutorial_complete Upgrade");
                                    MainRoot.Instance.SetTutorialIsRunning(false);
                                    // One dispose removes the upgrade, tap-upgrade and close
                                    // listeners together, so repeat clicks do nothing after
                                    // completion.
                                    btnUpgradeDisposable.Dispose();
                                }).AddTo(btnUpgradeDisposable);
                            }
                        }).AddTo(btnUpgradeDisposable);
                    }
            }).AddTo(btnUpgradeDisposable);
        });
    }

    /// <summary>
    /// Shows the claim overlay and subscribes to btnClose only after btnClaim is clicked. Each
    /// claim click before closing adds another close listener; the completion handler disposes them
    /// all at once.
    /// </summary>
    private void ClaimTutor()
    {
        MainRoot.Instance.SetTutorialIsRunning(true);
        tutorials.Find(t => t.name == "CollectionClaim").SetActive(true);
        var claimDisposable = new CompositeDisposable();
        btnClaim.OnClickAsObservable().Subscribe(_ =>
        {
            HideAllTutorials();
            btnClose.OnClickAsObservable().Subscribe(__ =>
            {
                clickArea.SetActive(false);
                // Only the room button stays usable, and the click area is hidden while the
                // "BackToRoom" overlay points at it.
                foreach (var btn in sceneButtons)
                    if (btn.name == "btnToTheRoom") btn.enabled = true;
                    else btn.enabled = false;
                tutorials.Find(tt => tt.name == "BackToRoom").SetActive(true);
                MainRoot.Instance.mainModel.tutorialProgress["CollectionClaim"] = true;
                ServiceGameAnalytics.Instance.LogCompletedTutorial("CollectionClaim");
                ServiceFirebaseAnalytics.Instance.LogTutorialComplete("CollectionClaim");
                Fabric.Crashlytics.Crashlytics.Log("tutorial_complete CollectionClaim");
                MainRoot.Instance.SetTutorialIsRunning(false);
                claimDisposable.Dispose();
            }).AddTo(claimDisposable);
        }).AddTo(claimDisposable);
    }

    /// <summary>
    /// Locks input, then waits until the level panel opens (WaitWhile re-checks the condition each
    /// frame). It publishes the force-stop-tapping and track-swipes messages with false before
    /// handing over to LevelUp.
    /// </summary>
    private IEnumerator LevelUpTutorCoroutine()
    {
        foreach (var btn in sceneButtons)
            btn.enabled = false;
        clickArea.SetActive(false);
        
        yield return new WaitWhile(() => !lvlUpPanel.activeSelf);
        
        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_FORCE_STOP_TAPPING, false));
        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_TRACK_SWIPES, false));
        LevelUp();
        
        // The watcher is disposed only here, after LevelUp has been set up, so it cannot start a
        // second sequence afterwards.
        lvlUpDisposableLvlUp.Dispose();
    }

    /// <summary>
    /// The first level-button click swaps the "OpenLvlUp" overlay for "LvlUpTut". Three seconds
    /// later, every scene button and the click area are restored and the flag is set.
    /// </summary>
    private void LevelUp()
    {
        MainRoot.Instance.SetTutorialIsRunning(true);
        var btnLvl = sceneButtons.Find(b => b.name == "level");
        btnLvl.enabled = true;
        var openTutorial = tutorials.Find(t => t.name == "OpenLvlUp");
        openTutorial.SetActive(true);
        var openDisposable = new CompositeDisposable();
        btnLvl.OnClickAsObservable().Subscribe(_ =>
        {
            openTutorial.SetActive(false);
            var lvlUpTutorial = tutorials.Find(t2 => t2.name == "LvlUpTut");
            lvlUpTutorial.SetActive(true);
            Observable.Timer(TimeSpan.FromSeconds(3)).Subscribe(__ =>
            {
                lvlUpTutorial.SetActive(false);
                foreach (var b in sceneButtons) b.enabled = true;
                clickArea.SetActive(true);
                MainRoot.Instance.mainModel.tutorialProgress["LevelUp"] = true;
                ServiceGameAnalytics.Instance.LogCompletedTutorial("LevelUp");
                ServiceFirebaseAnalytics.Instance.LogTutorialComplete("LevelUp");
                Fabric.Crashlytics.Crashlytics.Log("tutorial_complete LevelUp");
                MainRoot.Instance.SetTutorialIsRunning(false);
            });
            // Disposing after the first click means later level-button clicks no longer restart
            // the timer.
            openDisposable.Dispose();
        }).AddTo(openDisposable);
    }

    /// <summary>
    /// Unlike the level-up coroutine, this one waits for the panel to open and then close again
    /// before the store step starts.
    /// </summary>
    private IEnumerator RareListTutorCoroutine()
    {
        Debug.Log("Start");
        foreach (var btn in sceneButtons)
            btn.enabled = false;
        clickArea.SetActive(false);
        
        yield return new WaitWhile(() => !lvlUpPanel.activeSelf);
        yield return new WaitWhile(() => lvlUpPanel.activeSelf);
        
        
        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_TRACK_SWIPES, false));
        RareList();
        Debug.Log("Finish");
        
        lvlUpDisposable.Dispose();
    }

    /// <summary>
    /// Picks the buttons the step needs from rareListButtons. For example, with [btnOk, Button A,
    /// Button B, Other], A becomes the buy button and B and Other are disabled. The chain then runs
    /// store click, buy click and YesBTN click, each subscribed only when the previous stage fires.
    /// </summary>
    private void RareList()
    {
        MainRoot.Instance.SetTutorialIsRunning(true);
        var btnStore = sceneButtons.Find(b => b.name == "btnStore");
        btnStore.enabled = true;
        Button btnOk = null;
        Button btnBuyRare = null;
        Button btnYes = null;
        foreach (var rlb in rareListButtons)
            if (rlb.name == "btnOk")
            {
                btnOk = rlb;
            }
            else if (rlb.name == "Button")
            {
                if (btnBuyRare == null)
                    btnBuyRare = rlb;
                else rlb.enabled = false;
            }
            else if (rlb.name == "YesBTN")
            {
                btnYes = rlb;
            }
            else
            {
                rlb.enabled = false;
            }

        var rareListDisposable = new CompositeDisposable();
        tutorials.Find(t => t.name == "OpenStore").SetActive(true);
        btnStore.OnClickAsObservable().Subscribe(__ =>
        {
            // The store button is disabled on its first click, so the 200 soft currency below is
            // granted once per run of this step.
            btnStore.enabled = false;
            HideAllTutorials();
            MainRoot.Instance.mainModel.softCurrency += 200;
            scrollStore.enabled = false;
            tutorials.Find(t2 => t2.name == "BuyRareList").SetActive(true);
            btnBuyRare.OnClickAsObservable().Subscribe(___ =>
            {
                HideAllTutorials();
                tutorials.Find(t3 => t3.name == "ConfirmBuy").SetActive(true);
                btnYes.OnClickAsObservable().Subscribe(____ =>
                {
                    HideAllTutorials();
                    clickArea.SetActive(true);
                    scrollStore.enabled = true;
                    foreach (var b in sceneButtons) b.enabled = true;
                    // Re-enables every rare list button, including those disabled while the
                    // buttons were picked.
                    foreach (var b in rareListButtons) b.enabled = true;
                    MainRoot.Instance.mainModel.tutorialProgress["RareList"] = true;
                    ServiceGameAnalytics.Instance.LogCompletedTutorial("RareList");
                    ServiceFirebaseAnalytics.Instance.LogTutorialComplete("RareList");
                    Fabric.Crashlytics.Crashlytics.Log("tutorial_complete RareList");
                    MainRoot.Instance.SetTutorialIsRunning(false);
                    rareListDisposable.Dispose();
                }).AddTo(rareListDisposable);
            }).AddTo(rareListDisposable);
        }).AddTo(rareListDisposable);
    }

    /// <summary>
    /// Same open-then-close wait as the rare list coroutine, then stops tapping and swipe tracking
    /// before the recycle step.
    /// </summary>
    private IEnumerator RecycleTutorCoroutine()
    {
        foreach (var btn in sceneButtons)
            btn.enabled = false;
        clickArea.SetActive(false);
        
        yield return new WaitWhile(() => !lvlUpPanel.activeSelf);
        yield return new WaitWhile(() => lvlUpPanel.activeSelf);
        
        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_FORCE_STOP_TAPPING, false));
        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_TRACK_SWIPES, false));
        
        RecycleTutor();
        
        lvlUpDisposableRec.Dispose();
    }

    /// <summary>
    /// After the recycle button is clicked, the recycle buttons are sorted by name. "yesBTN" starts
    /// disabled and is enabled only after the duplicates click. Only the first entry named "claim"
    /// is used. Every listener except the interactable watcher goes into recycleDisposable.
    /// </summary>
    private void RecycleTutor()
    {
        MainRoot.Instance.SetTutorialIsRunning(true);
        var rBtn = sceneButtons.Find(b => b.name == "btnRecycle");
        rBtn.enabled = true;

        tutorials.Find(t => t.name == "OpenRecycle").SetActive(true);
        var recycleDisposable = new CompositeDisposable();
        rBtn.OnClickAsObservable().Subscribe(_ =>
        {
            HideAllTutorials();
            rBtn.enabled = false;
            Button dublicates = null;
            Button confirm = null;
            Button blueClaim = null;
            foreach (var rec in recycleButtons)
                if (rec.name == "duplicatesButton")
                {
                    dublicates = rec;
                }
                else if (rec.name == "yesBTN")
                {
                    confirm = rec;
                    confirm.enabled = false;
                }
                else if (rec.name == "claim")
                {
                    if (blueClaim == null)
                        blueClaim = rec;
                }
                else
                {
                    rec.enabled = false;
                }


            tutorials.Find(t => t.name == "Dublicates").SetActive(true);
            dublicates.OnClickAsObservable().Subscribe(__ =>
            {
                HideAllTutorials();
                dublicates.enabled = false;
                confirm.enabled = true;
                tutorials.Find(t2 => t2.name == "ConfirmRecycle").SetActive(true);
                confirm.OnClickAsObservable().Subscribe(___ =>
                {
                    HideAllTutorials();
                    // Sets the recycle speed message to 2 and fills blueContainer with 999. The
                    // claim button's interactable watcher below raises the speed to 10 once that
                    // button becomes interactable.
                    MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_RECYCLE_SPEED, 2));
                    MainRoot.Instance.mainModel.blueContainer = 999;
                    confirm.enabled = false;
                    blueClaim.OnClickAsObservable().Subscribe(_____ =>
                    {
                        HideAllTutorials();
                        MainRoot.Instance.mainModel.tutorialProgress["Recycle"] = true;
                        ServiceGameAnalytics.Instance.LogCompletedTutorial("Recycle");
                        ServiceFirebaseAnalytics.Instance.LogTutorialComplete("Recycle");
                        Fabric.Crashlytics.Crashlytics.Log("tutorial_complete Recycle");
                        MainRoot.Instance.SetTutorialIsRunning(false);
                        foreach (var btn in recycleButtons)
                            btn.enabled = true;
                        foreach (var btn in sceneButtons)
                            btn.enabled = true;
                        clickArea.SetActive(true);
                        recycleDisposable.Dispose();
                    }).AddTo(recycleDisposable);
                    // This watcher has its own composite because it ends on the first emission
                    // where interactable is true, independent of the claim click.
                    var btnBlueDisposable = new CompositeDisposable();
                    blueClaim.ObserveEveryValueChanged(btn => btn.interactable).Subscribe(_____ =>
                    {
                        if (blueClaim.interactable)
                        {
                            MessageBroker.Default.Publish(
                                MessageBase.Create(this, ServiceShareData.MSG_RECYCLE_SPEED, 10));
                            // The "ClaimRecycle" overlay is shown only if the claim handler has
                            // not already set the Recycle flag.
                            if (!MainRoot.Instance.mainModel.tutorialProgress["Recycle"])
                                tutorials.Find(t3 => t3.name == "ClaimRecycle").SetActive(true);
                            btnBlueDisposable.Dispose();
                        }
                    }).AddTo(btnBlueDisposable);
                }).AddTo(recycleDisposable);
            }).AddTo(recycleDisposable);
        }).AddTo(recycleDisposable);
    }

    /// <summary>
    /// Deactivates every overlay in the list; steps call it before showing the next one.
    /// </summary>
    private void HideAllTutorials()
    {
        foreach (var t in tutorials) t.SetActive(false);
    }

    /// <summary>
    /// Disposing a CompositeDisposable is permanent, and Awake runs only once per object. After a
    /// disable, the level watchers therefore stay off even if the object is enabled again.
    /// </summary>
    private void OnDisable()
    {
        lvlUpDisposable.Dispose();
        lvlUpDisposableRec.Dispose();
        collectionDisposable.Dispose();
        lvlUpDisposableLvlUp.Dispose();
        StopAllCoroutines();
    }
}

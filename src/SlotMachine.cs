/*
 * Runs a three-reel slot game screen: button streams set the bet and line count, let the player
 * hold up to two reels, and start spins that charge the balance and ask each reel to accelerate.
 * Reels report back through MessageBroker. Each reel-stop message counts toward the end of the
 * spin, and each cell-data message fills the 3x3 symbolArray until the ninth one triggers
 * CheckCombinations. The win is computed per active line from symbol matches looked up in
 * ServiceXml, paid into the main model, and shown with gold-panel blinking, coin falls and line
 * animations. Hold flags, counters and the shared winAnimationIsActive flag tie these steps
 * together across frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Spine.Unity;
using DG.Tweening;
using Crashlytics = Fabric.Crashlytics.Crashlytics;

/// <summary>
/// Expects every serialized reference and button view to be assigned in the scene before Start
/// runs; up to three coinsFall entries are indexed when a win is shown.
/// </summary>
public class SlotMachine : MonoBehaviour
{
    [Header("Play Table:")]
    [SerializeField] GameObject goPayTable;

    [SerializeField] UnityEngine.UI.Button btnPayTableClose;
    #region Menu Elements
    [Space]
    public LinesManager lineManager;

    public DefaultButtonView btnGameClose;
    public DefaultButtonView btnInfo;
    public SwipeButtonView btnSpin;
    public HoldButtonView btnStop01;
    public HoldButtonView btnStop02;
    public HoldButtonView btnStop03;
    public DefaultButtonView btnBet;
    public DefaultButtonView btnLines;


    public TMPro.TextMeshPro txtGold;
    public TMPro.TextMeshPro betInfo;
    public TMPro.TextMeshPro linesInfo;
    #endregion

    public ReelBehaviour reel01;
    public ReelBehaviour reel02;
    public ReelBehaviour reel03;

    public GameObject goldPanel;

    public GameObject handleIcon;

    /// <summary>
    /// Holds only the reel-message subscriptions made in OnEnable. It is replaced on each enable
    /// and disposed on disable, so reel messages are not handled while the object is inactive.
    /// </summary>
    public CompositeDisposable disposables;

    // WIN - BAR - ANIMATIONS
    public List<SkeletonAnimation> coinsFall;

    public SkeletonAnimation slotsHandle;
    
    /// <summary>
    /// Per-reel hold flags set by the stop buttons. Spin skips held reels, CheckLine reads
    /// fixReel03, and CheckCombinations clears all three after scoring.
    /// </summary>
    bool fixReel01 = false;
    bool fixReel02 = false;
    bool fixReel03 = false;

    /// <summary>
    /// True while any reel is held; Spin uses it to choose between spinning all reels and counting
    /// held ones as already stopped.
    /// </summary>
    bool isFixed = false;
    /// <summary>
    /// Counts reel-stop messages in the current spin. The spin ends on the message that arrives
    /// when this is already 2, with held reels pre-counted by Spin.
    /// </summary>
    int spinnedReelCount;

    /// <summary>
    /// Counts cell-data messages; the ninth message (count already 8) triggers scoring, matching
    /// the nine cells of symbolArray.
    /// </summary>
    int cellDataCount;

    /// <summary>
    /// Index into betArray, cycled from 0 to 5 by the bet button.
    /// </summary>
    ReactiveProperty<int> betIndex;
    /// <summary>
    /// Number of active pay lines, cycled from 1 to 3 by the lines button.
    /// </summary>
    ReactiveProperty<int> linesCount;

    /// <summary>
    /// Total stake per spin, betArray[betIndex] times linesCount; e.g. index 3 (stake 10) with 3
    /// lines gives 30.
    /// </summary>
    int currentBet;
    int currentWin;

    /// <summary>
    /// Symbol IDs of the last result, stored at [x, y] from each CellData; CheckLine compares the
    /// three entries that share a first index.
    /// </summary>
    string[,] symbolArray = new string[3, 3];

    int[] betArray = new int[] { 1, 2, 5, 10, 25, 50 };

    /// <summary>
    /// Prefix shared by all bar symbols, used by the any-bar rule; the cherry ID must match
    /// exactly.
    /// </summary>
    string combinationBar = "symbol_bar";
    string combinationCherry = "symbol_cherry";

    const float GOLD_PANEL_ANIMATION_SPEED = 0.7f;       // seconds
    const float GOLD_PANEL_WIN_ANIMATION_SPEED = 0.2f;   // seconds
    const float GOLD_PANEL_TEXT_WIN_ANIMATION_SPEED = 0.3f;   // seconds

    /// <summary>
    /// Shared by GoldPanelAnimation and WinAnimation. Each coroutine sets it to its own value and
    /// loops only while that value holds, so starting one ends the other at its next wake-up.
    /// </summary>
    bool winAnimationIsActive = false;

    /// <summary>
    /// Balance when the screen opened, used to report net casino income on exit.
    /// </summary>
    int softCurrencyOnStart;
    /// <summary>
    /// Paid spins this session; when it is a multiple of 10 after scoring, an interstitial can be
    /// shown if the remote flag allows it.
    /// </summary>
    int spinsMade;

    #region Unit Methods

    void Awake()
    {

    }

    // Use this for initialization
    void Start()
    {
        Screen.sleepTimeout = 0;
        goPayTable.SetActive(false);

        // Start at the lowest stake and a single line; the observers set up in InitWorld derive
        // currentBet from these two properties.
        betIndex = new ReactiveProperty<int>(0);
        linesCount = new ReactiveProperty<int>(1);
        currentBet = 0;

        spinnedReelCount = 0;

        cellDataCount = 0;
        isFixed = false;
        winAnimationIsActive = false;

        softCurrencyOnStart = MainRoot.Instance.mainModel.softCurrency;

        #region Subscribes
        // On exit, logs the balance change since Start to both analytics services; e.g. 1000 at
        // start and 1150 now logs 150.
        btnGameClose.isClicked.Where(x => x == true).Subscribe(x =>
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);

            ServiceGameAnalytics.Instance.LogCasinoIncome(MainRoot.Instance.mainModel.softCurrency - softCurrencyOnStart);
            ServiceFirebaseAnalytics.Instance.LogCasinoIncome(MainRoot.Instance.mainModel.softCurrency - softCurrencyOnStart);

            MainRoot.Instance.SwitchScene("Room");
        });

        btnInfo.isClicked.Where(x => x == true).Subscribe(x =>
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);

            // While the pay table is open, the colliders of all game buttons are disabled so taps
            // behind it do nothing; the close handler and Escape re-enable them.
            goPayTable.SetActive(true);

            btnSpin.GetComponent<BoxCollider>().enabled = false;
            btnStop01.GetComponent<BoxCollider>().enabled = false;
            btnStop02.GetComponent<BoxCollider>().enabled = false;
            btnStop03.GetComponent<BoxCollider>().enabled = false;
            btnBet.GetComponent<BoxCollider>().enabled = false;
            btnLines.GetComponent<BoxCollider>().enabled = false;
            btnInfo.GetComponent<BoxCollider>().enabled = false;
            btnGameClose.GetComponent<BoxCollider>().enabled = false;
        });

        btnSpin.isClicked.Where(x => x == true).Subscribe(x =>
        {
            Spin();
        });

        // Toggles the hold on reel 1. Releasing re-enables the other two stop buttons. Holding is
        // allowed only while at least one other reel is free, and when this makes two holds the
        // remaining button is made non-interactable, so at most two reels are held at once.
        btnStop01.isClicked.Where(x => x == true).Subscribe(x =>
        {
            if (fixReel01)
            {
                btnStop01.GetComponent<BoxCollider>().enabled = false;
                // The collider stays off for the 0.5 s punch so the button cannot be toggled again
                // mid-animation.
                reel01.transform.DOPunchPosition(new Vector3(0, -0.1f, 0), 0.5f, 10, 1).OnComplete(() =>
                {
                    btnStop01.GetComponent<BoxCollider>().enabled = true;
                });

                AkSoundEngine.PostEvent("CasinoButtons", gameObject);

                fixReel01 = false;
                btnStop01.isFixed.Value = false;
                btnStop02.isInteractable.Value = true;
                btnStop03.isInteractable.Value = true;
            }
            else if (!fixReel02 || !fixReel03)
            {
                btnStop01.GetComponent<BoxCollider>().enabled = false;
                reel01.transform.DOPunchPosition(new Vector3(0, -0.1f, 0), 0.5f, 10, 1).OnComplete(() =>
                {
                    btnStop01.GetComponent<BoxCollider>().enabled = true;
                });

                AkSoundEngine.PostEvent("CasinoButtons", gameObject);

                fixReel01 = true;
                btnStop01.isFixed.Value = true;

                if (fixReel02)
                {
                    btnStop03.isInteractable.Value = false;
                }
                else if (fixReel03)
                {
                    btnStop02.isInteractable.Value = false;
                }
            }

            // Recomputed after every toggle so isFixed mirrors the three flags.
            if (fixReel01 || fixReel02 || fixReel03)
            {
                isFixed = true;
            }
            else
            {
                isFixed = false;
            }
        });

        // Same toggle rules as reel 1, applied to reel 2 with reels 1 and 3 as the others.
        btnStop02.isClicked.Where(x => x == true).Subscribe(x =>
        {
            if (fixReel02)
            {
                btnStop02.GetComponent<BoxCollider>().enabled = false;
                reel02.transform.DOPunchPosition(new Vector3(0, -0.1f, 0), 0.5f, 10, 1).OnComplete(() =>
                {
                    btnStop02.GetComponent<BoxCollider>().enabled = true;
                });

                AkSoundEngine.PostEvent("CasinoButtons", gameObject);

                fixReel02 = false;
                btnStop02.isFixed.Value = false;
                btnStop01.isInteractable.Value = true;
                btnStop03.isInteractable.Value = true;
            }
            else if (!fixReel01 || !fixReel03)
            {
                btnStop02.GetComponent<BoxCollider>().enabled = false;
                reel02.transform.DOPunchPosition(new Vector3(0, -0.1f, 0), 0.5f, 10, 1).OnComplete(() =>
                {
                    btnStop02.GetComponent<BoxCollider>().enabled = true;
                });

                AkSoundEngine.PostEvent("CasinoButtons", gameObject);

                fixReel02 = true;
                btnStop02.isFixed.Value = true;

                if (fixReel01)
                {
                    btnStop03.isInteractable.Value = false;
                }
                else if (fixReel03)
                {
                    btnStop01.isInteractable.Value = false;
                }
            }

            if (fixReel01 || fixReel02 || fixReel03)
            {
                isFixed = true;
            }
            else
            {
                isFixed = false;
            }
        });

        // Same toggle rules as reel 1, applied to reel 3 with reels 1 and 2 as the others.
        btnStop03.isClicked.Where(x => x == true).Subscribe(x =>
        {
            if (fixReel03)
            {
                btnStop03.GetComponent<BoxCollider>().enabled = false;
                reel03.transform.DOPunchPosition(new Vector3(0, -0.1f, 0), 0.5f, 10, 1).OnComplete(() =>
                {
                    btnStop03.GetComponent<BoxCollider>().enabled = true;
                });

                AkSoundEngine.PostEvent("CasinoButtons", gameObject);

                fixReel03 = false;
                btnStop03.isFixed.Value = false;
                btnStop01.isInteractable.Value = true;
                btnStop02.isInteractable.Value = true;
            }
            else if (!fixReel01 || !fixReel02)
            {
                btnStop03.GetComponent<BoxCollider>().enabled = false;
                reel03.transform.DOPunchPosition(new Vector3(0, -0.1f, 0), 0.5f, 10, 1).OnComplete(() =>
                {
                    btnStop03.GetComponent<BoxCollider>().enabled = true;
                });

                AkSoundEngine.PostEvent("CasinoButtons", gameObject);

                fixReel03 = true;
                btnStop03.isFixed.Value = true;

                if (fixReel01)
                {
                    btnStop02.isInteractable.Value = false;
                }
                else if (fixReel02)
                {
                    btnStop01.isInteractable.Value = false;
                }
            }

            if (fixReel01 || fixReel02 || fixReel03)
            {
                isFixed = true;
            }
            else
            {
                isFixed = false;
            }
        });

        btnBet.isClicked.Where(x => x == true).Subscribe(x =>
        {
            AkSoundEngine.PostEvent("CasinoButtons", gameObject);

            // Cycles through betArray and wraps to the first stake after the last one.
            if (betIndex.Value < betArray.Length - 1)
            {
                betIndex.Value++;
            }
            else
            {
                betIndex.Value = 0;
            }
        });

        btnLines.isClicked.Where(x => x == true).Subscribe(x =>
        {
            AkSoundEngine.PostEvent("CasinoButtons", gameObject);

            // Pressing lines during a win display returns the panel to idle blinking and replaces
            // the shown win amount with the balance.
            if (winAnimationIsActive)
            {
                StartCoroutine("GoldPanelAnimation");
                txtGold.text = MainRoot.Instance.mainModel.softCurrency.ToString();
            }

            // Cycles 1, 2, 3 and back to 1; the new count then redraws the lines.
            if (linesCount.Value < 3)
            {
                linesCount.Value++;
            }
            else
            {
                linesCount.Value = 1;
            }

            lineManager.ShowLines(linesCount.Value);
        });

        btnPayTableClose.OnClickAsObservable().Subscribe(_ => 
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);

            goPayTable.SetActive(false);

            btnSpin.GetComponent<BoxCollider>().enabled = true;
            btnStop01.GetComponent<BoxCollider>().enabled = true;
            btnStop02.GetComponent<BoxCollider>().enabled = true;
            btnStop03.GetComponent<BoxCollider>().enabled = true;
            btnBet.GetComponent<BoxCollider>().enabled = true;
            btnLines.GetComponent<BoxCollider>().enabled = true;
            btnInfo.GetComponent<BoxCollider>().enabled = true;
            btnGameClose.GetComponent<BoxCollider>().enabled = true;
        });
        #endregion

        #region System Events
        // Spin publishes this message, so each accepted spin also plays the handle animation,
        // hiding the handle icon until it finishes.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_BTN_SPIN).Subscribe(msg =>
        {
            handleIcon.SetActive(false);
            StartCoroutine(PlaySlotsHandle());
        }).AddTo(this);

        Observable.EveryUpdate().Where(_ =>
         Input.GetKeyDown(KeyCode.Escape)).Subscribe(_ =>
         {

             // Escape closes the pay table and re-enables the colliders of child buttons found by
             // type; with no pay table open it leaves to the Room scene.
             if (goPayTable.activeSelf == true)
             {
                 goPayTable.SetActive(false);

                 foreach (var item in transform.GetComponentsInChildren<ButtonView>())
                 {
                     item.GetComponent<BoxCollider>().enabled = true;
                 }

                 foreach (var item in transform.GetComponentsInChildren<DefaultButtonView>())
                 {
                     item.GetComponent<BoxCollider>().enabled = true;
                 }

                 foreach (var item in transform.GetComponentsInChildren<HoldButtonView>())
                 {
                     item.GetComponent<BoxCollider>().enabled = true;
                 }
                 
             }
             else
             {
                 MainRoot.Instance.SwitchScene("Room");
             }
         }).AddTo(this);
        #endregion

        InitWorld();

        Firebase.Analytics.FirebaseAnalytics.SetCurrentScreen("Slots", MainRoot.Instance.GetCurrentSceneName());
    }

    /// <summary>
    /// ObserveEveryValueChanged emits the current value first, so the bet text and currentBet are
    /// set at once and recomputed whenever either property changes.
    /// </summary>
    void InitWorld()
    {
        txtGold.text = MainRoot.Instance.mainModel.softCurrency.ToString();

        betIndex.ObserveEveryValueChanged(x => x.Value).Subscribe(x =>
        {
            currentBet = betArray[x] * linesCount.Value;
            betInfo.text = currentBet.ToString();
        });

        linesCount.ObserveEveryValueChanged(x => x.Value).Subscribe(x =>
        {
            linesInfo.text = x.ToString();
            currentBet = betArray[betIndex.Value] * linesCount.Value;
            betInfo.text = currentBet.ToString();
        });

        // The gold panel starts in its idle blinking loop.
        StartCoroutine("GoldPanelAnimation");

        StartCoroutine(PlayStartLineAnimation());
    }

    /// <summary>
    /// Delays the first line display by one second after InitWorld.
    /// </summary>
    IEnumerator PlayStartLineAnimation()
    {
        yield return new WaitForSeconds(1);
        lineManager.ShowLines(linesCount.Value);
    }

    void OnEnable()
    {
        disposables = new CompositeDisposable();

        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_REEL_SPINNED).Subscribe(msg =>
        {
            OnMessage(msg);
        }).AddTo(disposables);

        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_CELL_DATA).Subscribe(msg =>
        {
            OnMessage(msg);
        }).AddTo(disposables);
    }

    void OnDisable()
    {
        AkSoundEngine.PostEvent("Stop", gameObject);

        disposables.Dispose();
    }

    /// <summary>
    /// Handles both reel message kinds: reel stops end the spin and cell data triggers scoring,
    /// each tracked by its own counter.
    /// </summary>
    public void OnMessage(MessageBase msg)
    {
        if (msg.id == ServiceShareData.MSG_REEL_SPINNED)
        {
            AkSoundEngine.PostEvent("RollStop", gameObject);

            // With no holds the third stop ends the spin; with one held reel Spin starts the
            // counter at 1, so the second stop ends it.
            if (spinnedReelCount < 2)
            {
                spinnedReelCount++;
            }
            else
            {
                // Stop buttons are normally re-enabled for the next spin, but if a hold was used
                // they are released and made non-interactable for the next spin.
                btnStop01.isInteractable.Value = true;
                btnStop02.isInteractable.Value = true;
                btnStop03.isInteractable.Value = true;


                if (isFixed)
                {
                    isFixed = false;
                    btnStop01.isFixed.Value = false;
                    btnStop02.isFixed.Value = false;
                    btnStop03.isFixed.Value = false;

                    btnStop01.isInteractable.Value = false;
                    btnStop02.isInteractable.Value = false;
                    btnStop03.isInteractable.Value = false;
                }


                // MSG_SPIN_END goes out before the spin, bet and lines buttons are unlocked.
                MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_SPIN_END, null));

                btnSpin.isInteractable = true;
                btnBet.isInteractable.Value = true;
                btnLines.isInteractable.Value = true;
            }
        }
        else if (msg.id == ServiceShareData.MSG_CELL_DATA)
        {
            CellData cData = (CellData)msg.data;

            // A null payload still counts toward the nine messages, leaving that cell with its
            // previous symbol.
            if (cData != null)
            {
                symbolArray[cData.x, cData.y] = cData.symbolID;
            }

            if (cellDataCount < 8)
            {
                cellDataCount++;
            }
            else
            {
                CheckCombinations();
            }
        }
    }

    /// <summary>
    /// Charges currentBet only when the balance covers it; otherwise returns with nothing changed.
    /// E.g. balance 25 with bet 30 does nothing, while balance 30 goes to 0 and spins.
    /// </summary>
    void Spin()
    {
        if (MainRoot.Instance.mainModel.softCurrency - currentBet >= 0)
        {
            MainRoot.Instance.mainModel.softCurrency -= currentBet;

            QuestManager.Instance.AddQuestValue("slotspin", 1);
            ServiceAchievementSystem.Instance.UpdateAchievement("achslotspin");

            ServiceGameAnalytics.Instance.LogCasinoSpinBet(currentBet);
            ServiceFirebaseAnalytics.Instance.LogCasinoSpinBet(currentBet);
            ServiceFirebaseAnalytics.Instance.LogSpendSoftCurrency("slots_spin", currentBet);
            Crashlytics.Log("slots_spin " + currentBet);

            spinsMade++;
        }
        else
        {
            return;
        }

        AkSoundEngine.PostEvent("Roll", gameObject);

        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_BTN_SPIN, null));

        // Any running win display is replaced by idle blinking, and the gold text goes from the
        // last win back to the balance.
        if (winAnimationIsActive == true)
        {
            StartCoroutine("GoldPanelAnimation");
        }
        txtGold.text = MainRoot.Instance.mainModel.softCurrency.ToString();

        // Counters are reset before reels start so messages from this spin are counted from zero.
        spinnedReelCount = 0;
        cellDataCount = 0;

        btnStop01.isInteractable.Value = false;
        btnStop02.isInteractable.Value = false;
        btnStop03.isInteractable.Value = false;

        if (!isFixed)
        {
            reel01.AccelerateReel();
            reel02.AccelerateReel();
            reel03.AccelerateReel();
        }
        else
        {
            // Each held reel is counted as already stopped, since it is not accelerated but the
            // stop count must still reach the end of the spin.
            if (fixReel01)
            {
                spinnedReelCount++;
            }
            else
            {
                reel01.AccelerateReel();
            }
            if (fixReel02)
            {
                spinnedReelCount++;
            }
            else
            {
                reel02.AccelerateReel();

            }
            if (fixReel03)
            {
                spinnedReelCount++;
            }
            else
            {
                reel03.AccelerateReel();
            }
        }

        // Spin, bet and lines stay locked until OnMessage sees the last reel stop.
        btnSpin.isInteractable = false;
        btnBet.isInteractable.Value = false;
        btnLines.isInteractable.Value = false;
    }

    void CheckCombinations()
    {
        AkSoundEngine.PostEvent("Stop", gameObject);

        currentWin = 0;

        // The best hit is tracked starting from the cherryAny1 value; it only decides how many
        // coin-fall effects play.
        Combination maxCombination = ServiceXml.Instance.GetCombinationValue("cherryAny1");

        if (linesCount.Value == 1)
        {
            Combination combination = CheckLine(1);

            if (combination != null)
            {
                if (combination.value > maxCombination.value)
                {
                    maxCombination = combination;
                }

                // Since currentBet is the per-line stake times the line count, this pays the
                // per-line stake times the combination value; e.g. bet 30 on 3 lines with value 5
                // pays 30*5/3 = 50.
                currentWin += currentBet * combination.value / linesCount.Value;

                lineManager.ShowLineWinAnimation(1);
            }
        }
        else if (linesCount.Value == 2)
        {
            Combination combination = CheckLine(1);

            if (combination != null)
            {
                if (combination.value > maxCombination.value)
                {
                    maxCombination = combination;
                }

                currentWin += currentBet * combination.value / linesCount.Value;

                lineManager.ShowLineWinAnimation(1);
            }

            combination = null;

            combination = CheckLine(0);

            if (combination != null)
            {
                if (combination.value > maxCombination.value)
                {
                    maxCombination = combination;
                }

                currentWin += currentBet * combination.value / linesCount.Value;

                lineManager.ShowLineWinAnimation(2);
            }
        }
        else if (linesCount.Value == 3)
        {
            Combination combination = CheckLine(1);

            if (combination != null)
            {
                if (combination.value > maxCombination.value)
                {
                    maxCombination = combination;
                }

                currentWin += currentBet * combination.value / linesCount.Value;

                lineManager.ShowLineWinAnimation(1);
            }

            combination = null;

            combination = CheckLine(0);

            if (combination != null)
            {
                if (combination.value > maxCombination.value)
                {
                    maxCombination = combination;
                }

                currentWin += currentBet * combination.value / linesCount.Value;

                lineManager.ShowLineWinAnimation(2);
            }

            combination = null;

            combination = CheckLine(2);

            if (combination != null)
            {
                if (combination.value > maxCombination.value)
                {
                    maxCombination = combination;
                }

                currentWin += currentBet * combination.value / linesCount.Value;

                lineManager.ShowLineWinAnimation(3);
            }
        }

        // On a win the balance is credited, and the gold text shows the win amount rather than the
        // balance until the next spin or lines press.
        if (currentWin > 0)
        {
            MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(currentWin);
            ServiceAchievementSystem.Instance.UpdateAchievement("achslotsearn", currentWin);
            txtGold.text = currentWin.ToString();

            StartCoroutine("WinAnimation");

            lineManager.StartWinTextAndLinesAnimation();

            AkSoundEngine.PostEvent("WinCoins", gameObject);

            int playCoinsFallCount = 0;

            // Coin-fall effects scale with the best combination: above 40 plays three, above 15
            // plays two, otherwise one.
            if (maxCombination.value > 40)
            {
                playCoinsFallCount = 3;
            }
            else if (maxCombination.value > 15)
            {
                playCoinsFallCount = 2;
            }
            else
            {
                playCoinsFallCount = 1;
            }

            StartCoroutine(PlayCoinsFallMT(playCoinsFallCount));
            ServiceFirebaseAnalytics.Instance.LogEarnSoftCurrency("slots_win", currentWin);
        }
        else if(ServiceFirebaseAnalytics.Instance.GetSlotsInterstitial() && spinsMade % 10 == 0)
        {
            ServiceGoogleMobileAds.Instance.CallShowInterstitial();
        }

        // Hold flags are cleared only after scoring because CheckLine reads fixReel03.
        fixReel01 = false;
        fixReel02 = false;
        fixReel03 = false;
    }

    /// <summary>
    /// Returns the combination for the three cells at this first index, or null. Rules are tried in
    /// order: three identical symbols by their own ID, three bar symbols of any kind as barAny,
    /// then a cherry in the last cell as cherryAny1.
    /// </summary>
    Combination CheckLine(int index)
    {
        if (symbolArray[index, 0] == symbolArray[index, 1] && symbolArray[index, 0] == symbolArray[index, 2])
        {
            string cName = symbolArray[index, 0];

            Combination cl = ServiceXml.Instance.GetCombinationValue(cName);

            // Three identical symbols without an XML entry return null and do not fall through to
            // the bar or cherry rules.
            if (cl != null)
            {
                return cl;
            }
        }
        else if (symbolArray[index, 0].StartsWith(combinationBar) && symbolArray[index, 1].StartsWith(combinationBar) && symbolArray[index, 2].StartsWith(combinationBar))
        {
            Combination combination = ServiceXml.Instance.GetCombinationValue("barAny");

            if (combination != null)
            {
                return combination;
            }
        }
        else if (symbolArray[index, 2] == combinationCherry)
        {
            // The single-cherry payout is skipped when reel 3 was held for this spin.
            if (fixReel03)
                return null;

            Combination combination = ServiceXml.Instance.GetCombinationValue("cherryAny1");
            if (combination != null)
            {
                return combination;
            }
        }

        return null;
    }

    /// <summary>
    /// Idle blink that flips the panel every 0.7 s until WinAnimation sets the shared flag; it also
    /// stops the line win animations first.
    /// </summary>
    IEnumerator GoldPanelAnimation()
    {
        lineManager.StopLinesWinAnimations();

        // Setting the flag to false also ends a running WinAnimation at its next wait.
        winAnimationIsActive = false;

        while (winAnimationIsActive == false)
        {
            if (goldPanel.GetComponent<SpriteRenderer>().flipX == false)
            {
                goldPanel.GetComponent<SpriteRenderer>().flipX = true;
            }
            else
            {
                goldPanel.GetComponent<SpriteRenderer>().flipX = false;
            }

            yield return new WaitForSeconds(GOLD_PANEL_ANIMATION_SPEED);
        }
    }

    /// <summary>
    /// Faster 0.2 s blink that runs until GoldPanelAnimation resets the shared flag.
    /// </summary>
    IEnumerator WinAnimation()
    {
        winAnimationIsActive = true;

        while (winAnimationIsActive == true)
        {
            if (goldPanel.GetComponent<SpriteRenderer>().flipX == false)
            {
                goldPanel.GetComponent<SpriteRenderer>().flipX = true;
            }
            else
            {
                goldPanel.GetComponent<SpriteRenderer>().flipX = false;
            }

            yield return new WaitForSeconds(GOLD_PANEL_WIN_ANIMATION_SPEED);
        }
    }

    /// <summary>
    /// Shows one coin-fall skeleton, plays its animation once and hides it again after the
    /// animation's duration.
    /// </summary>
    IEnumerator PlayCoinsFall(SkeletonAnimation animation)
    {
        animation.gameObject.SetActive(true);

        animation.AnimationState.SetAnimation(0, "anim_slots_coinsFall", false);

        yield return new WaitForSeconds(animation.AnimationState.GetCurrent(0).Animation.Duration);

        animation.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts count coin-fall effects 0.5 s apart, using the first count entries of coinsFall.
    /// </summary>
    IEnumerator PlayCoinsFallMT(int count)
    {
        for (int i = 0; i < count; i++)
        {
            StartCoroutine(PlayCoinsFall(coinsFall[i]));

            yield return new WaitForSeconds(0.5f);
        }
        if(ServiceFirebaseAnalytics.Instance.GetSlotsInterstitial() && spinsMade % 10 == 0)
        {
            ServiceGoogleMobileAds.Instance.CallShowInterstitial();
        }
    }

    /// <summary>
    /// Plays the handle animation once, then hides it and restores the handle icon if it still
    /// exists.
    /// </summary>
    IEnumerator PlaySlotsHandle()
    {
        slotsHandle.gameObject.SetActive(true);

        slotsHandle.AnimationState.SetAnimation(0, "anim_slots_handle", false);

        yield return new WaitForSeconds(slotsHandle.AnimationState.GetCurrent(0).Animation.Duration);

        slotsHandle.gameObject.SetActive(false);

        if (handleIcon != null)
        {
            handleIcon.SetActive(true);
        }
    }
    #endregion
}

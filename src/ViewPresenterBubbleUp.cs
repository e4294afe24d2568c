/*
 * Runs one round of the BubbleUp mini-game: it wires buttons, keys and broker messages to the UI
 * panels, moves the bubble left or right, and places level parts from the pool as the bubble
 * climbs. A fixed-update subscription reads the bubble's height every physics step to update the
 * meter. Every 100 units it also returns the oldest live part to the pool and places a new one
 * above. Dead and coin messages from the broker end the round or count coins, and on death the
 * result goes to quests, achievements, analytics, the saved record and the leaderboard. OnEnable
 * runs before Start in Unity, which matters because Start adds a subscription to the disposables
 * that OnEnable creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Firebase.Analytics;

public class ViewPresenterBubbleUp : MonoBehaviour
{
    [SerializeField] public GameObject panelMain;
    [SerializeField] public GameObject panelGameOver;
    [SerializeField] public GameObject panelStats;

    [SerializeField] public PresenterLeaderboard presenterLeaderboard;

    [SerializeField] public Button btnCloseLeaderboard;
    [SerializeField] public Button btnOpenLeaderBoard;
    [SerializeField] public Button btnPlay;
    [SerializeField] public Button btnLeft;
    [SerializeField] public Button btnRight;
    [SerializeField] public Text txtMeters;
    [SerializeField] public Button btnRestart;
    [SerializeField] public Button btnBack;
    [SerializeField] public Text txtCoins;

    [SerializeField] public Text gameOverDistance;
    [SerializeField] public Text gameOverCoins;
    [SerializeField] public Text gameOverRecord;

    [SerializeField] public BubbleBehaviour bubble;
    [SerializeField] public LevelPartManager levelPartManager;
    [SerializeField] public Transform parentWorld;

    [SerializeField] public Sprite gameOverBubbleUpSpr1;
    [SerializeField] public Sprite gameOverBubbleUpSpr2;
    [SerializeField] public Sprite gameOverBestSpr;
    [SerializeField] public Sprite gameOverNewBestSpr1;
    [SerializeField] public Sprite gameOverNewBestSpr2;

    [SerializeField] public Image gameOverBubbleUpImg;
    [SerializeField] public Image gameOverRecordImg;

    [SerializeField] public RectTransform btnBackInGamePosition;
    [SerializeField] public RectTransform btnBackGameOverPosition;
    /// <summary>
    /// Set by the first death message. It blocks movement input and any further death handling
    /// until the scene reloads.
    /// </summary>
    private bool isDead;
    /// <summary>
    /// Height sent with the death message. It is shown and submitted as (int)score + 4.
    /// </summary>
    private float score;
    /// <summary>
    /// Height that triggers the next level part. It starts at 50 and grows by 100 with each
    /// placement.
    /// </summary>
    private float distance;
    /// <summary>
    /// Most recently placed part. It must be set before the first placement, because its name is
    /// read there.
    /// </summary>
    public GameObject goLevelPartCurrent;
    private GameObject goLevelPartPrevious;
    private Vector3 vectorLevelPart;

    /// <summary>
    /// These thresholds are compared against y + 50: below 100 picks easy, below 200 picks normal,
    /// and anything higher picks hard.
    /// </summary>
    private const int metersEasy = 100;
    private const int metersHard = 200;

    private const string degreeEasy = "easy";
    private const string degreeNormal = "normal";
    private const string degreeHard = "hard";

    private ReactiveProperty<int> coins;

    public static bool isBubbleUpLoad = false;//AD HOC(HOTFIX for isLoading of bubbleUp)

    /// <summary>
    /// Holds the fixed-update and broker subscriptions. It is created in OnEnable and disposed in
    /// OnDisable.
    /// </summary>
    public CompositeDisposable disposables;

    void Start()
    {
        //AD HOC(HOTFIX for isLoading of bubbleUp)
        isBubbleUpLoad = true;

        panelMain.SetActive(true);
        panelStats.SetActive(false);
        panelGameOver.SetActive(false);

        btnPlay.gameObject.SetActive(true);
        btnLeft.gameObject.SetActive(false);
        btnRight.gameObject.SetActive(false);
        btnBack.gameObject.SetActive(false);
        // Moves the back button to its in-game anchors and position, then stores the resulting
        // local position on its BubbleUpButton.
        btnBack.GetComponent<RectTransform>().anchorMax = btnBackInGamePosition.anchorMax;
        btnBack.GetComponent<RectTransform>().anchorMin = btnBackInGamePosition.anchorMin;
        btnBack.GetComponent<RectTransform>().position = btnBackInGamePosition.position;

        btnBack.GetComponent<BubbleUpButton>().buttonPosition = btnBack.GetComponent<RectTransform>().localPosition;

        btnRestart.gameObject.SetActive(false);

        gameOverRecordImg.sprite = gameOverBestSpr;

        // Every button sends its instance id to OnClick, which chooses the action.
        btnLeft.OnClickAsObservable().Subscribe(_ => { OnClick(btnLeft.GetInstanceID()); });
        btnRight.OnClickAsObservable().Subscribe(_ => { OnClick(btnRight.GetInstanceID()); });
        btnRestart.OnClickAsObservable().Subscribe(_ => { OnClick(btnRestart.GetInstanceID()); });
        btnPlay.OnClickAsObservable().Subscribe(_ => { OnClick(btnPlay.GetInstanceID()); });
        btnBack.OnClickAsObservable().Subscribe(_ => { OnClick(btnBack.GetInstanceID()); });
        btnCloseLeaderboard.OnClickAsObservable().Subscribe(_ => { OnClick(btnCloseLeaderboard.GetInstanceID()); });
        btnOpenLeaderBoard.OnClickAsObservable().Subscribe(_ => { OnClick(btnOpenLeaderBoard.GetInstanceID()); });

        isDead = false;
        // The first level part is placed when the bubble reaches height 50.
        distance = 50;
        vectorLevelPart = Vector3.zero;
        coins = new ReactiveProperty<int>(0);

        recordAnimationIsActive = false;
        gameOverPanelBubbleAnimationIsActive = false;

        // Copies every change in the coin count to the coin label.
        coins.ObserveEveryValueChanged(x => x.Value).Subscribe(x =>
        {
            txtCoins.text = x.ToString();
        });

        // Added to disposables, so it ends when the component is disabled.
        Observable
            .EveryFixedUpdate()
            .Subscribe(_ =>
            {
                EveryFixedUpdate();
            })
            .AddTo(disposables);

        // Escape closes the leaderboard if it is open and otherwise returns to the Room scene. The
        // subscription lives as long as this object.
        Observable.EveryUpdate()
              .Where(_ => Input.GetKeyDown(KeyCode.Escape))
              .Subscribe(_ =>
              {
                  if (presenterLeaderboard.view.gameObject.activeSelf)
                  {
                      presenterLeaderboard.view.SetActive(false);
                  }
                  else
                  {
                      MainRoot.Instance.SwitchScene("Room");
                  }
              }).AddTo(this);

        FirebaseAnalytics.SetCurrentScreen("BubbleUp", MainRoot.Instance.GetCurrentSceneName());
    }

    private bool recordAnimationIsActive;
    private const float NEW_RECORD_ANIMATION_SPEED = 0.3f;

    private bool gameOverPanelBubbleAnimationIsActive;
    private const float NEW_GAME_OVER_BUBBLE_ANIMATION_SPEED = 0.6f;

    private void OnEnable()
    {
        disposables = new CompositeDisposable();

        // Both filtered subscriptions feed OnMessage, which checks the id again itself.
        MessageBroker.Default.Receive<MessageBase>()
                  .Where(msg => msg.id == ServiceShareData.MSG_BUBBLE_DEAD)
                  .Subscribe(msg =>
                  {
                      OnMessage(msg);
                  })
                  .AddTo(disposables);

        MessageBroker.Default.Receive<MessageBase>()
                  .Where(msg => msg.id == ServiceShareData.MSG_BUBBLE_COIN)
                  .Subscribe(msg =>
                  {
                      OnMessage(msg);
                  })
                  .AddTo(disposables);

    }

    private void OnDisable()
    {
        // Ends the broker and fixed-update subscriptions held in disposables.
        disposables.Dispose();
    }

    /// <summary>
    /// Death may be reported more than once; only the first report counts.
    /// </summary>
    public void OnMessage(MessageBase msg)
    {
        if (msg.id == ServiceShareData.MSG_BUBBLE_DEAD && !isDead)
        {
            AkSoundEngine.PostEvent("BubbleUpDeath", gameObject);

            isDead = true;
            // The cast unboxes msg.data, so it must hold a float; any other type throws
            // InvalidCastException.
            score = (float)msg.data;

            // The game-over panel appears 1.25 seconds after death. The quest, achievement,
            // analytics and leaderboard updates below run immediately.
            Observable
               .Timer(TimeSpan.FromSeconds(1.25))
               .Subscribe(_ =>
               {
                   panelGameOver.SetActive(true);
                   panelStats.SetActive(false);

                   btnBack.GetComponent<RectTransform>().anchorMax = btnBackGameOverPosition.anchorMax;
                   btnBack.GetComponent<RectTransform>().anchorMin = btnBackGameOverPosition.anchorMin;
                   btnBack.GetComponent<RectTransform>().position = btnBackGameOverPosition.position;

                   btnBack.GetComponent<BubbleUpButton>().buttonPosition = btnBack.GetComponent<RectTransform>().localPosition;

                   gameOverCoins.text = coins.Value.ToString();
                   // The shown height adds 4 to the truncated score, matching the in-game meter.
                   // For example, a score of 96.7 shows as 100.
                   gameOverDistance.text = ((int)score + 4).ToString();

                   btnLeft.gameObject.SetActive(false);
                   btnRight.gameObject.SetActive(false);
                   btnRestart.gameObject.SetActive(true);

                   // Started by name, so the string must match the coroutine's method name
                   // exactly.
                   StartCoroutine("GameOverPanelBubbbleAnimation");

                   // Only a strictly higher height replaces the stored record and starts the
                   // blinking new-best sprite. A tie keeps the plain best sprite set in Start.
                   if ((int)score + 4 > MainRoot.Instance.mainModel.bubbleUpRecord)
                   {
                       MainRoot.Instance.mainModel.bubbleUpRecord = (int)score + 4;
                       StartCoroutine("RecordAnimation");
                   }

                   gameOverRecord.text = MainRoot.Instance.mainModel.bubbleUpRecord.ToString();
               }).AddTo(this);

            QuestManager.Instance.AddQuestValue("bubbleupgold", coins.Value);
            QuestManager.Instance.AddQuestValue("bubbleupheight", (int)score + 4);

            ServiceAchievementSystem.Instance.UpdateAchievementNonIncremental("achbubbleupheight", (int)score + 4);
            ServiceAchievementSystem.Instance.UpdateAchievement("achbubbleupcoins", coins.Value);

            ServiceFirebaseAnalytics.Instance.LogBubbleUpScore((int)score + 4);
            ServiceFirebaseAnalytics.Instance.LogEarnSoftCurrency("bubble_up", coins.Value);

            // The leaderboard reloads once this send succeeds.
            presenterLeaderboard.SendScore((int)score + 4);
        }
        else if (msg.id == ServiceShareData.MSG_BUBBLE_COIN)
        {
            // This branch does not check isDead, so coin messages that arrive after death still
            // count.
            coins.Value += 1;
            AkSoundEngine.PostEvent("BubbleUpCoin", gameObject);

            // Each coin also adds one unit of soft currency through the root.
            MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(1);
        }
    }

    private IEnumerator RecordAnimation()
    {
        // Nothing here sets the flag back to false, so the blinking lasts until the object is
        // disabled or the scene reloads.
        recordAnimationIsActive = true;
        gameOverRecordImg.sprite = gameOverNewBestSpr1;
        // The image is sized to the first new-best sprite, and later swaps keep that size.
        gameOverRecordImg.SetNativeSize();

        while (recordAnimationIsActive)
        {
            // The first pass shows sprite 2, because sprite 1 was just set. After that the two
            // alternate every 0.3 seconds.
            if (gameOverRecordImg.sprite == gameOverNewBestSpr1)
            {
                gameOverRecordImg.sprite = gameOverNewBestSpr2;
            }
            else
            {
                gameOverRecordImg.sprite = gameOverNewBestSpr1;
            }

            yield return new WaitForSeconds(NEW_RECORD_ANIMATION_SPEED);
        }
    }

    private IEnumerator GameOverPanelBubbbleAnimation()
    {
        gameOverPanelBubbleAnimationIsActive = true;

        while (gameOverPanelBubbleAnimationIsActive)
        {
            // The two sprites alternate every 0.6 seconds. If the image starts on neither sprite,
            // the first pass sets sprite 1.
            if (gameOverBubbleUpImg.sprite == gameOverBubbleUpSpr1)
            {
                gameOverBubbleUpImg.sprite = gameOverBubbleUpSpr2;
            }
            else
            {
                gameOverBubbleUpImg.sprite = gameOverBubbleUpSpr1;
            }

            yield return new WaitForSeconds(NEW_GAME_OVER_BUBBLE_ANIMATION_SPEED);
        }
    }

    private void OnClick(int buttonId)
    {
        if (buttonId == btnLeft.GetInstanceID())
        {
            if (!isDead)
            {
                bubble.JumpLeft();
            }
        }
        else if (buttonId == btnRight.GetInstanceID())
        {
            if (!isDead)
            {
                bubble.JumpRight();
            }
        }
        else if (buttonId == btnRestart.GetInstanceID())
        {
            // Restarting reloads the active scene by build index, which resets all state on this
            // component.
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
        else if (buttonId == btnBack.GetInstanceID())
        {
            MainRoot.Instance.SwitchScene("Room");
        }
        else if (buttonId == btnPlay.GetInstanceID())
        {
            // Play only switches panels and buttons. The fixed-update logic has been running since
            // Start either way.
            panelMain.SetActive(false);
            panelStats.SetActive(true);

            btnPlay.gameObject.SetActive(false);
            btnLeft.gameObject.SetActive(true);
            btnRight.gameObject.SetActive(true);
            btnBack.gameObject.SetActive(true);

            AkSoundEngine.PostEvent("BubbleUpStartButton", gameObject);
        }
        else if (buttonId == btnCloseLeaderboard.GetInstanceID())
        {
            presenterLeaderboard.view.SetActive(false);
        }
        else if (buttonId == btnOpenLeaderBoard.GetInstanceID())
        {
            presenterLeaderboard.view.SetActive(true);
        }
    }

    private void EveryFixedUpdate()
    {
        // This one height reading drives both the meter and the placement of level parts.
        float y = bubble.transform.position.y;

        if (!isDead)
        {
            txtMeters.text = ((int)(y + 4f)).ToString();

            // Holding A or D jumps on every fixed step for as long as the key is down, while the
            // on-screen buttons act once per click.
            if (Input.GetKey(KeyCode.A))
            {
                bubble.JumpLeft();
            }
            else if (Input.GetKey(KeyCode.D))
            {
                bubble.JumpRight();
            }
        }
        else
        {
            txtMeters.text = ((int)(score + 4f)).ToString();
        }

        // Example: with distance at 50, reaching y = 50 gives y + 50 = 100, which is not below
        // 100. That picks a normal part, places it at 100 and moves distance to 150.
        if (y >= distance)
        {
            // Keeps two parts live, the current one and the one before it. The part before those
            // goes back to the pool.
            if (goLevelPartPrevious != null)
            {
                levelPartManager.ReleaseObject(goLevelPartPrevious);
            }

            goLevelPartPrevious = goLevelPartCurrent;

            if (y + 50f < metersEasy)
            {
                List<string> templeLevelPart = ServiceXml.Instance.GetLevelParts(degreeEasy);
                Debug.Log("EASY!!!");

                // Removing the current part's name keeps the same part from being picked twice in
                // a row. Random.Range with int bounds excludes the upper bound, so the index stays
                // valid while the list is non-empty.
                templeLevelPart.Remove(goLevelPartCurrent.name);
                string levelPartName = templeLevelPart[UnityEngine.Random.Range(0, templeLevelPart.Count)];

                goLevelPartCurrent = levelPartManager.GetObject(levelPartName);

                // The new part goes 50 units above the height that triggered it.
                vectorLevelPart.y = distance + 50;

                goLevelPartCurrent.transform.SetParent(parentWorld);
                goLevelPartCurrent.transform.position = vectorLevelPart;

            }
            else if (y + 50f >= metersEasy && y + 50f < metersHard)
            {
                List<string> templeLevelPart = ServiceXml.Instance.GetLevelParts(degreeNormal);
                Debug.Log("NORMAL!!!");
                templeLevelPart.Remove(goLevelPartCurrent.name);
                string levelPartName = templeLevelPart[UnityEngine.Random.Range(0, templeLevelPart.Count)];

                goLevelPartCurrent = levelPartManager.GetObject(levelPartName);

                vectorLevelPart.y = distance + 50;

                goLevelPartCurrent.transform.SetParent(parentWorld);
                goLevelPartCurrent.transform.position = vectorLevelPart;
            }
            else
            {
                List<string> templeLevelPart = ServiceXml.Instance.GetLevelParts(degreeHard);
                Debug.Log("HARD!!!");
                templeLevelPart.Remove(goLevelPartCurrent.name);
                string levelPartName = templeLevelPart[UnityEngine.Random.Range(0, templeLevelPart.Count)];

                goLevelPartCurrent = levelPartManager.GetObject(levelPartName);

                vectorLevelPart.y = distance + 50;

                goLevelPartCurrent.transform.SetParent(parentWorld);
                goLevelPartCurrent.transform.position = vectorLevelPart;
            }

            // The next trigger is 100 units higher, so one part is placed for every 100 units
            // climbed.
            distance += 100f;
        }
    }
}

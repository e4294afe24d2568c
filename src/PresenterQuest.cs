/*
 * Drives the quest panel UI: it shows the stored current quests with progress bars, enables a
 * claim button once the quest manager reports readiness, and after a claim animates coins and a
 * reward counter before switching to a waiting view with a countdown. State is read from
 * MainRoot's main model, QuestManager and the level data in ServiceXml. Updates arrive as
 * MessageBroker messages: 2009 carries one quest's progress, 2010 rebuilds the view and 1081 hides
 * the panel. ChangePanelState is the one switch between the two views, and the claim time saved in
 * ClaimReward is what the countdown measures from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UniRx;
using UniRx.Triggers;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

using TMPro;

using DG.Tweening;

public class PresenterQuest : MonoBehaviour
{
    //==========================
    #region Data
    //==========================
    //==========================
    public GameObject questPanel;
    public GameObject btnClaim;

    public GameObject waitPanel;
    public GameObject claimPanel;

    public TextMeshProUGUI countDown;
    public GameObject nextTxt;

    public List<ViewQuest> viewList;

    public GameObject hardCurrencyRewardPrefab;
    public GameObject hardCurrencyPrefab;
    public RectTransform hardCurrencyDestination;
    public RectTransform hardCurrencySource;

    public TextMeshProUGUI rewardTxt;
    public Sprite emptyImage;


    //==========================
    private CompositeDisposable disposable;

    #endregion
    //==========================
    #region Events
    //==========================
    //==========================
	void Start()
    {
        // Holds only the cooldown countdown subscription; the message subscriptions below are tied
        // to this component through AddTo(this) instead.
        disposable = new CompositeDisposable();

        // Picks the claimed or unclaimed view at once from the saved model flag.
        StartCoroutine(InitQuestStorage());

        // Publishes message 1093 with true when the player has neither seen the current quests nor
        // claimed the reward.
        if (!MainRoot.Instance.mainModel.sawNewQuests && !MainRoot.Instance.mainModel.questsRewardClaimed)
            MessageBroker.Default.Publish(MessageBase.Create(this, 1093, true));

        //if new quest
        MessageBroker.Default
            .Receive<MessageBase>()
            .Where(msg => msg.id == 2009)
            .Subscribe(msg =>
            {
                #region binding
                // Progress updates are ignored once the reward is claimed, so the blanked rows of
                // the waiting view stay empty.
                if (!MainRoot.Instance.mainModel.questsRewardClaimed)
                {
                    Quest currQuest = msg.data as Quest;

                    // The payload is used as a Quest whose valueName selects the row; Find yields
                    // null when no row matches, and FillQuest then skips the row update but still
                    // re-checks the claim button.
                    ViewQuest qView = viewList.Find(q => q.valueName.Equals(currQuest.valueName));

                    FillQuest(qView, currQuest);
                }
                #endregion
            })
            .AddTo(this);

        //request new quests
        MessageBroker.Default
            .Receive<MessageBase>()
            .Where(msg => msg.id == 2010)
            .Subscribe(msg =>
            {
                // Re-runs the view selection from the current model state.
                StartCoroutine(InitQuestStorage());
            })
            .AddTo(this);

        //close
        MessageBroker.Default
            .Receive<MessageBase>()
            .Where(msg => msg.id == 1081)
            .Subscribe(msg =>
            {
                questPanel.SetActive(false);
            })
            .AddTo(this);

        //claim button
        btnClaim.GetComponent<Button>().OnClickAsObservable().Subscribe(_ => OnClick(btnClaim.GetComponent<Button>().GetInstanceID())).AddTo(this);
    }
    /// <summary>
    /// Stops the countdown timer; only ChangePanelState("claimed") creates a new one.
    /// </summary>
    void OnDisable()
    {
        disposable.Dispose();
    }
    void OnClick(int buttonId)
    {
        // The instance id check keeps OnClick bound to the claim button alone.
        if(buttonId == btnClaim.GetComponent<Button>().GetInstanceID())
        {
            // Disabling first blocks a second claim from repeated clicks; only ActivateClaimButton
            // sets it interactable again.
            btnClaim.GetComponent<Button>().interactable = false;

            //add reward to account
            ClaimReward();
        }
    }
    /// <summary>
    /// Both branches switch the view in the first step; in the unclaimed case the coroutine only
    /// ends one frame later.
    /// </summary>
    IEnumerator InitQuestStorage()
    {
        //check if already claimed today
        if (MainRoot.Instance.mainModel.questsRewardClaimed)
        {
            ChangePanelState("claimed");
            yield break;
        }

        ChangePanelState("notclaimed");
        yield return null;
    }
    /// <summary>
    /// When current exceeds goal the method returns before touching either the row or the claim
    /// button.
    /// </summary>
    void FillQuest(ViewQuest questView, Quest quest)
    {
        //check is cheat happend
        if(quest.current > quest.goal)
        {
            return;
        }

        if(questView != null)
        {
            questView.stepsPanel.text = quest.current + "/" + quest.goal;
            // Casting both to float gives a fractional fill, e.g. 3/5 becomes 0.6 rather than
            // integer 0.
            questView.stick.fillAmount = (float)quest.current / (float)quest.goal;
        }

        //check to activate claim button
        ActivateClaimButton(QuestManager.Instance.CheckIfReadyToClaim());
    }
    /// <summary>
    /// Button visibility always mirrors state. The reward text shows the level's questReward after
    /// TMP sprite 1 when claimable and sprite 3 otherwise.
    /// </summary>
    void ActivateClaimButton(bool state)
    {
        if(state)
        {
            btnClaim.GetComponent<Button>().interactable = true;
            MessageBroker.Default.Publish(MessageBase.Create(this, 1093, true));
        }

        btnClaim.SetActive(state);

        Level level = ServiceXml.Instance.GetLevel(MainRoot.Instance.mainModel.level);

        if(state)
            rewardTxt.text = "<sprite=1>" + level.questReward.ToString();
        else
            rewardTxt.text = "<sprite=3>" + level.questReward.ToString();
    }

    /// <summary>
    /// Order: publish 1093 with false, store the claim time in local ticks, play a sound, credit
    /// the reward through QuestManager, then start the coin and counter animation with the same
    /// level reward. The stored ticks are what the countdown in ChangePanelState subtracts from.
    /// </summary>
    public void ClaimReward()
    {
        //block button
        MessageBroker.Default.Publish(MessageBase.Create(this, 1093, false));

        //save
        MainRoot.Instance.mainModel.lastClaimedQuestDateTime = System.DateTime.Now.Ticks;

        //play sound
        AkSoundEngine.PostEvent("Claim", this.gameObject);

        //add reward to account
        QuestManager.Instance.ClaimReward();

        Level level = ServiceXml.Instance.GetLevel(MainRoot.Instance.mainModel.level);
        StartCoroutine(ClaimButtonClick(level.questReward));
    }
    IEnumerator ClaimButtonClick(int rewardAmount)
    {
        AkSoundEngine.PostEvent("CashFly", this.gameObject);

        // The coin flight runs alongside; this coroutine does not wait for it.
        StartCoroutine(FlyHardCurrency(hardCurrencyPrefab, btnClaim.transform, hardCurrencyDestination.transform));

        // Counts down in three equal steps and drops the remainder: for 10, 10 % 3 = 1 and the
        // step is 9 / 3 = 3, so the text shows 10, 7, 4, then 0.
        int coinsAmoumtInOneIteration = (rewardAmount - rewardAmount % 3) / 3;

        // For rewards below 3 the bound is 0, so the loop is skipped instead of stepping by 0.
        for (int i = 0; i < rewardAmount - rewardAmount % 3; i += coinsAmoumtInOneIteration)
        {
            rewardTxt.text = (rewardAmount - i).ToString();
            yield return new WaitForSeconds(.17f);
        }

        // After 3 × 0.17 s of counting and this 0.5 s pause, about 1 s in all, the view switches
        // to claimed.
        rewardTxt.text = "0";
        yield return new WaitForSeconds(0.5f);

        //change view
        ChangePanelState("claimed");
    }
    /// <summary>
    /// Spawns three coins under startPos and launches them in order 2, 1, 0, spaced 0.08 s and 0.17
    /// s apart. Each grows to 0.8 with a small offset while fading in over 0.2 s; then it flies to
    /// endPos in 0.57 s, grows to 1 and shrinks to 0.7, and fades out from 0.54 s.
    /// </summary>
    IEnumerator FlyHardCurrency(GameObject currency, Transform startPos, Transform endPos)
    {
        List<GameObject> coins = new List<GameObject>();

        for (int i = 0; i < 3;++i)
        {
            GameObject coin = Instantiate(currency, startPos);
            // Alpha 0 hides each coin until its own fade-in tween starts.
            coin.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
            coin.transform.localScale        = new Vector3(0.4f, 0.4f, 0.4f);
            coin.transform.position          = startPos.position;

            //record links to instances
            coins.Add(coin);
        }

        //coin 2
        coins[2].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f)
            .SetEase(Ease.OutCubic);

        // The offset is added to the coin's current local position, so each coin drops below and
        // beside the source before flying.
        coins[2].transform.DOLocalMove(new Vector3(coins[2].transform.localPosition.x + 20f, coins[2].transform.localPosition.y - 65f, coins[2].transform.localPosition.z), 0.17f)
            .SetEase(Ease.OutCubic);

        coins[2].transform.DORotate(new Vector3(0f, 0f, -15f), 0.54f, RotateMode.Fast)
            .SetEase(Ease.OutCubic);

        // The flight tweens are created in OnComplete so the move starts only after the 0.2 s
        // fade-in.
        coins[2].GetComponent<Image>().DOColor(Color.white, 0.2f)
            .SetEase(Ease.OutCubic)
            .OnComplete(() =>
            {
                //flight
                coins[2].transform.DOMove(endPos.position, .57f, false)
                    .SetEase(Ease.InCubic);

                // 0.54 s delay plus a 0.06 s fade ends at 0.6 s, just after the 0.57 s move.
                coins[2].GetComponent<Image>().DOColor(new Color(1f, 1f, 1f, 0f), .06f)
                    .SetDelay(0.54f)
                    .SetEase(Ease.OutCubic);

                coins[2].transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f)
                    .SetEase(Ease.InCubic);
                // Both scale tweens target the same transform; this one starts after its 0.4 s
                // delay, when the first has finished, giving grow then shrink.
                coins[2].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f)
                    .SetDelay(0.4f).SetEase(Ease.OutCubic);

                coins[2].transform.DORotate(new Vector3(0f, 0f, 30f), 0.54f, RotateMode.Fast)
                    .SetEase(Ease.OutCubic);
            });

        yield return new WaitForSeconds(.08f);
        //coin 1
        coins[1].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f)
            .SetEase(Ease.OutCubic);

        coins[1].transform.DOLocalMove(new Vector3(coins[1].transform.localPosition.x - 15f, coins[1].transform.localPosition.y - 55f, coins[1].transform.localPosition.z), 0.17f)
            .SetEase(Ease.OutCubic);

        coins[1].transform.DORotate(new Vector3(0f, 0f, 10f), 0.54f, RotateMode.Fast)
            .SetEase(Ease.OutCubic);

        coins[1].GetComponent<Image>().DOColor(Color.white, 0.2f)
            .SetEase(Ease.OutCubic)
            .OnComplete(() =>
            {
                //flight
                coins[1].transform.DOMove(endPos.position, .57f, false)
                    .SetEase(Ease.InCubic);

                coins[1].GetComponent<Image>().DOColor(new Color(1f, 1f, 1f, 0f), .06f)
                    .SetDelay(0.54f)
                    .SetEase(Ease.OutCubic);

                coins[1].transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f)
                    .SetEase(Ease.InCubic);
                coins[1].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f)
                    .SetDelay(0.4f).SetEase(Ease.OutCubic);

                coins[1].transform.DORotate(new Vector3(0f, 0f, 0f), 0.54f, RotateMode.Fast)
                    .SetEase(Ease.OutCubic);
            });


        yield return new WaitForSeconds(.17f);
        //coin 0
        coins[0].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f)
            .SetEase(Ease.OutCubic);

        coins[0].transform.DOLocalMove(new Vector3(coins[0].transform.localPosition.x - 19f, coins[0].transform.localPosition.y - 50f, coins[0].transform.localPosition.z), 0.17f)
            .SetEase(Ease.OutCubic);

        coins[0].transform.DORotate(new Vector3(0f, 0f, -15f), 0.54f, RotateMode.Fast)
            .SetEase(Ease.OutCubic);

        coins[0].GetComponent<Image>().DOColor(Color.white, 0.2f)
            .SetEase(Ease.OutCubic)
            .OnComplete(() =>
            {
                //flight
                coins[0].transform.DOMove(endPos.position, .57f, false)
                    .SetEase(Ease.InCubic);

                coins[0].GetComponent<Image>().DOColor(new Color(1f, 1f, 1f, 0f), .06f)
                    .SetDelay(0.54f)
                    .SetEase(Ease.OutCubic);

                coins[0].transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f)
                    .SetEase(Ease.InCubic);
                coins[0].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f)
                    .SetDelay(0.4f).SetEase(Ease.OutCubic);

                coins[0].transform.DORotate(new Vector3(0f, 0f, 30f), 0.54f, RotateMode.Fast)
                    .SetEase(Ease.OutCubic);
            });

        // The last coin starts 0.25 s after the first and finishes about 0.2 + 0.57 s later, so
        // this 1 s wait lets all flights end before the coins are destroyed.
        yield return new WaitForSeconds(1f);

        foreach (GameObject c in coins)
            GameObject.Destroy(c);

        coins.Clear();
    }
    void ChangePanelState(string state)
    {
        // Claimed view: blanks every row, shows the waiting panel and counts down to the end of
        // QuestManager.cooldown, given in minutes.
        if(state == "claimed")
        {
            waitPanel.SetActive(true);
            claimPanel.SetActive(false);

            nextTxt.SetActive(true);

            foreach (ViewQuest viewQ in viewList)
            {
                viewQ.iconPanel.sprite = emptyImage;
                viewQ.iconPanel.SetNativeSize();

                viewQ.description.gameObject.SetActive(false);

                viewQ.border.enabled = false;
                viewQ.stick.enabled = false;
                viewQ.stepsPanel.enabled = false;
            }

            // timeFromPrev starts at 0, so the first text is the full cooldown, e.g. 30 minutes
            // shows 30:00, until the first tick a second later uses the saved claim time.
            long timeFromPrev = 0;
            long timeToNext = TimeSpan.FromMinutes(QuestManager.Instance.cooldown).Ticks - timeFromPrev;
            // Minutes and Seconds are TimeSpan components in the range 0–59, not totals.
            int minutes = TimeSpan.FromTicks(timeToNext).Minutes;
            long seconds = TimeSpan.FromTicks(timeToNext).Seconds % 60;
            countDown.text = string.Format("{0:00}:{1:00}",
                minutes,
                seconds);

            // Disposing the previous set first keeps a single countdown running when this state is
            // entered again.
            disposable.Dispose();

            disposable = new CompositeDisposable();

            // RepeatSafe resubscribes to the one-shot 1 s timer, giving one tick per second.
            Observable.Timer(TimeSpan.FromSeconds(1f)).RepeatSafe()
                .Subscribe(_ =>
                {
                    timeFromPrev = DateTime.Now.Ticks - MainRoot.Instance.mainModel.lastClaimedQuestDateTime;

                    // Once the elapsed ticks reach the cooldown, message 2011 is sent and the
                    // timer disposes itself.
                    if (timeFromPrev >= TimeSpan.FromMinutes(QuestManager.Instance.cooldown).Ticks)
                    {
                        RequestNewQuests();
                        disposable.Dispose();
                    }
                    else
                    {
                        timeToNext = TimeSpan.FromMinutes(QuestManager.Instance.cooldown).Ticks - timeFromPrev;
                        minutes = TimeSpan.FromTicks(timeToNext).Minutes;
                        seconds = TimeSpan.FromTicks(timeToNext).Seconds % 60;
                        countDown.text = string.Format("{0:00}:{1:00}",
                            minutes,
                            seconds);
                    }
                })
                .AddTo(disposable);
        }
        else if (state == "notclaimed")
        {
            waitPanel.SetActive(false);
            claimPanel.SetActive(true);
            nextTxt.SetActive(false);

            //get current quests from storage
            List<Quest> currQuests = MainRoot.Instance.mainModel.currentQuests;

            // Rows pair with quests by index, so viewList must hold at least as many rows as
            // currentQuests; the valueName copied here is what later 2009 updates search for.
            for (int i = 0; i < currQuests.Count; ++i)
            {
                viewList[i].valueName = currQuests[i].valueName;
                viewList[i].iconPanel.sprite = ServiceSprites.Instance.GetQuestIcon(currQuests[i].valueName);
                viewList[i].iconPanel.SetNativeSize();

                viewList[i].description.gameObject.SetActive(true);
                viewList[i].description.text = currQuests[i].description;

                viewList[i].border.enabled = true;
                viewList[i].stick.enabled = true;
                viewList[i].stepsPanel.enabled = true;
                // FillQuest re-checks the claim button for each quest, so the last call sets its
                // final state.
                FillQuest(viewList[i], currQuests[i]);
            }
        }
    }
    void RequestNewQuests()
    {
        MessageBroker.Default.Publish(MessageBase.Create(this, 2011, null));
    }
    #endregion
    //==========================
}

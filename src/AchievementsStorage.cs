/*
 * Shows the player's achievements as a scrolling list, tracks which ones can be claimed, and plays
 * the reward effects when one is claimed. Start copies the model's achievements, one per id, into
 * achievementsData with a matching preview sprite, then puts a header row at index 0. From then on
 * each data index above 0 maps to preview index minus one. The scroller delegate methods build
 * cells from that list, and each achievement cell redraws itself through FillBox. InitStorage and
 * UpdateAchievementBoxByID keep readyToClaimBoxes current and publish its count as message 1092.
 * Claiming starts three coroutines that block input, fly coins and pay out through the achievement
 * service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EnhancedUI.EnhancedScroller;
using Fabric.Crashlytics;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Registered with ServiceAchievementSystem in InitStorage, which gives other code the route to
/// UpdateAchievementBoxByID.
/// </summary>
public class AchievementsStorage : MonoBehaviour, IEnhancedScrollerDelegate
{
    public EnhancedScroller scroller;
    public EnhancedScrollerCellView cellViewPrefab;
    public EnhancedScrollerCellView headerPrefab;
    public float cellSize;

    public ScrollRect scrollRect;
    public RectTransform storage;

    public RectTransform achievementBox;
    public GameObject buttonPrefab;
    public GameObject hardCurrencyPrefab;
    public GameObject hardCurrencyRewardPrefab;
    public RectTransform hardCurrencyDestination;

    /// <summary>
    /// Seconds the notification button stays transparent in Delay before it turns opaque, less
    /// 0.03.
    /// </summary>
    float animationTime = 0.83f;
    [SerializeField] GameObject notificationButton;
    [SerializeField] float notificationDelay;
    CompositeDisposable disposable;
    Coroutine delayCoroutine;

    /// <summary>
    /// Ids of achievements with a level earned but not yet claimed; its count is what message 1092
    /// carries.
    /// </summary>
    List<string> readyToClaimBoxes;
    /// <summary>
    /// Sprites in the same order as achievementsData without the header, so a cell at data index n
    /// uses previews[n - 1].
    /// </summary>
    List<Sprite> previews;

    public List<Achievement> achievementsData;
    /// <summary>
    /// True during the 1.25 seconds of BlockEverything; while it is set, the header's text button
    /// does nothing.
    /// </summary>
    bool blocked;

    // Use this for initialization
    private void Start()
    {
        scroller.Delegate = this;
        previews = new List<Sprite>();
        achievementsData = new List<Achievement>();

        // Redraws the visible cells each time the storage panel becomes active, so progress made
        // while it was hidden shows up.
        storage.gameObject.ObserveEveryValueChanged(m => m.activeSelf).Subscribe(n =>
        {
            if (n)
            {
                scroller.RefreshActiveCellViews();
            }
        }).AddTo(this);



        // Keeps only the first model entry for each id, which keeps previews and achievementsData
        // the same length.
        foreach (var ach in MainRoot.Instance.mainModel.achievements)
        {
            var achievement = achievementsData.Find(b => b.id == ach.id);
            if (achievement == null)
            {
                achievementsData.Add(ach);

                var actualSprite = ServiceSprites.Instance.GetAchievementSprite(ach.id);
                previews.Add(actualSprite);
   
            }
        }

        // The header is a dummy Achievement found by its id "header"; each delegate method checks
        // that id before it touches achievement data.
        Achievement header = new Achievement("header", 0, 0);
        achievementsData.Insert(0, header);

        StartCoroutine(InitStorage());
    }

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return achievementsData.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        // The header row is 100 units tall and every other row is cellSize.
        if (achievementsData[dataIndex].id == "header") return 100;
        return cellSize;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        if (achievementsData[dataIndex].id == "header")
        {

            var headerboxInstance = scroller.GetCellView(headerPrefab) as Header;

            headerboxInstance.cellButtonTextClicked = CellButtonTextClicked;
            headerboxInstance.cellGoogleButtonClicked = CellGoogleButtonClicked;
            headerboxInstance.id = "header";

            return headerboxInstance;
        }



        var boxInstance = scroller.GetCellView(cellViewPrefab) as ViewAchievement;

        // dataIndex - 1 skips the header row, which has no preview sprite.
        boxInstance.SetData(achievementsData[dataIndex], previews[dataIndex - 1]);

        boxInstance.cellButtonTextClicked = CellButtonTextClicked;
        // The lambda captures dataIndex, so a cell that is later refreshed redraws with the
        // achievement it was bound to here.
        boxInstance.cellRefresh = box => FillBox(achievementsData[dataIndex], box);
        boxInstance.RefreshCellView();

        return boxInstance;
    }
    void CellGoogleButtonClicked(ViewAchievement box)
    {
        if (box.id == "header")
        {
            ServiceGooglePlayGames.Instance.ShowAchievementsUI();
            Debug.Log("ShowGoogleAchievements");
        }
    }
    void CellButtonTextClicked(ViewAchievement box)
    {
        if (box.id == "header")
        {
            // Sound and message 3006 are suppressed while a claim animation holds the block.
            if (!blocked)
            {
                AkSoundEngine.PostEvent("ButtonUI", this.gameObject);
                MessageBroker.Default.Publish(MessageBase.Create(this, 3006, false));
            }
        }
        else
        {
            // The achievement is looked up by the box's id, and FillBox sets that id to the id of
            // the level shown.
            StartCoroutine(ClaimButtonClick(achievementsData.Find(a => a.id == box.id), box));

        }
    }
    IEnumerator InitStorage()
    {
        // Filled here, before the first yield; UpdateAchievementBoxByID also adds to and removes
        // from this list.
        readyToClaimBoxes = new List<string>();
        ServiceAchievementSystem.Instance.SetStorage(this);

        // Both subscriptions hide the storage panel and are disposed in OnDisable.
        disposable = new CompositeDisposable();

        MessageBroker.Default.Receive<MessageBase>()
        .Where(msg => msg.id == 1005)
        .Subscribe(_ =>
        {
            HideStorage();
        }).AddTo(disposable);

        MessageBroker.Default.Receive<MessageBase>()
       .Where(msg => msg.id == 1081)
       .Subscribe(msg =>
       {
           HideStorage();
       }).AddTo(disposable);

        float padding = 50;
        var achievementsXML = ServiceXml.Instance.GetAllAchievements();
        yield return new WaitWhile(() => achievementsXML == null);

        yield return new WaitWhile(() => MainRoot.Instance == null);

        for (int i = 0; i < achievementsXML.Count; i++)
        {
            // Only entries with level 0 are counted, so each achievement is checked once no matter
            // how many levels it has.
            if (achievementsXML[i].level > 0) continue;

            var list = MainRoot.Instance.mainModel.achievements;
            var achieventModel = list?.Find(ach => ach.id == achievementsXML[i].id);

            if (ReadyToClaim(achieventModel))
            {
                readyToClaimBoxes.Add(achieventModel.id);
            }
        }

        // Publishes the starting count of claimable achievements once the scan is done.
        UpgradeNotification();
    }

    void UpgradeNotification()
    {
        MessageBroker.Default.Publish(MessageBase.Create(this, 1092, readyToClaimBoxes.Count));
    }

    /// <summary>
    /// The claim button is disabled first so a second tap cannot start another claim on the same
    /// box.
    /// </summary>
    IEnumerator ClaimButtonClick(Achievement achievement, ViewAchievement box)
    {
        box.buttonClaim.interactable = false;
        AkSoundEngine.PostEvent("Claim", this.gameObject);
        var id = box.id;
        string strToParse = string.Empty;
        bool write = true;
        // Copies the reward text and leaves out anything between '<' and '>', both included; for
        // example "<sprite=3>150" becomes "150", which int.Parse then reads.
        for (int i = 0; i < box.hardCurrency.text.Length; i++)
        {
            if (box.hardCurrency.text[i] == '<') write = false;

            if (write) strToParse += box.hardCurrency.text[i];

            if (box.hardCurrency.text[i] == '>') write = true;
        }

        var rewardAmount = int.Parse(strToParse);

        // Started without waiting; it runs alongside the coin flight and the rest of this method.
        StartCoroutine(BlockEverything());


        AkSoundEngine.PostEvent("CashFly", this.gameObject);
        StartCoroutine(FlyHardCurrency(hardCurrencyPrefab, box.hardCurrencyIconPosition.transform, hardCurrencyDestination.transform));

        // Counts the shown reward down in thirds. For 100 the step is 33 and the bound is 99, so
        // the text becomes 100, 67 and then 34. A reward under 3 gives bound 0, so the loop body
        // never runs.
        var coinsAmoumtInOneIteration = rewardAmount / 3;

        for (int i = 0; i < rewardAmount - rewardAmount % 3; i += coinsAmoumtInOneIteration)
        {
            box.hardCurrency.text = (rewardAmount - i).ToString();
        }

        if (box.id == id)
        {
            box.hardCurrency.text = "0";
        }

        // Picks the first unclaimed level among the first achievement.level entries, counted from
        // 1; for level 2 with levelsClaimed [true, false, ...] the result is 2. It stays 0 when
        // none is unclaimed.
        var levelToClaim = 0;
        for (int i = 0; i < achievement.level; i++)
        {
            if (!achievement.levelsClaimed[i])
            {
                levelToClaim = i + 1;
                break;
            }
        }

        // The service gets the id and level claimed; the analytics and Crashlytics calls after it
        // log the same pair.
        ServiceAchievementSystem.Instance.ClaimAchievement(id, levelToClaim);
        ServiceGameAnalytics.Instance.LogAchievementClaimed(id, levelToClaim);
        ServiceFirebaseAnalytics.Instance.LogAchievementClaimed(id, levelToClaim);
        Crashlytics.Log("achievement_claimed " + id + levelToClaim);



            if (box.id == id)
        {
            // Hides the claim button, redraws the box through its cellRefresh and plays the star
            // animation for the new state.
            box.buttonClaim.gameObject.SetActive(false);
            box.RefreshCellView();
            box.PlayStarAnimation();
        }

        yield return null;
    }
    /// <summary>
    /// For 1.25 seconds it turns off scrolling and the header button and publishes message 1103
    /// with true, then undoes all three and publishes 1103 with false.
    /// </summary>
    IEnumerator BlockEverything()
    {
        blocked = true;
        scrollRect.enabled = false;
        MessageBroker.Default.Publish(MessageBase.Create(this, 1103, true));
        yield return new WaitForSeconds(1.25f);
        blocked = false;
        scrollRect.enabled = true;
        MessageBroker.Default.Publish(MessageBase.Create(this, 1103, false));

    }

    /// <summary>
    /// Spawns three coins under startPos, each transparent and at 0.4 scale. One at a time it
    /// scales each coin up, pops it out by a small offset and fades it in. When the fade-in
    /// completes, the coin flies to endPos and fades out near the end of its 0.57 second flight.
    /// </summary>
    IEnumerator FlyHardCurrency(GameObject currency, Transform startPos, Transform endPos)
    {
        List<GameObject> coins = new List<GameObject>();
        for (int i = 0; i < 3; i++)
        {
            var coin = Instantiate(currency, startPos);
            coin.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            coin.transform.localScale = new Vector3(.4f, .4f, .4f);
            coin.transform.position = startPos.position;
            coins.Add(coin);
        }

        coins[2].transform.DOScale(new Vector3(.8f, .8f, .8f), .2f).SetEase(Ease.InCubic);
        coins[2].transform.DOLocalMove(new Vector3(coins[2].transform.localPosition.x + 50f, coins[2].transform.localPosition.y + 55f, coins[2].transform.localPosition.z), .17f).SetEase(Ease.InCubic);
        coins[2].transform.DORotate(new Vector3(0, 0, -15), 0.54f).SetEase(Ease.InCubic);
        coins[2].GetComponent<Image>().DOColor(Color.white, .2f).SetEase(Ease.InCubic).OnComplete(() =>
        {
            coins[2].transform.DOMove(endPos.position, .57f).SetEase(Ease.InOutCirc);
            coins[2].GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), .06f).SetDelay(.54f).SetEase(Ease.InCubic);
            coins[2].transform.DOScale(new Vector3(1, 1, 1), .4f).SetEase(Ease.InOutCirc);
            coins[2].transform.DOScale(new Vector3(.7f, .7f, .7f), .2f).SetDelay(.4f).SetEase(Ease.InCubic);
            coins[2].transform.DORotate(new Vector3(0, 0, 30), 0.54f).SetEase(Ease.InCubic);
        });
        // Staggers the coins: coin 2 starts at once, coin 1 0.08 seconds later and coin 0 0.17
        // seconds after that.
        yield return new WaitForSeconds(.08f);

        coins[1].transform.DOScale(new Vector3(.8f, .8f, .8f), .2f).SetEase(Ease.InCubic);
        coins[1].transform.DOLocalMove(new Vector3(coins[1].transform.localPosition.x + 15f, coins[1].transform.localPosition.y + 45f, coins[1].transform.localPosition.z), .17f).SetEase(Ease.InCubic);
        coins[1].transform.DORotate(new Vector3(0, 0, 10), 0.54f).SetEase(Ease.InCubic);
        coins[1].GetComponent<Image>().DOColor(Color.white, .2f).SetEase(Ease.InCubic).OnComplete(() =>
        {
            coins[1].transform.DOMove(endPos.position, .57f).SetEase(Ease.InOutCirc);
            coins[1].GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), .06f).SetDelay(.54f).SetEase(Ease.InCubic);
            coins[1].transform.DOScale(new Vector3(1, 1, 1), .4f).SetEase(Ease.InOutCirc);
            coins[1].transform.DOScale(new Vector3(.7f, .7f, .7f), .2f).SetDelay(.4f).SetEase(Ease.InCubic);
            coins[1].transform.DORotate(new Vector3(0, 0, 0), 0.54f).SetEase(Ease.InCubic);
        });
        yield return new WaitForSeconds(.17f);

        coins[0].transform.DOScale(new Vector3(.8f, .8f, .8f), .2f).SetEase(Ease.InCubic);
        coins[0].transform.DOLocalMove(new Vector3(coins[0].transform.localPosition.x + 6f, coins[0].transform.localPosition.y + 40f, coins[0].transform.localPosition.z), .17f).SetEase(Ease.InCubic);
        coins[0].transform.DORotate(new Vector3(0, 0, -15), 0.54f).SetEase(Ease.InCubic);
        coins[0].GetComponent<Image>().DOColor(Color.white, .2f).SetEase(Ease.InCubic).OnComplete(() =>
        {
            coins[0].transform.DOMove(endPos.position, .57f).SetEase(Ease.InOutCirc);
            coins[0].GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), .06f).SetDelay(.54f).SetEase(Ease.InCubic);
            coins[0].transform.DOScale(new Vector3(1, 1, 1), .4f).SetEase(Ease.InOutCirc);
            coins[0].transform.DOScale(new Vector3(.7f, .7f, .7f), .2f).SetDelay(.4f).SetEase(Ease.InCubic);
            coins[0].transform.DORotate(new Vector3(0, 0, 30), 0.54f).SetEase(Ease.InCubic);
        });
        // One second covers the last coin's 0.2 second fade-in plus its 0.57 second flight before
        // all three are destroyed.
        yield return new WaitForSeconds(1f);
        foreach (var coin in coins)
        {
            Destroy(coin);
        }
        coins.Clear();
    }

    private void OnDisable()
    {
        // Null-conditional because the subscriptions exist only after InitStorage has started.
        disposable?.Dispose();
    }

    /// <summary>
    /// Reads the achievement from the model, updates its entry in readyToClaimBoxes without making
    /// duplicates, then redraws the visible cells and republishes the count.
    /// </summary>
    public void UpdateAchievementBoxByID(string id, bool needToPlayAnim = false)
    {
        var achievement = MainRoot.Instance.mainModel.achievements.Find(ach => ach.id == id);
        bool readyToClaim = ReadyToClaim(achievement);

        if (readyToClaim)
        {
            if (!readyToClaimBoxes.Contains(achievement.id))
            {
                readyToClaimBoxes.Add(achievement.id);
            }
        }
        else
        {
            if (readyToClaimBoxes.Contains(achievement.id))
            {
                readyToClaimBoxes.Remove(achievement.id);
            }
        }

        scroller.RefreshActiveCellViews();
        UpgradeNotification();
    }
    /// <summary>
    /// Walks the levels the same way as ReadyToClaim and draws the box for the first level not yet
    /// claimed. Returns whether the claim button was turned on; a null box returns false.
    /// </summary>
    bool FillBox(Achievement achievement, ViewAchievement box, bool needToPlayAnim = false)
    {

        if (box == null)
        {
            return false;
        }

        var buttonEnabled = false;

        box.achievementImage.sprite = previews[MainRoot.Instance.mainModel.achievements.IndexOf(achievement) / 3];

        // j == 3 is reached only when the achievement is at level 3 or above and levels 0 to 2 are
        // all claimed; that case uses the level-2 data.
        for (var j = 0; j <= achievement.level; j++)
        {

            if (j == 3)
            {
                var maxAchievement = ServiceXml.Instance.GetAchievementByID(achievement.id, 2);
                //Max (4th) level has NOT been claimed
                if (!achievement.levelsClaimed[2])
                {
                    box.id = maxAchievement.id;
                    box.nameBox.text = maxAchievement.name.ToUpperLetterSpace();
                    box.hardCurrency.text = "<sprite=3>" + maxAchievement.hardCurrency;
                    box.stick.fillAmount = 1;
                    box.steps.text = ReduceBigNumber(maxAchievement.steps) + "/" + ReduceBigNumber(maxAchievement.steps);

                    for (var i = 0; i < box.stars.Length - 1; i++)
                    {
                        box.stars[i].enabled = true;
                    }
                    box.maxClaimedImg.SetActive(false);
                    box.buttonClaim.gameObject.SetActive(true);
                    buttonEnabled = true;
                    box.buttonClaim.interactable = true;
                }
                else //Max (4th) level HAS been claimed
                {
                    box.id = maxAchievement.id;
                    box.nameBox.text = maxAchievement.name.ToUpperLetterSpace();
                    box.hardCurrency.text = "<sprite=1>" + maxAchievement.hardCurrency;
                    box.stick.fillAmount = 1;
                    box.steps.text = maxAchievement.steps + "/" + maxAchievement.steps;

                    // A claimed achievement shows its claim date as MM.dd.yyyy instead of the step
                    // count, with an empty bar.
                    if (achievement.isClaimed)
                    {
                        var dateTime = Convert.ToDateTime(achievement.claimedDate);
                        box.steps.text = $"{dateTime.Month:00}.{dateTime.Day:00}.{dateTime.Year:0000}";
                        box.stick.fillAmount = 0;
                    }

                    for (var i = 0; i < box.stars.Length; i++)
                    {
                        box.stars[i].enabled = true;
                    }

                    box.maxClaimedImg.SetActive(true);
                    box.rewardTxt.SetActive(false);
                    box.hardCurrency.gameObject.SetActive(false);
                    box.buttonClaim.gameObject.SetActive(false);
                    box.border.SetActive(false);


                }
                break;
            }

            // The first unclaimed level decides the display: claimable if achievement.level is
            // above j, otherwise it shows progress toward that level.
            if (!achievement.levelsClaimed[j])
            {
                var achievementlevel = ServiceXml.Instance.GetAchievementByID(achievement.id, j);
                //Ready to claim this level
                if (achievement.level > j)
                {
                    box.id = achievementlevel.id;
                    box.nameBox.text = achievementlevel.name.ToUpperLetterSpace();
                    box.hardCurrency.text = "<sprite=3>" + achievementlevel.hardCurrency;
                    box.stick.fillAmount = 1;
                    box.steps.text = ReduceBigNumber(achievementlevel.steps) + "/" + ReduceBigNumber(achievementlevel.steps);

                    for (var i = 0; i < box.stars.Length; i++)
                    {
                        // One star per claimed level: at j = 2 stars 0 and 1 are lit.
                        box.stars[i].enabled = i + 1 <= j;
                    }
                    box.maxClaimedImg.SetActive(false);
                    box.buttonClaim.gameObject.SetActive(true);
                    buttonEnabled = true;
                    box.buttonClaim.interactable = true;

                }
                //Not ready yet
                else
                {
                    box.id = achievementlevel.id;
                    box.nameBox.text = achievementlevel.name.ToUpperLetterSpace();
                    box.hardCurrency.text = "<sprite=1>" + achievementlevel.hardCurrency;
                    // Fraction of the level's target reached; for example 30 steps of a 120 target
                    // fill a quarter of the bar.
                    box.stick.fillAmount = (achievement.steps * 1.0f) / (achievementlevel.steps * 1.0f);
                    box.steps.text = ReduceBigNumber(achievement.steps) + "/" + ReduceBigNumber(achievementlevel.steps);

                    for (var i = 0; i < box.stars.Length; i++)
                    {
                        box.stars[i].enabled = i + 1 <= j;
                    }
                    box.maxClaimedImg.SetActive(false);
                    box.buttonClaim.gameObject.SetActive(false);
                }
                break;
            }
        }


        if (needToPlayAnim)
        {
            // Finds the highest lit star, or star 0 if none is lit, and triggers its animation.
            var j = 0;
            for (var i = 0; i < box.stars.Length; i++)
            {
                if (box.stars[i].enabled) j = i;
            }

            box.stars[j].gameObject.GetComponent<Animator>().SetTrigger("PlayAnim");
        }

        return buttonEnabled;
    }

    /// <summary>
    /// Claimable when the first unclaimed level j is below achievement.level. With level 2 and
    /// levelsClaimed [true, false, false], j is 1 and the result is true. With level 1 and only
    /// level 0 claimed, j is 1 and the result is false.
    /// </summary>
    public bool ReadyToClaim(Achievement achievement)
    {
        var readyToClaim = false;
        for (var j = 0; j <= achievement.level; j++)
        {
            if (j == 3)
            {
                //Max (4th) level has NOT been claimed
                if (!achievement.levelsClaimed[2])
                {
                    readyToClaim = true;
                }
                break;
            }

            if (!achievement.levelsClaimed[j])
            {
                if (achievement.level > j)
                {
                    readyToClaim = true;
                }
                break;
            }
        }

        return readyToClaim;
    }

    /// <summary>
    /// Keeps the coroutine handle so StopNotification can end it early.
    /// </summary>
    public void StartDelay()
    {
        delayCoroutine = StartCoroutine(Delay());
    }

    /// <summary>
    /// Makes the button tappable at once but keeps it invisible for 0.80 seconds, then shows it for
    /// notificationDelay seconds and disables it.
    /// </summary>
    IEnumerator Delay()
    {
        var image = notificationButton.GetComponent<Image>();
        var button = notificationButton.GetComponent<Button>();
        button.interactable = true;
        image.color = new Color32(255, 255, 255, 0);
        image.enabled = true;
        yield return new WaitForSeconds(animationTime - .03f);
        image.color = new Color32(255, 255, 255, 255);
        yield return new WaitForSeconds(notificationDelay);
        image.enabled = false;
        button.interactable = false;
    }

    /// <summary>
    /// Ends Delay early and leaves the button hidden and not tappable.
    /// </summary>
    public void StopNotification()
    {
        StopCoroutine(delayCoroutine);
        var image = notificationButton.GetComponent<Image>();
        var button = notificationButton.GetComponent<Button>();
        image.enabled = false;
        button.interactable = false;
    }

    /// <summary>
    /// True only in the window after Delay starts and before it, or StopNotification, turns the
    /// button off.
    /// </summary>
    public bool IsNotifBtnActive()
    {
        var image = notificationButton.GetComponent<Image>();
        var button = notificationButton.GetComponent<Button>();

        return image.enabled && button.interactable;

    }

    public void ShowAchievements()
    {
        storage.gameObject.SetActive(true);
    }

    void HideStorage()
    {
        storage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shortens only by dropping digits, with no rounding: up to 5 digits is unchanged, 6 digits
    /// drop the last three and add K (123456 becomes "123K"), and 7 or more drop the last six and
    /// add M (1234567 becomes "1M").
    /// </summary>
    public static string ReduceBigNumber(int number)
    {
        var text = number.ToString();
        var length = text.Length;

        if (length > 5)
        {
            if (length > 6)
            {
                text = text.Substring(0, length - 6) + "M";
            }
            else
            {
                text = text.Substring(0, length - 3) + "K";
            }
        }
        return text;
    }
}

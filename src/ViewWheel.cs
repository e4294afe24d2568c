/*
 * Drives the reward-wheel screen, its ad offer window, a box-opening item preview and a
 * flying-currency effect. Every button click goes through one OnClick handler keyed by the
 * button's instance id. That handler closes windows, asks for a rewarded video and publishes
 * numbered messages on the default UniRx MessageBroker. InitWheel picks the prize by weight, shows
 * it on the child named Reward, fills the other slots with alternating soft and hard amounts or
 * boxes, and returns the prize id to the caller. ShowItems opens the gold box with Spine
 * animations and lays items into rows four at a time, each animated by its own DOTween coroutine;
 * closing the preview tears this down and publishes another message.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UniRx;
using Spine.Unity;
using Spine;
using TMPro;

/// <summary>
/// OnClick fetches a PresenterWheel from this same GameObject with GetComponent and passes it
/// along, so that component is expected beside this one.
/// </summary>
public class ViewWheel : MonoBehaviour
{
    public GameObject wheelCanvas;
    public GameObject offerCanvas;
    public Transform wheelView;
    /// <summary>
    /// Parent of the wheel slots. InitWheel writes to children 0 to 4 and 6 to 34 by index, and to
    /// a child named Reward by name, so at least 35 children are required.
    /// </summary>
    public Transform wheel;

    public GameObject softCurrencyPrefab;
    public GameObject hardCurrencyPrefab;
    /// <summary>
    /// World positions the flying coins travel to; each coin reads it when its flight begins.
    /// </summary>
    public Transform softCurrencyDestination;
    public Transform hardCurrencyDestination;

    public Button btnWatch;
    public Button btnDontWatch;
    public Button btnOpenAdOffer;
    public Button btnCloseWheel;

    public Sprite softSprite;
    public Sprite hardSprite;
    public Sprite boxSprite;
    /// <summary>
    /// LightsEffect swaps both bars between these two sprites; a bar showing any other sprite is
    /// set to lights0 on the first tick.
    /// </summary>
    public Sprite lights0;
    public Sprite lights1;
    public Image leftBar;
    public Image rightBar;

    [Header("Item preview from store boxes")]
    [Space]
    public GameObject itemPreviewPanel;
    /// <summary>
    /// Each row holds at most four previews, and ShowBoxAndItems fills the rows in array order.
    /// </summary>
    public Transform[] rows;
    /// <summary>
    /// Expected layout: child 0 is an Image that fades and pulses behind the card, and child 1 is
    /// the card Image whose own child 0 shows the item picture.
    /// </summary>
    public GameObject itemPreviewPrefab;
    public Sprite rareItemBackSprite;
    public Sprite commonItemBackSprite;

    public Button btnCloseBoxPreview;
    public TextMeshProUGUI coinsTxt;

    [Header("Boxes animations")]
    [Space]
    public SkeletonGraphic goldBox;
    public SkeletonGraphic backgroundSpotLight;
    public SkeletonGraphic backgroundLight;
    public SkeletonGraphic sparkles;
    public SkeletonGraphic itemBGLight;

    /// <summary>
    /// Holds the button subscriptions made in OnEnable. It is created in OnEnable and disposed in
    /// OnDisable, so they end when the component is disabled.
    /// </summary>
    private CompositeDisposable disposable;

    private int amountOfTimesADWasNotWatched;

    /// <summary>
    /// Each button is mapped to OnClick with its own instance id, so one handler can tell them
    /// apart. Subscribing here rather than in Start renews the subscriptions every time the
    /// component is re-enabled.
    /// </summary>
    private void OnEnable()
    {
        disposable = new CompositeDisposable();

        btnWatch.OnClickAsObservable().Subscribe(_ => { OnClick(btnWatch.GetInstanceID()); }).AddTo(disposable);
        btnDontWatch.OnClickAsObservable().Subscribe(_ => { OnClick(btnDontWatch.GetInstanceID()); }).AddTo(disposable);
        btnOpenAdOffer.OnClickAsObservable().Subscribe(_ => { OnClick(btnOpenAdOffer.GetInstanceID()); }).AddTo(disposable);
        btnCloseBoxPreview.OnClickAsObservable().Subscribe(_ => { OnClick(btnCloseBoxPreview.GetInstanceID()); }).AddTo(disposable);
        btnCloseWheel.OnClickAsObservable().Subscribe(_ => { OnClick(btnCloseWheel.GetInstanceID()); }).AddTo(disposable);
    }

    private void OnDisable()
    {
        disposable.Dispose();
    }

    /// <summary>
    /// Both canvases start hidden. Start runs after the first OnEnable, so the button subscriptions
    /// already exist by then.
    /// </summary>
    private void Start()
    {
        wheelCanvas.SetActive(false);
        offerCanvas.SetActive(false);
    }

    private void OnClick(int buttonId)
    {
        // The click sound plays before the branch, so every routed button makes it.
        AkSoundEngine.PostEvent("ButtonUI", this.gameObject);

        if (buttonId == btnWatch.GetInstanceID())
        {
            // The offer window closes before the video call, whatever the call returns.
            CloseOfferWindow();
            // On true, the counter resets and message 1037 goes out carrying this object's
            // PresenterWheel; on false, the wheel closes instead.
            if (ServiceGoogleMobileAds.Instance.CallShowRewardedVideo(GetComponent<PresenterWheel>(), null))
            {
                amountOfTimesADWasNotWatched = 0;
                MessageBroker.Default.Publish(MessageBase.Create(
                  this, 1037,
                  GetComponent<PresenterWheel>()));
            }
            else
            {
                CloseWheel();
            }

            // This is logged as agreed whether or not the video call returned true.
            ServiceGameAnalytics.Instance.LogWatchAdTV("AGREED");
            Fabric.Crashlytics.Crashlytics.Log("wheel agreed");
        }
        else if (buttonId == btnDontWatch.GetInstanceID())
        {
            CloseWheel();
            CloseOfferWindow();

            ServiceGameAnalytics.Instance.LogWatchAdTV("DENIED");
            Fabric.Crashlytics.Crashlytics.Log("wheel denied");
        }
        else if (buttonId == btnOpenAdOffer.GetInstanceID())
        {
            // This only publishes message 1035; no window is opened in this branch.
            MessageBroker.Default.Publish(MessageBase.Create(this, 1035, null));
        }
        else if (buttonId == btnCloseBoxPreview.GetInstanceID())
        {
            CloseItemPreview();
        }
        else if (buttonId == btnCloseWheel.GetInstanceID())
        {
            CloseWheel();
        }
    }

    /// <summary>
    /// Shows the wheel and returns the prize id chosen by weight. wheelElements maps each id to its
    /// displayed amount and must hold the chosen id plus Soft0 to Soft7 and Hard0 to Hard5, because
    /// the filler slots read those keys. A missing key throws KeyNotFoundException.
    /// </summary>
    public string InitWheel(Dictionary<string, int> wheelElements, Dictionary<string, int> wheelElementsWeights)
    {
        wheelCanvas.SetActive(true);
        wheel.gameObject.SetActive(true);
        // Every call resets the strip to an anchored offset 15000 units up, whatever position it
        // was left at.
        wheel.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 15000f, 0);

        // The keys of the weight table are the candidates. The amount is looked up in
        // wheelElements, and AssignReward shows it on the Reward child.
        string reward = ServiceWeightedRandom.From(wheelElementsWeights).TakeOne();
        AssignReward(reward, wheelElements[reward].ToString());

        // Walks outward from the prize so that slots next to it alternate type. Example for prize
        // Hard2: child 4 is soft, 3 hard, 2 soft, 1 hard, 0 soft; then child 6 is soft, 7 hard,
        // and so on. Neither loop touches child 5.
        string previousItem = reward;
        for (int i = 4; i >= 0; i--)
        {
            if (previousItem.Contains("Hard"))
            {
                // About 80 percent of these slots show an amount; the other 20 percent show a box
                // with no text.
                if (Random.Range(0f, 1f) > 0.2f)
                {
                    wheel.GetChild(i).GetComponentInChildren<TextMeshProUGUI>().text = wheelElements["Soft" + Random.Range(0, 8)].ToString();
                    wheel.GetChild(i).GetComponent<Image>().sprite = softSprite;
                }
                else
                {
                    wheel.GetChild(i).GetComponentInChildren<TextMeshProUGUI>().text = string.Empty;
                    wheel.GetChild(i).GetComponent<Image>().sprite = boxSprite;
                }
                // The type flips even when a box was drawn, so the alternation follows this label
                // and not the sprite shown.
                previousItem = "Soft";
            }
            else
            {
                // Any prize without Hard in its id, boxes included, makes the neighbour a hard
                // slot.
                if (Random.Range(0f, 1f) > 0.2f)
                {
                    wheel.GetChild(i).GetComponentInChildren<TextMeshProUGUI>().text = wheelElements["Hard" + Random.Range(0, 6)].ToString();
                    wheel.GetChild(i).GetComponent<Image>().sprite = hardSprite;
                }
                else
                {
                    wheel.GetChild(i).GetComponentInChildren<TextMeshProUGUI>().text = string.Empty;
                    wheel.GetChild(i).GetComponent<Image>().sprite = boxSprite;
                }
                previousItem = "Hard";
            }
        }

        // The second run starts again from the prize and covers children 6 to 34, with the box
        // chance lowered to about 10 percent.
        previousItem = reward;
        for (int i = 6; i < 35; i++)
        {
            if (previousItem.Contains("Hard"))
            {
                if (Random.Range(0f, 1f) > 0.1f)
                {
                    wheel.GetChild(i).GetComponentInChildren<TextMeshProUGUI>().text = wheelElements["Soft" + Random.Range(0, 8)].ToString();
                    wheel.GetChild(i).GetComponent<Image>().sprite = softSprite;
                }
                else
                {
                    wheel.GetChild(i).GetComponentInChildren<TextMeshProUGUI>().text = string.Empty;
                    wheel.GetChild(i).GetComponent<Image>().sprite = boxSprite;
                }
                previousItem = "Soft";
            }
            else
            {
                if (Random.Range(0f, 1f) > 0.1f)
                {
                    wheel.GetChild(i).GetComponentInChildren<TextMeshProUGUI>().text = wheelElements["Hard" + Random.Range(0, 6)].ToString();
                    wheel.GetChild(i).GetComponent<Image>().sprite = hardSprite;
                }
                else
                {
                    wheel.GetChild(i).GetComponentInChildren<TextMeshProUGUI>().text = string.Empty;
                    wheel.GetChild(i).GetComponent<Image>().sprite = boxSprite;
                }
                previousItem = "Hard";
            }
        }

        return reward;
    }

    public void CloseWheel()
    {
        wheelCanvas.SetActive(false);
    }

    public void ToggleCloseWheelButton(bool state)
    {
        btnCloseWheel.gameObject.SetActive(state);
    }

    /// <summary>
    /// Checks Soft before Hard before Box, so an id holding several of these takes the first match.
    /// An id with none leaves the Reward slot as it was. price is shown as given, and boxes show no
    /// text.
    /// </summary>
    public void AssignReward(string itemid, string price)
    {
        if (itemid.Contains("Soft"))
        {
            wheel.Find("Reward").GetComponent<Image>().sprite = softSprite;
            wheel.Find("Reward").GetComponentInChildren<TextMeshProUGUI>().text = price;
        }
        else if (itemid.Contains("Hard"))
        {
            wheel.Find("Reward").GetComponent<Image>().sprite = hardSprite;
            wheel.Find("Reward").GetComponentInChildren<TextMeshProUGUI>().text = price;
        }
        else if (itemid.Contains("Box"))
        {
            wheel.Find("Reward").GetComponent<Image>().sprite = boxSprite;
            wheel.Find("Reward").GetComponentInChildren<TextMeshProUGUI>().text = string.Empty;
        }
    }

    public void ShowOfferWindow()
    {
        offerCanvas.SetActive(true);
    }

    public void CloseOfferWindow()
    {
        offerCanvas.SetActive(false);
    }

    /// <summary>
    /// Swaps both bars every 0.25 seconds while the wheel canvas is active. The check comes before
    /// the wait, so closing the canvas mid-wait still lets one more swap run before the coroutine
    /// ends. If the canvas is not active when this is started, it exits at once.
    /// </summary>
    public IEnumerator LightsEffect()
    {
        while (wheelCanvas.activeSelf)
        {
            yield return new WaitForSeconds(0.25f);
            // rightBar copies leftBar's new sprite, so only leftBar decides the phase.
            if (leftBar.sprite == lights0)
            {
                leftBar.sprite = lights1;
                rightBar.sprite = lights1;
            }
            else
            {
                leftBar.sprite = lights0;
                rightBar.sprite = lights0;
            }
        }
    }

    public void ShowButton()
    {
        btnOpenAdOffer.gameObject.SetActive(true);
    }

    public void HideButton()
    {
        btnOpenAdOffer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Entry point for the box preview. ShowBoxAndItems removes every entry from the list passed
    /// in, so the list is empty afterwards.
    /// </summary>
    public void ShowItems(List<Item> items, int soft)
    {
        StartCoroutine(ShowBoxAndItems(items, soft));
    }

    private IEnumerator ShowBoxAndItems(List<Item> items, int soft)
    {
        // The close button stays hidden until every preview is scheduled and the coins panel is
        // shown, so the preview cannot be closed early.
        btnCloseBoxPreview.gameObject.SetActive(false);
        itemPreviewPanel.SetActive(true);
        // <sprite=0> is a TextMeshPro inline sprite tag placed before the coin count.
        coinsTxt.text = "<sprite=0>" + soft.ToString();
        coinsTxt.transform.parent.gameObject.SetActive(false);

        goldBox.gameObject.SetActive(true);
        // Emptying and clearing the track first makes boxOpen replay from its start, even if the
        // box kept its last pose from a previous opening.
        goldBox.AnimationState.SetEmptyAnimation(0, 0f);
        goldBox.AnimationState.ClearTrack(0);
        goldBox.AnimationState.SetAnimation(0, "boxOpen", false);

        // GetCurrent(0) is the boxOpen entry just set, so the lights start half a second before
        // that animation ends.
        yield return new WaitForSeconds(goldBox.AnimationState.GetCurrent(0).Animation.Duration - 0.5f);

        backgroundSpotLight.gameObject.SetActive(true);
        backgroundLight.gameObject.SetActive(true);
        sparkles.gameObject.SetActive(true);
        itemBGLight.gameObject.SetActive(true);

        backgroundSpotLight.AnimationState.SetAnimation(0, "backgroundSpotLight", false);
        sparkles.AnimationState.SetAnimation(0, "sparkles", true);
        backgroundLight.AnimationState.SetAnimation(0, "loop", true);
        itemBGLight.AnimationState.SetAnimation(0, "itemBGLight", false);

        yield return new WaitForSeconds(0.1f);

        // The count is kept now because the loop below removes items from the list as it places
        // them.
        int itemCount = items.Count;

        for (int i = 0; i < rows.Length; i++)
        {
            // Rows fill in order. Every row reached with no items left is hidden.
            if (items.Count > 0)
            {
                rows[i].gameObject.SetActive(true);
                // Old previews from an earlier opening are cleared. Destroy takes effect at the
                // end of the frame, after the new previews have been added.
                foreach (Transform child in rows[i])
                {
                    Destroy(child.gameObject);
                }
            }
            else
            {
                rows[i].gameObject.SetActive(false);
                continue;
            }

            // Up to four items go in each row. Example with 6 items and 3 rows: row 0 gets 4, row
            // 1 gets 2, and row 2 is hidden.
            for (int j = 0; j < 4; j++)
            {
                if (items.Count > 0)
                {
                    Collection collection = ServiceXml.Instance.GetCollectionById(items[0].collectionId);
                    GameObject item = Instantiate(itemPreviewPrefab, rows[i]);
                    // Any rareness other than common gets the rare card back.
                    if (collection.rareness == "common")
                    {
                        item.transform.GetChild(1).GetComponent<Image>().sprite = commonItemBackSprite;
                    }
                    else
                    {
                        item.transform.GetChild(1).GetComponent<Image>().sprite = rareItemBackSprite;
                    }
                    item.transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite =
                      ServiceSprites.Instance.GetPreview(items[0].preview);

                    // Row and column set the delay in AnimatePreview, so the previews appear one
                    // by one.
                    StartCoroutine(AnimatePreview(item.transform, i, j));

                    // Always takes the first item and removes it, consuming the caller's list from
                    // front to back.
                    items.RemoveAt(0);
                }
                else
                {
                    break;
                }
            }
        }

        // Waits a quarter second per item before the coins panel pops in. With 6 items that is 1.5
        // seconds, while the last preview (row 1, column 1) starts at 0.2 + 1 + 0.25 = 1.45
        // seconds.
        yield return new WaitForSeconds(itemCount * 0.25f);

        coinsTxt.transform.parent.gameObject.SetActive(true);

        // The panel starts slightly small, overshoots to 1.1 in 0.21 seconds, then settles at 1 in
        // 0.17.
        coinsTxt.transform.parent.localScale = 0.95f * Vector3.one;

        Sequence coinsPanel = DOTween.Sequence();
        coinsPanel.Append(coinsTxt.transform.parent.DOScale(1.1f * Vector3.one, 0.21f));
        coinsPanel.Append(coinsTxt.transform.parent.DOScale(Vector3.one, 0.17f));

        yield return new WaitForSeconds(0.1f);

        btnCloseBoxPreview.gameObject.SetActive(true);
        btnCloseBoxPreview.transform.localScale = 0.95f * Vector3.one;
        // The button starts fully transparent. The fade to opaque is inserted at time 0, so it
        // runs alongside the scale pop.
        btnCloseBoxPreview.transform.GetComponent<Image>().color = new Color(1, 1, 1, 0);

        Sequence closeBtn = DOTween.Sequence();
        closeBtn.Append(btnCloseBoxPreview.transform.DOScale(1.1f * Vector3.one, 0.21f));
        closeBtn.Append(btnCloseBoxPreview.transform.DOScale(Vector3.one, 0.17f));

        closeBtn.Insert(0f, btnCloseBoxPreview.transform.GetComponent<Image>().DOFade(1f, 0.17f));
    }

    /// <summary>
    /// Animates one preview: both children are hidden, and after 0.2 + i + 0.25 j seconds the card
    /// pops in with the child 0 image following it; finally both bob forever. Example: row 1,
    /// column 2 waits 0.2 + 1 + 0.5 = 1.7 seconds.
    /// </summary>
    IEnumerator AnimatePreview(Transform preview, int i, int j)
    {
        preview.GetChild(0).gameObject.SetActive(false);
        preview.GetChild(1).gameObject.SetActive(false);
        yield return new WaitForSeconds(0.2f + i * 1f + j * 0.25f);
        preview.GetChild(1).gameObject.SetActive(true);

        // Card pop: scale goes 0.5 to 1.15 to 1, rotation goes -10 to 9 to 0 degrees about z, and
        // position goes 50 below to 25 above to rest. Each step takes 0.25 then 0.17 seconds, so
        // all three end together at 0.42 seconds.
        Sequence scaleSequence = DOTween.Sequence();
        preview.GetChild(1).localScale = 0.5f * Vector3.one;
        scaleSequence.Append(preview.GetChild(1).DOScale(1.15f * Vector3.one, 0.25f)).SetEase(Ease.InCubic);
        scaleSequence.Append(preview.GetChild(1).DOScale(Vector3.one, 0.17f)).SetEase(Ease.OutSine);

        preview.GetChild(1).localRotation = Quaternion.Euler(-10f * Vector3.forward);
        Sequence rotationSequence = DOTween.Sequence();
        rotationSequence.Append(preview.GetChild(1).DOLocalRotate(9f * Vector3.forward, 0.25f)).SetEase(Ease.InCubic);
        rotationSequence.Append(preview.GetChild(1).DOLocalRotate(Vector3.zero, 0.17f)).SetEase(Ease.OutSine);

        preview.GetChild(1).GetComponent<RectTransform>().anchoredPosition = 50f * Vector2.down;
        Sequence positionSequence = DOTween.Sequence();
        positionSequence.Append(preview.GetChild(1).GetComponent<RectTransform>().DOAnchorPos(25f * Vector2.up, 0.25f)).SetEase(Ease.InCubic);
        positionSequence.Append(preview.GetChild(1).GetComponent<RectTransform>().DOAnchorPos(Vector2.zero, 0.17f)).SetEase(Ease.OutSine);

        // Child 0 fades from transparent to white in 0.13 seconds while repeating the card's
        // rotation and position path.
        preview.GetChild(0).gameObject.SetActive(true);
        preview.GetChild(0).GetComponent<Image>().color = new Color(1, 1, 1, 0);
        preview.GetChild(0).GetComponent<Image>().DOColor(Color.white, 0.13f);

        Sequence scaleSequenceLight = DOTween.Sequence();
        preview.GetChild(0).localScale = 0.5f * Vector3.one;
        scaleSequenceLight.Append(preview.GetChild(0).DOScale(Vector3.one, 0.13f)).SetEase(Ease.InCubic);

        preview.GetChild(0).localRotation = Quaternion.Euler(-10f * Vector3.forward);
        Sequence rotationSequenceLight = DOTween.Sequence();
        rotationSequenceLight.Append(preview.GetChild(0).DOLocalRotate(9f * Vector3.forward, 0.25f)).SetEase(Ease.InCubic);
        rotationSequenceLight.Append(preview.GetChild(0).DOLocalRotate(Vector3.zero, 0.17f)).SetEase(Ease.OutSine);

        preview.GetChild(0).GetComponent<RectTransform>().anchoredPosition = 50f * Vector2.down;
        Sequence positionSequenceLight = DOTween.Sequence();
        positionSequenceLight.Append(preview.GetChild(0).GetComponent<RectTransform>().DOAnchorPos(25f * Vector2.up, 0.25f)).SetEase(Ease.InCubic);
        // When child 0 reaches rest, an endless pulse starts: it grows to 1.05 and fades to 0.8
        // alpha over 0.5 seconds, then returns over the next 0.5.
        positionSequenceLight.Append(preview.GetChild(0).GetComponent<RectTransform>().DOAnchorPos(Vector2.zero, 0.17f)
            .OnComplete(() =>
            {
                // start appear/disappear loop
                Sequence seq = DOTween.Sequence();
                seq.Append(preview.GetChild(0).DOScale(1.05f * Vector3.one, 0.5f));
                seq.Insert(0f, preview.GetChild(0).GetComponent<Image>().DOFade(0.8f, 0.5f));
                seq.Append(preview.GetChild(0).DOScale(Vector3.one, 0.5f));
                seq.Insert(0.5f, preview.GetChild(0).GetComponent<Image>().DOFade(1f, 0.5f));
                seq.SetLoops(-1, LoopType.Restart);
            })).SetEase(Ease.OutSine);

        // 0.42 seconds matches the length of the pop, so the bob starts once the card has settled.
        yield return new WaitForSeconds(0.42f);

        Sequence positionLoop = DOTween.Sequence();
        Sequence positionLoopLight = DOTween.Sequence();
        // When row plus column is even, the preview starts at rest and rises; when odd, it starts
        // 5 units up and falls. Neighbouring cards therefore bob in opposite phase on a two-second
        // cycle.
        if ((i + j) % 2 == 0)
        {
            positionLoop.Append(preview.GetChild(1).DOLocalMove(5f * Vector3.up, 1f));
            positionLoop.Append(preview.GetChild(1).DOLocalMove(Vector3.zero, 1f));

            positionLoopLight.Append(preview.GetChild(0).DOLocalMove(5f * Vector3.up, 1f));
            positionLoopLight.Append(preview.GetChild(0).DOLocalMove(Vector3.zero, 1f));
        }
        else
        {
            preview.GetChild(1).localPosition = 5f * Vector3.up;
            positionLoop.Append(preview.GetChild(1).DOLocalMove(Vector3.zero, 1f));
            positionLoop.Append(preview.GetChild(1).DOLocalMove(5f * Vector3.up, 1f));

            preview.GetChild(0).localPosition = 5f * Vector3.up;
            positionLoopLight.Append(preview.GetChild(0).DOLocalMove(Vector3.zero, 1f));
            positionLoopLight.Append(preview.GetChild(0).DOLocalMove(5f * Vector3.up, 1f));
        }
        positionLoop.SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear);
        positionLoopLight.SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Undoes ShowBoxAndItems: destroys every preview, hides the box and the four effect
    /// animations, clears the effects' tracks so the next opening starts fresh, hides the panel and
    /// publishes message 1034. goldBox is only hidden here; its track is reset at the next opening
    /// instead.
    /// </summary>
    private void CloseItemPreview()
    {
        for (int i = 0; i < rows.Length; i++)
        {
            foreach (Transform child in rows[i])
            {
                Destroy(child.gameObject);
            }
        }

        AkSoundEngine.PostEvent("ButtonUI", this.gameObject);

        goldBox.gameObject.SetActive(false);
        backgroundSpotLight.gameObject.SetActive(false);
        backgroundLight.gameObject.SetActive(false);
        sparkles.gameObject.SetActive(false);
        itemBGLight.gameObject.SetActive(false);

        backgroundSpotLight.AnimationState.SetEmptyAnimation(0, 0f);
        backgroundSpotLight.AnimationState.ClearTrack(0);

        backgroundLight.AnimationState.SetEmptyAnimation(0, 0f);
        backgroundLight.AnimationState.ClearTrack(0);

        sparkles.AnimationState.SetEmptyAnimation(0, 0f);
        sparkles.AnimationState.ClearTrack(0);

        itemBGLight.AnimationState.SetEmptyAnimation(0, 0f);
        itemBGLight.AnimationState.ClearTrack(0);

        itemPreviewPanel.SetActive(false);

        MessageBroker.Default.Publish(MessageBase.Create(this, 1034, null));
    }

    /// <summary>
    /// Coins start at the StartPosition child of the Reward slot and are parented to the Reward
    /// slot itself, so that child must exist under Reward.
    /// </summary>
    public void ShowSoftCurrencyFlyOff()
    {
        Transform coinStartPosition = wheel.Find("Reward").Find("StartPosition");

        StartCoroutine(FlySoftCurrency(softCurrencyPrefab, coinStartPosition, softCurrencyDestination));
    }

    /// <summary>
    /// Follows the same path as the soft version, with the hard prefab and the hard destination.
    /// </summary>
    public void ShowHardCurrencyFlyOff()
    {
        Transform coinStartPosition = wheel.Find("Reward").Find("StartPosition");

        StartCoroutine(FlySoftCurrency(hardCurrencyPrefab, coinStartPosition, hardCurrencyDestination));
    }

    /// <summary>
    /// Spawns three coins and launches them in turn: coin 2 first, coin 1 0.13 seconds later, and
    /// coin 0 0.08 seconds after that. It works for any prefab with an Image, which is how both
    /// currencies share it.
    /// </summary>
    IEnumerator FlySoftCurrency(GameObject coinPrefab, Transform coinStartPosition, Transform coinEndPosition)
    {
        yield return new WaitForSeconds(0.04f);

        List<GameObject> coins = new List<GameObject>();

        for (int i = 0; i < 3; i++)
        {
            GameObject coin = Instantiate(coinPrefab, coinStartPosition.parent);
            // Coins start invisible, at 0.4 scale, on top of the start point, so none is seen
            // before its turn.
            coin.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            coin.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
            coin.transform.position = coinStartPosition.position;
            coins.Add(coin);
        }

        //coin scale
        coins[2].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.OutCubic);
        // Each coin first hops left and up in local space while fading in: coin 2 by 120 and 5,
        // coin 1 by 115 and 15, coin 0 by 159 and 25. The offsets are added to the coin's current
        // local position.
        coins[2].transform.DOLocalMove(new Vector3(coins[2].transform.localPosition.x - 120, coins[2].transform.localPosition.y + 5, coins[2].transform.localPosition.z), 0.17f).SetEase(Ease.OutCubic);
        // After the 0.2-second fade-in, the coin flies to the destination's world position in 0.57
        // seconds. It scales to 1 over 0.4 seconds, then down to 0.7, and fades out between 0.54
        // and 0.6 seconds, so it vanishes as it lands.
        coins[2].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            coins[2].transform.DOMove(coinEndPosition.position, 0.57f).SetEase(Ease.InCubic);
            coins[2].GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), 0.06f).SetDelay(0.54f).SetEase(Ease.OutCubic);
            coins[2].transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.InCubic);
            coins[2].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f).SetDelay(0.4f).SetEase(Ease.OutCubic);
        });

        yield return new WaitForSeconds(0.13f);

        coins[1].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.OutCubic);
        coins[1].transform.DOLocalMove(new Vector3(coins[1].transform.localPosition.x - 115, coins[1].transform.localPosition.y + 15, coins[1].transform.localPosition.z), 0.17f).SetEase(Ease.OutCubic);
        coins[1].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            coins[1].transform.DOMove(coinEndPosition.position, 0.57f).SetEase(Ease.InCubic);
            coins[1].GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), 0.06f).SetDelay(0.54f).SetEase(Ease.OutCubic);
            coins[1].transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.InCubic);
            coins[1].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f).SetDelay(0.4f).SetEase(Ease.OutCubic);
        });

        yield return new WaitForSeconds(0.08f);

        coins[0].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.OutCubic);
        coins[0].transform.DOLocalMove(new Vector3(coins[0].transform.localPosition.x - 159, coins[0].transform.localPosition.y + 25, coins[0].transform.localPosition.z), 0.17f).SetEase(Ease.OutCubic);
        coins[0].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            coins[0].transform.DOMove(coinEndPosition.position, 0.57f).SetEase(Ease.InCubic);
            coins[0].GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), 0.06f).SetDelay(0.54f).SetEase(Ease.OutCubic);
            coins[0].transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.InCubic);
            coins[0].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f).SetDelay(0.4f).SetEase(Ease.OutCubic);
        });

        // The last coin finishes about 0.8 seconds after its launch, so one second leaves room
        // before all three coins are destroyed.
        yield return new WaitForSeconds(1f);

        foreach (GameObject coin in coins)
        {
            Destroy(coin);
        }

        coins.Clear();
    }
}

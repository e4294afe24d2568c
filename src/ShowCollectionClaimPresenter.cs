/*
 * Runs the collection-complete popup: a 1017 message opens the panel with a list of collections,
 * which are then shown one at a time from the front. RevealCollection resets the layout and fills
 * it from the next collection, PlayEffectCollectionList fades it in and unlocks the claim button,
 * and ClaimCollection flies the four item icons and the fifth reward into place before unlocking
 * the close button. Closing the panel either reveals the next collection or hides it, publishing
 * 1047 if a 1046 message arrived meanwhile. Hovering loops tagged with DOTween id 1 are killed on
 * each close.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using DG.Tweening;
using TMPro;
using Spine.Unity;
using UniRx;

public class ShowCollectionClaimPresenter : MonoBehaviour
{
    public GameObject panel;
    public TextMeshProUGUI collectionName;
    public Transform[] itemPreviews;
    public Transform[] itemPositions;
    public Button btnClaim;
    public Button btnClosePanel;
    public Image collectionListLightBG;
    public Image claimedFrame;
    public Transform collectionList;
    public SkeletonGraphic backgroundLight;
    public SkeletonGraphic backgroundSpotLight;
    public SkeletonGraphic sparkles;
    public Sprite rareCollectionBG;
    public Sprite commonCollectionBG;
    public Sprite rareItemBG;
    public Sprite commonItemBG;

    private int MSG;
    private object data;
    /// <summary>
    /// Collections still waiting to be shown; RevealCollection takes from index 0, so they appear
    /// in the sender's order.
    /// </summary>
    private List<Collection> collectionsToShow;
    /// <summary>
    /// Set by message 1046 and cleared when the last collection is closed, so 1047 goes out once
    /// per close sequence and only after the panel is hidden.
    /// </summary>
    private bool hasLeveledUp;

    void Start()
    {
        btnClosePanel.onClick.AddListener(() =>
        {
            // Stops every idle bob tagged with id 1 before the next reveal destroys or reuses the
            // objects those loops move.
            DOTween.Kill(1);
            if (collectionsToShow.Count > 0)
            {
                RevealCollection();
            }
            else
            {
                AkSoundEngine.PostEvent("ButtonUI", gameObject);

                panel.SetActive(false);

                if (hasLeveledUp)
                {
                    hasLeveledUp = false;

                    MessageBroker.Default.Publish(MessageBase.Create(this, 1047, null));
                }
            }
        });

        btnClaim.OnClickAsObservable().Subscribe(_ =>
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            AkSoundEngine.PostEvent("CollectionComplete", gameObject);
            StartCoroutine(ClaimCollection());
        }).AddTo(this);

        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == 1017).Subscribe(msg =>
        {
            panel.SetActive(true);

            // The presenter removes entries from its own copy as collections are shown; the
            // sender's list stays whole for the other receivers of 1017.
            collectionsToShow = new List<Collection>((List<Collection>)msg.data);

            RevealCollection();
        }).AddTo(this);

        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == 1046).Subscribe(msg =>
        {
            hasLeveledUp = true;
        }).AddTo(this);


    }

    void OnEnable()
    {
        btnClosePanel.onClick.RemoveAllListeners();
    }

    void RevealCollection() 
    {
        // Takes the next collection from the front of the list; the close handler calls this only
        // when the list is non-empty.
        Collection collection = collectionsToShow[0];
        collectionsToShow.RemoveAt(0);

        // Hides everything left over from the previous claim, so the new collection starts with
        // only the list and previews visible.
        backgroundLight.gameObject.SetActive(false);
        backgroundSpotLight.gameObject.SetActive(false);
        sparkles.gameObject.SetActive(false);
        btnClaim.gameObject.SetActive(false);
        btnClosePanel.gameObject.SetActive(false);
        claimedFrame.color = new Color(1f, 1f, 1f, 0f);

        if (collection.rareness == "rare")
        {
            collectionList.GetComponent<Image>().sprite = rareCollectionBG;
        }
        else
        {
            collectionList.GetComponent<Image>().sprite = commonCollectionBG;
        }

        // The first four reward ids map to the four preview slots; their icons start clear and
        // turn white during the fade-in.
        if (collection.rewardId.Count >= 4)
        {
            for (int i = 0; i < 4; i++)
            {
                if (collection.rareness == "rare")
                {
                    itemPreviews[i].GetComponent<Image>().sprite = rareItemBG;
                }
                else
                {
                    itemPreviews[i].GetComponent<Image>().sprite = commonItemBG;
                }

                itemPreviews[i].GetChild(0).GetComponent<Image>().sprite = ServiceSprites.Instance.GetPreview(ServiceXml.Instance.GetReward(collection.rewardId[i]).preview);

                itemPreviews[i].GetChild(0).GetComponent<Image>().color = Color.clear;
            }
        } 

        for (int i = 0; i < 4; i++)
        {
            // Child 0 of each position is its glow, hidden until an icon lands; child 1, when
            // present, is the icon copy that the last claim reparented here, so it is destroyed.
            itemPositions[i].GetChild(0).gameObject.SetActive(false);

            if (itemPositions[i].childCount > 1)
            {
                Destroy(itemPositions[i].GetChild(1).gameObject);
            }
        }

        if (collection.rewardId.Count >= 5)
        {
            itemPositions[4].GetChild(1).GetComponent<Image>().sprite = ServiceSprites.Instance.GetPreview(ServiceXml.Instance.GetReward(collection.rewardId[4]).preview);
        }
            

        // The fifth slot holds the collection's bonus reward; it stays transparent until
        // ClaimCollection fades it in.
        itemPositions[4].GetChild(1).GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
        itemPositions[4].GetChild(0).gameObject.SetActive(false);

        collectionName.text = collection.name.ToUpperLetterSpace();

        StartCoroutine(PlayEffectCollectionList());
    }

    IEnumerator PlayEffectCollectionList()
    {
        btnClaim.gameObject.SetActive(true);
        btnClaim.interactable = false;
        // The claim button is shown but locked and invisible, and becomes clickable when its
        // pop-in ends, about 0.56 s after the reveal starts (0.18 s wait plus 0.21 s and 0.17 s of
        // scaling).
        btnClaim.transform.localScale = 0.95f *  Vector3.one; 
        (btnClaim.transform.GetComponent<Image>()).color = new Color(1f, 1f, 1f, 0f);

        collectionListLightBG.transform.localScale = 0.95f * Vector3.one;
        collectionListLightBG.color = new Color(1f, 1f, 1f, 0f);

        Sequence collectionListBG = DOTween.Sequence();
        // Light glow stretches to 1.1 by 1.2 and back over 0.58 s, fading in over the first 0.17 s
        // and out from 0.42 s to 0.75 s.
        collectionListBG.Append(collectionListLightBG.transform.DOScale(new Vector3(1.1f, 1.2f, 1f), 0.29f));
        collectionListBG.Append(collectionListLightBG.transform.DOScale(Vector3.one, 0.29f));
        collectionListBG.Insert(0 , collectionListLightBG.DOFade(1f, 0.17f));
        collectionListBG.Insert(0.42f , collectionListLightBG.DOFade(0f, 0.33f));

        collectionList.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
        collectionList.localScale = 0.95f * Vector3.one;

        Sequence collectionListSequence = DOTween.Sequence();
        collectionListSequence.Append(collectionList.DOScale(1.06f * Vector3.one, 0.29f));
        collectionListSequence.Append(collectionList.DOScale(Vector3.one, 0.29f));
        collectionListSequence.Insert(0 , collectionList.GetComponent<Image>().DOFade(1f, 0.29f));


        for (int i = 0; i < 4; i++)
        {
            itemPreviews[i].GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
            itemPreviews[i].GetComponent<Image>().DOFade(1f, 0.29f);

            // Child 1 is a flash image that fades in and back out; the icon at child 0 turns white
            // only once the flash is fully opaque.
            Transform reward = itemPreviews[i].GetChild(1);
            reward.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
            reward.localScale = 0.95f * Vector3.one;

            Sequence itemPreviewsSequence = DOTween.Sequence();
            itemPreviewsSequence.Append(reward.DOScale(1.06f * Vector3.one, 0.29f));
            itemPreviewsSequence.Append(reward.DOScale(Vector3.one, 0.29f));

            // Copy of i for the callback; the lambda would otherwise read the loop variable after
            // it reaches 4 and index past the four previews.
            int number = i; 
            itemPreviewsSequence.Insert(0 , reward.GetComponent<Image>().DOFade(1f, 0.17f + 0.04f * i).OnComplete(() => { itemPreviews[number].GetChild(0).GetComponent<Image>().color = Color.white;
                }));
            // Each slot's flash starts later: slot 0 fades in over 0.17 s and out from 0.42 s,
            // while slot 3 fades in over 0.29 s and out from 0.60 s to 1.02 s.
            itemPreviewsSequence.Insert(0.42f + 0.06f * i , reward.GetComponent<Image>().DOFade(0f, 0.42f));
        }
         
        yield return new WaitForSeconds(0.18f);

        Sequence claimBtn = DOTween.Sequence();
        claimBtn.Append(btnClaim.transform.DOScale(1.1f * Vector3.one, 0.21f));
        claimBtn.Append(btnClaim.transform.DOScale(Vector3.one, 0.17f).OnComplete(() => {btnClaim.interactable = true;}));
        claimBtn.Insert(0 , (btnClaim.transform.GetComponent<Image>()).DOFade(1f, 0.17f));
    }

    IEnumerator ClaimCollection()
    {


        backgroundSpotLight.gameObject.SetActive(true);
        backgroundSpotLight.AnimationState.SetAnimation(0, "backgroundSpotLight", false);
        btnClaim.gameObject.SetActive(false);
        // The close button is hidden during the reveal and appears only now, locked until its
        // pop-in ends.
        btnClosePanel.gameObject.SetActive(true);
        btnClosePanel.interactable = false;
        btnClosePanel.transform.localScale = 0.95f* Vector3.one;
        (btnClosePanel.transform.GetComponent<Image>()).color = new Color(1f, 1f, 1f, 0f);

        for (int i = 0; i < 4; i++)
        {
			// A copy of the icon flies, so the preview keeps its own icon; the copy starts where
			// that icon sits.
			GameObject newPreview = Instantiate(itemPreviews[i].GetChild(0).gameObject, itemPreviews[i]) as GameObject;
            newPreview.transform.localPosition = itemPreviews[i].GetChild(0).localPosition;

            Sequence flyingPreview = DOTween.Sequence();
            int number = i;
		    // On landing, the copy is moved under its position slot, where the next
		    // RevealCollection finds it as child 1 and destroys it.
		    flyingPreview.Append(newPreview.transform.DOMove(itemPositions[i].position, 0.45f, false).SetEase(Ease.InSine).OnComplete(() =>  { newPreview.transform.SetParent(itemPositions[number]);
               		itemPositions[number].GetChild(0).gameObject.SetActive(true);
                    itemPositions[number].GetChild(0).GetComponent<SkeletonGraphic>().AnimationState.SetAnimation(0, "itemBGLight", false);

                    Sequence idle = DOTween.Sequence();
                    idle.Append(newPreview.transform.DOLocalMove(Vector3.up * 5f, 1f, false));
                    idle.Append(newPreview.transform.DOLocalMove(Vector3.zero, 1f, false));
                    idle.SetId(1); 
                    // Endless 2 s bob of 5 units; the DOTween.Kill(1) in the close handler stops
                    // it.
                    idle.SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear);
                    }));
            flyingPreview.Insert(0 , newPreview.transform.DOScale(2.3f * Vector3.one, 0.45f).SetEase(Ease.InSine));
            flyingPreview.Append(newPreview.transform.DOScale(2f * Vector3.one, 0.29f).SetEase(Ease.OutSine));

			// Icons leave 0.13 s apart, so the last one departs 0.39 s after the first; with the
			// 0.54 s wait below, the bonus reward begins 1.06 s after the claim.
			yield return new WaitForSeconds(0.13f);
        }

        yield return new WaitForSeconds(0.54f);

        backgroundLight.gameObject.SetActive(true);
        backgroundLight.AnimationState.SetAnimation(0, "start", false);
        itemPositions[4].GetChild(1).GetComponent<Image>().DOFade(1f, 0.17f);

        Sequence reward = DOTween.Sequence();
        // The bonus reward grows to 1.2 over 0.33 s, lights its glow and starts the same id-1 bob,
        // then settles back to 1 over 0.25 s.
        reward.Append(itemPositions[4].GetChild(1).DOScale(1.2f * Vector3.one, 0.33f).SetEase(Ease.OutSine).OnComplete(() => { itemPositions[4].GetChild(0).gameObject.SetActive(true);
              	itemPositions[4].GetChild(0).GetComponent<SkeletonGraphic>().AnimationState.SetAnimation(0, "itemBGLight", false);

                Sequence idle = DOTween.Sequence();
                idle.Append(itemPositions[4].GetChild(1).transform.DOLocalMove(Vector3.up * 5f, 1f, false));
                idle.Append(itemPositions[4].GetChild(1).transform.DOLocalMove(Vector3.zero, 1f, false));
                idle.SetId(1); 
                idle.SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear);
            }));
        reward.Append(itemPositions[4].GetChild(1).DOScale(Vector3.one, 0.25f).SetEase(Ease.InSine));

        yield return new WaitForSeconds(0.58f);

        // After 0.58 s of the start animation, the light switches to its looping state, and the
        // sparkles keep running until the next reveal hides them.
        backgroundLight.AnimationState.SetAnimation(0, "loop", true);
        sparkles.gameObject.SetActive(true);
        sparkles.AnimationState.SetAnimation(0, "sparkles", true);
        claimedFrame.DOFade(1f, 0.58f);
        btnClosePanel.interactable = false;

        Sequence closeBtn = DOTween.Sequence();
        closeBtn.Append(btnClosePanel.transform.DOScale(1.1f * Vector3.one, 0.21f));
        closeBtn.Append(btnClosePanel.transform.DOScale(Vector3.one, 0.17f).OnComplete(() => {btnClosePanel.interactable = true;}));
        closeBtn.Insert(0 , btnClosePanel.transform .GetComponent<Image>().DOFade(1f, 0.17f));
    }
}

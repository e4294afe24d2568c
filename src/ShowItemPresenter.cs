/*
 * Shows a queue of prizes one at a time on a reveal panel. A 1077 message carries a pack holding
 * the follow-up message id, its payload and the entry queue. On receipt the main canvas, or only
 * its navigation panel, is hidden, the panel opens and the first entry is shown; each reveal
 * button press shows the next. Each entry type picks a prefab and a caption, and a coroutine swaps
 * the single displayed model under itemParent, sizes it and starts a looping spin. When the queue
 * runs out the panel closes and the stored follow-up message is published once, then cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using GameSparks.Core;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Timeline;
using Spine;
using Spine.Unity;

public class ShowItemPresenter : MonoBehaviour
{
    /// <summary>
    /// Messages with this id must carry a ShowItemPack; that pack starts a new reveal sequence.
    /// </summary>
    private const int ShowItemMessageId = 1077;
    /// <summary>
    /// Published with false when a sequence starts and with true when it ends, but only while the
    /// model's isReadyForBreakUp flag is set.
    /// </summary>
    private const int BreakUpMessageId = 1087;

    public GameObject mainCanvas;
    public GameObject panel;
    public GameObject panelCollection;
    public GameObject panelCurrency;
    public TextMeshProUGUI txtItemName;
    public TextMeshProUGUI txtItemCurrency;
    public TextMeshProUGUI txtCollectionName;

    public SkeletonGraphic spotlight;

    public ViewCollection viewCollection;
    public Button btnRevealItem;
    public Button btnRevealCurrency;
    public GameObject itemParent;

    public GameObject softCurrencyPrefab;
    public GameObject hardCurrencyPrefab;
    public BoxSpawner boxSpawner;

    [Header("Corner turn item")]
    [SerializeField] private float setCornerItems;

    [HideInInspector]
    [SerializeField] private GameObject vCam;

    /// <summary>
    /// Stays null until a pack arrives, so ShowItem must not run before the first 1077 message.
    /// </summary>
    private Queue<ShowItemEntry> showItems;
    private Queue<string> items;

    /// <summary>
    /// Message id to publish when the queue empties; zero or less means nothing is sent.
    /// </summary>
    private int MSG;
    private object data;

    /// <summary>
    /// The one model on display; every reveal destroys it before making the next.
    /// </summary>
    private GameObject goItem;

    void Start()
    {
        // Both buttons advance the same queue; the item and currency panels each expose their own
        // button.
        btnRevealItem.OnClickAsObservable().Subscribe(_ =>
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            ShowItem();
        });

        btnRevealCurrency.OnClickAsObservable().Subscribe(_ => 
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            ShowItem();
        });

        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ShowItemMessageId).Subscribe(msg =>
        {
            if (MainRoot.Instance.mainModel.isReadyForBreakUp)
            {
                MessageBroker.Default.Publish(MessageBase.Create(this, BreakUpMessageId, false));
            }
            // The pack's queue is a reference type, so dequeuing here also empties the sender's
            // queue object.
            ShowItemPack tmp = (ShowItemPack)msg.data;
            MSG = tmp.MSG;
            showItems = tmp.items;
            data = tmp.data;
            // The panel opens before the first entry is shown, so the reveal starts on a visible
            // panel.
            OpenPanel();
            ShowItem();
        }).AddTo(this);
    }

    void ShowItem()
    {
        if(vCam != null)
        {
            vCam.SetActive(true);
        }

        // Each call consumes exactly one entry. An entry with a type not listed below is still
        // consumed but shows nothing.
        if(showItems.Count > 0)
        {
            ShowItemEntry tmp = showItems.Dequeue();
            if(tmp.showItemType == ShowItemEntry.ShowItemType.Reward)
            {
                ShowReward(tmp.itemId);
            }
            else if (tmp.showItemType == ShowItemEntry.ShowItemType.Item)
            {
                RevealItem(tmp.itemId);
            }
            else if (tmp.showItemType == ShowItemEntry.ShowItemType.SoftCurrency)
            {
                ShowCurrencyPrize(tmp.count.ToString(), "Soft");
            }
            else if (tmp.showItemType == ShowItemEntry.ShowItemType.HardCurrency)
            {
                ShowCurrencyPrize(tmp.count.ToString(), "Hard");
            }
            else if (tmp.showItemType == ShowItemEntry.ShowItemType.Helper)
            {
                ShowNewHelper(tmp.itemId);
            }
            // The box cooldown panel stays hidden while entries remain and comes back only when
            // the sequence closes.
            if (boxSpawner != null)
            {
                boxSpawner.TemporarilyHideCooldownPanel();
            }
        }
        else 
        {
            if (boxSpawner != null)
            {
                boxSpawner.ShowCooldownPanel();
            }
            ClosePanel();
        }

    }

    public void RevealItem(string itemId)
    {
        spotlight.AnimationState.SetEmptyAnimation(0, 0);
        spotlight.AnimationState.ClearTrack(0);
        spotlight.AnimationState.SetAnimation(0, "backgroundSpotLight", false);

        Item item = ServiceXml.Instance.GetItemById(itemId);
        Reward reward;
        // The jetpack item reads its rotation from the jacket's reward entry; every other item
        // uses its own id.
        if(itemId == "items_spy_jetpack")
        {
            reward = ServiceXml.Instance.GetReward("items_spy_jetjacket_outerwear");
        }
        else 
        {
            reward = ServiceXml.Instance.GetReward(itemId);
        }
        Collection collection = ServiceXml.Instance.GetCollectionById(item.collectionId);

        GameObject goPrefab = ServiceResources.Load<GameObject>("ItemPrefabs/" + item.prefab);

        // The model swap waits for the end of the frame, while the texts below are set in this
        // call.
        StartCoroutine(RevealItemCoroutine(goPrefab, reward.rotation));

        ShowItemPanel(item.name);
        PanelCollectionShow(collection, item.id);
    }

    public void ShowReward(string rewardId)
    {
        ShowRewardPanel();
        Reward reward = ServiceXml.Instance.GetReward(rewardId);
        GameObject goPrefab;

        // These substrings redirect to dedicated preview prefabs and are tested in order, so the
        // first match wins.
        if (reward.prefab.Contains("girlfriend1"))
        {
            goPrefab = ServiceResources.Load<GameObject>("ItemPrefabs/first_girl_preview");
        }
        else if (reward.prefab.Contains("Dog"))
        {
            goPrefab = ServiceResources.Load<GameObject>("ItemPrefabs/DogPreviewModel");
        }
        else if (reward.prefab.Contains("girlfriend2"))
        {
            goPrefab = ServiceResources.Load<GameObject>("ItemPrefabs/second_girl_preview");
        }
        else
        {
            goPrefab = ServiceResources.Load<GameObject>("ItemPrefabs/" + reward.prefab);
        }
        StartCoroutine(RevealItemCoroutine(goPrefab, reward.rotation));
    }

    void ClosePanel()
    {
        if (vCam != null)
        {
            vCam.SetActive(false);
        }

        if (MainRoot.Instance.mainModel.isReadyForBreakUp)
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, BreakUpMessageId, true));
        }
        panel.SetActive(false);
        // Mirrors OpenPanel: with a ViewMenu only its navigation panel is toggled, otherwise the
        // whole canvas is.
        if (mainCanvas.GetComponent<ViewMenu>() != null)
        {
            mainCanvas.GetComponent<ViewMenu>().NavigationPanelSetActive(true, 0);
        }

        else
        {
            mainCanvas.SetActive(true);
        }
        // Reset after publishing, so a later sequence whose pack has no message does not resend
        // this one.
        if (MSG > 0)
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, MSG, data));
            MSG = 0;
            data = null;
        }
    }

    void OpenPanel()
    {
        if (mainCanvas.GetComponent<ViewMenu>() != null)
        {
            mainCanvas.GetComponent<ViewMenu>().NavigationPanelSetActive(false, 0);
        }
        else
        {
            mainCanvas.SetActive(false);
        }
        panel.SetActive(true);
    }

    IEnumerator RevealItemCoroutine(GameObject goPrefab, float rotation)
    {
        yield return new WaitForEndOfFrame();

        Destroy(goItem);
        // Instantiate with worldPositionStays true, then scale and position are reset to local one
        // and zero.
        goItem = Instantiate(goPrefab, itemParent.transform, true);

        goItem.transform.localScale = Vector3.one;
        goItem.transform.localPosition = Vector3.zero;

        MeshFilter filter = goItem.GetComponent<MeshFilter>();
        // The mesh used for sizing depends on the model. Plain models use their own MeshFilter. A
        // Dog uses the skinned mesh under its second child. A girlfriend uses its first skinned
        // mesh. Anything else keeps scale one.
        if (filter != null)
        {
            ResizeMeshToEtalonSize(goItem, filter.sharedMesh, 0.45f);
        }
        else
        {
            if (goItem.name.Contains("Dog"))
            {
                var mesh = goItem.transform.GetChild(1).GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh;
                ResizeMeshToEtalonSize(goItem, mesh, 0.45f);
            }
            else if (goItem.name.Contains("girlfriend"))
            {
                var mesh = goItem.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh;
                ResizeMeshToEtalonSize(goItem, mesh, 0.45f);
            }
        }

        if (goPrefab.name.Contains(hardCurrencyPrefab.name) || goPrefab.name.Contains(softCurrencyPrefab.name))
        {
            goItem.transform.eulerAngles = new Vector3(0f, -20f, 0f);
        }
        else
        {
            goItem.transform.eulerAngles = new Vector3(0f, -20f, 0f);
        }

        // The parent may still carry an endless spin from the previous reveal. It is killed before
        // the tilt is reset, so two rotations never stack.
        goItem.transform.parent.transform.DOKill();
        goItem.transform.parent.transform.eulerAngles = new Vector3(setCornerItems, 0, 0);
        
        // This zero-length scale tween, from zero to the current scale, exists for its completion
        // callback, which applies the final pose for each model type.
        goItem.transform.DOScale(goItem.transform.localScale, 0).ChangeStartValue(Vector3.zero).OnComplete(() =>
        {
            if (goItem.name.Contains("DogPreviewModel"))
            {
                // The dog spins about its own local forward axis, one turn per 5 seconds, forever,
                // and the parent is left still.
                goItem.transform.eulerAngles = new Vector3(270, 0, 0);
                goItem.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                goItem.transform.DOLocalRotate(360 * Vector3.forward, 5, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
            }
            else if (goItem.name.Contains("first_girl_preview") || goItem.name.Contains("second_girl_preview"))
            {
                // The girl previews get a fixed pose and scale, and the parent turns about up
                // instead.
                goItem.transform.localPosition = new Vector3(0, -0.3f, 0);
                goItem.transform.eulerAngles = new Vector3(-90, 0, 0);
                goItem.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
                goItem.transform.parent.transform.DOLocalRotate(-360 * Vector3.up, 5, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
            }
            else
            {
                goItem.transform.eulerAngles = new Vector3(rotation, 50, 0);
                // Offsetting by the renderer's bounds centre puts the visual centre on the
                // parent's origin, so the spin pivots around it. This needs a Renderer on the root
                // object.
                goItem.transform.localPosition = -goItem.transform.parent.transform.InverseTransformPoint(goItem.GetComponent<Renderer>().bounds.center);
                goItem.transform.parent.transform.DOLocalRotate(-360 * Vector3.up, 5, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
            }
        });
    } 

    void SetTransformItems(GameObject goItem)
    {
    }

    public void ShowItemPanel(string text)
    {
        panelCollection.SetActive(true);
        panelCurrency.SetActive(false);
        txtItemName.text = text.ToUpperLetterSpace();

    }

    public void ShowRewardPanel() 
    {
        panelCollection.SetActive(false);
        panelCurrency.SetActive(true);
        txtItemCurrency.text = "Your new reward!";
    }


    public void PanelCollectionShow(Collection collection, string itemId)
    {
        // Also switches to the collection panel, so it can be called without ShowItemPanel.
        panelCollection.SetActive(true);
        panelCurrency.SetActive(false);

        viewCollection.gameObject.SetActive(true);
        // The view receives whether the player's collection storage already holds this collection,
        // together with the revealed item id.
        viewCollection.Set(
            collection,
            MainRoot.Instance.mainModel.collectionStorage.Contains(collection.id),
            itemId);
    }

    public void ShowCurrencyPrize(string amount, string type)
    {
        panelCollection.SetActive(false);
        panelCurrency.SetActive(true);

        // Any type other than Soft gets the second sprite tag in the caption, but only Soft or
        // Hard starts a model reveal.
        if (type == "Soft")
        {
            txtItemCurrency.text = "You've Collected\n" + "<sprite=2>" + amount;
        }
        else
        {
            txtItemCurrency.text = "You've Collected\n" + "<sprite=3>" + amount;
        }

        if(type == "Soft")
        {
            StartCoroutine(RevealItemCoroutine(softCurrencyPrefab, 0));
        }
        else if (type == "Hard")
        {
            StartCoroutine(RevealItemCoroutine(hardCurrencyPrefab, 0));
        }
    }

    public void ShowNewHelper(string helperId)
    {
        spotlight.AnimationState.SetEmptyAnimation(0, 0);
        spotlight.AnimationState.ClearTrack(0);
        spotlight.AnimationState.SetAnimation(0, "backgroundSpotLight", false);

        panelCollection.SetActive(false);
        panelCurrency.SetActive(true);

        // Data is read at level 1, and the preview prefab path is built from the helper's id plus
        // _preview.
        var helper = ServiceXml.Instance.GetHelperData(helperId, 1);

        txtItemCurrency.text = helper.name;

        GameObject goPrefab = ServiceResources.Load<GameObject>("HelperPreviews/" + helper.id + "_preview");

        StartCoroutine(RevealItemCoroutine(goPrefab, 0));
    }

    /// <summary>
    /// Scales obj so that the largest side of the mesh bounds lands near etalon. Example: etalon
    /// 0.45, bounds 2×1×0.5 and start scale 1 give a largest side of 2 and a multiplier of 0.225.
    /// The scaled sides are then 0.45, 0.225 and 0.1125. Only x exceeds 0.3, depth is at most 0.2,
    /// so the scale grows by 1.1 to 0.2475.
    /// </summary>
    private void ResizeMeshToEtalonSize(GameObject obj, Mesh mesh, float etalon)
    {
        if (mesh == null)
        {
            return;
        }

        var bounds = mesh.bounds;
        float maxSize = bounds.size.x;
        if (maxSize < bounds.size.y)
        {
            maxSize = bounds.size.y;
        }
        if (maxSize < bounds.size.z)
        {
            maxSize = bounds.size.z;
        }

        // A largest side already within 0.3 of etalon, e.g. 0.6, just takes 0.6 of the scale and
        // returns without resetting the rotation.
        if (Mathf.Abs(etalon - maxSize) < 0.3f)
        {
            obj.transform.localScale = 0.6f * obj.transform.localScale;
            return;
        }

        float resizeMultiplier = (etalon / maxSize);
        obj.transform.localScale = resizeMultiplier * obj.transform.localScale;
        // Second pass on the scaled sides: shrink by 10% if depth, or both width and height,
        // exceed 0.3. Otherwise grow by 10% if depth is at most 0.2. If neither width nor height
        // exceeds 0.3, grow by 10%.
        if (obj.transform.localScale.y * bounds.size.y > 0.3f || obj.transform.localScale.x * bounds.size.x > 0.3f)
        {
            if (obj.transform.localScale.z * bounds.size.z > 0.3f || (obj.transform.localScale.y * bounds.size.y > 0.3f && obj.transform.localScale.x * bounds.size.x > 0.3f))
            {
                obj.transform.localScale = 0.9f * obj.transform.localScale;
            }
            else if (obj.transform.localScale.z * bounds.size.z <= 0.2f)
                {
                    obj.transform.localScale = 1.1f * obj.transform.localScale;
                }
        }
        else
        {
            obj.transform.localScale = 1.1f * obj.transform.localScale;
        }

        // Only this path resets the rotation, and the caller sets its own euler angles afterwards
        // in any case.
        obj.transform.localRotation = Quaternion.identity;
    }
}

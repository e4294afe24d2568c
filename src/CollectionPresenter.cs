/*
 * Shows the player's collections four to a page in the storage panel, with next, previous, first
 * and last buttons. InitCollections builds an ordered id list from the main model and must run
 * before RenderPageItems and CheckCollButtons, which both read it. Broker message 1017 delivers
 * collections to claim, and message 1079 makes the list rebuild. Hiding the storage panel sends
 * the view back to page 1.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class CollectionPresenter : MonoBehaviour
{
    /// <summary>
    /// One-based page number. Page n shows list indices (n-1)*4 up to n*4-1.
    /// </summary>
    private int currentPage = 1;

    public Button btnCollNext;
    public Button btnCollPrevious;
    public Button btnCollFirst;
    public Button btnCollLast;
    public TextMeshProUGUI txtCollPage;
    public GameObject collectionsParent;
    public GameObject collectionPrefabCommon;
    public GameObject collectionPrefabRare;
    public GameObject storagePanel;
    /// <summary>
    /// Collection ids in display order: claimable ones in storage first, then the rest of storage,
    /// then claimed ones.
    /// </summary>
    private List<string> collections;
    // Start is called before the first frame update
    void Start()
    {
        btnCollNext.OnClickAsObservable().Subscribe(_ =>
        {
            NextCollPage();
        });
        btnCollPrevious.OnClickAsObservable().Subscribe(_ =>
        {
            PreviousCollPage();
        });
        btnCollFirst.OnClickAsObservable().Subscribe(_ =>
        {
            FirstCollPage();
        });
        btnCollLast.OnClickAsObservable().Subscribe(_ =>
        {
            LastCollPage();
        });
        // The 1017 payload is a List<Collection>, and each entry goes through CollectionClaimed in
        // order.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == 1017).Subscribe(msg =>
        {
            List<Collection> cols = (List<Collection>) msg.data;
            for (int i = 0; i < cols.Count; i++)
            {
                CollectionClaimed(cols[i]);
            }
            
        }).AddTo(this);

        // Any 1079 message rebuilds the list, including the one CollectionClaimed publishes
        // itself.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == 1079).Subscribe(msg =>
        {
            InitCollections();
            RenderPageItems();
            CheckCollButtons();
        }).AddTo(this);
        // The first build happens here. Until it runs, collections is null and the page methods
        // cannot run.
        InitCollections();
        RenderPageItems();
        CheckCollButtons();

        // ObserveEveryValueChanged polls activeSelf each frame, so this reset also fires when
        // CollectionClaimed deactivates the panel.
        storagePanel.ObserveEveryValueChanged(m => m.activeSelf).Subscribe(n =>
        {
            if (!n)
            {
                currentPage = 1;
                RenderPageItems();
                CheckCollButtons();
            }
        }).AddTo(this);
    }

    /// <summary>
    /// Initialize collections - sort them by claimable first.
    /// </summary>
    private void InitCollections()
    {
        // Two passes over the same storage keep the stored order within each group. For example,
        // storage [A, B, C] where only C is claimable gives [C, A, B].
        collections = new List<string>();
        foreach (var collection in MainRoot.Instance.mainModel.collectionStorage)
        {
            if (CollectionClaimable(collection))
            {
                collections.Add(collection);
            }
        }

        foreach (var collection in MainRoot.Instance.mainModel.collectionStorage)
        {
            if (!CollectionClaimable(collection))
            {
                collections.Add(collection);
            }
        }
        
        // Claimed ids are appended without checking claimability, so they always come last.
        collections.AddRange(MainRoot.Instance.mainModel.collectionClaimed);
        
        // Each rebuild also republishes the claimable count.
        CheckForClaimableCollections();
    }

    private void InstantiateColllectionFrame(Collection collection, bool isClaimed)
    {
        // Any rareness other than "common" gets the rare prefab.
        if (collection.rareness == "common")
        {
            GameObject prefab = Instantiate(collectionPrefabCommon, collectionsParent.transform);
            StorageCollectionListItem collPrefab = prefab.GetComponent<StorageCollectionListItem>();
            collPrefab.Initialize(collection, isClaimed);
            collPrefab.Check();
            prefab.name = collection.name;
        }
        else
        {
            GameObject prefab = Instantiate(collectionPrefabRare, collectionsParent.transform);
            StorageCollectionListItem collPrefab = prefab.GetComponent<StorageCollectionListItem>();
            collPrefab.Initialize(collection, isClaimed);
            collPrefab.Check();
            prefab.name = collection.name;
        }
        
    }

    /// <summary>
    /// Instantiate collection list prefabs of page items.
    /// </summary>
    private void RenderPageItems()
    {
        // Unity's Destroy takes effect at the end of the frame, so the old items disappear after
        // this call has added the new ones.
        foreach (Transform child in collectionsParent.transform)
        {
            Destroy(child.gameObject);
        }

        // The upper bound is min(Count, currentPage*4). With 10 ids, page 3 renders indices 8 and
        // 9.
        for (int i = (currentPage - 1) * 4; i < (collections.Count < currentPage * 4 ? collections.Count : currentPage * 4); i++)
        {
            Collection collection = ServiceXml.Instance.GetCollectionById(collections[i]);
            if (MainRoot.Instance.mainModel.collectionClaimed.Contains(collections[i]))
            {
                InstantiateColllectionFrame(collection, true);
            }
            else
            {
                InstantiateColllectionFrame(collection, false);
            }
        }

        // The total page count is Count/4 rounded up. For example, 10 ids give "3 of 3".
        txtCollPage.text = currentPage + " of " + (collections.Count / 4 + (collections.Count % 4 > 0 ? 1 : 0));
    }
    
    /// <summary>
    /// On button click increase page number by 1. Show items for that page.
    /// </summary>
    private void NextCollPage()
    {
        AkSoundEngine.PostEvent("ArrowButton", gameObject);
        currentPage++;
        RenderPageItems();
        CheckCollButtons();
    }

    /// <summary>
    /// On button click decrease page number by 1. Show items for that page.
    /// </summary>
    private void PreviousCollPage()
    {
        AkSoundEngine.PostEvent("ArrowButton", gameObject);
        currentPage--;
        RenderPageItems();
        CheckCollButtons();
    }

    private void LastCollPage()
    {
        AkSoundEngine.PostEvent("ArrowButton", gameObject);
        // Integer division gives the last page. With 8 ids it is (7/4)+1 = 2, and with 9 it is
        // (8/4)+1 = 3. C# division truncates toward zero, so 0 ids give (-1/4)+1 = 1.
        currentPage = ((collections.Count - 1) / 4) + 1;
        RenderPageItems();
        CheckCollButtons();
    }

    private void FirstCollPage()
    {
        AkSoundEngine.PostEvent("ArrowButton", gameObject);
        currentPage = 1;
        RenderPageItems();
        CheckCollButtons();
    }

    /// <summary>
    /// Disable next and previous buttons if there are no more pages.
    /// </summary>
    private void CheckCollButtons()
    {
        // This uses the same last-page formula as LastCollPage. With four or fewer ids, page 1 is
        // both first and last, so all four buttons are disabled.
        if (currentPage == ((collections.Count - 1) / 4) + 1)
        {
            btnCollNext.interactable = false;
            btnCollLast.interactable = false;
        }
        else
        {
            btnCollNext.interactable = true;
            btnCollLast.interactable = true;
        }

        if (currentPage == 1)
        {
            btnCollPrevious.interactable = false;
            btnCollFirst.interactable = false;
        }
        else
        {
            btnCollPrevious.interactable = true;
            btnCollFirst.interactable = true;
        }
    }

    /// <summary>
    /// Publish message for claiming collection, initialize collections, render page items, check buttons.
    /// </summary>
    /// <param name="col">Claimed collection.</param>
    private void CollectionClaimed(Collection col)
    {
        AkSoundEngine.PostEvent("Claim", gameObject);
        // Counts how many of the collection's items are held in itemStorage.
        List<Item> items = ServiceXml.Instance.GetItemsByCollectionId(col.id);
        int count = 0;
        for(int i=0; i< items.Count; i++)
        {
            if (MainRoot.Instance.mainModel.itemStorage.Contains(items[i].id))
            {
                count++;
            }
        }

        if (count == items.Count || MainRoot.Instance.mainModel.collectionClaimed.Contains(col.id))
        {
            // Publishes when every item of the collection is in itemStorage, or when the sender has
            // already claimed it (MainRoot.CollectionClaimed takes its items out of itemStorage).
            // Otherwise only the sound plays and the list is refreshed.
            MessageBroker.Default.Publish(MessageBase.Create(this, 1079, col));
            storagePanel.SetActive(false);
            
        }

        // The list is rebuilt without resetting currentPage, so the view stays on the current
        // page.
        InitCollections();
        CheckCollButtons();
        RenderPageItems();
    }
    
    /// <summary>
    /// Backend method.
    /// Check how many collections can be claimed.
    /// </summary>
    private void CheckForClaimableCollections()
    {
        // The count goes to the storage's collections badge (PresenterStorageNew).
        int count = 0;
        // Applies the same all-items-held test as CollectionClaimable, but only to collections
        // still in storage. Claimed ones are not counted.
        foreach (var collection in MainRoot.Instance.mainModel.collectionStorage)
        {
            bool isClaimable = true;
            List<Item> items = ServiceXml.Instance.GetItemsByCollectionId(collection);
            foreach (var item in items)
            {
                if (!MainRoot.Instance.mainModel.itemStorage.Contains(item.id))
                {
                    isClaimable = false;
                }
            }

            if (isClaimable)
            {
                count++;
            }
        }
        // Sends message 1071 carrying the claimable count.
        MessageBroker.Default.Publish(MessageBase.Create(this, 1071, count));
    }
    
    /// <summary>
    /// Returns true only when every item id of the collection is in itemStorage. A collection with
    /// no items counts as claimable. The loop does not stop early once an item is found missing.
    /// </summary>
    private bool CollectionClaimable(string collectionId)
    {
        bool isClaimable = true;
        List<Item> items = ServiceXml.Instance.GetItemsByCollectionId(collectionId);
        foreach (var item in items)
        {
            if (!MainRoot.Instance.mainModel.itemStorage.Contains(item.id))
            {
                isClaimable = false;
            }
        }

        return isClaimable;
    }
}

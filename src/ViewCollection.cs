/*
 * Fills one collection card with a name, up to four item slots and a state badge. Every sprite is
 * looked up by name in the sprites list, built from a rareness word ("Common" or "Rare") plus a
 * suffix. Set picks the badge from three things: whether the collection is in storage, whether
 * mainModel.collectionClaimed lists it, and how many of its items itemStorage holds. SetClaimed
 * draws every item as owned and always plays the unlock animation. Both methods reset the badge's
 * Animator and transform first, so a reused card drops the pose of an earlier state.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ViewCollection : MonoBehaviour
{
    public  TextMeshProUGUI     txtCollectionName;
    public  List<ViewItemCollection>   itemCollectionList;
    public  Image               collectionState;
    public List<Sprite> sprites;
    
    /// <summary>
    /// isInStorage and the claimed list decide the badge. mainItem chooses which slot gets the
    /// highlight frame and whether the lock animation plays.
    /// </summary>
    public void Set(Collection collection , bool isInStorage, string mainItem)
    {
        List<Item> items = ServiceXml.Instance.GetItemsByCollectionId(collection.id);
        
        txtCollectionName.text = collection.name.ToUpperLetterSpace();


        string rareness;
        
        // Any rareness other than "common" counts as rare, so sprite names only ever use "Common"
        // or "Rare".
        if (collection.rareness == "common")
        {
            rareness = "Common";
        }
        else
        {
            rareness = "Rare";
        }

        // The second child holds the list background. Find returns null when no sprite has the
        // built name.
        transform.GetChild(1).GetComponent<Image>().sprite = sprites.Find(q => q.name == "CollectionList" + rareness);

        int countOwned = 0;
        
        // There are always four slots. Items past the fourth are not shown and unused slots are
        // hidden, so itemCollectionList needs at least four entries.
        for (int i = 0; i < 4; i++)
        {
            if (i < items.Count)
            {
                bool isInItemStorage = MainRoot.Instance.mainModel.itemStorage.Contains(items[i].id);
                itemCollectionList[i].gameObject.SetActive(true);
                itemCollectionList[i].SetEnabled(items[i].id == mainItem, isInItemStorage);
                // Shows the number of copies of this id in itemStorage; an id stored three times
                // shows "X3".
                itemCollectionList[i].count.text = $"X{MainRoot.Instance.mainModel.itemStorage.FindAll(q => q == items[i].id).Count.ToString()}";
                itemCollectionList[i].preview.sprite =  ServiceSprites.Instance.GetPreview(items[i].preview);
                itemCollectionList[i].transform.GetComponent<Image>().sprite = sprites.Find(q => q.name == ("Collection" + rareness + "ItemBackground"));
                if (isInItemStorage)
                {
                    // countOwned counts owned slots, not copies, and is compared with items.Count
                    // below.
                    countOwned += 1;
                }
            }
            else
            {
                itemCollectionList[i].gameObject.SetActive(false);
            }
        }

        // The Animator is disabled and the position, scale and rotation are set to fixed values,
        // so a pose left by an earlier lock animation is cleared.
        collectionState.transform.GetComponent<Animator>().enabled = false;
        collectionState.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-122.9f, -10f);
        collectionState.transform.localScale = Vector3.one;
        collectionState.transform.localRotation = Quaternion.identity;
        
        // The four checks cover every case. Not in storage gives Missing, in storage with all
        // items gives Unlocked, and in storage with some items gives Locked. Claimed comes last
        // and overrides the rest.
        if (!isInStorage  && !MainRoot.Instance.mainModel.collectionClaimed.Contains(collection.id))
        {
            collectionState.sprite = sprites.Find(q => q.name == ("Collection" + rareness + "Missing"));
        }
        
        if (isInStorage  && !MainRoot.Instance.mainModel.collectionClaimed.Contains(collection.id) && countOwned == items.Count)
        {
            collectionState.sprite = sprites.Find(q => q.name == ("Collection" + rareness + "Unlocked"));
            // The lock animation plays only when exactly one copy of mainItem is stored; with two
            // copies the Unlocked sprite stays still.
            if (MainRoot.Instance.mainModel.itemStorage.FindAll(q => q == mainItem).Count == 1)
            {
                collectionState.transform.GetComponent<Animator>().enabled = true;
                collectionState.transform.GetComponent<Animator>().Play("Lock" + rareness);
            }
        }
        
        if (isInStorage && !MainRoot.Instance.mainModel.collectionClaimed.Contains(collection.id) && countOwned < items.Count)
        {
            collectionState.sprite = sprites.Find(q => q.name == ("Collection" + rareness + "Locked"));
        }
        
        if (MainRoot.Instance.mainModel.collectionClaimed.Contains(collection.id))
        {
            collectionState.sprite = sprites.Find(q => q.name == ("Collection" + rareness + "Claimed"));
        }
    }

    /// <summary>
    /// Draws every slot as owned with no highlight frame. It ignores itemStorage ownership and the
    /// claimed list, always showing Unlocked and playing the lock animation.
    /// </summary>
    public void SetClaimed(Collection collection)
    {
        List<Item> items = ServiceXml.Instance.GetItemsByCollectionId(collection.id);
        
        txtCollectionName.text = collection.name.ToUpperLetterSpace();

        string rareness = collection.rareness == "common" ? "Common" : "Rare";
        
        transform.GetChild(1).GetComponent<Image>().sprite = sprites.Find(q => q.name == "CollectionList" + rareness);

        for (int i = 0; i < 4; i++)
        {
            if (i < items.Count)
            {
                itemCollectionList[i].gameObject.SetActive(true);
                itemCollectionList[i].SetEnabled(false, true);
                itemCollectionList[i].count.text = $"X{MainRoot.Instance.mainModel.itemStorage.FindAll(q => q == items[i].id).Count.ToString()}";
                itemCollectionList[i].preview.sprite =  ServiceSprites.Instance.GetPreview(items[i].preview);
                itemCollectionList[i].transform.GetComponent<Image>().sprite = sprites.Find(q => q.name == ("Collection" + rareness + "ItemBackground"));
            }
            else
            {
                itemCollectionList[i].gameObject.SetActive(false);
            }
        }

        collectionState.transform.GetComponent<Animator>().enabled = false;
        collectionState.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-122.9f, -10f);
        collectionState.transform.localScale = Vector3.one;
        collectionState.transform.localRotation = Quaternion.identity;
        
            collectionState.sprite = sprites.Find(q => q.name == ("Collection" + rareness + "Unlocked"));
            collectionState.transform.GetComponent<Animator>().enabled = true;
            collectionState.transform.GetComponent<Animator>().Play("Lock" + rareness);
    }
}

using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class StorageCollectionListItem : MonoBehaviour
{
	public TextMeshProUGUI nameTXT;
	public GameObject claimSign;
	public GameObject notification;
	public ItemView[] items;

	public Collection collection;
	[HideInInspector]
	public bool claimed;

	/// <summary>
	/// Fills at most four item slots. Slots beyond the collection's item count are left as they
	/// were, so their previous sprite and visibility stay.
	/// </summary>
	public void Initialize(Collection collection, bool claimed)
	{
		this.collection = collection;
		var _items = ServiceXml.Instance.GetItemsByCollectionId(collection.id);

		nameTXT.text = collection.name.ToUpperLetterSpace();
		nameTXT.name = collection.id;
		this.claimed = claimed;

		for (int i = 0; i < 4; i++)
		{
			if (i < _items.Count)
			{
				// Counts duplicates: itemStorage holds one entry per copy owned, so three copies
				// of an item give "x3".
				var c = MainRoot.Instance.mainModel.itemStorage.FindAll((q) => { return q == _items[i].id; }).Count;
				items[i].preview.sprite = ServiceSprites.Instance.GetPreview(_items[i].preview);
				// An unowned item is shown at 35% opacity. Elsewhere an owned item is detected by
				// an exact white colour, so the two tints must stay distinct.
				if (c == 0)
                {
                    items[i].preview.color = new Color(1, 1, 1, 0.35f);
                }
                else
                {
                    items[i].preview.color = Color.white;
                }

                items[i].preview.gameObject.SetActive(true);
				items[i].counter.text = c > 0 ? "x" + c : string.Empty;
			}
		}

		if (claimed)
		{
			Claim();
		}
	}

	/// <summary>
	/// Returns at once when already claimed. Otherwise the flag ends true only if every slot's
	/// preview is exactly white, meaning every item is owned, and then the frame shows as claimed.
	/// </summary>
	public void Check()
	{
		if (claimed) return;
		bool flag = true;
		foreach (var q in items)
		{
			flag &= q.preview.color.Equals(Color.white);
		}
		if (flag)
		{
			Claim();
		}
	}

	private void Claim()
	{
		claimed = true;
		claimSign.SetActive(true);
	}
}

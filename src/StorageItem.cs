/*
 * Plain holders of inspector-set UI references: StorageItem for a storage cell with its Item and
 * count, and serializable ItemView for a slot embedded in another component.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StorageItem : MonoBehaviour
{
	public GameObject self;
	public GameObject rare;
	public TextMeshProUGUI counter;
	public TextMeshProUGUI name;
	public Image preview;
	public Button button;
	public Item item;
	public int count;
	public GameObject selected;
}

[System.Serializable]
public class ItemView
{
	public GameObject self;
	public TextMeshProUGUI counter;
	public TextMeshProUGUI name;
	public Image preview;
	public Button button;
}

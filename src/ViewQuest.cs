/*
 * Holds the image and text references for one quest entry, plus its quest key, hidden from the
 * Inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ViewQuest : MonoBehaviour {

    public Image iconPanel;
    public TextMeshProUGUI description;
    public TextMeshProUGUI stepsPanel;
    public Image stick;
    public Image border;

    [HideInInspector]
    public string valueName;
}

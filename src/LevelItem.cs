using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the level info list: the level's number and badge, and up to three reward icons.
/// </summary>
public class LevelItem : MonoBehaviour
{
    public TextMeshProUGUI levelTxt;
    public Image level;
    public Image item1;
    public Image item2;
    public Image item3;
}

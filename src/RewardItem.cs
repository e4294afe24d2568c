/*
 * Holds inspector-set references for one reward entry: its widgets, rare marker, progress fill and
 * the Reward it shows.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RewardItem : MonoBehaviour
{
    public EventTrigger trigger;
    public GameObject rare;
    public Image preview;
    public Button button;
    public Button deleteButton;
    public GameObject notification;
    public Image fill;
    public Reward reward;
}

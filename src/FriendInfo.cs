using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the friends list: the friend's name, level and avatar, the visit button, and the
/// item the friend asks for with the button that sends it.
/// </summary>
public class FriendInfo : MonoBehaviour
{
    public TextMeshProUGUI nameBox;
    public TextMeshProUGUI levelBox;
    public Image fbAvatar;
    public Image defaultAvatar;
    public Button visitFriendButton;
    public Image noRequestImage;
    public Image nonAvailableRequest;
    public Image desiringItem;
    public Image giftIcon;
    public Button sendItemButton;
    public Animator sendItemAnimator;
}

/*
 * One item slot: a frame marks the current item, and unowned previews drop to 35% alpha.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ViewItemCollection : MonoBehaviour
{
  public   GameObject      frame;
 public    Image           preview;
  public    TextMeshProUGUI count;

  public void SetEnabled(bool isCurrent, bool isInStorage)
  {
    frame.SetActive(isCurrent);
    preview.color = isInStorage ? Color.white : new Color(1f,1f,1f,.35f);
  }

}

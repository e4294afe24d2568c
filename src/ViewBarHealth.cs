/*
 * Sets a health label and uses DOTween to move six bar images toward the same fill amount plus a
 * fixed offset. There are three layers on each side: frame, underlay and base.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ViewBarHealth : MonoBehaviour
{
    public TextMeshProUGUI   txtBarHealth;

    public Image imgBarHealthFrameLeft;
    public Image   imgBarHealthUnderlayLeft;
    public Image   imgBarHealthBaseLeft;

    public Image imgBarHealthFrameRight;
    public Image   imgBarHealthUnderRight;
    public Image   imgBarHealthBaseRight;

    /// <summary>
    /// These offsets are added to the target fill. With fillAmount 0.5, the frame tweens to 0.7 and
    /// the underlay and base to 0.65.
    /// </summary>
    private float underlayer = .15f;
    private float frame = .2f;

    public void RenderBarHealth(string text, float fillAmount)
    {
        txtBarHealth.text                           =       text;
        // Each layer has its own duration: the base takes 0.1s, the underlay 0.2s and the frame
        // 0.4s, so the layers arrive one after another.
        imgBarHealthFrameLeft.DOFillAmount(fillAmount + frame , .4f);
        imgBarHealthUnderlayLeft.DOFillAmount(fillAmount + underlayer , .2f);
        imgBarHealthBaseLeft.DOFillAmount(fillAmount + underlayer , .1f);

        imgBarHealthFrameRight.DOFillAmount(fillAmount + frame , .4f);
        imgBarHealthUnderRight.DOFillAmount(fillAmount + underlayer , .2f);
        imgBarHealthBaseRight.DOFillAmount(fillAmount + underlayer , .1f);
    }
}

/*
 * Shows a helper only while its level is above zero, and switches its animator between the work,
 * triumph and rest states.
 */
using UnityEngine;

public class Helper : MonoBehaviour
{
    public Animator animator;
    public string hisName;
    public int level;

    public int damage;

    public void UpdateData(HelperData data)
    {
        level = data.level;
        gameObject.SetActive(level > 0);
        damage = data.damage;
    }

    public void DamageBox(float boxHealth)
    {
        if (animator != null)
        {
            // Box health above zero plays work; health of zero or below plays triumph.
            animator.PlayInFixedTime(boxHealth > 0 ? "work" : "triumph");
        }
    }

    public void Rest()
    {
        if (animator != null)
        {
            animator.PlayInFixedTime("rest");
        }
    }
}

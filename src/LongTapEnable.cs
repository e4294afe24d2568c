/*
 * Exposes a public method that deactivates the object it sits on.
 */
using UnityEngine;

public class LongTapEnable : MonoBehaviour
{
    public void SetDisableAnimatorLongTap()
    {
        gameObject.SetActive(false);
    }
}

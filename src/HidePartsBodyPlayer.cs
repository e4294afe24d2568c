/*
 * Hides every listed body part while this component is enabled and shows them all again when it is
 * disabled, so the parts track its enabled state.
 */
using System.Collections.Generic;
using UnityEngine;

public class HidePartsBodyPlayer : MonoBehaviour
{
    #region Class variable
    // Parts body to hide when player wear outer wear
    [SerializeField] private List<GameObject> hideParts;
    #endregion Class variable
    void OnEnable()
    {
        foreach (var part in hideParts)
        {
            part.SetActive(false);
        }
    }
    void OnDisable()
    {
        foreach (var part in hideParts)
        {
            part.SetActive(true);
        }
    }
}

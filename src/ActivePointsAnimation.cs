using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows or hides every object in listPoint together with this component.
/// </summary>
public class ActivePointsAnimation : MonoBehaviour
{
    /// <summary>
    /// The list is private and filled nowhere here, so as written both loops run over nothing.
    /// </summary>
    private List<GameObject> listPoint = new List<GameObject>();
    
    private void OnEnable()
    {
        foreach (GameObject g in listPoint)
        {
            g.SetActive(true);
        }
    }

    private void OnDisable()
    {

        foreach (GameObject g in listPoint)
        {
            g.SetActive(false);
        }
    }
}

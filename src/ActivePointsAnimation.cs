using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows or hides every object in listPoint together with this component.
/// </summary>
public class ActivePointsAnimation : MonoBehaviour
{
    /// <summary>
    /// The list is private and filled in the Inspector; both loops run over its objects.
    /// </summary>
    [SerializeField]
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

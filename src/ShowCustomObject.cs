/*
 * Mirrors this component's enabled state onto another object, showing it on enable and hiding it
 * on disable.
 */
using UnityEngine;

public class ShowCustomObject : MonoBehaviour
{
    [SerializeField]
    private GameObject customObject;
    [SerializeField]
    private int level;

    private void OnEnable()
    {
        customObject.SetActive(true);
    }

    private void OnDisable()
    {
        customObject.SetActive(false);
    }
}

/*
 * Keeps one persistent instance holding a VIDE_Assign reference, and from Awake starts a coroutine
 * that waits three seconds before calling VIDE_Data.LoadDialogues.
 */
using UnityEngine;
using System.Collections;

public class ServiceVIDE : MonoBehaviour
{
    public static ServiceVIDE Instance { get; private set; }

    public VIDE_Assign assign;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        StartCoroutine(Load());
    }

    private IEnumerator Load()
    {
        yield return new WaitForSeconds(3f);
        VIDE_Data.LoadDialogues();
    }
}

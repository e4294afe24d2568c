using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnboxingCustomizer : MonoBehaviour
{
    public List<GameObject> unboxingDecorView = new List<GameObject>();

    [HideInInspector]
    public Dictionary<string,bool> unboxingDecor = new Dictionary<string, bool>();

    public void OnEnable()
    {
        StartCoroutine(Init());
    }

    /// <summary>
    /// Fills the unlocked state of each decoration view from the saved model, keyed by the
    /// GameObject name.
    /// </summary>
    public IEnumerator Init()
    {
        MainModel model = MainRoot.Instance.mainModel;
        // The wait checks the current root value and not a captured local, and the model is read
        // again once it has been assigned.
        yield return new WaitWhile(() => MainRoot.Instance.mainModel == null);
        model = MainRoot.Instance.mainModel;
        foreach (GameObject decor in unboxingDecorView)
        {
            // Uses the indexer and not Add, so re-enabling overwrites entries without throwing on
            // duplicate names.
            unboxingDecor[decor.name] = model.unboxingDecor.Contains(decor.name);
        }

    }

    public static void ActivateDecor(string name)
    {
        MainModel model = MainRoot.Instance.mainModel;
        // Skips names already present, so each decoration is stored at most once.
        if (!model.unboxingDecor.Contains(name))
        {
            model.unboxingDecor.Add(name);
        }
    }
}

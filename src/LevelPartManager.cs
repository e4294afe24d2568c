/*
 * Pools level parts. After the first frame ends, it makes one inactive copy of each prefab under
 * this object, then hands copies out by name and takes them back. Each prefab gets exactly one
 * copy, so a name can only be handed out again after its copy has been released.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelPartManager : MonoBehaviour
{
    public List<GameObject> prefabs;

    public List<GameObject> pool;

    private void Start()
    {
        StartCoroutine(InitializePool());
    }

    private IEnumerator InitializePool()
    {
        // The pool stays empty until the end of the first frame.
        yield return new WaitForEndOfFrame();

        for (int i = 0; i < prefabs.Count; ++i)
        {
            GameObject go = Instantiate(prefabs[i]);
            go.transform.SetParent(transform);
            go.transform.localPosition = Vector3.zero;
            // The copy takes the prefab's exact name, without Unity's "(Clone)" suffix, because
            // GetObject matches on that name.
            go.name = prefabs[i].name;
            go.SetActive(false);
            pool.Add(go);
            go = null;
        }
    }

    public GameObject GetObject(string prefabName)
    {
        // Takes the first pooled object with this name, activates it and removes it from the pool.
        // The caller keeps it until it is passed to ReleaseObject.
        GameObject go = pool.Find(delegate(GameObject q)
        {
            return q.name == prefabName;
        });
        go.SetActive(true);
        pool.Remove(go);
        return go;
    }

    public void ReleaseObject(GameObject goTemp)
    {
        goTemp.transform.SetParent(transform);
        goTemp.transform.localPosition = Vector3.zero;
        
        // Expects the part to have at least four children. Every child of the fourth one is
        // switched back on, so anything disabled during play shows again when the part is reused.
        Transform transformTemp = goTemp.transform.GetChild(3);
        for (int i = 0; i < transformTemp.childCount; ++i)
        {
            transformTemp.GetChild(i).gameObject.SetActive(true);
        }
        goTemp.SetActive(false);
        pool.Add(goTemp);
    }
}

// Stand-in for the infinite scroll list asset (InfiniteScroll, a ScrollRect helper), a plain one:
// nothing is drawn or scrolled and every row is live. InitData(count) instantiates Prefab once per
// row under the list and asks FillItem(index, row) to fill each; RefreshContent removes the rows
// (so none stays bound to old data). PullLoad is raised by a pull at an edge, which only a host or
// test can make here: scroll.PullLoad?.Invoke(direction).
using System;
using System.Collections.Generic;
using UnityEngine;

public class InfiniteScroll : MonoBehaviour
{
    public enum Direction
    {
        Top
    }

    public GameObject Prefab;

    private readonly List<GameObject> rows = new List<GameObject>();

    public event Action<int, GameObject> FillItem;
    public Action<Direction> PullLoad;

    public void InitData(int count)
    {
        RefreshContent();
        for (int i = 0; i < count; i++)
        {
            GameObject row = Instantiate(Prefab, transform);
            row.SetActive(true);
            rows.Add(row);
            FillItem?.Invoke(i, row);
        }
    }

    public void RefreshContent()
    {
        foreach (GameObject row in rows) Destroy(row);
        rows.Clear();
    }
}

/*
 * Spawns floating damage numbers at a random spawn point and tweens them upward with DOTween.
 * Regular and critical labels are pooled in queues, which Start fills with ten of each parked at a
 * fixed local offset. Each spawn reuses a parked label, or instantiates one when its queue is
 * empty, and the tween's completion parks the label and queues it again. Dynamite, jackhammer and
 * hammer labels are created on each call and destroyed when their rise ends. PoolEverything
 * returns all pooled-type labels at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class FlyingDamageSpawner : MonoBehaviour
{
    [SerializeField] private float height;
    [SerializeField] private List<Transform> spawnPoints;
    [SerializeField] private Transform hitsParent;
    [SerializeField] private Transform criticalHitsParent;

    [SerializeField] private GameObject regularHitsPrefab;
    /// <summary>
    /// Holds labels that are free for reuse. A label that is mid-rise is not in the queue until its
    /// tween completes or PoolEverything runs.
    /// </summary>
    private Queue<GameObject> regularHitsPooled;

    [SerializeField] private GameObject criticalHitsPrefab;
    private Queue<GameObject> criticalHitsPooled;

    [SerializeField] private GameObject dynamitePrefab;
    [SerializeField] private GameObject jackHammerPrefab;
    [SerializeField] private GameObject hammerPrefab;

    /// <summary>
    /// Parking spot, in the parent's local space, for labels that are not rising.
    /// </summary>
    private Vector3 initialPosition = new Vector3(0.0f, -25.0f, 0.0f);

    private void Start()
    {
        regularHitsPooled = new Queue<GameObject>();
        criticalHitsPooled = new Queue<GameObject>();
        InitializePool();
    }

    public void SpawnNumber(int number)
    {
        GameObject curr;
        if (regularHitsPooled.Count > 0)
        {
            curr = regularHitsPooled.Dequeue();
        }
        else
        {
            // Creating a label here grows the pool, so once labels are returned the queue can hold
            // more than the ten made at start.
            curr = Instantiate(regularHitsPrefab, Vector3.zero, Quaternion.Euler(150f * Vector3.up), hitsParent);
        }
        // Random.Range with int arguments excludes the upper bound, so the index runs from 0 to
        // Count - 1; spawnPoints must not be empty.
        curr.transform.position = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Count)].position;
        // Only local Y is tweened, so the label keeps the spawn point's X and Z in hitsParent's
        // space and rises to height over 0.5 s.
        curr.transform.DOLocalMoveY(height, 0.5f).OnComplete(() =>
        {
            curr.transform.localPosition = initialPosition;
            regularHitsPooled.Enqueue(curr);
        });
        curr.GetComponent<TextMeshPro>().text = number.ToString();
    }

    public void SpawnNumberCriticalHit(int number)
    {
        GameObject curr;
        if (criticalHitsPooled.Count > 0)
        {
            curr = criticalHitsPooled.Dequeue();
        }
        else
        {
            curr = Instantiate(criticalHitsPrefab, Vector3.zero, Quaternion.Euler(150f * Vector3.up), criticalHitsParent);
        }
        
        curr.transform.position = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Count)].position;
        // Same flow as SpawnNumber, but with the critical queue and parent.
        curr.transform.DOLocalMoveY(height, 0.5f).OnComplete(() =>
        {
            curr.transform.localPosition = initialPosition;
            criticalHitsPooled.Enqueue(curr);
        });
        curr.GetComponent<TextMeshPro>().text = number.ToString();
    }

    public void SpawnDynamiteDamage(int number)
    {
        // Instantiate treats this position as world space, so the label starts at the world origin
        // while parented to the chosen spawn point. Only its local Y is then tweened to height,
        // and the object is destroyed rather than pooled when the 0.5 s rise ends.
        GameObject spawned = Instantiate(dynamitePrefab, Vector3.zero, Quaternion.Euler(150f * Vector3.up),
            spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Count)]);
        spawned.transform.DOLocalMoveY(height, 0.5f).OnComplete(() =>
        {
            Destroy(spawned);
        });
        spawned.GetComponent<TextMeshPro>().text = number.ToString();
    }
    
    public void SpawnJackHammerDamage(int number)
    {
        GameObject spawned = Instantiate(jackHammerPrefab, Vector3.zero, Quaternion.Euler(150f * Vector3.up),
            spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Count)]);
        spawned.transform.DOLocalMoveY(height, 0.5f).OnComplete(() =>
        {
            Destroy(spawned);
        });
        spawned.GetComponent<TextMeshPro>().text = number.ToString();
    }

    public void SpawnHammerDamage(int number)
    {
        GameObject spawned = Instantiate(hammerPrefab, Vector3.zero, Quaternion.Euler(150f * Vector3.up),
            spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Count)]);
        spawned.transform.DOLocalMoveY(height, 0.5f).OnComplete(() =>
        {
            Destroy(spawned);
        });
        spawned.GetComponent<TextMeshPro>().text = number.ToString();
    }

    public void PoolEverything()
    {
        // Re-queues every child, including labels still mid-rise; their rise is killed first so its
        // OnComplete does not queue them again. The Contains check keeps a label from being queued
        // twice by this loop, and costs a scan of the queue per child.
        foreach (Transform t in hitsParent)
        {
            t.DOKill();
            t.localPosition = initialPosition;
            if (!regularHitsPooled.Contains(t.gameObject))
            {
                regularHitsPooled.Enqueue(t.gameObject);
            }
        }

        foreach (Transform t in criticalHitsParent)
        {
            t.DOKill();
            t.localPosition = initialPosition;
            if (!criticalHitsPooled.Contains(t.gameObject))
            {
                criticalHitsPooled.Enqueue(t.gameObject);
            }
        }
    }

    private void InitializePool()
    {
        // Ten labels of each kind are created up front and parked, so the first spawns do not need
        // to instantiate.
        for (int i = 0; i < 10; i++)
        {
            GameObject curr = Instantiate(regularHitsPrefab, Vector3.zero, Quaternion.Euler(150f * Vector3.up), hitsParent);
            regularHitsPooled.Enqueue(curr);
            curr.transform.localPosition = initialPosition;

            GameObject curr2 = Instantiate(criticalHitsPrefab, Vector3.zero, Quaternion.Euler(150f * Vector3.up), criticalHitsParent);
            criticalHitsPooled.Enqueue(curr2);
            curr2.transform.localPosition = initialPosition;
        }
    }
}

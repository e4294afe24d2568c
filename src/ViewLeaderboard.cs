/*
 * Leaderboard panel holder. It exposes a content transform and a row prefab, and shows or hides
 * its own game object.
 */
using UnityEngine;
using GameSparks.Api.Messages;
using GameSparks.Core;

public class ViewLeaderboard : MonoBehaviour
{

    public Transform content;
    public GameObject entityPrefab;

    public void SetActive(bool _state)
    {
        gameObject.SetActive(_state);
    }

}

/*
 * Fills an infinite-scroll list with leaderboard rows fetched through the GameSparks service and
 * tints the row whose user id matches the stored SparkUserID. Pulling the list reloads it, and a
 * successful score send also triggers a reload. Each request runs as a coroutine that waits while
 * the returned request object's state is unknown.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class PresenterLeaderboard : MonoBehaviour
{

	public ViewLeaderboard view;

	[SerializeField]
	private InfiniteScroll scroll;

	private List<BubbleUpLeaderboard> entryList;

	void Start()
	{
		// The scroll calls this for each item it shows, passing the row index. entryList must
		// already be set, and it is assigned just before InitData in the fetch coroutine.
		scroll.FillItem += (index, item) =>
		{
			item.transform.GetComponent<LeaderboardEntity>().SetName(entryList[index].GetUserName());
			item.transform.GetComponent<LeaderboardEntity>().SetScore(entryList[index].GetScore());

			if (PlayerPrefs.GetString("SparkUserID").Equals(entryList[index].GetUserID()))
			{
				item.transform.GetComponent<LeaderboardEntity>().SetPlayerColor();
			}
		};

		scroll.PullLoad += (obj) =>
		{
			Debug.Log("Refresh");
			RequestData();
		};

		RequestData();
	}


	public void SendScore(int _score)
	{
		StartCoroutine(SendLeaderboardScore(_score));
	}

	public void RequestData()
	{
		// Stops every coroutine on this component, including a pending score send, so only the
		// newest fetch keeps running.
		StopAllCoroutines();

		StartCoroutine(ReqestLeaderboardData());
	}

	private IEnumerator ReqestLeaderboardData()
	{
		var data = ServiceGameSparks.Instance.GetBubbleUpLeaderboard();
		// Polls each frame until the request leaves the unknown state. Any state other than
		// incomplite counts as success.
		yield return new WaitWhile(() => data.state == RequestState.unknown);
		if (data.state == RequestState.incomplite)
		{
			Debug.Log("Failure loading leaderboard data...");
			yield break;
		}

		Debug.Log("Filling leaderboard...");
		entryList = data.main;

		// Clears the existing content first, then sizes the list to the new row count.
		scroll.RefreshContent();
		scroll.InitData(entryList.Count);
	}

	private IEnumerator SendLeaderboardScore(int _score)
	{
		Debug.Log("Sending Score...");
		var response = ServiceGameSparks.Instance.SendBubbleUpScore(_score);

		yield return new WaitWhile(() => response.state == RequestState.unknown);
		if (response.state == RequestState.incomplite)
		{
			Debug.Log("Failure sending leaderboard score...");
			yield break;
		}
		else
		{
			// After a successful send, a fresh fetch runs so the new score appears in the list.
			RequestData();
		}
	}
}

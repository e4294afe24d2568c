/*
 * Holds one leaderboard row as it arrives from the leaderboard service: user id, score as text,
 * date, city, country, name and rank. Getters expose the name, the numeric score and the id that
 * the leaderboard list reads when it fills a row.
 */
using UnityEngine;

public class BubbleUpLeaderboard
{
	private string userId;
	private int rank;
	private object externalIds;

	private string SCORE_BUBBLEUP_ATTR;
	private string when;
	private string city;
	private string country;
	private string userName;

	public BubbleUpLeaderboard(string _userId, string _SCORE_BUBBLEUP_ATTR, string _when, string _city, string _country, string _userName, int _rank)
	{
		this.userId = _userId;
		this.SCORE_BUBBLEUP_ATTR = _SCORE_BUBBLEUP_ATTR;
		this.when = _when;
		this.city = _city;
		this.country = _country;
		this.userName = _userName;
		this.rank = _rank;
	}

	public string GetUserName()
	{
		return userName;
	}

	public int GetScore()
	{
		// The score is stored as a string and parsed on every call. int.Parse throws on null or
		// non-numeric text, so such a row fails when it is shown.
		return int.Parse(SCORE_BUBBLEUP_ATTR);
	}

	public string GetUserID()
	{
		return userId;
	}

}

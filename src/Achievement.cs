using System;

/// <summary>
/// Saved progress of one achievement id. level counts the levels reached (0 to 3), steps the
/// progress measured against the AchievementXML steps, levelsClaimed the reached levels already
/// paid out; isClaimed and claimedDate record the claim of the top level.
/// </summary>
[Serializable]
public class Achievement {

	public string id;

	public int level;

	public int steps;

	public bool[] levelsClaimed = new bool[3];

	public bool isClaimed;

	public string claimedDate;

	public Achievement(string id, int level, int steps) {
		this.id = id;
		this.level = level;
		this.steps = steps;
	}
}

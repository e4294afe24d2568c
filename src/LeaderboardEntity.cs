/*
 * Row widget for the scrolling leaderboard. It writes the name and score into TextMeshPro labels
 * and tints its image to mark the local player's row.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LeaderboardEntity : MonoBehaviour {

	[SerializeField]
	private TextMeshProUGUI txtName;
	[SerializeField]
	private TextMeshProUGUI txtScore;
	[SerializeField]
	private Image image;

	public void SetName(string name)
	{
		txtName.text = name;
	}

	public void SetScore(int score)
	{
		txtScore.text = score.ToString();
	}

	public void SetPlayerColor()
	{
		// Dark red, fully opaque.
		image.color = new Color32(139, 37, 37, 255);
	}

}

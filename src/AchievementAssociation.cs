using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Values are set only through the constructors and read through getters, since there are no
/// setters. The type has no parameterless constructor, so XmlSerializer cannot create it.
/// </summary>
public class AchievementAssociation
{
	#region Private variables
	/// <summary>
	/// The in game ID for an Association. Should match up
	/// with an id for an achievement in our Achievements xml
	/// </summary>
	private string inGameID;
	/// <summary>
	/// The level is basically which instance of something occurred
	/// Such as the first challenge you won? that's level 1 for the 
	/// challenge association
	/// </summary>
	private int level;
	/// <summary> 
	/// The ID that the associated achievement will be referred
	/// to in google play 
	/// </summary>
	private string googleID;
	/// <summary>
	/// True if this achievement is not incremental in google
	/// </summary>
	private bool isNonIncrementalInGoogle;
	#endregion

	#region Constructors
	/// <summary>
	/// Create an association
	/// </summary>
	/// <param name="_inGameID"> Associates with the id of an achivement in our xml</param>
	/// <param name="_level"> At what level is this achievement given</param>
	/// <param name="_googleID"> What unique ID does google use to identify the achievement</param>
	public AchievementAssociation( string _inGameID, int _level, string _googleID)
	{
		inGameID = _inGameID;
		level = _level;
		googleID = _googleID;
		// The three-argument form always marks the achievement as incremental in Google Play.
		isNonIncrementalInGoogle = false;
	}

	/// <summary>
	/// Pass true for achievements that Google Play treats as non-incremental.
	/// </summary>
	public AchievementAssociation(string _inGameID, int _level, string _googleID, bool _isNonIncrementalInGoogle)
	{
		inGameID = _inGameID;
		level = _level;
		googleID = _googleID;
		isNonIncrementalInGoogle = _isNonIncrementalInGoogle;
	}
	#endregion

	#region Public methods
	/// <summary>
	/// Returns the in game id
	/// </summary>
	public string GetInGameID()
	{
		return inGameID;
	}

	/// <summary>
	/// Returns the level for the achievement
	/// </summary>
	public int GetLevel()
	{
		return level;
	}

	/// <summary>
	/// Returns the google ID for the achievement
	/// </summary>
	public string GetGoogleID()
	{
		return googleID;
	}

	/// <summary>
	/// Returns true if the achievement is not incremental in
	/// google
	/// </summary>
	public bool GetNonIncrementalInGoogle()
	{
		return isNonIncrementalInGoogle;
	}
	#endregion
}

using System.Xml.Serialization;

/// <summary>
/// One player level (levels.xml): exp needed to leave it and the hard currency paid for the
/// day's quests at this level.
/// </summary>
[System.Serializable]
public class Level {

	[XmlAttribute] public int level;

	[XmlAttribute] public int exp;

	[XmlAttribute] public int questReward;

}

using System.Xml.Serialization;

/// <summary>
/// One level (0 to 2) of an achievement (achievements.xml): steps is the progress that
/// reaches it and hardCurrency what claiming it pays.
/// </summary>
[System.Serializable]
public class AchievementXML {

	[XmlAttribute] public string id;

	[XmlAttribute] public int level;

	[XmlAttribute] public string name;

	[XmlAttribute] public int steps;

	[XmlAttribute] public int hardCurrency;

}

using System.Xml.Serialization;

/// <summary>
/// One level of a helper (helpers.xml). Level 0 is not hired yet; price is the cost of
/// reaching this level and damage the box damage per second it adds.
/// </summary>
[System.Serializable]
public class HelperData {

	[XmlAttribute] public string id;

	[XmlAttribute] public string name;

	[XmlAttribute] public int level;

	[XmlAttribute] public int damage;

	[XmlAttribute] public int price;

	[XmlAttribute] public string preview;

}

using System.Xml.Serialization;

/// <summary>
/// One level of the tap upgrade (tapActive.xml, tapPassive.xml): the damage at this level
/// and the price of reaching it.
/// </summary>
[System.Serializable]
public class TapUpgrade {

	[XmlAttribute] public int level;

	[XmlAttribute] public float dmg;

	[XmlAttribute] public int price;

}

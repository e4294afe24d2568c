using System.Xml.Serialization;

/// <summary>
/// One level of a boost (boosts.xml): value multiplies tap damage for rage and the jackhammer, is
/// the dynamite damage and the hammer's damage step; duration is in seconds, and so is cooldown,
/// except for rage, whose cooldown is counted in taps.
/// </summary>
[System.Serializable]
public class Boost {

	[XmlAttribute] public string id;

	[XmlAttribute] public int level;

	[XmlAttribute] public float value;

	[XmlAttribute] public float duration;

	[XmlAttribute] public float cooldown;

	[XmlAttribute] public int price;

	[XmlAttribute] public string preview;

}

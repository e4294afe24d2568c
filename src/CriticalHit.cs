using System.Xml.Serialization;

/// <summary>
/// One level of the critical hit upgrade (criticalHits.xml): chance in percent and the
/// price of reaching this level.
/// </summary>
[System.Serializable]
public class CriticalHit {

	[XmlAttribute] public int level;

	[XmlAttribute] public float chance;

	[XmlAttribute] public int price;

}

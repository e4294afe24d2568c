using System.Xml.Serialization;

/// <summary>
/// One slot machine payout (combinations.xml): a symbol id for three of a kind, or
/// "barAny" / "cherryAny1"; value multiplies the bet.
/// </summary>
[System.Serializable]
public class Combination {

	[XmlAttribute] public string id;

	[XmlAttribute] public int value;

}

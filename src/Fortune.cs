using System.Xml.Serialization;

/// <summary>
/// One fortune row (fortunes.xml), looked up by player level.
/// </summary>
[System.Serializable]
public class Fortune {

	[XmlAttribute] public int level;

}

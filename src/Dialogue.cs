using System.Xml.Serialization;

/// <summary>
/// One girlfriend dialogue (dialogues.xml): id is the dialogue name, starting with the
/// girl's id; type is the love tier (low, medium, high); isDefault marks the ones played while
/// the dialogue cooldown runs.
/// </summary>
[System.Serializable]
public class Dialogue {

	[XmlAttribute] public string id;

	[XmlAttribute] public string type;

	[XmlAttribute] public bool isDefault;

}

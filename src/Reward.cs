using System.Xml.Serialization;

/// <summary>
/// Something placeable or wearable (rewards.xml): the prefab under ItemPrefabs, its preview
/// sprite, where it goes (location_name: floor, onplain, wall), the currency paid the first time it
/// is placed, and the X rotation of its preview. rareness is set at run time from its collection.
/// </summary>
[System.Serializable]
public class Reward {

	[XmlAttribute] public string id;

	[XmlAttribute] public string prefab;

	[XmlAttribute] public string preview;

	[XmlAttribute] public string location_name;

	[XmlAttribute] public int softreward;

	[XmlAttribute] public int hardreward;

	[XmlAttribute] public float rotation;

	[XmlAttribute] public string rareness;

}

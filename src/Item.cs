using System.Xml.Serialization;

/// <summary>
/// One collectible item (items.xml), dropped from boxes by weight within its collection. exp is
/// given when it is found and price is its recycle value. rareness is not in the file: it is
/// copied from the collection at run time. Serializable because MainModel keeps items in
/// queueRecycle.
/// </summary>
[System.Serializable]
public class Item {

	[XmlAttribute] public string id;

	[XmlAttribute] public string name;

	[XmlAttribute] public string collectionId;

	[XmlAttribute] public string prefab;

	[XmlAttribute] public string preview;

	[XmlAttribute] public int weight;

	[XmlAttribute] public int exp;

	[XmlAttribute] public int price;

	[XmlAttribute] public string rareness;

}

using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// One collection (collections.xml): the items whose collectionId is this id. It unlocks at
/// level; common ones go to storage on reaching that level, rare ones drop or are bought for
/// price. weight is its share among the collections of its rareness, exp is given on claim and
/// rewardId names the rewards it unlocks (for a girlfriend collection, the girl first).
/// </summary>
[System.Serializable]
public class Collection {

	[XmlAttribute] public string id;

	[XmlAttribute] public string name;

	[XmlAttribute] public int level;

	[XmlAttribute] public string rareness;

	[XmlAttribute] public int weight;

	[XmlAttribute] public int exp;

	[XmlAttribute] public int price;

	[XmlElement("rewardId")] public List<string> rewardId = new List<string>();

}

using System.Xml.Serialization;

/// <summary>
/// A box sold in the store (storeBoxes.xml) by type (1 copper, 2 platinum, 3 gold): its
/// hard currency price, how many items it holds, how many of them are rare and the coins it
/// pays, each range with both ends included.
/// </summary>
[System.Serializable]
public class StoreBox {

	[XmlAttribute] public int level;

	[XmlAttribute] public int type;

	[XmlAttribute] public int price;

	[XmlAttribute] public int itemAmount;

	[XmlAttribute] public int RareMin;

	[XmlAttribute] public int RareMax;

	[XmlAttribute] public int SoftMin;

	[XmlAttribute] public int SoftMax;

}

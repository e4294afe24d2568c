using System.Xml.Serialization;

/// <summary>
/// One box type at one player level (boxes.xml). weight is its share among the boxes of that
/// level; health is the damage it takes to open; itemsCount items drop, each rare with rareChance
/// (0 to 1); opening pays minCurrency up to maxCurrency coins, the maximum excluded.
/// </summary>
[System.Serializable]
public class Box {

	[XmlAttribute] public int level;

	[XmlAttribute] public string type;

	[XmlAttribute] public int weight;

	[XmlAttribute] public float health;

	[XmlAttribute] public int itemsCount;

	[XmlAttribute] public float rareChance;

	[XmlAttribute] public int minCurrency;

	[XmlAttribute] public int maxCurrency;

}

/*
 * Turns the payouts XML text into Combination objects, read from combination elements nested in a
 * combinations element.
 */
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;

public class CombinationContainer {

	[XmlArray("combinations")]
	[XmlArrayItem("combination")]
	public List<Combination> combinations = new List<Combination>();

	public static CombinationContainer LoadFromText(string text) {
		var serializer = new XmlSerializer(typeof(CombinationContainer));
		// Malformed XML makes Deserialize throw rather than return null.
		return serializer.Deserialize(new StringReader(text)) as CombinationContainer;
	}
}

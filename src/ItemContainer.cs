/*
 * Keeps a list of Item entries and converts it to and from XML. Save writes the list to a file
 * under Resources/TextAssets and logs the path, and LoadFromText rebuilds a container from text.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class ItemContainer {

	private const string FILE_EXTENTION = ".xml";

	private const string PATH = "Resources/TextAssets/";

	[XmlArray("items")]
	[XmlArrayItem("item")]
	public List<Item> items = new List<Item>();

	public void Save(string fileName) {
		var serializer = new XmlSerializer(typeof(ItemContainer));
		using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create)) {
			serializer.Serialize(stream, this);
		}

		// The logged path is rebuilt with the same expression as the one used to open the stream.
		Debug.Log("Saved as: " + Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION));
	}

	public static ItemContainer LoadFromText(string text) {
		var serializer = new XmlSerializer(typeof(ItemContainer));
		return serializer.Deserialize(new StringReader(text)) as ItemContainer;
	}
}

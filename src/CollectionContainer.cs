/*
 * Keeps a list of Collection entries and converts it to and from XML. Save writes the list to a
 * file under Resources/TextAssets and logs the path, and LoadFromText parses XML text back into a
 * container.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class CollectionContainer {

	private const string FILE_EXTENTION = ".xml";

	private const string PATH = "Resources/TextAssets/";

	[XmlArray("collections")]
	[XmlArrayItem("collection")]
	public List<Collection> collections = new List<Collection>();

	public void Save(string fileName) {
		var serializer = new XmlSerializer(typeof(CollectionContainer));
		using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create)) {
			serializer.Serialize(stream, this);
		}

		Debug.Log("Saved as: " + Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION));
	}

	public static CollectionContainer LoadFromText(string text) {
		var serializer = new XmlSerializer(typeof(CollectionContainer));
		// Malformed XML makes Deserialize throw an InvalidOperationException; the cast does not
		// turn that into null.
		return serializer.Deserialize(new StringReader(text)) as CollectionContainer;
	}
}

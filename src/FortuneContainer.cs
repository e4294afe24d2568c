/*
 * Keeps a list of Fortune entries and converts it to and from XML. Save writes it to a file under
 * Resources/TextAssets and logs the path, and LoadFromText turns XML text back into a container.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class FortuneContainer {

	private const string FILE_EXTENTION = ".xml";

	private const string PATH = "Resources/TextAssets/";

	[XmlArray("fortunes")]
	[XmlArrayItem("fortune")]
	public List<Fortune> fortunes = new List<Fortune>();

	public void Save(string fileName) {
		// A new serializer is built on each call, so the container keeps no state between saves or
		// loads.
		var serializer = new XmlSerializer(typeof(FortuneContainer));
		using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create)) {
			serializer.Serialize(stream, this);
		}

		Debug.Log("Saved as: " + Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION));
	}

	public static FortuneContainer LoadFromText(string text) {
		var serializer = new XmlSerializer(typeof(FortuneContainer));
		return serializer.Deserialize(new StringReader(text)) as FortuneContainer;
	}
}

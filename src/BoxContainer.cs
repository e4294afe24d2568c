/*
 * Keeps a list of Box entries and converts it to and from XML. Save writes it to a file and logs
 * where, and LoadFromText rebuilds the container from text.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class BoxContainer {

	private const string FILE_EXTENTION = ".xml";

	private const string PATH = "Resources/TextAssets/";

	[XmlArray("boxes")]
	[XmlArrayItem("box")]
	public List<Box> boxes = new List<Box>();

	public void Save(string fileName) {
		var serializer = new XmlSerializer(typeof(BoxContainer));
		// With fileName "boxes" this resolves to dataPath/Resources/TextAssets/boxes.xml, and
		// FileMode.Create replaces any file already there.
		using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create)) {
			serializer.Serialize(stream, this);
		}

		Debug.Log("Saved as: " + Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION));
	}

	public static BoxContainer LoadFromText(string text) {
		var serializer = new XmlSerializer(typeof(BoxContainer));
		return serializer.Deserialize(new StringReader(text)) as BoxContainer;
	}
}

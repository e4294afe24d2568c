/*
 * Keeps a list of Level entries and converts it to and from XML. Save writes the list under
 * Resources/TextAssets and logs the path, and LoadFromText parses XML text back into a container.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class LevelContainer {

	private const string FILE_EXTENTION = ".xml";

	private const string PATH = "Resources/TextAssets/";

	[XmlArray("levels")]
	[XmlArrayItem("level")]
	public List<Level> levels = new List<Level>();

	public void Save(string fileName) {
		var serializer = new XmlSerializer(typeof(LevelContainer));
		using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create)) {
			serializer.Serialize(stream, this);
		}

		Debug.Log("Saved as: " + Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION));
	}

	/// <summary>
	/// Takes XML content, for example the text of an asset, and returns a freshly built container.
	/// </summary>
	public static LevelContainer LoadFromText(string text) {
		var serializer = new XmlSerializer(typeof(LevelContainer));
		return serializer.Deserialize(new StringReader(text)) as LevelContainer;
	}
}

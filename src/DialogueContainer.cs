/*
 * Keeps a list of Dialogue entries and converts it to and from XML. Save writes the list to a file
 * under Resources/TextAssets and logs the path, and LoadFromText parses XML text back into a
 * container.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class DialogueContainer {

	private const string FILE_EXTENTION = ".xml";

	private const string PATH = "Resources/TextAssets/";

	[XmlArray("dialogues")]
	[XmlArrayItem("dialogue")]
	public List<Dialogue> dialogues = new List<Dialogue>();

	public void Save(string fileName) {
		var serializer = new XmlSerializer(typeof(DialogueContainer));
		// The using block disposes the stream once serialization ends, which flushes and closes
		// the file before the log line runs.
		using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create)) {
			serializer.Serialize(stream, this);
		}

		Debug.Log("Saved as: " + Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION));
	}

	public static DialogueContainer LoadFromText(string text) {
		var serializer = new XmlSerializer(typeof(DialogueContainer));
		return serializer.Deserialize(new StringReader(text)) as DialogueContainer;
	}
}

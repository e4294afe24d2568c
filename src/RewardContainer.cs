/*
 * Holds a list of Reward entries and converts it to and from XML. Save writes a file under
 * Resources without logging, and Load parses XML text into a container.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class RewardContainer {

	private const string FILE_EXTENTION = ".xml";

	private const string PATH = "Resources/";

	[XmlArray("rewards")]
	[XmlArrayItem("reward")]
	public List<Reward> rewards = new List<Reward>();

	public void Save(string fileName) {
		var serializer = new XmlSerializer(typeof(RewardContainer));
		using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create)) {
			serializer.Serialize(stream, this);
		}
	}

	public static RewardContainer Load(string path) {
		var serializer = new XmlSerializer(typeof(RewardContainer));
		// The argument is handed to a StringReader, so it must be the XML itself rather than a
		// file path.
		return serializer.Deserialize(new StringReader(path)) as RewardContainer;
	}
}

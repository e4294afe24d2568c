/*
 * Holds a list of AchievementXML entries and converts it to and from XML. Save writes the
 * container to a file under the data folder's Resources directory, and Load rebuilds a container
 * from XML text.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class AchievementContainer {

	private const string FILE_EXTENTION = ".xml";

	private const string PATH = "Resources/";

	[XmlArray("achievements")]
	[XmlArrayItem("achievement")]
	public List<AchievementXML> achievements = new List<AchievementXML>();

	public void Save(string fileName) {
		var serializer = new XmlSerializer(typeof(AchievementContainer));
		using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create)) {
			serializer.Serialize(stream, this);
		}
	}

	public static AchievementContainer Load(string path) {
		var serializer = new XmlSerializer(typeof(AchievementContainer));
		// The argument is parsed as the XML text itself and is never opened as a file path, so
		// callers must pass file contents.
		return serializer.Deserialize(new StringReader(path)) as AchievementContainer;
	}
}

/*
 * Holds a list of HelperData entries and converts it to and from XML. Save writes a file under
 * Resources without logging, and Load parses XML text into a container.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class HelperDataContainer {

	private const string FILE_EXTENTION = ".xml";

	private const string PATH = "Resources/";

	[XmlArray("helpers")]
	[XmlArrayItem("helper")]
	public List<HelperData> helpersData = new List<HelperData>();
	
	public void Save(string fileName) {
		var serializer = new XmlSerializer(typeof(HelperDataContainer));
		using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create)) {
			serializer.Serialize(stream, this);
		}
	}

	public static HelperDataContainer Load(string path) {
		var serializer = new XmlSerializer(typeof(HelperDataContainer));
		// The string is read as XML content, not as a location, so pass the text of the file.
		return serializer.Deserialize(new StringReader(path)) as HelperDataContainer;
	}
}

/*
 * Keeps a list of Boost entries and converts it to and from XML. Save writes the list under
 * Resources/TextAssets and logs the full path, and LoadFromText rebuilds a container from XML
 * text.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class BoostContainer {

	private const string FILE_EXTENTION = ".xml";

	private const string PATH = "Resources/TextAssets/";

	/// <summary>
	/// Written as an &lt;upgrades&gt; element with one &lt;upgrade&gt; child per entry, inside a
	/// root element named after the class.
	/// </summary>
	[XmlArray("upgrades")]
	[XmlArrayItem("upgrade")]
	public List<Boost> upgrades = new List<Boost>();

	public void Save(string fileName) {
		var serializer = new XmlSerializer(typeof(BoostContainer));
		using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create)) {
			serializer.Serialize(stream, this);
		}

		Debug.Log("Saved as: " + Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION));
	}

	public static BoostContainer LoadFromText(string text) {
		var serializer = new XmlSerializer(typeof(BoostContainer));
		return serializer.Deserialize(new StringReader(text)) as BoostContainer;
	}
}

/*
 * Keeps a list of CriticalHit entries and converts it to and from XML. Save writes the container
 * to a file under Resources/TextAssets and logs the path, and LoadFromText parses XML text back
 * into one.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class CriticalHitContainer {

	private const string FILE_EXTENTION = ".xml";

	private const string PATH = "Resources/TextAssets/";

	/// <summary>
	/// Gives the XML a &lt;hits&gt; element that wraps one &lt;hit&gt; child per entry, and loaded
	/// text must use these names.
	/// </summary>
	[XmlArray("hits")]
	[XmlArrayItem("hit")]
	public List<CriticalHit> hits = new List<CriticalHit>();

	public void Save(string fileName) {
		var serializer = new XmlSerializer(typeof(CriticalHitContainer));
		using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create)) {
			serializer.Serialize(stream, this);
		}

		Debug.Log("Saved as: " + Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION));
	}

	public static CriticalHitContainer LoadFromText(string text) {
		var serializer = new XmlSerializer(typeof(CriticalHitContainer));
		return serializer.Deserialize(new StringReader(text)) as CriticalHitContainer;
	}
}

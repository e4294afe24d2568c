/*
 * Defines IdleDuration, a pair of integer settings, and a container that converts a list of them
 * to and from XML. Save writes the list under Resources/TextAssets and logs the path, and
 * LoadFromText rebuilds it from text.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

[System.Serializable]
public class IdleDuration {

	/// <summary>
	/// Public fields like this one are written by XmlSerializer as child elements named after the
	/// field, such as &lt;duration&gt;.
	/// </summary>
	public int duration;

	public int percentage;

}

/// <summary>
/// The list is written under &lt;idleDurations&gt; with one &lt;idleDuration&gt; element per entry.
/// </summary>
public class IdleDurationContainer {

	private const string FILE_EXTENTION = ".xml";

	private const string PATH = "Resources/TextAssets/";

	[XmlArray("idleDurations")]
	[XmlArrayItem("idleDuration")]
	public List<IdleDuration> durations = new List<IdleDuration>();

	public void Save(string fileName) {
		var serializer = new XmlSerializer(typeof(IdleDurationContainer));
		using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create)) {
			serializer.Serialize(stream, this);
		}

		Debug.Log("Saved as: " + Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION));
	}

	public static IdleDurationContainer LoadFromText(string text) {
		var serializer = new XmlSerializer(typeof(IdleDurationContainer));
		return serializer.Deserialize(new StringReader(text)) as IdleDurationContainer;
	}
}

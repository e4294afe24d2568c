/*
 * Keeps a list of StoreBox entries and converts it to and from XML. Save writes the list under
 * Resources/TextAssets and logs the path, and LoadFromText rebuilds a container from text.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class StoreBoxContainer {

	private const string FILE_EXTENTION = ".xml";

	private const string PATH = "Resources/TextAssets/";

	/// <summary>
	/// Entries are written as &lt;storeBox&gt; elements inside &lt;boxes&gt;, so BoxContainer
	/// files, which use &lt;box&gt;, will not load here.
	/// </summary>
	[XmlArray("boxes")]
	[XmlArrayItem("storeBox")]
	public List<StoreBox> boxes = new List<StoreBox>();

	public void Save(string fileName) {
		var serializer = new XmlSerializer(typeof(StoreBoxContainer));
		using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create)) {
			serializer.Serialize(stream, this);
		}

		Debug.Log("Saved as: " + Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION));
	}

	public static StoreBoxContainer LoadFromText(string text) {
		var serializer = new XmlSerializer(typeof(StoreBoxContainer));
		return serializer.Deserialize(new StringReader(text)) as StoreBoxContainer;
	}
}

/*
 * Defines RecycleLevel, three integer values per entry, and a container that converts a list of
 * them to and from XML. Save writes the list under Resources/TextAssets and logs the path, and
 * LoadFromText rebuilds it from text.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

[System.Serializable]
public class RecycleLevel {

	/// <summary>
	/// Each public field becomes a child element of &lt;recycleLevel&gt;, e.g.
	/// &lt;level&gt;1&lt;/level&gt;, with no check on its range.
	/// </summary>
	public int level;

	public int storage;

	public int price;

}

public class RecycleLevelContainer {

	private const string FILE_EXTENTION = ".xml";

	private const string PATH = "Resources/TextAssets/";

	[XmlArray("recycleLevels")]
	[XmlArrayItem("recycleLevel")]
	public List<RecycleLevel> recycleLevels = new List<RecycleLevel>();

	public void Save(string fileName) {
		var serializer = new XmlSerializer(typeof(RecycleLevelContainer));
		using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create)) {
			serializer.Serialize(stream, this);
		}

		Debug.Log("Saved as: " + Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION));
	}

	public static RecycleLevelContainer LoadFromText(string text) {
		var serializer = new XmlSerializer(typeof(RecycleLevelContainer));
		return serializer.Deserialize(new StringReader(text)) as RecycleLevelContainer;
	}
}

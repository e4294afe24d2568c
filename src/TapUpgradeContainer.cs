/*
 * Keeps a list of TapUpgrade entries and converts it to and from XML. Save writes the list to a
 * file under Resources/TextAssets and logs the path, and LoadFromText parses XML text back into a
 * container.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class TapUpgradeContainer {

	private const string FILE_EXTENTION = ".xml";

	private const string PATH = "Resources/TextAssets/";

	/// <summary>
	/// BoostContainer uses the same element names, but the root element takes each class's name, so
	/// the two files still differ.
	/// </summary>
	[XmlArray("upgrades")]
	[XmlArrayItem("upgrade")]
	public List<TapUpgrade> upgrades = new List<TapUpgrade>();

	public void Save(string fileName) {
		var serializer = new XmlSerializer(typeof(TapUpgradeContainer));
		using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create)) {
			serializer.Serialize(stream, this);
		}

		Debug.Log("Saved as: " + Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION));
	}

	public static TapUpgradeContainer LoadFromText(string text) {
		var serializer = new XmlSerializer(typeof(TapUpgradeContainer));
		return serializer.Deserialize(new StringReader(text)) as TapUpgradeContainer;
	}
}

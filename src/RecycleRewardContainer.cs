/*
 * Defines RecycleReward, which pairs a level and a color string with two min/max integer ranges,
 * and a container that converts a list of them to and from XML. Save writes under
 * Resources/TextAssets and logs the path, and LoadFromText rebuilds from text.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

[System.Serializable]
public class RecycleReward {

	public int level;

	public string color;

	/// <summary>
	/// Min and max are stored as given, and nothing here checks that the min does not exceed the
	/// max.
	/// </summary>
	public int softMin;

	public int softMax;

	public int hardMin;

	public int hardMax;

}

public class RecycleRewardContainer {

	private const string FILE_EXTENTION = ".xml";

	private const string PATH = "Resources/TextAssets/";

	[XmlArray("recycleRewards")]
	[XmlArrayItem("recycleReward")]
	public List<RecycleReward> recycleRewards = new List<RecycleReward>();

	public void Save(string fileName) {
		var serializer = new XmlSerializer(typeof(RecycleRewardContainer));
		using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create)) {
			serializer.Serialize(stream, this);
		}

		Debug.Log("Saved as: " + Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION));
	}

	public static RecycleRewardContainer LoadFromText(string text) {
		var serializer = new XmlSerializer(typeof(RecycleRewardContainer));
		return serializer.Deserialize(new StringReader(text)) as RecycleRewardContainer;
	}
}

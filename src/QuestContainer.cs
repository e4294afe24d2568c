/*
 * Holds a list of Quest records and converts it to and from XML with XmlSerializer, writing the
 * list as a quests element of quest items.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Quest
{
    public int id;

    public string valueName;

    public int level;

    public int goal;

    public int current;

    public string description;
}
public class QuestContainer
{
    const string FILE_EXTENTION = ".xml";

    const string PATH = "Resources/TextAssets/";

    [XmlArray("quests"), XmlArrayItem("quest")]
    public List<Quest> quests = new List<Quest>();
    //save
    public void Save(string fileName)
    {
        var serializer = new XmlSerializer(typeof(QuestContainer));

        // Writes under Application.dataPath/Resources/TextAssets with .xml appended;
        // FileMode.Create replaces an existing file.
        using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create))
        {
            serializer.Serialize(stream, this);
        }
        Debug.Log("Saved as: " + Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION));
    }
    //LOAD
    public static QuestContainer LoadFromText(string text)
    {
        var serializer = new XmlSerializer(typeof(QuestContainer));

        // The text must hold a whole serialized QuestContainer document.
        return serializer.Deserialize(new StringReader(text)) as QuestContainer;
    }
}

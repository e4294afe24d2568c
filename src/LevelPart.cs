/*
 * Reads and writes a list of level parts as XML, where each part is a type string and a prefab
 * name. The list can be written to a file under the project's data folder or read back from an XML
 * string. XmlSerializer maps the list to a levelParts element with one levelPart child per entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class LevelPartContainer
{
    private const string FILE_EXTENTION = ".xml";
    private const string PATH = "Resources/TextAssets/";

    [XmlArray("levelParts"), XmlArrayItem("levelPart")]
    public List<LevelPart> levelParts = new List<LevelPart>();

    public void Save(string fileName)
    {
        var serializer = new XmlSerializer(typeof(LevelPartContainer));
        // FileMode.Create overwrites any existing file of that name. The path is
        // Application.dataPath joined with Resources/TextAssets/, then the file name, then .xml.
        using (FileStream stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create))
        {
            serializer.Serialize(stream, this);
        }
        Debug.Log("Saved as: " + Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION));
    }

    public static LevelPartContainer LoadFromText(string text)
    {
        var serializer = new XmlSerializer(typeof(LevelPartContainer));
        // Malformed XML makes Deserialize throw rather than return null.
        return serializer.Deserialize(new StringReader(text)) as LevelPartContainer;
    }
}

[Serializable]
public class LevelPart
{
    public string type;
    public string prefab;
}

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// Eagerly created singleton. Its constructor ensures the save directory exists once per process.
/// </summary>
public class ServiceGameSave {
    private static readonly ServiceGameSave instance = new ServiceGameSave();
    private BinaryFormatter binaryFormatter = new BinaryFormatter();

    private string dir = "/SaveGame/";


    private ServiceGameSave()
    {
        Init();
    }

    public static ServiceGameSave Instance
    {
        get
        {
            return instance;
        }
    }

    private void Init()
    {
        if (!Directory.Exists(Application.persistentDataPath + dir))
        {
            Directory.CreateDirectory(Application.persistentDataPath + dir);
        }
    }

    public void Save(object saveObject, string fileName)
    {
        // File.Create overwrites any existing file. ".bin" is appended, so fileName has no
        // extension.
        FileStream fileStream = File.Create(Application.persistentDataPath + dir + fileName + ".bin");
        binaryFormatter.Serialize(fileStream, saveObject);
        fileStream.Close();
    }

    public object Load(string fileName)
    {
        if (File.Exists(Application.persistentDataPath + dir + fileName + ".bin"))
        {
            FileStream fileStream = File.Open(Application.persistentDataPath + dir + fileName + ".bin", FileMode.Open);
            object objectSave = binaryFormatter.Deserialize(fileStream);
            fileStream.Close();
            return objectSave;
        }
        // A missing file yields null rather than an exception.
        return null;
    }

    public void SaveBinary(object saveObject, string fileName, string path)
    {
        // path and fileName are joined verbatim, without the save directory or an extension. path
        // must end with a separator.
        FileStream fileStream = File.Create(path + fileName);
        binaryFormatter.Serialize(fileStream, saveObject);
        fileStream.Close();
    }

    public object DeserializeBinary(TextAsset binary)
    {
        Stream stream = new MemoryStream(binary.bytes);
        object objectSave = binaryFormatter.Deserialize(stream);
        return objectSave;
    }
    /// <summary>
    /// Deletes only top-level files. The directory stays, and the PlayerPrefs key is also removed.
    /// </summary>
    public void Reset(){
        if (Directory.Exists(Application.persistentDataPath + dir))
        {
            string[] files = Directory.GetFiles(Application.persistentDataPath + dir);
            foreach (string file in files)
            {
                File.Delete(file);
            }
        }
        PlayerPrefs.DeleteKey("SparkUserID");
    }
}

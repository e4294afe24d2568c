using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UniRx;
using UnityEngine;

public class ServiceGameSave {
    private static readonly ServiceGameSave instance = new ServiceGameSave();
    // The save folder can be written by the user or another program, so a save may name only the
    // types that the saved models are made of.
    private BinaryFormatter binaryFormatter = new BinaryFormatter { Binder = new SaveTypesBinder() };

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
        FileStream fileStream = File.Create(Application.persistentDataPath + dir + fileName + ".bin");
        binaryFormatter.Serialize(fileStream, saveObject);
        fileStream.Close();
    }

    public object Load(string fileName)
    {
        if (File.Exists(Application.persistentDataPath + dir + fileName + ".bin"))
        {
            // Closed also when the file can't be read, so that the next save can replace it.
            using (FileStream fileStream = File.Open(Application.persistentDataPath + dir + fileName + ".bin", FileMode.Open))
            {
                object objectSave = binaryFormatter.Deserialize(fileStream);
                return objectSave;
            }
        }
        return null;
    }

    public void SaveBinary(object saveObject, string fileName, string path)
    {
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

    /// <summary>
    /// Binds only what the saved models are made of: the game's own types, primitives, strings and
    /// enums, the reactive properties, and the generic collections (with their comparers) over
    /// those. Any other type in a save stops its load with a SerializationException.
    /// </summary>
    private sealed class SaveTypesBinder : SerializationBinder
    {
        private static readonly Type[] collections =
        {
            typeof(List<>), typeof(Queue<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>),
            EqualityComparer<int>.Default.GetType().GetGenericTypeDefinition()
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsSaveType(type))
            {
                throw new SerializationException("A save may not hold " + typeName);
            }
            return type;
        }

        private static bool IsSaveType(Type type)
        {
            if (type.IsGenericType)
            {
                return Array.IndexOf(collections, type.GetGenericTypeDefinition()) >= 0 && Array.TrueForAll(type.GetGenericArguments(), IsSaveType);
            }
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(IntReactiveProperty) || type == typeof(FloatReactiveProperty)
                || type.Assembly == typeof(MainModel).Assembly;
        }
    }
}

using System;
using UnityEngine;

/// <summary>
/// JsonUtility reads and writes objects only, so an array goes inside an object as {"Items":[...]}.
/// </summary>
public static class JsonHelper
{
    public static string ToJson<T>(T[] array, bool prettyPrint)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.Items = array;
        return JsonUtility.ToJson(wrapper, prettyPrint);
    }

    public static T[] FromJsonWrapped<T>(string json)
    {
        return JsonUtility.FromJson<Wrapper<T>>(json).Items;
    }

    [Serializable]
    private class Wrapper<T>
    {
        public T[] Items;
    }
}

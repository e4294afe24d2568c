using UnityEngine;

/// <summary>
/// Loads the game's prefabs and sprites from Resources by path.
/// </summary>
public static class ServiceResources
{
    public static Object Load(string path)
    {
        return Resources.Load(path);
    }

    public static T Load<T>(string path) where T : Object
    {
        return Resources.Load<T>(path);
    }

    public static T[] LoadAll<T>(string path) where T : Object
    {
        return Resources.LoadAll<T>(path);
    }
}

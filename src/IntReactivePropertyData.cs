using System;

/// <summary>
/// One key/value pair of a saved dictionary, as ServiceGameSparks sends it through JsonHelper.
/// </summary>
[Serializable]
public class IntReactivePropertyData
{
    public string key;
    public int value;
}

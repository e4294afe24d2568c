using System;

/// <summary>
/// One key/value pair of a saved dictionary, as ServiceGameSparks sends it through JsonHelper.
/// </summary>
[Serializable]
public class CompletedDialogsData
{
    public string key;
    public string[] value;
}

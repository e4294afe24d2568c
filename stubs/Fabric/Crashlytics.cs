// Stand-in for Fabric Crashlytics (Fabric.Crashlytics). Not the real SDK: every call is
// accepted and written to the log with UnityEngine.Debug.Log; nothing is sent.
using UnityEngine;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static void Log(string message)
        {
            Debug.Log("Crashlytics: " + message);
        }

        public static void SetKeyValue(string key, string value)
        {
            Debug.Log("Crashlytics: " + key + "=" + value);
        }
    }
}

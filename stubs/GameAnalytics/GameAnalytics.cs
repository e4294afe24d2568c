// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK.GameAnalytics). Not the real SDK:
// every call is accepted and written to the log with UnityEngine.Debug.Log; nothing is sent.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void Initialize()
        {
            Debug.Log("GameAnalytics: initialized");
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Debug.Log("GameAnalytics: design event " + eventName + " " + eventValue);
        }

        public static void SetEnabledManualSessionHandling(bool enabled)
        {
            Debug.Log("GameAnalytics: manual session handling " + enabled);
        }

        public static void StartSession()
        {
            Debug.Log("GameAnalytics: session started");
        }

        public static void EndSession()
        {
            Debug.Log("GameAnalytics: session ended");
        }
    }
}

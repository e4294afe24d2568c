// Stand-in for Firebase Analytics (Firebase.Analytics). Not the real SDK: every call is
// accepted and written to the log with UnityEngine.Debug.Log; nothing is sent anywhere.
using System.Linq;
using UnityEngine;

namespace Firebase.Analytics
{
    public class Parameter
    {
        public string Name { get; }
        public object Value { get; }

        public Parameter(string name, string value) { Name = name; Value = value; }
        public Parameter(string name, long value) { Name = name; Value = value; }
        public Parameter(string name, double value) { Name = name; Value = value; }

        public override string ToString()
        {
            return Name + "=" + Value;
        }
    }

    public static class FirebaseAnalytics
    {
        public const string EventEarnVirtualCurrency = "earn_virtual_currency";
        public const string EventLevelUp = "level_up";
        public const string EventPostScore = "post_score";
        public const string EventSpendVirtualCurrency = "spend_virtual_currency";
        public const string ParameterCharacter = "character";
        public const string ParameterItemName = "item_name";
        public const string ParameterLevel = "level";
        public const string ParameterScore = "score";
        public const string ParameterValue = "value";
        public const string ParameterVirtualCurrencyName = "virtual_currency_name";

        /// <summary>
        /// Passing false stops nothing here, and later calls are still logged; in the SDK it turns
        /// off the collection of events.
        /// </summary>
        public static void SetAnalyticsCollectionEnabled(bool enabled)
        {
            Debug.Log("Firebase Analytics: collection enabled " + enabled);
        }

        public static void LogEvent(string name, string parameterName, string parameterValue)
        {
            LogEvent(name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, string parameterName, long parameterValue)
        {
            LogEvent(name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, string parameterName, double parameterValue)
        {
            LogEvent(name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            Debug.Log("Firebase Analytics: " + name + " " + string.Join(" ", parameters.Select(p => p.ToString())));
        }

        public static void SetUserProperty(string name, string property)
        {
            Debug.Log("Firebase Analytics: user property " + name + "=" + property);
        }

        public static void SetCurrentScreen(string screenName, string screenClass)
        {
            Debug.Log("Firebase Analytics: screen " + screenName + " (" + screenClass + ")");
        }
    }
}

// Stand-in for the Facebook SDK for Unity (Facebook.Unity). Not the real SDK: the player is
// never logged in. Login and app requests answer cancelled, Graph API calls answer an error,
// app events are accepted and written to the log with UnityEngine.Debug.Log.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    /// <summary>
    /// Only GET is defined here; the SDK's enum also has POST and DELETE.
    /// </summary>
    public enum HttpMethod
    {
        GET
    }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IAppRequestResult : IResult
    {
        IEnumerable<string> To { get; }
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    /// <summary>
    /// Every answer here has an empty ResultDictionary and no recipients in To, where the SDK fills
    /// them from its reply.
    /// </summary>
    class Result : ILoginResult, IAppRequestResult, IGraphResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
        public IEnumerable<string> To { get; } = Enumerable.Empty<string>();
        public Texture2D Texture { get; set; }
    }

    public class AccessToken
    {
        /// <summary>Null while nobody is logged in, which is always here.</summary>
        public static AccessToken CurrentAccessToken { get; private set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
    }

    public static class AppEventName
    {
        public const string AchievedLevel = "fb_mobile_level_achieved";
    }

    public static class AppEventParameterName
    {
        public const string Level = "fb_level";
    }

    public static class FB
    {
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete = null)
        {
            Debug.Log("Facebook: initialized");
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
            Debug.Log("Facebook: app activated");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback = null)
        {
            Debug.Log("Facebook: login cancelled");
            callback?.Invoke(new Result { Cancelled = true });
        }

        public static void LogOut()
        {
            Debug.Log("Facebook: logged out");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            string values = parameters == null ? "" : string.Join(" ", parameters.Select(p => p.Key + "=" + p.Value));
            Debug.Log("Facebook: app event " + logEvent + " " + valueToSum + " " + values);
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            Debug.Log("Facebook: app request cancelled");
            callback?.Invoke(new Result { Cancelled = true });
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            Debug.Log("Facebook: " + method + " " + query + " refused, not logged in");
            callback?.Invoke(new Result { Error = "Not logged in" });
        }
    }
}

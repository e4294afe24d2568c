// Stand-in for Firebase Remote Config (Firebase.RemoteConfig). Not the real SDK: offline, a
// fetch reaches no server, so it ends as a failure (reason Error) and fetches nothing new;
// GetValue answers the defaults that were set.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.RemoteConfig
{
    public enum LastFetchStatus
    {
        Success,
        Failure,
        Pending
    }

    public enum FetchFailureReason
    {
        Invalid,
        Throttled,
        Error
    }

    public class ConfigInfo
    {
        public LastFetchStatus LastFetchStatus { get; internal set; } = LastFetchStatus.Pending;
        public FetchFailureReason LastFetchFailureReason { get; internal set; } = FetchFailureReason.Invalid;
        public DateTime FetchTime { get; internal set; }
        public DateTime ThrottledEndTime { get; internal set; }
    }

    /// <summary>
    /// Only LongValue and BooleanValue are offered here; the SDK's ConfigValue also gives string,
    /// double and byte-array values.
    /// </summary>
    public struct ConfigValue
    {
        readonly object value;

        internal ConfigValue(object value)
        {
            this.value = value;
        }

        public long LongValue => value == null ? 0 : Convert.ToInt64(value);
        public bool BooleanValue => value != null && Convert.ToBoolean(value);
    }

    public static class FirebaseRemoteConfig
    {
        static readonly Dictionary<string, object> defaults = new Dictionary<string, object>();

        public static ConfigInfo Info { get; } = new ConfigInfo();

        public static void SetDefaults(IDictionary<string, object> values)
        {
            lock (defaults)
            {
                foreach (var pair in values)
                    defaults[pair.Key] = pair.Value;
            }
            Debug.Log("Firebase Remote Config: " + values.Count + " defaults set");
        }

        /// <summary>
        /// cacheExpiration is ignored here: every call records a new failed fetch. The SDK would
        /// reuse a fetch made within that time.
        /// </summary>
        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            Info.FetchTime = DateTime.Now;
            Info.LastFetchFailureReason = FetchFailureReason.Error;
            Info.LastFetchStatus = LastFetchStatus.Failure;
            Debug.Log("Firebase Remote Config: offline, nothing fetched");
            return Task.CompletedTask;
        }

        /// <summary>Nothing was fetched, so there is nothing to activate.</summary>
        public static bool ActivateFetched()
        {
            return false;
        }

        public static ConfigValue GetValue(string key)
        {
            lock (defaults)
            {
                defaults.TryGetValue(key, out object value);
                return new ConfigValue(value);
            }
        }
    }
}

// Stand-in for Unity Ads (UnityEngine.Advertisements). Not the real SDK: no ad is ever ready,
// and Show plays nothing and answers Failed.
using System;
using UnityEngine;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static void Initialize(string gameId)
        {
            Debug.Log("Unity Ads: initialized " + gameId);
        }

        public static bool IsReady(string placementId)
        {
            return false;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Debug.Log("Unity Ads: " + placementId + " is not ready, nothing shown");
            showOptions?.resultCallback?.Invoke(ShowResult.Failed);
        }
    }
}

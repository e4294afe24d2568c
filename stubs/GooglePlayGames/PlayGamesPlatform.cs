// Stand-in for Google Play Games for Unity (GooglePlayGames, GooglePlayGames.BasicApi) and the piece
// of UnityEngine.SocialPlatforms it hands out (ILocalUser). Not the real plugin: the player is never
// signed in. Authenticate answers false, achievement reports answer false, the user's id, name and
// tokens are empty, and the achievements UI is not shown. Calls are written to the log.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
    }
}

namespace GooglePlayGames.BasicApi
{
    /// <summary>What the client would ask Google for; nothing is asked here.</summary>
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder RequestIdToken() { return this; }

            public Builder RequestServerAuthCode(bool forceRefresh) { return this; }

            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private class LocalUser : ILocalUser
        {
            public bool authenticated { get { return false; } }
        }

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public ILocalUser localUser { get; } = new LocalUser();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            Debug.Log("Google Play Games: initialized");
        }

        public static PlayGamesPlatform Activate()
        {
            Debug.Log("Google Play Games: activated");
            return Instance;
        }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            Debug.Log("Google Play Games: not signed in");
            callback?.Invoke(false);
        }

        public bool IsAuthenticated() { return false; }

        public string GetUserId() { return string.Empty; }

        public string GetUserDisplayName() { return string.Empty; }

        public string GetIdToken() { return string.Empty; }

        public string GetServerAuthCode() { return string.Empty; }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Debug.Log("Google Play Games: achievement " + achievementID + " " + progress + " not reported, not signed in");
            callback?.Invoke(false);
        }

        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
        {
            Debug.Log("Google Play Games: achievement " + achievementID + " +" + steps + " not reported, not signed in");
            callback?.Invoke(false);
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("Google Play Games: achievements UI not shown, not signed in");
        }
    }
}

// Stand-in for UnityEngine.SceneManagement: records which scene is loaded. Scenes hold nothing
// (no engine scenes are written); a load destroys the objects not kept by DontDestroyOnLoad on
// the next frame, and then sceneLoaded is raised, so the host can build the loaded scene's
// objects. A scene's build index is its place among the scenes loaded so far.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get { return SceneManager.IndexOf(name); } }
    }

    public enum LoadSceneMode { Single }

    public class SceneManager
    {
        internal static string activeName = string.Empty;

        /// <summary>Raised once a load has replaced the scene's objects; the host builds the new ones.</summary>
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void RaiseLoaded() { sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single); }
        private static readonly List<string> indexed = new List<string>();

        static SceneManager() { Engine.Resetting += indexed.Clear; }

        internal static int IndexOf(string sceneName)
        {
            if (!indexed.Contains(sceneName)) indexed.Add(sceneName);
            return indexed.IndexOf(sceneName);
        }

        public static Scene GetActiveScene() { return new Scene { name = activeName }; }

        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }

        public static void LoadScene(int sceneBuildIndex) { Engine.LoadScene(indexed[sceneBuildIndex]); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.LoadScene(sceneName); }
    }
}

// Stand-in for UnityEngine.SceneManagement: records which scene is loaded. Scenes hold nothing
// (no engine scenes are written); a load destroys the objects not kept by DontDestroyOnLoad on
// the next frame.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }


    public class SceneManager
    {
        internal static string activeName = string.Empty;

        public static Scene GetActiveScene() { return new Scene { name = activeName }; }

        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }


        public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.LoadScene(sceneName); }

    }
}

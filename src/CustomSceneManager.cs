/*
 * Switches scenes through the persistent PreloaderScene. It logs how long the current scene ran to
 * both analytics services, records the previous and next scene names, and then starts the
 * preloader's close animation and load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Fabric.Crashlytics;

public class CustomSceneManager : SceneManager
{
  public static void LoadScenePreloader(string nameScene, bool resetData = false)
  {
    Resources.UnloadUnusedAssets();

    ServiceGameAnalytics.Instance.LogSceneTime(PreloaderScene.Instance.nameScene, Time.timeSinceLevelLoad);
    ServiceFirebaseAnalytics.Instance.LogSceneTime(PreloaderScene.Instance.nameScene, Time.timeSinceLevelLoad);
    Crashlytics.Log("switch_scene " + nameScene);
    // This must run before nameScene is overwritten, or previous and next would hold the same
    // name.
    PreloaderScene.Instance.previousScene = PreloaderScene.Instance.nameScene;
    PreloaderScene.Instance.nameScene = nameScene;
    if (resetData)
      PreloaderScene.Instance.DateReseted();
    else
      PreloaderScene.Instance.LoadScene();
  }

  public static void LoadScenePreloader(int numberScene)
  {
  }

}

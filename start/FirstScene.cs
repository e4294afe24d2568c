// The host's part of the first scene: the objects that the preloader scene would hold, built
// as the engine would load them from the scene file (components added, inspector fields set).
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class FirstScene
{
    /// <summary>The quest cooldown, in minutes, that the scene sets on QuestManager.</summary>
    public const float QuestCooldown = 10f;

    public static void Build()
    {
        var services = new GameObject("Services");
        services.AddComponent<ServiceXml>();
        services.AddComponent<ServiceFirebaseAnalytics>();
        services.AddComponent<ServiceGameAnalytics>();
        services.AddComponent<ServiceFacebook>();
        services.AddComponent<ServiceGameSparks>();
        services.AddComponent<ServiceGoogleMobileAds>();
        services.AddComponent<ServiceAchievementSystem>();
        services.AddComponent<ServiceSprites>();
        services.AddComponent<ServiceUnityAds>();
        services.AddComponent<ServiceGooglePlayGames>();
        services.AddComponent<ServiceVIDE>().assign = services.AddComponent<VIDE_Assign>();

        new GameObject("MainRoot").AddComponent<MainRoot>();
        new GameObject("QuestManager").AddComponent<QuestManager>().cooldown = QuestCooldown;

        var canvas = new GameObject("Preloader");
        PreloaderScene preloader = canvas.AddComponent<PreloaderScene>();
        preloader.background = SceneKit.Child<Image>(canvas, "Background");
        preloader.boxCover = SceneKit.Child<SkeletonGraphic>(canvas, "BoxCover");
        preloader.boxCover.gameObject.SetActive(false);
        var progressBar = SceneKit.Child<Slider>(canvas, "ProgressBar");
        progressBar.maxValue = 100f;
        SceneKit.Set(preloader, "splashScreen", Resources.Load<Sprite>("Sprites/SplashScreen"));
        SceneKit.Set(preloader, "boxScreen", Resources.Load<Sprite>("Sprites/BoxScreen"));
        SceneKit.Set(preloader, "version", SceneKit.Child<TextMeshProUGUI>(canvas, "Version"));
        SceneKit.Set(preloader, "progressBar", progressBar);
        SceneKit.Set(preloader, "progressBarText", SceneKit.Child<TextMeshProUGUI>(progressBar.gameObject, "Percent"));
    }
}

// The host's part of the first scene: the objects that the preloader scene would hold, built
// as the engine would load them from the scene file (components added, inspector fields set).
using System.Reflection;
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

        new GameObject("MainRoot").AddComponent<MainRoot>();
        new GameObject("QuestManager").AddComponent<QuestManager>().cooldown = QuestCooldown;

        var canvas = new GameObject("Preloader");
        PreloaderScene preloader = canvas.AddComponent<PreloaderScene>();
        preloader.background = Child<Image>(canvas, "Background");
        preloader.boxCover = Child<SkeletonGraphic>(canvas, "BoxCover");
        preloader.boxCover.gameObject.SetActive(false);
        var progressBar = Child<Slider>(canvas, "ProgressBar");
        progressBar.maxValue = 100f;
        SetField(preloader, "splashScreen", Resources.Load<Sprite>("Sprites/SplashScreen"));
        SetField(preloader, "boxScreen", Resources.Load<Sprite>("Sprites/BoxScreen"));
        SetField(preloader, "version", Child<TextMeshProUGUI>(canvas, "Version"));
        SetField(preloader, "progressBar", progressBar);
        SetField(preloader, "progressBarText", Child<TextMeshProUGUI>(progressBar.gameObject, "Percent"));
    }

    private static T Child<T>(GameObject parent, string name) where T : Component
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child.AddComponent<T>();
    }

    private static void SetField(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}

// The host's part of the first scenes: the game begins with the splash scene, whose SplashScreen
// loads "Preloader" after its delay; the preloader's objects (FirstScene) are built when that
// scene loads.
using UnityEngine;

public static partial class Scenes
{
    /// <summary>The splash's delay, in seconds, before it loads "Preloader".</summary>
    public const float SplashTime = 2f;

    /// <summary>Builds the splash scene, the first scene of the build, and wakes it.</summary>
    public static void BuildSplash()
    {
        GameObject root = SceneKit.Root("SplashScreen");
        SceneKit.Set(root.AddComponent<SplashScreen>(), "timeLoad", SplashTime);
        SceneKit.Wake();
    }

    static partial void BuildPreloader()
    {
        FirstScene.Build();
    }
}

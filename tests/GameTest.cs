using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Lean.Touch;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as a new run of the program: a new frame loop, the game's static fields at
/// their first values, no save and no PlayerPrefs, in a folder of its own run.
/// </summary>
public abstract class GameTest : IDisposable
{
    private static readonly List<(FieldInfo field, object value)> firstValues;

    static GameTest()
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
        Environment.SetEnvironmentVariable(Application.PersistentPathVariable, folder);
        firstValues = typeof(MainRoot).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(f => !f.IsLiteral && !f.IsInitOnly)
            .Select(f => (f, f.GetValue(null))).ToList();
    }

    protected GameTest()
    {
        Engine.Reset();
        foreach ((FieldInfo field, object value) in firstValues)
            field.SetValue(null, value is IList list && !(value is Array) ? Activator.CreateInstance(list.GetType(), list) : value);
        ServiceGameSave.Instance.Reset();
        PlayerPrefs.DeleteAll();
        UnityEngine.Random.InitState(7);
    }

    private static bool tutorials, hooked;

    /// <summary>
    /// Builds the splash scene and runs frames until the preloader has loaded "Room". The
    /// tutorials run only when asked for; else MainRoot starts with disableTutorial, set as its
    /// scene sets it.
    /// </summary>
    protected static void StartGame(bool tutorial = false)
    {
        Join(tutorial);
        Scenes.BuildSplash();
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Room", 60 * 60));
    }

    /// <summary>Starts from a save, as a returning player does.</summary>
    protected static void StartWithSave(Action<MainModel> change, bool tutorial = false)
    {
        Join(tutorial);
        FirstScene.Build();
        MainRoot.Instance.disableTutorial = !tutorial;
        MainModel saved = MainModel.GetDefault();
        change(saved);
        ServiceGameSave.Instance.Save(saved, "SG_MODEL_MAIN");
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Room", 60 * 60));
    }

    private static void Join(bool tutorial)
    {
        Scenes.Join();
        tutorials = tutorial;
        if (hooked) return;
        hooked = true;
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "Preloader") MainRoot.Instance.disableTutorial = !tutorials; };
    }

    protected static MainModel Model { get { return MainRoot.Instance.mainModel; } }

    /// <summary>A tap as Lean Touch raises it, on the screen point of a world point (seen by the main camera).</summary>
    protected static void Tap(Vector3 world, bool overGui = false)
    {
        LeanTouch.OnFingerTap?.Invoke(new LeanFinger { ScreenPosition = Camera.main.WorldToScreenPoint(world), IsOverGui = overGui });
    }

    public void Dispose()
    {
        Engine.Reset();
    }
}

// The host's part of the scenes after the first: when a scene loads, the objects that its scene
// file would hold are built (each part of the game adds its own), then woken together.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class Scenes
{
    private static bool joined;

    /// <summary>The Room's panels, by the name of the ViewMenu field that holds each.</summary>
    public static readonly Dictionary<string, GameObject> RoomPanels = new Dictionary<string, GameObject>();

    /// <summary>Builds each scene's objects when it loads, from now on.</summary>
    public static void Join()
    {
        if (joined) return;
        joined = true;
        SceneManager.sceneLoaded += (scene, mode) => Build(scene.name);
    }

    public static void Build(string scene)
    {
        switch (scene)
        {
            case "Preloader":
                BuildPreloader();
                break;
            case ServiceShareData.SCENE_ROOM:
                RoomPanels.Clear();
                BuildQuestPanels();
                BuildStore();
                BuildRecycle();
                BuildWheel();
                BuildStoragePanels();
                BuildFriends();
                BuildRoom();
                BuildRoomItemReveal();
                BuildGirl();
                BuildRoomTutorial();
                break;
            case ServiceShareData.SCENE_UNBOXING:
                BuildUnboxing();
                BuildUnboxingItemReveal();
                BuildUnboxingTutorial();
                break;
            case ServiceShareData.SCENE_SLOTS:
                BuildSlots();
                break;
            case ServiceShareData.SCENE_BUBBLEUP:
                BuildBubbleUp();
                break;
            case ServiceShareData.SCENE_VISIT_ROOM:
                BuildVisitRoom();
                break;
        }
        SceneKit.Wake();
    }

    static partial void BuildPreloader();
    static partial void BuildQuestPanels();
    static partial void BuildStore();
    static partial void BuildRecycle();
    static partial void BuildWheel();
    static partial void BuildStoragePanels();
    static partial void BuildFriends();
    static partial void BuildRoom();
    static partial void BuildRoomItemReveal();
    static partial void BuildGirl();
    static partial void BuildRoomTutorial();
    static partial void BuildUnboxing();
    static partial void BuildUnboxingItemReveal();
    static partial void BuildUnboxingTutorial();
    static partial void BuildSlots();
    static partial void BuildBubbleUp();
    static partial void BuildVisitRoom();
}

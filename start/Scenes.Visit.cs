// The host's part of the VisitRoom scene: a friend's room, shown by VisitPresenter. It holds the
// Room's camera rig and houses, and a menu whose panels are blank (closed); the friend's saved
// items come from the Room's item prefabs ("ItemPrefabs/<name>", built with the Room).
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void BuildVisitRoom()
    {
        BuildRoomCamera();
        Transform houses = BuildHouses();

        // The Room's panels went with the Room.
        RoomPanels.Clear();
        GameObject canvas = SceneKit.Root("Canvas");
        canvas.tag = "View";
        canvas.AddComponent<Canvas>();
        var presenter = canvas.AddComponent<VisitPresenter>();
        presenter.view = BuildMenu(canvas, null);
        presenter.outlineMat = new Material();
        SceneKit.Set(presenter, "roomTransforms", houses);
        presenter.homeButton = SceneKit.Child<Button>(canvas, "homeButton");
    }
}

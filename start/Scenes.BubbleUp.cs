// The host's part of the "BubbleUp" scene: the canvas (panels, buttons, texts, the leaderboard
// panel with its list), the world (the bubble with its Rigidbody2D and collider, the first
// section, the pool of sections built from levelParts.xml) and the camera that follows the bubble.
// A section holds, in this order, its background, walls and obstacles (tagged "obstacle") and
// coins (tagged "coin"): LevelPartManager restores the coins under child 3.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    static partial void BuildBubbleUp()
    {
        GameObject canvas = SceneKit.Root("Canvas");

        GameObject row = SceneKit.Prefab("LeaderboardEntity");
        SceneKit.Add<LeaderboardEntity>(row);
        GameObject board = SceneKit.Child(canvas, "Leaderboard");
        PresenterLeaderboard leaderboard = board.AddComponent<PresenterLeaderboard>();
        leaderboard.view = SceneKit.Child<ViewLeaderboard>(board, "Panel");
        leaderboard.view.gameObject.SetActive(false);
        InfiniteScroll scroll = SceneKit.Child<InfiniteScroll>(leaderboard.view.gameObject, "Scroll");
        scroll.Prefab = row;
        SceneKit.Set(leaderboard, "scroll", scroll);

        GameObject world = SceneKit.Root("World");
        GameObject bubble = SceneKit.Child(world, "Bubble");
        bubble.AddComponent<Rigidbody2D>();
        bubble.AddComponent<Animator>();
        bubble.AddComponent<TrailRenderer>();
        bubble.AddComponent<Collider2D>();

        LevelPartManager parts = SceneKit.Child<LevelPartManager>(world, "LevelParts");
        parts.prefabs = new List<GameObject>();
        parts.pool = new List<GameObject>();
        foreach (LevelPart part in ServiceXml.Instance.listLevelPart)
            parts.prefabs.Add(BubbleUpSection(part.prefab));
        GameObject first = BubbleUpSection("LevelPart_start");
        first.transform.SetParent(world.transform, false);
        first.SetActive(true);

        ViewPresenterBubbleUp view = canvas.AddComponent<ViewPresenterBubbleUp>();
        view.presenterLeaderboard = leaderboard;
        view.bubble = bubble.AddComponent<BubbleBehaviour>();
        view.levelPartManager = parts;
        view.parentWorld = world.transform;
        view.goLevelPartCurrent = first;
        foreach (string sprite in new[] { "gameOverBubbleUpSpr1", "gameOverBubbleUpSpr2", "gameOverBestSpr", "gameOverNewBestSpr1", "gameOverNewBestSpr2" })
            SceneKit.Set(view, sprite, Resources.Load<Sprite>("Sprites/BubbleUp/" + sprite));
        SceneKit.Fill(view);
        BubbleUpButton back = view.btnBack.gameObject.AddComponent<BubbleUpButton>();
        SceneKit.Set(back, "distance", 10f);
        SceneKit.Set(back, "time", 0.1f);

        GameObject camera = SceneKit.Root("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>().orthographic = true;
        camera.transform.position = new Vector3(0f, 6f, -10f);
        BubbleUpCameraBehaviour follow = camera.AddComponent<BubbleUpCameraBehaviour>();
        follow.target = bubble.transform;
        follow.btnPlay = view.btnPlay.gameObject;
    }

    /// <summary>A section 100 high: walls at the sides, an obstacle in the middle, coins up the way.</summary>
    private static GameObject BubbleUpSection(string name)
    {
        GameObject section = SceneKit.Prefab(name);
        SceneKit.Child(section, "Background");
        GameObject walls = SceneKit.Child(section, "Walls");
        BubbleUpThing(walls, "WallLeft", "obstacle", new Vector3(-4f, 0f, 0f));
        BubbleUpThing(walls, "WallRight", "obstacle", new Vector3(4f, 0f, 0f));
        GameObject obstacles = SceneKit.Child(section, "Obstacles");
        BubbleUpThing(obstacles, "Spikes", "obstacle", new Vector3(1.5f, 25f, 0f));
        GameObject coins = SceneKit.Child(section, "Coins");
        for (int i = 0; i < 4; i++)
            BubbleUpThing(coins, "Coin" + i, "coin", new Vector3(-1f + i, 10f + 20f * i, 0f));
        return section;
    }

    private static void BubbleUpThing(GameObject parent, string name, string tag, Vector3 position)
    {
        GameObject thing = SceneKit.Child(parent, name);
        thing.tag = tag;
        thing.transform.localPosition = position;
        thing.AddComponent<Collider2D>();
    }
}

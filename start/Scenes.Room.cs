// The host's part of the Room scene: the camera rig, the houses (floor and walls), the player, the
// room's item prefabs, the menu and HUD (with the panels other parts registered in RoomPanels),
// the reward placement bar, the mini-game prompt and the rate-us prompt.
using System;
using System.Collections.Generic;
using System.Reflection;
using Cinemachine;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The room's props: the interaction each item prefab of that name carries.</summary>
    public static readonly Dictionary<string, Type> RoomProps = new Dictionary<string, Type>
    {
        { "room_D0_refrigerator", typeof(DrinkInteraction) },
        { "items_furniture1_armchair", typeof(SittingInteraction) },
        { "items_furniture3_tvstand", typeof(ObserveInteraction) },
        { "items_toys_robot", typeof(DanceInteraction) },
        { "items_pirate_hook", typeof(WeaponInteration) },
        { "items_casino_slots", typeof(SlotsInteraction) },
        { "items_retrogames_arcade", typeof(BubbleUpInteraction) },
    };

    /// <summary>Mesh sizes of the items that are not one unit cube (the saved starters stand on the floor).</summary>
    private static readonly Dictionary<string, Vector3> ItemSizes = new Dictionary<string, Vector3>
    {
        { "room_D0_refrigerator", new Vector3(1f, 4.244396f, 1f) },
        { "room_D0_trashbin", new Vector3(0.8f, 1.26f, 0.8f) },
    };

    /// <summary>Half the width of each house's floor, by house number (the camera's pan range).</summary>
    private static readonly float[] HouseHalfWidths = { 14f, 17f, 24f, 29f, 33f };

    /// <summary>The room's back wall: the floor runs from here to z = 0, the front of the room.</summary>
    public const float RoomDepth = 12f;

    /// <summary>Where the player stands when the room loads.</summary>
    public static readonly Vector3 PlayerStart = new Vector3(0f, 0f, -4f);

    /// <summary>Where a reward waits, in front of the room, until it is dragged in.</summary>
    public static readonly Vector3 ParkingSpot = new Vector3(0f, 2f, 3f);

    /// <summary>
    /// The Room's objects for the hooks that run after BuildRoom (its roots are asleep until the
    /// scene wakes, so GameObject.Find does not see them yet).
    /// </summary>
    public static Camera RoomCamera { get; private set; }
    public static GameObject RoomPlayer { get; private set; }
    public static GameObject RoomCanvas { get; private set; }
    public static ViewMenu RoomMenu { get; private set; }
    public static EventGenerator RoomBar { get; private set; }

    static partial void BuildRoom()
    {
        Camera camera = RoomCamera = BuildRoomCamera();
        Transform houses = BuildHouses();
        BuildItemPrefabs();
        RoomPlayer = BuildPlayer(camera);
        SceneKit.Root("EventSystem").AddComponent<EventSystem>();

        GameObject canvas = RoomCanvas = SceneKit.Root("Canvas");
        canvas.tag = "View";
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<GraphicRaycaster>();
        var canvasRect = (RectTransform)canvas.transform;
        canvasRect.sizeDelta = new Vector2(Screen.width, Screen.height);
        canvasRect.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);

        EventGenerator bar = RoomBar = BuildPlacementBar(canvas, camera);
        ViewMenu view = RoomMenu = BuildMenu(canvas, bar.gameObject);
        var presenter = canvas.AddComponent<PresenterMenu>();
        presenter.view = view;
        presenter.outlineMat = new Material();
        SceneKit.Set(presenter, "roomTransforms", houses);
        SceneKit.Fill(presenter);
        presenter.notificationSpine.startingAnimation = "notification";
        presenter.notificationSpine.gameObject.SetActive(false);

        var rewards = SceneKit.Child<RewardPresenter>(canvas, "RewardPresenter");
        SceneKit.Set(rewards, "cam", camera.gameObject);
        SceneKit.Set(rewards, "myCanvas", canvas.GetComponent<Canvas>());
        SceneKit.Set(rewards, "rewardTransformationBar", bar.gameObject);
        SceneKit.Set(rewards, "deleteBtn", SceneKit.Get<Button>(bar, "deleteBtn").gameObject);
        SceneKit.Set(rewards, "rewardRotation", SceneKit.Get<Slider>(bar, "rotateSlider"));
        SceneKit.Set(rewards, "rewardScale", SceneKit.Get<Slider>(bar, "scaleSlider"));
        SceneKit.Fill(rewards);
        rewards.bar.gameObject.SetActive(false);
        SceneKit.Get<Animator>(rewards, "longTouchAnimator").gameObject.SetActive(false);

        GameObject room = SceneKit.Root("Room");
        var points = room.AddComponent<PointsActionsAnimations>();
        SceneKit.Set(points, "sliderScaleReward", SceneKit.Get<Slider>(bar, "scaleSlider"));
        SceneKit.Set(points, "sliderRotationReward", SceneKit.Get<Slider>(bar, "rotateSlider"));
        SceneKit.Set(points, "deleteReward", SceneKit.Get<Button>(bar, "deleteBtn"));
        SceneKit.Set(points, "arrowAnimation", SceneKit.Get<GameObject>(bar, "arrowAnimation"));
        SceneKit.Set(points, "anchor", SceneKit.Get<Image>(bar, "anchor").gameObject);
        SceneKit.Child(room, "BoxSizeItem").transform.position = ParkingSpot;

        BuildGamePrompt(canvas);
        BuildRateUs(canvas);
        BuildCoinFlight(canvas);
    }

    /// <summary>The main camera (tagged MainCamera) with its behaviours, and the virtual cameras CMMain (live), CMCustomize and CMDialogues.</summary>
    public static Camera BuildRoomCamera()
    {
        GameObject go = SceneKit.Root("Main Camera");
        go.tag = "MainCamera";
        go.transform.position = new Vector3(0f, 10f, 10f);
        go.transform.rotation = Quaternion.Euler(40f, 180f, 0f);
        var camera = go.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 10f;
        go.AddComponent<CinemachineBrain>();
        go.AddComponent<CameraMotor>();
        go.AddComponent<CameraBehaviour>();
        go.AddComponent<CameraMove>();
        go.AddComponent<ScreenShare>();

        GameObject rig = SceneKit.Root("Virtual Cameras");
        foreach (string name in new[] { "CMMain", "CMCustomize", "CMDialogues" })
        {
            var vcam = SceneKit.Child<CinemachineVirtualCamera>(rig, name);
            vcam.transform.position = go.transform.position;
            vcam.transform.rotation = go.transform.rotation;
        }
        rig.transform.Find("CMMain").GetComponent<CinemachineVirtualCamera>().Priority = 20;
        return camera;
    }

    /// <summary>One child a house (PresenterMenu shows the current one): a floor tagged Floor, named "floor", and three walls tagged Wall.</summary>
    public static Transform BuildHouses()
    {
        GameObject houses = SceneKit.Root("Rooms");
        for (int i = 0; i < HouseHalfWidths.Length; i++)
        {
            GameObject house = SceneKit.Child(houses, "house_" + i);
            float half = HouseHalfWidths[i];
            Block(house, "floor", "Floor", new Vector3(0f, -0.5f, -RoomDepth / 2f), new Vector3(half * 2f, 1f, RoomDepth));
            Block(house, "wall_back", "Wall", new Vector3(0f, 5f, -RoomDepth - 0.5f), new Vector3(half * 2f, 10f, 1f));
            Block(house, "wall_left", "Wall", new Vector3(half + 0.5f, 5f, -RoomDepth / 2f), new Vector3(1f, 10f, RoomDepth));
            Block(house, "wall_right", "Wall", new Vector3(-half - 0.5f, 5f, -RoomDepth / 2f), new Vector3(1f, 10f, RoomDepth));
        }
        return houses.transform;
    }

    private static void Block(GameObject parent, string name, string tag, Vector3 center, Vector3 size)
    {
        GameObject block = SceneKit.Child(parent, name);
        block.tag = tag;
        block.transform.position = center;
        block.AddComponent<BoxCollider>().size = size;
    }

    /// <summary>
    /// "ItemPrefabs/&lt;prefab&gt;" for each room reward (floor, on a surface, on a wall): a mesh with its
    /// collider, a RewardTransformation bound to its place, a RewardHolder (so a long press finds it
    /// by name), and, for the props, their interaction with a "front" where the player stands.
    /// </summary>
    public static void BuildItemPrefabs()
    {
        foreach (Reward reward in ServiceXml.Instance.rewards)
        {
            if (reward.location_name != "floor" && reward.location_name != "onplain" && reward.location_name != "wall") continue;

            Vector3 size = ItemSizes.TryGetValue(reward.prefab, out Vector3 s) ? s : Vector3.one;
            GameObject item = SceneKit.Prefab(reward.prefab);
            item.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, size) };
            item.AddComponent<MeshRenderer>();
            item.AddComponent<BoxCollider>().size = size;
            item.AddComponent<NavMeshObstacle>();
            var transformation = item.AddComponent<RewardTransformation>();
            transformation.typeBinding = reward.location_name == "wall" ? RewardTransformation.TypeBinding.Wall
                : reward.location_name == "onplain" ? RewardTransformation.TypeBinding.OnPlane : RewardTransformation.TypeBinding.Floor;
            transformation.isConfrimRotation = reward.location_name == "wall";
            transformation.isDeleteReward = true;
            transformation.MaxPercentageScale = 30f;
            transformation.MinPercentageScale = 30f;
            item.AddComponent<RewardHolder>();

            if (RoomProps.TryGetValue(reward.prefab, out Type interaction))
            {
                if (interaction == typeof(SittingInteraction))
                {
                    // The girlfriend's grab point (PointsActionsAnimations): the first child, tagged Point.
                    GameObject point = SceneKit.Child(item, "Point");
                    point.tag = "Point";
                    point.AddComponent<TypeAnimation>().typeAnimation = "Journal";
                }
                var prop = (PropBehaviour)item.AddComponent(interaction);
                prop.front = SceneKit.Child(item, "front").transform;
                prop.front.localPosition = new Vector3(0f, -size.y / 2f, size.z / 2f + 0.8f);
            }
            Resources.Add("ItemPrefabs/" + reward.prefab, item);
        }
    }

    /// <summary>The player, tagged and named "Player", on layer 9, with a weapon in hand (hidden) for each weapon prop.</summary>
    private static GameObject BuildPlayer(Camera camera)
    {
        GameObject player = SceneKit.Root("Player");
        player.tag = "Player";
        player.layer = 9;
        player.transform.position = PlayerStart;
        player.AddComponent<Animator>();
        player.AddComponent<NavMeshAgent>();
        var body = player.AddComponent<BoxCollider>();
        body.center = new Vector3(0f, 1f, 0f);
        body.size = new Vector3(0.6f, 2f, 0.6f);

        var walker = player.AddComponent<PlayerBehaviour>();
        // The point that has to reach a prop's front: half a step ahead of the player.
        Transform point = SceneKit.Child<Transform>(player, "point");
        point.localPosition = new Vector3(0f, 0f, 0.5f);
        SceneKit.Set(walker, "point", point);

        var interactions = player.AddComponent<InteractObjectPlayer>();
        SceneKit.Set(interactions, "cam", camera);
        var weapons = new List<GameObject>();
        foreach (KeyValuePair<string, Type> prop in RoomProps)
        {
            if (prop.Value != typeof(WeaponInteration)) continue;
            GameObject weapon = SceneKit.Child(player, prop.Key);
            weapon.SetActive(false);
            weapons.Add(weapon);
        }
        SceneKit.Set(interactions, "listWeapons", weapons);
        player.AddComponent<Weapons>();
        return player;
    }

    /// <summary>
    /// The placement bar (EventGenerator): confirm, delete, rotation and scale sliders, the anchor
    /// that drags the item and the storage's reward popup of a first placing (one object that both
    /// show or hide), wired as the scene wires them. The bar is hidden until an item is placed
    /// or selected, but its EventGenerator woke with the scene (as the bar was live when the scene
    /// loaded), so it already listens when the first item comes.
    /// </summary>
    private static EventGenerator BuildPlacementBar(GameObject canvas, Camera camera)
    {
        var bar = new GameObject("CustomizeBar");
        var events = bar.AddComponent<EventGenerator>();
        SceneKit.Set(events, "customizeBar", bar);
        SceneKit.Set(events, "cam", camera.transform);
        SceneKit.Set(events, "anchorAvailable", Resources.Load<Sprite>("Sprites/AnchorAvailable"));
        SceneKit.Set(events, "anchorUnvailable", Resources.Load<Sprite>("Sprites/AnchorUnavailable"));
        var confirm = SceneKit.Child<Button>(bar, "ConfrimBtn");
        var delete = SceneKit.Child<Button>(bar, "DeleteBtn");
        SceneKit.Set(events, "confirmBtn", confirm);
        SceneKit.Set(events, "deleteBtn", delete);
        GameObject popup = SceneKit.Get<GameObject>(RoomPanels["storagePanel"].transform.parent.GetComponent<PresenterStorageNew>(), "rewardPlacement");
        popup.transform.SetParent(bar.transform, false);
        SceneKit.Set(events, "rewardPlacement", popup);
        SceneKit.Fill(events);

        confirm.onClick.AddListener(events.ConfrimBtn);
        delete.onClick.AddListener(events.DeleteObject);
        var rotate = SceneKit.Get<Slider>(events, "rotateSlider");
        rotate.maxValue = 360f;
        rotate.onValueChanged.AddListener(_ => events.Rotation());
        OnPointer(rotate, EventTriggerType.PointerDown, events.OnPointerDownSliderRotation);
        OnPointer(rotate, EventTriggerType.PointerUp, events.OnPointerUpSliderRotation);
        var scale = SceneKit.Get<Slider>(events, "scaleSlider");
        scale.onValueChanged.AddListener(_ => events.Scale());
        OnPointer(scale, EventTriggerType.PointerUp, events.ScaleUp);
        var anchor = SceneKit.Get<Image>(events, "anchor");
        OnPointer(anchor, EventTriggerType.PointerDown, events.AnchorDown);
        OnPointer(anchor, EventTriggerType.PointerUp, events.AnchorUp);

        bar.SetActive(false);
        bar.transform.SetParent(canvas.transform, false);
        return events;
    }

    private static void OnPointer(Component target, EventTriggerType type, Action action)
    {
        EventTrigger trigger = target.GetComponent<EventTrigger>() ?? target.gameObject.AddComponent<EventTrigger>();
        var entry = new EventTrigger.Entry { eventID = type };
        entry.callback.AddListener(_ => action());
        trigger.triggers.Add(entry);
    }

    /// <summary>
    /// ViewMenu with its panels: first the ones registered in RoomPanels under the name of the
    /// ViewMenu field, then blank ones for the rest (closed, as the badges are); the stats and
    /// navigation bars slide, so they are rect transforms.
    /// </summary>
    public static ViewMenu BuildMenu(GameObject canvas, GameObject placementBar)
    {
        var view = canvas.AddComponent<ViewMenu>();
        foreach (KeyValuePair<string, GameObject> panel in RoomPanels)
        {
            if (typeof(ViewMenu).GetField(panel.Key) != null) SceneKit.Set(view, panel.Key, panel.Value);
        }
        view.statsPanel = SceneKit.Child<RectTransform>(canvas, "statsPanel").gameObject;
        view.navigationPanel = SceneKit.Child<RectTransform>(canvas, "navigationPanel").gameObject;
        view.rewardTranformationBar = placementBar;
        SceneKit.Fill(view);

        foreach (FieldInfo field in typeof(ViewMenu).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (field.FieldType != typeof(GameObject) || RoomPanels.ContainsKey(field.Name)) continue;
            if (field.Name == "statsPanel" || field.Name == "navigationPanel") continue;
            ((GameObject)field.GetValue(view)).SetActive(false);
        }
        return view;
    }

    /// <summary>GameInteraction's prompt: yes starts the announced game, no drops it; either closes the prompt.</summary>
    private static void BuildGamePrompt(GameObject canvas)
    {
        var game = SceneKit.Child<GameInteraction>(canvas, "GameInteraction");
        GameObject prompt = SceneKit.Child(game.gameObject, "notificationGame");
        SceneKit.Set(game, "notificationGame", prompt);
        var yes = SceneKit.Child<Button>(prompt, "btnYes");
        yes.onClick.AddListener(game.PlayGameInteraction);
        yes.onClick.AddListener(() => prompt.SetActive(false));
        var no = SceneKit.Child<Button>(prompt, "btnNo");
        no.onClick.AddListener(game.CancelGameInteraction);
        no.onClick.AddListener(() => prompt.SetActive(false));
        prompt.SetActive(false);
    }

    /// <summary>The coins that fly to the counters when a reward is first placed (1068): start and end points side by side.</summary>
    private static void BuildCoinFlight(GameObject canvas)
    {
        var flight = SceneKit.Child<MoveCurrency>(canvas, "MoveCurrency");
        foreach (string coin in new[] { "softCurrencyPrefab", "hardCurrencyPrefab" })
        {
            SceneKit.Set(flight, coin, SceneKit.Prefab<Image>(coin).gameObject);
        }
        SceneKit.Fill(flight);
    }

    private static void BuildRateUs(GameObject canvas)
    {
        var rate = SceneKit.Child<RateUs>(canvas, "RateUs");
        GameObject panel = SceneKit.Child(rate.gameObject, "panel");
        SceneKit.Set(rate, "panel", panel);
        foreach (string button in new[] { "laterBtn", "neverBtn", "rateBtn" })
        {
            SceneKit.Set(rate, button, SceneKit.Child<Button>(panel, button));
        }
        panel.SetActive(false);
    }
}

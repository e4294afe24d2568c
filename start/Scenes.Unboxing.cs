// The host's part of the Unboxing scene: what its scene file would hold. PresenterUnboxing with
// ViewUnboxing and their views (upgrades, boosts, health bar, item reveal, idle items, panels),
// the click area that taps land on with its click animations, the box prefabs, the helpers, the
// box delivery with its truck and cooldown panel, the drone, the damage labels, the boost effects
// and the camera rig (the selection camera above the tapping one, so leaving selection blends).
using System.Collections.Generic;
using Cinemachine;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Each name becomes a box prefab with a BoxBehaviour and an Animator, registered as
    /// "Prefabs/&lt;name&gt;". The prefabs are registered before any scene object is built.
    /// </summary>
    private static readonly string[] UnboxingBoxTypes = { "box_cardboard", "box_wood", "box_metall", "box_silver", "box_stone" };
    /// <summary>
    /// Each boost gets a button under boostsPanel and a ViewBoost entry. The count of boosts also
    /// sets how many upgrade rows there are.
    /// </summary>
    private static readonly string[] UnboxingBoosts = { "dynamite", "hammer", "jackhammer", "rage" };
    /// <summary>
    /// Each helper gets a Helper child, a preview sprite and an upgrade row. view.helpers and
    /// view.helperPreviews are both filled in this order, so index i names the same helper in both.
    /// </summary>
    private static readonly string[] UnboxingHelpers = { "girl", "grandpa", "gardener", "fighter", "alien", "unicorn" };

    /// <summary>The Unboxing scene's view, whose panels other parts of the scene fill.</summary>
    public static ViewUnboxing UnboxingView { get; private set; }

    /// <summary>The Unboxing scene's box delivery (the item reveal hides and shows its cooldown panel).</summary>
    public static BoxSpawner UnboxingBoxSpawner { get; private set; }

    /// <summary>
    /// Builds the box prefabs, the camera rig, the canvas with its view, the presenter and then the
    /// helpers. The helper loop adds to view.helpers, which BuildUnboxingView creates, so it must
    /// run after the view exists. Build then calls BuildUnboxingItemReveal, which can reach the
    /// view and spawner through UnboxingView and UnboxingBoxSpawner, both set here.
    /// </summary>
    static partial void BuildUnboxing()
    {
        foreach (string type in UnboxingBoxTypes)
        {
            GameObject box = SceneKit.Prefab(type);
            // The box's animator is an Animator added to the same prefab object.
            SceneKit.Add<BoxBehaviour>(box).boxAnimator = box.AddComponent<Animator>();
            Resources.Add("Prefabs/" + type, box);
        }

        GameObject root = SceneKit.Root("Unboxing");

        GameObject rig = SceneKit.Child(root, "Cameras");
        Camera camera = SceneKit.Child<Camera>(rig, "Main Camera");
        camera.gameObject.tag = "MainCamera";
        CinemachineBrain brain = camera.gameObject.AddComponent<CinemachineBrain>();
        CinemachineVirtualCamera tappingVCam = SceneKit.Child<CinemachineVirtualCamera>(rig, "TappingVCam");
        CinemachineVirtualCamera selectingVCam = SceneKit.Child<CinemachineVirtualCamera>(rig, "SelectingVCam");
        // The selecting camera sits 10 above the tapping one, so the brain picks it whenever it is
        // active. Deactivating it hands over to the tapping camera as a blend. It starts inactive,
        // so the tapping camera goes live first, with a cut.
        selectingVCam.Priority = tappingVCam.Priority + 10;
        selectingVCam.gameObject.SetActive(false);

        GameObject canvas = SceneKit.Child(root, "Canvas");
        canvas.AddComponent<Canvas>();
        // The canvas gets a screen-sized rect pivoted at its bottom left.
        ScreenRect(canvas.transform);
        // The same view is stored in the static property and in the local variable.
        ViewUnboxing view = UnboxingView = BuildUnboxingView(canvas);

        var presenterGo = SceneKit.Child(root, "PresenterUnboxing");
        PresenterUnboxing presenter = presenterGo.AddComponent<PresenterUnboxing>();
        presenter.unboxingView = view;
        presenter.droneController = BuildDrone(canvas);
        // The presenter and the static UnboxingBoxSpawner hold the same spawner.
        presenter.boxSpawner = UnboxingBoxSpawner = BuildBoxSpawner(root, canvas);
        presenter.damageTextSpawner = BuildDamageSpawner(root);
        SceneKit.Set(presenter, "cameraBrain", brain);
        SceneKit.Set(presenter, "tappingVCam", tappingVCam);
        SceneKit.Set(presenter, "selectingVCam", selectingVCam);
        // Three children of the click area, ClickBasic0 to ClickBasic2, one per basic click type.
        SceneKit.Set(presenter, "clickBasic", ClickAnimations(view.btnClickArea.gameObject, "ClickBasic",
            AnimationClick.Type.CLICK_BASIC_ONE, AnimationClick.Type.CLICK_BASIC_TWO, AnimationClick.Type.CLICK_BASIC_THREE));
        // new AnimationClick.Type[3] holds three default values of the enum. The rage set
        // therefore also has three children, ClickRage0 to ClickRage2, all of the default type.
        SceneKit.Set(presenter, "clickRage", ClickAnimations(view.btnClickArea.gameObject, "ClickRage", new AnimationClick.Type[3]));
        SceneKit.Add<BoostVfxManager>(presenterGo);
        // "pizza" and notificationSpine are not assigned in this file, and they are read only
        // after this Fill.
        SceneKit.Fill(presenter);
        SceneKit.Get<GameObject>(presenter, "pizza").SetActive(false);
        presenter.notificationSpine.startingAnimation = "notification";
        presenter.notificationSpine.gameObject.SetActive(false);

        GameObject helpers = SceneKit.Child(root, "Helpers");
        foreach (string name in UnboxingHelpers)
        {
            // Each helper is a child named after it, and hisName repeats that name.
            Helper helper = SceneKit.Child<Helper>(helpers, name);
            helper.hisName = name;
            helper.animator = helper.gameObject.AddComponent<Animator>();
            // Only the alien gets HelperEffects.
            if (name == "alien") SceneKit.Add<HelperEffects>(helper.gameObject);
            view.helpers.Add(helper);
        }

        UnboxingCustomizer customizer = SceneKit.Child<UnboxingCustomizer>(root, "UnboxingCustomizer");
        customizer.unboxingDecorView.Add(SceneKit.Child(customizer.gameObject, "Decor"));
    }

    private static ViewUnboxing BuildUnboxingView(GameObject canvas)
    {
        GameObject go = SceneKit.Child(canvas, "ViewUnboxing");
        ViewUnboxing view = go.AddComponent<ViewUnboxing>();

        // The click area covers the screen from its bottom left corner, where the tap animations go.
        view.btnClickArea = SceneKit.Child<Button>(go, "ClickArea");
        // The click button covers the whole screen.
        ScreenRect(view.btnClickArea.transform);

        view.txtBoxesLeft = SceneKit.Child<TextMeshProUGUI>(SceneKit.Child(go, "BoxTracker"), "BoxesLeft");
        view.coinsTxt = SceneKit.Child<TextMeshProUGUI>(SceneKit.Child(go, "Coins"), "CoinsText");
        GameObject coinFlight = SceneKit.Child(go, "CoinFlight");
        view.coinStartPosition = SceneKit.Child<Transform>(coinFlight, "Start");
        view.coinEndPosition = SceneKit.Child<Transform>(coinFlight, "End");
        // The coin prefab has an Image and is registered as "Unboxing/Coin".
        view.coinPrefab = UnboxingPrefab("Coin", typeof(Image));

        // The upgrade button's second child is its badge, holding the first text under the button.
        view.btnUpgrade = SceneKit.Child<Button>(go, "btnUpgrade");
        SceneKit.Child<Image>(view.btnUpgrade.gameObject, "Icon");
        GameObject badge = SceneKit.Child(view.btnUpgrade.gameObject, "Badge");
        SceneKit.Child<TextMeshProUGUI>(badge, "Count");
        // The badge starts hidden.
        badge.SetActive(false);

        view.panelUpgrade = SceneKit.Child(go, "panelUpgrade");
        view.upgradesScrollContent = SceneKit.Child<Transform>(view.panelUpgrade, "Content");
        // One row for the tap, each boost, the critical hit and each helper, as FillUpgradeMenu reads them.
        view.itemsUpgradingView = new List<ViewItemUpgrade>();
        // With 4 boosts and 6 helpers this makes 2 + 4 + 6 = 12 rows, named Upgrade0 to Upgrade11.
        for (int i = 0; i < 2 + UnboxingBoosts.Length + UnboxingHelpers.Length; i++)
            view.itemsUpgradingView.Add(SceneKit.Add<ViewItemUpgrade>(SceneKit.Child(view.upgradesScrollContent.gameObject, "Upgrade" + i)));

        view.boostsPanel = SceneKit.Child(go, "boostsPanel");
        view.boostsView = new List<ViewBoost>();
        foreach (string boost in UnboxingBoosts)
        {
            Button button = SceneKit.Child<Button>(view.boostsPanel, boost);
            // Every boost button gets its own Animator. Its ViewBoost ties the boost's name to the
            // button, the cooldown image and the cooldown text.
            button.gameObject.AddComponent<Animator>();
            view.boostsView.Add(new ViewBoost
            {
                boostName = boost,
                btnBoost = button,
                imgCooldown = SceneKit.Child<Image>(button.gameObject, "Cooldown"),
                txtCooldown = SceneKit.Child<TextMeshProUGUI>(button.gameObject, "CooldownText")
            });
        }

        // The item reveal: two rows of four cards.
        view.panelShowItems = SceneKit.Child(go, "panelShowItems");
        // Two transforms taken from the panel under the "Row" name, one per row of cards.
        view.rows = SceneKit.Children<Transform>(view.panelShowItems, "Row", 2);
        view.itemPreviewPrefab = ItemPreviewPrefab("Unboxing/ItemPreview");

        view.idleItemsPanel = SceneKit.Child(go, "idleItemsPanel");
        view.idleItemScroll = SceneKit.Child<Transform>(view.idleItemsPanel, "Content");
        // No component is passed here, so each idle prefab takes the "Picture" Image child
        // instead.
        view.idleItemPrefab = UnboxingPrefab("IdleItem", null);
        view.idleItemPrefabRare = UnboxingPrefab("IdleItemRare", null);
        view.helpers = new List<Helper>();
        view.helperPreviews = new List<Sprite>();
        foreach (string helper in UnboxingHelpers)
            view.helperPreviews.Add(Resources.Load<Sprite>("Sprites/helperPreview_" + helper));
        view.modifyItemList = new List<GameObject>();

        // Many of the hidden panels below, such as panelStore and quitPanel, are not assigned in
        // this method. The hiding therefore comes after Fill, and every listed object starts
        // inactive.
        SceneKit.Fill(view);
        foreach (GameObject hidden in new[] { view.panelUpgrade, view.panelRecycle, view.panelRecycleNotAvailable,
            view.panelShowItems, view.idleItemsPanel, view.idleItemsNotificationBTN.gameObject, view.panelStore,
            view.panelStoreNotAvailable, view.panelAchievements, view.achievementsNotification, view.panelSettings,
            view.panelQuests, view.notificationQuests, view.quitPanel, view.levelUpPanel, view.helperPreviewPanel,
            view.panelLevelInfo, view.confirmationPanel })
            hidden.SetActive(false);
        return view;
    }

    /// <summary>A prefab of one object with the given UI component, or of a blank root whose first
    /// child has an Image (an idle item: its picture).</summary>
    private static GameObject UnboxingPrefab(string name, System.Type component)
    {
        GameObject prefab = SceneKit.Prefab(name);
        // A non-null component is added to the prefab root. With null, the prefab gets a "Picture"
        // child with an Image.
        if (component != null) prefab.AddComponent(component);
        else SceneKit.Child<Image>(prefab, "Picture");
        // The prefab is both registered as "Unboxing/<name>" and returned, so callers can also
        // store it in a field directly.
        Resources.Add("Unboxing/" + name, prefab);
        return prefab;
    }

    /// <summary>
    /// Makes one child per type, named name plus its index, each with an Animator and an
    /// AnimationClick of that type. An empty types array returns an empty list.
    /// </summary>
    private static List<AnimationClick> ClickAnimations(GameObject area, string name, params AnimationClick.Type[] types)
    {
        var clicks = new List<AnimationClick>();
        for (int i = 0; i < types.Length; i++)
        {
            GameObject go = SceneKit.Child(area, name + i);
            go.AddComponent<Animator>();
            AnimationClick click = go.AddComponent<AnimationClick>();
            click.type = types[i];
            clicks.Add(click);
        }
        return clicks;
    }

    private static DroneBehaviour BuildDrone(GameObject canvas)
    {
        GameObject go = SceneKit.Child(canvas, "Drone");
        DroneBehaviour drone = go.AddComponent<DroneBehaviour>();
        drone.waypoints = SceneKit.Children<RectTransform>(go, "Waypoint", 3);
        // The waypoints sit on a line at y 600. i = 0, 1 and 2 give x = -600, 0 and 600.
        for (int i = 0; i < drone.waypoints.Length; i++) drone.waypoints[i].anchoredPosition = new Vector2(-600f + 600f * i, 600f);
        Image body = SceneKit.Child<Image>(go, "DroneBody");
        drone.drone = body.rectTransform;
        // The body starts at scale zero, so nothing shows until something scales it up.
        drone.drone.localScale = Vector3.zero;
        drone.droneButton = body.gameObject.AddComponent<Button>();
        drone.droneAnimation = SceneKit.Child<SkeletonGraphic>(body.gameObject, "Spine");
        drone.coinPrefab = UnboxingPrefab("DroneCoin", typeof(Image));
        // The reward prefab gets an "Amount" text child. It is registered by hand because it is
        // built outside UnboxingPrefab.
        drone.coinsRewardPrefab = SceneKit.Prefab("DroneCoins");
        SceneKit.Child<TextMeshProUGUI>(drone.coinsRewardPrefab, "Amount");
        Resources.Add("Unboxing/DroneCoins", drone.coinsRewardPrefab);
        drone.noAdsPanel = SceneKit.Child<Image>(go, "NoAdsPanel").rectTransform;
        // The no-ads panel starts hidden.
        drone.noAdsPanel.gameObject.SetActive(false);
        SceneKit.Fill(drone);
        return drone;
    }

    private static BoxSpawner BuildBoxSpawner(GameObject root, GameObject canvas)
    {
        BoxSpawner spawner = SceneKit.Child(root, "BoxSpawner").AddComponent<BoxSpawner>();
        // The spawner hangs under the scene root, but its cooldown panel hangs under the canvas.
        // The panel starts hidden, and the item reveal reaches it through UnboxingBoxSpawner.
        spawner.cooldownPanel = SceneKit.Child(canvas, "CooldownPanel");
        spawner.txtCooldown = SceneKit.Child<TextMeshProUGUI>(spawner.cooldownPanel, "TimeLeft");
        spawner.cooldownPanel.SetActive(false);
        // The truck gets an Animator and is linked to the spawner.
        Truck truck = SceneKit.Add<Truck>(SceneKit.Child(root, "Truck"));
        truck.animator = truck.gameObject.AddComponent<Animator>();
        spawner.truck = truck;
        return spawner;
    }

    private static FlyingDamageSpawner BuildDamageSpawner(GameObject root)
    {
        FlyingDamageSpawner spawner = SceneKit.Child(root, "DamageTexts").AddComponent<FlyingDamageSpawner>();
        // The spawner's list holds a single spawn point.
        SceneKit.Set(spawner, "spawnPoints", new List<Transform> { SceneKit.Child<Transform>(spawner.gameObject, "SpawnPoint") });
        // Each string is both the spawner field it fills and the "Unboxing/<name>" key of its
        // prefab. These prefabs get TextMeshPro, not TextMeshProUGUI.
        foreach (string prefab in new[] { "regularHitsPrefab", "criticalHitsPrefab", "dynamitePrefab", "jackHammerPrefab", "hammerPrefab" })
            SceneKit.Set(spawner, prefab, UnboxingPrefab(prefab, typeof(TextMeshPro)));
        SceneKit.Fill(spawner);
        return spawner;
    }

    /// <summary>A rect the size of the screen, pivoted at its bottom left corner.</summary>
    private static void ScreenRect(Transform transform)
    {
        // An existing RectTransform is reused; otherwise one is added.
        RectTransform rect = transform as RectTransform ?? (RectTransform)transform.gameObject.AddComponent(typeof(RectTransform));
        rect.pivot = Vector2.zero;
        // The size is read from Screen at build time. A 1080×1920 screen gives a sizeDelta of
        // (1080, 1920), and the rect is not resized later by this code.
        rect.sizeDelta = new Vector2(Screen.width, Screen.height);
    }
}

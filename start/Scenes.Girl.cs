// The Room's girlfriend part: the player's wardrobe and the outfit menu (CustomizerPlayer), the
// girlfriends' prefabs (the room puts a saved one back, PresenterGirl brings a new one in), her
// notification icon, and the dialogue panel with DialogViewPresenter on an object that stays
// active (it hears the first 1020 while the panel is still closed).
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The girlfriends, by the reward id that brings each (and her prefab's name).</summary>
    private static readonly string[] Girlfriends = { "girlfriend1", "girlfriend2" };

    /// <summary>The outfit menu's arrows, by the ControlPanel tag each category has (CustomizerPlayer reads them in this order).</summary>
    private static readonly string[] WearSlots = { "headwear", "outerwear", "underwear", "shoeswear" };

    static partial void BuildGirl()
    {
        BuildOutfits(RoomPlayer, RoomCanvas);
        BuildDialogues(RoomPlayer, RoomCanvas);

        var presenter = SceneKit.Child<PresenterGirl>(RoomCanvas, "PresenterGirl");
        SceneKit.Set(presenter, "girls", Girlfriends.Select(BuildGirlfriend).ToList());
        var icon = SceneKit.Child<Image>(RoomCanvas, "GirlNotification");
        icon.tag = "GirlNotification";
        icon.enabled = false;
        SceneKit.Child<TextMeshProUGUI>(icon.gameObject, "Badge").enabled = false;
        SceneKit.Set(presenter, "notificationImg", icon);
        SceneKit.Set(presenter, "view", RoomMenu);
        SceneKit.Set(presenter, "mainCamera", RoomCamera.transform);
        // The collection claim panel (the storage part registers it; else a closed blank one): a new girl comes once it has closed.
        if (!RoomPanels.TryGetValue("panelCollectionClaim", out GameObject claim))
        {
            claim = SceneKit.Child(RoomCanvas, "panelCollectionClaim");
            claim.SetActive(false);
        }
        SceneKit.Set(presenter, "panelCollectionClaim", claim);
    }

    /// <summary>
    /// The player's clothes (the defaults, the empty ones and every "wear" reward of the
    /// collections) under his third child, hidden until worn; outer wear hides his bare torso. The
    /// outfit menu: an arrow pair a slot, confirm and cancel.
    /// </summary>
    private static void BuildOutfits(GameObject player, GameObject canvas)
    {
        // CustomizerPlayer reads the clothes from the player's third child (after "point" and the weapon in hand).
        GameObject wardrobe = SceneKit.Child(player, "Clothes");
        GameObject torso = SceneKit.Child(SceneKit.Child(player, "Body"), "torso");
        IEnumerable<string> clothes = WearSlots.Select(slot => "empty_" + slot)
            .Concat(ServiceXml.Instance.rewards.Where(r => r.location_name == "player").Select(r => r.id))
            .Concat(ServiceXml.Instance.GetAllCollections().SelectMany(c => c.rewardId).Where(id => id.Contains("wear")));
        // The empty ones last: a cloth claimed is then one step left of the bare head a new player
        // starts with, where the character tutorial points (its "hatLeft").
        foreach (string name in clothes.Distinct().OrderBy(c => c.StartsWith("empty_")))
        {
            GameObject cloth = SceneKit.Child(wardrobe, name);
            if (name.Contains("outerwear") && !name.StartsWith("empty_"))
            {
                SceneKit.Set(cloth.AddComponent<HidePartsBodyPlayer>(), "hideParts", new List<GameObject> { torso });
            }
            cloth.SetActive(false);
        }

        GameObject menu = SceneKit.Child<RectTransform>(canvas, "charcterCustomizePanel").gameObject;
        var controls = new List<CustomizerPlayer.ControlPanel>();
        foreach (string slot in WearSlots)
        {
            string prefix = slot == "headwear" ? "hat" : slot.Replace("wear", string.Empty);
            controls.Add(new CustomizerPlayer.ControlPanel
            {
                tag = slot,
                left = SceneKit.Child<Button>(menu, prefix + "Left"),
                right = SceneKit.Child<Button>(menu, prefix + "Right"),
            });
        }
        GameObject longTap = SceneKit.Child(canvas, "longTapPlayer");
        longTap.SetActive(false);

        var customizer = player.AddComponent<CustomizerPlayer>();
        SceneKit.Set(customizer, "allCloth", new List<GameObject>());
        SceneKit.Set(customizer, "controls", controls);
        SceneKit.Set(customizer, "menu", menu);
        SceneKit.Set(customizer, "longTapAnimator", longTap);
        SceneKit.Set(customizer, "myCanvas", canvas.GetComponent<Canvas>());
        SceneKit.Child<Button>(menu, "ConfrimBtn").onClick.AddListener(customizer.ConfrimCloths);
        SceneKit.Child<Button>(menu, "CancelBtn").onClick.AddListener(customizer.CancelCloths);
        menu.SetActive(false);

        UnityEngine.Object.Destroy(RoomMenu.charcterCustomizePanel);
        RoomPanels["charcterCustomizePanel"] = RoomMenu.charcterCustomizePanel = menu;
    }

    /// <summary>
    /// DialogViewPresenter on "Dialogues" (always active), its panel inside (open as the scene
    /// wakes, so the presenter finds the options' texts; ViewMenu closes it): the love bar and
    /// heart, the cooldown timer, the break-up button, three answer options (each an Image, a
    /// Button, a DialogOption and a Text); the two bubble prefabs (a Text, then a tail) are put on the panel as she and he speak.
    /// </summary>
    private static void BuildDialogues(GameObject player, GameObject canvas)
    {
        GameObject root = SceneKit.Child<RectTransform>(canvas, "Dialogues").gameObject;
        RectTransform panel = SceneKit.Child<RectTransform>(root, "dialoguePanel");
        var dialogues = root.AddComponent<DialogViewPresenter>();
        dialogues.panel = panel;
        dialogues.player = player.transform;
        dialogues.options = SceneKit.Child<RectTransform>(panel.gameObject, "options");
        for (int i = 0; i < 3; i++)
        {
            GameObject option = SceneKit.Child<Image>(dialogues.options.gameObject, "option" + i).gameObject;
            option.AddComponent<Button>();
            option.AddComponent<DialogOption>();
            SceneKit.Child<Text>(option, "Text");
        }
        dialogues.playerCloudPrefab = Bubble("PlayerCloud", -300f);
        dialogues.girlCloudPrefab = Bubble("GirlCloud", 300f);
        GameObject breakUp = SceneKit.Child<Image>(panel.gameObject, "btnBreakUp").gameObject;
        breakUp.AddComponent<Button>();
        SceneKit.Set(dialogues, "btnBreakUp", breakUp);
        SceneKit.Set(dialogues, "cooldownTimer", SceneKit.Child<TextMeshProUGUI>(panel.gameObject, "cooldownTimer"));
        dialogues.dialogueBar = SceneKit.Child<Slider>(panel.gameObject, "dialogueBar");
        dialogues.fillImage = SceneKit.Child<Image>(dialogues.dialogueBar.gameObject, "Fill");
        dialogues.heartImage = SceneKit.Child<Image>(panel.gameObject, "heart");
        SceneKit.Fill(dialogues);

        UnityEngine.Object.Destroy(RoomMenu.dialoguePanel);
        RoomPanels["dialoguePanel"] = RoomMenu.dialoguePanel = panel.gameObject;

        // A bubble prefab: its place on the panel (by side), its words, then its tail.
        GameObject Bubble(string name, float x)
        {
            GameObject bubble = SceneKit.Prefab(name);
            ((RectTransform)bubble.AddComponent<Image>().transform).anchoredPosition = new Vector2(x, 0f);
            SceneKit.Child<Text>(bubble, "Text");
            SceneKit.Child<Image>(bubble, "Tail");
            Resources.Add("Prefabs/Dialogues/" + name, bubble);
            return bubble;
        }
    }

    /// <summary>
    /// A girlfriend ("ItemPrefabs/&lt;name&gt;", tagged Girl): her body's collider, the front the
    /// player talks from, the AI's walk (agent, animator, a look-out box ahead of her on the Ignore
    /// Raycast layer), her arrival cutscene and the icon that follows her.
    /// </summary>
    private static GameObject BuildGirlfriend(string name)
    {
        GameObject girl = SceneKit.Prefab(name);
        girl.tag = "Girl";
        girl.AddComponent<Animator>();
        girl.AddComponent<NavMeshAgent>();
        var body = girl.AddComponent<BoxCollider>();
        body.center = new Vector3(0f, 1f, 0f);
        body.size = new Vector3(0.6f, 2f, 0.6f);
        var babe = girl.AddComponent<BabeBehaviour>();
        babe.front = SceneKit.Child<Transform>(girl, "front");
        babe.front.localPosition = new Vector3(0f, 0f, 1.2f);
        GameObject lookOut = SceneKit.Child(girl, "CenterStartPoint");
        lookOut.layer = 2;
        lookOut.transform.localPosition = new Vector3(0f, 1f, 0.8f);
        lookOut.AddComponent<BoxCollider>().size = new Vector3(0.6f, 2f, 0.6f);
        SceneKit.Child(girl, "CenterEndPoint");
        girl.AddComponent<AIController>();

        var cutscene = new TimelineAsset { fixedDuration = 3 };
        cutscene.AddOutput("Cinemachine Track", cutscene);
        girl.AddComponent<PlayableDirector>().playableAsset = cutscene;
        girl.AddComponent<ClampNotification>();
        Resources.Add("ItemPrefabs/" + name, girl);
        return girl;
    }
}

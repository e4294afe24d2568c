// The tutorials of the Room and Unboxing scenes, as the scene files hold them: each on an object
// of its own with its hints (closed) and the buttons it locks and unlocks, looked up by the names
// the tutorials know them by.
using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Hints keeps this order in tutorial.tutorials. Each string is both a hint object's name and
    /// the key Hint searches for, so spellings such as "Dublicates" must stay as they stand.
    /// </summary>
    private static readonly string[] RoomHints = { "GoToUnboxing", "OpenStorage", "OpenCustomize", "SelectItemCustomize", "DragReward",
        "RotateReward", "ConfirmCustomize", "LongTap", "Delete", "Quests", "ClaimQuests", "CloseQuests", "YouAreFree", "CustomizeChar",
        "SelectItem", "OpenRecycle", "Dublicates", "ConfirmRecycle", "ClaimRecycle", "Girlfriend" };

    /// <summary>
    /// The last four names repeat the Room's recycle hints, because both tutorials lead through a
    /// recycle panel.
    /// </summary>
    private static readonly string[] UnboxingHints = { "Unboxing", "UpgradeButton", "UpgradeTap", "CloseUpgrades", "CollectionClaim",
        "BackToRoom", "OpenLvlUp", "LvlUpTut", "OpenStore", "BuyRareList", "ConfirmBuy", "OpenRecycle", "Dublicates", "ConfirmRecycle", "ClaimRecycle" };

    /// <summary>The Unboxing scene's collection claim panel (the tutorial guides its claim).</summary>
    public static GameObject UnboxingClaimPanel { get; private set; }

    /// <summary>
    /// Reads RoomMenu, RoomBar, RoomCamera, RoomCanvas and the RoomPanels keys storagePanel,
    /// panelCollectionClaim, panelQuests and panelRecycle, so it must run after all of them are
    /// built.
    /// </summary>
    static partial void BuildRoomTutorial()
    {
        ViewMenu view = RoomMenu;
        // These renames give the buttons the names the tutorial finds them by.
        view.levelInfoBtn.name = "level";
        view.storageBtn.name = "btnStorage";
        view.btnQuests.name = "btnQuest";
        var storage = RoomPanels["storagePanel"].transform.parent.GetComponent<PresenterStorageNew>();
        storage.btnCustomize.name = "CustomizeButton";
        Button close = RoomPanels["panelCollectionClaim"].transform.parent.GetComponent<ShowCollectionClaimPresenter>().btnClosePanel;
        close.name = "btnClose";
        // LevelUpOk wires the close listener once here; the returned button is then added to
        // recycleButtons.
        Button ok = LevelUpOk(view.levelUpPanel);

        GameObject root = SceneKit.Root("TutorialRoom");
        var tutorial = root.AddComponent<TutorialRoom>();
        tutorial.tutorials = Hints(root, RoomHints);
        // Hint returns null when no hint has the name, so any name used here must appear in
        // RoomHints.
        SceneKit.Child(Hint(tutorial.tutorials, "GoToUnboxing"), "finger").SetActive(false);
        tutorial.inactiveButtons = new List<Button> { view.levelInfoBtn, view.btnUnboxing, view.storageBtn, view.btnQuests, view.btnRecycle,
            view.settingsBtn, view.achievementsBtn, view.storeBtn, view.friendsBtn, view.btnGetMoreSoftCRNC, view.btnGetMoreHardCRNC };
        tutorial.customizeButtons = new List<Button> { storage.btnCustomize, storage.btnCollections, storage.btnClosePanel,
            SceneKit.Get<Button>(RoomBar, "confirmBtn"), SceneKit.Get<Button>(RoomBar, "deleteBtn") };
        tutorial.mainCamera = RoomCamera.transform;
        tutorial.longTapAnimator = SceneKit.Child<Animator>(root, "longTapAnimator");
        tutorial.longTapAnimator.gameObject.AddComponent<LongTapEnable>();
        tutorial.longTapAnimator.gameObject.SetActive(false);

        // A fresh ScrollRect is added to the customize scroll's object for the tutorial to hold.
        tutorial.scrollCustomize = storage.customizeScroll.gameObject.AddComponent<ScrollRect>();
        // These parents are the "floorList", "surfaceList" and "wallList" objects that RewardItems
        // made.
        tutorial.floorRewardList = storage.floorCustItems[0].transform.parent;
        tutorial.planeRewardList = storage.surfaceCustItems[0].transform.parent;
        tutorial.wallRewardList = storage.wallCustItems[0].transform.parent;
        // Only this finger starts inactive. The others are active but stay unseen until their
        // closed hint opens.
        tutorial.selectRewardFinger = Finger(Hint(tutorial.tutorials, "SelectItemCustomize"), "selectRewardFinger", false);
        tutorial.dragFinger = Finger(Hint(tutorial.tutorials, "DragReward"), "dragFinger", true);
        tutorial.rotateFinger = Finger(Hint(tutorial.tutorials, "RotateReward"), "rotateFinger", true);
        tutorial.sliderRotation = SceneKit.Get<Slider>(RoomBar, "rotateSlider");
        tutorial.sliderScale = SceneKit.Get<Slider>(RoomBar, "scaleSlider");
        tutorial.imgAnchor = SceneKit.Get<Image>(RoomBar, "anchor");
        tutorial.anchorAvailable = SceneKit.Get<Sprite>(RoomBar, "anchorAvailable");

        tutorial.btnClaimQuests = RoomPanels["panelQuests"].transform.parent.GetComponent<PresenterQuest>().btnClaim.GetComponent<Button>();
        tutorial.btnCloseQuests = view.btnCloseQuests;
        // Append returns a new sequence; ToList turns the customize panel's buttons plus the claim
        // panel's close button into the list.
        tutorial.charCustomizeButtons = view.charcterCustomizePanel.GetComponentsInChildren<Button>(true).Append(close).ToList();
        tutorial.charCustomizeFinger = Finger(Hint(tutorial.tutorials, "CustomizeChar"), "charCustomizeFinger", true);
        tutorial.recycleButtons = RoomPanels["panelRecycle"].GetComponentsInChildren<Button>(true).Append(ok).ToList();
        tutorial.lvlUpPanel = view.levelUpPanel;
        tutorial.view = view;
        tutorial.longTapFinger = Finger(Hint(tutorial.tutorials, "LongTap"), "longTapFinger", true);
        tutorial.girlPresenter = RoomCanvas.GetComponentInChildren<PresenterGirl>(true);
        tutorial.slotFinger = SceneKit.Child(root, "slotFinger");
        tutorial.slotFinger.SetActive(false);
    }

    /// <summary>
    /// Reads UnboxingView and UnboxingClaimPanel, so both must be set before this runs.
    /// </summary>
    static partial void BuildUnboxingTutorial()
    {
        ViewUnboxing view = UnboxingView;
        view.btnLevelInfo.name = "level";
        view.btnCloseUpgrade.name = "closeBTN";
        view.btnToMainMenu.name = "btnToTheRoom";
        view.btnGetMoreSoftCRNC.name = "btnGetMore";
        view.btnQuests.name = "btnQuest";

        // The scene's store and recycle panels, which its buttons open (the tutorial leads there).
        ViewStore store = StorePanel();
        // The first Button under a rare list is its "Buy" button, which is renamed to what the
        // tutorial expects.
        store.topCollectionList.GetComponentInChildren<Button>(true).name = "Button";
        store.bottomCollectionList.GetComponentInChildren<Button>(true).name = "Button";
        store.confirmationYesBTN.name = "YesBTN";
        PresenterRecycle recycle = RecyclePanel();
        // The view's placeholder panels are destroyed, and the view's fields are then pointed at
        // the real ones. Unity only carries out Destroy at the end of the frame.
        foreach (GameObject blank in new[] { view.panelStore, view.panelStoreNotAvailable, view.panelRecycle, view.panelRecycleNotAvailable })
            Object.Destroy(blank);
        view.panelStore = store.mainStorePanel;
        view.panelStoreNotAvailable = store.notAvailablePanel;
        view.panelRecycle = recycle.recyclePanel;
        view.panelRecycleNotAvailable = recycle.recycleNotAvailablePanel;
        Button ok = LevelUpOk(view.levelUpPanel);

        GameObject root = SceneKit.Root("TutorialUnboxing");
        var tutorial = root.AddComponent<TutorialUnboxing>();
        tutorial.tutorials = Hints(root, UnboxingHints);
        tutorial.sceneButtons = new List<Button> { view.btnLevelInfo, view.btnUpgrade, view.btnCloseUpgrade, view.btnToMainMenu,
            view.btnGetMoreSoftCRNC, view.btnQuests, view.btnStore, view.btnRecycle, view.btnSettings, view.btnAchievements };
        tutorial.clickArea = view.btnClickArea.gameObject;
        tutorial.upgradeViews = view.itemsUpgradingView;
        // Takes every Button under the store panel, since the view sits on it, together with the
        // level-up OK button.
        tutorial.rareListButtons = store.GetComponentsInChildren<Button>(true).Append(ok).ToList();
        // scrollContent's parent is the "Scroll View" object; the ScrollRect is added there.
        tutorial.scrollStore = store.scrollContent.parent.gameObject.AddComponent<ScrollRect>();
        tutorial.recycleButtons = recycle.recyclePanel.GetComponentsInChildren<Button>(true).ToList();
        tutorial.lvlUpPanel = view.levelUpPanel;
        var claim = UnboxingClaimPanel.transform.parent.GetComponent<ShowCollectionClaimPresenter>();
        tutorial.btnClaim = claim.btnClaim;
        tutorial.btnClose = claim.btnClosePanel;
    }

    /// <summary>The level-up panel's button, which closes it (the tutorials know it as "btnOk").</summary>
    private static Button LevelUpOk(GameObject panel)
    {
        Button ok = SceneKit.Child<Button>(panel, "btnOk");
        // Clicking hides the level-up panel, alongside any other listeners the button has.
        ok.onClick.AddListener(() => panel.SetActive(false));
        return ok;
    }

    /// <summary>The hints, closed, by the names the tutorial shows them by.</summary>
    private static List<GameObject> Hints(GameObject root, string[] names)
    {
        // ToList runs the deferred Select straight away, so every hint is found and closed here,
        // in the order of the names.
        return names.Select(name =>
        {
            GameObject hint = SceneKit.Child(root, name);
            hint.SetActive(false);
            return hint;
        }).ToList();
    }

    private static GameObject Hint(List<GameObject> hints, string name)
    {
        // List.Find returns the first hint with that name, or null if there is none.
        return hints.Find(h => h.name == name);
    }

    /// <summary>A pointing finger in its hint: its animation, then the ghost image it drags along.</summary>
    private static GameObject Finger(GameObject hint, string name, bool shown)
    {
        GameObject finger = SceneKit.Child(hint, name);
        SceneKit.Child<SkeletonGraphic>(finger, "Spine");
        SceneKit.Child<Image>(finger, "Ghost");
        // The finger's own active state is set, but it shows only once its hint is opened.
        finger.SetActive(shown);
        return finger;
    }
}

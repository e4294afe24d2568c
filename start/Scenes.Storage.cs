// The Room's storage (customize and collections tabs), the collection claim panel and the level
// info panel, as the Room scene file holds them.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Builds the storage canvas with its two presenters, then the collection claim and level info
    /// panels. It registers the three panels in RoomPanels under the keys the menu and the
    /// tutorials read.
    /// </summary>
    static partial void BuildStoragePanels()
    {
        // The presenters sit on an always active canvas; the panels they show are its children.
        GameObject storage = SceneKit.Root("Storage");
        // A GraphicRaycaster is what lets a canvas's UI take pointer input, so the buttons under
        // this root can be clicked.
        storage.AddComponent<GraphicRaycaster>();
        // BuildRoomTutorial reaches PresenterStorageNew through storagePanel's parent, so this
        // panel must stay a direct child of the storage root.
        GameObject panel = SceneKit.Child(storage, "storagePanel");
        panel.SetActive(false);
        GameObject customizePanel = SceneKit.Child(panel, "customizePanel");
        customizePanel.SetActive(false);
        GameObject collectionsPanel = SceneKit.Child(panel, "collectionsPanel");
        collectionsPanel.SetActive(false);

        // The presenter goes on the root, not on the hidden panel, so it stays active while every
        // panel it shows is closed.
        PresenterStorageNew presenter = storage.AddComponent<PresenterStorageNew>();
        presenter.panel = panel;
        presenter.mainPanel = SceneKit.Child(panel, "mainPanel");
        presenter.customizePanel = customizePanel;
        presenter.collectionsPanel = collectionsPanel;
        // Each tab gets its own fifteen slots. The tutorial takes the parent of slot 0 as that
        // tab's list, so the slots must stay direct children of it.
        presenter.floorCustItems = RewardItems(customizePanel, "floor");
        presenter.surfaceCustItems = RewardItems(customizePanel, "surface");
        presenter.wallCustItems = RewardItems(customizePanel, "wall");
        // Each string is used twice: once as the popup's object name and once as the presenter
        // member handed to SceneKit.Set, so a name and its member have to match.
        foreach (string popup in new[] { "confirmPanel", "ExceedingLimitPopup", "rewardPlacement" })
        {
            GameObject go = SceneKit.Child(panel, popup);
            go.SetActive(false);
            SceneKit.Set(presenter, popup, go);
        }
        SceneKit.Set(presenter, "blueBackgroundLimit", Resources.Load<Sprite>("Sprites/LimitBlue"));
        SceneKit.Set(presenter, "redBackgroundLimit", Resources.Load<Sprite>("Sprites/LimitRed"));
        SceneKit.Fill(presenter);

        // The second presenter shares the same always-active root and the same hidden storage
        // panel.
        CollectionPresenter collections = storage.AddComponent<CollectionPresenter>();
        collections.storagePanel = panel;
        collections.collectionsParent = SceneKit.Child(collectionsPanel, "collectionsParent");
        // Both prefabs come from CollectionListItem, which also registers each one under
        // "Prefabs/" plus its name.
        collections.collectionPrefabCommon = CollectionListItem("CollectionCommon");
        collections.collectionPrefabRare = CollectionListItem("CollectionRare");
        SceneKit.Fill(collections);
        RoomPanels["storagePanel"] = panel;

        // BuildRoomTutorial reads this panel's parent for ShowCollectionClaimPresenter, so that
        // component has to sit on the claim panel's parent.
        RoomPanels["panelCollectionClaim"] = BuildCollectionClaim();

        GameObject levelInfo = SceneKit.Root("LevelInfo");
        GameObject levelInfoPanel = SceneKit.Child(levelInfo, "levelInfoPanel");
        levelInfoPanel.SetActive(false);
        // Unlike storage, the level info presenter is added to the panel itself, so it is inactive
        // until the panel opens.
        BuildLevelInfo(levelInfoPanel);
        RoomPanels["levelInfoPanel"] = levelInfoPanel;
    }

    /// <summary>The level info on its panel: seven level rows with their badge and reward icons, and the exp.</summary>
    private static void BuildLevelInfo(GameObject panel)
    {
        PresenterLevelInfo info = panel.AddComponent<PresenterLevelInfo>();
        info.lockedSprite = Resources.Load<Sprite>("Sprites/LevelLocked");
        info.unlockedSprite = Resources.Load<Sprite>("Sprites/LevelUnlocked");
        info.currentSprite = Resources.Load<Sprite>("Sprites/LevelCurrent");
        info.commonSprite = Resources.Load<Sprite>("Sprites/LevelCommon");
        info.rareSprite = Resources.Load<Sprite>("Sprites/LevelRare");
        info.levelItems = new LevelItem[7];
        // The rows are named level0 to level6 and are taken in index order.
        for (int i = 0; i < info.levelItems.Length; i++) info.levelItems[i] = SceneKit.Add<LevelItem>(SceneKit.Child(panel, "level" + i));
        info.unlockSprites = new Sprite[14];
        // Fourteen sprites, Unlock0 to Unlock13, go into the slot that matches their number.
        for (int i = 0; i < info.unlockSprites.Length; i++) info.unlockSprites[i] = Resources.Load<Sprite>("Sprites/Unlock" + i);
        SceneKit.Fill(info);
    }

    /// <summary>
    /// The fifteen slots of one customize tab, under a list of their own (the tutorials read a
    /// tab's slots from it).
    /// </summary>
    private static RewardItem[] RewardItems(GameObject parent, string tab)
    {
        var items = new RewardItem[15];
        GameObject list = SceneKit.Child(parent, tab + "List");
        for (int i = 0; i < items.Length; i++)
        {
            // For the "floor" tab the slots are floor0 to floor14 under "floorList". Each slot
            // gets its Image before its RewardItem.
            GameObject slot = SceneKit.Child(list, tab + i);
            slot.AddComponent<Image>();
            items[i] = SceneKit.Add<RewardItem>(slot);
        }
        return items;
    }

    /// <summary>The storage's collection frame: name, claimed sign and four item slots.</summary>
    private static GameObject CollectionListItem(string name)
    {
        GameObject prefab = SceneKit.Prefab(name);
        StorageCollectionListItem item = SceneKit.Add<StorageCollectionListItem>(prefab);
        // The claimed sign starts hidden on the prefab, so every copy made from it starts
        // unclaimed.
        item.claimSign.SetActive(false);
        item.items = new ItemView[4];
        for (int i = 0; i < item.items.Length; i++)
        {
            GameObject slot = SceneKit.Child(prefab, "item" + i);
            // The slots item0 to item3 each supply a preview image and a counter text, found by
            // child name.
            item.items[i] = new ItemView
            {
                self = slot,
                preview = SceneKit.Child<Image>(slot, "preview"),
                counter = SceneKit.Child<TextMeshProUGUI>(slot, "counter")
            };
        }
        Resources.Add("Prefabs/" + name, prefab);
        return prefab;
    }
}

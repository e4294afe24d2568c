// The collection claim panel and the item reveal (Room and Unboxing), and Unboxing's level info, as
// the scene files hold them.
using System.Collections.Generic;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The reveal steps the menu aside (ViewMenu, built by BuildRoom), so it comes after it.</summary>
    static partial void BuildRoomItemReveal()
    {
        RoomPanels["showItemPanel"] = RoomMenu.showItemPanel = BuildShowItem(RoomCanvas, null);
    }

    static partial void BuildUnboxingItemReveal()
    {
        UnboxingClaimPanel = BuildCollectionClaim();
        BuildShowItem(UnboxingView.gameObject, UnboxingBoxSpawner);
        BuildLevelInfo(UnboxingView.panelLevelInfo);
    }

    /// <summary>
    /// The item reveal under an always active presenter: the item's name and its collection's
    /// progress (or a currency, a reward, a helper) with its model turning on itemParent. While it
    /// shows, mainCanvas (the menu, or the screen's own canvas) steps aside.
    /// </summary>
    private static GameObject BuildShowItem(GameObject mainCanvas, BoxSpawner boxSpawner)
    {
        foreach (Item item in ServiceXml.Instance.listItem)
        {
            if (Resources.Load<GameObject>("ItemPrefabs/" + item.prefab).GetComponent<Renderer>() == null) ModelPrefab("ItemPrefabs/" + item.prefab);
        }
        GameObject root = SceneKit.Root("ShowItem");
        GameObject panel = SceneKit.Child(root, "showItemPanel");
        panel.SetActive(false);
        ShowItemPresenter presenter = root.AddComponent<ShowItemPresenter>();
        presenter.mainCanvas = mainCanvas;
        presenter.boxSpawner = boxSpawner;
        presenter.panel = panel;
        presenter.panelCollection = SceneKit.Child(panel, "panelCollection");
        presenter.panelCurrency = SceneKit.Child(panel, "panelCurrency");
        presenter.txtItemName = SceneKit.Child<TextMeshProUGUI>(presenter.panelCollection, "txtItemName");
        presenter.txtCollectionName = SceneKit.Child<TextMeshProUGUI>(presenter.panelCollection, "txtCollectionName");
        presenter.btnRevealItem = SceneKit.Child<Button>(presenter.panelCollection, "btnRevealItem");
        presenter.viewCollection = BuildViewCollection(presenter.panelCollection);
        presenter.txtItemCurrency = SceneKit.Child<TextMeshProUGUI>(presenter.panelCurrency, "txtItemCurrency");
        presenter.btnRevealCurrency = SceneKit.Child<Button>(presenter.panelCurrency, "btnRevealCurrency");
        presenter.spotlight = SceneKit.Child<SkeletonGraphic>(panel, "spotlight");
        presenter.itemParent = SceneKit.Child(panel, "itemParent");
        presenter.softCurrencyPrefab = ModelPrefab("Prefabs/SoftCurrency");
        presenter.hardCurrencyPrefab = ModelPrefab("Prefabs/HardCurrency");
        return panel;
    }

    /// <summary>A collection's four item slots (owned or not, the found one framed) and its state badge.</summary>
    private static ViewCollection BuildViewCollection(GameObject parent)
    {
        GameObject go = SceneKit.Child(parent, "viewCollection");
        ViewCollection view = go.AddComponent<ViewCollection>();
        view.txtCollectionName = SceneKit.Child<TextMeshProUGUI>(go, "name");
        SceneKit.Child<Image>(go, "list");
        view.itemCollectionList = new List<ViewItemCollection>();
        for (int i = 0; i < 4; i++) view.itemCollectionList.Add(SceneKit.Add<ViewItemCollection>(SceneKit.Child<Image>(go, "item" + i).gameObject));
        view.collectionState = SceneKit.Child<Image>(go, "state");
        view.collectionState.gameObject.AddComponent<Animator>();
        view.sprites = new List<Sprite>();
        foreach (string rareness in new[] { "Common", "Rare" })
        {
            view.sprites.Add(Resources.Load<Sprite>("Sprites/CollectionList" + rareness));
            foreach (string state in new[] { "ItemBackground", "Missing", "Unlocked", "Locked", "Claimed" })
                view.sprites.Add(Resources.Load<Sprite>("Sprites/Collection" + rareness + state));
        }
        return view;
    }

    /// <summary>A model prefab: a unit mesh that can be measured and turned.</summary>
    private static GameObject ModelPrefab(string path)
    {
        GameObject prefab = SceneKit.Prefab(path.Substring(path.LastIndexOf('/') + 1));
        prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one) };
        prefab.AddComponent<MeshRenderer>();
        Resources.Add(path, prefab);
        return prefab;
    }

    /// <summary>
    /// The claim panel under an always active presenter (its OnEnable clears the close button's
    /// listeners): four item previews with their frames, four slots they fly to and the bonus slot.
    /// </summary>
    private static GameObject BuildCollectionClaim()
    {
        GameObject root = SceneKit.Root("CollectionClaim");
        GameObject panel = SceneKit.Child(root, "panelCollectionClaim");
        panel.SetActive(false);
        ShowCollectionClaimPresenter presenter = root.AddComponent<ShowCollectionClaimPresenter>();
        presenter.panel = panel;
        presenter.collectionName = SceneKit.Child<TextMeshProUGUI>(panel, "collectionName");
        presenter.itemPreviews = new Transform[4];
        presenter.itemPositions = new Transform[5];
        for (int i = 0; i < 5; i++)
        {
            if (i < 4)
            {
                Image preview = SceneKit.Child<Image>(panel, "itemPreview" + i);
                SceneKit.Child<Image>(preview.gameObject, "item");
                SceneKit.Child<Image>(preview.gameObject, "frame");
                presenter.itemPreviews[i] = preview.transform;
            }
            Transform position = SceneKit.Child<Transform>(panel, "itemPosition" + i);
            SceneKit.Child<SkeletonGraphic>(position.gameObject, "light");
            if (i == 4) SceneKit.Child<Image>(position.gameObject, "bonus");
            presenter.itemPositions[i] = position;
        }
        presenter.btnClaim = SceneKit.Child<Button>(panel, "btnClaim");
        presenter.btnClaim.gameObject.AddComponent<Image>();
        presenter.btnClosePanel = SceneKit.Child<Button>(panel, "btnClosePanel");
        presenter.btnClosePanel.gameObject.AddComponent<Image>();
        presenter.collectionList = SceneKit.Child<Image>(panel, "collectionList").transform;
        presenter.rareCollectionBG = Resources.Load<Sprite>("Sprites/CollectionRare");
        presenter.commonCollectionBG = Resources.Load<Sprite>("Sprites/CollectionCommon");
        SceneKit.Fill(presenter);
        return panel;
    }
}

// The Room's store: PresenterStore and ViewStore with the objects their fields name (rare lists,
// boxes, houses, currency exchange, hard-currency packs, dialogs, the box reveal), and the
// IAPManager that sells the packs. The store panel and its not-available panel are handed to
// ViewMenu's fields by name.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void BuildStore()
    {
        SceneKit.Add<IAPManager>(SceneKit.Root("IAPManager"));
        ViewStore view = StorePanel();
        RoomPanels["storePanel"] = view.mainStorePanel;
        RoomPanels["storeNotAvailablePanel"] = view.notAvailablePanel;
    }

    /// <summary>
    /// The store's root holds the presenter and stays active; the view is on the store panel, so it
    /// starts (and its dialogs reset) when the panel opens. The panels start hidden.
    /// </summary>
    public static ViewStore StorePanel()
    {
        GameObject root = SceneKit.Root("Store");
        GameObject panel = SceneKit.Child(root, "StorePanel");
        var view = panel.AddComponent<ViewStore>();
        root.AddComponent<PresenterStore>().view = view;
        view.mainStorePanel = panel;
        view.notAvailablePanel = SceneKit.Child(root, "StoreNotAvailable");

        // PresenterStore resets mainStorePanel's child 0's child 0 (the scroll content) on opening;
        // ScrollToPosition looks the sections up by name under it.
        RectTransform content = SceneKit.Child<RectTransform>(SceneKit.Child(view.mainStorePanel, "Scroll View"), "Content");
        view.scrollContent = content;
        view.rareListsPanel = StoreSection(content, "Rare Lists", 0);
        view.boxesPanel = StoreSection(content, "Boxes", 1);
        view.housesPanel = StoreSection(content, "Houses", 2);
        GameObject exchange = StoreSection(content, "Currency Exchange", 3);
        GameObject packs = StoreSection(content, "Hard Currencies", 4);

        view.leftArrow = SceneKit.Child<Button>(view.rareListsPanel, "Left");
        view.rightArrow = SceneKit.Child<Button>(view.rareListsPanel, "Right");
        view.topCollectionList = CollectionList(view.rareListsPanel, "Top");
        view.bottomCollectionList = CollectionList(view.rareListsPanel, "Bottom");

        // Box types 1 to 3; each button's child 0's child 0 shows the price.
        view.goldboxBTNs = new Button[3];
        for (int i = 0; i < 3; i++)
        {
            view.goldboxBTNs[i] = SceneKit.Child<Button>(view.boxesPanel, "Box" + (i + 1));
            SceneKit.Child<TextMeshProUGUI>(SceneKit.Child(view.goldboxBTNs[i].gameObject, "Price"), "Text");
        }
        view.copperBoxSprite = Resources.Load<Sprite>("Sprites/Store/CopperBox");
        view.platinumBoxSprite = Resources.Load<Sprite>("Sprites/Store/PlatinumBox");
        view.goldBoxSprite = Resources.Load<Sprite>("Sprites/Store/GoldBox");

        // Button i sells house i + 1 (houseValue and SetDefaultItems know houses 1 to 4): child 0's
        // child 0 the price, child 1 the picture, child 2 the mark.
        view.houseBTNs = new List<Button>();
        view.houseSprites = new List<Sprite>();
        for (int i = 0; i < 4; i++)
        {
            var house = SceneKit.Child<Button>(view.housesPanel, "House" + (i + 1));
            house.gameObject.AddComponent<Image>();
            SceneKit.Child<TextMeshProUGUI>(SceneKit.Child(house.gameObject, "Price"), "Text");
            SceneKit.Child<Image>(house.gameObject, "Picture");
            SceneKit.Child(house.gameObject, "Mark");
            view.houseBTNs.Add(house);
        }

        // Hard to soft exchanges: child 1 the soft amount, child 2 the hard price.
        view.exchangeElements = new List<Transform>();
        for (int i = 0; i < 3; i++)
        {
            var element = SceneKit.Child<Button>(exchange, "Exchange" + (i + 1));
            SceneKit.Child<Image>(element.gameObject, "Icon");
            SceneKit.Child<TextMeshProUGUI>(element.gameObject, "Soft");
            SceneKit.Child<TextMeshProUGUI>(element.gameObject, "Price");
            view.exchangeElements.Add(element.transform);
        }
        view.coinPrefab = ImagePrefab("Prefabs/Store/Coin");

        // The six hard-currency packs, in IAPManager's order.
        view.inAppElements = new List<Transform>();
        view.prices = new List<TextMeshProUGUI>();
        for (int i = 0; i < 6; i++)
        {
            var element = SceneKit.Child<Button>(packs, "Pack" + (i + 1));
            view.prices.Add(SceneKit.Child<TextMeshProUGUI>(element.gameObject, "Price"));
            view.inAppElements.Add(element.transform);
        }
        view.hardCurrencyPrefab = ImagePrefab("Prefabs/Store/HardCurrency");

        // The box reveal: rows of four previews, the coins won under their own parent.
        view.itemPreviewPanel = SceneKit.Child(panel, "ItemPreview");
        view.rows = SceneKit.Children<Transform>(view.itemPreviewPanel, "Row", 4);
        view.coinsTxt = SceneKit.Child<TextMeshProUGUI>(SceneKit.Child(view.itemPreviewPanel, "Coins"), "Text");
        view.closeBTN = SceneKit.Child<Button>(view.itemPreviewPanel, "Close");
        view.closeBTN.gameObject.AddComponent<Image>();
        view.itemPreviewPrefab = ItemPreviewPrefab("Prefabs/Store/ItemPreview");

        SceneKit.Fill(view);
        view.mainStorePanel.SetActive(false);
        view.notAvailablePanel.SetActive(false);
        view.confirmationPanel.SetActive(false);
        view.boxesPopUp.SetActive(false);
        view.itemPreviewPanel.SetActive(false);
        return view;
    }

    /// <summary>The store's sections stand one under the other, a fixed height apart: section index sits at y = -index * 1000.</summary>
    static GameObject StoreSection(RectTransform content, string name, int index)
    {
        var section = SceneKit.Child<RectTransform>(content.gameObject, name);
        section.anchoredPosition = new Vector2(0f, -1000f * index);
        return section.gameObject;
    }

    /// <summary>A rare list: child 0 the name, child 1 four item slots (each an image under it), child 2 the buy button with its price.</summary>
    static Transform CollectionList(GameObject parent, string name)
    {
        var list = SceneKit.Child<RectTransform>(parent, name);
        SceneKit.Child<TextMeshProUGUI>(list.gameObject, "Name");
        GameObject items = SceneKit.Child(list.gameObject, "Items");
        for (int j = 0; j < 4; j++) SceneKit.Child<Image>(SceneKit.Child(items, "Item" + (j + 1)), "Preview");
        SceneKit.Child<TextMeshProUGUI>(SceneKit.Child<Button>(list.gameObject, "Buy").gameObject, "Price");
        return list;
    }

    static GameObject ImagePrefab(string path)
    {
        GameObject prefab = SceneKit.Prefab<Image>(path.Substring(path.LastIndexOf('/') + 1)).gameObject;
        Resources.Add(path, prefab);
        return prefab;
    }

    /// <summary>A box reveal's preview card (store, wheel, unboxing): child 0 the light, child 1 the card's backing with the item's picture.</summary>
    static GameObject ItemPreviewPrefab(string path)
    {
        GameObject preview = SceneKit.Prefab("ItemPreview");
        SceneKit.Child<Image>(preview, "Light");
        SceneKit.Child<Image>(SceneKit.Child<Image>(preview, "Back").gameObject, "Preview");
        Resources.Add(path, preview);
        return preview;
    }
}

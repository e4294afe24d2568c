// The Room's wheel of fortune: ViewWheel and PresenterWheel on one object (the view asks
// GetComponent<PresenterWheel>() for the ad's requester), the room's wheel button, the offer
// window, the wheel canvas with its strip of 35 slots (child 5 is "Reward", with the
// "StartPosition" the coins fly from) and the box reveal panel with its rows of previews.
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void BuildWheel()
    {
        GameObject root = SceneKit.Root("Wheel");
        ViewWheel view = root.AddComponent<ViewWheel>();
        view.wheelCanvas = SceneKit.Child(root, "WheelCanvas");
        view.offerCanvas = SceneKit.Child(root, "OfferCanvas");
        view.btnWatch = SceneKit.Child<Button>(view.offerCanvas, "btnWatch");
        view.btnDontWatch = SceneKit.Child<Button>(view.offerCanvas, "btnDontWatch");
        view.btnCloseWheel = SceneKit.Child<Button>(view.wheelCanvas, "btnCloseWheel");

        RectTransform strip = SceneKit.Child<RectTransform>(view.wheelCanvas, "Wheel");
        view.wheel = strip;
        for (int i = 0; i < 35; i++)
        {
            Image slot = SceneKit.Child<Image>(strip.gameObject, i == 5 ? "Reward" : "Slot" + i);
            SceneKit.Child<TextMeshProUGUI>(slot.gameObject, "Value");
            if (i == 5) SceneKit.Child<Transform>(slot.gameObject, "StartPosition");
        }
        view.softSprite = Resources.Load<Sprite>("Sprites/WheelSoft");
        view.hardSprite = Resources.Load<Sprite>("Sprites/WheelHard");
        view.boxSprite = Resources.Load<Sprite>("Sprites/WheelBox");

        view.itemPreviewPanel = SceneKit.Child(view.wheelCanvas, "ItemPreviewPanel");
        view.rows = SceneKit.Children<Transform>(view.itemPreviewPanel, "Row", 4);
        view.coinsTxt = SceneKit.Child<TextMeshProUGUI>(SceneKit.Child(view.itemPreviewPanel, "Coins"), "Text");
        view.btnCloseBoxPreview = SceneKit.Child<Button>(view.itemPreviewPanel, "btnCloseBoxPreview");
        view.btnCloseBoxPreview.gameObject.AddComponent<Image>();
        view.goldBox = SceneKit.Child<SkeletonGraphic>(view.itemPreviewPanel, "GoldBox");
        view.itemPreviewPanel.SetActive(false);

        view.itemPreviewPrefab = ItemPreviewPrefab("Prefabs/Wheel/ItemPreview");
        view.softCurrencyPrefab = SceneKit.Prefab<Image>("SoftCurrency").gameObject;
        view.hardCurrencyPrefab = SceneKit.Prefab<Image>("HardCurrency").gameObject;
        SceneKit.Fill(view);

        root.AddComponent<PresenterWheel>().view = view;
    }
}

// The Room's recycle part: PresenterRecycle on an object that stays active (its timer recycles
// while the panel is closed), the recycle panel with its confirm dialog inside, the panel shown
// below level 6, and the menu's recycle badges and currency counters beside them.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void BuildRecycle()
    {
        PresenterRecycle recycle = RecyclePanel();
        RoomPanels["panelRecycle"] = recycle.recyclePanel;
        RoomPanels["panelRecycleNotAvailable"] = recycle.recycleNotAvailablePanel;
    }

    /// <summary>The recycle part on its own root (the Room's, and the Unboxing scene's).</summary>
    public static PresenterRecycle RecyclePanel()
    {
        GameObject root = SceneKit.Root("Recycle");
        PresenterRecycle recycle = root.AddComponent<PresenterRecycle>();
        SceneKit.Set(recycle, "softCurrencyPrefab", SceneKit.Prefab<Image>("SoftCurrency").gameObject);
        SceneKit.Set(recycle, "hardCurrencyPrefab", SceneKit.Prefab<Image>("HardCurrency").gameObject);
        SceneKit.Fill(recycle);
        GameObject panel = recycle.recyclePanel;
        string[] outside = { "recyclePanel", "recycleNotAvailablePanel", "recycleNotification", "txtRecycleNotification",
            "recycleNotification2", "txtRecycleNotification2", "hardCurrencyDestination", "softCurrencyDestination" };
        foreach (Transform child in root.transform.Cast<Transform>().ToList())
            if (!outside.Contains(child.name)) child.SetParent(panel.transform, false);
        foreach (Component c in new Component[] { recycle.btnConfirmYes, recycle.btnConfirmNo, recycle.btnConfirmOk, recycle.txtConfirmMessage })
            c.transform.SetParent(recycle.confirmPanel.transform, false);
        recycle.btnConfirmYes.gameObject.AddComponent<Image>();
        // The names the recycle tutorials look the buttons up by.
        recycle.btnDuplicates.name = "duplicatesButton";
        recycle.btnConfirmYes.name = "yesBTN";
        foreach (Button claim in new[] { recycle.btnBlueClaim, recycle.btnYellowClaim, recycle.btnRedClaim }) claim.name = "claim";
        recycle.btnConfirmOk.gameObject.SetActive(false);
        foreach (GameObject hidden in new[] { panel, recycle.recycleNotAvailablePanel, recycle.confirmPanel, recycle.animatedPreviewParent,
            recycle.recycleNotification, recycle.recycleNotification2.gameObject })
            hidden.SetActive(false);

        recycle.animatedPreviews = SceneKit.Children<Image>(recycle.animatedPreviewParent, "Preview", 5);
        SceneKit.Set(recycle, "endPointsAnimatedPreview", SceneKit.Children<Transform>(recycle.animatedPreviewParent, "EndPoint", 5));
        SceneKit.Set(recycle, "backgroundsRecycleBlock", SceneKit.Children<Transform>(panel, "Background", 2));
        SceneKit.Set(recycle, "softCurrencyStartPos", SceneKit.Children<Transform>(panel, "SoftStart", 3));
        SceneKit.Set(recycle, "hardCurrencyStartPos", SceneKit.Children<Transform>(panel, "HardStart", 3));
        return recycle;
    }
}

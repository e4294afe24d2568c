// The collection claim panel (Room and Unboxing) and the item reveal in Unboxing, as the scene
// files hold them.
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void BuildUnboxingItemReveal()
    {
        BuildCollectionClaim();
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

// The Room's friends panel (FacebookPresenter): the connect screen, the friends list with the
// player's own item request, the collection picker for a new request and the yes/no dialog, with
// the friend row and collection frame prefabs. The panel is handed to ViewMenu's friendsPanel.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// The presenter sits on the panel, so it wakes each time the menu opens the panel. The connect
    /// screen is shown until the server reports the friends loaded; the list, the picker and the
    /// dialog start hidden.
    /// </summary>
    static partial void BuildFriends()
    {
        GameObject root = SceneKit.Root("Friends");
        GameObject panel = SceneKit.Child(root, "friendsPanel");
        panel.SetActive(false);
        var presenter = panel.AddComponent<FacebookPresenter>();
        presenter.panel = panel;

        presenter.connectPanel = SceneKit.Child(panel, "connectPanel");
        presenter.connectBtn = SceneKit.Child<Button>(presenter.connectPanel, "connectBtn");

        presenter.friendsPanel = SceneKit.Child(panel, "friendsListPanel");
        presenter.friendsScrollParent = SceneKit.Child(presenter.friendsPanel, "friendsScrollParent");
        presenter.inviteBtn = SceneKit.Child<Button>(presenter.friendsPanel, "inviteBtn");
        presenter.requestButton = SceneKit.Child<Button>(presenter.friendsPanel, "requestButton");
        presenter.requestButtonText = SceneKit.Child<TextMeshProUGUI>(presenter.requestButton.gameObject, "Text");
        presenter.imgRequestedItem = SceneKit.Child<Image>(presenter.friendsPanel, "imgRequestedItem");
        presenter.imgRequestedItem.gameObject.SetActive(false);
        presenter.prefab = SceneKit.Add<FriendInfo>(SceneKit.Prefab("FriendRow")).gameObject;
        Resources.Add("Prefabs/Friends/FriendRow", presenter.prefab);

        presenter.requestPanel = SceneKit.Child(panel, "requestPanel");
        presenter.collectionsParent = SceneKit.Child(presenter.requestPanel, "collectionsParent");
        presenter.collectionPrefabCommon = FriendsCollectionFrame("Prefabs/Friends/CollectionCommon");
        presenter.collectionPrefabRare = FriendsCollectionFrame("Prefabs/Friends/CollectionRare");

        presenter.dialogBoxPanel = SceneKit.Child(panel, "dialogBoxPanel");
        SceneKit.Fill(presenter);

        presenter.friendsPanel.SetActive(false);
        presenter.requestPanel.SetActive(false);
        presenter.dialogBoxPanel.SetActive(false);
        presenter.detailInfo.gameObject.SetActive(false);
        RoomPanels["friendsPanel"] = panel;
    }

    /// <summary>A collection frame: its name, claimed sign and four item slots, each with its preview, counter and button.</summary>
    static GameObject FriendsCollectionFrame(string path)
    {
        var frame = SceneKit.Prefab<StorageCollectionListItem>(path.Substring(path.LastIndexOf('/') + 1));
        frame.items = new ItemView[4];
        for (int i = 0; i < frame.items.Length; i++)
        {
            var button = SceneKit.Child<Button>(frame.gameObject, "item" + i);
            button.interactable = false;
            frame.items[i] = new ItemView
            {
                self = button.gameObject,
                button = button,
                preview = SceneKit.Child<Image>(button.gameObject, "preview"),
                counter = SceneKit.Child<TextMeshProUGUI>(button.gameObject, "counter"),
            };
        }
        SceneKit.Fill(frame);
        Resources.Add(path, frame.gameObject);
        frame.claimSign.SetActive(false);
        return frame.gameObject;
    }
}

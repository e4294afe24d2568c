/*
 * Runs the scene for visiting another player's home. OnEnable routes a chosen set of message ids
 * to panel toggles on ViewMenu and maps the Escape key to its back handler. Start shows only the
 * room child that matches the visited user's house number, recreates the visited user's saved
 * items, and renders the local player's stats. For each routed message, panels change immediately,
 * and one frame later the shared room state is updated. Message 1005 also publishes a camera
 * switch. The home button goes back to Room through MainRoot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;

public class VisitPresenter : MonoBehaviour {
    public ViewMenu view;

    [SerializeField]
    private Transform roomTransforms;
    public Button homeButton;
    public Material outlineMat;

    void OnEnable () {
        // Only these ids reach OnMessage. Some ids, such as 1021 and 1025, have no panel branch
        // there but still change the room state in UpdateState.
        MessageBroker.Default.Receive<MessageBase> ()
            .Where (msg =>
                msg.id == 1003 ||
                msg.id == 1042 ||
                msg.id == 3006 ||
                msg.id == 1030 ||
                msg.id == 1028 ||
                msg.id == 1005 ||
                msg.id == 1016 ||
                msg.id == 1020 ||
                msg.id == 1021 ||
                msg.id == 1025 ||
                msg.id == 1026 ||
                msg.id == 1082 ||
                msg.id == 1073 ||
                msg.id == 1031 ||
                msg.id == 1081 ||
                msg.id == 1090)
            .Subscribe (msg => OnMessage (msg))
            .AddTo (this);
        MessageBroker.Default.Receive<MessageBase> ()
            .Where (msg => msg.id == 2006)
            .Subscribe (msg => { })
            .AddTo (this);
        MessageBroker.Default.Receive<MessageBase> ()
            .Where (msg => msg.id == 2005)
            .Subscribe (msg => { })
            .AddTo (this);
        MessageBroker.Default.Receive<MessageBase> ()
            .Where (msg => msg.id == 2007)
            .Subscribe (msg => { })
            .AddTo (this);
        // The Escape check runs every frame. AddTo ties this subscription, like the ones above, to
        // the lifetime of this component.
        Observable.EveryUpdate ()
            .Where (_ => Input.GetKeyDown (KeyCode.Escape))
            .Subscribe (_ => {
                view.HardwareBackButton ();
            })
            .AddTo (this);
    }

    void Start () {
        Screen.sleepTimeout = 0;
        homeButton.OnClickAsObservable ()
            .Subscribe (_ => {
                MainRoot.Instance.SwitchScene ("Room");
            });
        // show buttons
        MessageBroker.Default.Publish (MessageBase.Create (this, 1005, null));
        // Exactly one child is activated: the one whose index equals the visited house number. If
        // that number is out of range, every room is hidden.
        for (int i = 0; i < roomTransforms.childCount; i++) {
            if (ServiceGameSparks.Instance.visitedUserInfo.currentNumberHouse == i) {
                roomTransforms.GetChild (i).gameObject.SetActive (true);
            } else {
                roomTransforms.GetChild (i).gameObject.SetActive (false);
            }
        }
        LoadSaveStartItem ();
        RenderStats ();
    }

    private void LoadSaveStartItem () {
        // Each saved reward is rebuilt from its stored name, position, rotation and scale. Entries
        // whose name contains "girlfriend" are skipped.
        for (int i = 0; i < ServiceGameSparks.Instance.visitedUserInfo.saveReward.Count; i++) {
            if (ServiceGameSparks.Instance.visitedUserInfo.saveReward[i].GetName.Contains ("girlfriend")) {
                continue;
            }
            GameObject levelModelVisit = ServiceResources.Load ("ItemPrefabs/" + ServiceGameSparks.Instance.visitedUserInfo.saveReward[i].GetName) as GameObject;
            if (levelModelVisit != null) {
                levelModelVisit = Instantiate (levelModelVisit);
            } else {
                // When no prefab exists, an object with the same name already in the scene is
                // reused and moved; if none is found, the entry is skipped.
                levelModelVisit = GameObject.Find (ServiceGameSparks.Instance.visitedUserInfo.saveReward[i].GetName);
            }
            if (levelModelVisit == null) {
                continue;
            }
            levelModelVisit.transform.position = ServiceGameSparks.Instance.visitedUserInfo.saveReward[i].GetPosition;
            levelModelVisit.transform.eulerAngles = ServiceGameSparks.Instance.visitedUserInfo.saveReward[i].GetRotation;
            levelModelVisit.transform.localScale = ServiceGameSparks.Instance.visitedUserInfo.saveReward[i].GetScale;
            // Instantiate appends "(Clone)" to the name, so the saved name is written back.
            levelModelVisit.name = ServiceGameSparks.Instance.visitedUserInfo.saveReward[i].GetName;
            // Every placed object must carry a Collider, because this call does not check for
            // null.
            levelModelVisit.GetComponent<Collider> ().enabled = false;
        }
    }

    private void LoadStartItem () {
        // A dictionary's Keys and Values enumerate in matching order, so index j pairs an anchor
        // object's name with the item name placed on it.
        List<string> nameKeys = new List<string> (ServiceGameSparks.Instance.visitedUserInfo.selectedRoomRewards.Keys);
        List<string> nameValues = new List<string> (ServiceGameSparks.Instance.visitedUserInfo.selectedRoomRewards.Values);
        for (int j = 0; j < ServiceGameSparks.Instance.visitedUserInfo.selectedRoomRewards.Count; j++) {
            Transform aPos = GameObject.Find (nameKeys[j]).transform;
            GameObject tempRewardObj = null;
            // Names containing girlfriend1, girlfriend2 or Dog spawn nothing. A sofa spawns with a
            // fixed rotation of (-90, 0, -71) instead of the anchor's rotation. Pizza only logs,
            // so tempRewardObj stays null.
            if (!nameValues[j].Contains ("girlfriend1") && !nameValues[j].Contains ("girlfriend2") && !nameValues[j].Contains ("Dog")) {
                if (nameValues[j].Contains ("sofa")) {
                    tempRewardObj = Instantiate (ServiceResources.Load<GameObject> ("ItemPrefabs/" + nameValues[j]), aPos.position, Quaternion.Euler (-90, 0, -71));
                    tempRewardObj.name = nameValues[j];
                } else if (nameValues[j].Contains ("pizza")) {
                    Debug.Log ("pizza");
                } else {
                    tempRewardObj = Instantiate (ServiceResources.Load<GameObject> ("ItemPrefabs/" + nameValues[j]), aPos.position, aPos.rotation);
                }
                if (aPos.GetComponent<RewardHolder> () != null) {
                    // The anchor's RewardHolder records the spawned object, which is null for
                    // pizza.
                    aPos.GetComponent<RewardHolder> ().current = tempRewardObj;
                }
                if (tempRewardObj != null) {
                    tempRewardObj.transform.SetParent (aPos);
                }
                aPos.GetComponent<Collider> ().enabled = false;
                // This repeats the outer filter and also excludes pizza, so only sofas and
                // ordinary items get the outline material.
                if (!nameValues[j].Contains ("girlfriend1") && !nameValues[j].Contains ("girlfriend2") &&
                    !nameValues[j].Contains ("Dog") && !nameValues[j].Contains ("pizza")) {
                    tempRewardObj.GetComponent<MeshRenderer> ().material = outlineMat;
                }
            }
        }
    }

    /// <summary>
    /// Ids 1003, 3006, 1030, 1028 and 1090 cast msg.data to bool, so those messages must carry a
    /// bool payload.
    /// </summary>
    private void OnMessage (MessageBase msg) {
        if (msg.id == 1016) {
            RenderStats ();
        } else if (msg.id == 1003) {
            view.StoragePanelSetActive ((bool) msg.data);
        } else if (msg.id == 1042) {
            // A 1042 message with no payload opens the store.
            if (msg.data != null)
                view.StorePanelSetActive ((bool) msg.data);
            else
                view.StorePanelSetActive (true);
        } else if (msg.id == 1020) {
            view.DialoguePanelSetActive (true);
            view.StatsPanelSetActvie (false);
            view.NavigationPanelSetActive (false, 0.5f);
        } else if (msg.id == 1026) {
            view.RoomCustomizationSetActive (true);
        } else if (msg.id == 3006) {
            view.AchievementPanelSetActive ((bool) msg.data);
        } else if (msg.id == 1030) {
            view.SettingsPanelSetActive ((bool) msg.data);
        } else if (msg.id == 1028) {
            view.FriendsPanelSetActive ((bool) msg.data);
        } else if (msg.id == 1031) {
            view.NavigationPanelSetActive (false, 0.5f);
        } else if (msg.id == 1082 || msg.id == 1073) {
            view.RewardTranformationSetActive (true);
            view.NavigationPanelSetActive (false, 0.5f);
        } else if (msg.id == 1005) {
            // 1005 restores the default view: dialogue, customization and reward panels close, and
            // stats and navigation appear.
            view.DialoguePanelSetActive (false);
            view.RoomCustomizationSetActive (false);
            view.RewardTranformationSetActive (false);
            view.StatsPanelSetActvie (true);
            view.NavigationPanelSetActive (true, 0.5f);
        } else if (msg.id == 1081) {
            view.RewardTranformationSetActive (false);
        } else if (msg.id == 1090) {
            view.StatsPanelSetActvie ((bool) msg.data);
            view.NavigationPanelSetActive ((bool) msg.data, 0.5f);
        }
        // Every routed message schedules a state update, including ids with no panel branch above.
        StartCoroutine (UpdateState (msg.id));
    }

    private IEnumerator UpdateState (int id) {
        // Waiting one frame means code that runs in the rest of this frame still reads the
        // previous roomState.
        yield return null;
        switch (id) {
            case 1020:
                ServiceShareData.roomState = RoomState.dialogues;
                break;
            case 1021:
                ServiceShareData.roomState = RoomState.dog;
                break;
            case 1026:
                ServiceShareData.roomState = RoomState.decor;
                break;
            case 1025:
                ServiceShareData.roomState = RoomState.achievements;
                break;
            case 1003:
                ServiceShareData.roomState = RoomState.storage;
                break;
            case 1005:
                ServiceShareData.roomState = RoomState.nothing;
                // Returning to the default state also asks, through message 1023, for the camera
                // named CMMain.
                MessageBroker.Default.Publish (MessageBase.Create (this, 1023, new CameraData ("CMMain")));
                break;
            case 1031:
                ServiceShareData.roomState = RoomState.character;
                break;
            // Ids such as 1042, 3006, 1030, 1028, 1082, 1073, 1081, 1016 and 1090 change panels
            // but leave roomState as it is.
            default:
                break;
        }
    }

    private void RenderStats () {
        // These are the local player's stats from MainRoot, not the visited user's. Exp is shown
        // against the current level's exp value from ServiceXml.
        view.RenderExp (MainRoot.Instance.mainModel.exp,
            ServiceXml.Instance.GetLevel (MainRoot.Instance.mainModel.level).exp);
        view.RenderLevel (MainRoot.Instance.mainModel.level);
        view.RenderSoftCurrency (MainRoot.Instance.mainModel.softCurrency);
        view.RenderHardCurrency (MainRoot.Instance.mainModel.hardCurrency);
    }
}

/*
 * Spawns a girlfriend prefab in the room and plays its intro timeline, driven by saved progress
 * and broker messages. Start creates a girl when crafted magazines exist but no saved reward
 * starting with "girlfriend" does. A claim message defers creation until the reward panels close,
 * and a break-up message swaps the current girl for a different prefab. CreateGirl records the
 * reward, hides reward objects overlapping the spawn area, plays the timeline, and then may
 * restore them. RemoveRTs fills overlapedRTs and MoveBackRTs reads it, so MoveBackRTs needs a
 * prior RemoveRTs call or the dictionary is still null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Playables;
using UnityEngine.UI;
using DG.Tweening;
using Cinemachine;
using UniRx;
using TMPro;

public class PresenterGirl : MonoBehaviour {

    [Header("Girls: ")]
    [SerializeField]
    private List<GameObject> girls = null;

    [Header("Notification Image: ")]
    [SerializeField]
    private Image notificationImg = null;
    
    [SerializeField]
    private ViewMenu view = null;
    [SerializeField]
    private GameObject panelCollectionClaim = null;
    [SerializeField]
    private Transform mainCamera = null;

    /// <summary>
    /// Maps each hidden reward object to its original localScale so MoveBackRTs can scale it back;
    /// RemoveRTs replaces it with a fresh dictionary on every call.
    /// </summary>
    private Dictionary<GameObject, Vector3> overlapedRTs = null;

    private void Awake() {

        // AddTo ties the subscription to this component, so it is disposed when the GameObject is
        // destroyed.
        MessageBroker.Default.Receive<MessageBase>()
            .Where(msg => msg.id == (int)ServiceShareData.MSG_GIRL_CLAIMED || msg.id == (int)ServiceShareData.MSG_ROOM_BREAK_UP || msg.id == (int)ServiceShareData.MSG_GIRL_NOTIFICATION)
            .Subscribe(msg =>
                OnMessage(msg)
            )
            .AddTo(this);
    }

    private void Start () {
        List<string> craftedMagazines = new List<string>();
        List<string> collectionClaimed = MainRoot.Instance.mainModel.collectionClaimed;
        
        // Collect all crafted magazines
        for(int i = 0; i < collectionClaimed.Count; i++) {
            if (collectionClaimed[i].StartsWith("items_magazines")) {
                craftedMagazines.Add(collectionClaimed[i]);
            }
        }

        // If we have crafted magazines
        if(craftedMagazines.Count > 0) {
            SaveReward newReward = null;

            // Search if magazine awarded girl
            newReward = MainRoot.Instance.mainModel.saveReward.Find(r => r.GetName.StartsWith("girlfriend"));

            // If actually that magazine not awarded girl
            if(newReward == null) {
                // get the last one
                Collection collectionMagazine = ServiceXml.Instance.GetCollectionById(craftedMagazines[craftedMagazines.Count - 1]);

                // create new girlfriend, which corresponds to last reward id
                StartCoroutine(CreateGirl(collectionMagazine.rewardId[collectionMagazine.rewardId.Count - 1]));
            }
        }

        // Restores the break-up notification on load; it is otherwise only toggled by messages and
        // CreateGirl.
        if(MainRoot.Instance.mainModel.isReadyForBreakUp) {
            SetNotificationActive(true);
        }
    }

    private void OnMessage (MessageBase msg) {
        if (msg.id == (int)ServiceShareData.MSG_GIRL_CLAIMED) {

            // A second claim while a girl exists does not spawn another one; it only shows the
            // notification.
            SaveReward girlReward = MainRoot.Instance.mainModel.saveReward.Find(x => x.GetName.StartsWith("girlfriend"));
            // If we have not already have girl
            if (girlReward == null) {
                StartCoroutine(WaitAndCreateGirl((string)msg.data));
            }
            // If we already have one
            else {
                SetNotificationActive(true);
            }
        }
        else if (msg.id == (int)ServiceShareData.MSG_ROOM_BREAK_UP) {
            SetNotificationActive(false);
            SaveReward saveReward = MainRoot.Instance.mainModel.saveReward.Find(x => x.GetName.StartsWith("girlfriend"));

            // The removed entry is kept in saveReward's local copy so its name can exclude the
            // same prefab below.
            MainRoot.Instance.mainModel.saveReward.Remove(saveReward);

            // Assumes a BabeBehaviour is in the scene; FindObjectOfType returns the first one
            // found.
            GameObject curGirlfriend = FindObjectOfType<BabeBehaviour>().gameObject;            
            Destroy(curGirlfriend);

            // Picks the first prefab whose name differs from the removed girl, so with two prefabs
            // break-ups alternate between them.
            string newGirlName = girls.Find(x => !x.name.Equals(saveReward.GetName)).name;
            StartCoroutine(CreateGirl(newGirlName));
        }
        else if(msg.id == (int)ServiceShareData.MSG_GIRL_NOTIFICATION) {
            SetNotificationActive((bool)msg.data);
        }
    }

    /// <summary>
    /// Wait while we receive magazine from craft
    /// </summary>
    IEnumerator WaitAndCreateGirl (string _girlName) {
        // The waits run in order: until the claim panel opens, until it closes, then until the
        // level-up panel is hidden; if the claim panel never opens, creation never happens.
        yield return null;
        // Wait while we claim reward
        yield return new WaitWhile(()=> !panelCollectionClaim.activeSelf);
        
        // Wait while we press on "got it" button
        yield return new WaitWhile(()=> panelCollectionClaim.activeSelf);
        
        // Wait while level up panel is active
        yield return new WaitWhile(()=> view.levelUpPanel.activeSelf);

        MessageBroker.Default.Publish(MessageBase.Create(this, (int)ServiceShareData.MSG_LOCK_PLAYER_CONTROL, false));
        
        // Finally create new girl
        StartCoroutine(CreateGirl(_girlName));
    }

    IEnumerator CreateGirl (string _girlName) {
        yield return null;
        yield return null;

        // The saved reward gets a fixed transform of (-3,0,-3), independent of the spawn position
        // computed next.
        SaveReward girlReward = new SaveReward(_girlName, new Vector3(-3, 0, -3), new Vector3(0, 0, 0), new Vector3(1, 1, 1));
        MainRoot.Instance.mainModel.saveReward.Add(girlReward);

        Vector3 newGirlPosition = GetInstPosition();

        Quaternion newGirlRotation = GetInstRotation(_girlName);

        // Overlapping rewards are hidden before the girl is instantiated, with two frames in
        // between.
        RemoveRTs(newGirlPosition, newGirlRotation);

        yield return null;
        yield return null;

        // Spawn girl by name from list
        GameObject newGirl = Instantiate(girls.Find(x => x.name.Equals(_girlName)), newGirlPosition, newGirlRotation);

        // Get reference to timeline component
        PlayableDirector timeline = newGirl.GetComponent<PlayableDirector>();

        // Swith camera in timeline to main camera
        foreach (PlayableBinding tlOutput in timeline.playableAsset.outputs) {
            // Only tracks named "Cinemachine Track" are rebound, to the CinemachineBrain on the
            // main camera.
            if (tlOutput.streamName.Equals("Cinemachine Track")) {
                timeline.SetGenericBinding( tlOutput.sourceObject, Camera.main.GetComponent<CinemachineBrain>() );
            }
        }
        
        MessageBroker.Default.Publish(MessageBase.Create(this, (int)ServiceShareData.MSG_ROOM_CUTSCENE, false));

        // roomState stays cutscene until the timeline stops playing below.
        ServiceShareData.roomState = RoomState.cutscene;

        SetNotificationActive(false);

        // play timeline
        timeline.Play();

        // During the unfinished Girlfriend tutorial, the camera and player are placed relative to
        // the girl: for house 0 (x = -12.55) the camera x becomes -11.05 and the player is warped
        // to x = -9.55, facing yaw -70.
        if (MainRoot.Instance.mainModel.tutorialProgress.ContainsKey("Girlfriend") && !MainRoot.Instance.mainModel.tutorialProgress["Girlfriend"]) {
            mainCamera.localPosition = new Vector3(newGirlPosition.x + 1.5f, mainCamera.localPosition.y, mainCamera.localPosition.z);
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            player.GetComponent<NavMeshAgent>().Warp(new Vector3(newGirlPosition.x + 3, newGirlPosition.y, newGirlPosition.z));

            Vector3 playerRotation = player.transform.rotation.eulerAngles;
            playerRotation.y = -70;
            player.transform.rotation = Quaternion.Euler(playerRotation);
        }

        // wait while timeline is playing
        yield return new WaitWhile(()=> { return timeline.state == PlayState.Playing; });

        // The notification hidden at the start of the cutscene is restored to match break-up
        // readiness.
        SetNotificationActive(MainRoot.Instance.mainModel.isReadyForBreakUp);

        // Rewards come back only when the Girlfriend tutorial is marked done; if the key is
        // missing or false they stay hidden and scaled to zero.
        if (MainRoot.Instance.mainModel.tutorialProgress.ContainsKey("Girlfriend") && MainRoot.Instance.mainModel.tutorialProgress["Girlfriend"]) {
            MoveBackRTs();
        }
        ServiceShareData.roomState = RoomState.nothing;

        MessageBroker.Default.Publish(MessageBase.Create(this, (int)ServiceShareData.MSG_ROOM_CUTSCENE, true));
    }

    void RemoveRTs (Vector3 newGirlPosition, Quaternion newGirlRotation) {
        // OverlapBox takes half extents, so the box is 10x10x12 centered 2.5 above and 1.2 along z
        // from the spawn point, or 10x10x26 during the tutorial.
        Vector3 center = new Vector3(newGirlPosition.x, newGirlPosition.y + 2.5f, newGirlPosition.z + 1.2f);
        float sizeZ = 6f;

        if (MainRoot.Instance.mainModel.tutorialProgress.ContainsKey("Girlfriend") && !MainRoot.Instance.mainModel.tutorialProgress["Girlfriend"]) {
            sizeZ = 13f;
        }

        Collider[] insideRewardTr = Physics.OverlapBox(center, new Vector3(5f, 5f, sizeZ), newGirlRotation);

        overlapedRTs = new Dictionary<GameObject, Vector3>();

        foreach (Collider col in insideRewardTr) {
            // ContainsKey skips extra colliders on an already hidden object, so its original scale
            // is not overwritten with zero.
            if (col.GetComponent<RewardTransformation>() != null && !overlapedRTs.ContainsKey(col.gameObject)) {
                overlapedRTs.Add(col.gameObject, col.transform.localScale);
                col.transform.localScale = new Vector3(0f, 0f, 0f);
                col.gameObject.SetActive(false);
            }
            // if it's player
            else if (col.gameObject.tag.Equals("Player")) {
                // A player inside the box is warped to a fixed world point.
                col.gameObject.GetComponent<NavMeshAgent>().Warp(new Vector3(0f, 0f, -2.6f));
            }
        }

    }

    public void MoveBackRTs () {
        foreach (KeyValuePair<GameObject, Vector3> item in overlapedRTs) {
            item.Key.SetActive(true);
            Sequence effect = DOTween.Sequence();
            // Pop-in effect: each object starts at 20% of its saved scale, grows to 110% over
            // 0.3s, then settles at 100% over 0.2s.
            item.Key.transform.localScale = new Vector3(0.2f * item.Value.x, 0.2f * item.Value.y, 0.2f * item.Value.z);
            effect.Append(item.Key.transform.DOScale(new Vector3(1.1f * item.Value.x, 1.1f * item.Value.y, 1.1f * item.Value.z), 0.3f));
            effect.Append(item.Key.transform.DOScale(new Vector3(1f * item.Value.x, 1f * item.Value.y, 1f * item.Value.z), 0.2f));
            effect.Play();
        }        
    }

    Vector3 GetInstPosition () {
        Vector3 pos = new Vector3(0,0,0);

        // Spawn x depends on the house index 0 to 4; any other index logs and returns the origin.
        switch (MainRoot.Instance.mainModel.currentNumberHouse) {
            case 0:
                pos = new Vector3(-12.55f, 0f, -2.76f);
                break;
            case 1:
                pos = new Vector3(-16.27f, 0f, -2.76f);
                break;
            case 2:
                pos = new Vector3(-22.38f, 0f, -2.76f);
                break;
            case 3:
                pos = new Vector3(-27.90f, 0f, -2.76f);
                break;
            case 4:
                pos = new Vector3(-31.61f, 0f, -2.76f);
                break;
            default:
                Debug.Log("Such district not found...");
                break;
        }

        return pos;
    }

    Quaternion GetInstRotation (string _name) {
        Quaternion rot = Quaternion.Euler(0,0,0);

        // The yaw is chosen by exact prefab name; other names log and keep the identity rotation.
        if (_name.Equals ("girlfriend1")) {
            rot = Quaternion.Euler(0, 65f, 0);
        }
        else if (_name.Equals("girlfriend2")) {
            rot = Quaternion.Euler(0, 10f, 0);
        }
        else {
            Debug.Log("Unknown girl...");
        }

        return rot;
    }

    /// <summary>
    /// Set Notification is active.
    /// This message/event/info will notify you about a girlfriend
    /// </summary>
    void SetNotificationActive(bool _state) {
        // The image and the TextMeshProUGUI on its first child are switched together; child 0 must
        // carry that component.
        this.notificationImg.enabled = _state;
        this.notificationImg.transform.GetChild(0).GetComponent<TextMeshProUGUI>().enabled = _state;
    }
}

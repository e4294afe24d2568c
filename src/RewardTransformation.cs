/*
 * Drives the interactive placement of a single room item. While it is being edited, static
 * EventGenerator events feed anchor drags, slider rotation and scale values into Move, Rotation
 * and Scale, which reposition the object from raycasts and recolour its material red or white
 * after OverlapBox tests. The renderer colour doubles as the placement verdict that OnAnchorUp,
 * ConfrimPosition and isReadyToConfirmTutor read back, and a Y equal to the BoxSizeItem object's Y
 * marks an item parked in the holding spot rather than placed. ConfrimPosition and DestroyReward
 * add or remove entries in MainRoot's saveReward list, adjust the room item count, pay a one-time
 * currency reward and publish MessageBroker messages. Start defers DetectHasPlane, which calls
 * SetSize, so size and the shelf's HalfExtens collider are set only after that first delay.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using Lean.Touch;
using UniRx;

/// <summary>
/// Each placeable item carries its own instance. Only instances that have called
/// EnableTransformationEvents react to the editing controls, because those controls arrive through
/// static events.
/// </summary>
public class RewardTransformation : MonoBehaviour {
    /// <summary>
    /// Carpets keep their own layer in Start and test overlaps with maskObstacleCarpet instead of
    /// maskObstacle. On release, OnAnchorUp also takes a separate branch for them that runs no
    /// fresh overlap test.
    /// </summary>
    [Header ("---Settings Item---")]
    [Tooltip ("Object is the Carpet?")]
    public bool isCarpet;
    /// <summary>
    /// Gates Move, Rotation, OnAnchorUp's placement logic and the MSG_ROOM_DESTROY_REWARD handler.
    /// Confirm and delete reset it to false, and it must already be true when EnableTransformation
    /// runs for the camera to be locked.
    /// </summary>
    [Tooltip ("Manual Control")]
    public bool isActiveTransformation;
    /// <summary>
    /// When true, DetectObjectsInArea does nothing, and PointUpSliderRotation keeps a rotation even
    /// if that rotation left the item red.
    /// </summary>
    [Tooltip ("Is it Possible to Remove an Item?")]
    public bool isDeleteReward;
    /// <summary>
    /// In OnAnchorUp a blocked item with this flag is not sent to the holding spot, and it may take
    /// layer 15 when it is parented to a HasPlane surface.
    /// </summary>
    [Tooltip ("Can Hang on the Wall and Put on the Surface?")]
    public bool isWallHasPlane;
    /// <summary>
    /// In Move, turns a wall-bound item to the hit wall's local Y angle minus 90 degrees. On a
    /// rejected release, the rotation recorded at press is restored.
    /// </summary>
    [Tooltip ("Rotate the Object to the Rotation of the Wall?")]
    public bool isConfrimRotation;
    /// <summary>
    /// Shelves test overlaps with their child HalfExtens box collider, at half its size, instead of
    /// size. Only shelves clear overlapping neighbours in DetectObjectsInArea.
    /// </summary>
    [Tooltip ("The Object is a Shelf?")]
    public bool isShelf;
    /// <summary>
    /// Only seats run the character check in CheckPerson.
    /// </summary>
    [Tooltip ("The object is a Seat?")]
    public bool isSeat;
    [Tooltip ("The Object can be Rotated?")]
    public bool isObjectRotation = true;
    [Tooltip ("Type animation for girl AI")]
    public string typeAnimation;
    /// <summary>
    /// Static, so one flag is shared by every item. This class only ever clears it, in
    /// ConfrimPosition and DestroyReward.
    /// </summary>
    public static bool isRewardTransformation;
    /// <summary>
    /// Static. Move sets it to true on every drag step while the item is active; OnAnchorUp and
    /// OnDestroy set it back to false.
    /// </summary>
    public static bool isOnDown;

    /// <summary>
    /// Scale recorded at anchor release. Move reapplies it when a parked item is dragged out of the
    /// holding spot, then sets it back to zero, so Vector3.zero means nothing is pending.
    /// </summary>
    public Vector3 saveCurrentScale = Vector3.zero;
    /// <summary>
    /// When non-zero, SetSize uses it as the half-extents instead of the collider's world bounds.
    /// </summary>
    public Vector3 extents = Vector3.zero;
    public Vector3 startScale = Vector3.zero;
    /// <summary>
    /// An item whose Y equals posInCam.y counts as unplaced: ConfrimPosition deletes it, and Scale
    /// does not mark it red.
    /// </summary>
    public Vector3 posInCam = Vector3.zero;
    /// <summary>
    /// Half-extents for most OverlapBox tests. SetSize fills it first; later refreshes use the mesh
    /// extents times localScale.x on all three axes, so mesh extents (0.5, 0.25, 0.5) at x scale 2
    /// give (1, 0.5, 1).
    /// </summary>
    Vector3 size;
    /// <summary>
    /// EnableTransformation records both values on press. startRot is also taken when the rotation
    /// slider is pressed, and it is the rotation that rejected rotations and releases restore.
    /// </summary>
    Vector3 startPos;
    Quaternion startRot;
    /// <summary>
    /// Shared result of the latest OverlapBox. OnAnchorUp's carpet branch decides from whatever the
    /// last Move, Rotation or Scale left here.
    /// </summary>
    Collider[] colls;
    /// <summary>
    /// Optional component. It is switched off during moves, rotations and scaling, and switched
    /// back on at release, except when the item ends on a HasPlane parent.
    /// </summary>
    NavMeshObstacle obstacleComponent;
    /// <summary>
    /// Set only by SetSize, and only for non-shelves, so on shelves it stays null and the floor
    /// clamps that use it are skipped.
    /// </summary>
    BoxCollider thisCollider;
    Renderer thisRenderer;

    /// <summary>
    /// Whether the first touch began over a UI element. IsOverGui refreshes it every frame, and the
    /// anchor, slider and scale handlers clear it.
    /// </summary>
    bool isOverGui;
    bool isSitting;
    /// <summary>
    /// World position of the BoxSizeItem object, read once in Start; it stays Vector3.zero when no
    /// such object exists. Throughout the class, exact equality with its Y is the test for a parked
    /// item.
    /// </summary>
    Vector3 boxSizeItem;
    /// <summary>
    /// Copy of saveCurrentScale taken in SetSize.
    /// </summary>
    Vector3 scaleCreatePosition;
    Vector3 currentScale;
    float posY;
    /// <summary>
    /// Box collider on the shelf's HalfExtens child. It is enabled during edits, disabled again at
    /// release, and its size halved serves as the shelf's overlap half-extents.
    /// </summary>
    BoxCollider halfExtens;
    /// <summary>
    /// Placement verdict colour. Blocked items are painted with it, and other methods compare the
    /// material colour against it by equality to decide whether the item may stay.
    /// </summary>
    Color32 itemRed;

    [Header ("---Scale Object---")]
    [Tooltip ("Max Percentage Enlarge Object")]
    public float MaxPercentageScale = 1f;
    /// <summary>
    /// OnAnchorUp keeps the saved scale no lower than 1 − MinPercentageScale/100; at the default
    /// value of 1, that floor is 0.99.
    /// </summary>
    [Tooltip ("Min Percentage Reduction Object")]
    public float MinPercentageScale = 1f;

    /// <summary>
    /// Selects which raycast hits Move follows and whether Scale snaps the item down onto a
    /// surface; Wall items are skipped by that snap.
    /// </summary>
    [Header ("---Type of Binding---")]
    [Tooltip ("Type of Binding Objects")]
    [SerializeField] public TypeBinding typeBinding;

    /// <summary>
    /// Chooses whether the rotation slider sets the world Y angle or the local Z angle.
    /// </summary>
    [Header ("---Type Rotation---")]
    [Tooltip ("How to Rotate the Object?")]
    [SerializeField] private TypeRotation typeRotation;

    /// <summary>
    /// Passed to LeanTouch.GetFingers so that fingers which started over UI can be left out of the
    /// pinch gesture.
    /// </summary>
    [Header ("---LeanTouch---")]
    [SerializeField]
    [Tooltip ("Ignore fingers with StartedOverGui?")]
    private bool IgnoreGuiFingers = false;

    /// <summary>
    /// maskObstacle serves most blocking checks, maskObstacleCarpet replaces it for carpets,
    /// maskPersons finds characters in CheckPerson, and inPlane is used by shelves rotating on Z.
    /// </summary>
    LayerMask maskObstacle = 10752;
    LayerMask maskObstacleCarpet = 4096;
    LayerMask maskPersons = 8704;
    LayerMask hasPlane = 16384;
    LayerMask inPlane = 34816;

    /// <summary>
    /// Floor items follow Floor hits, Wall items follow Wall hits and are unparented, and OnPlane
    /// items are parented to HasPlane or AreaPlane surfaces when they are over one.
    /// </summary>
    public enum TypeBinding {
        Floor,
        Wall,
        OnPlane
    }

    private enum TypeRotation {
        RotateY,
        RotateZ
    }

    /// <summary>
    /// Order matters here. DetectFloor runs at once, DetectHasPlane (which calls SetSize) runs
    /// after 0.2 s, and DetectObjectsInArea runs after 0.3 s, so a shelf is parented and sized
    /// before it clears its neighbours. Until 0.2 s has passed, size is still zero.
    /// </summary>
    void Start () {
        itemRed = new Color32 (255, 30, 30, 255);
        if (!isCarpet) {
            // Layer 11 is the resting layer that PointUpSliderRotation and OnAnchorUp restore;
            // carpets keep whatever layer they were given.
            gameObject.layer = 11;
        }
        obstacleComponent = GetComponent<NavMeshObstacle> ();
        thisRenderer = GetComponent<Renderer> ();
        Invoke ("DetectHasPlane", 0.2f);
        Invoke ("DetectObjectsInArea", 0.3f);
        // boxSizeItem is read only once here. OnAnchorUp looks the object up again when it parks
        // the item.
        if (GameObject.Find ("BoxSizeItem") != null) {
            boxSizeItem = GameObject.Find ("BoxSizeItem").transform.position;
        }
        DetectFloor ();
    }

    /// <summary>
    /// Shelves only resolve their HalfExtens collider. Other items take extents if it is set, or
    /// else the BoxCollider's world half-size. A missing BoxCollider, or a missing HalfExtens child
    /// on a shelf, raises a NullReferenceException here.
    /// </summary>
    public void SetSize () {
        if (!isShelf) {
            thisCollider = GetComponent<BoxCollider> ();
            if (extents == Vector3.zero) {
                // bounds.extents is measured in world space, so it already includes the current
                // scale and the axis-aligned growth caused by any rotation.
                size = thisCollider.bounds.extents;
            } else {
                size = extents;
            }
        } else {
            halfExtens = transform.Find ("HalfExtens").GetComponent<BoxCollider> ();
        }
        scaleCreatePosition = saveCurrentScale;
    }

    /// <summary>
    /// Both subscriptions are tied to this component with AddTo, so they end when the GameObject is
    /// destroyed. Each enable adds another pair of subscriptions.
    /// </summary>
    void OnEnable () {
        MessageBroker.Default.Receive<MessageBase> ()
            .Where (msg => msg.id == (int) ServiceShareData.MSG_REMOVE_CUSTOMIZE_ITEM)
            .Subscribe (a => {
                // The payload is cast to Reward. CheckPerson acts only if the prefab name contains
                // this object's name.
                CheckPerson (((Reward) a.data).prefab);
            }).AddTo (this);

        MessageBroker.Default.Receive<MessageBase> ()
            .Where (msg => msg.id == (int) ServiceShareData.MSG_ROOM_DESTROY_REWARD)
            .Subscribe (_ => {
                // Only the item currently being edited responds, so a single broadcast deletes
                // only the active item.
                if (isActiveTransformation) {
                    DestroyReward ();
                }
            }).AddTo (this);
    }

    void IsOverGui () {
        if (Input.touchCount > 0) {
            if (Input.GetTouch (0).phase == TouchPhase.Began) {
                // Checked only in the Began phase, so the flag describes where the touch started,
                // not where it is now.
                if (EventSystem.current.IsPointerOverGameObject (Input.GetTouch (0).fingerId)) {
                    isOverGui = true;
                } else {
                    isOverGui = false;
                }
            }
        }
    }

    void Update () {
        IsOverGui ();
    }

    /// <summary>
    /// Snaps Floor and OnPlane items onto a Floor-tagged collider up to 15 units below. Y becomes
    /// half the renderer's world height rather than hit.point.y plus that amount, so an item 0.8
    /// high gets y 0.4 wherever the floor was hit.
    /// </summary>
    void DetectFloor () {
        if (typeBinding == TypeBinding.OnPlane || typeBinding == TypeBinding.Floor) {
            RaycastHit hit;
            if (Physics.Raycast (transform.position, -transform.up, out hit, 15f)) {
                if (hit.collider.tag == "Floor") {
                    transform.position = new Vector3 (hit.point.x, thisRenderer.bounds.size.y / 2f, hit.point.z);
                }
            }
        }
    }

    /// <summary>
    /// For an OnPlane item, a downward 2-unit ray against mask 16384 makes the hit object its
    /// parent. Any item whose parent's tag contains HasPlane then switches to layer 15 and turns
    /// off its NavMeshObstacle.
    /// </summary>
    void DetectHasPlane () {
        SetSize ();
        RaycastHit hit;
        if (typeBinding == TypeBinding.OnPlane) {
            if (Physics.Raycast (transform.position, -transform.up, out hit, 2f, 16384)) {
                transform.SetParent (hit.transform);
            }
        }
        if (transform.parent != null) {
            if (transform.parent.GetComponent<Transform> ().gameObject.tag.Contains ("HasPlane")) {
                gameObject.layer = 15;
                if (obstacleComponent != null) {
                    obstacleComponent.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Runs for shelves only, and only when isDeleteReward is false. Every other object inside the
    /// HalfExtens box on maskObstacle that has a RewardTransformation is deleted, together with the
    /// items on its HasPlane children. Each deleted item is also removed from saveReward, the room
    /// count and RewardPresenter's holders.
    /// </summary>
    void DetectObjectsInArea () {
        if (!isDeleteReward) {
            if (isShelf) {
                halfExtens = transform.Find ("HalfExtens").GetComponent<BoxCollider> ();
                Collider[] colls = Physics.OverlapBox (transform.position, halfExtens.size / 2f, transform.rotation, maskObstacle);
                if (colls.Length > 0) {
                    for (int i = 0; i < colls.Length; i++) {
                        // Objects with this object's name are skipped, which is how the shelf
                        // avoids matching itself.
                        if (colls [i].gameObject.GetComponent<RewardTransformation> () != null && colls [i].name != gameObject.name) {
                            if (colls [i].transform.childCount > 0) {
                                for (int k = 0; k < colls [i].transform.childCount; k++) {
                                    if (colls [i].transform.GetChild (k).tag.Contains ("HasPlane")) {
                                        for (int j = 0; j < colls [i].transform.GetChild (k).childCount; j++) {

                                            // FindIndex matches by substring, so the first saved
                                            // entry whose name contains the child's name is
                                            // removed. With entries "Lamp2" and "Lamp" saved in
                                            // that order, deleting "Lamp" removes "Lamp2".
                                            int nameIndex = MainRoot.Instance.mainModel.saveReward.FindIndex (x => x.GetName.Contains (colls [i].transform.GetChild (k).GetChild (j).name));
                                            if (nameIndex > -1) {
                                                MainRoot.Instance.mainModel.saveReward.RemoveAt (nameIndex);
                                                MainRoot.Instance.mainModel.currentCountItemsRoom -= 1;
                                                MainRoot.Instance.RewardRemoved ();
                                            }
                                            // RemoveHolder and Destroy run even when no saved
                                            // entry matched, so items that were never saved are
                                            // still cleared.
                                            RewardPresenter.RemoveHolder (colls [i].transform.GetChild (k).GetChild (j).name);
                                            // Destroy takes effect at the end of the frame, so
                                            // childCount and GetChild stay stable while these
                                            // loops walk the children.
                                            Destroy (colls [i].transform.GetChild (k).GetChild (j).gameObject);
                                        }
                                    }
                                }
                            }

                            int indexValue = MainRoot.Instance.mainModel.saveReward.FindIndex (x => x.GetName.Contains (colls [i].gameObject.name));
                            if (indexValue > -1) {
                                MainRoot.Instance.mainModel.saveReward.RemoveAt (indexValue);
                                MainRoot.Instance.mainModel.currentCountItemsRoom -= 1;
                                MainRoot.Instance.RewardRemoved ();
                            }
                            RewardPresenter.RemoveHolder (colls [i].gameObject.name);
                            Destroy (colls [i].gameObject);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Confirm button handler. It ends editing, then either deletes the item (when it is red,
    /// parked at BoxSizeItem's height or at posInCam's height) or saves it together with the items
    /// resting on it. When thisRenderer exists, the two branches' conditions are exact complements,
    /// so only one of them runs.
    /// </summary>
    void ConfrimPosition () {
        isRewardTransformation = false;
        // Detaching the handlers first means that further confirm or delete clicks no longer reach
        // this instance.
        DisableTransformationEvents ();
        isActiveTransformation = false;
        InteractObjectPlayer.isInteractionObjects = false;
        CameraMotor.isMoveCamera = true;
        if (thisRenderer != null) {
            // Heights are compared as exact floats, so only an item sitting precisely at one of
            // those heights counts as unplaced.
            if (transform.position.y == posInCam.y || thisRenderer.material.color == itemRed || transform.position.y == boxSizeItem.y) {
                if (transform.childCount > 0) {
                    for (int k = 0; k < transform.childCount; k++) {
                        if (transform.GetChild (k).tag.Contains ("HasPlane")) {
                            for (int j = 0; j < transform.GetChild (k).childCount; j++) {
                                // AreaPlane children are surfaces that Move snaps onto, not saved
                                // rewards, so they are skipped.
                                if (transform.GetChild (k).GetChild (j).tag != "AreaPlane") {
                                    int nameIndex = MainRoot.Instance.mainModel.saveReward.FindIndex (x => x.GetName.Contains (transform.GetChild (k).GetChild (j).name));
                                    if (nameIndex > -1) {
                                        MainRoot.Instance.mainModel.saveReward.RemoveAt (nameIndex);
                                        MainRoot.Instance.mainModel.currentCountItemsRoom -= 1;
                                        MainRoot.Instance.RewardRemoved ();
                                    }
                                    RewardPresenter.RemoveHolder (transform.GetChild (k).GetChild (j).name);
                                }
                            }
                        }
                    }
                }

                int indexValue = MainRoot.Instance.mainModel.saveReward.FindIndex (x => x.GetName.Contains (gameObject.name));
                if (indexValue > -1) {
                    MainRoot.Instance.mainModel.saveReward.RemoveAt (indexValue);
                    MainRoot.Instance.mainModel.currentCountItemsRoom -= 1;
                    MainRoot.Instance.RewardRemoved ();
                }
                RewardPresenter.RemoveHolder (gameObject.name);
                // Destroy is deferred, so the rest of this method still runs for the deleted item.
                // The save branch below is skipped because its condition is the negation of this
                // one.
                Destroy (gameObject);
            }
        }
        // Save branch. Each child resting on a HasPlane surface, and then the item itself, is
        // written as a SaveReward holding its world position, Euler angles and local scale.
        if (thisRenderer != null && thisRenderer.material.color != itemRed) {
            if (transform.position.y != posInCam.y) {
                if (transform.position.y != boxSizeItem.y) {
                    if (transform.childCount > 0) {
                        for (int k = 0; k < transform.childCount; k++) {
                            if (transform.GetChild (k).tag.Contains ("HasPlane")) {
                                for (int j = 0; j < transform.GetChild (k).childCount; j++) {
                                    if (transform.GetChild (k).GetChild (j).tag != "AreaPlane") {
                                        int nameIndex = MainRoot.Instance.mainModel.saveReward.FindIndex (x => x.GetName.Contains (transform.GetChild (k).GetChild (j).name));
                                        // An existing entry is removed and re-added at the end of
                                        // the list with the new pose. Only a new entry increases
                                        // currentCountItemsRoom and fires RewardPlaced, the limit
                                        // check and the first-placement log.
                                        if (nameIndex > -1) {
                                            MainRoot.Instance.mainModel.saveReward.RemoveAt (nameIndex);
                                            IncrementQuest (transform.GetChild (k).GetChild (j).gameObject.name);
                                            SaveReward saveReward1 = new SaveReward (transform.GetChild (k).GetChild (j).gameObject.name,
                                                transform.GetChild (k).GetChild (j).transform.position, transform.GetChild (k).GetChild (j).transform.eulerAngles,
                                                transform.GetChild (k).GetChild (j).transform.localScale);
                                            MainRoot.Instance.mainModel.saveReward.Add (saveReward1);

                                        } else {
                                            IncrementQuest (transform.GetChild (k).GetChild (j).gameObject.name);

                                            SaveReward saveReward2 = new SaveReward (transform.GetChild (k).GetChild (j).gameObject.name,
                                                transform.GetChild (k).GetChild (j).transform.position, transform.GetChild (k).GetChild (j).transform.eulerAngles,
                                                transform.GetChild (k).GetChild (j).transform.localScale);
                                            MainRoot.Instance.mainModel.saveReward.Add (saveReward2);
                                            MainRoot.Instance.mainModel.currentCountItemsRoom += 1;
                                            MainRoot.Instance.RewardPlaced ();
                                            ServiceFirebaseAnalytics.Instance.CheckCustomizeLimit ();
                                            Fabric.Crashlytics.Crashlytics.Log ("reward_placed first_time");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The currency reward is paid only for names not in werePlacedRewards, and
                    // the name is then added to it, so a reward pays on its first placing only.
                    if (!MainRoot.Instance.mainModel.werePlacedRewards.Contains (gameObject.name)) {
                        // Both amounts come from ServiceXml's reward for this object's name, which
                        // is looked up once per currency.
                        int countIncome = ServiceXml.Instance.GetReward (gameObject.name).hardreward;
                        int valueIncome = ServiceXml.Instance.GetReward (gameObject.name).softreward;
                        MainRoot.Instance.mainModel.hardCurrency += countIncome;
                        MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress (valueIncome);
                        MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_FLY_CURRENCY));
                        ServiceFirebaseAnalytics.Instance.LogEarnHardCurrency ("place_reward", countIncome);
                        ServiceFirebaseAnalytics.Instance.LogEarnSoftCurrency ("place_reward", valueIncome);
                        MainRoot.Instance.AddToWerePlaced (gameObject.name);
                    }
                    // Applies the same replace-or-add rule as for the children to the item itself,
                    // after the currency step.
                    int indexDoubleValue = MainRoot.Instance.mainModel.saveReward.FindIndex (x => x.GetName.Contains (gameObject.name));
                    if (indexDoubleValue > -1) {
                        MainRoot.Instance.mainModel.saveReward.RemoveAt (indexDoubleValue);
                        IncrementQuest (gameObject.name);
                        SaveReward saveReward1 = new SaveReward (gameObject.name, transform.position, transform.eulerAngles,
                            transform.localScale);
                        MainRoot.Instance.mainModel.saveReward.Add (saveReward1);
                    } else {
                        IncrementQuest (gameObject.name);
                        SaveReward saveReward2 = new SaveReward (gameObject.name, transform.position, transform.eulerAngles,
                            transform.localScale);
                        MainRoot.Instance.mainModel.saveReward.Add (saveReward2);
                        MainRoot.Instance.mainModel.currentCountItemsRoom += 1;
                        MainRoot.Instance.RewardPlaced ();
                        ServiceFirebaseAnalytics.Instance.CheckCustomizeLimit ();
                        Fabric.Crashlytics.Crashlytics.Log ("reward_placed first_time");
                    }
                }
            }
        }
        // On the first placement of an item that is not red and not parked, MSG_ROOM_MAIN is sent
        // one second later by SendMSGRoomMain. Otherwise it is sent immediately.
        bool isDelayedMessage = false;
        if (!MainRoot.Instance.mainModel.werePlacedRewards.Contains (gameObject.name) && thisRenderer.material.color != itemRed) {
            if (transform.position.y != posInCam.y) {
                if (transform.position.y != boxSizeItem.y) {
                    StartCoroutine (SendMSGRoomMain ());
                    isDelayedMessage = true;
                }
            }
        }
        if (!isDelayedMessage) {
            MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_MAIN));
        }
        // isLongTap is reset and MSG_STORAGE_UPDATE is published on both the delete and the save
        // path.
        RewardPresenter.isLongTap = false;
        MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_STORAGE_UPDATE));
    }

    /// <summary>
    /// Runs on this MonoBehaviour, so it stops if the object is destroyed or deactivated within the
    /// second.
    /// </summary>
    IEnumerator SendMSGRoomMain () {
        yield return new WaitForSeconds (1f);
        MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_MAIN));
    }

    /// <summary>
    /// Adds one to the "customize" quest only when such a quest is current and the name is not yet
    /// in werePlacedRewards. Repositioning an item that is already listed there adds nothing.
    /// </summary>
    void IncrementQuest (string name) {
        Quest ordinalQuest = MainRoot.Instance.mainModel.currentQuests.Find (q => q.valueName == "customize");
        if (ordinalQuest != null && !MainRoot.Instance.mainModel.werePlacedRewards.Contains (name)) {
            QuestManager.Instance.AddQuestValue ("customize", 1);
        }
    }

    /// <summary>
    /// Delete path, reached from the delete button or from MSG_ROOM_DESTROY_REWARD. It clears
    /// editing state, removes the resting children and the item from saveReward and the room count,
    /// frees characters from a seat, and destroys the object; Unity destroys the child items along
    /// with it.
    /// </summary>
    void DestroyReward () {
        PointsActionsAnimations.RemoveListActions ();
        isRewardTransformation = false;
        DisableTransformationEvents ();
        CameraMotor.isMoveCamera = true;
        InteractObjectPlayer.isInteractionObjects = false;
        isActiveTransformation = false;
        if (transform.childCount > 0) {
            for (int k = 0; k < transform.childCount; k++) {
                if (transform.GetChild (k).tag.Contains ("HasPlane")) {
                    for (int j = 0; j < transform.GetChild (k).childCount; j++) {
                        if (transform.GetChild (k).GetChild (j).tag != "AreaPlane") {
                            int nameIndex = MainRoot.Instance.mainModel.saveReward.FindIndex (x => x.GetName.Contains (transform.GetChild (k).GetChild (j).name));
                            if (nameIndex > -1) {
                                MainRoot.Instance.mainModel.saveReward.RemoveAt (nameIndex);
                                MainRoot.Instance.mainModel.currentCountItemsRoom -= 1;
                                MainRoot.Instance.RewardRemoved ();
                            }
                            RewardPresenter.RemoveHolder (transform.GetChild (k).GetChild (j).name);
                        }
                    }
                }
            }
        }
        // MSG_ROOM_MAIN goes out before this item's own save entry is removed.
        MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_MAIN));
        // The object's own name always contains itself, so this call always triggers the seat
        // check when isSeat is set.
        CheckPerson (gameObject.name);
        int indexValue = MainRoot.Instance.mainModel.saveReward.FindIndex (x => x.GetName.Contains (gameObject.name));
        if (indexValue > -1) {
            MainRoot.Instance.mainModel.saveReward.RemoveAt (indexValue);
            MainRoot.Instance.mainModel.currentCountItemsRoom -= 1;
            MainRoot.Instance.RewardRemoved ();
        }
        RewardPresenter.RemoveHolder (gameObject.name);
        RewardPresenter.isLongTap = false;
        MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_STORAGE_UPDATE));
        Destroy (gameObject);
    }

    /// <summary>
    /// Passes the pinch ratio straight to Scale, which uses it as an absolute uniform scale rather
    /// than a multiplier: a ratio of 1.2 sets the scale to 1.2 whatever it was before.
    /// </summary>
    void CalculateScalingValuesFingers () {
        List<LeanFinger> fingers = LeanTouch.GetFingers (IgnoreGuiFingers, 0, null);
        float pinchScale = LeanGesture.GetPinchScale (fingers, 0f);
        Scale (pinchScale);
    }

    /// <summary>
    /// Scale slider handler; values of zero or below are ignored.
    /// </summary>
    void Scale (float scale) {
        if (scale > 0f) {
            transform.localScale = new Vector3 (scale, scale, scale);
            // size follows the mesh's local extents times the x scale, using the shared mesh so
            // that no mesh copy is created.
            size = GetComponent<MeshFilter> ().sharedMesh.bounds.extents * transform.localScale.x;
            if (thisRenderer != null) {
                // Any scale change first marks the item red unless it sits at posInCam's height;
                // the overlap test below may turn it white again.
                if (transform.position.y != posInCam.y) {
                    thisRenderer.material.color = itemRed;
                }
            }
            if (typeBinding != TypeBinding.Wall) {
                RaycastHit hit;
                // -Vector2.up converts to (0, -1, 0), so this is a straight-down 2-unit ray on
                // every layer outside the 262144 mask. On a miss, hit.point stays (0, 0, 0).
                Physics.Raycast (transform.position, -Vector2.up, out hit, 2, ~262144);
                if (thisCollider != null) {
                    if (transform.position.y != boxSizeItem.y) {
                        // Lifts the item so it sits its half-height plus 0.02 above the hit: a hit
                        // at y 0 with size.y 1 gives y 1.02. A miss gives size.y + 0.02, and
                        // parked items are not moved.
                        transform.position = new Vector3 (transform.position.x, hit.point.y + size.y + 0.02f, transform.position.z);
                    }
                }
            }
            if (thisRenderer != null) {
                if (!isShelf) {
                    if (!isCarpet) {
                        // Non-shelf, non-carpet items are tested here against every layer, and up
                        // to two overlapping colliders are tolerated before the item turns red.
                        colls = Physics.OverlapBox (transform.position, size, transform.rotation);
                    } else {
                        colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacleCarpet);
                    }
                } else {
                    if (halfExtens != null) {
                        halfExtens.enabled = true;
                    }
                    colls = Physics.OverlapBox (transform.position, halfExtens.size / 2f, transform.rotation, maskObstacle);
                }
                if (colls.Length > 2) {
                    thisRenderer.material.color = itemRed;
                } else {
                    if (transform.position.y != boxSizeItem.y) {
                        thisRenderer.material.color = Color.white;
                    }
                }
            }
            if (obstacleComponent != null) {
                obstacleComponent.enabled = false;
            }
            // SWAP_SPRITE_ANCHOR carries 0 when the item is red and 1 otherwise; Rotation and Move
            // end with the same step.
            if (thisRenderer != null && thisRenderer.material.color == itemRed) {
                MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_SWAP_SPRITE_ANCHOR, 0));
            } else if (thisRenderer != null && thisRenderer.material.color != itemRed) {
                MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_SWAP_SPRITE_ANCHOR, 1));
            }
        }
    }

    void ScaleUp () {
        isOverGui = false;
    }

    /// <summary>
    /// Rotation slider handler. The item moves to layer 0 and loses its obstacle even when it is
    /// not active; PointUpSliderRotation restores the layer.
    /// </summary>
    void Rotation (float rotation) {
        if (gameObject != null) {
            gameObject.layer = 0;
        }
        if (obstacleComponent != null) {
            obstacleComponent.enabled = false;
        }
        // The overlap and wall tests run before the new angle is applied, so the colour reflects
        // the pose from the previous slider step.
        if (isActiveTransformation) {
            if (typeRotation == TypeRotation.RotateY) {
                if (!isShelf) {
                    if (!isCarpet) {
                        colls = Physics.OverlapBox (transform.position, new Vector3 (size.x, size.y, size.z), transform.rotation, maskObstacle);
                    } else {
                        colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacleCarpet);
                    }
                } else {
                    if (halfExtens != null) {
                        halfExtens.enabled = true;
                    }
                    colls = Physics.OverlapBox (transform.position, halfExtens.size / 2f, transform.rotation, maskObstacle);
                }
                if (colls.Length > 0) {
                    thisRenderer.material.color = itemRed;
                } else {
                    if (transform.position.y != boxSizeItem.y) {
                        thisRenderer.material.color = Color.white;
                    }
                }
                // A second, unmasked box test turns the item red if it overlaps any collider
                // tagged Wall, whatever that collider's layer.
                Collider[] cols2 = Physics.OverlapBox (transform.position, size, transform.rotation);
                for (int i = 0; i < cols2.Length; i++) {
                    if (cols2[i].tag == "Wall") {
                        thisRenderer.material.color = itemRed;
                        break;
                    }
                }
                // The slider value is used as the absolute world Y angle, not as a change.
                transform.eulerAngles = new Vector3 (transform.eulerAngles.x, rotation, transform.eulerAngles.z);
                if (thisCollider != null) {
                    // Floor clamp: if the collider's world bottom is more than 0.2 below y 0, the
                    // item is raised to the collider's local size.y plus 0.01, so a local size.y
                    // of 1 gives y 1.01.
                    if (transform.position.y - thisCollider.bounds.size.y / 2 < -0.2f) {
                        transform.position = new Vector3 (transform.position.x, thisCollider.size.y + 0.01f, transform.position.z);
                    }
                }

                if (thisRenderer != null && thisRenderer.material.color == itemRed) {
                    MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_SWAP_SPRITE_ANCHOR, 0));
                } else if (thisRenderer != null && thisRenderer.material.color != itemRed) {
                    MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_SWAP_SPRITE_ANCHOR, 1));
                }
            } else if (typeRotation == TypeRotation.RotateZ) {
                if (!isShelf) {
                    if (!isCarpet) {
                        colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacle);
                    } else {
                        colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacleCarpet);
                    }
                    if (colls.Length > 0) {
                        thisRenderer.material.color = itemRed;
                    } else {
                        if (transform.position.y != boxSizeItem.y) {
                            thisRenderer.material.color = Color.white;
                        }
                    }
                } else {
                    if (halfExtens != null) {
                        halfExtens.enabled = true;
                    }
                    // Shelves rotating on Z test against inPlane rather than maskObstacle.
                    colls = Physics.OverlapBox (transform.position, halfExtens.size / 2f, transform.rotation, inPlane);
                    if (colls.Length > 0) {
                        thisRenderer.material.color = itemRed;
                    } else {
                        if (transform.position.y != boxSizeItem.y) {
                            thisRenderer.material.color = Color.white;
                        }
                    }
                }
                // The Z angle is local, so it is relative to the parent surface when the item is
                // parented.
                transform.localEulerAngles = new Vector3 (transform.localEulerAngles.x, transform.localEulerAngles.y, rotation);

                if (thisRenderer != null && thisRenderer.material.color == itemRed) {
                    MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_SWAP_SPRITE_ANCHOR, 0));
                } else if (thisRenderer != null && thisRenderer.material.color != itemRed) {
                    MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_SWAP_SPRITE_ANCHOR, 1));
                }
            }
        }
    }

    /// <summary>
    /// Remembers the rotation at slider press so that a rejected rotation can be undone at release.
    /// </summary>
    void PointDownSliderRotation () {
        startRot = transform.rotation;
    }

    /// <summary>
    /// At slider release, a red item is turned white and snapped back to startRot unless
    /// isDeleteReward is set. The layer then returns to 11, or to 15 under a HasPlane parent.
    /// </summary>
    void PointUpSliderRotation () {
        if (obstacleComponent != null) {
            obstacleComponent.enabled = true;
        }
        if (thisRenderer != null && thisRenderer.material.color == itemRed && !isDeleteReward) {
            thisRenderer.material.color = Color.white;
            transform.rotation = startRot;
        }
        gameObject.layer = 11;
        if (transform.parent != null) {
            if (transform.parent.GetComponent<Transform> ().gameObject.tag.Contains ("HasPlane")) {
                gameObject.layer = 15;
            }
        }
        if (isShelf && halfExtens != null) {
            halfExtens.enabled = false;
        }
        isOverGui = false;
    }

    /// <summary>
    /// After 0.1 s, re-runs the blocking test on the current pose and recolours the item. It reads
    /// size, so if it runs before SetSize the test box has zero extent.
    /// </summary>
    public IEnumerator CheckArea () {
        yield return new WaitForSeconds (0.1f);
        if (!isCarpet) {
            colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacle);
        } else {
            colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacleCarpet);
        }
        if (colls.Length > 0) {
            thisRenderer.material.color = itemRed;
        } else {
            if (transform.position.y != boxSizeItem.y) {
                thisRenderer.material.color = Color.white;
            }
        }
    }

    /// <summary>
    /// Runs when rewardName contains this object's name and the item is a seat. It searches a box
    /// 1.5 times size on maskPersons and calls DisableAction on colliders tagged Girl or Player.
    /// </summary>
    public void CheckPerson (string rewardName) {
        if (rewardName.Contains (gameObject.name)) {
            if (isSeat) {
                colls = Physics.OverlapBox (transform.position, size * 1.5f, transform.rotation, maskPersons);
                for (int i = 0; i < colls.Length; i++) {
                    if (colls[i].tag == "Girl") {
                        colls [i].GetComponent<AIController> ().DisableAction ();
                    }
                    if (colls[i].tag == "Player") {
                        colls [i].GetComponent<PlayerBehaviour> ().DisableAction ();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Anchor drag handler; it does nothing unless isActiveTransformation is true. It casts a ray
    /// from the main camera through a point 200 pixels above the pointer and places the item
    /// according to typeBinding.
    /// </summary>
    void Move (Vector3 pos) {
        if (obstacleComponent != null && isActiveTransformation) {
            obstacleComponent.enabled = false;
        }
        if (isActiveTransformation) {
            isOnDown = true;
            if (isShelf) {
                // Layer 2 is Unity's Ignore Raycast layer, which the default RaycastAll mask
                // skips, so the item's own colliders cannot catch the ray. OnAnchorUp later sets
                // the layer back.
                gameObject.layer = 2;
                halfExtens.gameObject.layer = 2;
            } else {
                gameObject.layer = 2;
            }
            RaycastHit[] hit;
            Ray ray = Camera.main.ScreenPointToRay (new Vector3 (Input.mousePosition.x, Input.mousePosition.y + 200f, Input.mousePosition.z));
            // RaycastAll returns hits in no set order, so the first matching hit in the array is
            // used, not the nearest one.
            hit = Physics.RaycastAll (ray, 100f);
            foreach (RaycastHit _hit in hit) {
                if (_hit.collider.tag.Contains ("Floor") && typeBinding == TypeBinding.Floor) {
                    // Leaving the holding spot: a parked item gets back the scale recorded at its
                    // last release, and the UI is told through HIDE_ADDITIONAL and SET_SCALE.
                    // saveCurrentScale is then cleared, so this happens only once.
                    if (saveCurrentScale != Vector3.zero) {
                        if (transform.position.y == boxSizeItem.y) {
                            transform.localScale = saveCurrentScale;
                            MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_HIDE_ADDITIONAL));
                            MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_SET_SCALE, saveCurrentScale));

                            saveCurrentScale = Vector3.zero;
                            size = GetComponent<MeshFilter> ().sharedMesh.bounds.extents * transform.localScale.x;
                        }
                    }
                    if (!isShelf) {
                        if (!isCarpet) {
                            colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacle);
                        } else {
                            colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacleCarpet);
                        }
                    } else {
                        if (halfExtens != null) {
                            halfExtens.enabled = true;
                        }
                        colls = Physics.OverlapBox (transform.position, halfExtens.size / 2f, transform.rotation, maskObstacle);
                    }
                    if (colls.Length > 0) {
                        thisRenderer.material.color = itemRed;
                    } else {
                        if (transform.position.y != boxSizeItem.y) {
                            thisRenderer.material.color = Color.white;
                        }
                    }

                    // The item is moved only while CameraMove.mousePosition.y is above -0.3; below
                    // that, only its colour is updated.
                    if (CameraMove.mousePosition.y > -0.3) {
                        // Y is half the renderer's height, as in DetectFloor, not the height of
                        // the hit.
                        transform.position = new Vector3 (_hit.point.x, thisRenderer.bounds.size.y / 2f, _hit.point.z);
                    }
                    break;
                } else if (_hit.collider.tag.Contains ("Untagged") || (_hit.collider.tag.Contains ("Wall"))) {
                    // For Floor items, an Untagged or Wall hit that comes before any Floor hit
                    // ends the search. The colour is refreshed, but the item stays where it is.
                    if (typeBinding == TypeBinding.Floor) {
                        if (!isShelf) {
                            if (!isCarpet) {
                                colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacle);
                            } else {
                                colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacleCarpet);
                            }
                        } else {
                            if (halfExtens != null) {
                                halfExtens.enabled = true;
                            }
                            colls = Physics.OverlapBox (transform.position, halfExtens.size / 2f, transform.rotation, maskObstacle);
                        }
                        if (colls.Length > 0) {
                            thisRenderer.material.color = itemRed;
                        } else {
                            if (transform.position.y != boxSizeItem.y) {
                                thisRenderer.material.color = Color.white;
                            }
                        }
                        break;
                    }
                }
                // The Wall case has no break, so every Wall hit in the array is applied in turn
                // and the last one sets the pose. The item is also detached from any parent.
                if (_hit.collider.tag.Contains ("Wall") && typeBinding == TypeBinding.Wall) {
                    if (saveCurrentScale != Vector3.zero) {
                        if (transform.position.y == boxSizeItem.y) {
                            transform.localScale = saveCurrentScale;
                            MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_HIDE_ADDITIONAL));
                            MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_SET_SCALE, saveCurrentScale));
                            saveCurrentScale = Vector3.zero;
                            size = GetComponent<MeshFilter> ().sharedMesh.bounds.extents * transform.localScale.x;
                        }
                    }
                    colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacle);
                    if (!isShelf) {
                        if (!isCarpet) {
                            colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacle);
                        } else {
                            colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacleCarpet);
                        }
                        if (colls.Length > 0) {
                            thisRenderer.material.color = itemRed;
                        } else {
                            if (transform.position.y != boxSizeItem.y) {
                                thisRenderer.material.color = Color.white;
                            }
                        }
                    } else {
                        if (halfExtens != null) {
                            halfExtens.enabled = true;
                        }
                        colls = Physics.OverlapBox (transform.position, halfExtens.size / 2f, transform.rotation, maskObstacle);
                        if (colls.Length > 0) {
                            thisRenderer.material.color = itemRed;
                        } else {
                            if (transform.position.y != boxSizeItem.y) {
                                thisRenderer.material.color = Color.white;
                            }
                        }
                    }
                    if (isConfrimRotation) {
                        // Turns the item to the wall's local Y angle minus 90 degrees: a wall at
                        // 180 gives 90.
                        transform.localEulerAngles = new Vector3 (transform.localEulerAngles.x, _hit.collider.transform.localEulerAngles.y - 90f,
                            transform.localEulerAngles.z);
                    }
                    if (CameraMove.mousePosition.y > -0.3) {
                        transform.position = new Vector3 (_hit.point.x, _hit.point.y, _hit.point.z);
                    }
                    transform.parent = null;
                }
            }
            // OnPlane targets are chosen by priority: any HasPlane hit first, then Floor, Carpet
            // or AreaPlane. When nothing matches, Array.Find returns a default RaycastHit whose
            // collider is null.
            RaycastHit hit1 = Array.Find (hit, s => s.collider.tag.Contains ("HasPlane"));
            if (hit1.collider == null) {
                hit1 = Array.Find (hit, s => s.collider.tag.Contains ("Floor") || s.collider.tag.Contains ("Carpet") || s.collider.tag.Contains ("AreaPlane"));
            }
            if (hit1.collider != null && typeBinding == TypeBinding.OnPlane) {
                if (hit1.collider.tag.Contains ("HasPlane")) {
                    if (saveCurrentScale != Vector3.zero) {
                        if (transform.position.y == boxSizeItem.y) {
                            transform.localScale = saveCurrentScale;
                            MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_HIDE_ADDITIONAL));
                            MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_SET_SCALE, saveCurrentScale));

                            saveCurrentScale = Vector3.zero;
                            size = GetComponent<MeshFilter> ().sharedMesh.bounds.extents * transform.localScale.x;
                        }
                    }
                    // Parenting to the surface makes the item follow it. The box test then spans
                    // every layer outside 262144 and tolerates two overlaps.
                    transform.SetParent (hit1.transform);
                    if (transform.parent != null) {
                        colls = Physics.OverlapBox (transform.position, size, transform.rotation, ~262144);
                        if (colls.Length > 2) {
                            thisRenderer.material.color = itemRed;
                        } else {
                            if (transform.position.y != boxSizeItem.y) {
                                thisRenderer.material.color = Color.white;
                            }
                        }
                    }
                    // OnPlane moves need mousePosition.y above 0, a stricter bound than the -0.3
                    // used for floor and wall moves.
                    if (CameraMove.mousePosition.y > 0) {
                        transform.position = new Vector3 (hit1.point.x, hit1.point.y + thisRenderer.bounds.size.y / 2f, hit1.point.z);
                    }
                } else if (hit1.collider.tag.Contains ("AreaPlane")) {
                    // An AreaPlane hit parents the item to the AreaPlane's parent and sets Y from
                    // that parent's position plus half the renderer height, not from the hit
                    // point.
                    transform.SetParent (hit1.transform.parent.transform);
                    if (saveCurrentScale != Vector3.zero) {
                        if (transform.position.y == boxSizeItem.y) {
                            transform.localScale = saveCurrentScale;
                            MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_HIDE_ADDITIONAL));
                            MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_SET_SCALE, saveCurrentScale));

                            saveCurrentScale = Vector3.zero;
                            size = GetComponent<MeshFilter> ().sharedMesh.bounds.extents * transform.localScale.x;
                        }
                    }
                    colls = Physics.OverlapBox (transform.position, size, transform.rotation, ~262144);
                    if (colls.Length > 2) {
                        thisRenderer.material.color = itemRed;
                    } else {
                        if (transform.position.y != boxSizeItem.y) {
                            thisRenderer.material.color = Color.white;
                        }
                    }
                    if (CameraMove.mousePosition.y > 0) {
                        transform.position = new Vector3 (hit1.point.x, hit1.transform.parent.transform.position.y + thisRenderer.bounds.size.y / 2f,
                            hit1.point.z);
                    }
                } else if (hit1.collider.tag.Contains ("Floor") || (hit1.collider.tag.Contains ("Carpet"))) {
                    if (saveCurrentScale != Vector3.zero) {
                        if (transform.position.y == boxSizeItem.y) {
                            transform.localScale = saveCurrentScale;
                            MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_HIDE_ADDITIONAL));
                            MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_SET_SCALE, saveCurrentScale));

                            saveCurrentScale = Vector3.zero;
                            size = GetComponent<MeshFilter> ().sharedMesh.bounds.extents * transform.localScale.x;
                        }
                    }
                    colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacle);

                    if (colls.Length > 0) {
                        thisRenderer.material.color = itemRed;
                    } else {
                        if (transform.position.y != boxSizeItem.y) {
                            thisRenderer.material.color = Color.white;
                        }
                    }
                    // A Floor or Carpet hit detaches the item from the surface it was on before
                    // placing it on the floor hit.
                    transform.parent = null;
                    if (CameraMove.mousePosition.y > -0.3) {
                        transform.position = new Vector3 (hit1.point.x, hit1.point.y + thisRenderer.bounds.size.y / 2f, hit1.point.z);
                    }
                }
            } else if (hit1.collider == null && typeBinding == TypeBinding.OnPlane) {
                if (saveCurrentScale != Vector3.zero) {
                    if (transform.position.y == boxSizeItem.y) {
                        transform.localScale = saveCurrentScale;
                        MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_HIDE_ADDITIONAL));
                        MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_SET_SCALE, saveCurrentScale));

                        saveCurrentScale = Vector3.zero;
                        size = GetComponent<MeshFilter> ().sharedMesh.bounds.extents * transform.localScale.x;
                    }
                }
                // With no surface hit, an OnPlane item over a wall is drawn red at the wall point,
                // so on release OnAnchorUp sends it to the holding spot.
                hit1 = Array.Find (hit, s => s.collider.tag.Contains ("Wall"));
                if (hit1.collider != null) {
                    if (thisRenderer != null) {
                        thisRenderer.material.color = itemRed;
                    }
                    if (CameraMove.mousePosition.y > -0.3) {
                        transform.position = new Vector3 (hit1.point.x, hit1.point.y + thisRenderer.bounds.size.y / 2f, hit1.point.z);
                    }
                }
            }
            if (thisRenderer != null && thisRenderer.material.color == itemRed) {
                MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_SWAP_SPRITE_ANCHOR, 0));
            } else if (thisRenderer != null && thisRenderer.material.color != itemRed) {
                MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_SWAP_SPRITE_ANCHOR, 1));
            }
        }
    }

    /// <summary>
    /// A press through the anchor and a direct mouse press both announce the click with the
    /// GameObject as payload, then record the start pose.
    /// </summary>
    void OnAnchorDown () {
        isOverGui = false;
        MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_CLICK_REWARD, gameObject));
        EnableTransformation ();
    }

    void OnMouseDown () {
        isOverGui = false;
        MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_CLICK_REWARD, gameObject));
        EnableTransformation ();
    }

    /// <summary>
    /// The camera is locked only if isActiveTransformation is already true when this runs, so that
    /// flag must be set first.
    /// </summary>
    public void EnableTransformation () {
        if (isActiveTransformation) {
            CameraMotor.isMoveCamera = false;
        }
        startPos = transform.position;
        startRot = transform.rotation;
    }

    /// <summary>
    /// Re-enables the obstacle after a direct mouse press, whatever the editing state.
    /// </summary>
    void OnMouseUp () {
        if (obstacleComponent != null) {
            obstacleComponent.enabled = true;
        }
    }

    /// <summary>
    /// Anchor release handler. It stores the scale for a later exit from the holding spot, decides
    /// whether the item stays, is parked at BoxSizeItem or is reparented, restores layers and
    /// obstacles, and reports MSG_CUSTOMIZE_PLACED.
    /// </summary>
    void OnAnchorUp () {
        // The saved scale is floored at 1 − MinPercentageScale/100, judged on the x component.
        // With MinPercentageScale 30 and x 0.5, (0.7, 0.7, 0.7) is stored; an x of 0.9 is kept as
        // it is. This step runs even when the item is not active.
        if (transform.localScale.x < 1f - MinPercentageScale / 100f) {
            saveCurrentScale = new Vector3 (1f - MinPercentageScale / 100f, 1f - MinPercentageScale / 100f,
                1f - MinPercentageScale / 100f);
        } else {
            saveCurrentScale = transform.localScale;
        }
        isOnDown = false;
        if (isActiveTransformation) {
            posY = transform.position.y;
            if (!isCarpet) {
                if (!isShelf) {
                    // Non-carpet release test on maskObstacle; any overlap turns the item red.
                    colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacle);
                } else {
                    colls = Physics.OverlapBox (transform.position, halfExtens.size / 2f, transform.rotation, maskObstacle);
                }
                if (colls.Length > 0) {
                    thisRenderer.material.color = itemRed;
                }
                // A blocked Floor or Wall item without isWallHasPlane is sent to the holding spot
                // and re-tested there. Its rotation reverts when isConfrimRotation is set.
                if (colls != null && colls.Length > 0 && typeBinding != TypeBinding.OnPlane) {
                    if (!isWallHasPlane) {
                        transform.position = boxSizeItem;
                        // Right after that assignment, Y always equals boxSizeItem.y, so the item
                        // is whitened before the re-test.
                        if (transform.position.y == boxSizeItem.y) {
                            thisRenderer.material.color = Color.white;
                        }
                        colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacle);
                        if (colls.Length > 0) {
                            thisRenderer.material.color = itemRed;
                        }
                        if (isConfrimRotation) {
                            transform.rotation = startRot;
                        }
                    }
                } else {
                    // OnPlane items tolerate two overlaps. A red one is parked, its size is
                    // recomputed from the mesh, and if it is still parented it is re-tested,
                    // including against walls, and then detached.
                    if (typeBinding == TypeBinding.OnPlane) {
                        colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacle);
                        if (colls.Length > 2) {
                            thisRenderer.material.color = itemRed;
                        }
                        if (thisRenderer.material.color == itemRed) {
                            transform.position = boxSizeItem;
                            if (isConfrimRotation) {
                                transform.rotation = startRot;
                            }
                            size = GetComponent<MeshFilter> ().sharedMesh.bounds.extents * transform.localScale.x;

                            if (transform.parent != null) {
                                colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacle);
                                if (colls.Length > 0) {
                                    thisRenderer.material.color = itemRed;
                                } else {
                                    if (transform.position.y != boxSizeItem.y) {
                                        thisRenderer.material.color = Color.white;
                                    }
                                }
                                Collider[] cols2 = Physics.OverlapBox (transform.position, size, transform.rotation);
                                for (int i = 0; i < cols2.Length; i++) {
                                    if (cols2[i].tag == "Wall") {
                                        thisRenderer.material.color = itemRed;
                                        break;
                                    }
                                }
                                transform.parent = null;
                            } else {
                                colls = Physics.OverlapBox (transform.position, size, transform.rotation, maskObstacle);
                                if (colls.Length > 0) {
                                    thisRenderer.material.color = itemRed;
                                }
                                if (obstacleComponent != null) {
                                    obstacleComponent.enabled = true;
                                }
                            }
                            RaycastHit hit;
                            if (typeBinding == TypeBinding.OnPlane) {
                                // The same downward 2-unit parenting raycast as in DetectHasPlane,
                                // repeated from the parked position.
                                if (Physics.Raycast (transform.position, -transform.up, out hit, 2f, 16384)) {
                                    transform.SetParent (hit.transform);
                                }
                            }
                            if (transform.parent != null) {
                                if (transform.parent.GetComponent<Transform> ().gameObject.tag.Contains ("HasPlane")) {
                                    gameObject.layer = 15;
                                    if (obstacleComponent != null) {
                                        obstacleComponent.enabled = false;
                                    }
                                }
                            }
                        }
                    }
                }
                // For every non-carpet release, the obstacle is re-enabled and the layer reset to
                // 11. It is then switched off again, with layer 15, for OnPlane or isWallHasPlane
                // items under a HasPlane parent.
                if (obstacleComponent != null) {
                    obstacleComponent.enabled = true;
                }
                gameObject.layer = 11;
                if (typeBinding == TypeBinding.OnPlane || isWallHasPlane) {
                    if (transform.parent != null) {
                        if (transform.parent.GetComponent<Transform> ().gameObject.tag.Contains ("HasPlane")) {
                            gameObject.layer = 15;
                            if (obstacleComponent != null) {
                                obstacleComponent.enabled = false;
                            }
                        }
                    }
                }
            } else {
                // Carpets run no fresh test here: colls from the last Move, Rotation or Scale
                // decides whether the carpet is parked. Carpets end on layer 0.
                if (colls != null && colls.Length > 0) {
                    if (transform.position.y != boxSizeItem.y) {
                        thisRenderer.material.color = Color.white;
                    }
                    transform.position = boxSizeItem;
                    if (isConfrimRotation) {
                        transform.rotation = startRot;
                    }
                }
                gameObject.layer = 0;
            }
            if (isShelf) {
                if (halfExtens != null) {
                    halfExtens.enabled = false;
                }
            }
            if (thisCollider != null) {
                // The same floor clamp as in Rotation, but without the extra 0.01.
                if (transform.position.y - thisCollider.bounds.size.y / 2 < -0.2f) {
                    transform.position = new Vector3 (transform.position.x, thisCollider.size.y, transform.position.z);
                }
            }
            // An item whose z is above -0.1, or that is already parked, is reset to the holding
            // spot. Its scale returns to one and is shrunk so the mesh's largest side is at most
            // 1: sides 2.5, 1 and 0.8 give a scale of 0.4.
            if (transform.position.z > -0.1f || transform.position.y == boxSizeItem.y) {
                transform.localScale = Vector3.one;
                float maxSize = new List<float> () { 
                        GetComponent<MeshFilter> ().mesh.bounds.size.x,
                        GetComponent<MeshFilter> ().mesh.bounds.size.y,
                        GetComponent<MeshFilter> ().mesh.bounds.size.z }.Max ();
                if (maxSize > 1f) {
                    transform.localScale = new Vector3 (transform.localScale.x * (1f / maxSize), transform.localScale.y * (1f / maxSize),
                        transform.localScale.z * (1f / maxSize));
                }
                // The object is found again here, so BoxSizeItem must exist at release time or
                // this line throws.
                Transform target = GameObject.Find ("BoxSizeItem").transform;
                transform.position = target.position;

                MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_ROOM_DEFAULT_POSITION_ANCHOR, gameObject));
            }

            // CUSTOMIZE_PLACED carries false for a parked item and true otherwise; a parked item
            // is always shown white.
            if (transform.position.y == boxSizeItem.y) {
                MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_CUSTOMIZE_PLACED, false));
                thisRenderer.material.color = Color.white;
            } else {
                MessageBroker.Default.Publish (MessageBase.Create (this, (int) ServiceShareData.MSG_CUSTOMIZE_PLACED, true));
            }
        }
        isOverGui = false;
    }

    /// <summary>
    /// Adds this instance's handlers to the static EventGenerator events. Each call adds another
    /// copy, so calling it twice without DisableTransformationEvents doubles every callback.
    /// </summary>
    public void EnableTransformationEvents () {
        EventGenerator.onSliderChangeValue += Rotation;
        EventGenerator.onPointerUpSlider += PointUpSliderRotation;
        EventGenerator.onPointerDownSlider += PointDownSliderRotation;
        EventGenerator.buttonClickConfrim += ConfrimPosition;
        EventGenerator.buttonClickDelete += DestroyReward;
        EventGenerator.onSliderScaleValue += Scale;
        EventGenerator.onSliderScaleUp += ScaleUp;
        EventGenerator.onAnchorPosition += Move;
        EventGenerator.onOnAnchorUp += OnAnchorUp;
        EventGenerator.onOnAnchorDown += OnAnchorDown;
    }

    /// <summary>
    /// Removing a delegate that was never added does nothing in C#, so this can run unconditionally
    /// from OnDestroy.
    /// </summary>
    public void DisableTransformationEvents () {
        EventGenerator.onSliderChangeValue -= Rotation;
        EventGenerator.buttonClickConfrim -= ConfrimPosition;
        EventGenerator.buttonClickDelete -= DestroyReward;
        EventGenerator.onPointerUpSlider -= PointUpSliderRotation;
        EventGenerator.onPointerDownSlider -= PointDownSliderRotation;
        EventGenerator.onSliderScaleValue -= Scale;
        EventGenerator.onSliderScaleUp -= ScaleUp;
        EventGenerator.onAnchorPosition -= Move;
        EventGenerator.onOnAnchorUp -= OnAnchorUp;
        EventGenerator.onOnAnchorDown -= OnAnchorDown;
    }

    /// <summary>
    /// Detaching on destroy stops the static events from calling an instance that no longer exists.
    /// </summary>
    void OnDestroy () {
        isOnDown = false;
        DisableTransformationEvents ();
    }

    /// <summary>
    /// True only when the item is not red and not parked at BoxSizeItem's height.
    /// </summary>
    public bool isReadyToConfirmTutor () {
        if (thisRenderer.material.color != itemRed && !(transform.position.y == boxSizeItem.y)) {
            return true;
        }

        return false;
    }
}

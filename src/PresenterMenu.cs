/*
 * Drives the main menu from message-broker traffic. OnEnable subscribes to message ids and routes
 * most of them to OnMessage, which shows or hides panels on the view and then sets the shared room
 * state one frame later through UpdateState. Start draws the stats and activates only the room
 * child that matches the current house number. The stats redraw whenever the model's exp changes
 * or message 1016 arrives. Message 2006 queues an achievement notification that waits until the
 * room is idle and no listed panel is open, then plays a Spine animation that a per-frame watcher
 * cuts short if the room or a panel becomes busy. Message 1051 carries a newly placed reward
 * object, which gets the outline material.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UniRx;
using Spine.Unity;

/// <summary>Manage app flow, control acions beetwin views and fast access to datas</summary>
public class PresenterMenu : MonoBehaviour
{
    /// <summary>Help controll UI elements like button, menu, ect.</summary>
    public ViewMenu view;

    /// <summary>
    /// Parent whose children are the rooms; Start keeps only the child at index currentNumberHouse
    /// active.
    /// </summary>
    [SerializeField]
    private Transform roomTransforms;

    /// <summary>
    /// Spine graphic for the achievement notification; its GameObject is active only while the
    /// notification plays.
    /// </summary>
    public SkeletonGraphic notificationSpine;

    /// <summary>
    /// Handle of the WaitUntilReadyAch coroutine started by message 2006, kept so that message 3006
    /// can stop it.
    /// </summary>
    private Coroutine playNotification;
    /// <summary>
    /// Applied to the MeshRenderer of reward objects by LoadStartItem and ChangeMaterialOnObject.
    /// </summary>
    public Material outlineMat;

    /// <summary>
    /// Set from the start of the notification animation until it ends or is stopped;
    /// StopNotificationIfNeeded keeps looping while it is true.
    /// </summary>
    private bool notifIsPlaying;

    private void OnEnable()
    { 
        // Every id below goes to OnMessage, whose branches cast msg.data to bool for most ids, so
        // those messages must carry a bool or the cast throws. AddTo(this) ends each subscription
        // when this object is destroyed.
        MessageBroker.Default.Receive<MessageBase>()
                   .Where(msg => msg.id == 1003 || msg.id == 1042 || msg.id == 3006
                                                || msg.id == 1030 || msg.id == 1028
                                                || msg.id == 1104 || msg.id == 1094
                                                || msg.id == 1005 || msg.id == 1016
                                                || msg.id == 1020 || msg.id == 1021
                                                || msg.id == 1025 || msg.id == 1026
                                                || msg.id == 1082 || msg.id == 1073
                                                || msg.id == 1031 || msg.id == 1081 
                                                || msg.id == 1090 || msg.id == 1097
                                                || msg.id == 1100 || msg.id == 1047)
            .Subscribe(msg => OnMessage(msg))
            .AddTo(this);

        // Each 2006 starts a fresh waiting coroutine and overwrites the stored handle, so only the
        // latest one can be stopped by 3006.
        MessageBroker.Default.Receive<MessageBase>()
                   .Where(msg => msg.id == 2006)
            .Subscribe(msg => playNotification = StartCoroutine(WaitUntilReadyAch()))
            .AddTo(this);

        // Message data must be an int for 1083 and 1092, and a bool for 1093.
        MessageBroker.Default.Receive<MessageBase>()
                   .Where(msg => msg.id == 1083)
            .Subscribe(msg => view.StorageNotification((int)msg.data))
            .AddTo(this);

        MessageBroker.Default.Receive<MessageBase>()
                   .Where(msg => msg.id == 1092)
            .Subscribe(msg => view.AchievementsNotification((int)msg.data))
            .AddTo(this);

        MessageBroker.Default.Receive<MessageBase>()
                        .Where(msg => msg.id == 1093)
            .Subscribe(msg => view.QuestsNotification((bool)msg.data))
            .AddTo(this);

        MessageBroker.Default.Receive<MessageBase>()
                   .Where(msg => msg.id == 1051)
            .Subscribe(msg => {
                ChangeMaterialOnObject((GameObject)msg.data);
            })
            .AddTo(this);

        MessageBroker.Default.Receive<MessageBase>()
                   .Where(msg => msg.id == 5045)
            .Subscribe(msg => {
            })
            .AddTo(this);

        // 1042 is also in the OnMessage filter, so one message both opens the store panel there
        // and activates the get-more-currency buttons here.
        MessageBroker.Default.Receive<MessageBase>()
                   .Where(msg => msg.id == 1042)
            .Subscribe(msg => view.GetMoreCRNCButtonsSetActive(true))
            .AddTo(this);

        MessageBroker.Default.Receive<MessageBase>()
                   .Where(msg => msg.id == 1095)
            .Subscribe(msg => view.RecyclePanelSetActive((bool)msg.data))
            .AddTo(this);

        MessageBroker.Default.Receive<MessageBase>()
                   .Where(msg => msg.id == 1103)
            .Subscribe(msg => view.BlockAllButtons(!(bool)msg.data))
            .AddTo(this);

		// Polls every frame for Escape, which Unity also reports for the Android back button, and
		// sends it to the view's back handling.
		Observable.EveryUpdate()
			       .Where(_ => Input.GetKeyDown(KeyCode.Escape))
			.Subscribe(_ => view.HardwareBackButton())
		    .AddTo(this);
    }

    private void Start()
    {
        //set sleeptimeout
        Screen.sleepTimeout = 0;
        // Initial render; afterwards ObserveEveryValueChanged checks exp once per frame and
        // redraws only when it differs from the last seen value, so level or currency changes
        // alone redraw only through message 1016.
        RenderStats();

        //subcribe to render main menu stats when is necessary
        MainRoot.Instance.mainModel.ObserveEveryValueChanged(mm => mm.exp)
                .Subscribe(_ => RenderStats())
                .AddTo(this);

        // Example: with three room children and currentNumberHouse 1, child 1 is activated and
        // children 0 and 2 are deactivated; a number outside 0 to childCount-1 leaves every room
        // inactive.
        for (int i = 0; i < roomTransforms.childCount; i++)
        {
            if (MainRoot.Instance.mainModel.currentNumberHouse == i)
            {
                roomTransforms.GetChild(i).gameObject.SetActive(true);
                continue;
            }
            roomTransforms.GetChild(i).gameObject.SetActive(false);
        }

    }

    #region Implementation

    private void LoadStartItem()
    {
        // Keys are names of scene objects found with GameObject.Find and values are reward ids;
        // the two copies are paired by index, one reward per holder.
        var rewardHolders = new List<string>(MainRoot.Instance.mainModel.selectedRoomRewards.Keys);
        var rewardIds = new List<string>(MainRoot.Instance.mainModel.selectedRoomRewards.Values);

        for (int i = 0; i < MainRoot.Instance.mainModel.selectedRoomRewards.Count; ++i)
        {


            var rewardHolder = GameObject.Find(rewardHolders[i]).transform;

            GameObject prefab = null;

            // Girlfriend items face -40 degrees around Y and sofas get a fixed rotation, both
            // named after the reward id; pizza spawns nothing and leaves prefab null; anything
            // else takes the holder's rotation.
            if (rewardIds[i].Contains("girlfriend1") || rewardIds[i].Contains("girlfriend2"))
            {
                
                prefab = Instantiate(ServiceResources.Load<GameObject>("ItemPrefabs/" + rewardIds[i]), rewardHolder.position, Quaternion.Euler(0, -40, 0));
                prefab.name = rewardIds[i];
                
                
            }

            else if (rewardIds[i].Contains("sofa")) {
                prefab = Instantiate(ServiceResources.Load<GameObject>("ItemPrefabs/" + rewardIds[i]), rewardHolder.position, Quaternion.Euler(-90, 0, -71));
                prefab.name = rewardIds[i];
            }
            else if (rewardIds[i].Contains("pizza"))
            {
                Debug.Log("pizza");

            }
            else 
            {
                prefab = Instantiate(ServiceResources.Load<GameObject>("ItemPrefabs/" + rewardIds[i]), rewardHolder.position, rewardHolder.rotation);

            }





            // The holder's current is set even when prefab is null, so a pizza entry leaves the
            // holder empty.
            var holder = rewardHolder.GetComponent<RewardHolder>();

            if (holder != null)
            {
                holder.current = prefab;
            }

            if (prefab != null)
            {
                // Parented after spawning at the holder's world position, so it keeps that
                // placement.
                prefab.transform.SetParent(rewardHolder);
            }

            // Outline material goes to everything except girlfriend, Dog and pizza ids, so those
            // objects need a MeshRenderer on their root.
            if(!rewardIds[i].Contains("girlfriend1") && !rewardIds[i].Contains("girlfriend2") && !rewardIds[i].Contains("Dog") && !rewardIds[i].Contains("pizza"))
            {
                prefab.GetComponent<MeshRenderer>().material = outlineMat;
            }
        }
    }

    /// <summary>
    /// The branches are exclusive, one panel change per id; ids with no branch here, such as 1021
    /// and 1025, only reach UpdateState below.
    /// </summary>
    private void OnMessage(MessageBase msg)
    {
        if (msg.id == 1016)
        {
            RenderStats();
        }
        else if (msg.id == 1003)
        {
            view.StoragePanelSetActive((bool)msg.data);
        }
        else if (msg.id == 1104)
        {
            view.LevelInfoPanelSetActive((bool)msg.data);
        }
        else if (msg.id == 1042)
        {
            // A 1042 without data opens the store panel; with data, its bool decides.
            if (msg.data != null)
            {
                view.StorePanelSetActive((bool)msg.data);
            }
            else
            {
                view.StorePanelSetActive(true);
            }
        }
        else if (msg.id == 3006)
        {
            view.AchievementPanelSetActive((bool)msg.data);
            // Opening the achievements panel stops the pending wait for a notification; if the
            // notification has already started, StopNotificationIfNeeded ends it because this
            // panel is now active.
            if ((bool)msg.data && playNotification != null)
            {
                StopCoroutine(playNotification);
            }
        }
        else if (msg.id == 1030)
        {
            view.SettingsPanelSetActive((bool)msg.data);
        }
        else if (msg.id == 1028)
        {
            view.FriendsPanelSetActive((bool)msg.data);
        }
        else if (msg.id == 1094)
        {
            view.ToggleQuests((bool)msg.data);
        }
        else if (msg.id == 1020)
        {
            view.DialoguePanelSetActive(true);
            view.StatsPanelSetActvie(false);
            view.NavigationPanelSetActive(false, 0.5f);
        }
        else if (msg.id == 1031)
        {
            view.NavigationPanelSetActive(false, 0.5f);
            view.StatsPanelSetActvie(false);
        }
        else if (msg.id == 1026)
        {
            view.RoomCustomizationSetActive(true);
        }
        else if (msg.id == 1082 || msg.id == 1073)
        {
            view.NavigationPanelSetActive(false, 0.5f);
            view.StatsPanelSetActvie(false);
        }
        else if (msg.id == 1005)
        {
            // Undoes what 1020, 1026, 1031, 1082 and 1073 hid or showed, returning to the main
            // layout; UpdateState then resets the room state to nothing.
            view.DialoguePanelSetActive(false);
            view.RoomCustomizationSetActive(false);
            view.StatsPanelSetActvie(true);
            view.NavigationPanelSetActive(true, 0.5f);
        }
        else if (msg.id == 1081)
        {
            view.RewardTranformationSetActive(false);
        }
        else if (msg.id == 1090)
        {
            view.StatsPanelSetActvie((bool)msg.data);
            view.NavigationPanelSetActive((bool)msg.data, 0.5f);
        }
        else if (msg.id == 1097)
        {
            view.RecycleNotAvailablePanelSetActive((bool)msg.data);
        }
        else if (msg.id == 1100)
        {
            view.StoreNotAvailablePanelSetActive((bool)msg.data);
        }
        // A level reached: its panel shows until its own button closes it.
        else if (msg.id == 1047)
        {
            view.levelUpPanel.SetActive(true);
        }
        // Runs for every routed id, including those with no branch above.
        StartCoroutine(UpdateState(msg.id));
    }

    /// <summary>
    /// Maps an id to the shared room state, and ids with no case leave it unchanged. The
    /// notification code treats any state other than nothing as busy.
    /// </summary>
    IEnumerator UpdateState(int id)
    {
        // The state change lands one frame after the message, so code reading roomState during
        // that frame still sees the earlier value.
        yield return null;

        switch (id)
        {
            case 1020: // dialogue
                ServiceShareData.roomState = RoomState.dialogues;
                break;

            case 1021:
                ServiceShareData.roomState = RoomState.dog;
                break;

            case 1022:
            case 1023:
            case 1024:
                break;

            case 1025:
                ServiceShareData.roomState = RoomState.achievements;
                break;

            case 1026:
                ServiceShareData.roomState = RoomState.decor;
                break;

            case 1005: // main
                // Before going idle, asks for the CMMain camera by publishing 1023.
                MessageBroker.Default.Publish(MessageBase.Create(this, 1023, new CameraData("CMMain")));
                ServiceShareData.roomState = RoomState.nothing;
                break;

            case 1031: // change character
                ServiceShareData.roomState = RoomState.character;
                break;

        }


    }

    private void RenderStats()
    {
        // Exp is shown against the exp value of the current level's entry from ServiceXml.
        view.RenderExp(MainRoot.Instance.mainModel.exp,
                       ServiceXml.Instance.GetLevel(MainRoot.Instance.mainModel.level).exp);
        view.RenderLevel(MainRoot.Instance.mainModel.level);
        view.RenderSoftCurrency(MainRoot.Instance.mainModel.softCurrency);
        view.RenderHardCurrency(MainRoot.Instance.mainModel.hardCurrency);
    }

	/// <summary>
	/// Used for 1051 objects; girlfriend objects keep their own material, and every other object
	/// needs a MeshRenderer on its root.
	/// </summary>
	private void ChangeMaterialOnObject(GameObject obj) {

		if (!obj.name.Contains("girlfriend1") && !obj.name.Contains("girlfriend2")) {
			obj.GetComponent<MeshRenderer>().material = outlineMat;
		}


	}
    #endregion

    #region Notification

    /// <summary>
    /// The condition is rechecked every frame, and the wait resumes on the first frame where the
    /// room is idle and none of the eight listed panels is active.
    /// </summary>
    private IEnumerator WaitUntilReadyAch() {
        yield return new WaitWhile(() => ServiceShareData.roomState != RoomState.nothing ||
                                         view.storagePanel.activeSelf ||
                                         view.settingsPanel.activeSelf ||
                                         view.storePanel.activeSelf ||
                                         view.achievementsPanel.activeSelf ||
                                         view.panelQuests.activeSelf ||
                                         view.friendsPanel.activeSelf ||
                                         view.showItemPanel.activeSelf ||
                                         view.panelRecycle.activeSelf);
        // The animation and the watcher start in the same frame; the watcher already sees
        // notifIsPlaying as true because the animation coroutine sets it before its first yield.
        StartCoroutine(AchievementNotificationAnimation());
        ServiceAchievementSystem.Instance.NotificationDelay();
        StartCoroutine(StopNotificationIfNeeded());
    }

    /// <summary>
    /// Plays the starting animation once on track 0 and hides the graphic after that animation's
    /// duration.
    /// </summary>
    private IEnumerator AchievementNotificationAnimation() {
        notifIsPlaying = true;
        notificationSpine.gameObject.SetActive(true);
        notificationSpine.AnimationState.SetAnimation(0, notificationSpine.startingAnimation, false);
        // Waits in scaled time for the duration of the entry just set on track 0.
        yield return new WaitForSeconds(notificationSpine.AnimationState.GetCurrent(0).Animation.Duration);
        notifIsPlaying = false;
        notificationSpine.gameObject.SetActive(false);
    }

    /// <summary>
    /// Checks once per frame; if the room becomes busy or a panel opens, it clears the animation
    /// and the notification button and drops the flag, then keeps looping only while the
    /// achievement system still reports the button active.
    /// </summary>
    private IEnumerator StopNotificationIfNeeded() {
        while (notifIsPlaying || ServiceAchievementSystem.Instance.CheckIfNotifBtnActive()) {
            if (ServiceShareData.roomState != RoomState.nothing ||
                view.storagePanel.activeSelf ||
                view.settingsPanel.activeSelf ||
                view.storePanel.activeSelf ||
                view.achievementsPanel.activeSelf ||
                view.panelQuests.activeSelf ||
                view.friendsPanel.activeSelf ||
                view.showItemPanel.activeSelf ||
                view.panelRecycle.activeSelf) {
                StopAchNotif();
                notifIsPlaying = false;
            }
            yield return null;
        }
    }

    private void StopAchNotif() {
        // Mixes track 0 to empty with zero duration; the graphic's GameObject stays active until
        // the wait in AchievementNotificationAnimation ends.
        notificationSpine.AnimationState.SetEmptyAnimation(0, 0);
        ServiceAchievementSystem.Instance.DeactivateNotificationButton();
    }
#endregion
}

/*
 * Drives the main menu's HUD and panel buttons. Start routes every button click through UniRx into
 * OnClick. OnClick plays the button sound and mostly publishes MessageBroker messages rather than
 * opening panels itself. The public SetActive methods show one panel and close the rest of the
 * panels list through HideOtherPanels. Start also polls the shared main model every frame to
 * redraw currency, level and the experience bar, and SetFirebaseScreenListeners reports panels to
 * analytics as they become active. The panels list is filled only in Start, so HideOtherPanels
 * closes nothing if it runs earlier.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using TMPro;
using UniRx;
using Firebase.Analytics;
using Fabric.Crashlytics;
/// <summary>
/// Most serialized references are used without null checks; only AchievementPanelSetActive,
/// LevelInfoPanelSetActive and RewardTranformationSetActive test their object for null first.
/// </summary>
public class ViewMenu : MonoBehaviour
{
    /// <summary>
    /// The level text, experience bar and both currency texts are written only by the Render
    /// methods, which Start's model subscriptions call.
    /// </summary>
    [Header("Experience, Level, Gold... ")]
    public GameObject statsPanel;
    public TextMeshProUGUI txtLevel;
    public Image barExp;
    public TextMeshProUGUI txtSoftCurrency;
    public TextMeshProUGUI txtHardCurrency;
    public Button settingsBtn;
    public Button btnGetMoreSoftCRNC;
    public Button btnGetMoreHardCRNC;

    [Header("Quests : ")]
    public Button btnQuests;
    public Button btnCloseQuests;
    public GameObject panelQuests;
    /// <summary>
    /// Badge shown or hidden by QuestsNotification, and hidden by ToggleQuests when the player
    /// opens unseen quests.
    /// </summary>
    public GameObject questsNotification;


    [Header("Bottom UI Panels :")]
    [Header("Achievements : ")]
    public GameObject achievementsPanel;
    /// <summary>
    /// Shown only while AchievementsNotification receives a count above zero; the count itself goes
    /// into txtAchievementsNotification.
    /// </summary>
    public GameObject achievementsNotification;
    public TextMeshProUGUI txtAchievementsNotification;
    public GameObject storePanel;
    public GameObject storeNotAvailablePanel;
    public GameObject settingsPanel;
    public GameObject friendsPanel;

    public GameObject levelInfoPanel;

    public Button achievementsBtn;
    public Button storeBtn;
    public Button storeNotAvailableCloseBtn;
    public Button friendsBtn;
    public Button storageBtn;
    public Button storageBackBtn;
    public Button achievementsBackBtn;
    public Button levelInfoBtn;
    public Button levelInfoBackBtn;
    public Button storeBackBtn;
    public Button settingsBackBtn;
    public Button friendsBackBtn;

    [Header("Go to Map or Unboxing :")]
    public GameObject navigationPanel;
    public Button btnUnboxing;
    

    [Header("Storage : ")]
    public GameObject storagePanel;
    /// <summary>
    /// Same rule as the achievements badge: StorageNotification shows it only for a count above
    /// zero.
    /// </summary>
    public GameObject storageNotification;
    public TextMeshProUGUI txtStorageNotification;



    [Header("Recycle panel: ")]
    public GameObject panelRecycle;
    public GameObject panelRecycleNotAvailable;
    public Button btnRecycle;
    public Button btnCloseRecycle;
    public Button btnCloseRecycleNotAvailable;

    [Header("Dialogues : ")]
    public GameObject dialoguePanel;

    [Header("Character Customization : ")]
    public GameObject charcterCustomizePanel;


    [Header("Notifiacation : ")]
    public Button btnNotifiacation;


    [Header("Reward Transformation : ")]
    public GameObject rewardTranformationBar;

    [Header("Quit Panel: ")]
    public GameObject quitPanel;
    public Button quitBtn;
    public Button continueBtn;
    [Space]
    [Header("LevelUp: ")]
    public GameObject levelUpPanel;

    /// <summary>
    /// Filled once in Start with ten panels; HideOtherPanels deactivates every entry except the one
    /// passed in. The quit, dialogue, level-up and show-item panels are not in it, so panel
    /// switching never closes them.
    /// </summary>
    List<GameObject> panels = new List<GameObject>();


    [Tooltip("Were camera should be when we in main view.")]
    public Transform roomView;

    /// <summary>
    /// Indexed directly by LoadRoom, so an id passed there must lie within this list's bounds.
    /// </summary>
    [SerializeField] List<GameObject> modifyItemRoom;

    [Space]
    [Header("Show item: ")]
    public GameObject showItemPanel;

    /// <summary>
    /// Deactivates storage and dialogue panels and shows the stats bar, then wires buttons, builds
    /// the panels list, and subscribes to model changes.
    /// </summary>
    void Start()
    {
        storagePanel.SetActive(false);
        statsPanel.SetActive(true);
        dialoguePanel.SetActive(false);
        // Each subscription passes its own button's instance ID, so OnClick tells buttons apart by
        // ID comparison. AddTo(this) disposes each subscription when this GameObject is destroyed.
        btnUnboxing.OnClickAsObservable().Subscribe(_ => OnClick(btnUnboxing.GetInstanceID())).AddTo(this);
        btnNotifiacation.OnClickAsObservable().Subscribe(_ => OnClick(btnNotifiacation.GetInstanceID())).AddTo(this);
        btnGetMoreSoftCRNC.OnClickAsObservable().Subscribe(_ => OnClick(btnGetMoreSoftCRNC.GetInstanceID())).AddTo(this);
        btnGetMoreHardCRNC.OnClickAsObservable().Subscribe(_ => OnClick(btnGetMoreHardCRNC.GetInstanceID())).AddTo(this);
        btnQuests.OnClickAsObservable().Subscribe(_ => OnClick(btnQuests.GetInstanceID())).AddTo(this);
        btnCloseQuests.OnClickAsObservable().Subscribe(_ => OnClick(btnCloseQuests.GetInstanceID())).AddTo(this);
        btnRecycle.OnClickAsObservable().Subscribe(_ => OnClick(btnRecycle.GetInstanceID())).AddTo(this);
        btnCloseRecycle.OnClickAsObservable().Subscribe(_ => OnClick(btnCloseRecycle.GetInstanceID())).AddTo(this);
        btnCloseRecycleNotAvailable.OnClickAsObservable().Subscribe(_ => OnClick(btnCloseRecycleNotAvailable.GetInstanceID())).AddTo(this);
        achievementsBtn.OnClickAsObservable().Subscribe(_ => OnClick(achievementsBtn.GetInstanceID())).AddTo(this);
        achievementsBackBtn.OnClickAsObservable().Subscribe(_ => OnClick(achievementsBackBtn.GetInstanceID())).AddTo(this);
        settingsBtn.OnClickAsObservable().Subscribe(_ => OnClick(settingsBtn.GetInstanceID())).AddTo(this);
        settingsBackBtn.OnClickAsObservable().Subscribe(_ => OnClick(settingsBackBtn.GetInstanceID())).AddTo(this);
        storeBtn.OnClickAsObservable().Subscribe(_ => OnClick(storeBtn.GetInstanceID())).AddTo(this);
        storeBackBtn.OnClickAsObservable().Subscribe(_ => OnClick(storeBackBtn.GetInstanceID())).AddTo(this);
        storeNotAvailableCloseBtn.OnClickAsObservable().Subscribe(_ => OnClick(storeNotAvailableCloseBtn.GetInstanceID())).AddTo(this);
        storageBtn.OnClickAsObservable().Subscribe(_ => OnClick(storageBtn.GetInstanceID())).AddTo(this);
        storageBackBtn.OnClickAsObservable().Subscribe(_ => OnClick(storageBackBtn.GetInstanceID())).AddTo(this);
        friendsBtn.OnClickAsObservable().Subscribe(_ => OnClick(friendsBtn.GetInstanceID())).AddTo(this);
        friendsBackBtn.OnClickAsObservable().Subscribe(_ => OnClick(friendsBackBtn.GetInstanceID())).AddTo(this);
        quitBtn.OnClickAsObservable().Subscribe(_ => OnClick(quitBtn.GetInstanceID())).AddTo(this);
        continueBtn.OnClickAsObservable().Subscribe(_ => OnClick(continueBtn.GetInstanceID())).AddTo(this);
        levelInfoBtn.OnClickAsObservable().Subscribe(_ => OnClick(levelInfoBtn.GetInstanceID())).AddTo(this);
        levelInfoBackBtn.OnClickAsObservable().Subscribe(_ => OnClick(levelInfoBackBtn.GetInstanceID())).AddTo(this);

        // Only after these adds can the SetActive methods close sibling panels.
        panels.Add(friendsPanel);
        panels.Add(storagePanel);
        panels.Add(achievementsPanel);
        panels.Add(storePanel);
        panels.Add(settingsPanel);
        panels.Add(panelQuests);
        panels.Add(panelRecycle);
        panels.Add(panelRecycleNotAvailable);
        panels.Add(storeNotAvailablePanel);
        panels.Add(levelInfoPanel);

        // ObserveEveryValueChanged checks the model each frame and emits the current value on
        // subscribe and then on every change, so the HUD is correct from the first frame without a
        // separate initial render.
        MainRoot.Instance.mainModel.ObserveEveryValueChanged(q => q.softCurrency).Subscribe(sc => RenderSoftCurrency(sc)).AddTo(this);
        MainRoot.Instance.mainModel.ObserveEveryValueChanged(q => q.hardCurrency).Subscribe(hc => RenderHardCurrency(hc)).AddTo(this);
        MainRoot.Instance.mainModel.ObserveEveryValueChanged(q => q.level).Subscribe(l => RenderLevel(l)).AddTo(this);
        // The emitted value is ignored; RenderExp reads the model's exp and divides it by the exp
        // required for the model's current level, looked up at the moment exp changes.
        MainRoot.Instance.mainModel.ObserveEveryValueChanged(q => q.exp).Subscribe(e => RenderExp(MainRoot.Instance.mainModel.exp, ServiceXml.Instance.GetLevel(MainRoot.Instance.mainModel.level).exp)).AddTo(this);

        // Runs after the panels are in their starting state so the listeners observe that state as
        // their first value.
        SetFirebaseScreenListeners();
    }

    /// <summary>
    /// Compares the ID against each button in turn and runs the first matching branch; an ID
    /// matching no button does nothing. Every branch posts the same button sound before acting.
    /// </summary>
    private void OnClick(int buttonId)
    {
        if (buttonId == btnUnboxing.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            // Leaves the menu scene directly instead of publishing a message.
            MainRoot.Instance.SwitchScene("Unboxing");
        }
        else if (buttonId == btnNotifiacation.GetInstanceID())   
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            // Opens the achievements panel directly and closes every other listed panel.
            AchievementPanelSetActive(true);
        }
        else if (buttonId == btnGetMoreSoftCRNC.GetInstanceID())   
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            // Players below level 3 get the not-available panel instead of the store. For example,
            // at level 2 only MSG_STORE_NOT_AVAILABLE is published.
            if(MainRoot.Instance.mainModel.level < 3)
            {
                MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_STORE_NOT_AVAILABLE, true));
            }
            else
            {
                MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_STORE, true));
                // Published after the store-open message so the scroll request is sent once the
                // store has been asked to open.
                MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_SCROLL_TO_POSITION, "Currency Exchange"));
            }
               
        }
        else if (buttonId == btnGetMoreHardCRNC.GetInstanceID())   
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
             if(MainRoot.Instance.mainModel.level < 3)
            {
                MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_STORE_NOT_AVAILABLE, true));
            }
            else
            {
                MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_STORE, true));
                MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_SCROLL_TO_POSITION, "Hard Currencies"));
            }
              
        }
        else if (buttonId == btnQuests.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            // Toggle payload: true when the quests panel is closed, false when it is open, so the
            // same button opens and closes it.
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_QUESTS, !panelQuests.activeSelf));
        }
        else if (buttonId == btnCloseQuests.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_QUESTS, false));
        }
        else if (buttonId == storeBtn.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            // Same level-3 gate as the currency buttons, but the store button toggles the store
            // instead of always opening it.
            if(MainRoot.Instance.mainModel.level < 3)
            {
                MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_STORE_NOT_AVAILABLE, true));
            }
            else
            {
                MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_STORE, !storePanel.activeSelf));
            }
            
        }
        else if (buttonId == storeBackBtn.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_STORE, false));
        }
        else if (buttonId == levelInfoBackBtn.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_LEVEL_INFO, false));
        }
        else if (buttonId == achievementsBtn.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_ACHIEVEMENT, !achievementsPanel.activeSelf));
        }
        else if (buttonId == levelInfoBtn.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_LEVEL_INFO, !levelInfoPanel.activeSelf));
        }
        else if (buttonId == achievementsBackBtn.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_ACHIEVEMENT, false));
        }
        else if (buttonId == settingsBtn.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_SETTINGS, !settingsPanel.activeSelf));
        }
        else if (buttonId == settingsBackBtn.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_SETTINGS, false));
        }
        else if (buttonId == storageBtn.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            // An open storage panel is cancelled through its own message rather than being closed
            // with MSG_ROOM_STORAGE false as the back button does.
            if(storagePanel.activeSelf)
            {
                MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_STORAGE_CANCEL, null));
            }
            else
            {
                // This branch runs only while the panel is inactive, so the payload here is always
                // true.
                MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_ROOM_STORAGE, !storagePanel.activeSelf));
                // The storage's own presenter opens its panel and refreshes its badges.
                MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_STORAGE_OPEN, null));
            }
        }
        else if (buttonId == storageBackBtn.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            // Closing is sent in two parts, the room-storage state first and the storage-close
            // notice second, mirroring the opening order.
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_ROOM_STORAGE, false));
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_STORAGE_CLOSE, null));
        }
        else if (buttonId == friendsBtn.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_FRIENDS, !friendsPanel.activeSelf));
        }
        else if (buttonId == friendsBackBtn.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_FRIENDS, false));
        }
        else if(buttonId == quitBtn.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            // In the Room scene this exits the application; from any other scene it returns to
            // Room instead.
            if(MainRoot.Instance.GetCurrentSceneName() == "Room")
            {
                Application.Quit();
            }
            else
            {
                MainRoot.Instance.SwitchScene("Room");
            }
        }
        else if(buttonId == continueBtn.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            // Only hides the quit panel; no message is published.
            QuitPanelSetActive(false);
        }
        else if(buttonId == btnRecycle.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            // Recycling is gated at level 6. Below that, the button toggles the not-available
            // panel using that panel's own active state.
            if(MainRoot.Instance.mainModel.level < 6)
            {
                MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_RECYCLE_NOT_AVAILABLE, !panelRecycleNotAvailable.activeSelf));

            }
            else
            {
                // When recycle was already open the payload is false, the panel closes, and the
                // check below fails, so no open notice is sent.
                MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_RECYCLE, !panelRecycle.activeSelf));
                // Once the menu has opened the panel, the recycle presenter is told it opened.
                if (panelRecycle.activeSelf)
                {
                    MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_RECYCLE_OPEN, null));
                }
            }
           
            
        }
        else if(buttonId == btnCloseRecycle.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_RECYCLE, false));
        }
         else if(buttonId == btnCloseRecycleNotAvailable.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_RECYCLE_NOT_AVAILABLE, false));
        }

        else if(buttonId == storeNotAvailableCloseBtn.GetInstanceID())
        {
            AkSoundEngine.PostEvent("ButtonUI", gameObject);
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_STORE_NOT_AVAILABLE, false));
        }
    }

    /// <summary>
    /// Deactivates every listed panel other than the argument, whatever state the argument was set
    /// to. So StorePanelSetActive(false) closes the store and all other listed panels as well.
    /// </summary>
    void HideOtherPanels(GameObject panel)
    {
        foreach (var item in panels)
        {
            if (item != panel)
            {
                item.SetActive(false);
            }
        }
    }
     /// <summary>
     /// The panel's state is set first, and then its siblings are closed.
     /// </summary>
     public void StoragePanelSetActive(bool state)
    {
        storagePanel.SetActive(state);
        HideOtherPanels(storagePanel);
    }
    /// <summary>
    /// The text is always updated, even for zero, but the badge is visible only for counts above
    /// zero.
    /// </summary>
    public void StorageNotification(int count)
    {
        txtStorageNotification.text = count.ToString();
        storageNotification.SetActive(count > 0);
    }
    public void AchievementsNotification(int count)
    {
        txtAchievementsNotification.text = count.ToString();
        achievementsNotification.SetActive(count > 0);
    }
    /// <summary>
    /// A true request is turned off when either the player is looking at the quests panel without
    /// having seen the new quests, or the LongTap tutorial step is not done. In the first case the
    /// quests are also marked as seen.
    /// </summary>
    public void QuestsNotification(bool state)
    {
        if (state)
        {
            // Because of short-circuit evaluation, the tutorial entry is read only when the first
            // condition is false.
            if ((!MainRoot.Instance.mainModel.sawNewQuests && panelQuests.activeSelf) || MainRoot.Instance.mainModel.tutorialProgress["LongTap"] == false)
            {
                MainRoot.Instance.mainModel.sawNewQuests = true;
                state = false;
            }
        }
        questsNotification.SetActive(state);
    }


    /// <summary>
    /// Sets interactability only; the buttons stay visible.
    /// </summary>
    public void GetMoreCRNCButtonsSetActive(bool active)
    {
        btnGetMoreSoftCRNC.interactable = active;
        btnGetMoreHardCRNC.interactable = active;
    }

    /// <summary>
    /// The stats panel GameObject stays active; the four buttons are enabled or disabled and the
    /// panel's anchored Y is tweened over half a second.
    /// </summary>
    public void StatsPanelSetActvie(bool value)
    {
        btnQuests.interactable = value;
        settingsBtn.interactable = value;
        btnGetMoreSoftCRNC.interactable = value;
        btnGetMoreHardCRNC.interactable = value;
        if (value == true)
        {
            // Anchored Y is animated to -120 when shown and to 20 when hidden; the final false
            // argument disables snapping to whole pixels.
            statsPanel.transform.GetComponent<RectTransform>().DOAnchorPosY(-120, 0.5f, false);
        }
        else
        {
            statsPanel.transform.GetComponent<RectTransform>().DOAnchorPosY(20, 0.5f, false);
        }
    }

    /// <summary>
    /// Sets six navigation buttons' interactability and tweens the panel. speed is the tween
    /// duration in seconds, 0.5 by default.
    /// </summary>
    public void NavigationPanelSetActive(bool value, float speed = 0.5f)
    {
        storeBtn.interactable = value;
        storageBtn.interactable = value;
        btnUnboxing.interactable = value;
        friendsBtn.interactable = value;
        achievementsBtn.interactable = value;
        btnRecycle.interactable = value;
        
        if (value == true)
        {
            // Shown at anchored Y 0 and hidden at -300; the panel itself is never deactivated.
            navigationPanel.transform.GetComponent<RectTransform>().DOAnchorPosY(0, speed, false);
        }
        else
        {
            navigationPanel.transform.GetComponent<RectTransform>().DOAnchorPosY(-300, speed, false);
        }
         

    }

     /// <summary>
     /// Not part of the panels list, so opening dialogue does not close other panels.
     /// </summary>
     public void DialoguePanelSetActive(bool value)
    {
        dialoguePanel.SetActive(value);
    }

     /// <summary>
     /// Siblings are closed even when the panel reference is null, because HideOtherPanels runs
     /// outside the null check.
     /// </summary>
     public void AchievementPanelSetActive(bool state)
    {
        if (achievementsPanel != null)
        {
            achievementsPanel.SetActive(state);
        }
        HideOtherPanels(achievementsPanel);
    }

    public void LevelInfoPanelSetActive(bool state)
    {
        if (levelInfoPanel != null)
        {
            levelInfoPanel.SetActive(state);
        }
        HideOtherPanels(levelInfoPanel);
    }

    public void RoomCustomizationSetActive(bool value)
    {

    }

    /// <summary>
    /// Same pattern as the other panel setters: the panel's state is set first, then every other
    /// listed panel is closed.
    /// </summary>
    public void StorePanelSetActive(bool state)
    {
        storePanel.SetActive(state);
        HideOtherPanels(storePanel);

    }
    public void StoreNotAvailablePanelSetActive(bool state)
    {
        storeNotAvailablePanel.SetActive(state);
        HideOtherPanels(storeNotAvailablePanel);

    }

    public void SettingsPanelSetActive(bool state)
    {
        settingsPanel.SetActive(state);
        HideOtherPanels(settingsPanel);
    }

    public void FriendsPanelSetActive(bool state)
    {
        friendsPanel.SetActive(state);
        HideOtherPanels(friendsPanel);
    }

    public void RecyclePanelSetActive(bool state)
    {
        panelRecycle.SetActive(state);
        HideOtherPanels(panelRecycle);
    }
    
    public void RecycleNotAvailablePanelSetActive(bool state)
    {
        panelRecycleNotAvailable.SetActive(state);
        HideOtherPanels(panelRecycleNotAvailable);
    }
 

    /// <summary>
    /// Sets a static flag on InteractObjectPlayer as well as the bar, so this view changes state
    /// shared outside itself. The flag is set even when the bar is unassigned.
    /// </summary>
    public void RewardTranformationSetActive(bool state)
    {
        InteractObjectPlayer.isInteractionObjects = state;
        if (rewardTranformationBar != null)
        {
            rewardTranformationBar.SetActive(state);
        }
    }

    /// <summary>
    /// The quit panel is not in the panels list, so showing it leaves any open panel as it is.
    /// </summary>
    public void QuitPanelSetActive(bool state)
    {
        quitPanel.SetActive(state);
    }

    /// <summary>
    /// Activates one entry and leaves the others as they are; with an empty list nothing happens.
    /// </summary>
    public void LoadRoom(int id)
    {
        if (modifyItemRoom.Count > 0)
        {
            modifyItemRoom[id].SetActive(true);
        }
    }

    public void RenderLevel(int level)
    {
        txtLevel.text = level.ToString();
    }

    /// <summary>
    /// Fill is current over required as floats. For example, 50 of 200 gives 0.25, and 200 of 200
    /// gives a full bar.
    /// </summary>
    public void RenderExp(int expCurrent, int expTotal)
    {
        barExp.fillAmount = ((float)expCurrent) / ((float)expTotal);
    }

    public void RenderSoftCurrency(int softCurrency)
    {
        txtSoftCurrency.text = softCurrency.ToString();
    }
    public void RenderHardCurrency(int hardCurrency)
    {
        txtHardCurrency.text = hardCurrency.ToString();
    }

    /// <summary>
    /// When opening, the quest badge is cleared only if new quests are unseen, no reward has been
    /// claimed, and nothing is ready to claim. In that case the quests are marked as seen first.
    /// </summary>
    public void ToggleQuests(bool state)
    {
        if (state)
        {
            if (MainRoot.Instance.mainModel.sawNewQuests == false && MainRoot.Instance.mainModel.questsRewardClaimed == false && QuestManager.Instance.CheckIfReadyToClaim() == false)
            {
                MainRoot.Instance.mainModel.sawNewQuests = true;
                // sawNewQuests is already true at this point, so QuestsNotification's true branch
                // cannot re-mark it.
                QuestsNotification(false);
            }
        }

        // The panel is set whether or not the badge logic ran, and then every other listed panel
        // is closed.
        panelQuests.SetActive(state);
        HideOtherPanels(panelQuests);
    }

    /// <summary>
    /// true re-enables and false disables these buttons; the friends and unboxing buttons are not
    /// touched.
    /// </summary>
    public void BlockAllButtons(bool state)
    {
        GetMoreCRNCButtonsSetActive(state);
        btnQuests.interactable = state;
        settingsBtn.interactable = state;
        storeBtn.interactable = state;
        achievementsBtn.interactable = state;
        btnRecycle.interactable = state;
        storageBtn.interactable = state;
    }

    /// <summary>
    /// Checks showItemPanel, which is not in the panels list. The level info, quit and dialogue
    /// panels are not checked.
    /// </summary>
    public bool CheckIfAnyPanelOpened()
    {
        return panelQuests.activeSelf || achievementsPanel.activeSelf || storagePanel.activeSelf || storePanel.activeSelf || settingsPanel.activeSelf || friendsPanel.activeSelf || showItemPanel.activeSelf || panelRecycle.activeSelf || storeNotAvailablePanel.activeSelf || panelRecycleNotAvailable.activeSelf;
    }

    /// <summary>
    /// Branch order decides the result. While a tutorial runs, back only toggles the quit panel.
    /// Otherwise it opens the quit panel when nothing is open, closes the quit panel if it is
    /// showing, and in every other case hands the event to whoever owns the open view.
    /// </summary>
    public void HardwareBackButton()
    {
        // IsTutorialRunning is evaluated again in the next branch, so its result is read up to
        // twice per press.
        if (MainRoot.Instance.IsTutorialRunning() == true && quitPanel.activeSelf == false)
        {
            QuitPanelSetActive(true);
        }
        else if (MainRoot.Instance.IsTutorialRunning() == true && quitPanel.activeSelf == true)
        {
            QuitPanelSetActive(false);
        }
        else if (panelQuests.activeSelf == false && achievementsPanel.activeSelf == false && settingsPanel.activeSelf == false && storePanel.activeSelf == false && storagePanel.activeSelf == false && friendsPanel.activeSelf == false
            && quitPanel.activeSelf == false && levelUpPanel.activeSelf == false && ServiceShareData.roomState != RoomState.dialogues && rewardTranformationBar.activeSelf == false && panelRecycle.activeSelf == false
            && panelRecycleNotAvailable.activeSelf == false && storeNotAvailablePanel.activeSelf == false)
        {
            // Reached only when no listed panel, level-up panel or reward bar is active and the
            // room is not in the dialogue state.
            QuitPanelSetActive(true);
        }
        else if (quitPanel.activeSelf == true)
        {
            QuitPanelSetActive(false);
        }
        else
        {
            // Published with a null payload; the receivers of MSG_HARDWARE_BACK decide what
            // closes.
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_HARDWARE_BACK, null));
        }
    }

    /// <summary>
    /// Subscribes to each panel's activeSelf, and each listener acts only when its value becomes
    /// true. A panel already active at subscription also reports once, because the first value is
    /// emitted immediately.
    /// </summary>
    public void SetFirebaseScreenListeners()
    {
        storagePanel.ObserveEveryValueChanged(m => m.activeSelf).Subscribe(n =>
        {
            if (n)
            {
                // The screen name is paired with the current scene name as the screen class. The
                // same screen is then passed to the project's analytics service, and a Crashlytics
                // log line is added.
                FirebaseAnalytics.SetCurrentScreen("Storage", MainRoot.Instance.GetCurrentSceneName());
                ServiceFirebaseAnalytics.Instance.SetCurrentScreen("Storage");
                Crashlytics.Log("panel_opened storage");
            }

        }).AddTo(this);
        settingsPanel.ObserveEveryValueChanged(m => m.activeSelf).Subscribe(n =>
        {
            if (n)
            {
                FirebaseAnalytics.SetCurrentScreen("Settings", MainRoot.Instance.GetCurrentSceneName());
                ServiceFirebaseAnalytics.Instance.SetCurrentScreen("Settings");
                Crashlytics.Log("panel_opened settings");
            }

        }).AddTo(this);
        storePanel.ObserveEveryValueChanged(m => m.activeSelf).Subscribe(n =>
        {
            if (n)
            {
                FirebaseAnalytics.SetCurrentScreen("Store", MainRoot.Instance.GetCurrentSceneName());
                ServiceFirebaseAnalytics.Instance.SetCurrentScreen("Store");
                Crashlytics.Log("panel_opened store");
            }

        }).AddTo(this);
        panelQuests.ObserveEveryValueChanged(m => m.activeSelf).Subscribe(n =>
        {
            if (n)
            {
                FirebaseAnalytics.SetCurrentScreen("Quests", MainRoot.Instance.GetCurrentSceneName());
                ServiceFirebaseAnalytics.Instance.SetCurrentScreen("Quests");
                Crashlytics.Log("panel_opened quests");
            }

        }).AddTo(this);
        achievementsPanel.ObserveEveryValueChanged(m => m.activeSelf).Subscribe(n =>
        {
            if (n)
            {
                FirebaseAnalytics.SetCurrentScreen("Achievements", MainRoot.Instance.GetCurrentSceneName());
                ServiceFirebaseAnalytics.Instance.SetCurrentScreen("Achievements");
                Crashlytics.Log("panel_opened achievements");
            }

        }).AddTo(this);
        levelInfoPanel.ObserveEveryValueChanged(m => m.activeSelf).Subscribe(n =>
        {
            if (n)
            {
                FirebaseAnalytics.SetCurrentScreen("LevelInfo", MainRoot.Instance.GetCurrentSceneName());
                ServiceFirebaseAnalytics.Instance.SetCurrentScreen("LeveInfo");
                Crashlytics.Log("panel_opened level_info");
            }

        }).AddTo(this);
        // This listener's true branch is empty, so opening friends reports nothing.
        friendsPanel.ObserveEveryValueChanged(m => m.activeSelf).Subscribe(n =>
        {
            if (n)
            {

            }

        }).AddTo(this);
        dialoguePanel.ObserveEveryValueChanged(m => m.activeSelf).Subscribe(n =>
        {
            if (n)
            {
                FirebaseAnalytics.SetCurrentScreen("Dialogues", MainRoot.Instance.GetCurrentSceneName());
                ServiceFirebaseAnalytics.Instance.SetCurrentScreen("Dialogues");
                Crashlytics.Log("panel_opened dialogues");
            }

        }).AddTo(this);
        // Recycle reports on open like the others; the recycle not-available panel has no
        // listener.
        panelRecycle.ObserveEveryValueChanged(m => m.activeSelf).Subscribe(n =>
        {
            if (n)
            {
                FirebaseAnalytics.SetCurrentScreen("Recycle", MainRoot.Instance.GetCurrentSceneName());
                ServiceFirebaseAnalytics.Instance.SetCurrentScreen("Recycle");
                Crashlytics.Log("panel_opened recycle");
            }
        }).AddTo(this);
    }


}

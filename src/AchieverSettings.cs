/*
 * Drives a settings screen. OnEnable ties every button, input field and broker message to a
 * private handler through UniRx subscriptions bound to this component's lifetime, then syncs the
 * audio and Facebook knobs with the current state. The sound and music toggles flip flags on
 * MainRoot.Instance.mainModel and post the matching audio events. Each knob slides to +range when
 * its option is on and to -range, tinted, when it is off. The player name is written back when the
 * root object goes inactive, and a progress reset passes through a confirm panel before every
 * model is replaced.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx;
using System;
using DG.Tweening;


[DisallowMultipleComponent]
public class AchieverSettings : MonoBehaviour
{
    /// <summary>
    /// The root object of the screen. Its active state decides when the name is saved, and
    /// HardwareBackButton hides it as its last fallback.
    /// </summary>
    [SerializeField]
    GameObject self;
    #region Sliders
    [Header("Sliders : ")]
    [Space]
    [SerializeField]
    Button sound;
    [SerializeField]
    Image soundSlider;
    /// <summary>
    /// Horizontal offset for the knob: it sits at +value when the option is on and at -value when
    /// off, so 40 gives x = 40 and x = -40.
    /// </summary>
    [SerializeField]
    float soundSliderRangeX;
    [Space]
    [SerializeField]
    Button music;
    [SerializeField]
    Image musicSlider;
    [SerializeField]
    float musicSliderRangeX;
    [Space]
    [SerializeField]
    Button facebook;
    [SerializeField]
    Image facebookSlider;
    [SerializeField]
    float facebookSliderRangeX;
    [Space]
    [SerializeField]
    Button google;
    [SerializeField]
    Image googleSlider;
    [SerializeField]
    float googleSliderRangeX;
    #endregion
    #region Naming
    [Header("Player Name :")]
    [SerializeField]
    TMP_InputField naming;
    #endregion
    [Header("Loaclization :")]
    [SerializeField]
    Image flag;
    [SerializeField]
    Button nextFlag, previousFlag;
    /// <summary>
    /// Index into flags, which LoadLanguage keeps between 0 and flags.Count - 1.
    /// </summary>
    int currentFlagIndex = 0;
    [Header("Sprites")]
    [SerializeField]
    Color tintColor;

    void OnEnable()
    {
        // The new state is the negation of the model flag read at click time, so each click
        // toggles it.
        sound.OnClickAsObservable().Subscribe(_ => { SetSound(!MainRoot.Instance.mainModel.soundEffectsAreOn); }).AddTo(this);
        music.OnClickAsObservable().Subscribe(_ => { SetMusic(!MainRoot.Instance.mainModel.musicIsOn); }).AddTo(this);
        facebook.OnClickAsObservable().Subscribe(_ => { SetFacebook(); }).AddTo(this);
        google.OnClickAsObservable().Subscribe(_ => { SetGoogle(); }).AddTo(this);

        nextFlag.OnClickAsObservable().Subscribe(_ => { LoadLanguage(1); }).AddTo(this);
        previousFlag.OnClickAsObservable().Subscribe(_ => { LoadLanguage(-1); }).AddTo(this);

        dlgBoxYesBtn.OnClickAsObservable().Subscribe((dis) => DialogBoxYes()).AddTo(this);
        dlgBoxNoBtn.OnClickAsObservable().Subscribe((dis) => DialogBoxNo()).AddTo(this);

        // Filled before the watcher below, which compares it with the stored name at once. A null
        // stored name shows as "Player"; SetName writes the same fallback.
        naming.text = (MainRoot.Instance.mainModel.playerName == null) ? "Player" : MainRoot.Instance.mainModel.playerName;

        // ObserveEveryValueChanged polls activeSelf every frame. The name is saved on the frame
        // the root is seen inactive, and only when the field differs from the stored name.
        self.ObserveEveryValueChanged(p => p.activeSelf).Subscribe(b =>
        {
            if (!b)
            {
                if (naming.text != MainRoot.Instance.mainModel.playerName)
                {
                    SetName(naming.text);
                }
            }
        }).AddTo(this);

        MessageBroker.Default
           .Receive<MessageBase>()
           .Where(msg => msg.id == 1048)
           .Subscribe(msg =>
           {
               CheckFacebook();
           })
           .AddTo(this);

        // Runs after the subscriptions, so the screen opens showing the current audio and login
        // state.
        CheckIfMusicAndSoundAreActive();
        CheckFacebook();

        // reset Progress
        deleteBtn.OnClickAsObservable().Subscribe(_ =>
        {
            OpenDialogBox();
        }).AddTo(this);

        //send feedback
        sendFeedbackBtn.OnClickAsObservable().Subscribe(_ =>
        {
            OpenFeedbackPanel();
        }).AddTo(this);

        applyFeedbackBtn.OnClickAsObservable().Subscribe(_ =>
        {
            SendFeedback();
        }).AddTo(this);

        cancelFeedbackBtn.OnClickAsObservable().Subscribe(_ =>
        {
            CloseFeedbackPanel();
        }).AddTo(this);

        feedbackResultOkBtn.OnClickAsObservable().Subscribe(_ =>
        {
            CloseFeedbackResultPanel();
        }).AddTo(this);

        closeSettingsBtn.OnClickAsObservable().Subscribe(_ =>
        {
            CloseSettings();
        }).AddTo(this);

        // Each field change re-evaluates the send button, so the three watchers keep it in step
        // with whichever field was edited.
        nameTxt.ObserveEveryValueChanged(m => m.text)
            .Subscribe(_ =>
            {
                CheckApplyFeedbackButton();
            }).AddTo(this);

        messageTxt.ObserveEveryValueChanged(m => m.text)
            .Subscribe(_ =>
            {
                CheckApplyFeedbackButton();
            }).AddTo(this);

        emailTxt.ObserveEveryValueChanged(m => m.text)
            .Subscribe(_ =>
            {
                CheckApplyFeedbackButton();
            }).AddTo(this);

        MessageBroker.Default
           .Receive<MessageBase>()
           .Where(msg => msg.id == 1081)
           .Subscribe(msg =>
           {
               HardwareBackButton();
           })
           .AddTo(this);

            // When a 1030 message carries true, both feedback panels are closed. CloseSettings
            // publishes the same id with false, which this handler ignores.
            MessageBroker.Default
                .Receive<MessageBase>()
                .Where(msg => msg.id == 1030)
                .Subscribe(msg =>
                {
                    if ((bool)msg.data)
                    {
                        CloseFeedbackPanel();
                        CloseFeedbackResultPanel();
                    }
                })
                .AddTo(this);

    }

    #region Reset Progess
    [Header("ResetProgress")]
    public Button deleteBtn;
    public GameObject confirmPanel;
    public Button dlgBoxYesBtn, dlgBoxNoBtn;

    void OpenDialogBox()
    {
        AkSoundEngine.PostEvent("ButtonUI", gameObject);
        // Resetting the scale first makes the punch start from normal size even if an earlier
        // punch was cut short.
        confirmPanel.transform.localScale = Vector3.one;
        confirmPanel.SetActive(true);
        confirmPanel.transform.DOPunchScale(0.2f * Vector3.one, 0.1f);
    }

    void DialogBoxYes()
    {
        AkSoundEngine.PostEvent("ButtonUI", gameObject);
        confirmPanel.SetActive(false);
        DeletePlayerData();
    }

    void DialogBoxNo()
    {
        AkSoundEngine.PostEvent("ButtonUI", gameObject);
        confirmPanel.SetActive(false);
    }


    /// <summary>
    /// The order matters. Stored data is reset in both services before fresh default models are
    /// installed. Quests are then rechecked against the new model, sound effects and music are
    /// resumed, and Facebook is logged out. The scene switch comes last, so it runs on the cleared
    /// state.
    /// </summary>
    void DeletePlayerData()
    {
        MainRoot.Instance.ResetData();
        ServiceGameSparks.Instance.ResetData();

        MainRoot.Instance.mainModel = MainModel.GetDefault();
        MainRoot.Instance.unboxingModel = ModelUnboxing.SetDefault();
        MainRoot.Instance.boxSpawnerModel = new ModelBoxSpawner();
        // The spawner model gets explicit zeroed counters and empty lists after construction.
        MainRoot.Instance.boxSpawnerModel.lastDeliveryTime = 0L;
        MainRoot.Instance.boxSpawnerModel.boxes = new List<string>();
        MainRoot.Instance.boxSpawnerModel.droneCurrentStep = 0;
        MainRoot.Instance.boxSpawnerModel.idleItemsList = new List<string>();

        QuestManager.Instance.CheckQuestsDate();
        AkSoundEngine.PostEvent("PlaySFX", gameObject);
        AkSoundEngine.PostEvent("ResumeMusic", gameObject);
        if (ServiceFacebook.Instance.IsLoggedIn())
        {
            ServiceFacebook.Instance.LogOut();
        }
        MainRoot.Instance.SwitchSceneResetData("Preloader");
    }
    #endregion
    void CheckFacebook()
    {

        // True when logged out. Logged out shows the tinted knob at -range and logged in shows the
        // white knob at +range, the same layout SetFacebook uses.
        bool fbStatus = !ServiceFacebook.Instance.IsLoggedIn();
        facebookSlider.color = fbStatus ? tintColor : Color.white;
        facebookSlider.rectTransform.DOAnchorPosX(facebookSliderRangeX * (fbStatus ? -1 : 1), 0.3f);
    }

    void CheckIfMusicAndSoundAreActive()
    {
        if (!MainRoot.Instance.mainModel.musicIsOn)
        {
            musicSlider.color = tintColor;
            // A duration of 0 places the knob at once, without the 0.3 second slide used for
            // clicks.
            musicSlider.rectTransform.DOAnchorPosX(-musicSliderRangeX, 0f);
        }

        if (!MainRoot.Instance.mainModel.soundEffectsAreOn)
        {
            soundSlider.color = tintColor;
            soundSlider.rectTransform.DOAnchorPosX(-soundSliderRangeX, 0f);
        }
    }

    void SetName(string text)
    {
        // Same fallback that OnEnable shows for a missing stored name.
        if (text == null)
        {
            text = "Player";
        }
        MainRoot.Instance.mainModel.playerName = text;
    }

    void SetSound(bool state)
    {
        soundSlider.color = state ? Color.white : tintColor;
        soundSlider.rectTransform.DOAnchorPosX(soundSliderRangeX * (state ? 1 : -1), 0.3f);
        if (state)
        {
            AkSoundEngine.PostEvent("PlaySFX", gameObject);
            MainRoot.Instance.mainModel.soundEffectsAreOn = true;
        }
        else
        {
            AkSoundEngine.PostEvent("StopSFX", gameObject);
            MainRoot.Instance.mainModel.soundEffectsAreOn = false;
        }
    }

    void SetMusic(bool state)
    {
        musicSlider.color = state ? Color.white : tintColor;
        musicSlider.rectTransform.DOAnchorPosX(musicSliderRangeX * (state ? 1 : -1), 0.3f);
        if (state)
        {
            AkSoundEngine.PostEvent("ResumeMusic", gameObject);
            MainRoot.Instance.mainModel.musicIsOn = true;
        }
        else
        {
            AkSoundEngine.PostEvent("StopMusic", gameObject);
            MainRoot.Instance.mainModel.musicIsOn = false;
        }
    }
    void SetFacebook()
    {
        // Reads the state before the change, so the knob moves to where the opposite state
        // belongs. A logged-in player sees it tint and slide to -range while LogOut is called.
        bool fbStatus = ServiceFacebook.Instance.IsLoggedIn();

        facebookSlider.color = fbStatus ? tintColor : Color.white;
        facebookSlider.rectTransform.DOAnchorPosX(facebookSliderRangeX * (fbStatus ? -1 : 1), 0.3f);
        if (fbStatus)
        {
            ServiceFacebook.Instance.LogOut();
        }
        else
        {
            ServiceFacebook.Instance.Login();
        }
    }
    void SetGoogle()
    {

    }
    enum Language
    {
        English,
        Russion
    }
    [SerializeField]
    List<FlagView> flags = new List<FlagView>();

    [Serializable]
    class FlagView
    {
        public Sprite flag;
        public Language name;
    }

    void LoadLanguage(int direction)
    {
        // Steps by direction and clamps at the list ends instead of wrapping. With three flags,
        // index 2 plus 1 stays 2 and index 0 minus 1 stays 0.
        currentFlagIndex = Mathf.Clamp(currentFlagIndex + direction, 0, Mathf.Clamp(flags.Count - 1, 0, flags.Count));
        flag.sprite = flags[currentFlagIndex].flag;
    }

    #region SendFeedback
    [Header("SendFeedback")]
    public Button closeSettingsBtn;
    public Button sendFeedbackBtn;
    public GameObject feedbackPanel;
    public GameObject feedbackResultPanel;
    public Button applyFeedbackBtn;
    public Button cancelFeedbackBtn;
    public Button feedbackResultOkBtn;
    public TMP_InputField nameTxt;
    public TMP_InputField emailTxt;
    public TMP_InputField messageTxt;

    void OpenFeedbackPanel()
    {
        feedbackPanel.SetActive(true);
    }

    void CloseFeedbackPanel()
    {
        feedbackPanel.SetActive(false);
    }

    void SendFeedback()
    {
        // The device model is sent along with the three form fields.
        ServiceGameSparks.Instance.SendFeedback(nameTxt.text, emailTxt.text, messageTxt.text, SystemInfo.deviceModel);//send comment

        //reset the panel
        nameTxt.text = string.Empty;
        emailTxt.text = string.Empty;
        messageTxt.text = string.Empty;
        feedbackResultPanel.SetActive(true);
        CloseFeedbackPanel();
    }

    void CloseFeedbackResultPanel()
    {
        feedbackResultPanel.SetActive(false);
    }

    /// <summary>
    /// The message is required. The email is optional, but when filled it must contain '@'. For
    /// example, message "hi" with email "a" disables the button, while "hi" with an empty email
    /// enables it.
    /// </summary>
    void CheckApplyFeedbackButton()
    {
        applyFeedbackBtn.interactable = !string.IsNullOrEmpty(messageTxt.text);
        if (!string.IsNullOrEmpty(emailTxt.text))
        {
            applyFeedbackBtn.interactable = applyFeedbackBtn.interactable && emailTxt.text.Contains("@");
        }
    }
    #endregion

    /// <summary>
    /// Closes the topmost layer first: the reset confirmation, then the feedback form. Only after
    /// that does it hide the whole screen, which also triggers the name save.
    /// </summary>
    void HardwareBackButton()
    {
        if (confirmPanel.activeSelf)
        {
            confirmPanel.SetActive(false);
        }
        else if (feedbackPanel.activeSelf)
        {
            CloseFeedbackPanel();
        }
        else
        {
            self.SetActive(false);
        }
    }

    void CloseSettings()
    {
        // Announces closing with id 1030 and false. The handler in OnEnable acts only on true, so
        // this component's own panels stay as they are.
        MessageBroker.Default.Publish(MessageBase.Create(this, 1030, false));
    }
}

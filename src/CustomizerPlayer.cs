/*
 * Lets the player dress the character in four clothing slots: head, outer, under and shoes.
 * Holding a finger on the character for half a second in an allowed room state opens the menu and
 * moves the camera. The arrow buttons then step through the owned items of one slot and show one
 * item at a time. Owned items are the default ids plus the reward ids of claimed collections,
 * matched against child objects by name. LoadSaveCloths rebuilds the slot lists and indexes from
 * the saved model. Confirm writes the changed slots back, Cancel restores the saved look, and both
 * close the menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;
using Lean.Touch;
using DG.Tweening;

public class CustomizerPlayer : MonoBehaviour
{
    #region Class variable
    // Script user control model
    private PlayerBehaviour player;
    // List control panel
    [Serializable]
    public sealed class ControlPanel
    {
        /// <summary>
        /// Must be "headwear", "outerwear", "underwear" or "shoeswear" for SwitchCloth to change
        /// anything; any other tag only stops the player's action.
        /// </summary>
        public string tag;
        /// <summary>
        /// Left steps the slot index by -1 and right by +1.
        /// </summary>
        public Button left;
        public Button right;
    }
    // All cloth available
    [SerializeField] private List<GameObject> allCloth;
    // All cloth available in wearable
    private List<GameObject> headWear, outerWear, underWear, shoesWear;
    // Save current wearable when player customize and save data
    private string currentHeadWear = string.Empty,
                   currentOuterWear = string.Empty,
                   currentUnderWear = string.Empty,
                   currentShoesWear = string.Empty;
    // Index to control the wearable
    private int indexHeadWear,
                indexOuterWear,
                indexUnderWear,
                indexShoesWear;
    /// <summary>
    /// Clamps to the range 0 to Count-1. With three items, 5 becomes 2 and -1 becomes 0. With an
    /// empty list, any non-negative value becomes -1, which WearClothes never reads because it does
    /// nothing on an empty list.
    /// </summary>
    private int IndexHeadWear
    {
        get
        {
            return indexHeadWear;
        }
        set
        {
            if (value < 0)
            {
                indexHeadWear = 0;
            }
            else if (value >= headWear.Count)
            {
                indexHeadWear = headWear.Count - 1;
            }
            else
            {
                indexHeadWear = value;
            }
        }
    }
    /// <summary>
    /// Same clamping as IndexHeadWear, against outerWear.
    /// </summary>
    private int IndexOuterWear
    {
        get
        {
            return indexOuterWear;
        }
        set
        {
            if (value < 0)
            {
                indexOuterWear = 0;
            }
            else if (value >= outerWear.Count)
            {
                indexOuterWear = outerWear.Count - 1;
            }
            else
            {
                indexOuterWear = value;
            }
        }
    }
    /// <summary>
    /// Same clamping as IndexHeadWear, against underWear.
    /// </summary>
    private int IndexUnderWear
    {
        get
        {
            return indexUnderWear;
        }
        set
        {
            if (value < 0)
            {
                indexUnderWear = 0;
            }
            else if (value >= underWear.Count)
            {
                indexUnderWear = underWear.Count - 1;
            }
            else
            {
                indexUnderWear = value;
            }
        }
    }
    /// <summary>
    /// Same clamping as IndexHeadWear, against shoesWear.
    /// </summary>
    private int IndexShoesWear
    {
        get
        {
            return indexShoesWear;
        }
        set
        {
            if (value < 0)
            {
                indexShoesWear = 0;
            }
            else if (value >= shoesWear.Count)
            {
                indexShoesWear = shoesWear.Count - 1;
            }
            else
            {
                indexShoesWear = value;
            }
        }
    }
    // List control panel menu
    [Serializable]
    public sealed class SaveControlPanel
    {
        public string _name;
        public int _index;
        public SaveControlPanel(string name, int index)
        {
            this._name = name;
            this._index = index;
        }
    }
    // Menu control headwear, outerwear, underwear, shoeswear
    [HeaderAttribute("--- Menu ---")]
    [SerializeField] private List<ControlPanel> controls;
    /// <summary>
    /// Activated by the camera-move callback in Show and deactivated at the start of Hide.
    /// </summary>
    [SerializeField] private GameObject menu;
    // Camera position
    public Transform customizeView;
    public Transform roomView;
    /// <summary>
    /// Holds the 0.5 s long-press timer; disposing it, on finger up or when the finger leaves the
    /// character, stops the menu from opening.
    /// </summary>
    private CompositeDisposable timer;
    /// <summary>
    /// Counts finger-down events since the last finger up, so only the first touch starts the long
    /// press.
    /// </summary>
    private int countFinger;
    // Animator character
    [SerializeField] private GameObject longTapAnimator;
    [SerializeField] private Canvas myCanvas;
    /// <summary>
    /// True from finger down to finger up, so the delayed indicator is not shown after release.
    /// </summary>
    private bool isTap;
    // Animator parameter
    private Animator animator;
    // Interaction state
    public RoomState interactionState = RoomState.character;
    // Reward ID list
    private List<string> rewardID = new List<string>();
    #endregion Class variable
    // Initialize when script is attached
    IEnumerator Initialize()
    {
        // These run before the coroutine's first yield, so the lists exist when StartCoroutine
        // returns in Awake, before OnEnable's LoadSaveCloths clears them.
        headWear = new List<GameObject>();
        outerWear = new List<GameObject>();
        underWear = new List<GameObject>();
        shoesWear = new List<GameObject>();

        // Initialize button click
        foreach (ControlPanel control in controls)
        {
            // The foreach variable is captured per iteration, so each button steps its own panel;
            // AddTo(this) ends the subscriptions when this object is destroyed.
            control.right
            .OnClickAsObservable()
            .Subscribe(_ =>
            {
                SwitchCloth(control, 1);
            })
            .AddTo(this);
            control.left
            .OnClickAsObservable()
            .Subscribe(_ =>
            {
                SwitchCloth(control, -1);
            })
            .AddTo(this);
        }
        yield return null;
    }
    private void Awake()
    {
        animator = GetComponent<Animator>();
        player = GetComponent<PlayerBehaviour>();
        // The third child is taken as the clothing root; every child whose name contains "wear" is
        // a candidate item. Done once, so re-enabling adds no item and no arrow listener twice.
        for (int i = 0; i < transform.GetChild(2).childCount; i++)
        {
            if (transform.GetChild(2).GetChild(i).name.Contains("wear"))
            {
                allCloth.Add(transform.GetChild(2).GetChild(i).gameObject);
            }
        }
        StartCoroutine(Initialize());
    }
    private void OnEnable()
    {
        // Reloads the saved outfit on every enable. OnDisable removes the same two handlers, so
        // enabling again does not add them twice.
        LoadSaveCloths();
        ServiceShareData.OnFingerDown += FingerDown;
        ServiceShareData.OnFingerUp += FingerUp;
    }
    void OnDisable()
    {
        ServiceShareData.OnFingerDown -= FingerDown;
        ServiceShareData.OnFingerUp -= FingerUp;
    }
    /// <summary>
    /// Ignored while a reward transformation runs. Otherwise it halts the walk blend, clears the
    /// communication flag and marks the finger as down.
    /// </summary>
    void FingerDown(LeanFinger finger)
    {
        if (!RewardTransformation.isRewardTransformation)
        {
            animator.SetFloat("Speed", 0);
            RewardPresenter.isGirlCommunication = false;
            isTap = true;
            countFinger++;
            if (countFinger <= 1)
            {
                Vector2 localPos;
                // Converts the mouse position to a canvas-local point and back to world space,
                // then lifts the indicator 0.08 units above it.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvas.transform as RectTransform, Input.mousePosition, myCanvas.worldCamera, out localPos);
                longTapAnimator.transform.position = new Vector3(myCanvas.transform.TransformPoint(localPos).x, myCanvas.transform.TransformPoint(localPos).y + 0.08f, myCanvas.transform.TransformPoint(localPos).z);
                // The long press only counts on the player object and in the room's free state or
                // the customize-tutor state.
                if (ServiceShareData.gameObjectNameUnderFinger == player.name && (ServiceShareData.roomState == RoomState.nothing || ServiceShareData.roomState == RoomState.charCustomizeTutor))
                {
                    MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_START_LONG_TAP_CHAR));
                    // Setting the destination to the current position stops the agent's path.
                    // Unless sitting, the character turns to identity rotation over 0.5 s.
                    player.agent.updatePosition = true;
                    player.agent.updateRotation = true;
                    player.agent.destination = player.transform.position;
                    if (!InteractObjectPlayer.isSitting)
                    {
                        player.transform.DORotate(Vector3.zero, 0.5f, RotateMode.Fast);
                    }
                    // Bound to this object rather than timer, so finger up does not cancel it; the
                    // isTap check stops it from showing the indicator after release.
                    Observable.Timer(TimeSpan.FromSeconds(0.2f)).Subscribe(_ =>
                    {
                        if (isTap && !RewardPresenter.isGirlCommunication)
                        {
                            longTapAnimator.gameObject.SetActive(true);
                        }
                    }).AddTo(this);
                    // A new CompositeDisposable for each qualifying press. When the 0.5 s timer
                    // fires, the menu opens unless the player sits or is communicating.
                    timer = new CompositeDisposable();
                    Observable.Timer(TimeSpan.FromSeconds(0.5)).Subscribe(t =>
                    {
                        longTapAnimator.gameObject.SetActive(false);
                        if (!InteractObjectPlayer.isSitting && !RewardPresenter.isGirlCommunication)
                        {
                            Show();
                        }
                    }).AddTo(timer);
                    // Added once per qualifying press and removed in FingerUp.
                    ServiceShareData.OnFinger += Check;
                }
            }
        }
    }
    /// <summary>
    /// While the finger is held, moving it off this object cancels the pending menu. The compared
    /// name is the same as player.name, because both components sit on one GameObject.
    /// </summary>
    private void Check(LeanFinger finger)
    {
        if (ServiceShareData.gameObjectNameUnderFinger != this.name && timer != null)
        {
            timer.Dispose();
        }
    }

    /// <summary>
    /// Resets all press state; timer may already have been disposed by Check.
    /// </summary>
    void FingerUp(LeanFinger finger)
    {
        isTap = false;
        longTapAnimator.gameObject.SetActive(false);
        countFinger = 0;
        if (timer != null)
        {
            timer.Dispose();
        }
        ServiceShareData.OnFinger -= Check;
    }
    /// <summary>
    /// Reloads the saved clothes so browsing starts from the saved outfit. The menu becomes active
    /// through the callback passed with the "CMCustomize" camera move.
    /// </summary>
    void Show()
    {
        animator.SetFloat("Speed", 0);
        LoadSaveCloths();
        ServiceShareData.roomState = interactionState;
        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_CHARACTER_CUSTOMIZATION));
        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_ROOM_CAMERA_MOVE, new CameraData("CMCustomize", delegate {
            menu.SetActive(true);
        })));
    }
    /// <summary>
    /// The menu closes at once; MSG_ROOM_MAIN is published from the callback of the "CMMain" camera
    /// move.
    /// </summary>
    void Hide()
    {
        menu.SetActive(false);
        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_ROOM_CAMERA_MOVE, new CameraData("CMMain", delegate
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_ROOM_MAIN));
        })));
    }
    /// <summary>
    /// Writes only the slots changed in this session, because untouched slots keep an empty current
    /// name; the names are then cleared for the next session.
    /// </summary>
    public void ConfrimCloths()
    {
        // Play sound
        AkSoundEngine.PostEvent("ButtonUI", gameObject);
        // Update current cloth index when confirm
        if (currentHeadWear != string.Empty)
        {
            MainRoot.Instance.mainModel.headWear = currentHeadWear;
        }
        if (currentOuterWear != string.Empty)
        {
            MainRoot.Instance.mainModel.outerWear = currentOuterWear;
        }
        if (currentUnderWear != string.Empty)
        {
            MainRoot.Instance.mainModel.underWear = currentUnderWear;
        }
        if (currentShoesWear != string.Empty)
        {
            MainRoot.Instance.mainModel.shoesWear = currentShoesWear;
        }
        // Hide menu
        Hide();
        // Reset current cloth index state
        currentHeadWear = string.Empty;
        currentOuterWear = string.Empty;
        currentUnderWear = string.Empty;
        currentShoesWear = string.Empty;
    }
    /// <summary>
    /// Reloading from the saved model shows the saved items again, undoing the preview.
    /// </summary>
    public void CancelCloths()
    {
        // Play sound
        AkSoundEngine.PostEvent("ButtonUI", gameObject);
        // Keep the current wearable is saved
        LoadSaveCloths();
        // Hide menu
        Hide();
        // Reset current cloth index state
        currentHeadWear = string.Empty;
        currentOuterWear = string.Empty;
        currentUnderWear = string.Empty;
        currentShoesWear = string.Empty;
    }
    /// <summary>
    /// Keeps a child item only if some owned id contains its name, then files it by the first slot
    /// word its name contains, checking headwear, outerwear, underwear, shoeswear in that order.
    /// For example, "items_shoes_gumshoes_shoeswear" matches its default id and lands in shoesWear.
    /// </summary>
    void LoadSaveCloths()
    {
        MainModel data = MainRoot.Instance.mainModel;
        List<string> clothes = GetAllClothes();
        // Reset all cloth available in wearable
        headWear.Clear();
        outerWear.Clear();
        underWear.Clear();
        shoesWear.Clear();

        foreach (GameObject cloth in allCloth)
        {
            if (clothes.Find(x => x.Contains(cloth.name)) != null)
            {
                if (cloth.name.Contains("headwear"))
                {
                    headWear.Add(cloth);
                }
                else if (cloth.name.Contains("outerwear"))
                {
                    outerWear.Add(cloth);
                }
                else if (cloth.name.Contains("underwear"))
                {
                    underWear.Add(cloth);
                }
                else if (cloth.name.Contains("shoeswear"))
                {
                    shoesWear.Add(cloth);
                }
            }
        }

        // Picks the first item whose name contains the saved name; if none matches, the slot keeps
        // its previous index.
        var find = headWear.Find(x => x.name.Contains(data.headWear));
        if (find != null)
        {
            indexHeadWear = headWear.IndexOf(find);
        }

        find = outerWear.Find(x => x.name.Contains(data.outerWear));
        if (find != null)
        {
            indexOuterWear = outerWear.IndexOf(find);
        }

        find = underWear.Find(x => x.name.Contains(data.underWear));
        if (find != null)
        {
            indexUnderWear = underWear.IndexOf(find);
        }

        find = shoesWear.Find(x => x.name.Contains(data.shoesWear));
        if (find != null)
        {
            indexShoesWear = shoesWear.IndexOf(find);
        }
        // Load save cloths
        WearClothes(indexHeadWear, headWear);
        CheckControl(controls[0], indexHeadWear, headWear);
        WearClothes(indexOuterWear, outerWear);
        CheckControl(controls[1], indexOuterWear, outerWear);
        WearClothes(indexUnderWear, underWear);
        CheckControl(controls[2], indexUnderWear, underWear);
        WearClothes(indexShoesWear, shoesWear);
        CheckControl(controls[3], indexShoesWear, shoesWear);
    }
    /// <summary>
    /// Hides every item in the list, shows the one at wear and returns its name. An empty list is
    /// left untouched and gives an empty string.
    /// </summary>
    string WearClothes(int wear, List<GameObject> list)
    {
        var nameCloth = string.Empty;
        if (list.Count > 0)
        {
            foreach (GameObject cloth in list)
            {
                cloth.SetActive(false);
            }
            list[wear].SetActive(true);
            nameCloth = list[wear].name;
        }
        return nameCloth;
    }
    /// <summary>
    /// Steps through the clamped property, previews the item, records it as pending and updates the
    /// arrows. Outerwear plays DressUpTop unless DressUpBottom is playing on layer 0, and the other
    /// slots do the reverse.
    /// </summary>
    void SwitchCloth(ControlPanel panel, int direction)
    {
        switch (panel.tag)
        {
            case "headwear":
                IndexHeadWear += direction;
                currentHeadWear = WearClothes(IndexHeadWear, headWear);
                CheckControl(panel, IndexHeadWear, headWear);
                break;
            case "outerwear":
                IndexOuterWear += direction;
                currentOuterWear = WearClothes(IndexOuterWear, outerWear);
                CheckControl(panel, IndexOuterWear, outerWear);
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("DressUpBottom"))
                {
                    player.animator.Play("DressUpTop");
                }
                break;
            case "underwear":
                IndexUnderWear += direction;
                currentUnderWear = WearClothes(IndexUnderWear, underWear);
                CheckControl(panel, IndexUnderWear, underWear);
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("DressUpTop"))
                {
                    player.animator.Play("DressUpBottom");
                }
                break;
            case "shoeswear":
                IndexShoesWear += direction;
                currentShoesWear = WearClothes(IndexShoesWear, shoesWear);
                CheckControl(panel, IndexShoesWear, shoesWear);
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("DressUpTop"))
                {
                    player.animator.Play("DressUpBottom");
                }
                break;
        }
        // Runs for every tag, so the character stays idle while browsing.
        player.DisableAction();
        player.animator.SetBool("Walk", false);
    }
    /// <summary>
    /// Lists of 0 or 1 items disable both arrows, index 0 enables only right, and the last index
    /// enables only left. With 4 items, index 3 &gt; 2 turns right off, while index 2 keeps both
    /// on.
    /// </summary>
    void CheckControl(ControlPanel panel, int index, List<GameObject> list)
    {
        if (list.Count == 0)
        {
            panel.left.interactable = false;
            panel.right.interactable = false;
        }
        else if (list.Count == 1)
        {
            panel.left.interactable = false;
            panel.right.interactable = false;
        }
        else if (index == 0)
        {
            panel.left.interactable = false;
            panel.right.interactable = true;
        }
        else if (index > (list.Count - 2))
        {
            panel.right.interactable = false;
            panel.left.interactable = true;
        }
        else
        {
            panel.left.interactable = true;
            panel.right.interactable = true;
        }
    }
    /// <summary>
    /// Refills the shared buffer with the default ids and the reward ids of each claimed
    /// collection. It returns a new list of those containing "wear"; duplicates do no harm, because
    /// callers only search it.
    /// </summary>
    List<string> GetAllClothes()
    {
        rewardID.Clear();

        // Default clothes
        rewardID.Add("empty_headwear");
        rewardID.Add("items_clothingtorso_tshirt_outerwear");
        rewardID.Add("items_clothingbottom_jeans_underwear");
        rewardID.Add("items_shoes_gumshoes_shoeswear");

        rewardID.Add("empty_shoeswear");
        rewardID.Add("empty_outerwear");
        rewardID.Add("empty_underwear");

        foreach (string id in MainRoot.Instance.mainModel.collectionClaimed)
        {
            Collection collection = ServiceXml.Instance.GetCollectionById(id);
            rewardID.AddRange(collection.rewardId);
        }
        List<string> result = rewardID.FindAll(x => x.Contains("wear"));
        return result;
    }
}

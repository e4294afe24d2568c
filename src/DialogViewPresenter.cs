/*
 * Runs an in-game conversation view. It picks a dialogue id from XML-backed lists based on the
 * current love level, the cooldown and the break-up state, then starts it in the VIDE runtime and
 * shows each node as a speech cloud that types out letter by letter. Node changes arrive through
 * VIDE_Data.OnNodeChange: NPC lines become clouds, and player nodes fill the option buttons.
 * Clicking an option changes the love meter, saves it to the main model and posts a cloud. Broker
 * messages and a tap handler open and close the view, a one-second timer shows the remaining
 * cooldown, and the fields cloud, history, nodeId, isEnd and talking carry state between these
 * steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using DG.Tweening;
using Lean.Touch;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using TMPro;

    public class DialogViewPresenter : MonoBehaviour
    {
		/// <summary>
		/// Parent transform for every instantiated speech cloud.
		/// </summary>
		public RectTransform panel;
		/// <summary>
		/// fillImage is tinted when the bar changes; heartImage swaps sprite and width by love
		/// band.
		/// </summary>
		public Image fillImage,heartImage;
		public Sprite heartImageLow,heartImageMedium,heartImageHigh;
		/// <summary>
		/// Holds the love value divided by 100, so it stays between 0 and 1.
		/// </summary>
		public Slider dialogueBar;
		public RectTransform rectDialogue;
		public Text txtDialogue;

        public RectTransform scrollContent;
		public GameObject dialogueOption;
		public Sprite optionOFF;
		public Sprite optionON;

        /// <summary>
        /// -1 means no conversation is in progress, and StartDialogue only begins a new one in that
        /// state. EndDialogue stores the current node id here when the view closes early, so a
        /// later StartDialogue leaves the running conversation as it is.
        /// </summary>
        private int nodeId = -1;
        private VIDE_Assign dialogue;
        public Transform player,options;
        public GameObject girl;
        
        /// <summary>
        /// Love value of the current girl, kept between 0 and 100. It is recreated from lovelevel
        /// or lovelevel2 in FocusCamera and InstantiateDialogOptionBoxes.
        /// </summary>
        private ReactiveProperty<float> loveMeter;
        /// <summary>
        /// Mirrors loveMeter through ChangeGirlAnimation; reaching exactly 100 or 0 fires an
        /// animator trigger in Start.
        /// </summary>
        private ReactiveProperty<float> loveAnimation;
        private string dialogueId;
        /// <summary>
        /// Option buttons built from the children of options. An index counts from the last child:
        /// with three children, child 0 gets index 2, and index 2 doubles as the End button.
        /// </summary>
        private List<DialogOption> listOptions;
        /// <summary>
        /// Subscriptions that live from OnEnable until OnDisable.
        /// </summary>
        private CompositeDisposable disposables;
        
        [SerializeField]
        private TextMeshProUGUI cooldownTimer;
        [SerializeField]
        private GameObject btnBreakUp;

        [Header("Sprites for breakUp button")]
        [SerializeField]
        private Sprite srtGirlfriend1;
        [SerializeField]
        private Sprite srtGirlfriend2;
        
        /// <summary>
        /// True when the dialogue was chosen inside the cooldown window. Only non-default dialogues
        /// save node ids, restart the cooldown and grant quest and achievement progress.
        /// </summary>
        private bool isCurrentDeafault = true;
        /// <summary>
        /// Heart bands: below 30 is low and above 70 is high. SetDialogue needs more than 30 for
        /// medium, so exactly 30 shows the medium heart but selects low dialogues.
        /// </summary>
        private const int LOVE_METER_LOW = 30;
        private const int LOVE_METER_MEDIUM = 70;
        
        private const float totalLoveMeter = 100f;
        private const long dialogueRangeInHours = 18;
        [SerializeField]
        private int cooldown = 20;
        private long timeToNextDialogue;
        /// <summary>
        /// True while a cloud's text is being typed; OnTap ignores taps during that time.
        /// </summary>
        private bool talking;
        /// <summary>
        /// Set when a node's extra data is "breakUp" and consumed by the next End click.
        /// </summary>
        private bool breakUp;

        /// <summary>
        /// Older clouds that were pushed upward; they are destroyed on refresh or full end.
        /// </summary>
        private List<DialogOption> history = new List<DialogOption>();
        /// <summary>
        /// Every cloud of the current conversation, including the newest. While it is empty, the
        /// love-meter subscription skips all visual updates.
        /// </summary>
        private List<DialogOption> girlPlayerClouds;

        /// <summary>
        /// Holds the one-second cooldown tick so a restart can dispose the previous tick first.
        /// </summary>
        private CompositeDisposable timerDisposable;

        [Header("Dialogue")]
        [Tooltip("Delay dialog end")]
        [Range(0f, 5f)]
        [SerializeField]
        private int dialogDelay;

        private void OnEnable()
        {
            girlPlayerClouds = new List<DialogOption>();
            dialogue = ServiceVIDE.Instance.assign;
            disposables = new CompositeDisposable();
            StartCoroutine(InstantiateDialogOptionBoxes());
            VIDE_Data.OnNodeChange += OnNodeChange;
            VIDE_Data.OnEnd += EndDialogue;
            // Message 1020 opens the view through FocusCamera.
            MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == 1020).Subscribe(msg =>
            {
                FocusCamera();
            }).AddTo(disposables);

            // Message 1081 closes the view without a full teardown, because dialogueIsEnd stays
            // false.
            MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == 1081).Subscribe(msg =>
            {
                EndDialogue();
            }).AddTo(disposables);
            
            TestStartTimer();
        }

        private void Start()
        {
            btnBreakUp.GetComponent<Button>().OnClickAsObservable().Subscribe(_ =>
            {
                StartCoroutine(WaitAndDeact(btnBreakUp));
                MainRoot.Instance.mainModel.isBreakUpBtnAvailable = false;
                MainRoot.Instance.mainModel.isReadyForBreakUp = true;
                RefreshDialogue();
                StartDialogue();
            }).AddTo(this);

            // Seeded from lovelevel. ObserveEveryValueChanged polls each frame and emits its first
            // value at once, so a stored 0 or 100 fires its trigger right away.
            loveAnimation = new ReactiveProperty<float>(MainRoot.Instance.mainModel.lovelevel);
            loveAnimation.ObserveEveryValueChanged(x => x.Value).Subscribe(x =>
            {
                if(girl != null)
                {
                    if(x == totalLoveMeter)
                    {
                        girl.GetComponent<Animator>().SetTrigger("LoveAnimationHigh");
                    }
                    if(x == 0)
                    {
                        girl.GetComponent<Animator>().SetTrigger("LoveAnimationLow");
                    }
                }
                
            }).AddTo(this);
        }

        IEnumerator WaitAndDeact(GameObject _gObject)
        {
            yield return new WaitForSeconds(0.2f);
            _gObject.SetActive(false);
        }
        
        private void TestStartTimer()
        {
            // Without a label there is nothing to show, and no tick is started.
            if(cooldownTimer == null)
            {
                return;
            }
            long timeFromPrev = 0;
            // Disposing the previous tick first keeps two timers from writing the label.
            if(timerDisposable != null)
            {
                timerDisposable.Dispose();
            }
            timerDisposable = new CompositeDisposable();
            timeFromPrev = DateTime.Now.Ticks - MainRoot.Instance.mainModel.timeFromLastDialogue;
            if(timeFromPrev >= TimeSpan.FromMinutes(cooldown).Ticks)
            {
                cooldownTimer.SetText(string.Empty);
            }
            else
            {
                long timePassed = TimeSpan.FromMinutes(cooldown).Ticks - timeFromPrev;
                int min = TimeSpan.FromTicks(timePassed).Minutes;
                long sec = (TimeSpan.FromTicks(timePassed).Seconds)%60;
                cooldownTimer.SetText(string.Format("{0:00}:{1:00}",min,sec));

                // Timer(1 s) fires once, and RepeatSafe resubscribes it, which gives one
                // recalculation per second until the cooldown passes.
                Observable.Timer(TimeSpan.FromSeconds(1)).RepeatSafe().Subscribe( _ =>
                {
                    timeFromPrev = DateTime.Now.Ticks - MainRoot.Instance.mainModel.timeFromLastDialogue;
                    if(timeFromPrev >= TimeSpan.FromMinutes(cooldown).Ticks)
                    {
                        cooldownTimer.SetText(string.Empty);
                        timerDisposable.Dispose();
                    }
                    else
                    {
                        long timePassed = TimeSpan.FromMinutes(cooldown).Ticks - timeFromPrev;
                        int min = TimeSpan.FromTicks(timePassed).Minutes;
                        long sec = (TimeSpan.FromTicks(timePassed).Seconds)%60;
                        cooldownTimer.SetText(string.Format("{0:00}:{1:00}",min,sec));
                    }
                    
                }).AddTo(timerDisposable);

            }
        }
        private bool CheckIfDefault()
        {
            long timeFromPrev = DateTime.Now.Ticks - MainRoot.Instance.mainModel.timeFromLastDialogue;
            if(timeFromPrev >= TimeSpan.FromMinutes(cooldown).Ticks)
            {                
                return false;
            }
            else
            {
                return true;
            }
        }


        private void OnDisable()
        {
            disposables.Dispose();
            if(timerDisposable != null)
            {
                timerDisposable.Dispose();
            }
            VIDE_Data.EndDialogue();

            VIDE_Data.OnNodeChange -= OnNodeChange;
            VIDE_Data.OnEnd -= EndDialogue;
        }
        
        private void RefreshDialogue()
        {
            nodeId = -1;
            isEnd = false;            

            foreach(DialogOption dialogCloud in history)
            {
                Destroy(dialogCloud.it);
            }
            if(cloud != null)
            {
                Destroy(cloud.it);
            }
            cloud = null;
            foreach (DialogOption optionUi in listOptions)
            {
                optionUi.it.SetActive(false);
            }
            history.Clear();
            girlPlayerClouds.Clear();
            VIDE_Data.EndDialogue();

            ServiceShareData.OnFingerTap -= OnTap;
        }

        void FocusCamera()
        {
            if(MainRoot.Instance.mainModel.isReadyForBreakUp)
            {
                RefreshDialogue();
                MessageBroker.Default.Publish(MessageBase.Create(this, 1087, (object)false));
            }
            // The break-up button shows the other girlfriend's sprite: girlfriend1 gets
            // srtGirlfriend2, and the reverse.
            btnBreakUp.SetActive(MainRoot.Instance.mainModel.isBreakUpBtnAvailable);
            if(MainRoot.Instance.mainModel.isBreakUpBtnAvailable)
            {
                var girlName = MainRoot.Instance.mainModel.saveReward.Find(x => x.GetName.StartsWith("girlfriend"));
                if(girlName.GetName.Equals("girlfriend1"))
                {
                    btnBreakUp.GetComponent<Image>().sprite = srtGirlfriend2;                   
                }
                else if(girlName.GetName.Equals("girlfriend2"))
                {
                    btnBreakUp.GetComponent<Image>().sprite = srtGirlfriend1;
                    
                }
            }
            
            girl = FindObjectOfType<BabeBehaviour>().gameObject;
            if(girl.name.StartsWith("girlfriend1"))
            {
                // If the name matches neither prefix, loveMeter keeps its earlier instance.
                loveMeter = new ReactiveProperty<float>(MainRoot.Instance.mainModel.lovelevel);
                
            }
            else if(girl.name.StartsWith("girlfriend2"))
            {
                loveMeter = new ReactiveProperty<float>(MainRoot.Instance.mainModel.lovelevel2);             
                
            }
            // The sprite and width follow the love band while the height is kept. For example, a
            // value of 70 is not above 70, so it gets the medium heart at width 110.
            if(loveMeter.Value > LOVE_METER_MEDIUM){
                heartImage.sprite = heartImageHigh;
                heartImage.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(165,heartImage.gameObject.GetComponent<RectTransform>().sizeDelta.y);
            }
            else if(loveMeter.Value < LOVE_METER_LOW){
                heartImage.sprite = heartImageLow;
                heartImage.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(117,heartImage.gameObject.GetComponent<RectTransform>().sizeDelta.y);
            }
            else{
                heartImage.sprite = heartImageMedium;
                heartImage.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(110,heartImage.gameObject.GetComponent<RectTransform>().sizeDelta.y);
            }

            // For example, love 45 fills the bar to 0.45.
            float fillAmount = loveMeter.Value / totalLoveMeter;
            dialogueBar.value = fillAmount;


            // On every love change while clouds are on screen, the heart is refreshed and the fill
            // briefly takes one colour on a rise or another on a fall before settling on a third.
            // The bar tweens to the new value over 0.3 s, the heart pulses to 1.2x and back, and
            // the animator receives the value.
            loveMeter.ObserveEveryValueChanged(x => x.Value).Subscribe(x =>
            {
                if(!girlPlayerClouds.Any()) return;
				if(loveMeter.Value > LOVE_METER_MEDIUM){
                    heartImage.sprite = heartImageHigh;
                    heartImage.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(165,heartImage.gameObject.GetComponent<RectTransform>().sizeDelta.y);
                }
                else if(loveMeter.Value < LOVE_METER_LOW){
                    heartImage.sprite = heartImageLow;
                    heartImage.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(117,heartImage.gameObject.GetComponent<RectTransform>().sizeDelta.y);
                }
                else{
                    heartImage.sprite = heartImageMedium;
                    heartImage.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(110,heartImage.gameObject.GetComponent<RectTransform>().sizeDelta.y);
                }
                fillAmount = x / totalLoveMeter;
				Sequence sequence = DOTween.Sequence();
				// The comparison runs before DOValue starts, so dialogueBar.value still holds the
				// old fill.
				if(fillAmount > dialogueBar.value)
				{
					sequence.Append(fillImage.DOColor(new Color32(217,249,80,255),0.14f).SetEase(Ease.OutCubic));
				}
				else if (fillAmount < dialogueBar.value)
				{
					sequence.Append(fillImage.DOColor(new Color32(120,183,9,255),0.14f).SetEase(Ease.OutCubic));
				}
				sequence.Append(fillImage.DOColor(new Color32(161,231,38,255),0.16f).SetEase(Ease.InCubic));
				sequence.Play();
				dialogueBar.DOValue(fillAmount,0.3f);


                Sequence _sequence = DOTween.Sequence();
                _sequence.Append(heartImage.transform.DOScale(1.2f * Vector3.one,0.14f).SetEase(Ease.OutCubic));
                _sequence.Append(heartImage.transform.DOScale(Vector3.one,0.16f).SetEase(Ease.InCubic));
                _sequence.Play();

                ChangeGirlAnimation();
            }).AddTo(disposables);

            // Clouds sit on the side of their speaker. When the player is right of the girl,
            // player clouds move to the girl prefab's x and their child 1 is turned 180° on Y, and
            // girl clouds are mirrored the same way.
            foreach(DialogOption _opt in girlPlayerClouds)
            {
                if(_opt.type.Equals("player")){
                    if(player.position.x > girl.transform.position.x){
                        _opt.transform.DOAnchorPosX(girlCloudPrefab.transform.localPosition.x,0.3f);
                        _opt.transform.GetChild(1).DORotate(new Vector3(0,180,0),0);
                    }
                    else{
                        _opt.transform.DOAnchorPosX(playerCloudPrefab.transform.localPosition.x,0.3f);
                        _opt.transform.GetChild(1).DORotate(new Vector3(0,0,0),0);
                    }
                }
                else if(_opt.type.Equals("girl")){
                    if(player.position.x > girl.transform.position.x){
                        _opt.transform.DOAnchorPosX(playerCloudPrefab.transform.localPosition.x,0.3f);
                        _opt.transform.GetChild(1).DORotate(new Vector3(0,180,0),0);
                    }
                    else{
                        _opt.transform.DOAnchorPosX(girlCloudPrefab.transform.localPosition.x,0.3f);
                        _opt.transform.GetChild(1).DORotate(new Vector3(0,0,0),0);
                    }
                }
            }

            ChangeGirlAnimation();
            // The camera target is the midpoint between the player and the girl, raised 4.3 and
            // moved 7 forward, and StartDialogue is passed as the callback in CameraData.
            MessageBroker.Default.Publish(MessageBase.Create(this,1023,(object)new CameraData("CMDialogues", StartDialogue, (player.position + girl.transform.position) / 2  + Vector3.forward * 7 + Vector3.up *4.3f )));
		}

		private void StartDialogue()
        {
            ServiceShareData.OnFingerTap += OnTap;
            dialogueIsEnd = false;
            if (nodeId == -1)
            {
                bool isDefault = CheckIfDefault();
                SetDialogue(isDefault);
                if(isDefault)
                {
                    // A default dialogue means the cooldown is still running, so the countdown
                    // label is refreshed.
                    TestStartTimer();
                }
                dialogue.assignedDialogue = dialogueId;
                txtDialogue.text = string.Empty;
                VIDE_Data.BeginDialogue(dialogue);
            }          
        }

        private void OnTap(LeanFinger finger = null)
        {
            if(!finger.IsOverGui && !talking)
            {
                EndDialogue();
            }
        }

        private void EndDialogue(VIDE_Data.NodeData data = null)
        {
            if(ServiceShareData.roomState == RoomState.dialogues)
            {
                nodeId = dialogueIsEnd ? -1 : VIDE_Data.nodeData.nodeID;
                if (nodeId == -1)
                {
                    foreach (var model in history)
                    {
                        Destroy(model.it);
                    }
					if(cloud != null){
                    	Destroy(cloud.it);
					}
					cloud = null;
                    history.Clear();
                    girlPlayerClouds.Clear();

                    VIDE_Data.EndDialogue();

                    MainRoot.Instance.mainModel.finishedDialoguesCount++;

                    ServiceGameAnalytics.Instance.LogGirlfriendFinishedDialogues(MainRoot.Instance.mainModel.finishedDialoguesCount);
                    ServiceFirebaseAnalytics.Instance.LogGirlfriendFinishedDialogues(MainRoot.Instance.mainModel.finishedDialoguesCount);

                    // An interstitial is requested only when GetAdsRate returns more than zero.
                    if (ServiceFirebaseAnalytics.Instance.GetAdsRate() > 0)
                    {
                        ServiceGoogleMobileAds.Instance.CallShowInterstitial();
                    }

                }
                MessageBroker.Default.Publish(MessageBase.Create(this,1005,null));

                ServiceShareData.OnFingerTap -= OnTap;
            }
        }
        

        private void SetDialogue(bool isDefault)
        {
            isCurrentDeafault = isDefault;
            string intentionCost = "low";
            if(loveMeter.Value > LOVE_METER_MEDIUM)
            {
                intentionCost = "high";
            }
            else if(loveMeter.Value > LOVE_METER_LOW)
            {intentionCost = "medium";}
            
            string girlName = null;
            if(girl != null)
            {
                if (girl.name.StartsWith("girlfriend1")) {
                    girlName = "babe1";
                }
                else if (girl.name.StartsWith("girlfriend2")) {
                    girlName = "babe2";
                }
            }
            else
            {
                // Without a girl, dialogueId keeps its previous value.
                return;
            }

            if(MainRoot.Instance.mainModel.isReadyForBreakUp)
            {
                dialogueId = ServiceXml.Instance.GetBreakUpDialogue(girlName).id;
                return;
            }

            List<Dialogue> dialoguesFormXml = ServiceXml.Instance.GetDialog(intentionCost, isDefault, girlName);

            Queue<string> completedDialogues = null;
            if(isDefault)
            {
                // Recently used ids are queued per key, for example "babe1_medium_default".
                completedDialogues = MainRoot.Instance.mainModel.completedDialogues[girlName + "_" + intentionCost + "_default"];
            }
            else
            {
                completedDialogues = MainRoot.Instance.mainModel.completedDialogues[girlName + "_" + intentionCost + "_notdefault"];
            }

            List<Dialogue> dialogues = new List<Dialogue>();
            foreach(Dialogue item in dialoguesFormXml)
            {
                if(!completedDialogues.Contains(item.id))
                {
                    dialogues.Add(item);
                }
            }

            // The queue is emptied when every dialogue in the list has been used.
            if(dialogues.Count == 0)
            {
                completedDialogues.Clear();
            }

            // For example, with 4 dialogues and 3 queued, the last one is picked and queued,
            // making 4 ≥ 4, so the oldest is dequeued. The least recently used dialogue becomes
            // available again.
            dialogueId = dialogues[Random.Range(0, dialogues.Count)].id;
            completedDialogues.Enqueue(dialogueId);
            if(completedDialogues.Count >= dialoguesFormXml.Count)
                completedDialogues.Dequeue();

        }

        private void OnNodeChange(VIDE_Data.NodeData data)
        {
            if(!isCurrentDeafault)
            {
                MainRoot.Instance.mainModel.dialogueID = data.nodeID;
            }
            if(!data.currentIsPlayer)
            {
                BubbleUp(data.currentIsPlayer, data.npcComment[data.npcCommentIndex] );
                return;
            }
            
            UpdateOptions();
        }
        
        private void BubbleUp(bool isPlayer, string text)
		{
            float shift = 5f;
            if(cloud != null){
                history.Add(cloud);
                // Each cloud starts with a shift of 5, which shrinks by 0.3x per push: 5, then
                // 1.5, then 0.45.
                cloud.shifting = shift;
                cloud.transform.GetChild(1).gameObject.SetActive(false);
                foreach(var memoryCloud in history){
                    Sequence sequence = DOTween.Sequence();
                    sequence.Join(memoryCloud.transform.DOAnchorPosY(memoryCloud.shifting + (memoryCloud.transform.rect.height*memoryCloud.transform.localScale.y + memoryCloud.transform.localPosition.y) + 30 , 0.3f))
                    .Join(memoryCloud.transform.DOScale(memoryCloud.transform.localScale,0.3f))
                    .Join(memoryCloud.image.DOFade(Mathf.Clamp01(memoryCloud.transparency), 0.3f))
                    .Join(memoryCloud.words.DOFade(Mathf.Clamp01(memoryCloud.transparency), 0.3f))
                    .OnComplete(()=>{
                        memoryCloud.shifting *=0.3f;
                        // Transparency drops by one per push, so a cloud stays opaque on its first
                        // push and fades to 0 on the second.
                        --memoryCloud.transparency;
                        })
                    .SetEase(Ease.Flash);
                }
            }            

			GameObject cloudCopy = null;
			string cloudCopyType = string.Empty;
			if(isPlayer){
				cloudCopy = playerCloudPrefab;
				cloudCopyType = "player";
			}
			else{
				cloudCopy = girlCloudPrefab;
				cloudCopyType = "girl";
			}
			
			GameObject child = null;
			if(cloudCopyType.Equals("player")){
				// When the player stands right of the girl, the sides swap and the tail child is
				// mirrored.
				if(player.position.x > girl.transform.position.x){
					child = Instantiate(cloudCopy, girlCloudPrefab.transform.position, cloudCopy.transform.rotation, panel);
					child.transform.GetChild(1).DORotate(new Vector3(0,180,0),0);
				}
				else{
					child = Instantiate(cloudCopy, playerCloudPrefab.transform.position, cloudCopy.transform.rotation, panel);
				}
			}
			else if(cloudCopyType.Equals("girl")){
				if(player.position.x > girl.transform.position.x){
					child = Instantiate(cloudCopy,  playerCloudPrefab.transform.position, cloudCopy.transform.rotation, panel);
					child.transform.GetChild(1).DORotate(new Vector3(0,180,0),0);
				}
				else{
					child = Instantiate(cloudCopy, girlCloudPrefab.transform.position, cloudCopy.transform.rotation, panel);
				}				
			}
			
			// Index 0 is unused for clouds; the type string drives the side logic in FocusCamera.
			cloud = new DialogOption(child, 0, cloudCopyType);
            girlPlayerClouds.Add(cloud);
			cloud.it.SetActive(true);
			// Starts at zero scale and grows back to the prefab scale over 0.5 s.
			Vector3 cloudSize = cloud.transform.localScale;
			cloud.transform.localScale = Vector3.zero;
			cloud.transform.DOScale(cloudSize,0.5f).SetEase(Ease.Linear);
			StartCoroutine(WriteTextInRuntime(cloud.words, text, 0.05f));
		}

        /// <summary>
        /// Newest cloud, or null when no conversation is shown.
        /// </summary>
        private DialogOption cloud;

        private IEnumerator WriteTextInRuntime(Text box, string text, float delay, bool tapEffect = true)
        {
            var runtimeText = string.Empty;
            yield return new WaitForSeconds(0.5f);
            talking = true;
            if (tapEffect)
            {
                var lineCount = 1;
                for (var i = 1; i <= text.Length; i++)
                {
                    runtimeText = text.Substring(0, i);
                    if (box == null)
                    {
                        yield break;
                    }
                    box.text = runtimeText;
                    yield return null;
                    // Comparing with the stored count grows the cloud once per added line.
                    if (box.cachedTextGenerator.lineCount > lineCount)
                    {
                        lineCount = box.cachedTextGenerator.lineCount;
                        IncreaseCloud(box);
                    }
                    yield return new WaitForSeconds(delay);
                }
            }

            box.text = text;
			
			yield return new WaitForSeconds(0.5f);
			if(VIDE_Data.nodeData != null)
			{
				// The node extra data "end", "notBreakUp" or "breakUp" turns the option with index
				// 2 into the End button and sets isEnd.
				if(VIDE_Data.nodeData.extraData == "end")
				{
					isEnd = true;
					listOptions[2].it.SetActive(true);
					listOptions[2].words.text = "End";
				}
                else if(VIDE_Data.nodeData.extraData == "notBreakUp")
				{
					isEnd = true;
					listOptions[2].it.SetActive(true);
					listOptions[2].words.text = "End";
                    // Declining the break-up restores the break-up button.
                    MainRoot.Instance.mainModel.isReadyForBreakUp = false;
                    MainRoot.Instance.mainModel.isBreakUpBtnAvailable = true;
				}
                else if(VIDE_Data.nodeData.extraData == "breakUp")
				{
					isEnd = true;
					listOptions[2].it.SetActive(true);
					listOptions[2].words.text = "End";
                    breakUp = true;
				}
				else
				{
					// Any other node advances automatically once the text is shown.
					VIDE_Data.Next();
					
				}
			}
			talking = false;
			
        }
		private void IncreaseCloud(Text cloudText)
		{
			RectTransform rectCloud = cloudText.transform.parent.GetComponent<RectTransform>();
			rectCloud.DOLocalMoveY(rectCloud.localPosition.y - 25,0.3f);
			rectCloud.DOSizeDelta(new Vector2(rectCloud.sizeDelta.x, rectCloud.sizeDelta.y + 50),0.3f);			
		}

        private IEnumerator EndDialogDelay()
        {
            yield return new WaitForSeconds(dialogDelay);
            EndDialogue();
        }
        private void UpdateOptions()
        {
            var optionTexts = VIDE_Data.nodeData.playerComments;
            foreach (var optionUi in listOptions)
            {
                optionUi.it.SetActive(optionUi.index < optionTexts.Length);
                if (optionUi.it.activeSelf)
                {
                    optionUi.words.text = optionTexts[optionUi.index];
                }
            }
        }

        private void ShowOptions(float duration)
        {
            foreach (var optionUi in listOptions)
            {
                optionUi.image.sprite = optionOFF;
                optionUi.it.SetActive(true);
            }
        }

        private void HideInteractable()
        {
            foreach (var optionUi in listOptions)
            {
                optionUi.button.interactable = false;
            }
        }

        private void ShowInteractable()
        {
            foreach (var optionUi in listOptions)
            {
                optionUi.button.interactable = true;
            }
        }

        private void HideOptions(float duration)
        {
            Observable.Timer(TimeSpan.FromSeconds(0.5)).Subscribe(_ =>
            {
                foreach (var optionUi in listOptions)
                {
                    optionUi.it.SetActive(false);
                }
            });
        }

        /// <summary>
        /// True once the End button is shown; the next option click ends the conversation instead
        /// of answering.
        /// </summary>
        private bool isEnd;
        /// <summary>
        /// Set only by the End click so that EndDialogue does a full teardown.
        /// </summary>
        private bool dialogueIsEnd;
        public GameObject playerCloudPrefab, girlCloudPrefab;
        private int playerCommentIndex;

        private IEnumerator InstantiateDialogOptionBoxes()
        {
            listOptions = new List<DialogOption>();
            for (var i = 0; i < options.childCount; i++)
            {
                var optionInfo = new DialogOption(options.GetChild(i).gameObject, options.childCount - i - 1, "option");
                optionInfo.button.OnClickAsObservable().Subscribe(_ =>
                {
                    HideInteractable();
                    // Before the End button appears, a click answers the node. After that, the
                    // same click ends the conversation.
                    if (!isEnd)
                    {
                        var data = VIDE_Data.nodeData;
                        playerCommentIndex = optionInfo.index;
                        // Non-empty extra data is read as an integer love change, and its sign
                        // picks the sound.
                        var extraData = data.playerCommentExtraData[optionInfo.index];
                        if(extraData != null && extraData != string.Empty)
                        {
                            var intention = int.Parse(extraData);
                            if (intention > 0)
                            {
                                AkSoundEngine.PostEvent("GirlHappy", this.gameObject);
                            }
                            else if(intention < 0)
                            {
                                AkSoundEngine.PostEvent("GirlSad", this.gameObject);
                            }
                            else{
                                AkSoundEngine.PostEvent("ButtonUI", this.gameObject);

                            }

                            // For example, love 95 with an option worth +10 is clamped to 100.
                            loveMeter.Value = Mathf.Clamp(loveMeter.Value + intention, 0, totalLoveMeter);
                            if(girl.name.StartsWith("girlfriend1"))
                            {
                                MainRoot.Instance.mainModel.lovelevel = (int)loveMeter.Value;

                            }
                            else if(girl.name.StartsWith("girlfriend2"))
                            {
                                MainRoot.Instance.mainModel.lovelevel2 = (int)loveMeter.Value;

                            }
                        }
                        

                        // selectedOption tells VIDE which branch to follow. The chosen text is
                        // posted as a cloud, the options hide after 0.5 s, and the sprites and
                        // interactability come back after 1 s.
                        data.selectedOption = optionInfo.index;
                        optionInfo.image.sprite = optionON;

                        BubbleUp(data.currentIsPlayer, data.playerComments[playerCommentIndex]);

                        HideOptions(0.3f);
                        Invoke("ReturnOldSprite", 1f);
                        Invoke("ShowInteractable",1f);
                    }
                    else
                    {
                        // Only non-default conversations restart the cooldown and grant quest
                        // progress and band achievements.
                        if(!isCurrentDeafault)
                        {
                            MainRoot.Instance.mainModel.timeFromLastDialogue = DateTime.Now.Ticks;
                            QuestManager.Instance.AddQuestValue("girlfriendconversation", 1);

                            if (loveMeter.Value > LOVE_METER_MEDIUM)
                            {
                                ServiceAchievementSystem.Instance.UpdateAchievement("achbestgirlconversation");
                            }
                            if (loveMeter.Value < LOVE_METER_LOW)
                            {
                                ServiceAchievementSystem.Instance.UpdateAchievement("achworstgirlconversation");
                            }
                        }
                        
                        AkSoundEngine.PostEvent("ButtonUI", this.gameObject);

                        // dialogueIsEnd is set before EndDialogue so it does a full teardown
                        // instead of saving the node.
                        dialogueIsEnd = true;
                        EndDialogue();
                        listOptions[2].it.SetActive(false);
                        listOptions[2].words.text = string.Empty;
                        isEnd = false;
                        Invoke("ReturnOldSprite", 1f);
                        Invoke("ShowInteractable",1f);
                        // A completed break-up publishes message 1088 and clears the flag for the
                        // next conversation.
                        if(breakUp)
                        {
                            MainRoot.Instance.mainModel.isReadyForBreakUp = false;
                            MessageBroker.Default.Publish(MessageBase.Create(this, 1088, null));
                            breakUp = false;
                        }
                    }

                    // Restores the clicked button after 1.5 s.
                    StartCoroutine(DelayInteractableButton(optionInfo.button, true, 1.5f));
                }).AddTo(disposables);
                listOptions.Add(optionInfo);
            }

            // loveMeter reads MainRoot's model, so the lookup waits until MainRoot exists.
            yield return new WaitWhile(()=> MainRoot.Instance == null);
            BabeBehaviour girlBB = FindObjectOfType<BabeBehaviour>();
            if(girlBB != null)
            {
                girl = girlBB.gameObject;
                if(girl.name.StartsWith("girlfriend1"))
                {
                    loveMeter = new ReactiveProperty<float>(MainRoot.Instance.mainModel.lovelevel);
                    
                }
                else if(girl.name.StartsWith("girlfriend2"))
                {
                    loveMeter = new ReactiveProperty<float>(MainRoot.Instance.mainModel.lovelevel2);             
                    
                }
            }
        }
        private class DialogOption
        {
            public GameObject it;
            public int index;
            public Button button;
            public Image image;
            public RectTransform transform;
            public float shifting;
            public Text words;
            public string type;
            public float transparency = 1f;

            public DialogOption(GameObject ui, int index, string _type)
            {
                it = ui;
                transform = it.GetComponent<RectTransform>();
                image = it.GetComponent<Image>();
                words = it.GetComponentInChildren<Text>();
                button = it.GetComponent<Button>();
                this.index = index;
                type = _type;
            }
        }
        private void ChangeGirlAnimation()
        {
            if(girl != null)
            {
                Animator _anim = girl.GetComponent<Animator>();
                _anim.SetFloat("DialogBar",loveMeter.Value);
                loveAnimation.Value = loveMeter.Value;
            }
        }

        private void ReturnOldSprite()
        {
            for (var i = 0; i < options.childCount; i++)
            {
                var optionInfo = new DialogOption(options.GetChild(i).gameObject, options.childCount - i - 1,"option");
                optionInfo.image.sprite = optionOFF;
            }            
        }

        private IEnumerator DelayInteractableButton(Button button, bool isFlag, float delay)
        {
            yield return new WaitForSeconds(delay);
            button.interactable = isFlag;
        }


    }

/*
 * Keeps one persistent controller that loads the three saved game models, signs the player in, and
 * serves as the shared entry point for scene changes, saving, experience and currency. Awake keeps
 * the first instance alive across scene loads, and later copies destroy themselves. Start then
 * registers ServiceXml, loads or defaults each model, applies the inspector debug flags, and
 * starts the coroutines that sign in and raise canStart. Other code reaches the models through
 * Instance. Progress is saved on scene switches, on pause and on quit, and experience flows
 * through AddExperience into CheckLevel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UniRx;

public class MainRoot : MonoBehaviour {

	public MainModel mainModel;
	public ModelBoxSpawner boxSpawnerModel;
	public ModelUnboxing unboxingModel;

	private string scenePrevious = null;
	private string sceneCurrent = null;
	public static MainRoot Instance { get; private set; }

	/// <summary>
	/// Set to true by TimeOut after ten seconds, by a successful device sign-in in Auth, or by
	/// SaveBoxes, whichever comes first.
	/// </summary>
	public bool canStart = false;
	/// <summary>
	/// The three flags below are read only once, in InitProgress, so changing them after start has
	/// no effect on the loaded models.
	/// </summary>
	public bool disableTutorial = false;
	public bool isClaimedAllItem = false;
	public bool isStorageAllItem = false;
	public bool isMegaDamage = false;
	private bool tutorialIsRunning = false;
	/// <summary>
	/// Counts since the last focus loss; OnApplicationFocus reports both counts and then resets
	/// them to zero.
	/// </summary>
	private int placedRewards = 0;
	private int removedRewards = 0;

	public bool noAdsAvailableShown = false;

	void Awake() {
		if (Instance != null && Instance != this) {
			Destroy(this.gameObject);
		}
		else {
			Instance = this;
			DontDestroyOnLoad(this.gameObject);
		}
	}

	void Start() {
		Init();
	}

	public bool IsTutorialRunning()
	{
		return tutorialIsRunning;
	}

	public void SetTutorialIsRunning(bool t)
	{
		tutorialIsRunning = t;
	}

    private IEnumerator TimeOut()
    {
        // Fallback so start is not held up forever when sign-in fails or takes the Facebook
        // branch, which never sets canStart itself.
        yield return new WaitForSeconds(10);
        canStart = true;
    }

    private IEnumerator Auth()
    {
        yield return new WaitUntil(() => ServiceFacebook.Instance != null);
        yield return new WaitUntil(() => ServiceGameSparks.Instance != null);
        // Waits in this order because the calls below need both service instances to exist and
        // GameSparks to be reachable.
        yield return new WaitUntil(() => ServiceGameSparks.Instance.GSAvailiable() == true);
        if (ServiceFacebook.Instance.IsLoggedIn())
        {
            ServiceGameSparks.Instance.ConnectFacebookToGS(ServiceFacebook.Instance.FBToken());
        }
        else
        {
            ServiceGameSparks.ShareData<object> deviceLogin = ServiceGameSparks.Instance.DeviceSignIn();
            // Polls the request every frame until its state leaves unknown; a state other than
            // complite leaves canStart to TimeOut.
            yield return new WaitWhile(() => deviceLogin.state == RequestState.unknown);
            if (deviceLogin.state == RequestState.complite)
            {
                if (deviceLogin.newPlayer)
                {
                    // A new device account first gets the current main model saved to it, and the
                    // player id is stored only when that save completes.
                    SparksIntermedium savePlayer = ServiceGameSparks.Instance.SavePlayer(mainModel);
                    yield return new WaitWhile(() => savePlayer.state == RequestState.unknown);
                    if (savePlayer.state == RequestState.complite)
                    {
                        PlayerPrefs.SetString("SparkUserID", deviceLogin.main.ToString());
                        canStart = true;
                    }
                }
                else
                {
                    canStart = true;
                }
            }
        }
    }

    private void Init() {

		DOTween.Init(true, true, LogBehaviour.ErrorsOnly);

		// Requires an active GameObject named Services holding a ServiceXml; InitProgress and the
		// level code read ServiceXml.Instance, so it is assigned before them.
		GameObject objectService = GameObject.Find("Services");
		ServiceXml serviceXML = objectService.GetComponent<ServiceXml>();
		ServiceXml.Instance = serviceXML;
		InitProgress();
	}

	private void InitProgress() {

		// Each model is read in a try of its own, so one that fails to load or cast leaves the
		// others read; each null model is then rebuilt with defaults below.
		try
		{
			mainModel = (MainModel)ServiceGameSave.Instance.Load("SG_MODEL_MAIN");
		}
		catch (Exception ex)
		{
            Debug.Log(ex.Message);
		}
		try
		{
			boxSpawnerModel = (ModelBoxSpawner)ServiceGameSave.Instance.Load("SG_MODEL_BOX_SPAWNER");
		}
		catch (Exception ex)
		{
            Debug.Log(ex.Message);
		}
		try
		{
			unboxingModel = (ModelUnboxing)ServiceGameSave.Instance.Load("SG_MODEL_UNBOXING");
		}
		catch (Exception ex)
		{
            Debug.Log(ex.Message);						
		}

		// Defaults are filled only after all three loads, and the main model comes first because
		// the box spawner default copies its level.
		if (mainModel == null) {
			mainModel = MainModel.GetDefault();
		}
		mainModel.CheckNull();

		if (boxSpawnerModel == null) {
			boxSpawnerModel = new ModelBoxSpawner ();
			boxSpawnerModel.lastDeliveryLevel = mainModel.level;
			boxSpawnerModel.lastDeliveryTime = 0;
			boxSpawnerModel.boxes = new List<string> ();
			boxSpawnerModel.droneCurrentStep = 0;
			boxSpawnerModel.idleItemsList = new List<string> ();
		}

		if (unboxingModel == null) {
			unboxingModel = ModelUnboxing.SetDefault();
			// A fresh unboxing model starts with no box health and an empty item list.
			unboxingModel.boxHealth.Value = 0.0f;
			unboxingModel.boxItems = new List<string> ();
		}

		if (disableTutorial) {
			// The keys are copied into a separate array first, so each value is written while
			// looping over that array rather than over the live key collection.
			string[] keys = new string[mainModel.tutorialProgress.Keys.Count];
			mainModel.tutorialProgress.Keys.CopyTo(keys, 0);
			foreach (string key in keys)
			{
				mainModel.tutorialProgress[key] = true;
			}
		}

		// Sets level 10 and large currency balances, empties storage, marks every collection as
		// claimed, and adds one default reward placement if none with that name prefix exists yet.
		if (isClaimedAllItem) {
			mainModel.level = 10;
			mainModel.softCurrency = 1000000000;
			mainModel.hardCurrency = 1000000;

			mainModel.collectionStorage = new List<string>();
			foreach (Collection collection in ServiceXml.Instance.GetAllCollections()) {
				if (!mainModel.collectionClaimed.Contains(collection.id)) {
					mainModel.collectionClaimed.Add(collection.id);
				}
			}

			// Instance is this object once Awake has run, so Instance.mainModel is the model
			// loaded above.
			SaveReward save = Instance.mainModel.saveReward.Find(x=>x.GetName.StartsWith("girlfriend2"));
			if(save == null)
			{
				SaveReward reward = new SaveReward("girlfriend2", new Vector3(-3.0f, 0.0f, -3.0f), new Vector3(0.0f, 0.0f, 0.0f), new Vector3(1.0f, 1.0f, 1.0f));

				Instance.mainModel.saveReward.Add(reward);
			}
		}

		// Runs after the claimed-all branch, so when both flags are set the level ends at 29 and
		// the emptied storage is refilled with every collection and item.
		if (isStorageAllItem) {
			mainModel.level = 29;
			foreach (Collection collection in ServiceXml.Instance.GetAllCollections()) {
				if (!mainModel.collectionStorage.Contains(collection.id)) {
					mainModel.collectionStorage.Add(collection.id);
				}
				foreach (Item item in ServiceXml.Instance.GetItemsByCollectionId(collection.id)) {
					if (!mainModel.itemStorage.Contains(item.id)) {
						mainModel.itemStorage.Add (item.id);
					}
				}
			}
		}

		// A save that reached GoToUnboxing but not Quests is replaced with fresh defaults; both
		// keys must exist in tutorialProgress, or the indexer throws.
		if (Instance.mainModel.tutorialProgress["GoToUnboxing"] && !Instance.mainModel.tutorialProgress["Quests"]) {
			Instance.mainModel = MainModel.GetDefault();
			Instance.unboxingModel = ModelUnboxing.SetDefault();
			Instance.boxSpawnerModel = new ModelBoxSpawner();
			Instance.boxSpawnerModel.lastDeliveryTime = 0;
			Instance.boxSpawnerModel.boxes = new List<string>();
			Instance.boxSpawnerModel.droneCurrentStep = 0;
			Instance.boxSpawnerModel.idleItemsList = new List<string>();
		}

		StartCoroutine(Auth());
		StartCoroutine (TimeOut());
        // Quest dates are checked once QuestManager exists, however late it appears.
        StartCoroutine(ifReady(() => QuestManager.Instance, () => { QuestManager.Instance.CheckQuestsDate(); }));

		CheckIfMusicAndSoundsAreActive();
	}

	private void CheckIfMusicAndSoundsAreActive()
	{
		if(!mainModel.musicIsOn)
		{			
			AkSoundEngine.PostEvent("StopMusic", gameObject);
		}

		if(!mainModel.soundEffectsAreOn)
		{
			AkSoundEngine.PostEvent("StopSFX", gameObject);
		}
	}

	/// <summary>
	/// Runs the action one time only, after the supplied getter first returns a non-null instance.
	/// </summary>
	private IEnumerator ifReady(Func<MonoBehaviour> instance,Action _do)
    {
        // The instance is read again every frame, so one set after the coroutine started passes.
        yield return new WaitWhile(() => instance() == null);
        _do.Invoke();
    }

	/// <summary>
	/// Saves the main and unboxing models locally and pushes the main model to GameSparks when it
	/// is available; the box spawner model is saved only through SaveBoxes.
	/// </summary>
	public void SaveProgress() {
		ServiceGameSave.Instance.Save (mainModel, "SG_MODEL_MAIN");
		ServiceGameSave.Instance.Save (unboxingModel, "SG_MODEL_UNBOXING");
        if (ServiceGameSparks.Instance != null && ServiceGameSparks.Instance.GSAvailiable())
        {
            ServiceGameSparks.Instance.SavePlayer(mainModel);
        }
    }

    public void SaveProgressGameSparks()
    {
        if (ServiceGameSparks.Instance != null && ServiceGameSparks.Instance.GSAvailiable())
        {
            ServiceGameSparks.Instance.SavePlayer(mainModel);
        }
    }

    public void SaveBoxes() {
		ServiceGameSave.Instance.Save(boxSpawnerModel, "SG_MODEL_BOX_SPAWNER");
		canStart = true;
	}

	public void SwitchScene(string sceneName) {
		// Does nothing when the scene is already current or the preloader is closing; progress is
		// saved right after the load starts.
		if (sceneCurrent != sceneName && !PreloaderScene.Instance.isClosing()) {

			AkSoundEngine.PostEvent("StopSFXForTransition", gameObject);

			scenePrevious = sceneCurrent;
			sceneCurrent = sceneName;

			CustomSceneManager.LoadScenePreloader (sceneCurrent, false);
			SaveProgress ();
		}
	}

	/// <summary>
	/// Skips the same-scene and closing checks and leaves sceneCurrent unchanged; the true argument
	/// is passed to the preloader.
	/// </summary>
	public void SwitchSceneResetData(string sceneName)
	{
		AkSoundEngine.PostEvent("StopSFXForTransition", gameObject);

		scenePrevious = sceneCurrent;
		CustomSceneManager.LoadScenePreloader(sceneName, true);
	}

	public void SwitchSceneBack() {
		// Only one step of history is kept, so going back twice returns to the scene that was left
		// first.
		if (sceneCurrent != scenePrevious) {
			sceneCurrent = scenePrevious;
			// A null scene is the room the game starts in.
			CustomSceneManager.LoadScenePreloader (GetCurrentSceneName(), false);
		}
	}

	public void ReloadScene() {
		CustomSceneManager.LoadScenePreloader(PreloaderScene.Instance.nameScene, false);
	}

	public long GetLongTime() {
		
		// Milliseconds since the Unix epoch in UTC; for example, 1.5 seconds after the epoch gives
		// 1500.
		long retval = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
		return retval;
	}

  /// <summary>
  /// Returns true when this gain raised the level.
  /// </summary>
  public bool AddExperience(int exp) {
		mainModel.exp += exp;
		QuestManager.Instance.AddQuestValue ("experience", exp);
		ServiceAchievementSystem.Instance.UpdateAchievement ("achexperience", exp);
		return CheckLevel();
	}

	//Add collection ID to saves and xp
	public bool CollectionClaimed(Collection col) {

		//remove claimed collection from storage
		Instance.mainModel.collectionStorage.Remove(col.id);

		List<Item> itemsByCollectionId = ServiceXml.Instance.GetItemsByCollectionId(col.id);

		//remove all storages of current collection
		for (int i = 0; i < itemsByCollectionId.Count; i++)
		{
			if (Instance.mainModel.itemStorage.Contains(itemsByCollectionId[i].id))
			{
				Instance.mainModel.itemStorage.Remove(itemsByCollectionId[i].id);
			}
		}

		//if it is girlfriend
		if (col.id.StartsWith("items_magazines")) {
			// The lookup runs before this collection is inserted below, so isReadyForBreakUp is
			// set only when a collection with this prefix was already claimed earlier.
			var result = Instance.mainModel.collectionClaimed.Find(x => x.StartsWith("items_magazines"));
			if(result != null)
			{
				Instance.mainModel.isReadyForBreakUp = true;
			}

			ServiceAchievementSystem.Instance.UpdateAchievement("achgirlsclaim");

			// Sends the collection's first reward id, so rewardId must hold at least one entry for
			// these collections.
			MessageBroker.Default.Publish(MessageBase.Create(this, 1086, col.rewardId[0]));

			if(col.id == "items_magazines2")
			{
				ServiceFirebaseAnalytics.Instance.LogClaimedSecondGirlfriend (mainModel.level);
				ServiceGameAnalytics.Instance.LogSecondGirlfriendClaimed (mainModel.level);
				Fabric.Crashlytics.Crashlytics.Log ("claimed_second_girlfriend");
			} else {
				ServiceFirebaseAnalytics.Instance.LogClaimedGirlfriend (mainModel.level);
				ServiceGameAnalytics.Instance.LogGirlfriendClaimed (mainModel.level);
				Fabric.Crashlytics.Crashlytics.Log ("claimed_girlfriend");
			}
		}

		// Newest claims go first in the list, and no duplicate check is made.
		Instance.mainModel.collectionClaimed.Insert(0, col.id);
		ServiceAchievementSystem.Instance.UpdateAchievement("achclaimedcollections");

		if (col.id == "items_casino") {			
			ServiceFirebaseAnalytics.Instance.LogClaimedSlots (mainModel.level);
			ServiceGameAnalytics.Instance.LogSlotsClaimed (mainModel.level);
		}
		if (col.id == "items_retrogames") {
			ServiceFirebaseAnalytics.Instance.LogClaimedBubbleUp (mainModel.level);
			ServiceGameAnalytics.Instance.LogBubbleUpClaimed (mainModel.level);
		}

		return Instance.AddExperience(col.exp);
	}

  /// <summary>
  /// Raises at most one level per call. For example, with level 3 needing 100 exp and 250 held, exp
  /// becomes 150, level becomes 4, and the call returns true; the rest waits for the next call. At
  /// the last level, exp is capped at that level's requirement instead.
  /// </summary>
  private bool CheckLevel() {
		Level curLevel = ServiceXml.Instance.GetLevel(mainModel.level);
		if (mainModel.exp >= curLevel.exp) {
			if (mainModel.level < ServiceXml.Instance.GetLevelCount()) {
				mainModel.exp -= curLevel.exp;
				mainModel.level++;
				// Only the new level's collections with rareness common are queued into storage,
				// at the front, unless the claimed-all debug flag is set.
				IEnumerable<string> collectionIds = ServiceXml.Instance.GetCollections(mainModel.level).FindAll(q => q.rareness == "common").Select(q => q.id);
				if (!isClaimedAllItem) {
					mainModel.collectionStorage.InsertRange(0, collectionIds);
				}

				LevelUpLog();
				return true;
			}
			mainModel.exp = curLevel.exp;
			return false;
		}
		return false;
	}

    private void LevelUpLog()
    {
		if (ServiceGameAnalytics.Instance != null)
		{
			ServiceGameAnalytics.Instance.LogClaimedCollections(mainModel.level, mainModel.collectionClaimed.Count);
		}

        // Level-up events go to Firebase and Facebook only above level 1, and level 10 sends one
        // extra event.
        if (ServiceFirebaseAnalytics.Instance != null && mainModel.level > 1)
		{
            ServiceFirebaseAnalytics.Instance.LogLevelUp(mainModel.level);
            ServiceFacebook.Instance.LogLevelUp(mainModel.level);

			if (mainModel.level == 10)
            {
                ServiceFirebaseAnalytics.Instance.LogLevel10();
            }

			ServiceFirebaseAnalytics.Instance.LogClaimedCollections(mainModel.level,mainModel.collectionClaimed.Count);
        }

		Fabric.Crashlytics.Crashlytics.Log ("current_level " + mainModel.level);
	}

  public string GetCurrentSceneName() {
		return sceneCurrent == null ? "Room" : sceneCurrent;
	}

	/// <summary>
	/// Applies the gain and then reports the same amount to analytics, quests and, when present,
	/// achievements.
	/// </summary>
	public void AddSoftCurrencyWithQuestAndAchievementProgress(int _value)
	{
		mainModel.softCurrency += _value;
		ServiceGameAnalytics.Instance.SoftCurrencyIncrement(_value);
		QuestManager.Instance.AddQuestValue("earncurrency", _value);
		if (ServiceAchievementSystem.Instance != null)
		{
			ServiceAchievementSystem.Instance.UpdateAchievement("achearncurrency", _value);
		}
	}

	public void RewardPlaced()
    {
		placedRewards++;
	}

    public void RewardRemoved()
    {
		removedRewards++;
	}

    void OnApplicationQuit() {
		SaveProgress();
	}

	private void OnApplicationPause(bool pauseStatus) {
		if(pauseStatus) {
			SaveProgress();
		}
	}

	public void AddToWerePlaced(string name)
    {
		StartCoroutine(AddToWerePlacedCor(name));
	}
	/// <summary>
	/// Waits until the main model exists, then records the name once; repeated names are ignored.
	/// </summary>
	private IEnumerator AddToWerePlacedCor(string name)
    {
		yield return new WaitWhile(() => Instance.mainModel == null);
		if (!Instance.mainModel.werePlacedRewards.Contains(name))
		{
			Instance.mainModel.werePlacedRewards.Add(name);
		}
	}

	void OnApplicationFocus(bool hasFocus)
	{
		// On focus loss, both analytics services receive the counts gathered since the previous
		// loss, and the counts restart from zero.
		if(!hasFocus)
		{
			ServiceGameAnalytics.Instance.LogPlacedRewards(placedRewards);
			ServiceGameAnalytics.Instance.LogRemovedRewards(removedRewards);			

			ServiceFirebaseAnalytics.Instance.LogPlacedRewards(placedRewards);
			ServiceFirebaseAnalytics.Instance.LogRemovedRewards(removedRewards);			
			removedRewards = 0;
			placedRewards = 0;

			ServiceGameAnalytics.Instance.SessionEnd ();
		}
	}

	private DateTime focusLostDateTime = DateTime.Now;

	private void ProcessPause(bool pause)
	{
		// Keeps the time of the last pause; resuming after more than 30 seconds also resets it to
		// the resume time.
		if (pause)
			focusLostDateTime = DateTime.Now;
		else if ((DateTime.Now - focusLostDateTime).TotalSeconds > 30)
			focusLostDateTime = DateTime.Now;
	}
    

    /// <summary>
    /// Runs from the Inspector context menu and clears stored saves; the models already in memory
    /// stay as they are.
    /// </summary>
    [ContextMenu("RESET DATA (WARNING)")]
    public void ResetData() {

		ServiceGameSave.Instance.Reset();
    }
}

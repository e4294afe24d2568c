/*
 * Holds one player's whole game state as a single serializable object of public fields. The state
 * covers profile, currencies, house and room layout, dialogue and relationship progress, pet
 * stats, quests, collections, recycling containers, outfit and tutorial flags. GetDefault builds a
 * fresh state for a new player by seeding starting values and reading the collection and
 * achievement catalogs from ServiceXml.Instance, so that service must be ready before it is
 * called. CheckNull repairs a loaded state in place by swapping a chosen set of null reference
 * fields, and two levels at zero or below, for values from a newly built default. It leaves all
 * other data untouched.
 */
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class MainModel
{
    public string playerID;
    /// <summary>
    /// Starts true through its initializer for every new instance, including the one GetDefault
    /// returns, and CheckNull never changes it.
    /// </summary>
    public bool isFirstPlay = true;
    public string playerName;
    public int level;
    public int exp;
    public int softCurrency;
    public int hardCurrency;
    public int currentNumberHouse;
	/// <summary>
	/// The default keys houses 1 to 5; CheckNull replaces the dictionary only when it is null, so a
	/// loaded map missing a key is not completed.
	/// </summary>
	public Dictionary<int, int> houseValue;
    /// <summary>
    /// The default keys 1 to 5 with limits rising by 10, from 60 for key 1 to 100 for key 5.
    /// </summary>
    public Dictionary<int, int> custimizeLimitItems;
    public int currentCountItemsRoom;
    /// <summary>
    /// Holds DateTime ticks; being a long it is never null, so CheckNull leaves whatever value was
    /// loaded.
    /// </summary>
    public long timeFromLastDialogue;

    /// <summary>
    /// The default fills twelve keys, one per combination of babe1 or babe2, low, medium or high,
    /// and default or notdefault, each with an empty queue.
    /// </summary>
    public Dictionary<string, Queue<string>> completedDialogues;
    public Dictionary<string, string> currentObjectsOnScene;

    public int dialogueID;
    /// <summary>
    /// Both values start at 50 in the default.
    /// </summary>
    public int lovelevel, lovelevel2;
    public bool isReadyForBreakUp;
    public bool isBreakUpBtnAvailable;

    // DOG Variables
    public int dogLevel;
    /// <summary>
    /// GetDefault assigns none of the dog fields, so they start at 0, and lastDogDate starts null;
    /// CheckNull does not repair them.
    /// </summary>
    public float dogHunger;
    public float dogPleasure;
    public float dogHygiene;
    public int dogExp;
    public string lastDogDate;

    /// <summary>
    /// A new player starts with questsRewardClaimed true and sawNewQuests false.
    /// </summary>
    public bool questsRewardClaimed;
    public bool sawNewQuests;

    public List<string> itemStorage;
    public List<string> collectionStorage;
    public List<string> collectionClaimed;
    public List<Achievement> achievements;
    public List<int> finishedQuests;
    public Dictionary<string, string> selectedRoomRewards;
    public List<Quest> currentQuests;
    /// <summary>
    /// The default holds five placed room items, each given as an id plus three vectors whose last
    /// is always Vector3.one.
    /// </summary>
    public List<SaveReward> saveReward;
    public List<string> werePlacedRewards;

    // LOOK MODEL
	public string headWear= string.Empty;
	public string outerWear= string.Empty;
	public string underWear= string.Empty;
	public string shoesWear= string.Empty;
	public string currentWalls;
	public string currentFloor;
    public string lastLogin;
    public int daysInGame;
    public long lastClaimedQuestDateTime;
	public bool musicIsOn;
	public bool soundEffectsAreOn;
    public int bubbleUpRecord;
    public List<string> unboxingDecor;

    public Dictionary<string, bool> tutorialProgress;
    /// <summary>
    /// CheckNull does not cover this list, so a null loaded here stays null.
    /// </summary>
    public List<string> hardCodedItems;

    /// <summary>
    /// Queue order means items leave in the order they were added.
    /// </summary>
    public Queue<Item> queueRecycle;
    public int greenContainerLevel;
    /// <summary>
    /// Only blueContainer gets a nonzero start (990); yellow and red start at 0.
    /// </summary>
    public int blueContainer;
    public int yellowContainer;
    public int redContainer;
    public string lastRecycleDate;
    public int claimedRecycleRewards;

    public int currencySoftBlueContainer;
    public int currencySoftYellowContainer;
    public int currencySoftRedContainer;
    public int currencyHardBlueContainer;
    public int currencyHardYellowContainer;
    public int currencyHardRedContainer;

    /// <summary>
    /// These counters start at 0 both from their initializers and again inside GetDefault.
    /// </summary>
    public int countReadyRecycleBlue = 0;
    public int countReadyRecycleYellow = 0;
    public int countReadyRecycleRed = 0;

    public string facebookID;
    public List<string> invitedFriends;

    public int criticalChanceLevel;

    public int finishedDialoguesCount = 0;
    public string lastWheelSpinDate;

    /// <summary>
    /// Builds a complete new-player state; each call creates fresh collections, so two results
    /// never share a list or dictionary.
    /// </summary>
    public static MainModel GetDefault()
    {
        var model = new MainModel();
        // Collections left unassigned here would stay null, which is what CheckNull later guards
        // against on loaded data.
        model.queueRecycle = new Queue<Item>();

        model.countReadyRecycleBlue = 0;
        model.countReadyRecycleRed = 0;
        model.countReadyRecycleYellow = 0;

        model.currencyHardBlueContainer = 0;
        model.currencyHardRedContainer = 0;
        model.currencyHardYellowContainer = 0;
        model.currencySoftBlueContainer = 0;
        model.currencySoftRedContainer = 0;
        model.currencyHardYellowContainer = 0;

		model.werePlacedRewards = new List<string> ();

		model.playerName = "Player";
        model.level = 1;
		model.exp = 0;
		// A new player starts at level 1 with 2000 soft and 20 hard currency.
		model.softCurrency = 2000;
		model.hardCurrency = 20;
        model.currentNumberHouse = 0;
		model.houseValue = new Dictionary<int, int>();
        model.custimizeLimitItems = new Dictionary<int, int>();
        // Dictionary.Add throws on a repeated key, so every key in these seeds must stay unique.
        model.custimizeLimitItems.Add(1, 60);
        model.custimizeLimitItems.Add(2, 70);
        model.custimizeLimitItems.Add(3, 80);
        model.custimizeLimitItems.Add(4, 90);
        model.custimizeLimitItems.Add(5, 100);

        model.questsRewardClaimed = true;
        model.sawNewQuests = false;

        model.houseValue.Add(1, 10000);
		model.houseValue.Add(2, 30000);
		model.houseValue.Add(3, 200000);
		model.houseValue.Add(4, 1000000);
        model.houseValue.Add(5, 0);

		model.itemStorage = new List<string> ();
		model.collectionStorage = new List<string> ();
        model.collectionStorage.Add("items_magazines1");
        model.collectionClaimed = new List<string> ();
		model.achievements = new List<Achievement> ();
        model.finishedQuests = new List<int>();
		model.selectedRoomRewards = new Dictionary<string, string>();
		model.currentObjectsOnScene = new Dictionary<string, string> ();
        model.currentQuests = new List<Quest>();

        // Uses the ticks of a fixed past date rather than zero.
        model.timeFromLastDialogue = new System.DateTime(2001, 1, 1).Ticks;

        model.musicIsOn = true;
        model.soundEffectsAreOn = true;

        model.dialogueID = 0;

        model.lastClaimedQuestDateTime = 0L;

        model.completedDialogues = new Dictionary<string, Queue<string>>();
        model.completedDialogues.Add("babe1_low_default", new Queue<string>());
        model.completedDialogues.Add("babe1_medium_default", new Queue<string>());
        model.completedDialogues.Add("babe1_high_default", new Queue<string>());

        model.completedDialogues.Add("babe2_low_default", new Queue<string>());
        model.completedDialogues.Add("babe2_medium_default", new Queue<string>());
        model.completedDialogues.Add("babe2_high_default", new Queue<string>());

        model.completedDialogues.Add("babe1_low_notdefault", new Queue<string>());
        model.completedDialogues.Add("babe1_medium_notdefault", new Queue<string>());
        model.completedDialogues.Add("babe1_high_notdefault", new Queue<string>());

        model.completedDialogues.Add("babe2_low_notdefault", new Queue<string>());
        model.completedDialogues.Add("babe2_medium_notdefault", new Queue<string>());
        model.completedDialogues.Add("babe2_high_notdefault", new Queue<string>());

        // DateTime.ToString() formats with the current culture, so the stored text follows that
        // culture's date layout.
        model.lastLogin = System.DateTime.Now.ToString();

        model.lovelevel = 50;
        model.lovelevel2 = 50;

        model.isReadyForBreakUp = false;
        model.isBreakUpBtnAvailable = false;

        model.bubbleUpRecord = 0;
        model.unboxingDecor = new List<string>();

        model.saveReward = new List<SaveReward>();
        SaveReward re1 = new SaveReward("room_D0_refrigerator", new UnityEngine.Vector3(9.537705f, 2.122198f, -9.942331f), new UnityEngine.Vector3(0,-30,0.000f), UnityEngine.Vector3.one);
        model.saveReward.Add(re1);
        SaveReward re2 = new SaveReward("room_D0_trashbin", new UnityEngine.Vector3(10.32f, 0.63f, -1.1f), new UnityEngine.Vector3(0,36.688f,0.000f), UnityEngine.Vector3.one);
        model.saveReward.Add(re2);
        SaveReward re3 = new SaveReward("room_D0_shelf1", new UnityEngine.Vector3(-11.328f, 2.22f, -9.154f), new UnityEngine.Vector3(0, 60, 0.000f), UnityEngine.Vector3.one);
        model.saveReward.Add(re3);
        SaveReward re4 = new SaveReward("room_D0_shelf2", new UnityEngine.Vector3(-6.78f, 3.9f, -10.86203f), new UnityEngine.Vector3(0, 0, 0.000f), UnityEngine.Vector3.one);
        model.saveReward.Add(re4);
        SaveReward re5 = new SaveReward("room_D0_shelf3", new UnityEngine.Vector3(-6.280397f, 2.22f, -10.86203f), new UnityEngine.Vector3(0, 0, 0.000f), UnityEngine.Vector3.one);
        model.saveReward.Add(re5);
		// Set to 5 to match the five entries just added to saveReward.
		model.currentCountItemsRoom = 5;

		model.headWear = "empty_headwear";
        model.outerWear = "items_clothingtorso_tshirt_outerwear";
        model.underWear = "items_clothingbottom_jeans_underwear";
        model.shoesWear = "items_shoes_gumshoes_shoeswear";

        // Filters catalog 1 by an exact, case-sensitive rareness of "common" and keeps only ids;
        // for entries A (common), B (rare), C (common) this yields [A, C].
        var commonRare = ServiceXml.Instance.GetCollections(1).FindAll(q => q.rareness == "common").Select(q => q.id).ToList();

        // Inserting at index 0 puts the common ids before the seeded "items_magazines1", giving
        // [A, C, items_magazines1] in the example above.
        model.collectionStorage.InsertRange(0, commonRare);
        model.daysInGame = 1;
        model.currentFloor = "floor";
        model.currentWalls = "Wall";

        // Both levels start at 1, the same floor CheckNull enforces for loaded values.
        model.greenContainerLevel = 1;
        model.blueContainer = 990;
        // Stored as culture-formatted text, like lastLogin.
        model.lastRecycleDate = System.DateTime.Now.ToString();

        // Creates one Achievement per catalog entry, in catalog order, with its id and both other
        // arguments zero; an empty catalog leaves the list empty.
        List<AchievementXML> achievements = ServiceXml.Instance.GetAllAchievements();
        for (int i = 0; i < achievements.Count; i++)
        {
            model.achievements.Add(new Achievement(achievements[i].id, 0, 0));
        }

		// FRIENDS
		model.invitedFriends = new List<string>();

		//green
		model.greenContainerLevel = 1;
        model.criticalChanceLevel = 1;

        model.claimedRecycleRewards = 0;

        // Thirteen tutorial steps are registered, all false; the keys are looked up by exact
        // string.
        model.tutorialProgress = new Dictionary<string, bool>();
        model.tutorialProgress.Add("GoToUnboxing", false);
        model.tutorialProgress.Add("UnboxingTutorial", false);
        model.tutorialProgress.Add("Upgrade", false);
        model.tutorialProgress.Add("CollectionClaim", false);
        model.tutorialProgress.Add("CustomizeRoom", false);
        model.tutorialProgress.Add("LongTap", false);
        model.tutorialProgress.Add("Quests", false);
        model.tutorialProgress.Add("RareList", false);
        model.tutorialProgress.Add("CharacterCustomization", false);
        model.tutorialProgress.Add("Recycle", false);
        model.tutorialProgress.Add("Girlfriend", false);
        model.tutorialProgress.Add("LevelUp", false);
        model.tutorialProgress.Add("Slots", false);

        model.hardCodedItems = new List<string>();
        // A List keeps order and repeats, so ids that appear more than once here stay as separate
        // entries.
        model.hardCodedItems.Add("items_balls_baseball");
        model.hardCodedItems.Add("items_paintings1_3");
        model.hardCodedItems.Add("items_furniture1_armchair");
        model.hardCodedItems.Add("items_vegetables_broccoli");
        model.hardCodedItems.Add("items_furniture1_table");
        model.hardCodedItems.Add("items_pirate_hat_headwear");
        model.hardCodedItems.Add("items_spy_shoes_shoeswear");
        model.hardCodedItems.Add("items_southpark_kyle_headwear");
        model.hardCodedItems.Add("items_breakfast_pancakes");
        model.hardCodedItems.Add("items_furniture1_kitchenchair");
        model.hardCodedItems.Add("items_magazines1_2");
        model.hardCodedItems.Add("items_pirate_hook");
        model.hardCodedItems.Add("items_carplates_swag");
        model.hardCodedItems.Add("items_furniture1_kitchentable");
        model.hardCodedItems.Add("items_fastfood1_sandwitch");
        model.hardCodedItems.Add("items_tetris_z");
        model.hardCodedItems.Add("items_balls_basketball");
        model.hardCodedItems.Add("items_fastfood1_sandwitch");
        model.hardCodedItems.Add("items_magazines1_1");
        model.hardCodedItems.Add("items_paintings1_2");
        model.hardCodedItems.Add("items_tetris_g");
        model.hardCodedItems.Add("items_spy_bowtie");
        model.hardCodedItems.Add("items_vegetables_corn");
        model.hardCodedItems.Add("items_balls_baseball");
        model.hardCodedItems.Add("items_plants_plantsspade");
        model.hardCodedItems.Add("items_pirate_cursedcoin");
        model.hardCodedItems.Add("items_balls_american");
        model.hardCodedItems.Add("items_spy_jetpack");
        model.hardCodedItems.Add("items_vegetables_carrot");
        model.hardCodedItems.Add("items_tetris_z");
        model.hardCodedItems.Add("items_magazines1_4");
        model.hardCodedItems.Add("items_furniture1_armchair");
        model.hardCodedItems.Add("items_plants_plantsrake");
        model.hardCodedItems.Add("items_paintings1_3");
        model.hardCodedItems.Add("items_moderngames_vrhelm_headwear");
        model.hardCodedItems.Add("items_spy_glasses_headwear");
        model.hardCodedItems.Add("items_pirate_hat_headwear");
        model.hardCodedItems.Add("items_vegetables_potato");
        model.hardCodedItems.Add("items_moderngames_cd");
        model.hardCodedItems.Add("items_vegetables_broccoli");
        model.hardCodedItems.Add("items_fastfood1_sandwitch");
        model.hardCodedItems.Add("items_shoes_crocs_shoeswear");
        model.hardCodedItems.Add("items_moderngames_controller");
        model.hardCodedItems.Add("items_southpark_kenny_headwear");
        model.hardCodedItems.Add("items_moderngames_cd");
        model.hardCodedItems.Add("items_magazines1_3");
        model.hardCodedItems.Add("items_carplates_ggwp");
        model.hardCodedItems.Add("items_dog_bone");
        model.hardCodedItems.Add("items_furniture3_tvstand");
        model.hardCodedItems.Add("items_tetris_g");

        // Starts at the current time as culture-formatted text.
        model.lastWheelSpinDate = System.DateTime.Now.ToString();

		return model;
	}

    /// <summary>
    /// Patches a loaded model in place; call it after deserializing and before using any collection
    /// field.
    /// </summary>
    public void CheckNull()
    {
        // One default is built per call, so the cost includes the ServiceXml catalog reads even
        // when nothing is null. Every field patched below gets its own object from this fresh
        // default, shared with no other model.
        var deflt = GetDefault();
        werePlacedRewards = werePlacedRewards == null ? deflt.werePlacedRewards : werePlacedRewards;
        playerName = playerName == null ? deflt.playerName : playerName;
        // Only a null map is replaced; an existing map keeps its keys and values even if entries
        // are missing.
        houseValue = houseValue == null ? deflt.houseValue : houseValue;
        custimizeLimitItems = custimizeLimitItems == null ? deflt.custimizeLimitItems : custimizeLimitItems;
        itemStorage = itemStorage == null ? deflt.itemStorage : itemStorage;
        collectionStorage = collectionStorage == null ? deflt.collectionStorage : collectionStorage;
        collectionClaimed = collectionClaimed == null ? deflt.collectionClaimed : collectionClaimed;
        // A loaded list with fewer achievements than the catalog is not topped up, because only a
        // null list is swapped.
        achievements = achievements == null ? deflt.achievements : achievements;
        finishedQuests = finishedQuests == null ? deflt.finishedQuests : finishedQuests;
        selectedRoomRewards = selectedRoomRewards == null ? deflt.selectedRoomRewards : selectedRoomRewards;
        currentObjectsOnScene = currentObjectsOnScene == null ? deflt.currentObjectsOnScene : currentObjectsOnScene;
        currentQuests = currentQuests == null ? deflt.currentQuests : currentQuests;
        // A loaded dictionary lacking some of the twelve default keys keeps that shape, since only
        // a null dictionary is replaced.
        completedDialogues = completedDialogues == null ? deflt.completedDialogues : completedDialogues;
        lastLogin = lastLogin == null ? deflt.lastLogin : lastLogin;
        // Null wear slots fall back to the default outfit ids, for example a null shoesWear
        // becomes items_shoes_gumshoes_shoeswear.
        headWear = headWear == null ? deflt.headWear : headWear;
        outerWear = outerWear == null ? deflt.outerWear : outerWear;
        underWear = underWear == null ? deflt.underWear : underWear;
        shoesWear = shoesWear == null ? deflt.shoesWear : shoesWear;
        // Tutorial keys added to the default later are not merged into an existing loaded
        // dictionary.
        tutorialProgress = tutorialProgress == null ? deflt.tutorialProgress : tutorialProgress; ;
        currentFloor = currentFloor == null ? deflt.currentFloor : currentFloor;
        currentWalls = currentWalls == null ? deflt.currentWalls : currentWalls;
        // A null list brings back all five default room entries, but currentCountItemsRoom is not
        // adjusted here.
        saveReward = saveReward == null ? deflt.saveReward : saveReward;
        invitedFriends = invitedFriends == null ? deflt.invitedFriends : invitedFriends;
        unboxingDecor = unboxingDecor == null ? deflt.unboxingDecor : unboxingDecor;
        queueRecycle = queueRecycle == null ? deflt.queueRecycle : queueRecycle;
        // Any level at or below zero is lifted to 1: 0 or -3 become 1, while 2 stays 2.
        greenContainerLevel = greenContainerLevel > 0 ? greenContainerLevel : 1;
        criticalChanceLevel = criticalChanceLevel > 0 ? criticalChanceLevel : 1;
        // Unlike the other string fields, an empty string is also reset here, and the fallback is
        // read from DateTime.Now directly rather than from deflt.
        lastRecycleDate = string.IsNullOrEmpty(lastRecycleDate) ? System.DateTime.Now.ToString() : lastRecycleDate;
        // Only null is replaced, so an empty string loaded here is kept as is.
        lastWheelSpinDate = lastWheelSpinDate == null ? deflt.lastWheelSpinDate : lastWheelSpinDate;
    }
}

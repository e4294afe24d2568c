/*
 * Holds the game's design tables, parsed from XML text assets when the component wakes, and
 * answers lookups on them through the static Instance. Boxes exist in three copies and collections
 * in two. The box and collection getters pick which copy to read on every call, from the ids that
 * ServiceFirebaseAnalytics.Instance reports, so different players can be served different table
 * variants. Most getters scan a list and return the first match or null, and the list getters
 * return the live lists rather than copies. Getters need Awake to have run first, and Clear
 * empties every list in place.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using System.Linq;

public class ServiceXml : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it is null until then, and if several instances wake the last one wins.
    /// </summary>
    public static ServiceXml Instance;

    public List<Box> listBox;
    public List<Box> listBox2;
    public List<Box> listBox3;
    public List<Reward> rewards;
    public List<AchievementXML> achievements;

    public List<HelperData> helpersData;

    public List<Collection> listCollection;
    public List<Collection> listCollection2;

    public List<Item> listItem;
    public List<Level> listLevel;
    public List<TapUpgrade> listTapActive;
    public List<TapUpgrade> listTapPassive;
    public List<Boost> listBoost;
    public List<Fortune> listFortune;
    public List<IdleDuration> listDuration;
    
    public List<Dialogue> dialogueList;
    public List<Quest> listQuest;
    public List<Combination> listCombination;
    public List<LevelPart> listLevelPart;
    public List<CriticalHit> listCriticalHits;

    public List<RecycleLevel> listRecycleLevel;
    public List<RecycleReward> listRecycleReward;

    public List<StoreBox> listStoreBoxes;

    /// <summary>
    /// Loads every table once from the XML files under Resources. Each box list and each collection
    /// list gets its own copy of the same file, so every variant id finds the same rows.
    /// </summary>
    void Awake()
    {
        Instance = this;

        listBox = BoxContainer.LoadFromText(ReadText("TextAssets/boxes")).boxes;
        listBox2 = BoxContainer.LoadFromText(ReadText("TextAssets/boxes")).boxes;
        listBox3 = BoxContainer.LoadFromText(ReadText("TextAssets/boxes")).boxes;
        // These three tables are read from the Resources root rather than from TextAssets.
        rewards = RewardContainer.Load(ReadText("rewards")).rewards;
        achievements = AchievementContainer.Load(ReadText("achievements")).achievements;
        helpersData = HelperDataContainer.Load(ReadText("helpers")).helpersData;
        listCollection = CollectionContainer.LoadFromText(ReadText("TextAssets/collections")).collections;
        listCollection2 = CollectionContainer.LoadFromText(ReadText("TextAssets/collections")).collections;
        listItem = ItemContainer.LoadFromText(ReadText("TextAssets/items")).items;
        listLevel = LevelContainer.LoadFromText(ReadText("TextAssets/levels")).levels;
        listTapActive = TapUpgradeContainer.LoadFromText(ReadText("TextAssets/tapActive")).upgrades;
        listTapPassive = TapUpgradeContainer.LoadFromText(ReadText("TextAssets/tapPassive")).upgrades;
        listBoost = BoostContainer.LoadFromText(ReadText("TextAssets/boosts")).upgrades;
        listFortune = FortuneContainer.LoadFromText(ReadText("TextAssets/fortunes")).fortunes;
        listDuration = IdleDurationContainer.LoadFromText(ReadText("TextAssets/idleDurations")).durations;
        dialogueList = DialogueContainer.LoadFromText(ReadText("TextAssets/dialogues")).dialogues;
        listQuest = QuestContainer.LoadFromText(ReadText("TextAssets/quests")).quests;
        listCombination = CombinationContainer.LoadFromText(ReadText("TextAssets/combinations")).combinations;
        listLevelPart = LevelPartContainer.LoadFromText(ReadText("TextAssets/levelParts")).levelParts;
        listCriticalHits = CriticalHitContainer.LoadFromText(ReadText("TextAssets/criticalHits")).hits;
        listRecycleLevel = RecycleLevelContainer.LoadFromText(ReadText("TextAssets/recycleLevels")).recycleLevels;
        listRecycleReward = RecycleRewardContainer.LoadFromText(ReadText("TextAssets/recycleRewards")).recycleRewards;
        listStoreBoxes = StoreBoxContainer.LoadFromText(ReadText("TextAssets/storeBoxes")).boxes;
    }

    /// <summary>
    /// The text of a TextAsset under Resources; the path has no extension.
    /// </summary>
    private static string ReadText(string path)
    {
        // Resources.Load returns null when no asset exists at the path, so a missing file throws a
        // NullReferenceException here and the remaining loads in Awake do not run.
        return Resources.Load<TextAsset>(path).text;
    }

    /// <summary>
    /// Empties each list in place rather than replacing it, so lists already handed out by the
    /// getters also become empty; nothing here loads the data again.
    /// </summary>
    public void Clear()
    {
        listBox.Clear();
        listBox2.Clear();
        listBox3.Clear();
        rewards.Clear();
        achievements.Clear();
        helpersData.Clear();
        listCollection.Clear();
        listCollection2.Clear();
        listItem.Clear();
        listLevel.Clear();
        listTapActive.Clear();
        listTapPassive.Clear();
        listBoost.Clear();
        listFortune.Clear();
        listDuration.Clear();
        dialogueList.Clear();
        listQuest.Clear();
        listCombination.Clear();
        listLevelPart.Clear();
        listCriticalHits.Clear();
        listRecycleLevel.Clear();
        listRecycleReward.Clear();
        listStoreBoxes.Clear();
    }

    /// <summary>
    /// Achievement rows are keyed by id and level together; a missing pair gives null.
    /// </summary>
    public AchievementXML GetAchievementByID(string id, int level)
    {
        return achievements.Find(a => a.id == id && a.level == level);
    }

    /// <summary>
    /// Returns the live list, so any change the caller makes changes the table itself.
    /// </summary>
    public List<AchievementXML> GetAllAchievements()
    {
        return achievements;
    }
    
    public Reward GetReward(string id)
    {
        return rewards.Find(r => r.id == id);
    }
    
    /// <summary>
    /// Every reward whose location_name equals name, in file order, or an empty list if there is
    /// none.
    /// </summary>
    public List<Reward> GetRewardList(string name)
    {
        return rewards.FindAll(q => q.location_name == name);
    }

    //Box
    public Box GetBox(int level, string type)
    {
        // A BoxXml id reads listBox2, a Box2Xml id reads listBox3 and any other id reads listBox;
        // apart from the list, the three branches work the same.
        if (ServiceFirebaseAnalytics.Instance.GetBoxXmlId() == (int) BoxXmlId.BoxXml)
        {
            var box = listBox2.Find(q => q.level == level && q.type == type);
            // With no row for this level and type, fall back to the first row at the highest
            // level, whatever its type. Example: with levels 1 to 5, GetBox(9, "gold") returns the
            // first level-5 row in the file. The scan starts from 0, so an empty list, or one with
            // only levels of 0 or below, makes it look for level 0, which can return null.
            if (box == null)
            {
                var maxlevel = 0;
                listBox2.ForEach((b =>
                {
                    if (b.level > maxlevel)
                    {
                        maxlevel = b.level;
                    }
                }));
                return listBox2.Find(b => b.level == maxlevel);
            }
            return box;
        }
        else if(ServiceFirebaseAnalytics.Instance.GetBoxXmlId() == (int) BoxXmlId.Box2Xml)
        {
            var box = listBox3.Find(q => q.level == level && q.type == type);
            if (box == null)
            {
                var maxlevel = 0;
                listBox3.ForEach((b =>
                {
                    if (b.level > maxlevel)
                    {
                        maxlevel = b.level;
                    }
                }));
                return listBox3.Find(b => b.level == maxlevel);
            }
            return box;
        }
        else
        {
            var box = listBox.Find(q => q.level == level && q.type == type);
            if (box == null)
            {
                var maxlevel = 0;
                listBox.ForEach((b =>
                {
                    if (b.level > maxlevel)
                    {
                        maxlevel = b.level;
                    }
                }));
                return listBox.Find(b => b.level == maxlevel);
            }
            return box;
        }
    }

    public Dictionary<string, int> GetBoxes(int level)
    {
        // Maps each box type at exactly this level to its weight, leaving out rows with zero or
        // negative weight. The same variant choice as GetBox applies, and ToDictionary throws if
        // one level lists the same type twice.
        if (ServiceFirebaseAnalytics.Instance.GetBoxXmlId() == (int) BoxXmlId.BoxXml)
        {
            return listBox2
                .FindAll(box => box.level == level && box.weight > 0)
                .Select(box => box)
                .ToDictionary(box => box.type, box => box.weight);
        }
        else if(ServiceFirebaseAnalytics.Instance.GetBoxXmlId() == (int) BoxXmlId.Box2Xml)
        {
            return listBox3
                .FindAll(box => box.level == level && box.weight > 0)
                .Select(box => box)
                .ToDictionary(box => box.type, box => box.weight);
        }
        else
        {
            return listBox
                .FindAll(box => box.level == level && box.weight > 0)
                .Select(box => box)
                .ToDictionary(box => box.type, box => box.weight);
        }
    }

    /// <summary>
    /// Counts every row at this level, including zero-weight rows that GetBoxes leaves out.
    /// </summary>
    public int GetBoxLevelCount(int level)
    {
        if (ServiceFirebaseAnalytics.Instance.GetBoxXmlId() == (int) BoxXmlId.BoxXml)
        {
            return listBox2.FindAll(q => q.level == level).Count;
        }
        else if(ServiceFirebaseAnalytics.Instance.GetBoxXmlId() == (int) BoxXmlId.Box2Xml)
        {
            return listBox3.FindAll(q => q.level == level).Count;
        }
        return listBox.FindAll(q => q.level == level).Count;
    }

    //Collection
    public Collection GetCollectionById(string id)
    {
        // A CollectionXml id reads listCollection and every other id reads listCollection2, so
        // collections have two variants where boxes have three.
        if (ServiceFirebaseAnalytics.Instance.GetCollectionXmlId() == (int) CollectionXmlId.CollectionXml)
        {
            return listCollection.Find(q => q.id == id);
        }
        else
        {
            return listCollection2.Find(q => q.id == id);
        }
    }

    /// <summary>
    /// Weights of every collection at or below this level with the given rareness, keyed by id; an
    /// id that appears twice among them makes ToDictionary throw.
    /// </summary>
    public Dictionary<string, int> GetCollections(int level, string rareness)
    {
        if (ServiceFirebaseAnalytics.Instance.GetCollectionXmlId() == (int) CollectionXmlId.CollectionXml)
        {
            return listCollection
                .FindAll(xs => xs.level <= level && xs.rareness == rareness)
                .Select(x => x)
                .ToDictionary(x => x.id, x => x.weight);
        }
        else
        {
            return listCollection2
                .FindAll(xs => xs.level <= level && xs.rareness == rareness)
                .Select(x => x)
                .ToDictionary(x => x.id, x => x.weight);
        }
    }
    
    /// <summary>
    /// Unlike the overload above and GetStoreCollections, this one matches the level exactly.
    /// </summary>
    public List<Collection> GetCollections(int level)
    {
        if (ServiceFirebaseAnalytics.Instance.GetCollectionXmlId() == (int) CollectionXmlId.CollectionXml)
        {
            return listCollection.FindAll(xs => xs.level == level);
        }
        else
        {
            return listCollection2.FindAll(xs => xs.level == level);
        }
    }

    /// <summary>
    /// Every collection whose level is at or below the given one, in file order.
    /// </summary>
    public List<Collection> GetStoreCollections(int level)
    {
        if (ServiceFirebaseAnalytics.Instance.GetCollectionXmlId() == (int) CollectionXmlId.CollectionXml)
        {
            return listCollection.FindAll(xs => xs.level <= level);
        }
        else
        {
            return listCollection2.FindAll(xs => xs.level <= level);
        }
    }

    /// <summary>
    /// Returns the live list of the active variant, not a copy.
    /// </summary>
    public List<Collection> GetAllCollections()
    {
        if (ServiceFirebaseAnalytics.Instance.GetCollectionXmlId() == (int) CollectionXmlId.CollectionXml)
        {
            return listCollection;
        }

        return listCollection2;
    }

    //Item
    public Item GetItemById(string id)
    {
        return listItem.Find(q => q.id == id);
    }

    public Dictionary<string, int> GetCollectionItems(string collectionId)
    {
        // Item weights of one collection, keyed by item id. An unknown collection gives an empty
        // map, and a repeated item id within the collection makes ToDictionary throw.
        return listItem
            .FindAll(xs => xs.collectionId == collectionId)
            .Select(x => x)
            .ToDictionary(x => x.id, x => x.weight);
    }

    public List<Item> GetItemsByCollectionId(string collectionId)
    {
        return listItem.FindAll(q => q.collectionId == collectionId);
    }

    //Level
    public Level GetLevel(int level)
    {
        // First row with this level number, or null.
        return listLevel.Find(q => q.level == level);

    }

    /// <summary>
    /// Counts rows, so this equals the highest level only when the levels run 1, 2, 3 with no gaps
    /// or repeats.
    /// </summary>
    public int GetLevelCount()
    {
        return listLevel.Count;
    }

    //Fortune
    public Fortune GetFortune(int level)
    {
        return listFortune.Find(q => q.level == level);
    }

    //Durations
    public List<IdleDuration> GetDurations()
    {
        return listDuration;
    }

    //Dialogues
    public List<Dialogue> GetDialog(string type, bool isDefault, string girlID)
    {
        // Keeps dialogues of the given type and default flag whose id begins with girlID. This is
        // a prefix match, so "babe1" would also match an id starting with "babe10".
        return dialogueList.FindAll(dialogue => dialogue.type == type 
        && dialogue.isDefault == isDefault 
        && dialogue.id.StartsWith(girlID));
    }

    /// <summary>
    /// Only babe1 and babe2 map to a break-up dialogue id. Any other girl gets null without a
    /// search, and a null girlID throws on Equals.
    /// </summary>
    public Dialogue GetBreakUpDialogue(string girlID)
    {
        string dialogueId = null;
        if (girlID.Equals("babe1"))
        {
            dialogueId = "Change_Girl";
        }
        else if (girlID.Equals("babe2"))
        {
            dialogueId = "Change_Girl_2";
        }

        if (dialogueId != null)
        {
            return dialogueList.Find(dialogue => dialogue.id.Equals(dialogueId));
        }

        return null;
    }
    
    //TapUpgrades
    public TapUpgrade GetTapActive(int level)
    {
        return listTapActive.Find(q => q.level == level);
    }
    
    /// <summary>
    /// Number of rows in the active tap table, which is not the same as its highest level if levels
    /// skip or repeat.
    /// </summary>
    public int GetTapActiveCount()
    {
        return listTapActive.Count;
    }
    
    public TapUpgrade GetTapPassive(int level)
    {
        return listTapPassive.Find(q => q.level == level);
    }

    public int GetTapPassiveCount()
    {
        return listTapPassive.Count;
    }
    
    //Boosts
    public Boost GetBoost(string id, int level)
    {
        // Boost rows are keyed by id and level together; GetBoostCount counts the rows for one id.
        return listBoost.Find(q => q.id == id && q.level == level);
    }

    public List<Boost> GetBoosts()
    {
        return listBoost;
    }

    public int GetBoostCount(string id)
    {
        return listBoost.FindAll(q => q.id == id).Count;
    }

    //GetHelpersData
    public List<HelperData> GetHelpersData()
    {
        return helpersData;
    }

    /// <summary>
    /// Counts the rows whose id equals name; GetHelperData looks up rows by the same id together
    /// with a level.
    /// </summary>
    public int GetHelperDataCount(string name)
    {
        return helpersData.FindAll(h => h.id == name).Count;
    }

    public HelperData GetHelperData(string name, int level)
    {
        return helpersData.Find(h => h.id == name && h.level == level);
    }
    
    //Quests
    public List<Quest> GetQuests()
    {
        return listQuest;
    }

    public Combination GetCombinationValue(string id)
    {
        return listCombination.Find(q => q.id == id);
    }

    public List<string> GetLevelParts(string type)
    {
        // Prefab names of every level part of this type, in file order, or an empty list for an
        // unknown type.
        return listLevelPart.FindAll(q => q.type == type).Select(x => x.prefab).ToList();
    }

    //RecycleLevel
    public RecycleLevel GetRecycleLevel(int level)
    {
        return listRecycleLevel.Find(r => r.level == level);
    }
    
    public RecycleReward GetRecycleReward(string color)
    {
        // Recycle rewards are looked up by colour string, first match or null.
        return listRecycleReward.Find(r => r.color == color);
    }

    //CriticalHitXML
    public CriticalHit GetCriticalHitByLevel(int level)
    {
        return listCriticalHits.Find(q => q.level == level);
    }

    public List<CriticalHit> GetCriticalHits()
    {
        return listCriticalHits;
    }

    public int GetCriticalHitsLevelCount()
    {
        // Row count, which matches the highest level only if the levels have no gaps.
        return listCriticalHits.Count;
    }
    
    //StoreBox
    public StoreBox GetStoreBoxByLevelAndType(int level, int type)
    {
        // Store boxes use a numeric type, unlike the string types in the box tables.
        return listStoreBoxes.Find(q => q.level == level && q.type == type);
    }
    
    public List<StoreBox> GetStoreBoxes()
    {
        // Returns the live list, not a copy.
        return listStoreBoxes;
    }
}

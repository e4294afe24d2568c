/*
 * Loads four groups of sprites from fixed resource paths at start and keeps each group in its own
 * dictionary keyed by sprite name. The four getters look a name up in the matching dictionary.
 * Awake keeps the first instance alive across scene loads and destroys any later copy.
 */
using System.Collections.Generic;
using UnityEngine;

public class ServiceSprites : MonoBehaviour
{
    public static ServiceSprites Instance { get; private set; }

    #region Internal variables
    private Dictionary<string, Sprite> itemSprites;
    private Dictionary<string, Sprite> upgradeSprites;
    private Dictionary<string, Sprite> achievementsIcons;
    private Dictionary<string, Sprite> questsIcons;
    #endregion

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    void Start()
    {
        // The dictionaries exist only after Start, so a getter called earlier meets a null
        // dictionary and throws.
        itemSprites = new Dictionary<string, Sprite>();
        upgradeSprites = new Dictionary<string, Sprite>();
        achievementsIcons = new Dictionary<string, Sprite>();
        questsIcons = new Dictionary<string, Sprite>();
        Sprite[] sprites=ServiceResources.LoadAll<Sprite>("AtlasesPreview");
        for (int i = 0; i < sprites.Length; i++)
        {
            // Add throws if two sprites under one path share a name, and that exception aborts
            // Start before the remaining groups load.
            itemSprites.Add(sprites[i].name, sprites[i]);
        }

        sprites = ServiceResources.LoadAll<Sprite>("Atlases/AtlasUpgrades02");

        for (int i = 0; i < sprites.Length; i++)
        {
            upgradeSprites.Add(sprites[i].name, sprites[i]);
        }

        sprites = ServiceResources.LoadAll<Sprite>("Atlases/AtlasAchievements");

        for (int i = 0; i < sprites.Length; i++)
        {
            achievementsIcons.Add(sprites[i].name, sprites[i]);
        }

        sprites = ServiceResources.LoadAll<Sprite>("Atlases/AtlasQuests");
        for (int i = 0; i < sprites.Length; i++)
        {
            questsIcons.Add(sprites[i].name, sprites[i]);
        }
    }

    public Sprite GetPreview(string preview)
    {
       // The indexer throws KeyNotFoundException for an unknown name rather than returning null.
       return itemSprites[preview]; 
    }

    public Sprite GetUpgradeSprite(string name)
    {
        return upgradeSprites[name];
    }

    public Sprite GetAchievementSprite(string name)
    {
        return achievementsIcons[name];
    }

    public Sprite GetQuestIcon(string name)
    {
        return questsIcons[name];
    }
}

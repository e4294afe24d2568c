/*
 * Serializable unboxing state whose levels, cooldowns and box health are UniRx reactive
 * properties, so subscribers see changes. SetDefault builds a fresh state with one helper level
 * entry for each fixed helper name, and one boost level and cooldown entry for each boost name,
 * all starting at zero. CheckNull fills chosen null fields of a loaded state from such a default.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UniRx.Toolkit;

[System.Serializable]
public class ModelUnboxing
{
    public float boxHealthTotal;
    public string boxType;

    public List<string> boxItems;
    public float fortuneChance;

    public long timePast;
    public FloatReactiveProperty boxHealth = new FloatReactiveProperty();
    public IntReactiveProperty tapActiveLVL;

    public Dictionary<string, IntReactiveProperty> helpersLVLs;

    public Dictionary<string, IntReactiveProperty> boostsLVLs;

    public Dictionary<string, FloatReactiveProperty> boostsCooldowns;

    /// <summary>
    /// Dictionary.Add throws on a repeated name, so each name must be distinct.
    /// </summary>
    private void SetHelpers(params string[] names)
    {
        helpersLVLs = new Dictionary<string, IntReactiveProperty>();
        foreach (var item in names)
        {
            helpersLVLs.Add(item, new IntReactiveProperty(0));
        }
    }

    private void SetBoosts(params string[] names)
    {
        boostsLVLs = new Dictionary<string, IntReactiveProperty>();
        boostsCooldowns = new Dictionary<string, FloatReactiveProperty>();
        foreach (var item in names)
        {
            boostsLVLs.Add(item, new IntReactiveProperty(0));
            // The cooldown keys match the boost names; BoostVfxManager reads the rage and
            // jackhammer entries.
            boostsCooldowns.Add(item, new FloatReactiveProperty(0));
        }
    }

    public static ModelUnboxing SetDefault()
    {
        ModelUnboxing result = new ModelUnboxing();

        result.boxType = "box_cardboard";
        result.tapActiveLVL = new IntReactiveProperty(1);
        result.SetHelpers("girl", "grandpa", "gardener", "fighter", "alien", "unicorn");
        result.SetBoosts("dynamite", "hammer", "jackhammer", "rage");

        result.fortuneChance = 0.2f;
        result.boxItems = new List<string>();

        // Requires MainRoot.Instance to exist. CheckNull depends on it too, since it calls
        // SetDefault.
        result.timePast = MainRoot.Instance.GetLongTime();
        result.boxHealthTotal = 100;

        return result;
    }

    public void CheckNull()
    {
        // Only boxType and the three dictionaries are filled. A dictionary that is present but
        // lacks a key is kept as it is, and the rest of the default is discarded.
        ModelUnboxing model = SetDefault();
        boxType = boxType == null ? model.boxType : boxType;
        boostsCooldowns = boostsCooldowns == null ? model.boostsCooldowns : boostsCooldowns;
        boostsLVLs = boostsLVLs == null ? model.boostsLVLs : boostsLVLs;
        helpersLVLs = helpersLVLs == null ? model.helpersLVLs : helpersLVLs;
    }
}

/*
 * Checks the rules other code leans on: ServiceXml box and collection lookups,
 * ServiceWeightedRandom picks, the patching of a loaded save that lacks fields, and achievement
 * levelling. Most tests call StartGame first so the XML tables and Model are loaded. The weighted
 * test needs no game. The save test writes its save after FirstScene is built but before any frame
 * runs, so the load reads it.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Xunit;

/// <summary>The rules the jobs rest on: table lookups, weighted picks, patching loaded saves.</summary>
public class RuleTests : GameTest
{
    [Fact]
    public void BoxLookupFallsBackToTheFirstRowOfTheHighestLevel()
    {
        StartGame();
        ServiceXml xml = ServiceXml.Instance;
        // A known type at level 1 returns its own row.
        Assert.Equal("box_cardboard", xml.GetBox(1, "box_cardboard").type);

        // An unknown type gets the first row at the highest level in listBox2.
        Box fallback = xml.GetBox(1, "no_such_box");
        int top = xml.listBox2.Max(b => b.level);
        Assert.Equal(xml.listBox2.First(b => b.level == top), fallback);

        // Keys by type, in this order, and only these two at level 2.
        Assert.Equal(new[] { "box_cardboard", "box_wood" }, xml.GetBoxes(2).Keys);
    }

    [Fact]
    public void CollectionLookupsMatchLevelExactlyOrUpToIt()
    {
        StartGame();
        ServiceXml xml = ServiceXml.Instance;
        Assert.Null(xml.GetCollectionById("no_such_collection"));
        // With only a level, collections must be at exactly that level.
        Assert.All(xml.GetCollections(2), c => Assert.Equal(2, c.level));
        // With a rarity too, collections up to the level count, so level-1 and level-2 commons
        // appear while the rare pirates do not.
        Dictionary<string, int> commons = xml.GetCollections(2, "common");
        Assert.Contains("items_balls", commons.Keys);
        Assert.Contains("items_breakfast", commons.Keys);
        Assert.DoesNotContain("items_pirate", commons.Keys);
    }

    [Fact]
    public void WeightedPicksFollowTheWeightsAndSkipZero()
    {
        var weights = new Dictionary<string, int> { { "a", 1 }, { "b", 3 }, { "never", 0 } };
        var counts = new Dictionary<string, int> { { "a", 0 }, { "b", 0 }, { "never", 0 } };
        // 4000 draws keep the b-to-a ratio near 3; the 2.5 to 3.6 range absorbs the randomness.
        for (int i = 0; i < 4000; i++)
        {
            counts[ServiceWeightedRandom.From(weights).TakeOne()]++;
        }
        Assert.Equal(0, counts["never"]);
        Assert.InRange(counts["b"] / (double)counts["a"], 2.5, 3.6);
        // From also works as an extension; a single entry is the only possible pick.
        Assert.Equal("b", new Dictionary<string, int> { { "b", 5 } }.From().TakeOne());
    }

    [Fact]
    public void ALoadedSaveMissingFieldsIsPatchedAndKeepsTheRest()
    {
        FirstScene.Build();
        MainModel saved = MainModel.GetDefault();
        saved.softCurrency = 777;
        // The null lists and the zero container level must be replaced by the patch, while the
        // soft currency set here must survive it.
        saved.itemStorage = null;
        saved.saveReward = null;
        saved.greenContainerLevel = 0;
        ServiceGameSave.Instance.Save(saved, "SG_MODEL_MAIN");

        // Two frames let the first scene load the save into Model.
        Engine.RunFrames(2);

        Assert.Equal(777, Model.softCurrency);
        // itemStorage becomes empty, saveReward is refilled with the five default room rewards,
        // and the container level becomes 1.
        Assert.Empty(Model.itemStorage);
        Assert.Equal(5, Model.saveReward.Count);
        Assert.Equal(1, Model.greenContainerLevel);
    }

    [Fact]
    public void AnAchievementRisesOneLevelForEachThresholdPassed()
    {
        StartGame();
        var gotten = new List<object>();
        // Records the data of every gotten message; the subscription stays open for the whole
        // test.
        MessageBroker.Default.Receive<MessageBase>().Where(m => m.id == ServiceShareData.MSG_ACHIEVEMENT_GOTTEN).Subscribe(m => gotten.Add(m.data));

        // A value of 2 passes two thresholds at once, so both the level and the message count rise
        // by two.
        ServiceAchievementSystem.Instance.UpdateAchievement("achgirlsclaim", 2);

        Achievement girls = Model.achievements.Find(a => a.id == "achgirlsclaim");
        Assert.Equal(2, girls.level);
        Assert.Equal(2, gotten.Count);
        ServiceAchievementSystem.Instance.UpdateAchievement("achgirlsclaim", 5);
        // A later value of 5 raises the level only to 3.
        Assert.Equal(3, girls.level);
    }
}

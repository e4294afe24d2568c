/*
 * Checks MainRoot's jobs: the first start from the first scene, saving on quit and loading at the
 * next start, experience and levels, claiming a collection, earning soft currency with progress,
 * and switching scenes. Most tests reach the Room with StartGame, call MainRoot directly and
 * assert on the model or on the save files under Application.persistentDataPath/SaveGame. The save
 * test restarts within one test by quitting, resetting the engine and setting
 * PreloaderScene.isFirstPlay back before StartGame again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>One test a job, run from the first scene as the start builds it.</summary>
public class JobTests : GameTest
{
    [Fact]
    public void FirstStartLoadsTablesBuildsTheDefaultProfileAssignsQuestsAndStartsOnceSignInTimesOut()
    {
        // Built directly, without StartGame, so the start runs as a fresh install would.
        FirstScene.Build();
        Engine.RunFrames(30);
        // Thirty frames in, the game may not start and the Room is not loaded yet.
        Assert.False(MainRoot.Instance.canStart);
        Assert.NotEqual("Room", SceneManager.GetActiveScene().name);

        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Room", 60 * 60));
        // The start waits for sign-in to time out, so at least 10 s of game time pass; 60 × 60
        // frames is the cap.
        Assert.True(Time.time >= 10f);

        // A new profile starts at level 1 with 2000 soft and 20 hard currency.
        Assert.Equal(1, Model.level);
        Assert.Equal(2000, Model.softCurrency);
        Assert.Equal(20, Model.hardCurrency);
        Assert.Equal(new[] { "items_balls", "items_paintings1", "items_furniture1", "items_vegetables", "items_magazines1" }, Model.collectionStorage);
        Assert.Equal(ServiceXml.Instance.GetAllAchievements().Select(a => a.id), Model.achievements.Select(a => a.id));
        Assert.Equal(new[] { "room_D0_refrigerator", "room_D0_trashbin", "room_D0_shelf1", "room_D0_shelf2", "room_D0_shelf3" }, Model.saveReward.Select(r => r.GetName));
        Assert.Equal(new[] { "containeroftypecardboard", "experience", "upgradeboost" }, Model.currentQuests.Select(q => q.valueName).OrderBy(n => n));
        Assert.False(Model.isFirstPlay);
    }

    [Fact]
    public void QuittingSavesBothModelsAndTheNextStartLoadsThem()
    {
        StartGame();
        Model.softCurrency = 1234;
        MainRoot.Instance.unboxingModel.tapActiveLVL.Value = 3;
        List<int> quests = Model.currentQuests.Select(q => q.id).ToList();
        Engine.Quit();

        // Engine.Reset alone does not restore the game's static fields (the test constructor
        // does), so isFirstPlay is set back by hand, as a new run would have it.
        Engine.Reset();
        PreloaderScene.isFirstPlay = true;
        StartGame();

        Assert.Equal(1234, Model.softCurrency);
        Assert.Equal(3, MainRoot.Instance.unboxingModel.tapActiveLVL.Value);
        Assert.Equal(quests, Model.currentQuests.Select(q => q.id));

        // A main save that can't be read starts the player anew, keeps the unboxing model and is
        // written again at the next quit.
        Engine.Quit();
        // A main save that is not a valid save.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "SaveGame", "SG_MODEL_MAIN.bin"), "not a save");
        Engine.Reset();
        PreloaderScene.isFirstPlay = true;
        StartGame();
        // 2000 is the default profile's currency, while the unboxing level 3 survives.
        Assert.Equal(2000, Model.softCurrency);
        Assert.Equal(3, MainRoot.Instance.unboxingModel.tapActiveLVL.Value);
        Engine.Quit();
        Assert.IsType<MainModel>(ServiceGameSave.Instance.Load("SG_MODEL_MAIN"));

        MainRoot.Instance.ResetData();
        // ResetData deletes both saves.
        Assert.Null(ServiceGameSave.Instance.Load("SG_MODEL_MAIN"));
        Assert.Null(ServiceGameSave.Instance.Load("SG_MODEL_UNBOXING"));
    }

    [Fact]
    public void ExperienceRaisesTheLevelCarriesTheRestAndStopsAtTheLastLevel()
    {
        StartGame();
        Assert.False(MainRoot.Instance.AddExperience(149));
        // 149 + 101 = 250 raises level 1 to 2 and leaves 100, so level 1 needed 150; true is
        // returned only when the level rises.
        Assert.True(MainRoot.Instance.AddExperience(101));

        Assert.Equal(2, Model.level);
        Assert.Equal(100, Model.exp);
        // The new level's collections go to the front of storage.
        Assert.Equal(new[] { "items_breakfast", "items_fastfood1" }, Model.collectionStorage.Take(2));
        Assert.Equal(50, Model.currentQuests.Find(q => q.valueName == "experience").current);
        // The achievement counts all 250 points.
        Assert.Equal(250, Model.achievements.Find(a => a.id == "achexperience").steps);

        Model.level = ServiceXml.Instance.GetLevelCount();
        Assert.False(MainRoot.Instance.AddExperience(100000));
        Assert.Equal(ServiceXml.Instance.GetLevelCount(), Model.level);
        // At the last level the level stays put and exp stops at that level's exp.
        Assert.Equal(ServiceXml.Instance.GetLevel(Model.level).exp, Model.exp);
    }

    [Fact]
    public void ClaimingACollectionEmptiesItFromStorageRecordsItAndGivesItsExperience()
    {
        StartGame();
        Collection balls = ServiceXml.Instance.GetCollectionById("items_balls");
        // All of the balls' items plus one from another collection, which must stay.
        Model.itemStorage.AddRange(ServiceXml.Instance.GetItemsByCollectionId("items_balls").Select(i => i.id));
        Model.itemStorage.Add("items_tetris_z");

        MainRoot.Instance.CollectionClaimed(balls);

        Assert.DoesNotContain("items_balls", Model.collectionStorage);
        Assert.Equal(new[] { "items_tetris_z" }, Model.itemStorage);
        Assert.Equal("items_balls", Model.collectionClaimed[0]);
        Assert.Equal(balls.exp, Model.exp);
        Assert.Equal(1, Model.achievements.Find(a => a.id == "achclaimedcollections").level);

        var girls = new List<object>();
        // Subscribed before the claim so the girl message's data is caught.
        MessageBroker.Default.Receive<MessageBase>().Where(m => m.id == ServiceShareData.MSG_GIRL_CLAIMED).Subscribe(m => girls.Add(m.data));
        MainRoot.Instance.CollectionClaimed(ServiceXml.Instance.GetCollectionById("items_magazines1"));
        Assert.Equal(new object[] { "girlfriend1" }, girls);
        Assert.False(Model.isReadyForBreakUp);
        MainRoot.Instance.CollectionClaimed(ServiceXml.Instance.GetCollectionById("items_magazines2"));
        Assert.True(Model.isReadyForBreakUp);
    }

    [Fact]
    public void SoftCurrencyWithProgressAdvancesItsQuestAndAchievement()
    {
        StartGame();
        Model.currentQuests.Add(ServiceXml.Instance.GetQuests().Find(q => q.valueName == "earncurrency" && q.level == 1));

        MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(300);

        // 2000 at start plus 300.
        Assert.Equal(2300, Model.softCurrency);
        Assert.Equal(300, Model.currentQuests.Find(q => q.valueName == "earncurrency").current);
        Assert.Equal(300, Model.achievements.Find(a => a.id == "achearncurrency").steps);
    }

    [Fact]
    public void SwitchingSceneAsksThePreloaderAndSavesButNotTwiceForTheSameScene()
    {
        StartGame();
        string save = Path.Combine(Application.persistentDataPath, "SaveGame", "SG_MODEL_MAIN.bin");
        // Deleted so the test can see whether the switch writes a new save.
        File.Delete(save);

        MainRoot.Instance.SwitchScene("Unboxing");
        Assert.Equal("Unboxing", PreloaderScene.Instance.nameScene);
        Assert.True(File.Exists(save));
        // Waits until the switch is done and the preloader has closed.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Unboxing" && !PreloaderScene.Instance.isClosing(), 600));

        File.Delete(save);
        MainRoot.Instance.SwitchScene("Unboxing");
        // Switching to the scene already shown writes no save, and previousScene still reads Room.
        Assert.False(File.Exists(save));
        Assert.Equal("Room", PreloaderScene.Instance.previousScene);
    }
}

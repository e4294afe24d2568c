// The start: builds the splash scene (which loads the preloader's scene), runs the frame loop
// until the preloader has asked for the "Room" scene, prints the player's state, then quits
// (MainRoot saves). A second run loads what the first saved.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main()
    {
        Scenes.Join();
        Scenes.BuildSplash();
        bool started = Engine.RunUntil(() => SceneManager.GetActiveScene().name == ServiceShareData.SCENE_ROOM, 60 * 60);

        MainModel model = MainRoot.Instance.mainModel;
        Console.WriteLine("scene " + (started ? SceneManager.GetActiveScene().name : "(none)")
            + " | level " + model.level + " exp " + model.exp
            + " | soft " + model.softCurrency + " hard " + model.hardCurrency
            + " | storage " + string.Join(",", model.collectionStorage)
            + " | quests " + string.Join(",", model.currentQuests.Select(q => q.valueName + " " + q.current + "/" + q.goal))
            + " | first play " + model.isFirstPlay);

        Engine.Quit();
        return started ? 0 : 1;
    }
}

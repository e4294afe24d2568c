/*
 * Tests the slots and BubbleUp mini-games, each opened from the room through MainRoot.SwitchScene.
 * The game objects are driven directly. SendMessage delivers mouse and physics callbacks,
 * onClick.Invoke presses UI buttons, and the Input fakes set the mouse position and the Escape
 * key. Renaming the reel symbols forces a chosen outcome. Results are read from the shared Model,
 * where soft currency starts at 2000 in these asserts. They are also read from Player.log in the
 * persistent folder, starting at the length it had before the action, so only new lines count.
 * Every test ends back in the room or checks the scene it stays in.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The slots and BubbleUp mini-games and the BubbleUp leaderboard, reached from the room.</summary>
public class MiniGameTests : GameTest
{
    private static T Open<T>(string scene) where T : MonoBehaviour
    {
        // The lambda stores the object it finds, so the found instance is returned after the wait.
        // The wait also needs the preloader to finish closing, within 600 frames.
        MainRoot.Instance.SwitchScene(scene);
        T game = null;
        Assert.True(Engine.RunUntil(() => (game = Object.FindObjectOfType<T>()) != null && !PreloaderScene.Instance.isClosing(), 600));
        Engine.RunFrames(2);
        return game;
    }

    /// <summary>
    /// This hides GameTest.Tap. It sends OnMouseUpAsButton, the message these scene buttons answer
    /// as a click.
    /// </summary>
    private static void Tap(Component button)
    {
        Engine.SendMessage(button.gameObject, "OnMouseUpAsButton");
    }

    /// <summary>Pulls the handle: a press on it, then a release 300 pixels lower.</summary>
    private static void Pull(SwipeButtonView handle)
    {
        // The press starts at (900, 1000) and releases at (900, 700): a drag 300 pixels straight
        // down.
        Input.SetMouse(new Vector3(900f, 1000f, 0f));
        Engine.SendMessage(handle.gameObject, "OnMouseDown");
        Input.SetMouse(new Vector3(900f, 700f, 0f));
        Engine.SendMessage(handle.gameObject, "OnMouseUp");
    }

    /// <summary>Gives a reel a strip of one symbol, so it stops on that symbol in every row.</summary>
    private static void Strip(ReelBehaviour reel, string symbol)
    {
        // Every symbol transform is renamed. The asserts on symbolID and on payouts show the reels
        // read a symbol from its GameObject name.
        foreach (Transform s in reel.symbols) s.gameObject.name = symbol;
    }

    private static void SpinAndStop(SlotMachine slots)
    {
        Pull(slots.btnSpin);
        Assert.True(Engine.RunUntil(() => slots.btnSpin.isInteractable, 300));
    }

    private static void GiveQuest(int index, string valueName)
    {
        // The quest at that slot is replaced by the XML quest with this valueName. List.Find gives
        // null when none matches.
        Model.currentQuests[index] = ServiceXml.Instance.GetQuests().Find(q => q.valueName == valueName);
    }

    [Fact]
    public void SlotsSpinChargesTheBetStopsTheReelsPaysTheWinningLinesAndTheWayBackIsTheRoom()
    {
        StartGame();
        GiveQuest(0, "slotspin");
        SlotMachine slots = Open<SlotMachine>("Slots");
        // Bet steps 1, 2, 5, so two taps give 5. One lines tap gives 2 lines. The shown bet is the
        // total: 5 × 2 = 10.
        Tap(slots.btnBet);
        Tap(slots.btnBet);
        Tap(slots.btnLines);
        Engine.RunFrames(1);
        Assert.Equal("10", slots.betInfo.text);
        Assert.Equal("2", slots.linesInfo.text);
        foreach (ReelBehaviour reel in new[] { slots.reel01, slots.reel02, slots.reel03 }) Strip(reel, "symbol_seven");

        Pull(slots.btnSpin);
        // The spin charges the total bet at once: 2000 − 10 = 1990.
        Assert.Equal(1990, Model.softCurrency);
        Assert.False(slots.btnSpin.isInteractable);
        Assert.True(Engine.RunUntil(() => slots.btnSpin.isInteractable, 300));

        // Each winning line pays the total bet × the combination's multiplier ÷ the lines in play.
        // Two seven lines pay 2 × (10 × 50 / 2) = 500.
        Assert.Equal(1990 + 2 * (10 * 50 / 2), Model.softCurrency);
        Assert.Equal("500", slots.txtGold.text);
        Assert.Equal(1, Model.currentQuests[0].current);
        Assert.Equal(1, Model.achievements.Find(a => a.id == "achslotspin").steps);
        // The earnings achievement adds the win of 500, not the net gain of 490.
        Assert.Equal(500, Model.achievements.Find(a => a.id == "achslotsearn").steps);

        Tap(slots.btnGameClose);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Room", 600));
    }

    /// <summary>Jumps right and left in turn until the bubble is at the height.</summary>
    private static void Climb(ViewPresenterBubbleUp game, float height)
    {
        // Jumps alternate right then left, with 10 frames after each. The 1000-jump cap turns a
        // stuck bubble into a failed assert.
        for (int i = 0; game.bubble.transform.position.y < height; i++)
        {
            Assert.True(i < 1000);
            (i % 2 == 0 ? game.btnRight : game.btnLeft).onClick.Invoke();
            Engine.RunFrames(10);
        }
    }

    private static Collider2D Part(GameObject section, int child, int index)
    {
        // The path goes to a child of the section, then to a child of that child.
        return section.transform.GetChild(child).GetChild(index).GetComponent<Collider2D>();
    }

    /// <summary>
    /// The base class points the persistent path to a temporary folder for this process.
    /// </summary>
    private static string LogPath { get { return Path.Combine(Application.persistentDataPath, "Player.log"); } }

    private static string LogSince(long length)
    {
        using (var stream = new FileStream(LogPath, FileMode.Open, FileAccess.Read))
        {
            // Reading starts at the given length, so only text logged after it was taken comes
            // back.
            stream.Position = length;
            return new StreamReader(stream).ReadToEnd();
        }
    }

    [Fact]
    public void BubbleUpJumpsPicksCoinsClimbsThroughPooledSectionsAndPaysAndRecordsTheRunOnDeath()
    {
        StartGame();
        GiveQuest(0, "bubbleupheight");
        GiveQuest(1, "bubbleupgold");
        ViewPresenterBubbleUp game = Open<ViewPresenterBubbleUp>("BubbleUp");
        // The first section is kept to check later that it goes back to the pool with its coins
        // reset.
        GameObject start = game.goLevelPartCurrent;
        game.btnPlay.onClick.Invoke();
        game.btnLeft.onClick.Invoke();
        Engine.RunFrames(3);
        Assert.True(game.bubble.transform.position.x < 0f);

        // Two parts under the start section's child 3 are touched. Currency 2002 shows each pays
        // 1, and the first one deactivates.
        Engine.SendMessage(game.bubble.gameObject, "OnTriggerEnter2D", Part(start, 3, 0));
        Engine.SendMessage(game.bubble.gameObject, "OnTriggerEnter2D", Part(start, 3, 3));
        Assert.False(Part(start, 3, 0).gameObject.activeSelf);
        Assert.Equal(2002, Model.softCurrency);

        Climb(game, 50f);
        Engine.RunFrames(1);
        Assert.Contains(game.goLevelPartCurrent.name, ServiceXml.Instance.GetLevelParts("normal"));
        // Climbing past 50 puts a normal part current at height 100. Climbing past 150 puts a hard
        // part current at 200, so sections sit 100 apart.
        Assert.Equal(100f, game.goLevelPartCurrent.transform.position.y);
        Climb(game, 150f);
        Engine.RunFrames(1);
        Assert.Contains(game.goLevelPartCurrent.name, ServiceXml.Instance.GetLevelParts("hard"));
        Assert.Equal(200f, game.goLevelPartCurrent.transform.position.y);
        Assert.Contains(start, game.levelPartManager.pool);
        // Both coins collected earlier are active again in the pooled section.
        Assert.True(Part(start, 3, 0).gameObject.activeSelf);
        Assert.True(Part(start, 3, 3).gameObject.activeSelf);

        // The expected distance is the bubble's height before the fatal contact, truncated, plus
        // 4.
        int height = (int)game.bubble.transform.position.y + 4;
        long log = new FileInfo(LogPath).Length;
        // A second contact while it falls does not count the death again.
        Engine.SendMessage(game.bubble.gameObject, "OnCollisionEnter2D", new Collision2D(Part(game.goLevelPartCurrent, 2, 0)));
        Engine.RunFrames(10);
        // A second contact 10 frames later must not count the death twice.
        Engine.SendMessage(game.bubble.gameObject, "OnCollisionEnter2D", new Collision2D(Part(game.goLevelPartCurrent, 2, 0)));
        Engine.RunFrames(40);

        Assert.True(game.panelGameOver.activeSelf);
        Assert.False(game.bubble.gameObject.activeSelf);
        Assert.Equal(height.ToString(), game.gameOverDistance.text);
        Assert.Equal("2", game.gameOverCoins.text);
        Assert.Equal(height, Model.bubbleUpRecord);
        Assert.Equal(50, Model.currentQuests[0].current);
        Assert.Equal(2, Model.currentQuests[1].current);
        Assert.Equal(height, Model.achievements.Find(a => a.id == "achbubbleupheight").steps);
        Assert.Equal(2, Model.achievements.Find(a => a.id == "achbubbleupcoins").steps);
        // Exactly one score-sending line shows that the run was recorded once.
        Assert.Single(LogSince(log).Split('\n'), l => l == "Log: Sending Score...");

        game.btnBack.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Room", 600));
    }

    [Fact]
    public void BubbleUpLeaderboardSendsTheScoreAndAsksForTheBoardButOfflineMakesNoRows()
    {
        StartGame();
        // The log length is taken before BubbleUp opens, so the board's first request is in the
        // slice read later.
        long log = new FileInfo(LogPath).Length;
        ViewPresenterBubbleUp game = Open<ViewPresenterBubbleUp>("BubbleUp");
        game.btnOpenLeaderBoard.onClick.Invoke();
        Assert.True(game.presenterLeaderboard.view.gameObject.activeSelf);

        // A pull at the top asks for the board again. With the request made when the board opened,
        // two load failures are expected.
        game.presenterLeaderboard.GetComponentInChildren<InfiniteScroll>().PullLoad(InfiniteScroll.Direction.Top);
        game.btnPlay.onClick.Invoke();
        // Contact with a part under child 1 ends this run at once, which sends the score.
        Engine.SendMessage(game.bubble.gameObject, "OnCollisionEnter2D", new Collision2D(Part(game.goLevelPartCurrent, 1, 0)));
        Engine.RunFrames(40);

        string lines = LogSince(log);
        Assert.Equal(2, lines.Split('\n').Count(l => l == "Log: Failure loading leaderboard data..."));
        Assert.Contains("Log: Sending Score...", lines);
        Assert.Contains("Log: Failure sending leaderboard score...", lines);
        // Inactive children are included, so not even a hidden row exists.
        Assert.Empty(game.presenterLeaderboard.GetComponentsInChildren<LeaderboardEntity>(true));

        // The key is released between presses, so the second press counts as new. The first press
        // closes only the board, and the second leaves for the room.
        Input.PressKey(KeyCode.Escape, true);
        Engine.RunFrames(1);
        Input.PressKey(KeyCode.Escape, false);
        Assert.False(game.presenterLeaderboard.view.gameObject.activeSelf);
        Assert.Equal("BubbleUp", SceneManager.GetActiveScene().name);
        Input.PressKey(KeyCode.Escape, true);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Room", 600));
    }

    [Fact]
    public void BetAndLinesCycleInsideTheirTablesAndAreLockedWhileTheReelsTurn()
    {
        StartGame();
        SlotMachine slots = Open<SlotMachine>("Slots");
        var bets = new System.Collections.Generic.List<string>();
        for (int i = 0; i < 7; i++)
        {
            bets.Add(slots.betInfo.text);
            Tap(slots.btnBet);
            Engine.RunFrames(1);
        }
        // The bet table is 1, 2, 5, 10, 25, 50 and then wraps to 1. The seventh tap therefore
        // shows 2.
        Assert.Equal(new[] { "1", "2", "5", "10", "25", "50", "1" }, bets);
        Assert.Equal("2", slots.betInfo.text);

        Tap(slots.btnLines);
        Tap(slots.btnLines);
        Engine.RunFrames(1);
        Assert.Equal("3", slots.linesInfo.text);
        // The shown bet is the bet times the lines: 2 × 3 = 6.
        Assert.Equal("6", slots.betInfo.text);
        Assert.Equal(new[] { true, true, true }, slots.lineManager.lines.Select(l => l.activeSelf));
        Tap(slots.btnLines);
        Engine.RunFrames(1);
        Assert.Equal("1", slots.linesInfo.text);
        // A third lines tap wraps from 3 back to 1, and only the first line stays shown.
        Assert.Equal(new[] { true, false, false }, slots.lineManager.lines.Select(l => l.activeSelf));

        Pull(slots.btnSpin);
        // During the spin, bet and lines taps and a second pull are ignored. The values stay as
        // they were, and only one charge of 2 × 1 leaves 1998.
        Tap(slots.btnBet);
        Tap(slots.btnLines);
        Pull(slots.btnSpin);
        Engine.RunFrames(1);
        Assert.Equal("2", slots.betInfo.text);
        Assert.Equal("1", slots.linesInfo.text);
        Assert.Equal(1998, Model.softCurrency);
    }

    [Fact]
    public void ASpinIsRefusedBelowTheBetAndAllowedWithExactlyIt()
    {
        StartGame();
        SlotMachine slots = Open<SlotMachine>("Slots");
        Tap(slots.btnBet);
        Engine.RunFrames(1);
        // The bet is now 2 after one tap, so 1 coin is below it.
        Model.softCurrency = 1;
        string[] shown = slots.reel01.cells.Select(c => c.symbolID).ToArray();

        Pull(slots.btnSpin);
        Engine.RunFrames(120);
        Assert.Equal(1, Model.softCurrency);
        Assert.True(slots.btnSpin.isInteractable);
        Assert.Equal(0, Model.achievements.Find(a => a.id == "achslotspin").steps);
        // A refused spin charges nothing, counts no spin and leaves the reels showing the same
        // symbols.
        Assert.Equal(shown, slots.reel01.cells.Select(c => c.symbolID));

        Model.softCurrency = 2;
        Pull(slots.btnSpin);
        // Exactly the bet is enough. It spends the balance to 0 and locks the handle.
        Assert.Equal(0, Model.softCurrency);
        Assert.False(slots.btnSpin.isInteractable);
    }

    /// <summary>
    /// The bet stays 1, so the cost equals the lines. The expected balance is 2000 − lines + win.
    /// Bell-seven-cherry pays 2, but the reverse order pays 0. With three lines the bars pay 3 × (3
    /// × 5 / 3) = 15.
    /// </summary>
    [Theory]
    [InlineData("symbol_cherry", "symbol_cherry", "symbol_cherry", 1, 8)]
    [InlineData("symbol_bar1", "symbol_bar3", "symbol_bar2", 1, 5)]
    [InlineData("symbol_bell", "symbol_seven", "symbol_cherry", 1, 2)]
    [InlineData("symbol_cherry", "symbol_seven", "symbol_bell", 1, 0)]
    [InlineData("symbol_bar1", "symbol_bar3", "symbol_bar2", 3, 3 * (3 * 5 / 3))]
    public void EachLineInPlayPaysTheBetTimesItsCombination(string first, string second, string third, int lines, int win)
    {
        StartGame();
        SlotMachine slots = Open<SlotMachine>("Slots");
        // Lines start at 1, so lines − 1 taps reach the wanted count.
        for (int i = 1; i < lines; i++) Tap(slots.btnLines);
        Engine.RunFrames(1);
        Strip(slots.reel01, first);
        Strip(slots.reel02, second);
        Strip(slots.reel03, third);

        SpinAndStop(slots);

        Assert.Equal(2000 - lines + win, Model.softCurrency);
        Assert.Equal(win, Model.achievements.Find(a => a.id == "achslotsearn").steps);
    }

    [Fact]
    public void HeldReelsKeepTheirCellsForOneSpinAtMostTwoAndACherryHeldOnTheThirdPaysNothing()
    {
        StartGame();
        SlotMachine slots = Open<SlotMachine>("Slots");
        Strip(slots.reel01, "symbol_bell");
        Strip(slots.reel02, "symbol_seven");
        Strip(slots.reel03, "symbol_cherry");
        SpinAndStop(slots);
        // The first spin pays 2 for bell, seven, cherry: 2000 − 1 + 2.
        Assert.Equal(2000 - 1 + 2, Model.softCurrency);

        Tap(slots.btnStop01);
        Tap(slots.btnStop02);
        // Two held reels disable the third hold button. Releasing one enables it again.
        Assert.False(slots.btnStop03.isInteractable.Value);
        Tap(slots.btnStop02);
        Assert.True(slots.btnStop03.isInteractable.Value);
        Tap(slots.btnStop03);
        Assert.True(slots.btnStop01.isFixed.Value);
        Assert.True(slots.btnStop03.isFixed.Value);
        Assert.False(slots.btnStop02.isInteractable.Value);
        // Reel 1 is held, so this new strip must not show. Its cells keep bell, as the assert
        // after the spin checks.
        Strip(slots.reel01, "symbol_cherry");

        SpinAndStop(slots);

        // The same bell, seven, cherry pays nothing when the cherry on the third reel was held, so
        // only the bet of 1 is lost.
        Assert.Equal(2000 - 1 + 2 - 1, Model.softCurrency);
        Assert.All(slots.reel01.cells, c => Assert.Equal("symbol_bell", c.symbolID));
        Assert.False(slots.btnStop01.isFixed.Value);
        Assert.False(slots.btnStop03.isFixed.Value);
        // Holds last one spin. Afterwards no reel is fixed and every hold button is disabled.
        Assert.All(new[] { slots.btnStop01, slots.btnStop02, slots.btnStop03 }, b => Assert.False(b.isInteractable.Value));
    }

    [Fact]
    public void ThePayTableBlocksTheButtonsAndEscapeClosesItBeforeLeaving()
    {
        StartGame();
        SlotMachine slots = Open<SlotMachine>("Slots");
        ButtonView[] buttons = slots.GetComponentsInChildren<ButtonView>();
        // All 8 ButtonViews under the machine are gathered, so the block can be checked on every
        // one.
        Assert.Equal(8, buttons.Length);
        Tap(slots.btnInfo);
        Assert.True(SceneKit.Get<GameObject>(slots, "goPayTable").activeSelf);
        // While the pay table is open, each button's BoxCollider is off, which stops mouse clicks.
        Assert.All(buttons, b => Assert.False(b.GetComponent<BoxCollider>().enabled));

        Input.PressKey(KeyCode.Escape, true);
        Engine.RunFrames(1);
        Input.PressKey(KeyCode.Escape, false);
        // The first Escape restores the colliders and stays in Slots. A second Escape leaves.
        Assert.All(buttons, b => Assert.True(b.GetComponent<BoxCollider>().enabled));
        Assert.Equal("Slots", SceneManager.GetActiveScene().name);

        Input.PressKey(KeyCode.Escape, true);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Room", 600));
    }

    [Fact]
    public void ALowerRunKeepsTheRecordAndRestartBeginsAFreshRun()
    {
        StartGame();
        // The record is set above any quick run, so this run can't beat it.
        Model.bubbleUpRecord = 1000;
        ViewPresenterBubbleUp game = Open<ViewPresenterBubbleUp>("BubbleUp");
        game.btnPlay.onClick.Invoke();
        Engine.SendMessage(game.bubble.gameObject, "OnCollisionEnter2D", new Collision2D(Part(game.goLevelPartCurrent, 1, 0)));
        float x = game.bubble.transform.position.x;
        // A right jump after the fatal contact must leave the bubble's x unchanged.
        game.btnRight.onClick.Invoke();
        Engine.RunFrames(40);

        Assert.Equal(1000, Model.bubbleUpRecord);
        Assert.Equal("1000", game.gameOverRecord.text);
        // The game-over panel shows the kept record of 1000 with the best-score sprite.
        Assert.Same(game.gameOverBestSpr, game.gameOverRecordImg.sprite);
        Assert.Equal(x, game.bubble.transform.position.x);

        game.btnRestart.onClick.Invoke();
        // Restart destroys this view within 10 frames. The new instance then opens on the main
        // panel in the same scene.
        Assert.True(Engine.RunUntil(() => !game, 10));
        Engine.RunFrames(2);
        ViewPresenterBubbleUp again = Object.FindObjectOfType<ViewPresenterBubbleUp>();
        Assert.True(again.panelMain.activeSelf);
        Assert.False(again.panelGameOver.activeSelf);
        Assert.Equal("BubbleUp", SceneManager.GetActiveScene().name);
    }
}

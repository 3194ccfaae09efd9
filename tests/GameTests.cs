using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using Assets.Scripts.Game;
using engine.utils;
using engine.utils.bmob.utils;
using FairyGUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Each test is a new start of the game, in a fresh data folder: it runs again in a load context of its own,
/// so that the game's and the stand-ins' static state begins anew, as in a new process.
/// </summary>
public class GameTests
{
    /// <summary>
    /// CallerMemberName supplies the calling test's name, so each test needs only "if (Fresh())
    /// return;" and a public method without parameters.
    /// </summary>
    static bool Fresh([CallerMemberName] string test = null)
    {
        // This check tells the outer run from the inner one. Without it, the inner copy would load
        // yet another copy and recurse without end.
        if (AssemblyLoadContext.GetLoadContext(typeof(GameTests).Assembly) != AssemblyLoadContext.Default)
        {
            return false;
        }
        // The COLOR_GAME_DATA variable is set to a new temporary directory on each run, so no test
        // sees files left by another.
        Environment.SetEnvironmentVariable("COLOR_GAME_DATA", Directory.CreateTempSubdirectory().FullName);
        // Tests redirect Console.Out through Log. Restoring it in finally keeps later output on
        // the real console even when the test fails.
        var stdout = Console.Out;
        // The test assembly is loaded again from its own path, and the type is taken from that
        // copy, so its statics and those of the assemblies it loads start anew.
        var type = new NewStart().LoadFromAssemblyPath(typeof(GameTests).Assembly.Location).GetType(nameof(GameTests));
        try
        {
            type.GetMethod(test).Invoke(Activator.CreateInstance(type), null);
        }
        catch (TargetInvocationException e)
        {
            // Rethrowing the inner exception with its stack makes xUnit report the assertion that
            // failed rather than a TargetInvocationException.
            ExceptionDispatchInfo.Throw(e.InnerException);
        }
        finally
        {
            Console.SetOut(stdout);
        }
        return true;
    }

    class NewStart : AssemblyLoadContext
    {
        /// <summary>
        /// Game, Stubs and Example come from the base directory into this context. Returning null
        /// for any other assembly lets the default context supply it, so xUnit and the runtime stay
        /// shared.
        /// </summary>
        protected override Assembly Load(AssemblyName name) => name.Name is "Game" or "Stubs" or "Example"
            ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"))
            : null;
    }

    /// <summary>
    /// The writer stays in place until someone sets another, so the log collects everything the
    /// game prints from here on.
    /// </summary>
    static StringWriter Log()
    {
        var log = new StringWriter();
        Console.SetOut(log);
        return log;
    }

    /// <summary>
    /// Screen restores whichever writer was current before it, so it can be called while a Log is
    /// active without cutting that log off.
    /// </summary>
    static string Screen()
    {
        var stdout = Console.Out;
        var screen = Log();
        Player.PrintScreen();
        Console.SetOut(stdout);
        return screen.ToString();
    }

    /// <summary>Starts rounds until the first shape, which the game picks at random, is as the test needs.</summary>
    static void StartRound(Func<bool> until = null)
    {
        // The loop always plays at least one round. With no condition it plays exactly one, and
        // each retry boots again from the menu.
        do
        {
            Player.Boot();
            Player.Click("startGameBtn");
            Player.Settle();
        }
        while (until != null && !until());
    }

    static bool HasAnEmptySlot() => SlotOf(s => s == null) >= 0;

    /// <summary>
    /// The sprite named "role" is left out, so only the parts of shapes remain.
    /// </summary>
    static List<SpriteRenderer> Parts() => Object.FindObjectsOfType<SpriteRenderer>().Where(s => s.gameObject.name != "role").ToList();
    static List<Color> ShapeColours() => Parts().Select(p => p.color).Distinct().ToList();
    /// <summary>
    /// Slots run from 0 to 5. The first that matches is answered, or -1 when none does; an empty
    /// slot is seen as null.
    /// </summary>
    static int SlotOf(Func<Color?, bool> which) => Enumerable.Range(0, 6).Where(i => which(Player.Slot(i))).DefaultIfEmpty(-1).First();
    static void TapColour(Color colour) => Player.Tap(SlotOf(s => s == colour));
    /// <summary>
    /// The wrong colour is a slot colour that no part has. For example, with parts red and blue and
    /// slots red, blue and green, the tap goes to green.
    /// </summary>
    static void TapWrongColour() => Player.Tap(SlotOf(s => s is Color c && !ShapeColours().Contains(c)));

    /// <summary>A round with one shape cleared, ended by a wrong colour, and its dialog shown.</summary>
    static int GameOver()
    {
        StartRound();
        // Tapping every colour of the shape clears it before the round is lost, so the score and
        // the speed have moved from their start.
        ShapeColours().ForEach(TapColour);
        Player.Wait(1);
        TapWrongColour();
        // The 1.1 seconds give the game-over dialog time to appear.
        Player.Wait(1.1f);
        return ColorManager.inst.GetScore();
    }

    static List<Dictionary<string, object>> Rows()
    {
        List<Dictionary<string, object>> rows = null;
        // Query answers one frame later, so the short wait lets the coroutine finish. Before that,
        // rows is still null.
        Timers.inst.StartCoroutine(BmobUtils.Query("GameScore", "score", 50, r => rows = r));
        Player.Wait(0.02f);
        return rows;
    }

    [Fact]
    public void BootShowsTheMenu()
    {
        if (Fresh()) return;
        Player.Boot();
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Assert.NotEmpty(UIConfig.defaultFont);
        Assert.Contains("[startGameBtn]\n[rankBtn]\n[dingBtn]\n[soundBtn] on\n", Screen());
    }

    [Fact]
    public void StartShowsTheShapeColoursOnTheSlotsWithADecoy()
    {
        if (Fresh()) return;
        Console.SetIn(new StringReader("click startGameBtn\n"));
        var log = Log();
        Player.Main();
        // Only the last printed screen, the one after the click, is checked.
        var screen = log.ToString().Substring(log.ToString().LastIndexOf("scene: "));
        var slots = Regex.Matches(screen, @"slot \d: (RGBA.*)").Select(m => m.Groups[1].Value).ToHashSet();
        var parts = Regex.Matches(screen, @"sprite part\d: (.*)").Select(m => m.Groups[1].Value).ToHashSet();
        Assert.StartsWith("scene: Main", screen);
        Assert.NotEmpty(parts);
        // Every part colour must appear on some slot.
        Assert.Subset(slots, parts);
        // At least one slot colour belongs to no part; this is the decoy.
        Assert.Contains(slots, s => !parts.Contains(s));
    }

    [Fact]
    public void ClearingAShapeScoresItsColoursAndBringsTheNext()
    {
        if (Fresh()) return;
        // Two colours or more are needed, so that the first tap leaves the shape unfinished.
        StartRound(() => ShapeColours().Count > 1);
        var colours = ShapeColours();
        // Filled slots minus the one decoy gives the number of shape colours.
        var colorCnt = Enumerable.Range(0, 6).Count(i => Player.Slot(i) != null) - 1;
        var score = ColorManager.inst.GetScore();
        var firstParts = Parts().Where(p => p.color == colours[0]).ToList();
        TapColour(colours[0]);
        Assert.All(firstParts, p => Assert.False(p.gameObject.activeSelf));
        Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.isPlaying && p.startColor == colours[0]);
        Assert.Equal(score, ColorManager.inst.GetScore());
        colours.Skip(1).ToList().ForEach(TapColour);
        // A cleared shape adds 10 per colour; with 3 colours the score rises by 30.
        Assert.Equal(score + 10 * colorCnt, ColorManager.inst.GetScore());
        // The speed starts at 2 (see the replay test) and one cleared shape raises it to 2.1.
        Assert.Equal(2.1f, ColorManager.inst.speed, 4);
        Assert.NotEmpty(Parts());
        Assert.All(ShapeColours(), c => Assert.NotEqual(-1, SlotOf(s => s == c)));
    }

    [Fact]
    public void ScoreGrowsWithTimeAndGroundAndShapeScroll()
    {
        if (Fresh()) return;
        StartRound();
        var score = ColorManager.inst.GetScore();
        var shape = Parts()[0].transform.parent;
        var ground = Object.FindObjectsOfType<GroundMove>()[0];
        Player.Wait(0.3f);
        // 0.3 seconds of play add one point.
        Assert.Equal(score + 1, ColorManager.inst.GetScore());
        Assert.True(shape.position.x < 10.5f);
        Player.Wait(14.7f);
        Assert.True(ground.ground1Transform.position.x > ground.ground2Transform.position.x);
        Assert.InRange(ground.ground1Transform.position.x, -1.1f, -0.9f);
    }

    [Fact]
    public void AWrongColourEndsTheRoundKeepingAndSendingTheBestScore()
    {
        if (Fresh()) return;
        Player.Boot();
        // The ranking is opened and closed first, so the later game-over runs after the rank
        // dialog has been used.
        Player.Click("rankBtn");
        Player.Wait(0.1f);
        Player.Click("closeBtn");
        Player.Click("startGameBtn");
        Player.Settle();
        Player.Wait(1);
        TapWrongColour();
        var score = ColorManager.inst.GetScore();
        Assert.Equal(-1, SlotOf(s => s != null));
        Assert.Empty(Parts());
        // The best score is stored at once, but the dialog showing it waits until after the delay.
        Assert.Equal(score, PlayerPrefs.GetInt("MaxScore"));
        Assert.DoesNotContain("bestScoreTxt", Screen());
        Player.Wait(1.1f);
        Assert.Contains("scoreTxt: " + score + "\nbestScoreTxt: " + score + "\n", Screen());
        // A single row proves that ending the round sent the score for the existing player record
        // and did not add a new row.
        Assert.Equal(score, Convert.ToInt32(Rows().Single()["score"]));

        Player.Click("replayBtn");
        // A wrong tap right after replay ends a round with score 0, which must change neither the
        // best score nor the server row.
        TapWrongColour();
        Player.Wait(1.1f);
        Assert.Equal(score, PlayerPrefs.GetInt("MaxScore"));
        Assert.Equal(score, Convert.ToInt32(Rows().Single()["score"]));
        Assert.Contains("scoreTxt: 0\nbestScoreTxt: " + score + "\n", Screen());
    }

    [Fact]
    public void ReplayStartsAgainFromScoreZeroAtTheStartingSpeed()
    {
        if (Fresh()) return;
        GameOver();
        // GameOver cleared a shape, so the speed has moved above its start.
        Assert.NotEqual(2f, ColorManager.inst.speed);
        Player.Click("replayBtn");
        Assert.Equal(0, ColorManager.inst.GetScore());
        Assert.Equal(2f, ColorManager.inst.speed);
        Assert.DoesNotContain("[replayBtn]", Screen());
        Assert.Contains("sprite role:", Screen());
        Assert.NotEmpty(Parts());
    }

    [Fact]
    public void ShareSharesTheScore()
    {
        if (Fresh()) return;
        var score = GameOver();
        var log = Log();
        Player.Click("shareBtn");
        Assert.StartsWith("share: OMG!scored " + score + " points", log.ToString());
    }

    [Fact]
    public void GoBackReturnsToTheMenu()
    {
        if (Fresh()) return;
        GameOver();
        Player.Click("goBackBtn");
        Player.Settle();
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Assert.Empty(Object.FindObjectsOfType<MainUI>());
    }

    [Fact]
    public void RankingListsTheScoresHighestFirst()
    {
        if (Fresh()) return;
        Player.Boot();
        // Both inserts answer a frame later; the wait lets them land before the ranking reads the
        // table.
        Timers.inst.StartCoroutine(BmobUtils.Insert("GameScore", "{\"username\":\"Ann\",\"score\":5}", r => { }));
        Timers.inst.StartCoroutine(BmobUtils.Insert("GameScore", "{\"username\":\"Bob\",\"score\":30}", r => { }));
        Player.Wait(0.1f);
        Player.Click("rankBtn");
        Player.Settle();
        Assert.Contains("[soundBtn] on\n1 Bob 30\n2 Ann 5\n[closeBtn]\n", Screen());
        Player.Click("closeBtn");
        Assert.False(GameRole.inst.IsRankDialogShowing());
        Assert.DoesNotContain("Bob", Screen());
    }

    [Fact]
    public void RateOpensTheStorePage()
    {
        if (Fresh()) return;
        Player.Boot();
        var log = Log();
        Player.Click("dingBtn");
        // Rating is seen only through the logged OpenURL line.
        Assert.StartsWith("OpenURL: market://details?id=", log.ToString());
    }

    [Fact]
    public void SoundSwitchesOffAndOnAndMainKeepsItsMusicPausedOnReplay()
    {
        if (Fresh()) return;
        Player.Boot();
        Player.Click("soundBtn");
        Assert.Contains("[soundBtn]\n", Screen());
        Assert.False(Sounds.inst.IsMusicAndSound);
        Player.Click("soundBtn");
        Assert.Contains("[soundBtn] on\n", Screen());
        Assert.True(Sounds.inst.IsMusicAndSound);
        // The third click leaves sound off before the round starts, so the music must stay paused
        // through the game-over and the replay.
        Player.Click("soundBtn");
        Player.Click("startGameBtn");
        Player.Settle();
        var music = Object.FindObjectsOfType<AudioSource>()[0];
        Assert.False(music.isPlaying);
        TapWrongColour();
        Player.Wait(1.1f);
        Player.Click("replayBtn");
        Assert.False(music.isPlaying);
    }

    [Fact]
    public void ThePlayerRecordIsMadeOnceAndRenamed()
    {
        if (Fresh()) return;
        Player.Boot();
        // The objectId stays empty until the insert started at boot answers a frame later.
        Assert.Empty(GameRole.inst.GetObjectId());
        Player.Wait(0.1f);
        Assert.Equal(GameRole.inst.GetObjectId(), Rows().Single()["objectId"]);
        GameRole.inst.SetOwnerUserName("Ann");
        Player.Wait(0.1f);
        Assert.Equal("Ann", Rows().Single()["username"]);
    }

    [Fact]
    public void TheFifthKillScoresTheShapesOwnColoursAndSpeedStopsAtFive()
    {
        if (Fresh()) return;
        // An empty slot is required before AddKillObj is called directly.
        StartRound(HasAnEmptySlot);
        int Kill()
        {
            var score = ColorManager.inst.GetScore();
            ColorManager.inst.AddKillObj();
            return ColorManager.inst.GetScore() - score;
        }
        var first = Kill();
        Kill();
        Kill();
        Kill();
        // The fifth kill must score the same as the first.
        Assert.Equal(first, Kill());
        // Thirty-five kills in all must leave the speed held at 5.
        for (var i = 0; i < 30; i++)
        {
            Kill();
        }
        Assert.Equal(5f, ColorManager.inst.speed);
    }

    [Fact]
    public void ATapOnAnEmptySlotChangesNothing()
    {
        if (Fresh()) return;
        StartRound(HasAnEmptySlot);
        var screen = Screen();
        Player.Tap(SlotOf(s => s == null));
        Assert.Equal(screen, Screen());
    }

    [Fact]
    public void OnAnIPhoneWithoutGameCenterTheRankShowsOnlyWhenParamSaysSo()
    {
        if (Fresh()) return;
        // Setting the platform to iPhone takes the path where the rank button depends on the Param
        // table.
        Application.platform = RuntimePlatform.IPhonePlayer;
        Player.Boot();
        Player.Click("rankBtn");
        Assert.False(GameRole.inst.IsRankDialogShowing());
        Timers.inst.StartCoroutine(BmobUtils.Insert("Param", "{\"name\":\"isIosRank\",\"value\":true}", r => { }));
        Player.Wait(0.1f);
        // The second boot comes after the isIosRank row is stored, and only then does the rank
        // button open the dialog.
        Player.Boot();
        Player.Click("rankBtn");
        Assert.True(GameRole.inst.IsRankDialogShowing());
    }
}

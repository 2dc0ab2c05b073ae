/*
 * Drives the town and the ending through Harness. Slots are prepared with SaveSlot, given a
 * position and solved levels, after Launch, then started with StartSlot. Tests check townspeople
 * visibility, dialogue, camera target and the final pipe sequence. Listeners counts handlers on
 * GameHud's private solvedPuzzle delegate, so a test can see a disabled townsperson unsubscribe.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Sokoban;
using Xunit;
using static Harness;

/// <summary>The townspeople, the last puzzle and the ending.</summary>
public class TownAndEndingTests
{
    /// <summary>
    /// Twelve level numbers, covering every puzzle except "Level End".
    /// </summary>
    static readonly string[] AllButEnd = { "87", "86", "69", "75", "91", "70", "78", "92", "46", "53", "50", "55" };

    static int Listeners(GameHud hud)
    {
        // A null delegate has no subscribers and counts 0; otherwise each invocation-list entry is
        // one handler.
        Delegate d = (Delegate)typeof(GameHud).GetField("solvedPuzzle", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(hud);
        return d == null ? 0 : d.GetInvocationList().Length;
    }

    [Fact]
    public void ATownspersonShowsFromItsCountAndTurnsToThePlayerOnItsRow()
    {
        Fresh();
        StartSlot(1);
        CitizenPerson ann = Get<CitizenPerson>("Ann");
        Assert.False(ann.transform.Find("sprite").gameObject.activeSelf);
        // Ann's sprite stays hidden until this walk raises the solved count.
        Walk("D D D U U");
        Assert.True(ann.transform.Find("sprite").gameObject.activeSelf);
        Walk("U3");
        // On her row she turns sideways, flipped to x scale -1 to face the player; one row off she
        // faces forward.
        Assert.Equal("ann side sad", ann.spriteRenderer.sprite.name);
        Assert.Equal(-1f, ann.spriteRenderer.transform.localScale.x);
        Walk("D");
        Assert.Equal("ann forward sad", ann.spriteRenderer.sprite.name);
    }

    [Fact]
    public void ATownspersonAtItsDisableCountIsGoneForGood()
    {
        Fresh();
        Launch();
        SaveSlot(1, new Vector3(18, -11, 0), Levels("69", "75"));
        StartSlot(1);
        GameObject ann = Find("Ann");
        Assert.True(ann.transform.Find("sprite").gameObject.activeSelf);
        int listeners = Listeners(Hud);
        // The next solve reaches Ann's disable count: her whole object switches off and one
        // handler leaves solvedPuzzle, so a later solve at count 4 does not bring her back.
        Walk("D D D U U");
        Assert.False(ann.activeSelf);
        Assert.Equal(listeners - 1, Listeners(Hud));
        Walk("R9 D D U U");
        Assert.Equal(4, Hud.levelsSolved);
        Assert.False(ann.activeSelf);
    }

    [Fact]
    public void TalkingRunsTheLinesAndSubmitPastTheLastClosesIt()
    {
        Fresh();
        StartSlot(1);
        CitizenTrigger bob = Get<CitizenTrigger>("TalkTrigger");
        // Reaching Bob's trigger opens his dialogue, sets his voice at pitch 1.2 and moves the
        // camera to TalkSpot.
        Walk("L4 U4");
        Assert.Equal("Hello there!", Text("BobDialogueText"));
        Assert.Equal("bob", Get<Image>("TalkHead").sprite.name);
        Assert.Equal("bob voice", bob.talkSound.clip.name);
        Assert.Equal(1.2f, bob.talkSound.pitch);
        Assert.True(Player.inConversation);
        Assert.Equal("TalkSpot", Get<Camera2DFollow>("Main Camera").target.name);
        Run("press Return");
        Assert.Equal("The pipes have been dry since your uncle fell asleep.", Text("BobDialogueText"));
        // A submit past the last line destroys BobDialogue, ends the conversation and gives the
        // camera back to the player.
        Run("press Return", "press Return");
        Assert.Null(Find("BobDialogue"));
        Assert.False(Player.inConversation);
        Assert.Equal("Player", Get<Camera2DFollow>("Main Camera").target.name);
    }

    [Fact]
    public void WalkingAwayMidTalkClosesIt()
    {
        Fresh();
        StartSlot(1);
        Walk("L4 U4");
        Run("press Return");
        Assert.NotNull(Find("BobDialogue"));
        // Leaving mid-talk closes the dialogue the same way.
        Walk("D");
        Assert.Null(Find("BobDialogue"));
        Assert.False(Player.inConversation);
        Assert.Equal("Player", Get<Camera2DFollow>("Main Camera").target.name);
    }

    [Fact]
    public void TheLastPuzzleBringsOutTheFinalPipeAndItsWaterEndsTheGame()
    {
        Fresh();
        Launch();
        SaveSlot(1, new Vector3(-36, 28, 0), Levels(AllButEnd));
        SaveSlot(2, new Vector3(28, -9, 0), Levels(AllButEnd));
        // This "Level End" goes into the save SaveData holds after the two SaveSlot calls.
        Get<SaveData>("SaveData").SavePuzzles("Level End");
        StartSlot(1);
        Assert.False(Hud.GateLastLevel.activeSelf);
        Walk("U U");
        Assert.Equal("Level End", Hud.currentLevel);
        Assert.False(Hud.citizenContainer.activeSelf);
        // After 21 seconds in Level End the end song plays.
        Run("wait 21");
        Assert.Equal("end song", Find("Music").GetComponent<AudioSource>().clip.name);
        Walk("U");
        Run("wait 1.5");
        // Solving Level End brings out the final pipe and records the level as completed.
        Assert.True(Hud.finalPipe.gameObject.activeSelf);
        Assert.Contains("Level End", Hud.completedPuzzles);

        StartSlot(2);
        Assert.True(Hud.finalPipe.gameObject.activeSelf);
        Walk("U U");
        Assert.True(Hud.finalEndPipe.isFlowing);
        // Water in the final end pipe wakes the uncle; two submits finish his lines, and the
        // fin-letterbox scene loads.
        Run("wait 8");
        Assert.Equal("uncle 1", Hud.uncle.sprite.name);
        Assert.False(Hud.uncleSleepParticles.activeSelf);
        Assert.Equal("...Is that you?", Text("DialogueBoxText"));
        Run("press Return");
        Assert.Equal("The water runs again. Thank you.", Text("DialogueBoxText"));
        Run("press Return", "wait 8");
        Assert.Equal("fin-letterbox", SceneManager.GetActiveScene().name);
        SaveData save = Get<SaveData>("SaveData");
        save.LoadGame(2);
        Assert.Contains("GameOver", save.completedPuzzles);
        // The save holds GameOver and x 21, the spot a finished game starts from.
        Assert.Equal(21f, save.positions["PlayerPositionx"]);
    }

    [Fact]
    public void AGameWithEveryPuzzleSolvedButNoEndingShowsTheFinalPipeAtOnce()
    {
        Fresh();
        Launch();
        SaveSlot(1, new Vector3(18, -11, 0), Levels(AllButEnd));
        Get<SaveData>("SaveData").SavePuzzles("Level End");
        StartSlot(1);
        Run("wait 0.2");
        Assert.True(Hud.finalPipe.gameObject.activeSelf);
        Assert.True(Hud.finalStartPipeOpening.activeSelf);
        Assert.True(Hud.cameraTriggers.activeSelf);
        Assert.False(Hud.citizenContainer.activeSelf);
    }

    [Fact]
    public void AGameAfterTheEndingStartsOutsideTheUnclesHouseWithNoFinalPipe()
    {
        Fresh();
        Launch();
        string[] puzzles = new string[48];
        // Builds 48 names: the twelve from AllButEnd, fillers "Level 112" to "Level 145", "Level
        // End" at index 46 overwriting "Level 146", and "GameOver" at 47.
        for (int i = 0; i < 47; i++) puzzles[i] = i < AllButEnd.Length ? "Level " + AllButEnd[i] : "Level " + (100 + i);
        puzzles[47] = "GameOver";
        puzzles[46] = "Level End";
        SaveSlot(1, new Vector3(0, 0, 0), puzzles);
        StartSlot(1);
        Run("wait 0.2");
        // The stored (0,0,0) is not used; the game starts at (21,-9) with the dummy pipe instead
        // of the final one.
        Assert.Equal(new Vector3(21, -9, 0), PlayerAt);
        Assert.False(Hud.finalPipe.gameObject.activeSelf);
        Assert.True(Hud.dummyPipe.activeSelf);
    }
}

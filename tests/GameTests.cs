/*
 * Plays the game end to end through the Harness helpers. Each test starts from a fresh data folder
 * and engine with Fresh. Where a test needs earlier progress, it seeds a save slot through
 * SaveData while the menu is up. It then starts the slot from the menu and walks the player with
 * arrow presses, checking positions, HUD state, camera targets and saved data. SaveSlot needs a
 * launched menu, because it looks up the SaveData object in the scene, so Launch must run first.
 * Tests that must see a single frame drive Engine.Frame and Input.Hold directly instead of whole
 * commands.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Sokoban;
using Xunit;
using static Harness;

public class GameTests
{
    /// <summary>
    /// The player's cell in a new game: Walk("L") from here gives (17,-11), and other tests trace
    /// their walks from it.
    /// </summary>
    static readonly Vector3 Start = new Vector3(18, -11, 0);

    [Fact]
    public void StartingASlotFadesShowsTheLoadScreenThenTheGameWithItsProgress()
    {
        Fresh();
        Launch();
        // Slot 2 gets one solved puzzle and a player place. These later show up as levelsSolved 1,
        // as PlayerAt and as a solved pipe.
        SaveSlot(2, new Vector3(27, -12, 0), "Level 69");
        // Return skips the opening and StartButton opens the slot screen, so Slot2Button exists to
        // be clicked.
        Run("press Return", "click StartButton");

        // The slot button is clicked directly, so the frame loop below sees the whole transition
        // from its first frame.
        Program.Click(Find("Slot2Button"));
        List<string> scenes = new List<string>();
        float black = 0f;
        // A scene is appended only when it differs from the last entry, so 200 frames collapse to
        // the ordered list of distinct scenes. The fade alpha is sampled only while the menu scene
        // is active, so black keeps its last value before the switch.
        for (int i = 0; i < 200; i++)
        {
            if (SceneManager.GetActiveScene().name == "menu-letterbox") black = Get<Image>("FadeImage").canvasRenderer.GetAlpha();
            Engine.Frame();
            string scene = SceneManager.GetActiveScene().name;
            if (scenes.Count == 0 || scenes[scenes.Count - 1] != scene) scenes.Add(scene);
        }
        Assert.Equal(1f, black);
        Assert.Equal(new[] { "menu-letterbox", "load", "all_scenes-newer" }, scenes);
        Assert.Equal(2, PlayerPrefs.GetInt("LastSlotPlayed"));
        Assert.Equal(new Vector3(27, -12, 0), PlayerAt);
        // The camera keeps a fixed offset from the player: the same x, y lower by 1.4 (-12 gives
        // -13.4) and z at -14.
        Assert.Equal(new Vector3(27, -13.4f, -14), Find("Main Camera").transform.position);
        Assert.Equal(1, Hud.levelsSolved);
        Assert.Equal("WallPipe", PipeAt("Level 69", 35, -14).tag);
    }

    [Fact]
    public void Level92AndLevel46OpenGates4And5OneGateAnExit()
    {
        Fresh();
        Launch();
        // Ten main levels are saved, without 92 and 46. Solving one brings the count to eleven,
        // which closes Gates4. Solving the other makes twelve, which closes Gates5.
        SaveSlot(1, null, Levels("87", "86", "69", "75", "91", "70", "78", "53", "50", "55"));
        StartSlot(1);
        Assert.False(Hud.Gates3.activeSelf);
        Walk("D L24 D D L2 D3 R4 U L4 U2 R2 U U");
        Run("wait 5");
        Assert.False(Hud.Gates4.activeSelf);
        Assert.True(Hud.Gates5.activeSelf);

        Walk("R16 U U U D D");
        Run("wait 5");
        Assert.False(Hud.Gates5.activeSelf);
        // Twelve saved meets the last gate's count as well, but an exit opens one gate.
        Assert.True(Hud.GateLastLevel.activeSelf);

        // A bonus level does not count toward the last gate.
        SaveSlot(2, null, Levels("87", "86", "69", "75", "91", "70", "78", "92", "46", "53", "50"));
        // Slot 2 holds eleven main levels plus Bonus 1, twelve puzzles in all, yet the last gate
        // stays shut.
        Get<SaveData>("SaveData").SavePuzzles("Bonus 1");
        StartSlot(2);
        Assert.True(Hud.GateLastLevel.activeSelf);
    }

    [Fact]
    public void SettingsReachTheGame()
    {
        Fresh();
        Launch();
        // Prefs set after this launch are still read, because StartSlot launches the program
        // again.
        PlayerPrefs.SetInt("aaOn", 0);
        PlayerPrefs.SetInt("moveSpeed", 10);
        StartSlot(1);
        Assert.False(Get<PostProcessingBehaviour>("Main Camera").enabled);
        // Launch resets moveSpeed to 7, so reading 10 shows the game took the saved preference.
        Assert.Equal(10f, PlayerController.moveSpeed);
        Walk("D D");
        CubeController piece = PipeAt("Level 87", 18, -14).GetComponent<CubeController>();
        int frames = 0;
        // Down is held for exactly one frame and then released, so one push starts. The loop
        // counts frames until the piece stops moving.
        Input.Hold(KeyCode.DownArrow);
        Engine.Frame();
        Input.Hold();
        while (piece.isMoving) { Engine.Frame(); frames++; }
        Assert.InRange(frames, 3, 6);
    }

    [Fact]
    public void WalkingMovesACellAtATimeAndWallsNudgeBack()
    {
        Fresh();
        StartSlot(1);
        Assert.Equal(Start, PlayerAt);
        Walk("L");
        Assert.Equal(new Vector3(17, -11, 0), PlayerAt);
        // The camera is checked with a 0.01 tolerance rather than exact equality. Its target is
        // the new cell with the usual offset of -1.4 in y and -14 in z.
        Run("wait 2");
        Assert.True((new Vector3(17, -12.4f, -14) - Find("Main Camera").transform.position).magnitude < 0.01f);

        Walk("D");
        // From (17,-12) a further Down meets a wall. Right after the press the player is off that
        // cell and the blocked clip plays. After 0.2 seconds the player is back on it.
        Program.Press(new[] { KeyCode.DownArrow });
        Assert.NotEqual(new Vector3(17, -12, 0), PlayerAt);
        Assert.Equal("blocked", Player.GetComponent<AudioSource>().clip.name);
        Run("wait 0.2");
        Assert.Equal(new Vector3(17, -12, 0), PlayerAt);
    }

    [Fact]
    public void EnteringShowsTheTitleAndPipesAndLeavingHidesThem()
    {
        Fresh();
        StartSlot(1);
        // The reference is taken before entering because Pipes starts inactive, and
        // GameObject.Find does not return inactive objects.
        GameObject pipes = Find("Level 87").transform.Find("Pipes").gameObject;
        Assert.False(pipes.activeSelf);
        Walk("D D");
        Assert.True(Player.isInPuzzle);
        Assert.True(pipes.activeSelf);
        Assert.Equal("FIRST STEPS", Text("LevelTitle"));
        // Inside a puzzle the camera follows CameraSpot. Once the player leaves, it follows the
        // player again.
        Assert.Equal("CameraSpot", Get<Camera2DFollow>("Main Camera").target.name);
        Assert.Equal("Level 87", Hud.currentLevel);

        Walk("U");
        Assert.False(Player.isInPuzzle);
        Assert.False(pipes.activeSelf);
        Assert.Equal("Player", Get<Camera2DFollow>("Main Camera").target.name);
    }

    [Fact]
    public void APushMovesThePieceAndWaterSolvesThePuzzle()
    {
        Fresh();
        StartSlot(1);
        Walk("D D");
        GameObject piece = PipeAt("Level 87", 18, -14);
        // The end pipe at (20,-15) is not flowing until the pushed piece links it.
        WaterController end = PipeAt("Level 87", 20, -15).GetComponent<WaterController>();
        Assert.False(end.isFlowing);
        // The push moves the piece from (18,-14) to (18,-15), and the player takes the piece's old
        // cell.
        Walk("D");
        Assert.Equal(new Vector3(18, -14, 0), PlayerAt);
        Assert.Equal(new Vector3(18, -15, 0), piece.transform.position);
        Assert.True(piece.GetComponent<WaterController>().isFlowing);
        Assert.True(end.isFlowing);
        Run("wait 1.2");
        Assert.True(Player.youDidIt);
        Color solved = Hud.pipeMaterial.color;
        Color shown = piece.transform.GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material.color;
        // The solved piece's mesh shows the HUD pipe colour raised by 0.1 on each channel, with
        // alpha 1.
        Assert.Equal(new Color(solved.r + 0.1f, solved.g + 0.1f, solved.b + 0.1f, 1f), shown);
        Assert.True(end.transform.Find("SuccessHum").GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void LeavingSolvedSavesCountsAndTheLastOfFiveOpensTheGate()
    {
        string dir = Fresh();
        Launch();
        // Four levels are saved, so solving Level 87 makes five, the count at which Gates1 is
        // deactivated.
        SaveSlot(1, null, Levels("86", "69", "75", "91"));
        StartSlot(1);
        int told = 0;
        // solvedPuzzle must fire exactly once, for the one newly solved puzzle.
        Hud.solvedPuzzle += () => told++;
        Assert.True(Hud.Gates1.activeSelf);
        // D D enters, D pushes and solves, and U U walks back out.
        Walk("D D D U U");
        Assert.Contains("Level 87", Hud.completedPuzzles);
        Assert.Equal(1, told);
        Assert.Equal(5, Hud.levelsSolved);
        Assert.Equal("5 / 13", Hud.mainCountText.text);
        Assert.False(Hud.Gates1.activeSelf);
        Assert.True(Hud.ghostUncle.activeSelf);
        Assert.Equal("Player", Get<Camera2DFollow>("Main Camera").target.name);

        SaveData save = Get<SaveData>("SaveData");
        // Reloading slot 1 reads the data written on leaving. The piece is keyed by its start cell
        // 18,-14 and now stores x 18 and y -15.
        save.LoadGame(1);
        Assert.Contains("Level 87", save.completedPuzzles);
        Assert.Equal(18f, save.positions["Positionpipe18.-14.0x"]);
        Assert.Equal(-15f, save.positions["Positionpipe18.-14.0y"]);
    }

    [Fact]
    public void SolvedPuzzleIsShownSolvedAfterAReload()
    {
        Fresh();
        StartSlot(1);
        Walk("D D D U U");
        // StartSlot relaunches the program on the same data folder, so everything below comes from
        // the save.
        StartSlot(1);
        GameObject piece = PipeAt("Level 87", 18, -15);
        Assert.NotNull(piece);
        Assert.Equal("WallPipe", piece.tag);
        Assert.True(Find("Level 87").transform.Find("Pipes").gameObject.activeSelf);
        // The player reappears at (18,-12), the cell reached by walking out.
        Assert.Equal(new Vector3(18, -12, 0), PlayerAt);
        // Stepping toward the solved puzzle shows UnsolveText instead of entering.
        Walk("D");
        Assert.False(Player.isInPuzzle);
        Assert.NotNull(Find("UnsolveText"));
    }

    [Fact]
    public void UndoRedoAndRestartStepThroughTheMoves()
    {
        // EnterLevel86 leaves the player at (27,-13) above the column of pieces a (27,-14) and b
        // (27,-15).
        EnterLevel86();
        GameObject a = PipeAt("Level 86", 27, -14), b = PipeAt("Level 86", 27, -15);
        // Down pushes the whole column one cell, so a goes to -15 and b to -16. Left then moves
        // the player to (26,-14).
        Walk("D L");
        Assert.Equal(new Vector3(26, -14, 0), PlayerAt);
        Assert.Equal(new Vector3(27, -15, 0), a.transform.position);
        Run("press Z");
        Assert.Equal(new Vector3(27, -14, 0), PlayerAt);
        Run("press Z");
        Assert.Equal(new Vector3(27, -13, 0), PlayerAt);
        Assert.Equal(new Vector3(27, -14, 0), a.transform.position);
        Assert.Equal(new Vector3(27, -15, 0), b.transform.position);
        Run("press X");
        Assert.Equal(new Vector3(27, -14, 0), PlayerAt);
        Assert.Equal(new Vector3(27, -16, 0), b.transform.position);
        // Restart returns the player and pieces to the level's start, and the HUD plays the can
        // clip.
        Run("press R");
        Assert.Equal(new Vector3(27, -13, 0), PlayerAt);
        Assert.Equal(new Vector3(27, -14, 0), a.transform.position);
        Assert.Equal("can", Hud.GetComponent<AudioSource>().clip.name);
        // The restart dropped the undone step: redo after an undo comes back to the restart.
        Run("press Z", "press X");
        Assert.Equal(new Vector3(27, -13, 0), PlayerAt);
    }

    [Fact]
    public void ReplayingASolvedPuzzleMakesItsPipesLiveAgain()
    {
        Fresh();
        StartSlot(1);
        Walk("D D D U U");
        Walk("D");
        // On a solved puzzle R unsolves it. The piece at (18,-14) turns back into an enabled Crate
        // that a push moves to (18,-15).
        Assert.True(Player.canUnsolve);
        Assert.Equal("FIRST STEPS", Text("LevelTitle"));
        Run("press R");
        Assert.True(Player.isInPuzzle);
        GameObject piece = PipeAt("Level 87", 18, -14);
        Assert.NotNull(piece);
        Assert.Equal("Crate", piece.tag);
        Assert.True(piece.GetComponent<CubeController>().enabled);
        Walk("D");
        Assert.Equal(new Vector3(18, -15, 0), piece.transform.position);
    }

    [Fact]
    public void ANewGameWelcomesThenHintsAtPushing()
    {
        Fresh();
        StartSlot(1);
        // 1.6 seconds into a new game the welcome text is fully shown.
        Run("wait 1.6");
        Assert.Equal("WELCOME HOME!", Text("WelcomeText"));
        Assert.Equal(1f, Get<Text>("WelcomeText").canvasRenderer.GetAlpha());
        Walk("D D");
        Run("wait 1.6");
        // Entering the first puzzle removes the welcome text and brings up the push hint.
        Assert.Null(Find("WelcomeText"));
        Assert.NotNull(Find("PushHint"));
    }

    [Fact]
    public void SoBrokenKeysShowTheTextAndKeepOnlyPushes()
    {
        Fresh();
        StartSlot(1);
        Run("press S+O+B+R+K+E+N");
        Text text = Get<Text>("SoBrokenText");
        Assert.True(text.gameObject.activeSelf);
        // At 5.3 seconds the text is mid-fade, with alpha between 0.05 and 0.95. By 5.8 seconds it
        // is deactivated.
        Run("wait 5.3");
        Assert.True(text.gameObject.activeSelf);
        Assert.InRange(text.canvasRenderer.GetAlpha(), 0.05f, 0.95f);
        Run("wait 0.5");
        Assert.False(text.gameObject.activeSelf);

        Walk("D D");
        // Afterwards a push adds one undo entry but a plain step back up adds none.
        int steps = Player.undoPositions.Count;
        Walk("D");
        Assert.Equal(steps + 1, Player.undoPositions.Count);
        Walk("U");
        Assert.Equal(steps + 1, Player.undoPositions.Count);
    }
}

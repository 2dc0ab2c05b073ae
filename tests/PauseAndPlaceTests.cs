/*
 * Plays a started slot and checks the pause menu and places in the world. It covers what pausing
 * changes (time scale, master volume, cameras), fast travel and where it is offered, and what exit
 * saves. It also covers triggers that switch music, footsteps, the hut and the camera, and the
 * return of a player who strays off the map.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Sokoban;
using Xunit;
using static Harness;

/// <summary>The pause menu, fast travel, and the places in the world.</summary>
public class PauseAndPlaceTests
{
    /// <summary>
    /// Reads VolumeMaster from the HUD's mixer: -80 while paused and 0 while playing.
    /// </summary>
    static float Master()
    {
        float v;
        Hud.masterMixer.GetFloat("VolumeMaster", out v);
        return v;
    }

    [Fact]
    public void PauseStopsTimeAndItsButtonsWork()
    {
        Fresh();
        StartSlot(1);
        Run("press Escape");
        Assert.True(Hud.isPaused);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(-80f, Master());
        Assert.True(Hud.camPause.enabled);
        Assert.False(Hud.camMain.enabled);
        Assert.Equal("0 / 13", Text("CountText"));
        Assert.Equal("ContinueButton", Selected);
        // While paused, arrow presses leave the player on the start cell.
        Walk("L");
        Assert.Equal(new Vector3(18, -11, 0), PlayerAt);

        Run("click ControlsButton");
        Assert.Null(Find("PauseMenu"));
        Assert.NotNull(Find("ControlsText"));
        Run("press Escape");
        Assert.NotNull(Find("PauseMenu"));
        Run("click ContinueButton");
        Assert.False(Hud.isPaused);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0f, Master());

        // Fast travel unpauses and moves the player. Exiting then restores time scale 1, and the
        // slot restarts at the travelled place.
        Run("press Escape", "click FastTravel3");
        Assert.Equal(new Vector3(41, 54, 0), PlayerAt);
        Assert.False(Hud.isPaused);
        Run("press Escape", "click ExitButton");
        Assert.Equal("menu-letterbox", SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
        StartSlot(1);
        Assert.Equal(new Vector3(41, 54, 0), PlayerAt);
    }

    [Fact]
    public void PlacesChangeTheMusicTheFootstepsTheHutAndSendTheStrayBack()
    {
        Fresh();
        StartSlot(1);
        AudioSource music = Find("Music").GetComponent<AudioSource>();
        Walk("L4");
        // After 21 seconds four cells west, the west song has replaced home at full volume.
        Run("wait 21");
        Assert.Equal("west", music.clip.name);
        Assert.Equal(1f, music.volume);

        Walk("R7 U3");
        Assert.Equal("null", Player.currentWalkSound);
        Assert.False(Hud.hutInterior.activeSelf);
        // From (21,-8), one Up enters the hut. Footsteps turn to Wood, the interior replaces the
        // exterior, and the camera holds on CamPosition.
        Walk("U");
        Assert.Equal("Wood", Player.currentWalkSound);
        Assert.True(Hud.hutInterior.activeSelf);
        Assert.False(Hud.hutExterior.activeSelf);
        Assert.Equal("CamPosition", Get<Camera2DFollow>("Main Camera").target.name);
        Walk("D2");
        Assert.False(Hud.hutInterior.activeSelf);
        Assert.Equal("Player", Get<Camera2DFollow>("Main Camera").target.name);

        // From (21,-9) the walk heads to (32,-21), but the player is sent back to the start cell,
        // outside any puzzle, with empty level text.
        Walk("D2 R11 D10");
        Assert.Equal(new Vector3(18, -11, 0), PlayerAt);
        Assert.False(Player.isInPuzzle);
        Assert.Equal("", Player.levelText.text);
    }

    [Fact]
    public void ACameraTriggerHoldsTheCamera()
    {
        Fresh();
        Launch();
        // With thirteen solved, including Level End, the walk enters a camera trigger. The camera
        // stays at (28,-7,-14) even after a step left.
        SaveSlot(1, null, Levels("87", "86", "69", "75", "91", "70", "78", "92", "46", "53", "50", "55", "End"));
        StartSlot(1);
        Walk("D R10 U2");
        Assert.Equal("CameraPosition", Get<Camera2DFollow>("Main Camera").target.name);
        Assert.True(Hud.finalColliders.activeSelf);
        Walk("L");
        Run("wait 1");
        Assert.Equal(new Vector3(28, -7, -14), Find("Main Camera").transform.position);
    }

    [Fact]
    public void PauseCountsBonusPuzzlesApart()
    {
        Fresh();
        Launch();
        SaveSlot(1, null, "Level 87");
        SaveSlot(2, null, "Level 87", "Bonus 1");
        StartSlot(1);
        Run("press Escape");
        // The pause count shows main puzzles over 13 and appends +1 for the one bonus puzzle.
        Assert.Equal("1 / 13", Text("CountText"));
        StartSlot(2);
        Run("press Escape");
        Assert.Equal("1 / 13 +1", Text("CountText"));
    }

    [Fact]
    public void FastTravelIsHiddenInsideAPuzzleAndFarWest()
    {
        Fresh();
        Launch();
        // Slot 2 starts far west at (-80,-11). There fast travel is hidden, as it is inside a
        // puzzle, and the pause camera sits at a fixed spot.
        SaveSlot(2, new Vector3(-80, -11, 0));
        StartSlot(1);
        Walk("D D");
        Run("press Escape");
        Assert.Null(Find("FastTravel"));
        StartSlot(2);
        Run("press Escape");
        Assert.Null(Find("FastTravel"));
        Assert.Equal(new Vector3(-147, -67, -48), Hud.camPause.transform.position);
    }

    [Fact]
    public void FastTravelOutOfAPuzzleClearsItsHistory()
    {
        // Escape pressed in the very frame in which the puzzle finishes flickering in: the
        // pause menu still offers fast travel while the player is already in the puzzle.
        int flicker = 0;
        // The first attempt records the frame on which the player enters the puzzle. The second
        // replays the same inputs and holds Escape on exactly that frame, so the pause menu opens
        // as the player enters.
        for (int attempt = 0; attempt < 2; attempt++)
        {
            Fresh();
            StartSlot(1);
            Walk("D L8 D D U U");
            Assert.False(Player.isInPuzzle);
            Input.Hold(KeyCode.DownArrow);
            Engine.Frame();
            Input.Hold();
            // Steps at most 99 frames after the one-frame Down press, stopping on entry.
            for (int frame = 1; frame < 100 && !Player.isInPuzzle; frame++)
            {
                if (attempt == 1 && frame == flicker) Input.Hold(KeyCode.Escape);
                Engine.Frame();
                if (Player.isInPuzzle) flicker = frame;
            }
        }
        Input.Hold();
        Assert.True(Player.isInPuzzle, "in puzzle");
        Assert.True(Hud.isPaused, "paused at frame " + flicker);
        GameObject piece = PipeAt("Level 70", 10, -15);
        Assert.True(Player.undoPositions.Count > 2);
        // Fast travel from inside must leave the puzzle and cut the undo history to one entry at
        // index 0. The piece at (10,-15) must also be put back at (10,-14).
        Run("click FastTravel1");
        Assert.False(Player.isInPuzzle);
        Assert.Equal(new Vector3(40, 19, 0), PlayerAt);
        Assert.Single(Player.undoPositions);
        Assert.Equal(0, Hud.undoPositionIndex);
        Assert.Equal(new Vector3(10, -14, 0), piece.transform.position);
    }

    [Fact]
    public void ExitSavesThePlayersPlaceOnlyOutsideAPuzzle()
    {
        Fresh();
        StartSlot(1);
        // Exiting outside a puzzle saves (16,-11). Exiting after a push inside Level 87 keeps
        // (18,-12), the last cell outside it.
        Walk("L2");
        Run("press Escape", "click ExitButton");
        StartSlot(1);
        Assert.Equal(new Vector3(16, -11, 0), PlayerAt);
        Walk("R2 D D D");
        Run("press Escape", "click ExitButton");
        StartSlot(1);
        Assert.Equal(new Vector3(18, -12, 0), PlayerAt);
    }

    [Fact]
    public void ATriggerForTheSongPlayingFadesItBackUp()
    {
        Fresh();
        StartSlot(1);
        AudioSource music = Find("Music").GetComponent<AudioSource>();
        // Four steps west start fading home out. Two steps back re-enter its trigger, so home
        // returns to full volume and keeps playing.
        Walk("L4");
        Run("wait 3");
        Assert.True(music.volume < 0.9f);
        Assert.Equal("home", music.clip.name);
        Walk("R2");
        Run("wait 6");
        Assert.Equal("home", music.clip.name);
        Assert.Equal(1f, music.volume);
        Assert.True(music.isPlaying);
    }
}

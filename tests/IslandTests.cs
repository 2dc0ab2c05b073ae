/*
 * Checks the bonus island through seeded saves. StartWithBonus gives slot 1 the first n bonus
 * puzzles and a place, can mark the ship as already raised, then starts the slot. Tests walk, wait
 * or step frames and check the ship (LevelSet3), its bridge and gate, the camera target and the
 * save. They also check the departure that ends in the fin-letterbox scene.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Sokoban;
using Xunit;
using static Harness;

/// <summary>The bonus island, the ship and the departure.</summary>
public class IslandTests
{
    /// <summary>Saves slot 1 with the first n bonus puzzles solved and the player's place, then starts it.</summary>
    static void StartWithBonus(int n, Vector3 place, bool shipAppeared = false)
    {
        Fresh();
        Launch();
        SaveSlot(1, place, Numbered("Bonus ", 1, n));
        if (shipAppeared)
        {
            // The marker is stored as a position with a zero vector, which the tests find as the
            // key ShipAppearedx.
            Get<SaveData>("SaveData").AddPosition("ShipAppeared", Vector3.zero);
            Get<SaveData>("SaveData").SavePositions();
        }
        StartSlot(1);
    }

    static LevelSet3 Ship { get { return Get<LevelSet3>("LevelSet3Child"); } }

    [Fact]
    public void EightBonusPuzzlesRaiseTheShipOnceAndOpenTheWayOntoIt()
    {
        // Seven bonus puzzles are saved, so the walk solves the eighth. That raises the ship,
        // activates its bridge and gate, and removes Cube (2) and OutOfBounds (10). levelsSolved
        // stays 0 because bonus puzzles are counted apart.
        StartWithBonus(7, new Vector3(-131, -12, 0));
        Assert.False(Find("LevelSet3Child").transform.GetChild(0).gameObject.activeSelf);
        Assert.NotNull(Find("Cube (2)"));
        Walk("D D U U");
        Assert.Equal(0, Hud.levelsSolved);
        Assert.True(Ship.transform.GetChild(0).gameObject.activeSelf);
        Assert.True(Ship.bridge.activeSelf);
        Assert.True(Ship.gate.activeSelf);
        Assert.Null(Find("Cube (2)"));
        Assert.Null(Find("OutOfBounds (10)"));
        Assert.True(Get<SaveData>("SaveData").positions.ContainsKey("ShipAppearedx"));
        Assert.False(Hud.isAnimating);
        // Starting from (-131,-12), R39 D10 lands on (-92,-22), which shows the way onto the ship
        // is open.
        Walk("R39 D10");
        Assert.Equal(new Vector3(-92, -22, 0), PlayerAt);
    }

    [Fact]
    public void TheShipRisesOnlyOnce()
    {
        StartWithBonus(8, new Vector3(-92, -12, 0));
        Assert.True(Ship.brakeSource.isPlaying);
        Assert.True(Get<SaveData>("SaveData").positions.ContainsKey("ShipAppearedx"));
        // Without the marker the ship rose with its brake sound. With it, the ship starts in
        // place, silent, with the bridge active.
        StartWithBonus(8, new Vector3(-92, -12, 0), true);
        Assert.False(Ship.humSource.isPlaying);
        Assert.False(Ship.brakeSource.isPlaying);
        Assert.True(Ship.bridge.activeSelf);
        Walk("D10");
        Assert.Equal(new Vector3(-92, -22, 0), PlayerAt);
    }

    [Fact]
    public void TheShipsGateOpensAtNineNotEight()
    {
        // With eight solved the gate stands. Solving the ship's puzzle makes nine, and 0.2 seconds
        // later the gate object is deactivated.
        StartWithBonus(8, new Vector3(-92, -22, 0), true);
        Walk("D L5 D2");
        Assert.True(Ship.gate.activeSelf);
        Walk("D D U U");
        Assert.Contains("Bonus 9", Hud.completedPuzzles);
        Run("wait 0.2");
        Assert.False(Ship.gate.activeSelf);
        Assert.Equal(9, Hud.levelsBoniSolved);
    }

    [Fact]
    public void TheCabinWithABonusPuzzleUnsolvedOnlyMovesTheCamera()
    {
        // Nine solved leaves one bonus puzzle, so the cabin only moves the camera to CabinCamSpot
        // and no animation runs.
        StartWithBonus(9, new Vector3(-87, -30, 0), true);
        Walk("D R D2");
        Assert.Equal("CabinCamSpot", Get<Camera2DFollow>("Main Camera").target.name);
        Run("wait 2");
        Assert.False(Hud.isAnimating);
        Walk("U");
        Assert.Equal("Player", Get<Camera2DFollow>("Main Camera").target.name);
    }

    [Fact]
    public void EveryBonusPuzzleSolvedTheCabinPlaysTheDeparture()
    {
        // With ten solved, entering the cabin saves EndAnimed at once, parents the player to the
        // ship and swaps the world objects.
        StartWithBonus(10, new Vector3(-87, -30, 0), true);
        Walk("D R D2");
        SaveData save = Get<SaveData>("SaveData");
        Assert.True(save.positions.ContainsKey("EndAnimedx"));
        Assert.Null(Find("Citizens"));
        Assert.Null(Find("Boat"));
        Assert.NotNull(Find("Islander"));
        Assert.NotNull(Find("WorldMap"));
        Assert.Equal(Ship.transform, Player.transform.parent);
        Assert.True(Ship.transform.position.z <= -8);
        bool first = false, second = false;
        // Steps at most 1800 frames, stopping once fin-letterbox is active. The flags record
        // whether each end text existed at any frame.
        for (int i = 0; i < 60 * 30 && SceneManager.GetActiveScene().name != "fin-letterbox"; i++)
        {
            Engine.Frame();
            first |= Find("EndText1") != null;
            second |= Find("EndText2") != null;
        }
        Assert.True(first && second);
        Assert.Equal("fin-letterbox", SceneManager.GetActiveScene().name);
        save.LoadGame(1);
        Assert.True(save.positions.ContainsKey("EndAnimedx"));
    }
}

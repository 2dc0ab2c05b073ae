/*
 * Checks piece rules in the puzzles left of slot 1's start. Each test enters a level through
 * Enter, finds a piece with PipeAt by level name and cell, walks, then asserts tile positions,
 * water flow, clang clips and undo. Multi-tile pieces are checked child by child through TileAt.
 * In these asserts a tile at z 1 is sunk in a hole and one at z -1 is raised.
 */
using UnityEngine;
using Sokoban;
using Xunit;
using static Harness;

/// <summary>Tipping, holes, falling, magnets and stacks, in the rule puzzles left of the start point.</summary>
public class PieceRuleTests
{
    /// <summary>Starts slot 1 and walks into the level whose entrance is at that x, below or above the path.</summary>
    static void Enter(int entranceX, bool fromBelow)
    {
        Fresh();
        StartSlot(1);
        // With fromBelow false the walk first steps down a row and ends with D into the level;
        // otherwise it stays on the start row and ends with U.
        if (!fromBelow) Walk("D");
        // The start is at x 18, so entranceX 2 walks "L16" and entranceX -6 walks "L24" before the
        // last step.
        Walk("L" + (18 - entranceX) + (fromBelow ? " U" : " D"));
    }

    /// <summary>
    /// This is the world position, so it includes both the piece's move and its tip.
    /// </summary>
    static Vector3 TileAt(GameObject pipe, int child) { return pipe.transform.GetChild(child).position; }

    [Fact]
    public void AnLPushedAtItsJointTipsIntoTheHolesAndFillsThem()
    {
        Enter(2, false);
        GameObject l = PipeAt("Level 78", 2, -14);
        // Pushed at its joint, the L tips: tile 0 stays at z 0 while tiles 1 and 2 drop to z 1
        // into the two holes.
        Walk("D");
        Assert.True(l.GetComponent<CubeController>().rotateIntoHole);
        Assert.Equal(new Vector3(2, -15, 0), TileAt(l, 0));
        Assert.Equal(new Vector3(2, -15, 1), TileAt(l, 1));
        Assert.Equal(new Vector3(3, -15, 1), TileAt(l, 2));
        Walk("R D D");
        Assert.Equal(new Vector3(3, -16, 0), PlayerAt);
        Assert.True(PipeAt("Level 78", 2, -17).GetComponent<WaterController>().isFlowing);
    }

    [Fact]
    public void APieceFallingOntoThePlayerKillsItAndUndoBringsItBack()
    {
        Enter(-6, true);
        GameObject raised = PipeAt("Level 50", -6, -9);
        // The raised piece drops from z -1 to z 0 and DeadText appears; the R that follows leaves
        // the player in place.
        Walk("U U");
        Assert.Equal(new Vector3(-6, -8, 0), PlayerAt);
        Assert.Equal(new Vector3(-6, -9, 0), TileAt(raised, 0));
        Assert.NotNull(Find("DeadText"));
        Walk("R");
        Assert.Equal(new Vector3(-6, -8, 0), PlayerAt);

        // One undo removes DeadText, lifts the piece back to z -1 and returns a player that can
        // move again.
        Run("press Z");
        Assert.Null(Find("DeadText"));
        Assert.Equal(new Vector3(-6, -9, -1), TileAt(raised, 0));
        Walk("R");
        Assert.Equal(new Vector3(-5, -9, 0), PlayerAt);
    }

    [Fact]
    public void APlainPieceDropsIntoAHoleAndThePlayerWalksOverIt()
    {
        Enter(10, false);
        GameObject piece = PipeAt("Level 70", 10, -14);
        Walk("L");
        Assert.Equal(new Vector3(10, -13, 0), PlayerAt);
        // The piece drops into the hole at (10,-15) and lies at z 1, so the next D walks over it.
        Walk("D");
        Assert.Equal(new Vector3(10, -15, 1), piece.transform.position);
        Walk("D");
        Assert.Equal(new Vector3(10, -15, 0), PlayerAt);
        Walk("D");
        Assert.True(PipeAt("Level 70", 12, -17).GetComponent<WaterController>().isFlowing);
        // Three undos unwind the three D moves.
        Run("press Z", "press Z", "press Z");
        Assert.Equal(new Vector3(10, -14, 0), piece.transform.position);
        Assert.Equal(new Vector3(10, -13, 0), PlayerAt);
    }

    [Fact]
    public void AStandingLWithAWallOnItsLandingLeansAndSwingsBackWithTheHedgeClang()
    {
        Enter(2, true);
        GameObject l = PipeAt("Level 53", 2, -9);
        // A wall on the landing cell stops the full turn, so tile 1 rises to z -1 and the hedge
        // clip plays on hitMetalSource.
        Walk("U");
        Assert.Equal(new Vector3(2, -8, 0), TileAt(l, 0));
        Assert.Equal(new Vector3(2, -8, -1), TileAt(l, 1));
        Assert.Equal("hit hedge", Hud.hitMetalSource.clip.name);
        Assert.True(Hud.hitMetalSource.isPlaying);
    }

    [Fact]
    public void APieceTooLongForAFullTurnOnlyLeansWithTheMetalClang()
    {
        Enter(2, true);
        GameObject l = PipeAt("Level 53", 4, -8);
        Walk("U R R");
        // Stopped here so that the isPlaying check below reflects only this push.
        Hud.hitMetalSource.Stop();
        Walk("U");
        Assert.Equal(new Vector3(4, -7, 0), TileAt(l, 0));
        Assert.Equal(new Vector3(5, -5, 0), TileAt(l, 3));
        // The piece moves up one cell, but its euler angles stay zero, so it leans without staying
        // turned.
        Assert.Equal(Vector3.zero, l.transform.eulerAngles);
        Assert.Equal("hit metal", Hud.hitMetalSource.clip.name);
        Assert.True(Hud.hitMetalSource.isPlaying);
    }

    [Fact]
    public void MagneticPiecesMoveAndFallAsOneAndABlockedOneHoldsTheOther()
    {
        Enter(-13, true);
        GameObject a = PipeAt("Level 55", -13, -8), b = PipeAt("Level 55", -12, -8);
        GameObject c = PipeAt("Level 55", -16, -8), d = PipeAt("Level 55", -15, -8);
        // Pushing a carries b along, and two more U steps drop both into holes at z 1.
        Walk("U U");
        Assert.Equal(new Vector3(-12, -7, 0), b.transform.position);
        Walk("U U");
        Assert.Equal(new Vector3(-13, -5, 1), a.transform.position);
        Assert.Equal(new Vector3(-12, -5, 1), b.transform.position);

        // Pushing c against the blocked d fails, so the player stops at (-16,-9) and both pieces
        // stay on row -8.
        Walk("D3 L3 U");
        Assert.Equal(new Vector3(-16, -9, 0), PlayerAt);
        Assert.Equal(new Vector3(-16, -8, 0), c.transform.position);
        Assert.Equal(new Vector3(-15, -8, 0), d.transform.position);
    }

    [Fact]
    public void APieceRestingOnAnotherIsCarriedAlong()
    {
        Enter(-6, true);
        GameObject top = PipeAt("Level 50", -5, -9);
        Walk("U R U");
        // The top piece ends at (-5,-7,-1), over the piece now at (-5,-7), so it was carried with
        // it.
        Assert.Equal(new Vector3(-5, -8, 0), PlayerAt);
        Assert.Equal(new Vector3(-5, -7, 0), PipeAt("Level 50", -5, -7).transform.position);
        Assert.Equal(new Vector3(-5, -7, -1), TileAt(top, 0));
    }

    [Fact]
    public void AnSWhosePivotIsOffTheAxisTipsInPlaceAndUndoPutsItsTilesBack()
    {
        Enter(-6, false);
        GameObject s = PipeAt("Level 92", -6, -16);
        Vector3[] before = new Vector3[4];
        // Child offsets are saved because undo must restore them as well as the root position and
        // rotation.
        for (int i = 0; i < 4; i++) before[i] = s.transform.GetChild(i).localPosition;
        Walk("D");
        // Tipping in place spreads the tiles over row -15, two of them at z 1, instead of shifting
        // the S down.
        Assert.Equal(new Vector3(-5, -15, 0), TileAt(s, 0));
        Assert.Equal(new Vector3(-6, -15, 0), TileAt(s, 1));
        Assert.Equal(new Vector3(-5, -15, 1), TileAt(s, 2));
        Assert.Equal(new Vector3(-4, -15, 1), TileAt(s, 3));

        Run("press Z");
        Assert.Equal(new Vector3(-6, -16, 0), s.transform.position);
        Assert.Equal(Vector3.zero, s.transform.eulerAngles);
        for (int i = 0; i < 4; i++) Assert.Equal(before[i], s.transform.GetChild(i).localPosition);
        Assert.Equal(new Vector3(-6, -14, 0), TileAt(s, 1));
    }
}

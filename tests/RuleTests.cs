/*
 * Checks the rules that pushing, water and the undo history rest on, all in Level 86 reached
 * through EnterLevel86, plus the ReplaceAt string helper. Z undoes and X redoes. A refused undo or
 * redo shows as the "cant" clip on the HUD's AudioSource.
 */
using UnityEngine;
using Sokoban;
using Xunit;
using static Harness;

/// <summary>The rules that pushing, water and undo rest on.</summary>
public class RuleTests
{
    [Fact]
    public void PushesIntoAWallAStartOrAnEndPipeAreRefused()
    {
        EnterLevel86();
        GameObject b = PipeAt("Level 86", 27, -15), c = PipeAt("Level 86", 25, -16), d = PipeAt("Level 86", 29, -16);
        Walk("D");
        Assert.Equal(new Vector3(27, -16, 0), b.transform.position);
        // b already sits at -16, so a second push is refused and the player stays at -14.
        Walk("D");
        Assert.Equal(new Vector3(27, -14, 0), PlayerAt);
        Assert.Equal(new Vector3(27, -16, 0), b.transform.position);

        // c is pushed right into the start pipe at (26,-16) and does not move.
        Walk("L3 D2 R");
        Assert.Equal(new Vector3(24, -16, 0), PlayerAt);
        Assert.Equal(new Vector3(25, -16, 0), c.transform.position);

        // d is pushed left into the end pipe at (28,-16); the player's "blocked" clip marks the
        // refusal.
        Walk("U2 R6 D2 L");
        Assert.Equal(new Vector3(30, -16, 0), PlayerAt);
        Assert.Equal(new Vector3(29, -16, 0), d.transform.position);
        Assert.Equal("blocked", Player.GetComponent<AudioSource>().clip.name);
    }

    [Fact]
    public void WaterShowsAtAnOpeningThatMeetsNothing()
    {
        EnterLevel86();
        GameObject start = PipeAt("Level 86", 26, -16);
        GameObject startOpening = start.transform.GetChild(0).Find("Opening").gameObject;
        GameObject end = PipeAt("Level 86", 28, -16);
        Assert.True(startOpening.activeSelf);
        Assert.False(end.GetComponent<WaterController>().isFlowing);
        Assert.False(Player.youDidIt);
        Walk("D");
        // With b pushed between start and end, the start's Opening hides and the end pipe flows.
        Assert.False(startOpening.activeSelf);
        Assert.True(end.GetComponent<WaterController>().isFlowing);
    }

    [Fact]
    public void UndoAtTheFirstStepAndRedoAtTheNewestAreRefused()
    {
        EnterLevel86();
        Run("press Z");
        Assert.Equal(new Vector3(27, -13, 0), PlayerAt);
        Assert.Equal("cant", Hud.GetComponent<AudioSource>().clip.name);
        Walk("D");
        // Cleared so that the next check can only pass if the refused redo sets "cant" again.
        Hud.GetComponent<AudioSource>().clip = null;
        Run("press X");
        Assert.Equal(new Vector3(27, -14, 0), PlayerAt);
        Assert.Equal("cant", Hud.GetComponent<AudioSource>().clip.name);
    }

    [Fact]
    public void AMoveAfterUndosDropsTheUndoneSteps()
    {
        EnterLevel86();
        Walk("D L L");
        Run("press Z", "press Z");
        Assert.Equal(new Vector3(27, -14, 0), PlayerAt);
        // The new move drops the two undone L steps. The history then holds start, D and R, three
        // entries, with the index at the newest, 2, so X is refused.
        Walk("R");
        Assert.Equal(3, Player.undoPositions.Count);
        Assert.Equal(2, Hud.undoPositionIndex);
        Run("press X");
        Assert.Equal(new Vector3(28, -14, 0), PlayerAt);
        Assert.Equal("cant", Hud.GetComponent<AudioSource>().clip.name);
    }

    [Fact]
    public void AHeldUndoRepeats()
    {
        EnterLevel86();
        Walk("D L L L R R");
        // Holding Z undoes all five moves and stops at index 0.
        Run("press Z 60");
        Assert.Equal(new Vector3(27, -13, 0), PlayerAt);
        Assert.Equal(0, Hud.undoPositionIndex);
        Assert.Equal(new Vector3(27, -14, 0), PipeAt("Level 86", 27, -14).transform.position);
    }

    [Fact]
    public void ReplaceAtOverwritesFromTheIndexAndRunsPastTheEnd()
    {
        // Index 2 replaces "c" with "X" and appends "Y" past the end; index 1 replaces "bc" with
        // "XY".
        Assert.Equal("abXY", "abc".ReplaceAt(2, "XY"));
        Assert.Equal("aXYd", "abcd".ReplaceAt(1, "XY"));
    }
}

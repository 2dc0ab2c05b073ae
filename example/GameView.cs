using System.Text;

/// <summary>The game's part of the view: filled in with the game scene.</summary>
static class GameView
{
    public static string Describe(Sokoban.GameHud hud)
    {
        return "";
    }
}

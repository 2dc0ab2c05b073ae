using UnityEngine;

public static partial class Scenes
{
    /// <summary>The overworld, `all_scenes-newer`.</summary>
    static void Game()
    {
        InputManager();
    }
}

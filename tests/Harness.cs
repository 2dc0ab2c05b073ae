using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts each test from a fresh data folder and a fresh engine.</summary>
static class Harness
{
    public static string Fresh()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", dir);
        Restart();
        return dir;
    }

    /// <summary>A new start of the program on the same data folder.</summary>
    public static void Restart()
    {
        Engine.Reset();
        TextManager.LoadLanguage(PlayerPrefs.GetString("Language", "English"));
    }
}

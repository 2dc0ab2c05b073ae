using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts each test from a fresh data folder and a fresh engine, and drives the example.</summary>
static class Harness
{
    public static string Fresh()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", dir);
        Engine.Reset();
        TextManager.LoadLanguage("English");
        return dir;
    }

    /// <summary>A new start of the program on the same data folder, at the menu.</summary>
    public static void Launch()
    {
        TextManager.LoadLanguage(PlayerPrefs.GetString("Language", "English"));
        Sokoban.PlayerController.moveSpeed = 7f;
        Program.Start();
    }

    public static void Run(params string[] commands)
    {
        foreach (string c in commands) Program.Run(c);
    }

    public static GameObject Find(string name) { return GameObject.Find(name); }
    public static T Get<T>(string name) where T : class { return GameObject.Find(name).GetComponent<T>(); }
    public static string Text(string name) { return Get<Text>(name).text; }
    public static string Selected { get { return UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name; } }

    /// <summary>Saves a slot through the game's SaveData, as playing would.</summary>
    public static void SaveSlot(int slot, int puzzles, bool position = true)
    {
        SaveData save = Get<SaveData>("SaveData");
        save.LoadGame(slot);
        for (int i = 0; i < puzzles; i++) save.SavePuzzles("Level " + i);
        if (position)
        {
            save.AddPosition("PlayerPosition", new Vector3(18, -9, 0));
            save.SavePositions();
        }
    }
}

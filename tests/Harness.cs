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
        // A script's exception fails the test, where Unity would only log it.
        if (Engine.exceptions.Count > 0) throw new Exception("script error", Engine.exceptions[0]);
    }

    public static GameObject Find(string name) { return GameObject.Find(name); }
    public static T Get<T>(string name) where T : class { return GameObject.Find(name).GetComponent<T>(); }
    public static string Text(string name) { return Get<Text>(name).text; }
    public static string Selected { get { return UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name; } }

    public static Sokoban.GameHud Hud { get { return Get<Sokoban.GameHud>("GameHud"); } }
    public static Sokoban.PlayerController Player { get { return Hud.player; } }
    public static Vector3 PlayerAt { get { return Player.transform.position; } }

    /// <summary>Launches the program and starts a slot from the menu.</summary>
    public static void StartSlot(int slot)
    {
        Launch();
        Run("press Return", "click StartButton", "click Slot" + slot + "Button");
    }

    /// <summary>A new game, walked into Level 86: its column of two pieces, the wall below it, and a piece beside each of its start and end pipes.</summary>
    public static void EnterLevel86()
    {
        Fresh();
        StartSlot(1);
        Walk("D R9 D");
    }

    /// <summary>Steps such as "D R9 U": a direction letter, then how many presses (default 1).</summary>
    public static void Walk(string steps)
    {
        foreach (string step in steps.Split(' '))
        {
            string key = step[0] == 'L' ? "Left" : step[0] == 'R' ? "Right" : step[0] == 'U' ? "Up" : "Down";
            int n = step.Length > 1 ? int.Parse(step.Substring(1)) : 1;
            for (int i = 0; i < n; i++) Program.Run("press " + key);
        }
    }

    /// <summary>The pipe of a level whose root stands at that cell.</summary>
    public static GameObject PipeAt(string level, float x, float y)
    {
        foreach (Transform pipe in GameObject.Find(level).transform.Find("Pipes"))
            if (Mathf.Approximately(pipe.position.x, x) && Mathf.Approximately(pipe.position.y, y)) return pipe.gameObject;
        return null;
    }

    /// <summary>
    /// Saves a slot through the game's SaveData in the menu, as playing would: those puzzles
    /// solved and, where given, the player's place.
    /// </summary>
    public static void SaveSlot(int slot, Vector3? place, params string[] puzzles)
    {
        SaveData save = Get<SaveData>("SaveData");
        save.LoadGame(slot);
        foreach (string p in puzzles) save.SavePuzzles(p);
        if (place != null)
        {
            save.AddPosition("PlayerPosition", place.Value);
            save.SavePositions();
        }
    }

    public static string[] Levels(params string[] numbers) { return Array.ConvertAll(numbers, n => "Level " + n); }

    public static string[] Numbered(string prefix, int from, int count)
    {
        string[] names = new string[count];
        for (int i = 0; i < count; i++) names[i] = prefix + (from + i);
        return names;
    }
}

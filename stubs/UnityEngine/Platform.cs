// Stand-in for Unity's platform services (UnityEngine): time, keyboard, application, PlayerPrefs, screen, display, cursor, quality, system info, resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Scaled: 0 while timeScale is 0.</summary>
        public static float deltaTime;
        public static float timeScale = 1f;
        public static float time { get { return (float)Engine.time; } }
    }

    public enum KeyCode
    {
        None, Return, Escape, Space, UpArrow, DownArrow, RightArrow, LeftArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    /// <summary>The stand-in keyboard: the host says which keys are held; a held key stays down.</summary>
    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> current = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();

        internal static void Reset() { held.Clear(); current.Clear(); previous.Clear(); }

        /// <summary>Host side: the keys held from the next frame on.</summary>
        public static void Hold(params KeyCode[] keys) { held = new HashSet<KeyCode>(keys); }

        internal static void NextFrame()
        {
            previous = current;
            current = new HashSet<KeyCode>(held);
        }

        public static bool GetKey(KeyCode key) { return current.Contains(key); }

        /// <summary>Unity's key names for the letters: "a" to "z".</summary>
        public static bool GetKey(string name)
        {
            KeyCode key;
            // Only single-letter names resolve, since the upper-cased name must match a KeyCode
            // exactly; any other name gives false, while Unity also knows names such as "space" or
            // "up" and throws for an unknown one.
            return Enum.TryParse(name.ToUpperInvariant(), out key) && GetKey(key);
        }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static event Action quitting;

        internal static void Reset() { quitting = null; }

        /// <summary>A folder under the user's home, or the one GAME_DATA_PATH names.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "Program");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Tells the host, which ends the program.</summary>
        public static void Quit() { if (quitting != null) quitting(); }
    }

    /// <summary>Kept in a file in persistentDataPath, so they survive a restart.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

        internal static void Reload()
        {
            values = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                string[] p = line.Split('\t');
                if (p.Length != 3) continue;
                if (p[0] == "i") values[p[1]] = int.Parse(p[2], CultureInfo.InvariantCulture);
                else if (p[0] == "f") values[p[1]] = float.Parse(p[2], CultureInfo.InvariantCulture);
                else values[p[1]] = Uri.UnescapeDataString(p[2]);
            }
        }

        static void Set(string key, object value)
        {
            if (values == null) Reload();
            // Each call rewrites the whole file at once; Unity keeps changes in memory until
            // PlayerPrefs.Save or quitting.
            values[key] = value;
            List<string> lines = new List<string>();
            foreach (var kv in values)
            {
                string kind = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string text = kv.Value is string ? Uri.EscapeDataString((string)kv.Value) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                lines.Add(kind + "\t" + kv.Key + "\t" + text);
            }
            File.WriteAllLines(FilePath, lines);
        }

        static T Get<T>(string key, T fallback)
        {
            if (values == null) Reload();
            object v;
            return values.TryGetValue(key, out v) && v is T ? (T)v : fallback;
        }

        public static bool HasKey(string key) { if (values == null) Reload(); return values.ContainsKey(key); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
    }

    public struct Resolution
    {
        public int width, height;
    }

    /// <summary>The stand-in display: a fixed list of modes, several sharing a width.</summary>
    public static class Screen
    {
        static readonly Resolution[] modes = {
            new Resolution { width = 1024, height = 768 }, new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1280, height = 800 }, new Resolution { width = 1280, height = 1024 },
            new Resolution { width = 1920, height = 1080 }, new Resolution { width = 1920, height = 1200 } };
        static Resolution current;
        public static bool fullScreen;

        internal static void Reset() { current = modes[modes.Length - 1]; fullScreen = false; }

        public static Resolution[] resolutions { get { return (Resolution[])modes.Clone(); } }
        public static Resolution currentResolution { get { return current; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            current = new Resolution { width = width, height = height };
            fullScreen = fullscreen;
        }
    }

    public class Display
    {
        public static Display main = new Display();
        /// <summary>
        /// A fixed size, not the monitor's native resolution that Unity reports.
        /// </summary>
        public int systemWidth { get { return 1920; } }
        public int systemHeight { get { return 1200; } }
    }

    public static class Cursor { public static bool visible = true; }
    public static class QualitySettings { public static int vSyncCount; }

    public static class SystemInfo
    {
        public static string deviceName { get { return Environment.MachineName; } }
        public static string deviceModel { get { return "stand-in"; } }
    }

    public class TextAsset : Object
    {
        public string text = "";
    }

    /// <summary>Text files under Resources/ beside the build, looked up by path without extension.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            // Only TextAsset loads, and only from a .txt file; any other asset type gives null,
            // while Unity loads every asset kind and also reads text assets such as .json or
            // .bytes.
            if (typeof(T) != typeof(TextAsset) || !File.Exists(file)) return null;
            return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) } as T;
        }
    }
}

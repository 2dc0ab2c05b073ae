using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>A command that can't be carried out.</summary>
public class UsageException : Exception { public UsageException(string message) : base(message) { } }

/// <summary>
/// The example host: starts the game at scene 0, reads commands from standard input, runs frames
/// and prints what the camera would show.
///   press KEY[+KEY...] [FRAMES]   hold the keys for FRAMES frames (default 1), then let go
///   wait SECONDS                  let the game run
///   click NAME                    an active button's onClick, or a toggle's flip
///   set NAME VALUE                a slider's value
///   select NAME                   the event system's selection
///   quit                          end the program
/// </summary>
public static class Program
{
    /// <summary>A frame cap for settling after a command: 20 s of game time.</summary>
    const int SettleCap = 1200;
    static bool quit;
    public static readonly Rewired.Joystick Gamepad = new Rewired.Joystick(2);

    public static int Main()
    {
        Start();
        Console.WriteLine(View());
        string line;
        while (!quit && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            try { Run(line); }
            catch (UsageException e) { Console.WriteLine(e.Message); continue; }
            catch (Exception e) { Console.Error.WriteLine(e); }
            if (quit) break;
            Console.WriteLine(View());
        }
        return 0;
    }

    /// <summary>A fresh engine with the scenes registered, scene 0 loaded and the gamepad attached.</summary>
    public static void Start()
    {
        quit = false;
        Engine.Reset();
        Scenes.Register();
        Application.quitting += () => quit = true;
        SceneManager.LoadScene(0);
        Engine.Frame();
        Rewired.ReInput.players.GetPlayer(0).controllers.AddController(Gamepad, false);
        Gamepad.vibrations.Clear();
        Settle();
    }

    public static bool Quit { get { return quit; } }

    public static void Run(string line)
    {
        string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        switch (w[0])
        {
            case "press":
                if (w.Length < 2) throw new UsageException("press KEY[+KEY...] [FRAMES]");
                Press(w[1].Split('+').Select(Key).ToArray(), w.Length > 2 ? int.Parse(w[2]) : 1);
                break;
            case "wait":
                if (w.Length < 2) throw new UsageException("wait SECONDS");
                Engine.RunSeconds(float.Parse(w[1], CultureInfo.InvariantCulture));
                break;
            case "click":
                Click(Find(w));
                break;
            case "set":
                Slider s = Find(w).GetComponent<Slider>();
                if (s == null || w.Length < 3) throw new UsageException("set SLIDER VALUE");
                s.value = float.Parse(w[2], CultureInfo.InvariantCulture);
                break;
            case "select":
                EventSystem.current.SetSelectedGameObject(Find(w));
                break;
            case "quit":
                quit = true;
                return;
            default:
                throw new UsageException("commands: press KEY[+KEY...] [FRAMES], wait SECONDS, click NAME, set NAME VALUE, select NAME, quit");
        }
        if (!quit) Settle();
    }

    static GameObject Find(string[] w)
    {
        string name = string.Join(" ", w.Skip(1).Where(x => w[0] != "set" || x != w[w.Length - 1]));
        GameObject go = GameObject.Find(name);
        if (go == null) throw new UsageException("no active object named " + name);
        return go;
    }

    static KeyCode Key(string name)
    {
        switch (name.ToLowerInvariant())
        {
            case "left": return KeyCode.LeftArrow;
            case "right": return KeyCode.RightArrow;
            case "up": return KeyCode.UpArrow;
            case "down": return KeyCode.DownArrow;
        }
        KeyCode k;
        if (Enum.TryParse(name, true, out k)) return k;
        throw new UsageException("unknown key " + name);
    }

    public static void Press(KeyCode[] keys, int frames = 1)
    {
        Input.Hold(keys);
        for (int i = 0; i < frames && !quit; i++) Engine.Frame();
        Input.Hold();
        if (!quit) Engine.Frame();
    }

    /// <summary>As a click reaches them: a button's onClick, a toggle's flip.</summary>
    public static void Click(GameObject go)
    {
        Button b = go.GetComponent<Button>();
        Toggle t = go.GetComponent<Toggle>();
        if (b != null && b.interactable) b.onClick.Invoke();
        else if (t != null && t.interactable) t.isOn = !t.isOn;
        else if (b == null && t == null) throw new UsageException(go.name + " is no button or toggle");
    }

    /// <summary>Runs frames until the player and the pipes are still, no load is pending and the screen is not black.</summary>
    public static void Settle()
    {
        bool loading = true;
        for (int i = 0; i < SettleCap && !quit; i++)
        {
            // The frame after a load runs the new scene's Starts.
            if (!loading && !Engine.loadPending && Still()) break;
            loading = Engine.loadPending;
            Engine.Frame();
        }
    }

    static bool Still()
    {
        // A black or fading screen goes on to what follows it.
        GameObject fade = GameObject.Find("FadeImage");
        if (fade != null && fade.GetComponent<Image>().canvasRenderer.GetAlpha() > 0.01f) return false;
        Sokoban.GameHud hud = Hud();
        if (hud == null) return true;
        if (hud.player.isMoving || !hud.player.canMove || hud.player.input != Vector2.zero || hud.isAnimating || hud.pipesAreFalling || hud.isUndoing) return false;
        return hud.cubes == null || hud.cubes.All(c => c == null || (!c.isMoving && !c.isFalling));
    }

    static Sokoban.GameHud Hud()
    {
        GameObject go = GameObject.Find("GameHud");
        return go == null ? null : go.GetComponent<Sokoban.GameHud>();
    }

    /// <summary>What the camera would show.</summary>
    public static string View()
    {
        StringBuilder v = new StringBuilder();
        v.AppendLine("scene: " + SceneManager.GetActiveScene().name);
        foreach (Text t in Active<Text>().Where(t => t.canvasRenderer.GetAlpha() > 0.01f))
        {
            float a = t.canvasRenderer.GetAlpha();
            v.AppendLine("  " + t.name + ": " + t.text + (a < 0.99f ? " (alpha " + a.ToString("0.00", CultureInfo.InvariantCulture) + ")" : ""));
        }
        foreach (Image i in Active<Image>().Where(i => i.name == "FadeImage" && i.canvasRenderer.GetAlpha() > 0.01f))
            v.AppendLine("  screen faded to black: " + i.canvasRenderer.GetAlpha().ToString("0.00", CultureInfo.InvariantCulture));
        foreach (Toggle t in Active<Toggle>()) v.AppendLine("  " + t.name + ": " + (t.isOn ? "on" : "off"));
        foreach (Slider s in Active<Slider>()) v.AppendLine("  " + s.name + ": " + s.value.ToString(CultureInfo.InvariantCulture));
        List<string> disabled = Active<Button>().Where(b => !b.interactable).Select(b => b.name).ToList();
        if (disabled.Count > 0) v.AppendLine("  disabled: " + string.Join(", ", disabled));
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
            v.AppendLine("  selected: " + EventSystem.current.currentSelectedGameObject.name);
        if (AudioListener.volume == 0) v.AppendLine("  all sound muted");
        foreach (float[] r in Gamepad.vibrations)
            v.AppendLine("  rumble: motor " + r[0] + " at " + r[1].ToString(CultureInfo.InvariantCulture) + " for " + r[2].ToString(CultureInfo.InvariantCulture) + " s");
        Gamepad.vibrations.Clear();
        Sokoban.GameHud hud = Hud();
        if (hud != null) v.Append(GameView.Describe(hud));
        return v.ToString().TrimEnd();
    }

    static IEnumerable<T> Active<T>() where T : Behaviour
    {
        return SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(r => r.GetComponentsInChildren<T>()).Where(c => c.enabled);
    }
}

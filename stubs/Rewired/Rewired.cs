// Stand-in for the Rewired input package: the input manager's start-up, player 0 reading the stand-in keyboard through one fixed map, and a gamepad that records its vibration.
using System.Collections.Generic;
using UnityEngine;
using Rewired.Platforms;
using Rewired.Utils.Interfaces;

namespace Rewired
{
    /// <summary>Ready once a scene's input manager has woken.</summary>
    public static class ReInput
    {
        internal static InputManager_Base manager;
        static PlayerHelper helper;

        internal static void Reset() { manager = null; helper = null; }

        public static bool isReady { get { return manager != null; } }

        /// <summary>Null until an input manager has woken, as in Rewired.</summary>
        public static PlayerHelper players { get { return isReady ? helper ?? (helper = new PlayerHelper()) : null; } }

        public sealed class PlayerHelper
        {
            readonly Player player0 = new Player();
            public Player GetPlayer(int playerId) { return playerId == 0 ? player0 : null; }
        }
    }

    public abstract class InputManager_Base : MonoBehaviour
    {
        protected EditorPlatform editorPlatform;
        protected Platform platform;
        protected WebplayerPlatform webplayerPlatform;
        protected bool isEditor;

        protected abstract void DetectPlatform();
        protected abstract void CheckRecompile();
        protected abstract IExternalTools GetExternalTools();

        /// <summary>The first manager is kept across scenes; a later copy removes itself.</summary>
        void Awake()
        {
            if (ReInput.isReady && ReInput.manager != this)
            {
                Destroy(gameObject);
                return;
            }
            DontDestroyOnLoad(gameObject);
            DetectPlatform();
            CheckRecompile();
            GetExternalTools();
            ReInput.manager = this;
        }
    }

    /// <summary>Player 0's fixed keyboard map.</summary>
    public sealed class Player
    {
        static readonly Dictionary<string, KeyCode[]> buttons = new Dictionary<string, KeyCode[]> {
            { "Submit", new[] { KeyCode.Return, KeyCode.Space } }, { "Cancel", new[] { KeyCode.Escape } },
            { "Pause", new[] { KeyCode.Escape } }, { "Undo", new[] { KeyCode.Z } }, { "Redo", new[] { KeyCode.X } },
            { "Restart", new[] { KeyCode.R } } };
        static readonly Dictionary<string, KeyCode[]> axes = new Dictionary<string, KeyCode[]> {
            { "Horizontal", new[] { KeyCode.LeftArrow, KeyCode.RightArrow } }, { "Vertical", new[] { KeyCode.DownArrow, KeyCode.UpArrow } } };

        public readonly ControllerHelper controllers = new ControllerHelper();

        static bool Held(string action, HashSet<KeyCode> keys)
        {
            KeyCode[] map;
            if (!buttons.TryGetValue(action, out map)) return false;
            foreach (KeyCode k in map) if (keys.Contains(k)) return true;
            return false;
        }

        public bool GetButton(string action) { return Held(action, Input.current); }
        /// <summary>True in the one frame where the button went down.</summary>
        public bool GetButtonDown(string action) { return Held(action, Input.current) && !Held(action, Input.previous); }
        /// <summary>True in the one frame where the button went up.</summary>
        public bool GetButtonUp(string action) { return !Held(action, Input.current) && Held(action, Input.previous); }

        /// <summary>-1, 0 or 1 from the axis' negative and positive keys.</summary>
        public float GetAxis(string action)
        {
            KeyCode[] map;
            if (!axes.TryGetValue(action, out map)) return 0f;
            return (Input.current.Contains(map[1]) ? 1f : 0f) - (Input.current.Contains(map[0]) ? 1f : 0f);
        }
        public float GetAxisRaw(string action) { return GetAxis(action); }

        public sealed class ControllerHelper
        {
            readonly List<Joystick> joysticks = new List<Joystick>();
            public IList<Joystick> Joysticks { get { return joysticks.AsReadOnly(); } }
            /// <summary>Host side: attaches a gamepad to this player.</summary>
            public void AddController(Joystick joystick, bool removeFromOtherPlayers) { joysticks.Add(joystick); }
        }
    }

    /// <summary>A stand-in gamepad: it keeps each vibration it is given.</summary>
    public sealed class Joystick
    {
        /// <summary>Each vibration given: motor, level, duration.</summary>
        public readonly List<float[]> vibrations = new List<float[]>();
        public bool supportsVibration { get { return vibrationMotorCount > 0; } }
        public int vibrationMotorCount { get; private set; }

        public Joystick(int motors) { vibrationMotorCount = motors; }

        public void SetVibration(int motorIndex, float motorLevel, float duration) { vibrations.Add(new[] { motorIndex, motorLevel, duration }); }
        public void StopVibration() { }
    }
}

namespace Rewired.Platforms
{
    public enum EditorPlatform { None }
    public enum Platform { Unknown, Windows }
    public enum WebplayerPlatform { None }
}

namespace Rewired.Utils.Interfaces
{
    public interface IExternalTools { }
}

namespace Rewired.Utils
{
    public class ExternalTools : Rewired.Utils.Interfaces.IExternalTools { }
}

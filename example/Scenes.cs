/*
 * Registers four scenes and builds each one in code whenever the engine loads it: a Rewired input
 * manager first, then the camera, the canvas and the UI. Every handler is a MainMenu method that
 * is hooked to a button, toggle, slider or select event, so a click or select command from the
 * host reaches the same method a player's input would. As each object is made, the menu's fields
 * are filled with it. The object names matter, because the host looks up buttons, sliders and the
 * fade image by name.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

/// <summary>
/// Builds each scene in code, as the engine would load it from a scene file: the objects, their
/// components, the inspector values that the scripts read, and the buttons wired the way the
/// editor wires them. Art and sound are blank placeholders.
/// </summary>
public static partial class Scenes
{
    /// <summary>Registers the scenes in build order.</summary>
    public static void Register()
    {
        // The menu is build index 0, which the host loads on start. A scene's index is its place
        // in this list, so reordering these calls changes which scene a load by number gets.
        Engine.RegisterScene("menu-letterbox", Menu);
        // The builder lambdas run again at each load, so every load of a scene makes fresh
        // objects.
        Engine.RegisterScene("fin-letterbox", () => Placeholder("THE END"));
        Engine.RegisterScene("load", () => Placeholder("LOADING"));
        Engine.RegisterScene("all_scenes-newer", Game);
    }

    /// <summary>Calls its action when the event system selects its object (an editor Select event).</summary>
    public class OnSelectCall : MonoBehaviour, ISelectHandler
    {
        public UnityAction action;
        /// <summary>
        /// When a slot button becomes the selection, for instance through the host's select
        /// command, this runs the MainMenu select method stored for it.
        /// </summary>
        public void OnSelect(BaseEventData eventData) { action(); }
    }

    static GameObject Make(string name, Transform parent = null, params Type[] components)
    {
        // The components go to the GameObject constructor, so they exist from creation on.
        GameObject go = new GameObject(name, components);
        // Passing false keeps the local position, rotation and scale as they are, instead of
        // changing them to keep the world pose under the new parent.
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    static Text Label(string name, Transform parent, string words)
    {
        // Each label sits on its own RectTransform object, so the host's View lists it under this
        // name with its text.
        Text t = Make(name, parent, typeof(RectTransform)).AddComponent<Text>();
        t.text = words;
        return t;
    }

    static Button MakeButton(string name, Transform parent, string words, UnityAction onClick, UnityAction onSelect = null)
    {
        GameObject go = Make(name, parent, typeof(RectTransform));
        Button b = go.AddComponent<Button>();
        b.onClick.AddListener(onClick);
        if (onSelect != null) go.AddComponent<OnSelectCall>().action = onSelect;
        // The caption is on a child named after the button plus "Label", which leaves the button's
        // own name for the host's click and select commands.
        Label(name + "Label", go.transform, words);
        return b;
    }

    static Toggle MakeToggle(string name, Transform parent, UnityAction onChange)
    {
        Toggle t = Make(name, parent, typeof(RectTransform)).AddComponent<Toggle>();
        // The delegate drops the toggle's new bool, so the handler is called with no arguments on
        // every flip, whether on or off.
        t.onValueChanged.AddListener(delegate { onChange(); });
        return t;
    }

    static Slider MakeSlider(string name, Transform parent, float min, float max, float value, UnityAction onChange = null)
    {
        Slider s = Make(name, parent, typeof(RectTransform)).AddComponent<Slider>();
        // The limits are set before the value because a slider clamps its value into min..max.
        // With the default 0..1 range, setting 7 first would leave 1.
        s.minValue = min;
        s.maxValue = max;
        // Whole numbers round every later value too, so the host command "set MoveSpeedSlider 6.6"
        // stores 7.
        s.wholeNumbers = true;
        s.value = value;
        // The listener is added after the starting value is set, so building the scene does not
        // call the handler.
        if (onChange != null) s.onValueChanged.AddListener(delegate { onChange(); });
        return s;
    }

    /// <summary>
    /// A named, empty clip stands in for each of the menu's sounds.
    /// </summary>
    static AudioClip Clip(string name) { return new AudioClip { name = name }; }

    /// <summary>The object that wakes Rewired; every scene holds it first.</summary>
    static void InputManager() { Make("Rewired Input Manager").AddComponent<Rewired.InputManager>(); }

    /// <summary>A full-screen black image and the Fading that fades it.</summary>
    static Fading MakeFading(Transform canvas)
    {
        Fading fading = Make("Fading", canvas).AddComponent<Fading>();
        // The name FadeImage matters: the host finds the image by it, keeps running frames while
        // its alpha is above 0.01, and reports the screen as faded to black.
        fading.fadeImage = Make("FadeImage", fading.transform, typeof(RectTransform)).AddComponent<Image>();
        // The image is black, so a fade to full alpha covers the screen.
        fading.fadeImage.color = Color.black;
        return fading;
    }

    static void Placeholder(string words)
    {
        InputManager();
        // These scenes get no event system, Fading or script, only their single line of text.
        Make("Main Camera", null, typeof(Camera));
        Label("Text", Make("Canvas").transform, words);
    }

    static void Menu()
    {
        InputManager();
        // SaveData is made with the plain constructor, so it is a root object without a
        // RectTransform.
        new GameObject("SaveData", typeof(SaveData));
        EventSystem events = Make("EventSystem").AddComponent<EventSystem>();
        GameObject cam = Make("Main Camera", null, typeof(Camera), typeof(PostProcessingBehaviour));
        Transform canvas = Make("Canvas").transform;

        // While the scene is being built, the engine holds back every Awake until the whole scene
        // exists. So each field set below is already filled when MainMenu wakes.
        MainMenu menu = Make("MainMenu", canvas, typeof(AudioSource)).AddComponent<MainMenu>();
        menu.eventSys = events;
        menu.camObject = cam;
        menu.select = Clip("select");
        menu.submit = Clip("submit");
        menu.masterMixer = new AudioMixer { name = "Master" };
        menu.fading = MakeFading(canvas);

        menu.title = Label("Title", canvas, "PIPE TOWN").gameObject;

        Transform buttons = Make("Buttons", canvas).transform;
        menu.buttons = buttons.gameObject;
        // START runs GameSlots, the handler the NO button below shares, rather than starting a
        // game directly.
        menu.startButton = MakeButton("StartButton", buttons, "START", menu.GameSlots).gameObject;
        // The settings and quit buttons are only wired and are not kept in any menu field.
        MakeButton("SettingsButton", buttons, "SETTINGS", menu.Settings);
        menu.creditsButton = MakeButton("CreditsButton", buttons, "CREDITS", menu.CreditsButton).gameObject;
        MakeButton("QuitButton", buttons, "QUIT", menu.QuitButton);

        Transform slots = Make("GameSlots", canvas).transform;
        menu.gameSlots = slots.gameObject;
        // Index i in these three arrays belongs to slot i+1: slot 2 gets StartGameTwo,
        // SelectSlotTwo and DeleteGameTwo.
        UnityAction[] starts = { menu.StartGameOne, menu.StartGameTwo, menu.StartGameThree };
        UnityAction[] selects = { menu.SelectSlotOne, menu.SelectSlotTwo, menu.SelectSlotThree };
        UnityAction[] erases = { menu.DeleteGameOne, menu.DeleteGameTwo, menu.DeleteGameThree };
        GameObject[] slotButtons = new GameObject[3], images = new GameObject[3], eraseButtons = new GameObject[3];
        Text[] texts = new Text[3];
        for (int i = 0; i < 3; i++)
        {
            string n = "Slot" + (i + 1);
            GameObject go = Make(n + "Button", slots, typeof(RectTransform));
            go.AddComponent<Button>().onClick.AddListener(starts[i]);
            go.AddComponent<OnSelectCall>().action = selects[i];
            slotButtons[i] = go;
            // The slot text starts empty, and the image has no sprite.
            texts[i] = Label(n + "Text", go.transform, "");
            images[i] = Make(n + "Image", go.transform, typeof(RectTransform), typeof(Image));
            // The erase buttons hang under the slot panel, next to the slot buttons rather than
            // inside them, with names like Slot2Erase.
            eraseButtons[i] = MakeButton(n + "Erase", slots, "ERASE", erases[i]).gameObject;
        }
        menu.slot1Button = slotButtons[0]; menu.slot2Button = slotButtons[1]; menu.slot3Button = slotButtons[2];
        menu.slot1Text = texts[0]; menu.slot2Text = texts[1]; menu.slot3Text = texts[2];
        menu.slot1Image = images[0]; menu.slot2Image = images[1]; menu.slot3Image = images[2];
        menu.slot1Erase = eraseButtons[0]; menu.slot2Erase = eraseButtons[1]; menu.slot3Erase = eraseButtons[2];

        Transform sure = Make("AreYouSure", canvas).transform;
        menu.areYouSure = sure.gameObject;
        Label("AreYouSureText", sure, "ARE YOU SURE?");
        // NO runs GameSlots, the same handler as START, while YES runs ConfirmDelete.
        menu.noButton = MakeButton("NoButton", sure, "NO", menu.GameSlots).gameObject;
        MakeButton("YesButton", sure, "YES", menu.ConfirmDelete);

        Transform settings = Make("Settings", canvas).transform;
        menu.settings = settings.gameObject;
        // Both volume sliders run from -35 to 0 and start at 0. They get no change listener here.
        menu.musicSlider = MakeSlider("MusicSlider", settings, -35, 0, 0);
        menu.fxSlider = MakeSlider("FXSlider", settings, -35, 0, 0);
        menu.downButton = MakeButton("ResolutionDown", settings, "<", menu.ScreenResDown);
        menu.currentResolution = Label("CurrentResolution", settings, "");
        menu.upButton = MakeButton("ResolutionUp", settings, ">", menu.ScreenResUp);
        menu.langDownButton = MakeButton("LanguageDown", settings, "<", menu.LanguageDown);
        menu.currentLanguage = Label("CurrentLanguage", settings, "");
        menu.langUpButton = MakeButton("LanguageUp", settings, ">", menu.LanguageUp);
        menu.fullScreenToggle = MakeToggle("FullScreenToggle", settings, menu.ToggleFullScreen);
        menu.waterToggle = MakeToggle("WaterToggle", settings, menu.ToggleWater);
        menu.aaToggle = MakeToggle("AntiAliasingToggle", settings, menu.ToggleAntiAliasing);
        menu.vsyncToggle = MakeToggle("VsyncToggle", settings, menu.ToggleVsync);
        menu.vibrationToggle = MakeToggle("VibrationToggle", settings, menu.ToggleVibration);
        // The move speed slider runs from 4 to 10, starts at 7 and calls MoveSpeedChanged on each
        // later change.
        menu.moveSpeedSlider = MakeSlider("MoveSpeedSlider", settings, 4, 10, 7, menu.MoveSpeedChanged);
        MakeButton("BackButton", settings, "BACK", menu.BackButton);

        MuteAudio mute = Make("MuteButton", canvas, typeof(RectTransform)).AddComponent<MuteAudio>();
        // The mute control is a MuteAudio script plus a Button whose click runs MuteUnmute. The
        // host reports "all sound muted" when AudioListener.volume is 0.
        mute.gameObject.AddComponent<Button>().onClick.AddListener(mute.MuteUnmute);
    }
}

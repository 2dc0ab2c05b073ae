/*
 * Drives the main menu: the opening and its skip, the slot screen, erase confirmation, and each
 * settings control. Tests check both the live effect (mixer, screen, quality settings,
 * post-processing) and the PlayerPrefs value. They then relaunch with Launch and rely on prefs and
 * the data folder carrying over, to see values read back. Only Fresh starts them anew.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using Xunit;
using static Harness;

public class MenuTests
{
    [Fact]
    public void FirstLaunchAnimatesAndLaterLaunchesReadTheSettingsBack()
    {
        // On first launch the title appears between 0.8 and 1.2 seconds and the Start button after
        // a further second. The four toggles are written as 1.
        Fresh();
        Launch();
        Assert.Null(Find("Title"));
        Assert.Null(Find("StartButton"));
        Run("wait 0.8");
        Assert.Null(Find("Title"));
        Run("wait 0.4");
        Assert.NotNull(Find("Title"));
        Assert.Null(Find("StartButton"));
        Run("wait 1");
        Assert.NotNull(Find("StartButton"));
        foreach (string key in new[] { "waterOn", "aaOn", "vsyncOn", "vibration" }) Assert.Equal(1, PlayerPrefs.GetInt(key));

        PlayerPrefs.SetInt("aaOn", 0);
        PlayerPrefs.SetInt("waterOn", 0);
        // A later launch skips the opening, so the title and button are there at once and the
        // toggles reflect the saved prefs.
        Launch();
        Assert.NotNull(Find("Title"));
        Assert.NotNull(Find("StartButton"));
        Run("click SettingsButton");
        Assert.False(Get<Toggle>("AntiAliasingToggle").isOn);
        Assert.False(Get<Toggle>("WaterToggle").isOn);
        Assert.True(Get<Toggle>("VsyncToggle").isOn);
        Assert.False(Get<PostProcessingBehaviour>("Main Camera").enabled);
    }

    [Fact]
    public void SubmitSkipsTheOpening()
    {
        Fresh();
        Launch();
        // Return during the opening brings up the full menu within 0.2 seconds.
        Run("press Return");
        Run("wait 0.2");
        Assert.NotNull(Find("Title"));
        Assert.NotNull(Find("StartButton"));
    }

    [Fact]
    public void SlotScreenShowsProgressAndSelectsTheLastSlotPlayed()
    {
        Fresh();
        Launch();
        // Slot 2 has only a place and slot 3 twelve levels. A slot's text shows solved over 47. An
        // empty slot reads NEW GAME and has no erase button.
        SaveSlot(2, new Vector3(18, -9, 0));
        SaveSlot(3, null, Numbered("Level ", 0, 12));
        // LastSlotPlayed decides which slot button starts selected and which slot shows an image.
        PlayerPrefs.SetInt("LastSlotPlayed", 3);
        Launch();
        Run("press Return", "click StartButton");
        Assert.Equal("NEW GAME", Text("Slot1Text"));
        Assert.Equal("0 / 47", Text("Slot2Text"));
        Assert.Equal("12 / 47", Text("Slot3Text"));
        Assert.Null(Find("Slot1Erase"));
        Assert.NotNull(Find("Slot2Erase"));
        Assert.Equal("Slot3Button", Selected);
        Assert.NotNull(Find("Slot3Image"));
        Assert.Null(Find("Slot1Image"));
    }

    [Fact]
    public void EraseAsksFirstThenDeletesTheSlot()
    {
        string dir = Fresh();
        Launch();
        Run("press Return");
        SaveSlot(2, null, Numbered("Level ", 0, 4));
        // Erase hides the slot list and focuses No. No brings back the list, unchanged, with focus
        // on the slot.
        Run("click StartButton", "click Slot2Erase");
        Assert.Null(Find("GameSlots"));
        Assert.Equal("NoButton", Selected);
        Run("click NoButton");
        Assert.Equal("4 / 47", Text("Slot2Text"));
        Assert.Equal("Slot2Button", Selected);

        // Yes deletes both of the slot's files, named by the slot number, and resets the slot to
        // NEW GAME.
        Run("click Slot2Erase", "click YesButton");
        Assert.Equal("NEW GAME", Text("Slot2Text"));
        Assert.Null(Find("Slot2Erase"));
        Assert.False(File.Exists(Path.Combine(dir, "2l.dat")));
        Assert.False(File.Exists(Path.Combine(dir, "2p.dat")));
    }

    [Fact]
    public void VolumeSlidersSetTheMixerAndTheBottomIsSilent()
    {
        Fresh();
        Launch();
        Run("press Return");
        AudioMixer mixer = Get<MainMenu>("MainMenu").masterMixer;
        // -35 is the music slider's bottom, and it reaches the mixer and prefs as -80, while FX at
        // -12 passes through. The slider still reopens at -35.
        Run("click SettingsButton", "set MusicSlider -35", "set FXSlider -12");
        float v;
        Assert.True(mixer.GetFloat("VolumeMusic", out v));
        Assert.Equal(-80f, v);
        Assert.Equal(-80f, PlayerPrefs.GetFloat("VolumeMusic"));
        mixer.GetFloat("VolumeFX", out v);
        Assert.Equal(-12f, v);
        Assert.Equal(-12f, PlayerPrefs.GetFloat("VolumeFX"));

        Launch();
        Run("click SettingsButton");
        Assert.Equal(-35f, Get<Slider>("MusicSlider").value);
        Assert.Equal(-12f, Get<Slider>("FXSlider").value);
    }

    [Fact]
    public void ResolutionStepsThroughTheModesAndIsFoundAgain()
    {
        Fresh();
        Launch();
        Run("press Return");
        Run("click SettingsButton");
        // The list opens on the largest mode, so Up is disabled. Two Down clicks reach 1280 x
        // 1024, which is applied to the screen and saved as resX and resY.
        Assert.Equal("1920 x 1200", Text("CurrentResolution"));
        Assert.False(Get<Button>("ResolutionUp").interactable);
        Run("click ResolutionDown", "click ResolutionDown");
        Assert.Equal("1280 x 1024", Text("CurrentResolution"));
        Assert.Equal(1280, Screen.currentResolution.width);
        Assert.Equal(1024, PlayerPrefs.GetInt("resY"));

        Launch();
        Run("click SettingsButton");
        Assert.Equal("1280 x 1024", Text("CurrentResolution"));
        Assert.Equal(1024, Screen.currentResolution.height);
        // Stepping from 1280 x 1024 runs 1280 x 800, then 1280 x 720, then 1024 x 768. At that
        // point Down is disabled and, after a frame, focus moves to ResolutionUp.
        Run("select ResolutionDown", "press Left");
        Assert.Equal("1280 x 800", Text("CurrentResolution"));
        Run("press Left", "press Left");
        Assert.Equal("1024 x 768", Text("CurrentResolution"));
        Assert.False(Get<Button>("ResolutionDown").interactable);
        Run("wait 0.1");
        Assert.Equal("ResolutionUp", Selected);
        Run("press Right");
        Assert.Equal("1280 x 720", Text("CurrentResolution"));

        // A saved 1600 x 900 is shown after one Right on ResolutionUp. Down from it goes to 1920 x
        // 1200.
        PlayerPrefs.SetInt("resX", 1600);
        PlayerPrefs.SetInt("resY", 900);
        Launch();
        Run("click SettingsButton", "select ResolutionUp", "press Right");
        Assert.Equal("1600 x 900", Text("CurrentResolution"));
        Run("click ResolutionDown");
        Assert.Equal("1920 x 1200", Text("CurrentResolution"));
    }

    [Fact]
    public void LanguageStepsFromEnglishAndTextsFollowIt()
    {
        Fresh();
        Launch();
        Run("press Return");
        Run("click SettingsButton");
        // English comes first, so Down is disabled. Up saves French, and the slot screen then
        // reads in French.
        Assert.Equal("English", Text("CurrentLanguage"));
        Assert.False(Get<Button>("LanguageDown").interactable);
        Run("click LanguageUp");
        Assert.Equal("French", Text("CurrentLanguage"));
        Assert.Equal("French", PlayerPrefs.GetString("Language"));
        Run("press Escape", "click StartButton");
        Assert.Equal("NOUVELLE PARTIE", Text("Slot1Text"));

        Launch();
        Run("click SettingsButton");
        Assert.Equal("French", Text("CurrentLanguage"));
        // Eight steps from French reach Korean, the last language, which disables Up.
        for (int i = 0; i < 8; i++) Run("click LanguageUp");
        Assert.Equal("Korean", Text("CurrentLanguage"));
        Assert.False(Get<Button>("LanguageUp").interactable);
        Run("press Escape", "click StartButton");
        Assert.Equal("새 게임", Text("Slot1Text"));

        // An unknown saved name is shown as it is, and Left on Down leaves it. Up then goes to
        // English.
        PlayerPrefs.SetString("Language", "Klingon");
        Launch();
        Run("click SettingsButton", "select LanguageDown", "press Left");
        Assert.Equal("Klingon", Text("CurrentLanguage"));
        Run("click LanguageUp");
        Assert.Equal("English", Text("CurrentLanguage"));
    }

    [Fact]
    public void TogglesAndSpeedAreApplied()
    {
        Fresh();
        Launch();
        Run("press Return");
        Run("click SettingsButton");
        Assert.True(Screen.fullScreen);
        // Every toggle flips away from its default. Leaving full screen also makes the cursor
        // visible.
        Run("click FullScreenToggle", "click WaterToggle", "click AntiAliasingToggle", "click VsyncToggle", "click VibrationToggle", "set MoveSpeedSlider 9");
        Assert.False(Screen.fullScreen);
        Assert.True(Cursor.visible);
        Assert.Equal(0, PlayerPrefs.GetInt("waterOn"));
        Assert.Equal(0, PlayerPrefs.GetInt("aaOn"));
        Assert.False(Get<PostProcessingBehaviour>("Main Camera").enabled);
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal(0, PlayerPrefs.GetInt("vibration"));
        Assert.Equal(9, PlayerPrefs.GetInt("moveSpeed"));

        // Turning anti-aliasing and vsync back on re-enables post-processing and sets vSyncCount
        // to 1.
        Run("click AntiAliasingToggle", "click VsyncToggle");
        Assert.True(Get<PostProcessingBehaviour>("Main Camera").enabled);
        Assert.Equal(1, QualitySettings.vSyncCount);
    }

    [Fact]
    public void CreditsQuitAndBack()
    {
        Fresh();
        Launch();
        // Escape leaves Settings for the title screen, and Credits loads the fin-letterbox scene.
        Run("press Return", "click SettingsButton", "press Escape");
        Assert.NotNull(Find("Title"));
        Assert.Null(Find("Settings"));
        Run("click CreditsButton");
        Assert.Equal("fin-letterbox", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

        Launch();
        // A new Launch clears Program.Quit. Escape on the title sets it, just as the Quit button
        // does.
        Run("click QuitButton");
        Assert.True(Program.Quit);
        Launch();
        Assert.False(Program.Quit);
        Run("press Escape");
        Assert.True(Program.Quit);
    }

    [Fact]
    public void SubmitRumblesTheGamepadOnlyWithVibrationOn()
    {
        Fresh();
        Launch();
        Run("press Return");
        // Return gives two rumbles, the second with the values 1, 0.3 and 0.1. With vibration off
        // it gives none.
        Assert.Equal(2, Program.Gamepad.vibrations.Count);
        Assert.Equal(new[] { 1f, 0.3f, 0.1f }, Program.Gamepad.vibrations[1]);
        Run("click SettingsButton", "click VibrationToggle");
        Program.Gamepad.vibrations.Clear();
        Run("press Return");
        Assert.Empty(Program.Gamepad.vibrations);
    }
}

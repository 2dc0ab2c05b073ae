/*
 * Runs the title screen: a one-time intro, the main buttons, a three-slot game picker with delete
 * confirmation, and a settings panel, with every option kept in PlayerPrefs. Start restores the
 * stored display, language and graphics options, writes defaults on first run, and starts loading
 * the world scene in the background with activation held back. Update turns Rewired input into
 * quitting, backing out, controller rumble and one step per push on the resolution and language
 * rows. Picking a slot loads its data through the shared SaveData object, fades out and sets
 * canLoad, which LoadWorldScene waits for.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using Rewired;
using UnityEngine.PostProcessing;

public class MainMenu : MonoBehaviour {

    public EventSystem eventSys;
    public GameObject title;
    public GameObject startButton;
    public GameObject creditsButton;

    public GameObject areYouSure;
    public GameObject noButton;

    public GameObject buttons;
    
    public GameObject gameSlots;
    public GameObject slot1Button;
    public GameObject slot2Button;
    public GameObject slot3Button;
    public Text slot1Text;
    public Text slot2Text;
    public Text slot3Text;
    public GameObject slot1Image;
    public GameObject slot2Image;
    public GameObject slot3Image;
    public GameObject slot1Erase;
    public GameObject slot2Erase;
    public GameObject slot3Erase;
    /// <summary>
    /// Slot picked by a Delete method, kept until ConfirmDelete erases it.
    /// </summary>
    int gameNumber;
    
    AudioSource audioSource;
    public AudioClip select;
    public AudioClip submit;

    public AudioMixer masterMixer;
    public Slider musicSlider;
    public Slider fxSlider;
    public GameObject settings;
    /// <summary>
    /// Scratch value shared by SetMusicVolume and SetFXVolume.
    /// </summary>
    float volVal;
    
    public Fading fading;
    SaveData saveData;

    /// <summary>
    /// Display modes the resolution arrows step through, in the order Screen.resolutions gives
    /// them; resolutionIndex points into this list.
    /// </summary>
    List<Resolution> resolutions = new List<Resolution>();
    int resolutionIndex;
    public Text currentResolution;
    public Button downButton;
    public Button upButton;

    string[] languages;
    int languageIndex;
    public Text currentLanguage;
    public Button langDownButton;
    public Button langUpButton;
    public Toggle fullScreenToggle;
    public Toggle waterToggle;
    public Toggle aaToggle;
    public Toggle vsyncToggle;
    public Toggle vibrationToggle;
    public Slider moveSpeedSlider;
    
    /// <summary>
    /// Set once a horizontal push has stepped a row, and cleared only when the axis returns to
    /// zero, so each push steps once.
    /// </summary>
    bool axisInUse;
    /// <summary>
    /// Set by holding Submit; ends the wait in MenuAnim early.
    /// </summary>
    bool skipMenuAnim;
    
    public GameObject camObject;

    Player rewiredPlayer;

    /// <summary>
    /// Order matters here: volume listeners are attached before Settings can set slider values, and
    /// the background scene load starts last.
    /// </summary>
    void Start(){
        Application.targetFrameRate = 60;
        rewiredPlayer = ReInput.players.GetPlayer(0);
        audioSource = GetComponent<AudioSource>();
        // Found by object name; SaveData keeps its first instance alive across scene loads.
        saveData = GameObject.Find("SaveData").GetComponent<SaveData>();
        areYouSure.SetActive(false);
        settings.SetActive(false);
        gameSlots.SetActive(false);

        musicSlider.onValueChanged.AddListener(delegate {SetMusicVolume();});
        fxSlider.onValueChanged.AddListener(delegate {SetFXVolume();});
        
        // Only entries equal to one already added are skipped, so the list keeps the order of
        // Screen.resolutions.
        foreach(Resolution r in Screen.resolutions){
            if(!resolutions.Contains(r)){
                resolutions.Add(r);
            }
        }
        // Without a stored mode, the index starts at the last entry.
        resolutionIndex = resolutions.Count - 1;
        
        if(PlayerPrefs.HasKey("resX")){
            // The stored mode is found in the list that the arrows step through, by width and
            // height. A mode not in the list leaves the index one past the end: ScreenResDown then
            // moves to the last entry, and ScreenResUp does nothing.
            resolutionIndex = 0;
            foreach(Resolution r in resolutions){
                if(r.width == PlayerPrefs.GetInt("resX") && r.height == PlayerPrefs.GetInt("resY")){
                    break;
                }
                resolutionIndex++;
            }
            Screen.SetResolution(PlayerPrefs.GetInt("resX"), PlayerPrefs.GetInt("resY"), true);
            currentResolution.text = PlayerPrefs.GetInt("resX") + " x " + PlayerPrefs.GetInt("resY");
        } else {
            // First run: full screen at the display's native size. Nothing is stored until an
            // arrow is used.
            Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, true);
            
            currentResolution.text = Screen.currentResolution.width + " x " + Screen.currentResolution.height;
        }
        
        // Both calls above ask for full screen, which Screen.fullScreen reports only once the
        // frame ends, so the toggle and the cursor follow the request.
        fullScreenToggle.isOn = true;
        if(fullScreenToggle.isOn){
            Cursor.visible = false;
        }

        currentLanguage.text = PlayerPrefs.GetString("Language", "English");
        
        languages = new string[10];
        languages[0] = "English";
        languages[1] = "French";
        languages[2] = "Italian";
        languages[3] = "German";
        languages[4] = "Spanish";
        languages[5] = "Portuguese";
        languages[6] = "Russian";
        languages[7] = "Chinese";
        languages[8] = "Japanese";
        languages[9] = "Korean";
        
        // With no language stored, English is read, at index 0. A stored language not in the
        // list gives -1: LanguageUp then moves to index 0, and LanguageDown does nothing.
        languageIndex = System.Array.IndexOf(languages, currentLanguage.text);

        // Each option below follows the same pattern: a stored 1 or 0 sets its toggle, and a
        // missing key is written as 1, so the option starts on.
        if(PlayerPrefs.HasKey("waterOn")){
            if(PlayerPrefs.GetInt("waterOn") == 1){
                waterToggle.isOn = true;
            } else {
                waterToggle.isOn = false;
            }
        } else {
            PlayerPrefs.SetInt("waterOn", 1);
            waterToggle.isOn = true;
        }

        if(PlayerPrefs.HasKey("aaOn")){
            if(PlayerPrefs.GetInt("aaOn") == 1){
                aaToggle.isOn = true;
            } else {
                aaToggle.isOn = false;
                // Only the off case needs extra work here: the camera's post-processing is
                // disabled to match the toggle.
                camObject.GetComponent<PostProcessingBehaviour>().enabled = false;
            }
        } else {
            PlayerPrefs.SetInt("aaOn", 1);
            aaToggle.isOn = true;
        }

        if(PlayerPrefs.HasKey("vsyncOn")){
            if(PlayerPrefs.GetInt("vsyncOn") == 1){
                vsyncToggle.isOn = true;
            } else {
                vsyncToggle.isOn = false;
            }
        } else {
            PlayerPrefs.SetInt("vsyncOn", 1);
            vsyncToggle.isOn = true;
        }

        // Applies the stored or default vsync choice to QualitySettings and writes it back to
        // prefs.
        ToggleVsync();
        
        if(PlayerPrefs.HasKey("vibration")){
            if(PlayerPrefs.GetInt("vibration") == 1){
                vibrationToggle.isOn = true;
            } else {
                vibrationToggle.isOn = false;
            }
        } else {
            PlayerPrefs.SetInt("vibration", 1);
            vibrationToggle.isOn = true;
        }

        audioSource.clip = select;

        eventSys.SetSelectedGameObject(startButton);

        // The intro plays only while this key is absent. MenuAnim sets the key, so later visits
        // show the buttons at once.
        if(!PlayerPrefs.HasKey("MenuHasAnimated")){
            buttons.SetActive(false);
            StartCoroutine(MenuAnim());
        }

        PlayerPrefs.SetInt("loadedFromMainMenu", 1);
        fading.BeginFade(-1);
        // Starts the world scene load now, so it can progress while the menu is in use.
        StartCoroutine(LoadWorldScene());
    }

    /// <summary>
    /// Set by LoadSlot; until then LoadWorldScene keeps the finished load from activating.
    /// </summary>
    bool canLoad;
    IEnumerator LoadWorldScene() {
        yield return null;
        AsyncOperation ao = SceneManager.LoadSceneAsync("all_scenes-newer");
        // With activation off, Unity stops the operation at 90% and isDone stays false, so the
        // loop keeps polling until canLoad allows the switch.
        ao.allowSceneActivation = false;
        while (!ao.isDone) {
            yield return null;
            if (canLoad) {
                ao.allowSceneActivation = true;
            }
        }
    }

    /// <summary>
    /// Hides the title for just over two seconds, then shows it. The wait ends near three seconds,
    /// or as soon as Submit is held. After that it shows the buttons and highlights Start.
    /// </summary>
    IEnumerator MenuAnim(){
        PlayerPrefs.SetInt("MenuHasAnimated", 1);
        float secCount = 0;
        title.SetActive(false);
        while(secCount < 3 && !skipMenuAnim){
            if(secCount > 2){
                title.SetActive(true);
            }
            yield return WaitFor.Seconds(0.1f); 
            secCount += 0.1f;
        }
        title.SetActive(true);
        buttons.SetActive(true);
        // Select sets the EventSystem selection, and OnSelect(null) also applies the button's
        // selected look straight away.
        startButton.GetComponent<Button>().Select();
        startButton.GetComponent<Button>().OnSelect(null);
    }

    void Update(){
        // On each Submit press with vibration enabled, every joystick that reports motors has any
        // running rumble stopped. Then each of its motors runs at 0.3 for 0.1 seconds.
        if(PlayerPrefs.GetInt("vibration") == 1){
            if(rewiredPlayer.GetButtonDown("Submit")){
                foreach(Joystick j in rewiredPlayer.controllers.Joysticks){
                    if(j.supportsVibration) {
                        if(j.vibrationMotorCount > 0) {
                            j.StopVibration();
                            for(int i = 0; i < j.vibrationMotorCount; i++) {
                                j.SetVibration(i, 0.3f, 0.1f);
                            }
                        }
                    }
                }
            }
        }
        
        // GetButton is true on every frame the button is held, not just on the press.
        if(rewiredPlayer.GetButton("Submit")){
            skipMenuAnim = true;
        }
        
        if(rewiredPlayer.GetButtonDown("Cancel")){
            // An active title means the main screen is showing, so Cancel quits. On any sub-panel,
            // Cancel plays the submit sound and goes back. The title is also inactive during the
            // intro, where Cancel calls BackButton and shows the buttons at once.
            if(title.activeSelf){
                Application.Quit();
            } else {
                SubmitSound();
                BackButton();
            }
        }

        // When an arrow is disabled at an end of its list while selected, selection moves to its
        // partner arrow, so navigation is not left on a disabled control.
        if(eventSys.currentSelectedGameObject == downButton.gameObject){
            if(!downButton.interactable){
                eventSys.SetSelectedGameObject(upButton.gameObject);
            }
        }
        
        if(eventSys.currentSelectedGameObject == upButton.gameObject){
            if(!upButton.interactable){
                eventSys.SetSelectedGameObject(downButton.gameObject);
            }
        }

        if(eventSys.currentSelectedGameObject == langDownButton.gameObject){
            if(!langDownButton.interactable){
                eventSys.SetSelectedGameObject(langUpButton.gameObject);
            }
        }
        
        if(eventSys.currentSelectedGameObject == langUpButton.gameObject){
            if(!langUpButton.interactable){
                eventSys.SetSelectedGameObject(langDownButton.gameObject);
            }
        }
        
        // Steps only when the axis leaves zero. Holding right moves one resolution or language,
        // and another step needs the axis released first.
        if(!axisInUse){
            axisInUse = true;
            
            if(eventSys.currentSelectedGameObject == downButton.gameObject || eventSys.currentSelectedGameObject == upButton.gameObject){
                if(rewiredPlayer.GetAxisRaw("Horizontal") > 0){
                    ScreenResUp();
                } else if(rewiredPlayer.GetAxisRaw("Horizontal") < 0){
                    ScreenResDown();
                }
            }

            if(eventSys.currentSelectedGameObject == langDownButton.gameObject || eventSys.currentSelectedGameObject == langUpButton.gameObject){
                if(rewiredPlayer.GetAxisRaw("Horizontal") > 0){
                    LanguageUp();
                } else if(rewiredPlayer.GetAxisRaw("Horizontal") < 0){
                    LanguageDown();
                }
            }
        } 
        
        // Releasing the axis re-arms stepping for the next push.
        if(rewiredPlayer.GetAxisRaw("Horizontal") == 0){
            axisInUse = false;
        }
    }

    public void SelectSound(){
        audioSource.clip = select;
        audioSource.Play();
    }

    public void SubmitSound(){
        audioSource.clip = submit;
        audioSource.Play();
    }

    /// <summary>
    /// The three Start and three Delete handlers differ only in the slot number, 1, 2 or 3.
    /// </summary>
    public void StartGameOne(){
        StartCoroutine(LoadSlot(1));
    }

    public void StartGameTwo(){
        StartCoroutine(LoadSlot(2));
    }

    public void StartGameThree(){
        StartCoroutine(LoadSlot(3));
    }

    /// <summary>
    /// Set once a slot starts loading and never cleared here, so further slot presses during the
    /// fade are ignored.
    /// </summary>
    bool isLoading;

    IEnumerator LoadSlot(int gameNum){
        if(!isLoading) {
            isLoading = true;
            // Order: the slot is stored for GameSlots to reselect, and SaveData reads that slot's
            // files. Then the fade starts, and after 1.2 seconds canLoad releases the background
            // load before the "load" scene replaces this one.
            PlayerPrefs.SetInt("LastSlotPlayed", gameNum);
            saveData.LoadGame(gameNum);
            fading.BeginFade(1f);
            yield return WaitFor.Seconds(1.2f);
            canLoad = true;
            SceneManager.LoadScene("load", LoadSceneMode.Single);
        }
    }

    public void DeleteGameOne(){
        // Storing the slot as last played makes GameSlots reselect it after the confirmation.
        PlayerPrefs.SetInt("LastSlotPlayed", 1);
        gameNumber = 1;
        StartOver();
    }

    public void DeleteGameTwo(){
        PlayerPrefs.SetInt("LastSlotPlayed", 2);
        gameNumber = 2;
        StartOver();
    }

    public void DeleteGameThree(){
        PlayerPrefs.SetInt("LastSlotPlayed", 3);
        gameNumber = 3;
        StartOver();
    }

    /// <summary>
    /// Shows the confirmation with No selected, so a stray Submit does not erase the slot.
    /// </summary>
    void StartOver(){
        gameSlots.SetActive(false);
        areYouSure.SetActive(true);
        eventSys.SetSelectedGameObject(noButton);
    }

    /// <summary>
    /// Erases both files of the slot in gameNumber, then reopens the slot list so the labels show
    /// the new state.
    /// </summary>
    public void ConfirmDelete(){
        saveData.DeleteGame(gameNumber);
        GameSlots();
    }

    public void QuitButton(){
        Application.Quit();
    }
    
    public void GameSlots(){
        title.SetActive(false);
        buttons.SetActive(false);
        areYouSure.SetActive(false);
        gameSlots.SetActive(true);
        // MenuText also replaces SaveData.completedPuzzles with each slot's list in turn, ending
        // with slot 3. LoadGame reloads the chosen slot before play.
        slot1Text.text = saveData.MenuText(1);
        slot2Text.text = saveData.MenuText(2);
        slot3Text.text = saveData.MenuText(3);

        // An erase button shows only when the label differs from the localized new-game text,
        // which means the slot has completed puzzles or a positions file.
        if(slot1Text.text == TextManager.GetText("NEW GAME")){
            slot1Erase.SetActive(false);
        } else {
            slot1Erase.SetActive(true);
        }
        if(slot2Text.text == TextManager.GetText("NEW GAME")){
            slot2Erase.SetActive(false);
        } else {
            slot2Erase.SetActive(true);
        }
        if(slot3Text.text == TextManager.GetText("NEW GAME")){
            slot3Erase.SetActive(false);
        } else {
            slot3Erase.SetActive(true);
        }

        // Selection goes to the last slot played. A missing key, or any value other than 2 or 3,
        // selects slot 1.
        if(!PlayerPrefs.HasKey("LastSlotPlayed") || PlayerPrefs.GetInt("LastSlotPlayed") == 1){
            eventSys.SetSelectedGameObject(slot1Button);
        } else if(PlayerPrefs.GetInt("LastSlotPlayed") == 2){
            eventSys.SetSelectedGameObject(slot2Button);
        } else if(PlayerPrefs.GetInt("LastSlotPlayed") == 3){
            eventSys.SetSelectedGameObject(slot3Button);
        } else {
            eventSys.SetSelectedGameObject(slot1Button);
        }
    }

    /// <summary>
    /// Slot highlight handlers: each one shows one slot's image and hides the other two.
    /// </summary>
    public void SelectSlotOne(){
        slot1Image.SetActive(true);
        slot2Image.SetActive(false);
        slot3Image.SetActive(false);
    }

    public void SelectSlotTwo(){
        slot2Image.SetActive(true);
        slot1Image.SetActive(false);
        slot3Image.SetActive(false);
    }

    public void SelectSlotThree(){
        slot3Image.SetActive(true);
        slot1Image.SetActive(false);
        slot2Image.SetActive(false);
    }

    public void CreditsButton(){
        SceneManager.LoadScene("fin-letterbox", LoadSceneMode.Single);
    }

    public void Settings(){
        title.SetActive(false);
        buttons.SetActive(false);
        settings.SetActive(true);

        // Setting a slider value fires the listeners added in Start, which push the stored volume
        // to the mixer and write it back. A missing key reads as 0.
        musicSlider.value = PlayerPrefs.GetFloat("VolumeMusic");
        fxSlider.value = PlayerPrefs.GetFloat("VolumeFX");

        // Without a stored speed, the slider keeps the value set in the scene.
        if(PlayerPrefs.HasKey("moveSpeed")){
            moveSpeedSlider.value = PlayerPrefs.GetInt("moveSpeed");
        }

        eventSys.SetSelectedGameObject(musicSlider.gameObject);

        // Arrows at an end of their list are disabled. This code only disables them; the step
        // methods re-enable them.
        if(resolutionIndex == 0){
            downButton.interactable = false;
        }

        if(resolutionIndex == resolutions.Count - 1){
            upButton.interactable = false;
        }

        if(languageIndex == 0){
            langDownButton.interactable = false;
        }

        if(languageIndex == languages.Length - 1){
            langUpButton.interactable = false;
        }
    }

    public void SetMusicVolume(){
        // A slider value of exactly -35 is sent and stored as -80; any other value passes through
        // unchanged.
        if(musicSlider.value == -35){
            volVal = -80;
        } else {
            volVal = musicSlider.value;
        }
        masterMixer.SetFloat("VolumeMusic", volVal);
        PlayerPrefs.SetFloat("VolumeMusic", volVal);
    }

    public void SetFXVolume(){
        if(fxSlider.value == -35){
            volVal = -80;
        } else {
            volVal = fxSlider.value;
        }
        masterMixer.SetFloat("VolumeFX", volVal);
        PlayerPrefs.SetFloat("VolumeFX", volVal);
    }

    /// <summary>
    /// Steps one mode down the list, keeps the current full-screen state, shows and stores the new
    /// size, and keeps focus on the arrow. Example: with three modes at index 1, Down goes to index
    /// 0, disables Down and moves focus to Up.
    /// </summary>
    public void ScreenResDown(){
        if(resolutionIndex != 0){
            // Moving away from the top of the list makes Up usable again.
            upButton.interactable = true;
            resolutionIndex--;
            Screen.SetResolution(resolutions[resolutionIndex].width, resolutions[resolutionIndex].height, Screen.fullScreen);
            currentResolution.text = resolutions[resolutionIndex].width + " x " + resolutions[resolutionIndex].height;
            PlayerPrefs.SetInt("resX", resolutions[resolutionIndex].width);
            PlayerPrefs.SetInt("resY", resolutions[resolutionIndex].height);
            downButton.Select();
            downButton.OnSelect(null);

            if(resolutionIndex == 0){
                downButton.interactable = false;
                upButton.Select();
                upButton.OnSelect(null);
            }
        }
    }

    public void ScreenResUp(){
        if(resolutionIndex < resolutions.Count - 1){
            downButton.interactable = true;
            resolutionIndex++;
            Screen.SetResolution(resolutions[resolutionIndex].width, resolutions[resolutionIndex].height, Screen.fullScreen);
            currentResolution.text = resolutions[resolutionIndex].width + " x " + resolutions[resolutionIndex].height;
            PlayerPrefs.SetInt("resX", resolutions[resolutionIndex].width);
            PlayerPrefs.SetInt("resY", resolutions[resolutionIndex].height);
            upButton.Select();
            upButton.OnSelect(null);

            if(resolutionIndex == resolutions.Count - 1){
                upButton.interactable = false;
                downButton.Select();
                downButton.OnSelect(null);
            }
        }
    }
    
    public void LanguageDown(){
        if(languageIndex > 0){
            langUpButton.interactable = true;
            languageIndex--;
            
            // The new language is loaded before the label and the stored pref are updated.
            TextManager.LoadLanguage(languages[languageIndex]);
            currentLanguage.text = languages[languageIndex];
            PlayerPrefs.SetString("Language", languages[languageIndex]);
            // Cycling the panel runs OnDisable and OnEnable on its components after the new
            // language is loaded. The Select calls below then put focus back on the arrow.
            settings.SetActive(false);
            settings.SetActive(true);
            langDownButton.Select();
            langDownButton.OnSelect(null);

            if(languageIndex == 0){
                langDownButton.interactable = false;
                langUpButton.Select();
                langUpButton.OnSelect(null);
            }
        }
    }

    public void LanguageUp(){
        if(languageIndex != languages.Length - 1 ){
            langDownButton.interactable = true;
            languageIndex++;
            
            TextManager.LoadLanguage(languages[languageIndex]);
            currentLanguage.text = languages[languageIndex];
            PlayerPrefs.SetString("Language", languages[languageIndex]);
            settings.SetActive(false);
            settings.SetActive(true);
            langUpButton.Select();
            langUpButton.OnSelect(null);
            
            // At the last language, Up is disabled and focus moves to Down, mirroring
            // LanguageDown.
            if(languageIndex == languages.Length - 1){
                langUpButton.interactable = false;
                langDownButton.Select();
                langDownButton.OnSelect(null);
            }
        }
    }

    public void ToggleFullScreen(){
        // The cursor is hidden in full screen and shown in a window.
        if(fullScreenToggle.isOn){
            Screen.fullScreen = true;
            Cursor.visible = false;
        } else {
            Screen.fullScreen = false;
            Cursor.visible = true;
        }
    }

    /// <summary>
    /// Only stores the choice; nothing in this class applies it.
    /// </summary>
    public void ToggleWater(){
        if(waterToggle.isOn){
            PlayerPrefs.SetInt("waterOn", 1);
        } else {
            PlayerPrefs.SetInt("waterOn", 0);
        }
    }

    public void ToggleAntiAliasing(){
        if(aaToggle.isOn){
            PlayerPrefs.SetInt("aaOn", 1);
            camObject.GetComponent<PostProcessingBehaviour>().enabled = true;
        } else {
            PlayerPrefs.SetInt("aaOn", 0);
            camObject.GetComponent<PostProcessingBehaviour>().enabled = false;
        }
    }

    /// <summary>
    /// Stores the choice and applies it at once: 1 syncs to every vertical blank, and 0 turns
    /// syncing off.
    /// </summary>
    public void ToggleVsync(){
        if(vsyncToggle.isOn){
            PlayerPrefs.SetInt("vsyncOn", 1);
            QualitySettings.vSyncCount = 1;
        } else {
            PlayerPrefs.SetInt("vsyncOn", 0);
            QualitySettings.vSyncCount = 0;
        }
    }

    public void ToggleVibration(){
        if(vibrationToggle.isOn){
            PlayerPrefs.SetInt("vibration", 1);
        } else {
            PlayerPrefs.SetInt("vibration", 0);
        }
    }

    public void MoveSpeedChanged(){
        // The slider value is floored before it is stored, so 2.7 is stored as 2.
        PlayerPrefs.SetInt("moveSpeed", Mathf.FloorToInt(moveSpeedSlider.value));
    }

    /// <summary>
    /// Shared by the Back buttons and by Cancel: hides every sub-panel and returns to the title
    /// with Start selected.
    /// </summary>
    public void BackButton(){
        areYouSure.SetActive(false);
        settings.SetActive(false);
        gameSlots.SetActive(false);
        title.SetActive(true);
        buttons.SetActive(true);
        eventSys.SetSelectedGameObject(startButton);
    }
}

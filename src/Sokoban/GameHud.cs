using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Rewired;

namespace Sokoban{
    /// <summary>
    /// Object that controls everything that happens in the game that isn't the letterbox itself.
    /// </summary>
    public class GameHud : MonoBehaviour{
        private SaveData saveData; /// Used to store data between game sessions.
        [HideInInspector] public List<string> completedPuzzles = new List<string>(); /// Puzzles that the player has completed.
        [HideInInspector] public Dictionary<string, float> positions = new Dictionary<string, float>(); /// Contains the positions of the player and certain objects.
        [HideInInspector] public int undoPositionIndex; /// Position in the player's / cubes' undo stacks that the player is currently on.
        [HideInInspector] public CubeController[] cubes; /// Cubes in the current puzzle.
        public PlayerController player; /// The player.

        [HideInInspector] public bool freeze; /// Whether the game should stop accepting input or not.
        private WaterController[] waters; /// The water pipes in the current puzzle scene.
        private List<AudioSource> successHums = new List<AudioSource>(); /// Contains the sounds the end pipes have, that can be activated when the player solves a level.
        private List<WaterController> endPipes = new List<WaterController>(); /// Contains the end pipes that have water flowing into them.
        private int endCount; /// The number of end pipes in a puzzle scene.

        [Header("General Sounds")][Space(5)]
        public AudioClip cantSound; /// When the player presses undo but they're already at the beginning of the undo stack.
        public AudioClip canSound; /// When the player undoes or restarts a level.
        public AudioClip restartSound; /// When the player restarts a level.
        public AudioSource solvedSound; /// When the player solves a level.
        public AudioSource countUpSound; /// When the player's completion count goes up.
        public AudioClip flutterSound; /// Sound that plays when the player solves a level, when the level completion count animation starts.
        private AudioSource solvedAudioSource; /// AudioSource component of above sound.
        private AudioSource audioSource; /// AudioSource component of this gameObject.
        private AudioSource musicSource; /// AudioSource component of the gameObject containing music.
        public AudioClip endSong; /// Music that plays when you reach back to your apartment.
        private bool endSongStarted; /// Whether or not the above music has started playing.

        [Header("Pipe Sounds")][Space(5)]
        public AudioClip pushSound; /// When you push a box.
        public AudioSource movePipeSource; /// AudioSource that sounds such as the box dragging and the conveyor belt use.
        public AudioSource rotateSource; /// AudioSource component of pipes (and other objects).
        public AudioClip rotateUpSound; /// When a pipe gets rotated clockwise.
        public AudioClip rotateDownSound; /// When a pipe gets rotated counter-clockwise.
        public AudioClip rotateSound; /// When a pipe SOUND plays on its own (not at a whole number).
        public AudioSource hitMetalSource; /// AudioSource component of sounds made when pipes are dropped.
        public AudioClip hitMetalSound; /// When a pipe hits metal.
        public AudioClip hitHedgeSound; /// When a pipe (ie: magnetic) hits hedge.

        [Header("Other References")][Space(5)]
        public GameObject pauseMenu; /// The pause menu.
        public Button continueButton; /// The continue game button.
        public AudioMixer masterMixer; /// The master volume applied via the mixer.
        public AudioClip selectSound; /// When a menu option is selected.
        [HideInInspector] public bool isPaused; /// Whether the pause menu is on or not.

        public GameObject levelsParent; /// Parent GameObject of all the level containers.
        private List<GameObject> levelContainers = new List<GameObject>(); /// Contains all of the level containers.
        [HideInInspector] public List<GameObject> levelsBoni = new List<GameObject>(); /// Contains all of the level containers that the player needs to solve the game.
        public GameObject levelsBoniParent; /// The parent GameObject of the extra credit levels.
        public GameObject Gates1; /// Gate 1.
        public GameObject Gates2; /// Gate 2.
        public GameObject Gates3; /// Gate 3.
        public GameObject Gates4; /// Gate 4.
        public GameObject Gates5; /// Gate 5.
        public GameObject GateLastLevel; /// Gate for the final gate you need to complete to finish the game.
        public GameObject ghostUncle; /// Your uncles ghost.

        [HideInInspector] public bool isUndoing; /// Whether the undo or redo loop is currently happening.
        [HideInInspector] public bool pressingUndo; /// Whether the player's letterbox is in undo / redo mode.
        [HideInInspector] public bool holdingUndo; /// Whether the player is holding the undo or the redo button.
        [HideInInspector] public bool isAnimating; /// Is an animation currently happening.
        public Camera camMain; /// Main camera.
        public Camera camPause; /// Camera to use when the pause menu is open.

        private bool inFinalLevel; /// Whether the player is on the final level or not.
        private bool endAnimStarted; /// Whether the player's letterbox started the end animation or not.
        [HideInInspector] public bool pipesAreFalling; /// Whether or not the player may enter a puzzle or not, if the pipes are falling.
        public GameObject uiInstructions; /// The X and ESC instructions in the top-right corner.
        public Text tutorialText1; /// "Welcome Home!" when the player first starts.
        public Text tutorialText2; /// "Your Cardboard Box can be dragged..." when the player gets in a puzzle for the first time.
        [HideInInspector] public int levelsSolved; /// Amount of puzzles solved.
        [HideInInspector] public int levelsBoniSolved; /// Amount of extra credit levels solved.
        public Text countText; /// Count of "levels solved / total levels" in the pause menu.
        public Text mainCountText; /// Count of "levels solved / total levels" when the player solves a level.
        public GameObject fastTravelContainer; /// The fast travel buttons.

        public GameObject controlsContainer; /// Controls text field.
        public Button controlsBackButton; /// The back button.

        public event SolvedPuzzle solvedPuzzle; /// Variable that contains a method that activates when the player solves a puzzle.
        public delegate void SolvedPuzzle(); /// Method for the above variable.

        public Material pipeMaterial; /// Material for the water in the pipes.
        public Material magnetMaterial; /// Material for the water in the magnetic pipes.
        [HideInInspector] public string currentLevel; /// Name of the level the player is currently in.

        private Rewired.Player rewiredPlayer; /// Rewired player object.

        public SpriteRenderer uncle; /// Sprite renderer of the uncle.
        public Sprite uncleSprite1; /// Uncle sprite 1.
        public Sprite uncleSprite2; /// Uncle sprite 2.
        public Sprite uncleSprite3; /// Uncle sprite 3.
        public Sprite uncleSprite4; /// Uncle sprite 4.
        public Transform uncleGhost; /// Transform of the uncle's ghost.
        public GameObject uncleSleepParticles; /// Sleep particles above the uncle.
        public GameObject hutInterior; /// Inside of the hut.
        public GameObject hutExterior; /// Outside of the hut.
        public Fading fading; /// Screen fading object.
        public CubeController finalPipe; /// The final pipe.
        public GameObject citizenContainer; /// Parent of the citizens.
        public GameObject finalStartPipeOpening; /// Opening of the start pipe connected to the final pipe.
        public WaterController finalEndPipe; /// End pipe of the final pipe.
        public GameObject finalDialogue; /// Dialogue that starts at the end of the game.
        public GameObject dialogueBox; /// The dialogue box.
        public GameObject cameraTriggers; /// Camera triggers.
        public GameObject finalColliders; /// Colliders used at the end of the game.
        public GameObject musicTriggerContainer; /// Parent of the music triggers.
        public Transform outsideUncleHouse; /// Position outside of the uncle's house.
        public GameObject dummyPipe; /// Stand-in for the final pipe before it is enabled.

        private class Faller{ // an object that falls down one step.
            public GameObject GO; /// The falling object.
            public Vector3 startPosition; /// Position before falling.
            public Vector3 endPosition; /// Position after falling.
        }

        private void Awake() {
            Application.targetFrameRate = 60;
            saveData = GameObject.Find("SaveData").GetComponent<SaveData>();
            completedPuzzles = saveData.completedPuzzles; // get the current completed puzzles from the save file.
            positions = saveData.positions; // get the current position data from the save file.
            rewiredPlayer = ReInput.players.GetPlayer(0);

            PlayerPrefs.SetInt("MenuHasAnimated", 1); // tell the main menu screen it doesn't need to animate when player gets back.

            // "Level End" is a level container itself. Every other child is a group whose children
            // are the containers.
            foreach (Transform i in levelsParent.transform){
                if (i.name == "Level End"){
                    levelContainers.Add(i.gameObject);
                    continue;
                }
                foreach (Transform j in i){
                    levelContainers.Add(j.gameObject);
                }
            }

            foreach (Transform i in levelsBoniParent.transform){
                levelsBoni.Add(i.gameObject);
            }

            audioSource = GetComponent<AudioSource>();
            musicSource = GameObject.Find("Music").GetComponent<AudioSource>();

            pauseMenu.SetActive(false);
            controlsContainer.SetActive(false);
            camPause.enabled = false;
            camMain.enabled = true;

            // Solved levels show their pipes from the start. levelsSolved counts only regular
            // containers, not bonus ones.
            foreach (GameObject i in levelContainers){
                if (completedPuzzles.Contains(i.transform.name)){
                    i.transform.Find("Pipes").gameObject.SetActive(true);
                    levelsSolved += 1;
                }
            }

            foreach (GameObject i in levelsBoni){
                if (completedPuzzles.Contains(i.transform.name)){
                    i.transform.Find("Pipes").gameObject.SetActive(true);
                    levelsBoniSolved += 1;
                }
            }

            dummyPipe.SetActive(completedPuzzles.Count >= 48);
        }

        private void Start(){
            if (CompletedTier1()){
                Gates1.SetActive(false);
            }
            if (CompletedTier2()){
                Gates2.SetActive(false);
            }
            if (CompletedTier3()){
                Gates3.SetActive(false);
            }
            if (CompletedTier4()){
                Gates4.SetActive(false);
            }
            if (CompletedTier5()){
                Gates5.SetActive(false);
            }
            if (CompletedLast()){
                GateLastLevel.SetActive(false);
            }

            if (completedPuzzles.Count == 0){
                StartCoroutine(TutorialAnim());
            }
            else{
                tutorialText1.gameObject.SetActive(false);
                tutorialText2.gameObject.SetActive(false);
            }

            // All regular levels are solved but the ending has not been seen, so the final pipe is
            // restored straight away on load.
            if (levelsSolved == levelContainers.Count && !completedPuzzles.Contains("GameOver")){
                citizenContainer.SetActive(false);
                StartCoroutine(EnableFinalPipe(false));
            }

            PlayerPrefs.SetInt("loadedFromMainMenu", 0);
        }

        IEnumerator TutorialAnim(){ // animation that shows the text for you to read as you start the game initially.
            tutorialText2.gameObject.SetActive(false);
            tutorialText1.gameObject.SetActive(true);

            tutorialText1.canvasRenderer.SetAlpha(0f);

            yield return WaitFor.Seconds(1f);
            tutorialText1.CrossFadeAlpha(1f, 0.5f, false);

            int secCount = 0;

            // The welcome text stays up for at most 4 s, or less if the player enters a puzzle
            // sooner.
            while (secCount < 4 && !player.isInPuzzle){
                yield return WaitFor.Seconds(1f);
                secCount += 1;
            }

            tutorialText1.CrossFadeAlpha(0f, 0.5f, false);
            yield return WaitFor.Seconds(0.5f);

            tutorialText1.gameObject.SetActive(false);

            while (!player.isInPuzzle){
                yield return null;
            }

            tutorialText2.gameObject.SetActive(true);
            tutorialText2.canvasRenderer.SetAlpha(0f);
            tutorialText2.CrossFadeAlpha(1f, 0.5f, false);

            secCount = 0;

            // The second hint stays up for at most 6 s, or until the unsolve text appears.
            while (secCount < 6 && !player.unsolveText.activeSelf){
                yield return WaitFor.Seconds(1f);
                secCount += 1;
            }

            tutorialText2.CrossFadeAlpha(0f, 0.5f, false);
            yield return WaitFor.Seconds(0.5f);

            tutorialText2.gameObject.SetActive(false);
        }

        private bool CompletedTier1(){
            if (completedPuzzles.Contains("Level 87") && completedPuzzles.Contains("Level 86") && completedPuzzles.Contains("Level 69") && completedPuzzles.Contains("Level 75") && completedPuzzles.Contains("Level 91")){
                return true;
            }
            return false;
        }
        private bool CompletedTier2(){
            if (completedPuzzles.Contains("Level 70")){
                return true;
            }
            return false;
        }
        private bool CompletedTier3(){
            if (completedPuzzles.Contains("Level 78")){
                return true;
            }
            return false;
        }
        private bool CompletedTier4(){
            if (completedPuzzles.Contains("Level 92")){
                return true;
            }
            return false;
        }
        private bool CompletedTier5(){
            if (completedPuzzles.Contains("Level 46")){
                return true;
            }
            return false;
        }
        private bool CompletedLast(){
            // This passes when solved regular containers number at least one less than all of
            // them, every one but Level End. levelsSolved leaves out bonus levels and other saved
            // entries.
            if (levelsSolved >= levelContainers.Count - 1){
                return true;
            }
            return false;
        }

        public bool CompletedLevel(string levelName){
            if (completedPuzzles.Contains(levelName)){
                return true;
            }
            return false;
        }

        public void SavePlayerPosition(Transform posTrans){
            Vector3 tempPos = posTrans.position;
            // The saved player position is rounded to whole grid units and its z is forced to 0.
            saveData.AddPosition("PlayerPosition", new Vector3(Mathf.Round(tempPos.x), Mathf.Round(tempPos.y), 0f));
            saveData.SavePositions();
            positions = saveData.positions;
        }

        public void AddPosition(string objectName, Vector3 objectPos){
            saveData.AddPosition(objectName, objectPos);
            positions = saveData.positions;
        }
        
        public void SavePositions(){
            saveData.SavePositions();
        }

        /// <summary>
        /// This resets undoPositionIndex to 0 together with the cube histories, so the index never
        /// points past a cleared stack.
        /// </summary>
        private void ClearCubes(){ // if level is new, get rid of the undo history that was in the last level completed.
            undoPositionIndex = 0;

            foreach (CubeController i in cubes){
                // A cube's grandparent is the level container, whose name is the key saved in
                // completedPuzzles.
                if (completedPuzzles.Contains(i.transform.parent.parent.name)){ // don't clear solved puzzle history.
                    break;
                }

                i.enabled = true;
                i.undoPositions.Clear();
                i.undoRotations.Clear();
                i.ClearSTiles();
                i.Restart();
                i.enabled = false;
            }

            if (waters != null){
                TurnAllOff();
            }
        }

        public void EnterPuzzle(Transform levelPipes, bool newLevel = true){ // called when player enters a puzzle.
            if (newLevel){
                ClearCubes();
            }
            endPipes.Clear();
            successHums.Clear();

            cubes = levelPipes.GetComponentsInChildren<CubeController>();
            waters = levelPipes.GetComponentsInChildren<WaterController>();

            foreach (WaterController i in waters){
                i.ResetPipeColor(false);
                i.MagnetClear();
                i.MagnetCheck();

                foreach (Transform j in i.transform){
                    if (j.gameObject.tag == "SuccessHum"){
                        successHums.Add(j.GetComponent<AudioSource>());
                    }
                }

                if (i.transform.tag == "PipeEnd"){
                    endPipes.Add(i);
                }
            }

            foreach (CubeController i in cubes){
                if (newLevel){
                    i.undoPositions.Clear();
                    i.undoRotations.Clear();
                    i.ClearSTiles();
                    i.Restart();
                    continue;
                }

                // When returning to a level that was already entered, each cube's history is
                // padded with its current pose up to the player's history length. Without this,
                // cubes[i].undoPositions[n] and player.undoPositions[n] would not describe the
                // same moment. For example, a cube with 3 entries and a player with 7 gets 4
                // copies of its present pose.
                for (int j = i.undoPositions.Count; j < player.undoPositions.Count; j++){
                    i.undoPositions.Add(i.transform.localPosition);
                    i.undoRotations.Add(i.transform.localEulerAngles);

                    // S-shaped pieces keep a separate history per tile, which must grow in step
                    // with the cube's own history.
                    if (i.isS){
                        foreach (STilePosition k in i.sTiles){
                            k.undoPositions.Add(k.transform.localPosition);
                        }
                    }
                }
            }

            // The container name set here is the same key used by completedPuzzles and saveData.
            currentLevel = levelPipes.transform.parent.name; // getting level name.
            if (currentLevel == "Level End"){
                inFinalLevel = true;
                citizenContainer.SetActive(false);
            }

            // The end pipe count is fixed on entry and compared every frame against how many are
            // flowing.
            endCount = endPipes.Count;
            TurnAllOff();
            TraceWater();

            isAnimating = false;
        }

        public void ExitPuzzle(Camera2DFollow camFollow, GameObject pipes){ // called when player exits a puzzle.
            // youDidIt is set every frame by Update while all outlets have water. Leaving with it
            // true records the solve.
            if (player.youDidIt){
                solvedSound.pitch = Random.Range(0.5f, 0.7f);
                solvedSound.Play();

                // Pipe poses are saved before the pipes are disabled and retagged.
                foreach (WaterController i in waters){
                    i.SaveVector3();
                }

                saveData.SavePositions();
                positions = saveData.positions;

                foreach (WaterController i in waters){
                    if (!i.isStart && !i.isEnd){
                        // Solved pipes other than the start and end pipes are retagged WallPipe.
                        i.gameObject.tag = "WallPipe";
                    }
                    i.enabled = false;
                }

                foreach (CubeController i in cubes){
                    i.enabled = false;
                }

                // Saving happens only the first time. Re-solving a level adds nothing to the
                // count.
                if (!completedPuzzles.Contains(pipes.transform.parent.name)){
                    saveData.SavePuzzles(pipes.transform.parent.name);
                    completedPuzzles = saveData.completedPuzzles;

                    // Bonus levels are saved but do not raise levelsSolved, fire solvedPuzzle or
                    // play the count animation.
                    if (!levelsBoni.Contains(pipes.transform.parent.gameObject)){
                        levelsSolved += 1;
                        if (solvedPuzzle != null){
                            solvedPuzzle();
                        }
                        StartCoroutine(AnimateCount());
                    }
                }

                // Because these are chained with else-if, at most one gate opens per exit. Any
                // other gate whose condition is already met opens on a later exit or on the next
                // load in Start.
                if (Gates1.activeSelf && CompletedTier1()){
                    StartCoroutine(DisableGate(Gates1, camFollow, true));
                }
                else if (Gates2.activeSelf && CompletedTier2()){
                    StartCoroutine(DisableGate(Gates2, camFollow));
                }
                else if (Gates3.activeSelf && CompletedTier3()){
                    StartCoroutine(DisableGate(Gates3, camFollow));
                }
                else if (Gates4.activeSelf && CompletedTier4()){
                    StartCoroutine(DisableGate(Gates4, camFollow));
                }
                else if (Gates5.activeSelf && CompletedTier5()){
                    StartCoroutine(DisableGate(Gates5, camFollow));
                }
                else if (GateLastLevel.activeSelf && CompletedLast()){
                    StartCoroutine(DisableGate(GateLastLevel, camFollow));
                }
                else{
                    camFollow.target = player.transform;
                }
            }
            else{
                // Leaving a solved level without the solution on screen puts its pipes back into
                // the saved solved pose, with the water off.
                if (completedPuzzles.Contains(pipes.transform.parent.name)){ // If the player has already solved the level, it turns off the water completely.
                    foreach (WaterController i in waters){
                        i.ResetPipeColor(true);
                        i.SolvedPosition();
                        i.WaterOff();
                        i.enabled = false;
                    }

                    foreach (CubeController i in cubes){
                        i.enabled = false;
                    }
                }

                camFollow.target = player.transform;
            }

            // FlickOn runs only for already-solved levels left without the solution shown.
            if (!player.youDidIt && completedPuzzles.Contains(pipes.transform.parent.name)){
                StartCoroutine(FlickOn(pipes));
            }

            inFinalLevel = false;
            endPipes.Clear();
            player.youDidIt = false;
            isAnimating = false;
        }

        IEnumerator AnimateCount(){ // animation for count of puzzles solved when player solves a new level.
            RectTransform rect = mainCountText.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2(-65, 39);
            mainCountText.gameObject.SetActive(true);
            mainCountText.canvasRenderer.SetAlpha(0f);
            // The old total (levelsSolved - 1) is shown first and switched to the new one after
            // the shake. levelsSolved was already increased before this coroutine started.
            mainCountText.text = (levelsSolved - 1).ToString() + " / " + levelContainers.Count.ToString();
            mainCountText.CrossFadeAlpha(1f, 0.5f, false);
            yield return WaitFor.Seconds(0.5f);

            Vibrate(0.2f, 0.6f);

            // Ten rounds of four 1-pixel-scale offsets shake the text. The 0.001 s waits end after
            // a single frame, so the shake lasts about 40 frames.
            for (int i = 0; i < 10; i++){
                rect.anchoredPosition = new Vector2(-63, 39);
                yield return WaitFor.Seconds(0.001f);
                rect.anchoredPosition = new Vector2(-64, 41);
                yield return WaitFor.Seconds(0.001f);
                rect.anchoredPosition = new Vector2(-64, 37);
                yield return WaitFor.Seconds(0.001f);
                rect.anchoredPosition = new Vector2(-65, 39);
                yield return WaitFor.Seconds(0.001f);
            }

            Vibrate(0.8f, 0.1f);
            countUpSound.pitch = Random.Range(0.3f, 0.5f);
            countUpSound.Play();

            mainCountText.text = levelsSolved.ToString() + " / " + levelContainers.Count.ToString();
            yield return WaitFor.Seconds(2f);
            
            mainCountText.CrossFadeAlpha(0f, 0.5f, false);
            yield return WaitFor.Seconds(0.5f);
            mainCountText.gameObject.SetActive(false);
        }

        IEnumerator FlickOn(GameObject thing){ // turns levels that are completed back on when the player undoes and un-completes a level but the board wasn't ever shown.
            PlaySound(1.1f, 1.2f, flutterSound, 0.2f);
            for (int i = 0; i < 5; i++){
                thing.SetActive(true);
                yield return WaitFor.Seconds(0.02f);
                thing.SetActive(false);
                yield return WaitFor.Seconds(0.02f);
            }
            thing.SetActive(true);
        }

        IEnumerator DisableGate(GameObject gate, Camera2DFollow camFollow, bool first = false){ // makes the gate fade white and disappear, and if it's the first gate, makes the ghost uncle appear.
            isAnimating = true;
            player.canMove = false;
            camFollow.target = gate.transform;
            yield return WaitFor.Seconds(2f);

            Vibrate(0.2f, 0.6f);
            PlaySound(1f, 1f, flutterSound, 0.2f);

            // The gate flashes white five times, 0.04 s per flash, before being hidden.
            for (int i = 0; i < 5; i++){
                foreach (Transform row in gate.transform){
                    foreach (Transform piece in row){
                        piece.gameObject.GetComponent<MeshRenderer>().material.SetColor("_Color", Color.white);
                    }
                }
                
                yield return WaitFor.Seconds(0.02f);
                
                foreach (Transform row in gate.transform){
                    foreach (Transform piece in row){
                        piece.gameObject.GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(0.13f, 0.13f, 0.13f, 1f));
                    }
                }

                yield return WaitFor.Seconds(0.02f);
            }

            gate.SetActive(false);

            Vibrate(0.8f, 0.1f);

            if (first){
                // The ghost appears only when the first gate opens.
                ghostUncle.SetActive(true);
            }

            yield return WaitFor.Seconds(0.5f);

            camFollow.target = player.transform;

            yield return WaitFor.Seconds(1.2f);

            // Movement is restored only after the camera has returned to the player, about 3.9 s
            // after the gate coroutine started.
            player.canMove = true;
            isAnimating = false;
        }

        IEnumerator EnableFinalPipe(bool justSolvedLastLevel = true){ // sets the final pipe + it's connecting pipe as the only pipes in the level, and gives the final pipe the player's current undo history (if it's bigger than the final pipe's.)
            // On load after every level is already solved this is called with false. The save,
            // sound and delay are skipped and only the final pipe setup runs.
            if (justSolvedLastLevel){
                yield return WaitFor.Seconds(1f);
                freeze = false;

                if (!completedPuzzles.Contains("Level End")){
                    saveData.SavePuzzles("Level End");
                }
                foreach (WaterController i in waters){
                    i.SaveVector3();
                }
                saveData.SavePositions();

                solvedSound.pitch = Random.Range(0.5f, 0.7f);
                solvedSound.Play();
            }

            // Waiting to the end of the frame lets the solved level's own teardown run before the
            // final pieces are switched on.
            yield return WaitFor.EndOfFrame;
            musicTriggerContainer.SetActive(false);
            cameraTriggers.SetActive(true);
            finalPipe.gameObject.SetActive(true);
            finalStartPipeOpening.SetActive(true);
            dummyPipe.SetActive(false);

            // From here on cubes and waters hold only the final pipe and its start pipe. Undo,
            // water tracing and the fall code act on just these two.
            cubes = new CubeController[1];
            cubes[0] = finalPipe;

            waters = new WaterController[2];
            waters[0] = finalPipe.GetComponent<WaterController>();
            // The start pipe's WaterController sits two levels above the opening object.
            waters[1] = finalStartPipeOpening.transform.parent.parent.GetComponent<WaterController>();

            // If the player's history is longer than the final pipe's, the pipe's history is
            // extended so undo indices line up.
            if (player.undoPositions.Count > finalPipe.undoPositions.Count){
                StartCoroutine(finalPipe.addToUndoStack());
            }
        }

        IEnumerator EndAnimation(){ // animation when the player completes the game (first time around).
            player.canMove = false;
            // The position outside the house is saved before the ending, so loading the save later
            // starts there.
            SavePlayerPosition(outsideUncleHouse);

            if (!completedPuzzles.Contains("GameOver")){
                saveData.SavePuzzles("GameOver");
            }

            solvedSound.pitch = Random.Range(0.5f, 0.7f);
            solvedSound.Play();

            Camera2DFollow camFollow = camMain.gameObject.GetComponent<Camera2DFollow>();
            uncleSleepParticles.SetActive(false);
            yield return WaitFor.Seconds(2f);

            camFollow.follow = false;
            player.transform.position = new Vector3(21, -5, 0);
            camFollow.transform.position = new Vector3(22.4f, -7.8f, -1.8f);
            yield return WaitFor.Seconds(2f);
            
            uncle.sprite = uncleSprite2;
            yield return WaitFor.Seconds(0.3f);

            uncle.sprite = uncleSprite1;
            yield return WaitFor.Seconds(0.05f);
            uncle.sprite = uncleSprite2;

            yield return WaitFor.Seconds(0.05f);
            uncle.sprite = uncleSprite1;
            yield return WaitFor.Seconds(0.05f);
            uncle.sprite = uncleSprite2;

            yield return WaitFor.Seconds(0.05f);
            uncle.sprite = uncleSprite1;
            yield return WaitFor.Seconds(0.5f);

            camFollow.transform.position = new Vector3(19.7f, -5.7f, -1.8f);
            yield return WaitFor.Seconds(0.5f);

            freeze = false;
            
            player.FaceDir(true, false);
            player.input = new Vector2(0, -1);
            StartCoroutine(player.move());
            // Each move is allowed to finish before the next starts, so the player walks exactly
            // two tiles.
            while(player.isMoving){
                yield return null;
            }

            player.input = new Vector2(0, -1);
            StartCoroutine(player.move());
            while(player.isMoving){
                yield return null;
            }
            
            yield return WaitFor.Seconds(0.5f);
            player.Idle();
            finalDialogue.SetActive(true);
            
            player.FaceDir(false, false);
            player.transform.position = new Vector3(22, -7, 0);
            camFollow.transform.position = new Vector3(22.4f, -7.8f, -1.8f);
            
            yield return WaitFor.Seconds(1f);

            // The scene waits until the dialogue box is closed before the last camera cut.
            while (dialogueBox.activeSelf){
                yield return null;
            }
            
            yield return WaitFor.Seconds(2f);
            
            hutInterior.SetActive(false);
            hutExterior.SetActive(true);
            
            camFollow.transform.position = new Vector3(20, 5, -84);
            
            yield return WaitFor.Seconds(5f);
            SceneManager.LoadScene("fin-letterbox");
        }

        public IEnumerator ChangeSong(AudioClip song){
            // A volume other than 1 means a fade is in progress, and switchSong tells any running
            // fade to stop.
            if (musicSource.volume != 1){
                player.switchSong = true;
            }

            if (musicSource.clip != song){
                // Fading 0.01 every 0.2 s takes about 19.6 s to go from 1 down to 0.02.
                while (musicSource.volume > 0.02f){
                    musicSource.volume -= 0.01f;
                    yield return WaitFor.Seconds(0.2f);

                    if (player.switchSong){
                        player.switchSong = false;
                        yield break;
                    }
                }
                musicSource.Stop();
                musicSource.clip = song;
                musicSource.volume = 1f;
                musicSource.Play();
            }
            else{
                // If the requested song is already loaded, its volume fades back up instead of the
                // song restarting.
                while (musicSource.volume < 0.98f){
                    musicSource.volume += 0.01f;
                    yield return WaitFor.Seconds(0.2f);
                    if (player.switchSong){
                        player.switchSong = false;
                        yield break;
                    }
                }
                musicSource.volume = 1f;
            }
        }
        
        public IEnumerator MakePipesFall(){
            pipesAreFalling = true;
            
            foreach (CubeController i in cubes){
                StartCoroutine(i.InHole());
            }

            // Any InHole checks already running must finish before the fall simulation starts, or
            // two systems would move the same piece.
            foreach (CubeController cube in cubes){ // to avoid weirdness when falling.
                while (cube.isFalling){
                    yield return null;
                }
            }
            
            // While another animation is running the fall step is skipped, but the hole checks and
            // water retrace below still run.
            if (!isAnimating){
                foreach (CubeController i in cubes){
                    i.isFalling = true;
                }
                
                List<Faller> fallers = new List<Faller>();
                
                // This seed entry only lets the loop start and is cleared on the first pass. It
                // reads cubes[0], so this branch needs at least one cube in the puzzle.
                Faller faller = new Faller {
                    GO = cubes[0].gameObject,
                    startPosition = cubes[0].transform.position,
                    endPosition = cubes[0].transform.position + Vector3.forward
                };
                
                fallers.Add(faller);

                // Each pass moves every piece that is free to drop by exactly one unit, and the
                // passes repeat until one finds nothing to move. A stack of pieces settles one
                // layer per pass.
                while (fallers.Count > 0){
                    fallers.Clear();
                    // A piece is handled at most once per pass. Magnet-linked pieces are added
                    // here as well, so a linked group is judged and moved as one body.
                    List<CubeController> processedCubes = new List<CubeController>();
                    
                    // Sorting by descending z puts the pieces with the largest z first, and each
                    // fall step adds one to z. Lower pieces are therefore judged first and are
                    // already in the faller list when the pieces above them test what is
                    // underneath.
                    cubes = cubes.OrderBy(c => -c.transform.position.z).ToArray();

                    foreach (CubeController c in cubes){
                        if (processedCubes.Contains(c)){
                            continue;
                        }
                        
                        processedCubes.Add(c);
                        
                        bool canFall = true;
                        
                        if (c.water.isMagnetic){
                            c.water.MagnetCheck();
                        }
                        // Every tile of every linked piece must be clear below it, or the whole
                        // group stays put. One blocked member holds the rest up.
                        foreach (GameObject i in c.water.magnetLinks){
                            processedCubes.Add(i.GetComponent<CubeController>());

                            foreach (Transform j in i.transform){
                                // A tile with z above -0.5 is already at the bottom layer and
                                // cannot drop further.
                                if (j.position.z > -0.5f){
                                    canFall = false;
                                }
                                else{
                                    // This probes a small sphere one unit further along +z, which
                                    // is where the tile would land. A Tile or Wall there blocks
                                    // the fall unless it belongs to this piece, to one of its
                                    // magnet links, or to a piece already falling this pass.
                                    foreach (Collider h in Physics.OverlapSphere(j.position + Vector3.forward, 0.25f)){
                                        if (h.tag == "Tile" || h.tag == "Wall"){
                                            bool inFaller = false;
                                            
                                            foreach (Faller element in fallers){
                                                if (element.GO == h.transform.parent.gameObject){
                                                    inFaller = true;
                                                }
                                            }
                                            
                                            if (h.transform.parent != c.transform && !c.water.magnetLinks.Contains(h.transform.parent.gameObject) && !inFaller){
                                                canFall = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (canFall){
                            // Only children tagged Tile are tested for the piece's own body. Other
                            // children do not block a fall.
                            foreach (Transform i in c.transform){
                                if (i.tag == "Tile"){
                                    if (i.position.z > -0.5f){
                                        canFall = false;
                                        break;
                                    }
                                    
                                    foreach (Collider j in Physics.OverlapSphere(i.position + Vector3.forward, 0.25f)){
                                        if (j.tag == "Tile" || j.tag == "Wall"){
                                            bool inFaller = false;
                                            
                                            foreach (Faller element in fallers){
                                                if (element.GO == j.transform.parent.gameObject){
                                                    inFaller = true;
                                                }
                                            }
                                            
                                            if (!inFaller && j.transform.parent != c.transform && !c.water.magnetLinks.Contains(j.transform.parent.gameObject)){
                                                canFall = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        
                        if (canFall){
                            Faller newFaller = new Faller {
                                GO = c.gameObject,
                                startPosition = c.transform.position,
                                endPosition = c.transform.position + Vector3.forward
                            };
                            
                            fallers.Add(newFaller);

                            // Linked pieces move with their anchor even though they were never
                            // tested as anchors themselves. They were marked processed above so
                            // they are not added twice.
                            foreach (GameObject i in c.water.magnetLinks){
                                Faller magnetFaller = new Faller {
                                    GO = i,
                                    startPosition = i.transform.position,
                                    endPosition = i.transform.position + Vector3.forward
                                };
                            
                                fallers.Add(magnetFaller);
                            }
                        }
                    }
                    
                    if (fallers.Count > 0){
                        float moveIncrement = 0;
                        
                        // All fallers in a pass move together over the same fraction of a step.
                        // Vector3.Lerp clamps the last frame's overshoot past 1 to the end
                        // position. Each step lasts about 1 / (moveSpeed × 1.5) seconds.
                        while (moveIncrement < 1){
                            moveIncrement += Time.deltaTime * (PlayerController.moveSpeed * 1.5f);
                            
                            foreach (Faller movingFaller in fallers){
                                movingFaller.GO.transform.position = Vector3.Lerp(movingFaller.startPosition, movingFaller.endPosition, moveIncrement);
                            }
                            
                            yield return null;
                        }
                    }
                }
                
                // Lerping leaves fractional positions, so positions and rotations are snapped back
                // to whole values before water tracing and undo read them.
                foreach (CubeController i in cubes){
                    i.transform.position = i.RoundPosition();
                    i.transform.eulerAngles = i.RoundRotation();
                    i.isFalling = false;
                }
            }
            
            foreach (CubeController i in cubes){
                StartCoroutine(i.InHole());
            }

            foreach (CubeController cube in cubes){
                while (cube.isFalling){
                    yield return null;
                }
            }
            
            // Water is recomputed only after every piece has settled, because pipe connections
            // depend on final positions.
            TurnAllOff();
            TraceWater();
            pipesAreFalling = false;
        }

        public void TraceWater(){ // trace water in pipes from the start of the level.
            if (waters != null && waters.Length > 0){
                foreach (WaterController i in waters){
                    if (i.isStart){
                        i.StartWater();
                    }
                }
            }
        }

        public void TurnAllOff(){ // turn off all the water in the pipes.
            if (waters != null && waters.Length > 0){
                foreach (WaterController i in waters){
                    if (i.isStart){
                        continue;
                    }

                    i.isFlowing = false;
                    i.WaterOff();
                }
            }
        }

        public void TrackCubes(){ // adds new positions / rotations to undo stack.
            if (player.isInPuzzle){
                if (waters != null && waters.Length > 0){
                    foreach (WaterController i in waters){
                        // As in undo, all magnet links are cleared before any are rebuilt, so no
                        // pipe keeps a link from the previous positions.
                        if (i.isMagnetic){
                            i.MagnetClear();
                        }
                    }
                    
                    foreach (WaterController i in waters){
                        if (i.isMagnetic){
                            i.MagnetCheck();
                        }
                    }
                }
            }

            if (cubes != null && cubes.Length > 0){
                foreach (CubeController i in cubes){
                    StartCoroutine(i.addToUndoStack());
                }
            }
        }

        public void DeleteAltHistory(int index, int difference){ // when the player undos a move, then instead of redoing they move in a different direction, all the previous undos will be deleted.
            foreach (CubeController i in cubes){
                i.DeleteAltHistory(index, difference);
            }
        }

        private void UndoRedo(int offset){ // undos or redos a move based on the player's current undo stack position.
            freeze = true;
            player.canMove = false;

            Vibrate(0.03f, 0.1f);

            if (offset == 1){
                PlaySound(0.7f, 0.8f, canSound, 0.45f);
            }
            else if (offset == -1){
                PlaySound(0.9f, 1f, canSound, 0.45f);
            }

            // The final pipe exists outside any puzzle, so its history is also replayed when it is
            // active even though the player is not in a puzzle.
            if (player.isInPuzzle || finalPipe.gameObject.activeSelf){
                foreach (CubeController i in cubes){
                    // Cubes and the player are moved to the target index before undoPositionIndex
                    // changes. The index is updated only after water is retraced, so it always
                    // names the state on screen once this method returns.
                    i.UndoRedo(undoPositionIndex + offset);
                }
            }
            
            player.UndoRedo(undoPositionIndex + offset);

            if (player.isInPuzzle){
                // All magnet links are cleared before any are rebuilt. If clear and check ran per
                // pipe in one pass, a later pipe could keep links to a position that has already
                // moved.
                foreach (WaterController i in waters){
                    if (i.isMagnetic){
                        i.MagnetClear();
                    }
                }
                foreach (WaterController i in waters){
                    if (i.isMagnetic){
                        i.MagnetCheck();
                    }
                }
            }

            TurnAllOff();
            TraceWater();

            if (offset == 1){
                undoPositionIndex += 1;
            }
            else if (offset == -1){
                undoPositionIndex -= 1;
            }

            player.canMove = true;
            freeze = false;
        }

        /// <summary>
        /// The canUndo flag is checked both before any undo starts and on every repeat.
        /// </summary>
        [HideInInspector] public bool canUndo = true; /// Stops the player from continuing to undo / redo while holding undo / redo button and entering puzzle.

        IEnumerator UndoRepeat(){ // repeats undo move as the player holds the undo button.
            isUndoing = true;
            holdingUndo = true;
            yield return WaitFor.Seconds(0.5f);
            // The first repeat comes after a 0.5 s hold, then one step every 0.075 s, about 13 per
            // second. Releasing the button, reaching index 0, or canUndo going false ends the
            // loop.
            while(rewiredPlayer.GetButton("Undo") && holdingUndo && canUndo && !player.isMoving && undoPositionIndex > 0){
                UndoRedo(-1);
                yield return WaitFor.Seconds(0.075f);
            }
            isUndoing = false;
        }

        IEnumerator RedoRepeat(){ // repeats redo move as the player holds the redo button.
            isUndoing = true;
            holdingUndo = true;
            yield return WaitFor.Seconds(0.5f);
            // This uses the same bound as a single redo: the newest index is
            // player.undoPositions.Count - 1.
            while(rewiredPlayer.GetButton("Redo") && holdingUndo && canUndo && !player.isMoving && undoPositionIndex < player.undoPositions.Count - 1){
                UndoRedo(1);
                yield return WaitFor.Seconds(0.075f);
            }
            isUndoing = false;
        }

        private void Update(){
            // endAnimStarted makes sure the ending is started only once, even though the final end
            // pipe stays flowing on later frames.
            if (finalPipe != null && finalPipe.gameObject.activeSelf && finalEndPipe.isFlowing && !endAnimStarted){ // if the player fills the final pipe with water. (end animation)
                freeze = true;
                endAnimStarted = true;
                StartCoroutine(EndAnimation());
            }

            // While the final pipe is active, the normal solve check is skipped, because cubes and
            // waters then hold only the final pipe pieces.
            if (player.isInPuzzle && endPipes != null && !finalPipe.gameObject.activeSelf){ // count of end pipes that have water in them.
                // This counts how many end pipes currently have water. The level counts as solved
                // when this equals the number found on entry.
                int activeEndPipes = endPipes.Where(i => i.isFlowing).ToArray().Length;
                
                if (inFinalLevel){
                    bool cubeInCage = true;
                    foreach (CubeController i in cubes){
                        // The end song starts only once every cube has z of 0.5 or less.
                        // endSongStarted keeps it from being restarted on later frames.
                        if (i.transform.position.z > 0.5f){
                            cubeInCage = false;
                        }
                    }
                    if (cubeInCage && !endSongStarted){
                        endSongStarted = true;
                        StartCoroutine(ChangeSong(endSong));
                    }
                }

                // With no end pipes, 0 equals 0, so a level without outlets is treated as solved
                // at once. This check runs every frame, so success hums start and stop as water
                // connects and disconnects.
                if (endCount == activeEndPipes){ // all of the end pipes have water flowing into them, so the player has completed the level.
                    foreach (WaterController i in waters){
                        i.success = true;
                    }

                    foreach (AudioSource i in successHums){
                        if (!i.isPlaying){
                            i.Play();
                        }
                    }

                    player.youDidIt = true;

                    // Solving the final level freezes input and swaps the board for the final pipe
                    // instead of waiting for the player to walk out.
                    if (inFinalLevel){
                        freeze = true;
                        StartCoroutine(player.DisablePipes());
                        StartCoroutine(EnableFinalPipe(true));
                    }
                }
                else{
                    foreach (WaterController i in waters){
                        i.success = false;
                    }

                    foreach (AudioSource i in successHums){
                        if (i.isPlaying){
                            i.Stop();
                        }
                    }
                    
                    player.youDidIt = false;
                }

                // Restart puts the player and cubes back to their start. Magnet links and water
                // must then be rebuilt, because they depend on positions.
                if (rewiredPlayer.GetButtonDown("Restart") && !player.isMoving && !isPaused){ // the player presses restart puzzle button.
                    PlaySound(0.5f, 0.5f, canSound, 0.45f);
                    player.Restart();

                    foreach (CubeController i in cubes){
                        i.Restart();
                    }

                    foreach (WaterController i in waters){
                        if (i.isMagnetic){
                            i.MagnetClear();
                        }
                    }
                    foreach (WaterController i in waters){
                        if (i.isMagnetic){
                            i.MagnetCheck();
                        }
                    }
                    TurnAllOff();
                    TraceWater();
                }
            }

            // Undo and redo are accepted only while the player is standing still with no input, no
            // conversation, no animation and no pause. This keeps positions from being rewritten
            // in the middle of a move.
            if (player.input == Vector2.zero && canUndo && !player.isMoving && !player.inConversation && !isAnimating && !isPaused){ // undo and redo buttons.
                if (rewiredPlayer.GetButtonDown("Undo")){
                    pressingUndo = true;

                    // Index 0 is the oldest state kept, so undo is refused there.
                    if (undoPositionIndex > 0){
                        UndoRedo(-1);
                    }
                    else{
                        PlaySound(1.9f, 2f, cantSound, 0.45f);
                    }
                }
                if (rewiredPlayer.GetButtonDown("Redo")){
                    pressingUndo = true;

                    // The player's history length sets the redo limit. Index Count - 1 is the
                    // newest state, so redo is refused there with the "can't" sound.
                    if (undoPositionIndex < player.undoPositions.Count - 1){
                        UndoRedo(1);
                    }
                    else{
                        PlaySound(1.9f, 2f, cantSound, 0.45f);
                    }
                }
                // Holding the button starts a repeat coroutine, but isUndoing keeps a second one
                // from starting while the first runs.
                if (rewiredPlayer.GetButton("Undo") && !isUndoing && undoPositionIndex > 0){
                    StartCoroutine(UndoRepeat());
                }
                if (rewiredPlayer.GetButton("Redo") && !isUndoing && undoPositionIndex < player.undoPositions.Count - 1){
                    StartCoroutine(RedoRepeat());
                }
            }
            // Clearing holdingUndo on release is what stops a running repeat loop on its next
            // check.
            if (rewiredPlayer.GetButtonUp("Undo") || rewiredPlayer.GetButtonUp("Redo")){
                pressingUndo = false;
                holdingUndo = false;
            }
            
            if (rewiredPlayer.GetButtonDown("Pause")){ // pausing and unpausing the game.
                if (!isPaused){
                    PauseMenu();
                }
                else{
                    // Pause while the controls screen is open goes back to the pause menu instead
                    // of resuming play.
                    if (controlsContainer.activeSelf == true){
                        ToggleControls();
                    }
                    else{
                        UnpauseMenu();
                    }
                }
            }

            if (isPaused && rewiredPlayer.GetButtonDown("Submit")){
                Vibrate(0.3f, 0.1f);
            }
        }
        
        private void PauseMenu(){
            isPaused = true;
            uiInstructions.SetActive(false);

            levelsBoniSolved = 0;
            foreach (GameObject i in levelsBoni){
                if (completedPuzzles.Contains(i.transform.name)){
                    levelsBoniSolved += 1;
                }
            }

            if (levelsBoniSolved > 0){
                // Bonus solves are shown apart from the main count. For example, 30 completed
                // entries with 2 of them bonus and 40 containers reads "28 / 40 +2".
                countText.text = (completedPuzzles.Count - levelsBoniSolved).ToString() + " / " + levelContainers.Count + " +" + levelsBoniSolved.ToString();
            }
            else{
                countText.text = (completedPuzzles.Count).ToString() + " / " + levelContainers.Count;
            }


            // Fast travel is hidden inside puzzles and in the area left of x = -75.
            if (player.isInPuzzle || player.transform.position.x < -75f){
                fastTravelContainer.SetActive(false);
            }
            else{
                fastTravelContainer.SetActive(true);
            }
            
            pauseMenu.SetActive(true);
            continueButton.Select();
            // Select alone may not show the highlight on the first frame, so OnSelect is also
            // called.
            continueButton.OnSelect(null);
            // -80 dB on the master mixer mutes all game sound while paused. Unpausing and exiting
            // set it back to 0 dB.
            masterMixer.SetFloat("VolumeMaster", -80f);

            camMain.enabled = false;
            camPause.enabled = true;

            if (player.transform.position.x < -75f){
                // The pause camera view in the left area depends on how many bonus levels are
                // solved, switching at 8.
                if (levelsBoniSolved < 8){
                    camPause.transform.position = new Vector3(-147f, -67f, -48f);
                }
                else{
                    camPause.transform.position = new Vector3(-130f, -74f, -74f);
                }
            }
            else{
                camPause.transform.position = new Vector3(20f, 5f, -84f);
            }

            // A time scale of 0 stops Time.deltaTime-driven movement and scaled waits until
            // unpause sets it back to 1.
            Time.timeScale = 0;
        }

        public void ToggleControls(){
            if (controlsContainer.activeSelf){
                controlsContainer.SetActive(false);
                PauseMenu();
            }
            else{
                pauseMenu.SetActive(false);
                controlsContainer.SetActive(true);
                controlsBackButton.Select();
                controlsBackButton.OnSelect(null);
            }
        }

        public void UnpauseMenu(){
            isPaused = false;
            player.levelText.gameObject.SetActive(false);
            uiInstructions.SetActive(true);
            pauseMenu.SetActive(false);
            masterMixer.SetFloat("VolumeMaster", 0f);

            camPause.enabled = false;
            camMain.enabled = true;
            
            Time.timeScale = 1;
        }

        public void ExitToMainMenu(){
            Time.timeScale = 1;
            masterMixer.SetFloat("VolumeMaster", 0f);

            // The position is saved only outside puzzles and away from the final pipe, so a reload
            // never starts inside a board.
            if (!player.isInPuzzle && !player.canUnsolve && !finalPipe.gameObject.activeSelf){
                SavePlayerPosition(player.transform);
            }
            
            SceneManager.LoadScene("menu-letterbox");
        }

        public void SelectSound(){
            PlaySound(1f, 1f, selectSound, 0.45f);
        }

        public void Fast1(){
            Vector3 pos = new Vector3(40f, 19f, 0f);
            FastTravel(pos);
        }
        public void Fast2(){
            Vector3 pos = new Vector3(63f, 34f, 0f);
            FastTravel(pos);
        }
        public void Fast3(){
            Vector3 pos = new Vector3(41f, 54f, 0f);
            FastTravel(pos);
        }
        public void Fast4(){
            Vector3 pos = new Vector3(2f, 53f, 0f);
            FastTravel(pos);
        }
        public void Fast5(){
            Vector3 pos = new Vector3(-3f, 34f, 0f);
            FastTravel(pos);
        }
        public void Fast6(){
            Vector3 pos = new Vector3(-31f, 30f, 0f);
            FastTravel(pos);
        }

        private void FastTravel(Vector3 newPos){
            player.currentWalkSound = "null";
            player.transform.position = newPos;
            // The start, end and current positions are all set to the same point, so no leftover
            // move lerps the player back.
            player.initialPosition = newPos;
            player.endPosition = newPos;
            player.LookDown();

            // Travelling out of a puzzle clears the board's and the player's history, which resets
            // the undo index to 0.
            if (player.isInPuzzle){
                StartCoroutine(player.DisablePipes());
                ClearCubes();
                player.ClearUndoStuff();
            }

            hutInterior.SetActive(false);
            hutExterior.SetActive(true);
            
            camMain.GetComponent<Camera2DFollow>().target = player.transform;
            camMain.transform.position = new Vector3(20f, 7f, -84f);
            
            UnpauseMenu();
        }

        public void PlayPitchup(float pitch){
            PlaySound(pitch, pitch, restartSound, 0.45f);
        }
        /// <summary>
        /// All HUD sounds share one AudioSource, so a new sound cuts off the one playing.
        /// </summary>
        public void PlaySound(float pitchMin, float pitchMax, AudioClip sound, float volume = 0.45f){
            audioSource.volume = volume;
            audioSource.pitch = Random.Range(pitchMin, pitchMax);
            audioSource.clip = sound;
            audioSource.Play();
        }
        /// <summary>
        /// This shares the rotate AudioSource, so it cuts off any rotate sound that is playing.
        /// </summary>
        public void PlaySoundTwo(float pitchMin, float pitchMax, AudioClip sound, float volume = 0.45f){
            rotateSource.volume = volume;
            rotateSource.pitch = Random.Range(pitchMin, pitchMax);
            rotateSource.clip = sound;
            rotateSource.Play();
        }
        private void Vibrate(float amount, float duration){
            // Vibration runs only when the "vibration" preference is exactly 1.
            if (PlayerPrefs.GetInt("vibration") == 1){
                foreach (Rewired.Joystick j in rewiredPlayer.controllers.Joysticks){
                    if (j.supportsVibration && j.vibrationMotorCount > 0) {
                        // Any running vibration is stopped first, then every motor gets the same
                        // strength and duration.
                        j.StopVibration();
                        for (int i = 0; i < j.vibrationMotorCount; i++){
                            j.SetVibration(i, amount, duration);
                        }
                    }
                }
            }
        }
    }
}

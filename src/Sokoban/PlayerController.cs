/*
 * Drives a grid-stepping player in a crate-pushing puzzle. Update reads the Rewired axes, and
 * CanMove probes the target cell to choose between a step, a push of CubeController crates or a
 * short failed-push wobble. move() then lerps one cell, waits for every cube and for falling
 * pipes, and records the step. undoPositions and undoDirections stay in step with
 * gameHud.undoPositionIndex: move, Restart and UndoRedo read or trim them, and GameHud's alternate
 * history is trimmed alongside. Trigger colliders switch walk sounds, music, camera targets and
 * hut interiors, and entering or leaving a level trigger starts EnablePipes or DisablePipes. The
 * flags isMoving, canMove and gameHud.isAnimating keep Update from starting a step while a step,
 * failed push or pipe transition is running.
 */
namespace Sokoban {

    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using Rewired;

    public class PlayerController : MonoBehaviour {

        /// <summary>
        /// Static, so every instance shares it. It is the cells per second for move(), where t
        /// advances by deltaTime * moveSpeed from 0 to 1, so at 7 a step takes about 1/7 s. Awake
        /// replaces it with the saved whole-number setting when one exists.
        /// </summary>
        public static float moveSpeed = 7f;
        [HideInInspector] public bool canMove = true;
        /// <summary>
        /// Step for the current move: (±1,0), (0,±1) or zero. move() adds it to the start position,
        /// and crate moves receive the same value.
        /// </summary>
        [HideInInspector] public Vector2 input;
        /// <summary>
        /// Unit world vector set by the latest CanMove probe; it is handed to crates and to
        /// FailToPush.
        /// </summary>
        [HideInInspector] public Vector3 direction;
        [HideInInspector] public bool isMoving;
        private Vector3 startPosition;
        [HideInInspector] public Vector3 endPosition;
        /// <summary>
        /// Interpolation fraction of the running step, driven from 0 up to 1 by move().
        /// </summary>
        private float t;
        public LayerMask rayCastMask;
        private bool facingRight = true;
        private bool rightfoot = true;
        /// <summary>
        /// Stays true while a direction is held, so FailToPush starts only once per press; only
        /// Update's no-input branch clears it.
        /// </summary>
        private bool failingToPush = false;
        /// <summary>
        /// True only during a failed push, while isMoving is also true.
        /// </summary>
        [HideInInspector] public bool notActuallyMoving;
        private Player rewiredPlayer;
        [HideInInspector] public Vector3 initialPosition;
        /// <summary>
        /// CanMove empties this before each probe; Update then runs PreMovePhaseOne,
        /// PreMovePhaseTwo and move on whatever it holds.
        /// </summary>
        [HideInInspector] public List<CubeController> cubesToMove = new List<CubeController>();
        private LevelTrigger levelTrigger;
        public Text levelText;
        public Image levelImage;
        /// <summary>
        /// Cancellation flag shared by the three title coroutines. Each new one sets it and waits
        /// to the end of the frame so a running one leaves its wait loop, then clears it for
        /// itself.
        /// </summary>
        private bool levelTitleCancel;
        [HideInInspector] public bool isInPuzzle = false;
        [HideInInspector] public bool youDidIt = false;
        /// <summary>
        /// Parent name of the last level entered; EnablePipes keeps the undo history when the same
        /// unsolved level is entered again.
        /// </summary>
        private string lastLevelPlayed;
        /// <summary>
        /// Parallel with undoDirections. Entry i is the position after step i, and entry 0 is the
        /// level start facing down. gameHud.undoPositionIndex marks the current entry.
        /// </summary>
        [HideInInspector] public List<Vector3> undoPositions = new List<Vector3>();
        [HideInInspector] public List<string> undoDirections = new List<string>();
        public GameObject unsolveText;
        [HideInInspector] public bool canUnsolve = false;
        public AudioClip moveSound;
        public AudioClip moveSound2;
        public AudioClip moveSoundWood;
        public AudioClip failToPushSound;
        /// <summary>
        /// Name of the last WalkSound trigger entered. The string "null" selects the default
        /// footsteps, "Wood" selects the wood clip, and any other name plays nothing.
        /// </summary>
        [HideInInspector] public string currentWalkSound = "null";
        private AudioSource audioSource;
        [HideInInspector] public bool switchSong;
        [HideInInspector] public bool inConversation;
        public Transform playerGraphics;
        private Animator anim;
        private bool up = false;
        private bool pushing = false;
        private bool down = false;
        public GameHud gameHud;
        public Camera2DFollow camFollow;
        public GameObject deadText;
        private bool isDead;
        /// <summary>
        /// Set once the keys s, o, b, r, k, e and n are held together. After that, plain walks are
        /// not recorded in the undo history, UndoRedo leaves the player alone, and CanMove refuses
        /// while the player overlaps a Tile.
        /// </summary>
        private bool soBroken;
        public Text soBrokenText;

        private void Awake() {
            // Runs before Start, so the saved speed applies from the first step; the value is read
            // as an int, so it is always a whole number.
            if (PlayerPrefs.HasKey("moveSpeed")) {
                moveSpeed = PlayerPrefs.GetInt("moveSpeed");
            }
        }

        private void Start() {
            rewiredPlayer = ReInput.players.GetPlayer(0);
            audioSource = GetComponent<AudioSource>();
            anim = GetComponent<Animator>();

            // A saved position is restored only when the x key exists, and the y and z keys must
            // then be present too, or the dictionary lookup throws.
            if (gameHud.positions.ContainsKey("PlayerPositionx")) {
                Vector3 newPosition = new Vector3(gameHud.positions["PlayerPositionx"], gameHud.positions["PlayerPositiony"], gameHud.positions["PlayerPositionz"]);
                transform.position = newPosition;
            }

            // With exactly 48 completed puzzles, the outsideUncleHouse spot overrides any saved
            // position.
            if (gameHud.completedPuzzles.Count == 48) {
                transform.position = gameHud.outsideUncleHouse.position;
            }

            // The start position becomes undo entry 0, facing down, so the first recorded step
            // lands at index 1.
            initialPosition = transform.position;
            undoPositions.Add(initialPosition);
            undoDirections.Add("down");
            down = true;
            anim.SetBool("down", down);
            levelText.gameObject.SetActive(false);
            levelImage.gameObject.SetActive(false);
            unsolveText.SetActive(false);
            deadText.SetActive(false);
            soBrokenText.gameObject.SetActive(false);
        }

        /// <summary>
        /// isDead blocks Update's movement branch until UndoRedo or Restart clears it.
        /// </summary>
        public void Die() {
            isDead = true;
            deadText.SetActive(true);
            input = Vector2.zero;
        }

        /// <summary>
        /// Fades the text in over 0.5 s, holds it for 5 s, then fades it out over 0.5 s and hides it.
        /// </summary>
        private IEnumerator SoBrokenText() {
            soBrokenText.canvasRenderer.SetAlpha(0f);
            soBrokenText.gameObject.SetActive(true);
            soBrokenText.CrossFadeAlpha(1f, 0.5f, false);
            yield return WaitFor.Seconds(5f);
            soBrokenText.canvasRenderer.SetAlpha(1f);
            soBrokenText.CrossFadeAlpha(0f, 0.5f, false);
            yield return WaitFor.Seconds(0.5f);
            soBrokenText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Clears only the pushing and moving animator flags; the up/down pose is kept.
        /// </summary>
        public void Idle() {
            anim.SetBool("pushing", false);
            anim.SetBool("moving", false);
        }

        /// <summary>
        /// Returns whether the player may step one cell in dir, and sets direction, pushing and
        /// crate flags as side effects. Animation and every cube's push state are reset first. Each
        /// collider within 0.25 of the target cell is then checked: walls and pipe pieces refuse
        /// with a wobble, WallPlayer pieces are resolved by a raycast, and crates are asked whether
        /// they can move. pushing stays set only when a crate agreed.
        /// </summary>
        private bool CanMove(Direction dir) {
            Idle();

            // In the soBroken state, the player cannot leave a cell it shares with a Tile.
            if (soBroken) {
                Collider[] doesPlayerMatch = Physics.OverlapSphere(transform.position, 0.25f);
                foreach (var cc in doesPlayerMatch) {
                    if (cc.tag == "Tile") {
                        return false;
                    }
                }
            }

            cubesToMove.Clear();

            foreach (var cube in gameHud.cubes) {
                cube.ResetPushState();
            }

            // Only the four enum cases set a vector; any other value leaves direction at zero, so
            // the probe examines the player's own cell.
            direction = Vector3.zero;
            switch (dir) {
                case Direction.Left:
                    direction = Vector3.left;
                    break;
                case Direction.Right:
                    direction = Vector3.right;
                    break;
                case Direction.Down:
                    direction = Vector3.down;
                    break;
                case Direction.Up:
                    direction = Vector3.up;
                    break;
            }
            Vector3 targetPosition = transform.position + direction;
            Collider[] collider = Physics.OverlapSphere(targetPosition, 0.25f);
            CubeController cubePushing = null;
            bool lockInput = false;

            foreach (Collider col in collider) {
                // A collider not tagged Wall or WallPipe must have a parent, because its parent's
                // tag is read here and below without a null check.
                if (col.transform.gameObject.tag == "Wall" || col.transform.gameObject.tag == "WallPipe" || col.transform.parent.tag == "WallPipe" || col.transform.parent.tag == "PipeStart" || col.transform.parent.tag == "PipeEnd") {
                    if (!failingToPush) {
                        StartCoroutine(FailToPush(direction));
                    }
                    return false;
                } else if (col.transform.tag == "WallPlayer" || col.transform.parent.tag == "WallPlayer") {
                    RaycastHit raycast;
                    if (Physics.Raycast(col.transform.position, Vector3.forward, out raycast, 1f)) {
                        if (raycast.transform.gameObject.tag == "Tile" || raycast.transform.gameObject.tag == "Crate" || raycast.transform.gameObject.tag == "WallPipe") {
                            Collider[] hitWalls = Physics.OverlapSphere(targetPosition, 0.25f);
                            foreach (Collider wall in hitWalls) {
                                if (wall.transform.parent == raycast.transform) {
                                    if (!failingToPush) {
                                        StartCoroutine(FailToPush(direction));
                                    }
                                    return false;
                                } else {
                                    cubePushing = raycast.transform.gameObject.GetComponent<CubeController>();
                                }
                            }
                        } else {
                             if (!failingToPush) {
                                    StartCoroutine(FailToPush(direction));
                                }
                            return false;
                        }
                    } else {
                         if (!failingToPush) {
                                StartCoroutine(FailToPush(direction));
                            }
                            return false;
                    }
                }
                // This is not an else branch, so a collider tagged WallPlayer whose parent is a
                // Crate is also tested as a crate.
                if (col.transform.parent.tag == "Crate") {
                    CubeController cube = col.transform.parent.gameObject.GetComponent<CubeController>();
                    // A crate that is still moving refuses the step without a wobble.
                    if (cube.isMoving) {
                        return false;
                    }
                    // S and L crates are given the touched child and the direction before CanMove
                    // is asked.
                    if (cube.isS || cube.isL) {
                        cube.ShouldRotate(col.transform.gameObject, direction);
                    }
                    cube.pushedByPlayer = true;
                    // The crate's CanMove decides the push. On success the crate is flagged to
                    // move, and pushing tells move() this step is a push.
                    if (cube.CanMove(direction, true)) {
                        lockInput = pushing = true;
                        cube.shouldMove = true;
                    } else {
                        if (!failingToPush) {
                            StartCoroutine(FailToPush(direction));
                        }
                        return false;
                    }
                }
            }
            // A piece found behind a WallPlayer that is itself scheduled to move blocks the step
            // without a wobble.
            if (cubePushing != null) {
                if (cubePushing.shouldMove) {
                    return false;
                }
            }
            if (lockInput) {
                return true;
            }
            // When no crate accepted a push, pushing is cleared so move() treats the step as a
            // walk.
            pushing = false;
            return true;
        }

        /// <summary>
        /// Plays a sound at a random pitch of 0.9 to 1.2 and a short rumble. It then nudges the
        /// player 0.04 toward the obstacle each frame for about five frames (count 0.2, 0.4 … 1.0),
        /// which is roughly 0.2 units, and snaps back to the saved position. isMoving blocks Update
        /// meanwhile, and failingToPush is left set.
        /// </summary>
        private IEnumerator FailToPush(Vector3 dir) {
            isMoving = true;
            failingToPush = true;
            notActuallyMoving = true;
            audioSource.pitch = Random.Range(0.9f, 1.2f);
            audioSource.clip = failToPushSound;
            audioSource.Play();
            Vibrate(0.15f, 0.1f);
            float failPushCount = 0f;
            Vector3 playerPos = transform.position;
            anim.SetBool("pushing", true);
            anim.SetBool("moving", true);
            while (failPushCount < 1f) {
                transform.position += dir * 0.04f;
                failPushCount += 0.2f;
                yield return null;
            }
            transform.position = playerPos;
            anim.SetBool("pushing", false);
            anim.SetBool("moving", false);
            notActuallyMoving = false;
            isMoving = false;
        }

        public void LookDown() {
            anim.SetBool("up", false);
            anim.SetBool("down", true);
        }

        private void Update() {
            // All seven keys must be held in the same frame. soBroken then stays set, so the
            // message appears only once.
            if (!soBroken && Input.GetKey("s") && Input.GetKey("o") && Input.GetKey("b") && Input.GetKey("r") && Input.GetKey("k") && Input.GetKey("e") && Input.GetKey("n")) {
                StartCoroutine(SoBrokenText());
                soBroken = true;
            }
            if (isInPuzzle && unsolveText.activeSelf) {
                unsolveText.SetActive(false);
            }
            // canUnsolve is set only on entering a completed level, so Restart here re-runs
            // EnablePipes on that solved level after fading the title.
            if (canUnsolve && !isMoving && rewiredPlayer.GetButtonDown("Restart")) {
                unsolveText.SetActive(false);
                StartCoroutine(TitleFadeOut(0.5f));
                StartCoroutine(EnablePipes());
            }

            // Movement is read only when no step, failed push, HUD animation, held undo, freeze or
            // death is in progress and timeScale is not 0.
            if (!isMoving && canMove && !gameHud.isAnimating && !gameHud.holdingUndo && !gameHud.freeze && !isDead && Time.timeScale != 0f) {
                sbyte hor = 0, ver = 0;
                float horAxis = rewiredPlayer.GetAxis("Horizontal");
                float verAxis = rewiredPlayer.GetAxis("Vertical");

                // The larger axis wins, and horizontal is tested first on a tie, so (−0.7, 0.7)
                // moves left. A zero pair falls to the last branch, which clears failingToPush and
                // idles.
                if (Mathf.Abs(horAxis) >= Mathf.Abs(verAxis) && horAxis < 0) {
                    up = down = false;
                    // Facing flips before the probe, so a blocked attempt still turns the sprite.
                    if (facingRight) Flip();
                    if (CanMove(Direction.Left)) hor = -1;
                        // Runs whether or not the step was allowed, keeping failingToPush set
                        // while the stick is held.
                        failingToPush = true;
                } else if (Mathf.Abs(horAxis) >= Mathf.Abs(verAxis) && horAxis > 0) {
                    up = down = false;
                    if (!facingRight) Flip();
                    if (CanMove(Direction.Right)) hor = 1;
                        failingToPush = true;
                } else if (Mathf.Abs(horAxis) <= Mathf.Abs(verAxis) && verAxis < 0) {
                    down = true;
                    up = false;
                    if (CanMove(Direction.Down)) ver = -1;
                        failingToPush = true;
                } else if (Mathf.Abs(horAxis) <= Mathf.Abs(verAxis) && verAxis > 0) {
                    up = true;
                    down = false;
                    if (CanMove(Direction.Up)) ver = 1;
                        failingToPush = true;
                } else {
                    failingToPush = false;
                    Idle();
                }
                // Pose flags are written only when there is input, so the pose is kept on release.
                if (verAxis != 0f || horAxis != 0f) {
                    anim.SetBool("up", up);
                    anim.SetBool("down", down);
                }
                input = new Vector2(hor, ver);
                if (input != Vector2.zero) {
                    StartCoroutine(move());

                    // For every crate not flagged to move, shouldMove is cleared on crates up to
                    // five levels down its cubesPushed lists; deeper chains are not reached.
                    foreach (CubeController cube in gameHud.cubes) {
                        if (!cube.shouldMove) {
                            foreach (CubeController cube1 in cube.cubesPushed) {
                                cube1.shouldMove = false;
                                foreach (CubeController cube2 in cube1.cubesPushed) {
                                    cube2.shouldMove = false; 
                                    foreach (CubeController cube3 in cube2.cubesPushed) {
                                        cube3.shouldMove = false;
                                        foreach (CubeController cube4 in cube3.cubesPushed) {
                                            cube4.shouldMove = false;
                                            foreach (CubeController cube5 in cube4.cubesPushed) {
                                                cube5.shouldMove = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (cubesToMove.Count > 0) {
                        Vibrate(0.1f, 0.2f);
                    }

                    // All crates finish phase one before any starts phase two, and moves begin
                    // only after both phases. Crates whose shouldMove was cleared, or that are
                    // already moving, are skipped.
                    foreach (CubeController cube in cubesToMove) {
                        cube.PreMovePhaseOne(input);
                    }

                    foreach (CubeController cube in cubesToMove) {
                        cube.PreMovePhaseTwo(input);
                    }

                    foreach (CubeController cube in cubesToMove) {
                        if (cube.shouldMove && !cube.isMoving) {
                            StartCoroutine(cube.move(input));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the vertical pose directly and flips back to facing right if needed.
        /// </summary>
        public void FaceDir(bool down = true, bool up = false) {
            anim.SetBool("up", up);
            anim.SetBool("down", down);
            if (!facingRight) Flip();
        }

        /// <summary>
        /// Animates one step of input and then commits it. When the step is recorded (normal mode,
        /// or a push in soBroken mode), redo entries past the current index are dropped first.
        /// After the lerp it waits for cubes and pipes, snaps to endPosition, appends history,
        /// updates water and cube tracking, and finally releases isMoving.
        /// </summary>
        public IEnumerator move() {

            isMoving = true;
            t = 0f;
            anim.SetBool("moving", isMoving);
            anim.SetBool("pushing", pushing);
            anim.SetBool("rightfoot", rightfoot);

            if (!soBroken || pushing) {
                // With 5 entries and undoPositionIndex 2, currentHistory is 3 and amount is 2.
                // Entries 3 and 4 are removed here and in GameHud, so the new step becomes entry
                // 3.
                int currentHistory = gameHud.undoPositionIndex + 1;
                int limit = undoPositions.Count;

                if (currentHistory < limit) {
                    int amount = limit - currentHistory;
                    undoPositions.RemoveRange(currentHistory, amount);
                    undoDirections.RemoveRange(currentHistory, amount);
                    gameHud.DeleteAltHistory(currentHistory, amount);
                }
            }

            startPosition = transform.position;
            endPosition = new Vector3(startPosition.x + input.x, startPosition.y + input.y, startPosition.z);

            bool playedWalkSound = false;

            // A freeze ends the lerp early and also skips the final snap below, so the player
            // stays where it stopped.
            while (t < 1 && !gameHud.freeze) {

                // The footstep plays once, after 20% of the step.
                if (t > 0.2f && !playedWalkSound) {
                    playedWalkSound = true;
                    PlayWalkSound();
                }

                // t can pass 1 on the last frame; Vector3.Lerp clamps t to [0,1], so the position
                // stops at endPosition.
                t += Time.deltaTime * moveSpeed;
                if (!gameHud.freeze) transform.position = Vector3.Lerp(startPosition, endPosition, t);
                yield return null;
            }

            // Cubes are waited on one after another, and each wait also lasts while
            // gameHud.isAnimating is set.
            foreach (CubeController cube in gameHud.cubes) {
                while(cube.isMoving || cube.isFalling || gameHud.isAnimating) {
                    yield return null;
                }
            }

            if (isInPuzzle) {
                StartCoroutine(gameHud.MakePipesFall());
                while (gameHud.pipesAreFalling) {
                    yield return null;
                }
            }

            if (!gameHud.freeze) transform.position = endPosition;

            if (!soBroken || pushing) {
                gameHud.undoPositionIndex++;
                undoPositions.Add(endPosition);

                string undoDir = " ";
                // The saved facing is the pose after this step: down takes priority, then up, then
                // the horizontal facing.
                if (!down) {
                    if (up) {
                        undoDir = "up";
                    } else if (facingRight) {
                        undoDir = "right";
                    } else {
                        undoDir = "left";
                    }
                } else {
                    undoDir = "down";
                }
                undoDirections.Add(undoDir);
            }

            // Only a push redraws the water, by switching every pipe off and tracing it again.
            if (pushing) {
                gameHud.TurnAllOff();
                gameHud.TraceWater();
            }

            if (!soBroken || pushing) {
                gameHud.TrackCubes();
            }

            // A vertical walk flips the sprite, so repeated up or down steps alternate its
            // horizontal facing.
            if (input.y != 0 && !pushing) {
                Flip();
            }

            yield return WaitFor.EndOfFrame;
            
            // Alternates the foot so the next step's animation starts on the other foot.
            rightfoot = !rightfoot;
            pushing = false;
            isMoving = false;
        }

        private void PlayWalkSound() {
            // Pitch ranges: 0.9 to 1 in a puzzle or at a solved level, 0.7 to 0.75 elsewhere, and
            // 0.75 to 0.8 on wood.
            if (currentWalkSound == "null") {
                if (isInPuzzle || canUnsolve) {
                    audioSource.pitch = Random.Range(0.9f, 1f);
                    audioSource.PlayOneShot(moveSound);
                } else {
                    audioSource.pitch = Random.Range(0.7f, 0.75f);
                    audioSource.PlayOneShot(moveSound2);
                }
            } else if (currentWalkSound == "Wood") {
                audioSource.pitch = Random.Range(0.75f, 0.8f);
                audioSource.PlayOneShot(moveSoundWood);
            }
        }

        /// <summary>
        /// Mirrors only playerGraphics on x; this object's own transform and colliders are not
        /// flipped.
        /// </summary>
        private void Flip() {
            facingRight = !facingRight;
            Vector3 theScale = playerGraphics.localScale;
            theScale.x *= -1;
            playerGraphics.localScale = theScale;
        }

        private void OnTriggerEnter(Collider other) {
            if (other.gameObject.tag == "WalkSound") {
                // The trigger object's own name becomes the footstep key read by PlayWalkSound.
                currentWalkSound = other.transform.name;
            } else if (other.gameObject.tag == "MusicTrigger") {
                AudioClip music = other.GetComponent<MusicTrigger>().song;
                StartCoroutine(gameHud.ChangeSong(music));
            } else if (other.gameObject.tag == "CamTrigger") {
                gameHud.finalColliders.SetActive(true);
                foreach (Transform child in other.transform) {
                    if (child.gameObject.tag == "CameraPosition") {
                        camFollow.target = child;
                        camFollow.damping = 0f;
                    }
                }
            } else if (other.gameObject.tag == "TriggerEnter" && !isInPuzzle) {
                // A hut trigger shows the sibling Interior, hides the Exterior and moves the
                // camera to CamPosition; the matching TriggerExit reverses this.
                if (other.transform.parent.name == "HutTrigger") {
                    foreach (Transform child1 in other.transform.parent.parent) {
                        if (child1.name == "CamPosition") {
                            camFollow.target = child1;
                        }
                        if (child1.name == "Exterior") {
                            child1.gameObject.SetActive(false);
                        }
                        if (child1.name == "Interior") {
                            child1.gameObject.SetActive(true);
                        }
                    }
                } else {
                    // Level triggers do nothing while the final pipe is active.
                    if (!gameHud.finalPipe.gameObject.activeSelf) {
                        levelTrigger = other.transform.parent.GetComponent<LevelTrigger>();
                        gameHud.SavePlayerPosition(levelTrigger.transform);
                        // An empty levelTitle falls back to the parent name with "Level " removed,
                        // so "Level 12" shows "12"; the sprite changes only when one is set.
                        if (!canUnsolve) {
                            if (levelTrigger.levelTitle != "") {
                                levelText.text = levelTrigger.levelTitle;
                                if (levelTrigger.levelImage != null) {
                                    levelImage.sprite = levelTrigger.levelImage;
                                }
                            } else {
                                levelText.text = levelTrigger.transform.parent.name.Replace("Level ", "");
                            }
                        }
                        // An unsolved level starts at once, animating its title unless an undo is
                        // running. A solved level only shows the title and the unsolve prompt, and
                        // then waits for Restart in Update.
                        if (!gameHud.CompletedLevel(levelTrigger.transform.parent.name)) {
                            if (!gameHud.isUndoing) {
                                StartCoroutine(AnimateTitle(1.5f, 0.5f));
                            }
                            StartCoroutine(EnablePipes());
                        } else {
                            if (!canUnsolve) {
                                StartCoroutine(TitleFadeIn(0.5f));
                                unsolveText.SetActive(true);
                                canUnsolve = true;
                            }
                        }
                    }
                }
            } else if (other.gameObject.tag == "TriggerExit") {
                if (other.transform.parent.name == "HutTrigger") {
                    camFollow.target = transform;
                    foreach (Transform child2 in other.transform.parent.parent) {
                        if (child2.name == "Exterior") {
                            child2.gameObject.SetActive(true);
                        }
                        if (child2.name == "Interior") {
                            child2.gameObject.SetActive(false);
                        }
                    }
                } else {
                    // Leaving a level hides any unsolve prompt and fades the title, and pipes are
                    // disabled only if the puzzle had been entered.
                    if (canUnsolve) {
                        unsolveText.SetActive(false);
                        canUnsolve = false;
                        StartCoroutine(TitleFadeOut(0.5f));
                    }
                    if (isInPuzzle) {
                        StartCoroutine(DisablePipes());
                    }
                }
            }
        }

        /// <summary>
        /// Shows the title and image from alpha 0 if they are hidden, then fades them fully in;
        /// unlike AnimateTitle, it leaves them visible.
        /// </summary>
        private IEnumerator TitleFadeIn(float fadeTime) {
            levelTitleCancel = true;
            yield return WaitFor.EndOfFrame;
            levelTitleCancel = false;
            if (!levelText.gameObject.activeSelf) {
                levelText.canvasRenderer.SetAlpha(0f);
                levelText.gameObject.SetActive(true);
                levelImage.canvasRenderer.SetAlpha(0f);
                levelImage.gameObject.SetActive(true);
            }
            levelText.CrossFadeAlpha(1f, fadeTime, false);
            levelImage.CrossFadeAlpha(1f, fadeTime, false);
            float t = 0f;
            while (t <= fadeTime && !levelTitleCancel) {
                t += Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Fades both to alpha 0 but leaves them active, so a later fade-in starts from the current
        /// alpha without resetting it to 0 first.
        /// </summary>
        private IEnumerator TitleFadeOut(float fadeTime) {
            levelTitleCancel = true;
            yield return WaitFor.EndOfFrame;
            levelTitleCancel = false;
            levelText.CrossFadeAlpha(0f, fadeTime, false);
            levelImage.CrossFadeAlpha(0f, fadeTime, false);
            float t = 0f;
            while (t <= fadeTime && !levelTitleCancel) {
                t += Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Fades in over fadeTime, waits until fadeTime + delay has passed (2 s for 1.5 and 0.5),
        /// then fades out over fadeTime. A cancel ends the waits early, but the fade-out call still
        /// runs.
        /// </summary>
        private IEnumerator AnimateTitle(float delay, float fadeTime = 0.5f) {
            levelTitleCancel = true;
            yield return WaitFor.EndOfFrame;
            levelTitleCancel = false;
            if (!levelText.gameObject.activeSelf) {
                levelText.canvasRenderer.SetAlpha(0f);
                levelText.gameObject.SetActive(true);
                levelImage.canvasRenderer.SetAlpha(0f);
                levelImage.gameObject.SetActive(true);
            }
            levelText.CrossFadeAlpha(1f, fadeTime, false);
            levelImage.CrossFadeAlpha(1f, fadeTime, false);
            float t = 0f;
            float limit = fadeTime + delay;
            while (t <= limit && !levelTitleCancel) {
                t += Time.deltaTime;
                yield return null;
            }
            levelText.CrossFadeAlpha(0f, fadeTime, false);
            levelImage.CrossFadeAlpha(0f, fadeTime, false);
            t = 0f;
            while (t <= fadeTime && !levelTitleCancel) {
                t += Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Resets the history to the single start entry facing down; gameHud.undoPositionIndex is
        /// left unchanged.
        /// </summary>
        public void ClearUndoStuff() {
            undoPositions.Clear();
            undoDirections.Clear();
            undoPositions.Add(initialPosition);
            undoDirections.Add("down");
        }

        /// <summary>
        /// For a solved level, every pipe and crate child is first re-armed: its tag comes from the
        /// WaterController's isStart or isEnd, and crates are re-initialised. The player is moved
        /// to the TriggerEnter point, the pipes flicker in unless undo is held, the camera targets
        /// the level, and GameHud enters the puzzle. canMove is restored one frame after
        /// EnterPuzzle.
        /// </summary>
        private IEnumerator EnablePipes() {
            canMove = false;
            gameHud.isAnimating = true;
            if (gameHud.CompletedLevel(levelTrigger.transform.parent.name)) {
                foreach (Transform child in levelTrigger.pipesObject.transform) {
                    if (child.gameObject.tag == "WallPipe" || child.gameObject.tag == "Crate" || child.gameObject.tag == "PipeStart" || child.gameObject.tag == "PipeEnd") {
                        // Each matched child needs a WaterController, because its flags are read
                        // without a null check.
                        WaterController water = child.GetComponent<WaterController>();
                        water.enabled = true;
                        if (water.isStart) {
                            child.gameObject.tag = "PipeStart";
                        } else if (water.isEnd) {
                            child.gameObject.tag = "PipeEnd";
                        } else {
                            child.gameObject.tag = "Crate";
                        }
                        CubeController cube = child.GetComponent<CubeController>();
                        if (cube != null) {
                            cube.enabled = true;
                            cube.InitPosition();
                        }
                    }
                }
            }
            foreach (Transform child in levelTrigger.transform) {
                if (child.gameObject.tag == "TriggerEnter") {
                    // If there are several TriggerEnter children, the last one decides the start
                    // position.
                    initialPosition = child.transform.position;
                    transform.position = initialPosition;
                }
            }
            if (!gameHud.holdingUndo) {
                Vibrate(0.2f, 0.3f);
                gameHud.PlaySound(1.1f, 1.2f, gameHud.flutterSound, 0.2f);
                levelTrigger.pipesObject.SetActive(true);
                // Five off/on cycles of 0.02 s each, about 0.2 s in all, ending with the pipes
                // visible.
                for (int i = 0; i < 5; i++) {
                    levelTrigger.pipesObject.SetActive(false);
                    yield return WaitFor.Seconds(0.02f);
                    levelTrigger.pipesObject.SetActive(true);
                    yield return WaitFor.Seconds(0.02f);
                }
            } else {
                levelTrigger.pipesObject.SetActive(true);
            }
            isInPuzzle = true;
            canUnsolve = false;
            camFollow.target = levelTrigger.cameraPositionObject.transform;
            bool getNewHistory = false;
            // History restarts for a different level or a solved one, while re-entering the same
            // unsolved level keeps it; getNewHistory tells GameHud which case applied.
            if (lastLevelPlayed != levelTrigger.transform.parent.name || gameHud.CompletedLevel(levelTrigger.transform.parent.name)) {
                getNewHistory = true;
                ClearUndoStuff();
            }
            lastLevelPlayed = levelTrigger.transform.parent.name;
            gameHud.EnterPuzzle(levelTrigger.pipesObject.transform, getNewHistory);
            yield return null;
            canMove = true;
        }

        /// <summary>
        /// After a win it empties both lists and sets the index to 0 without adding a start entry.
        /// Otherwise the pipes of an unsolved level flicker out and are hidden, and a solved level
        /// keeps its pipes. Input returns one frame later, just before ExitPuzzle.
        /// </summary>
        public IEnumerator DisablePipes() {
            isInPuzzle = false;
            canMove = false;
            gameHud.isAnimating = true;
            if (youDidIt) {
                gameHud.undoPositionIndex = 0;
                undoPositions.Clear();
                undoDirections.Clear();
            } else {
                if (!gameHud.CompletedLevel(levelTrigger.transform.parent.name) && levelTrigger.pipesObject != null) {
                    if (!gameHud.holdingUndo) {
                        Vibrate(0.2f, 0.3f);
                        gameHud.PlaySound(0.9f, 1f, gameHud.flutterSound, 0.2f);
                        for (int i = 0; i < 5; i++) {
                            levelTrigger.pipesObject.SetActive(false);
                            yield return WaitFor.Seconds(0.02f);
                            levelTrigger.pipesObject.SetActive(true);
                            yield return WaitFor.Seconds(0.02f);
                        }
                        levelTrigger.pipesObject.SetActive(false);
                    } else {
                        levelTrigger.pipesObject.SetActive(false);
                    }
                }
            }
            yield return null;
            canMove = true;
            gameHud.ExitPuzzle(camFollow, levelTrigger.pipesObject);
        }

        public void UndoRedo(int index) {
            if (!soBroken) {
                // index must lie inside undoPositions. "right" and "left" set the graphics scale
                // to ±0.4 directly, and any other direction faces down.
                transform.position = undoPositions[index];
                string undoDir = undoDirections[index];
                if (undoDir == "up") {
                    down = false;
                    up = true;
                } else if (undoDir == "right") {
                    playerGraphics.localScale = new Vector3(0.4f, 0.4f, 0.4f);
                    facingRight = true;
                    up = down = false;
                } else if (undoDir == "left") {
                    playerGraphics.localScale = new Vector3(-0.4f, 0.4f, 0.4f);
                    facingRight = false;
                    up = down = false;
                } else {
                    down = true;
                    up = false;
                }
                isDead = false;
                deadText.SetActive(false);
                // Death is recomputed for the restored cell: standing on a Tile marks the player
                // dead again.
                Collider[] doesPlayerMatch = Physics.OverlapSphere(transform.position, 0.25f);
                foreach (var cc in doesPlayerMatch) {
                    if (cc.tag == "Tile") {
                        isDead = true;
                        deadText.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Drops the undone steps as a new move does, then appends the start position as a new
        /// entry instead of truncating, so a restart can itself be undone.
        /// </summary>
        public void Restart() {
            // With 4 entries and undoPositionIndex 1, undone is 2. Entries 2 and 3 are removed,
            // the start is appended as entry 2, and the index moves to 2.
            int undone = undoPositions.Count - (gameHud.undoPositionIndex + 1);
            undoPositions.RemoveRange(gameHud.undoPositionIndex + 1, undone);
            undoDirections.RemoveRange(gameHud.undoPositionIndex + 1, undone);
            gameHud.DeleteAltHistory(gameHud.undoPositionIndex + 1, undone);
            transform.position = initialPosition;
            undoPositions.Add(initialPosition);
            undoDirections.Add("down");
            gameHud.undoPositionIndex++;
            down = true;
            up = false;
            isDead = false;
            deadText.SetActive(false);
        }

        private void Vibrate(float amount, float duration) {
            // Runs only when the saved vibration preference is exactly 1. On each joystick with at
            // least one motor, current vibration is stopped and every motor gets the same strength
            // for the given duration.
            if (PlayerPrefs.GetInt("vibration") == 1) {
                foreach (Joystick joystick in rewiredPlayer.controllers.Joysticks) {
                    if (!joystick.supportsVibration) continue;
                    if (joystick.vibrationMotorCount == 0) continue;
                    joystick.StopVibration();
                    for (int i = 0; i < joystick.vibrationMotorCount; i++) {
                        joystick.SetVibration(i, amount, duration);
                    }
                }
            }
        }
    }
}

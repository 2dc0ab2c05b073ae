using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using Sokoban;

public static partial class Scenes
{
    /// <summary>Triggers sit on Unity's "Ignore Raycast" layer, the player on a layer of its own.</summary>
    const int TriggerLayer = 2, PlayerLayer = 8;
    /// <summary>What the pieces' rays and probes hit: everything but triggers and the player.</summary>
    const int SolidMask = ~((1 << TriggerLayer) | (1 << PlayerLayer));

    static GameHud hud;

    /// <summary>An object with a unit box collider at a world position.</summary>
    static GameObject Block(string name, Transform parent, float x, float y, string tag, bool trigger = false)
    {
        GameObject go = Make(name, parent);
        go.transform.position = new Vector3(x, y, 0);
        go.tag = tag;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.isTrigger = trigger;
        if (trigger) go.layer = TriggerLayer;
        return go;
    }

    /// <summary>A wall at each cell of the rectangle's edge, but for the gap at (gapX, gapY).</summary>
    static void WallEdge(Transform parent, int x0, int y0, int x1, int y1, int gapX, int gapY)
    {
        Transform walls = Make("Walls", parent).transform;
        for (int x = x0; x <= x1; x++)
            for (int y = y0; y <= y1; y++)
                if ((x == x0 || x == x1 || y == y0 || y == y1) && !(x == gapX && y == gapY))
                    Block("Wall", walls, x, y, "Wall");
    }

    /// <summary>
    /// A pipe: a root with a WaterController (and, for a movable piece, a CubeController and a
    /// Rigidbody), a Tile per cell with a mesh, and an Opening at a tile's centre with a marker
    /// half a cell out on the side that it faces.
    /// </summary>
    static GameObject Pipe(Transform pipes, string kind, float x, float y, Vector3[] tiles, params Vector3[] openings)
    {
        GameObject root = Make(kind == "S" ? "StartPipe" : kind == "E" ? "EndPipe" : "Pipe", pipes);
        root.transform.position = new Vector3(x, y, 0);
        root.tag = kind == "S" ? "PipeStart" : kind == "E" ? "PipeEnd" : "Crate";
        WaterController water = root.AddComponent<WaterController>();
        water.isStart = kind == "S";
        water.isEnd = kind == "E";
        if (kind == "P")
        {
            root.AddComponent<CubeController>().rayCastMask = SolidMask;
            root.AddComponent<Rigidbody>().isKinematic = true;
        }
        for (int i = 0; i < tiles.Length; i++)
        {
            GameObject tile = Make("Tile", root.transform);
            tile.tag = "Tile";
            tile.transform.localPosition = tiles[i];
            tile.AddComponent<BoxCollider>();
            GameObject mesh = Make("PipeMesh", tile.transform);
            mesh.tag = "PipeMesh";
            mesh.AddComponent<MeshRenderer>();
        }
        // Openings come in pairs: the tile's offset, then the side it faces.
        for (int i = 0; i < openings.Length; i += 2)
        {
            Transform tile = root.transform.GetChild(System.Array.FindIndex(tiles, t => t == openings[i]));
            GameObject opening = Make("Opening", tile);
            opening.tag = "Opening";
            Make("Marker", opening.transform).transform.localPosition = openings[i + 1] * 0.5f;
        }
        if (kind == "E")
        {
            GameObject hum = Make("SuccessHum", root.transform, typeof(AudioSource));
            hum.tag = "SuccessHum";
        }
        return root;
    }

    static readonly Vector3[] One = { Vector3.zero };
    static readonly Vector3 O = Vector3.zero, L = Vector3.left, R = Vector3.right, U = Vector3.up, D = Vector3.down;

    /// <summary>
    /// A level container: its walls, its hidden Pipes, and its LevelTrigger with the entrance
    /// (TriggerEnter) in a gap of the top wall (or of the bottom wall), the cell outside it
    /// (TriggerExit) and a camera spot.
    /// </summary>
    static Transform Level(Transform group, string name, string title, int x0, int y0, int x1, int y1, int entranceX, bool fromBelow = false)
    {
        Transform level = Make(name, group).transform;
        int entranceY = fromBelow ? y0 : y1, outsideY = fromBelow ? y0 - 1 : y1 + 1;
        WallEdge(level, x0, y0, x1, y1, entranceX, entranceY);
        // The trigger object stands outside the entrance: the player's place is saved there.
        GameObject trigger = Make("LevelTrigger", level);
        trigger.transform.position = new Vector3(entranceX, outsideY, 0);
        LevelTrigger lt = trigger.AddComponent<LevelTrigger>();
        lt.levelTitle = title;
        Block("TriggerEnter", trigger.transform, entranceX, entranceY, "TriggerEnter", true);
        Block("TriggerExit", trigger.transform, entranceX, outsideY, "TriggerExit", true);
        lt.cameraPositionObject = Make("CameraSpot", trigger.transform);
        lt.cameraPositionObject.transform.position = new Vector3((x0 + x1) / 2f, (y0 + y1) / 2f + 1.4f, -14);
        lt.pipesObject = Make("Pipes", level);
        lt.pipesObject.SetActive(false);
        return lt.pipesObject.transform;
    }

    /// <summary>Holes: a WallPlayer collider in each cell at the board, nothing below.</summary>
    static void Holes(Transform level, int x0, int x1, int y)
    {
        Transform holes = Make("Holes", level).transform;
        for (int x = x0; x <= x1; x++) Block("Hole", holes, x, y, "WallPlayer");
    }

    /// <summary>A piece whose first tile is its joint: an L, or an S with STilePosition on its tiles.</summary>
    static CubeController Bent(Transform pipes, bool isS, float x, float y, Vector3[] tiles, params Vector3[] openings)
    {
        CubeController cube = Pipe(pipes, "P", x, y, tiles, openings).GetComponent<CubeController>();
        cube.isS = isS;
        cube.isL = !isS;
        cube.jointTiles = new[] { cube.transform.GetChild(0).gameObject };
        if (isS) foreach (Transform t in cube.transform) t.gameObject.AddComponent<STilePosition>();
        return cube;
    }

    static void Magnetic(GameObject pipe) { pipe.GetComponent<WaterController>().isMagnetic = true; }

    /// <summary>A wall one layer above the board: it stops raised pieces, not the player.</summary>
    static void HighWall(Transform level, float x, float y) { Block("HighWall", level, x, y, "Wall").transform.position = new Vector3(x, y, -1); }

    /// <summary>The simplest puzzle: a start pipe, an end pipe a gap apart, and a piece above the gap.</summary>
    static Transform SmallLevel(Transform group, string name, int x0, int y1 = -13)
    {
        Transform pipes = Level(group, name, "", x0, y1 - 3, x0 + 4, y1, x0 + 2);
        Pipe(pipes, "S", x0 + 1, y1 - 2, One, O, R);
        Pipe(pipes, "E", x0 + 3, y1 - 2, One, O, L);
        Pipe(pipes, "P", x0 + 2, y1 - 1, One, O, L, O, R);
        return pipes;
    }

    /// <summary>
    /// The time of day and its ambient sound, a butterfly and a turning windmill near the start
    /// point, and a wheel that rolls with the Up and Down keys.
    /// </summary>
    static void AroundTheWorld()
    {
        DayNight day = Make("DayNight").AddComponent<DayNight>();
        AmbientNoise ambient = Make("AmbientNoise", null, typeof(AudioSource)).AddComponent<AmbientNoise>();
        ambient.dayNightScript = day;
        ambient.dayNoise = Clip("birds");
        ambient.nightNoise = Clip("crickets");
        AudioSource ambience = ambient.GetComponent<AudioSource>();
        ambience.clip = ambient.dayNoise;
        ambience.loop = true;
        ambience.Play();

        GameObject butterfly = Make("Butterfly");
        butterfly.transform.position = new Vector3(13, -9, 0);
        Butterfly wings = butterfly.AddComponent<Butterfly>();
        wings.butterfly1 = new Sprite { name = "butterfly 1" };
        wings.butterfly2 = new Sprite { name = "butterfly 2" };
        butterfly.AddComponent<SpriteRenderer>().sprite = wings.butterfly1;

        GameObject windmill = Make("Windmill");
        windmill.transform.position = new Vector3(14, -4, 0);
        windmill.AddComponent<RotateRepeatedly>();

        GameObject wheel = Make("Wheel", null, typeof(Rigidbody));
        wheel.transform.position = new Vector3(16, -3, 0);
        ExampleWheelController roll = wheel.AddComponent<ExampleWheelController>();
        roll.acceleration = 50f;
        roll.motionVectorRenderer = Make("Dust", wheel.transform).AddComponent<MeshRenderer>();
    }

    /// <summary>A bonus puzzle: a small level whose way in also has a LevelTriggerSet3 to touch.</summary>
    static void BonusLevel(Transform group, string name, int x0, int y1)
    {
        Transform trigger = SmallLevel(group, name, x0, y1).parent.Find("LevelTrigger");
        GameObject touch = Block("Set3Touch", trigger, x0 + 2, y1 + 1, "Untagged");
        touch.layer = TriggerLayer;
        touch.AddComponent<LevelTriggerSet3>();
    }

    /// <summary>
    /// The bonus island far west of the town: eight bonus puzzles, the wall and the edge that
    /// keep the player off the sea, and the ship to the south, which rises with eight solved and
    /// holds two more puzzles behind a gate and the cabin.
    /// </summary>
    static void Island(Transform canvas)
    {
        Transform boni = Make("Boni").transform;
        hud.levelsBoniParent = Make("BoniLevels", boni);
        for (int k = 0; k < 8; k++) BonusLevel(hud.levelsBoniParent.transform, "Bonus " + (k + 1), -91 - 6 * k, -13);
        Block("Cube (2)", Make("Colliders", boni).transform, -108, -20, "Wall").GetComponent<BoxCollider>().size = new Vector3(57, 1, 1);
        Transform aesthetic = Make("Aesthetic", boni).transform;
        Make("Rocks", aesthetic);
        Make("Palms", aesthetic);
        GameObject sea = Block("OutOfBounds (10)", GameObject.Find("OutOfBounds").transform, -108, -21, "Untagged", true);
        sea.GetComponent<BoxCollider>().size = new Vector3(57, 1, 1);
        sea.AddComponent<OutOfBounds>();
        Transform garbage = Make("AestheticGarbage").transform;
        GameObject boat = Make("Boat", garbage);
        boat.transform.position = new Vector3(-78, -17, 0);
        boat.AddComponent<BobBoat>().boatMesh = Make("BoatMesh", boat.transform).AddComponent<MeshRenderer>();
        Make("Waterfall", garbage);
        Make("Aesthetic-WaterAlt", garbage);
        GameObject islanders = Make("IslandCitizens");
        Make("Islander", islanders.transform).AddComponent<SpriteRenderer>().transform.position = new Vector3(-100, -9, 0);

        // The ship: its first child holds LevelSet3, whose own first child holds the ship's puzzles.
        Transform ship = Make("Ship").transform;
        GameObject child = Make("LevelSet3Child", ship, typeof(Animator));
        child.GetComponent<Animator>().enabled = false;
        LevelSet3 set3 = child.AddComponent<LevelSet3>();
        Transform shipLevels = Make("ShipLevels", child.transform).transform;
        BonusLevel(shipLevels, "Bonus 9", -99, -26);
        BonusLevel(shipLevels, "Bonus 10", -89, -26);
        WallEdge(Make("Hull", child.transform).transform, -100, -36, -84, -22, -92, -22);
        set3.gate = Make("Gate", child.transform);
        for (int y = -35; y <= -23; y++) Block("Wall", set3.gate.transform, -91, y, "Wall");
        set3.bridge = Make("Bridge", child.transform);
        set3.bridge.transform.position = new Vector3(-92, -21, 0);
        set3.bridge.AddComponent<MeshRenderer>();
        Transform triggers = Make("Triggers", child.transform).transform;
        Block("Cabin", triggers, -86, -33, "Untagged").AddComponent<LevelSet3EndTrigger>();
        set3.cabinCamTarget = Make("CabinCamSpot", triggers).transform;
        set3.cabinCamTarget.position = new Vector3(-86, -31.6f, -14);
        set3.camTarget = Make("ShipCamTarget", triggers).transform;
        set3.camTarget.position = new Vector3(-92, -30, -100);
        set3.humSource = Make("Hum", triggers).AddComponent<AudioSource>();
        set3.brakeSource = Make("Brake", triggers).AddComponent<AudioSource>();
        set3.waterEmergeSource = Make("WaterEmerge", triggers).AddComponent<AudioSource>();
        set3.steamSource = Make("Steam", triggers).AddComponent<AudioSource>();
        set3.citizens = islanders;
        set3.endCanvas = Make("ShipEndCanvas", canvas).transform;
        Label("EndText1", set3.endCanvas, "AND SO THE WATER RAN AGAIN");
        Label("EndText2", set3.endCanvas, "THE END");
        set3.worldMapImage = Make("WorldMap", canvas, typeof(RectTransform)).transform;
        set3.worldMapImage.gameObject.AddComponent<Image>();
        set3.worldMapImage.gameObject.SetActive(false);
    }

    /// <summary>A row of pieces that make a gate, blocking like walls.</summary>
    static GameObject Gate(string name, float x, float y)
    {
        GameObject gate = Make(name);
        Transform row = Make("Row", gate.transform).transform;
        for (int i = -2; i <= 2; i++) Block("Piece", row, x + i, y, "Wall").AddComponent<MeshRenderer>();
        return gate;
    }

    /// <summary>
    /// A CitizenTrigger on a trigger object: its dialogue box with the talk text and head, its
    /// sounds, a camera spot, and its lines, each with the same head and voice.
    /// </summary>
    static CitizenTrigger Talk(GameObject trigger, Camera2DFollow follow, PlayerController player, Transform canvas, string box,
        Vector3 spot, Sprite head, AudioClip voice, float pitch, params string[] lines)
    {
        CitizenTrigger talk = trigger.AddComponent<CitizenTrigger>();
        talk.camFollow = follow;
        talk.player = player;
        Transform dialogueBox = Make(box, canvas).transform;
        talk.talkText = Label(box + "Text", dialogueBox, "");
        talk.talkHead = Make("TalkHead", dialogueBox, typeof(RectTransform)).AddComponent<Image>();
        talk.talkSound = Make("TalkSound", trigger.transform).AddComponent<AudioSource>();
        talk.submitSound = Make("SubmitSound", trigger.transform).AddComponent<AudioSource>();
        talk.camLocation = Make("TalkSpot", trigger.transform).transform;
        talk.camLocation.position = spot;
        talk.dialogue = new CitizenTrigger.Conversation[lines.Length];
        for (int i = 0; i < lines.Length; i++)
            talk.dialogue[i] = new CitizenTrigger.Conversation { dialogue = lines[i], headSprite = head, vocalSound = voice, voicePitch = pitch };
        return talk;
    }

    static Text HudText(string name, Transform canvas, string words, bool active = true)
    {
        Text t = Label(name, canvas, words);
        t.gameObject.SetActive(active);
        return t;
    }

    /// <summary>The overworld, `all_scenes-newer`.</summary>
    static void Game()
    {
        InputManager();
        Make("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        AudioSource music = Make("Music", null, typeof(AudioSource)).GetComponent<AudioSource>();
        music.clip = Clip("home");
        music.loop = true;
        music.Play();
        Transform canvas = Make("Canvas").transform;

        hud = Make("GameHud", null, typeof(AudioSource)).AddComponent<GameHud>();
        hud.cantSound = Clip("cant");
        hud.canSound = Clip("can");
        hud.restartSound = Clip("restart");
        hud.flutterSound = Clip("flutter");
        hud.endSong = Clip("end song");
        hud.pushSound = Clip("push");
        hud.rotateUpSound = Clip("rotate up");
        hud.rotateDownSound = Clip("rotate down");
        hud.rotateSound = Clip("rotate");
        hud.hitMetalSound = Clip("hit metal");
        hud.hitHedgeSound = Clip("hit hedge");
        hud.selectSound = Clip("select");
        hud.solvedSound = Make("SolvedSound", hud.transform).AddComponent<AudioSource>();
        hud.countUpSound = Make("CountUpSound", hud.transform).AddComponent<AudioSource>();
        hud.movePipeSource = Make("MovePipeSource", hud.transform).AddComponent<AudioSource>();
        hud.rotateSource = Make("RotateSource", hud.transform).AddComponent<AudioSource>();
        hud.hitMetalSource = Make("HitMetalSource", hud.transform).AddComponent<AudioSource>();
        hud.masterMixer = new AudioMixer { name = "Master" };
        hud.pipeMaterial = new Material { name = "Pipe", color = new Color(0.3f, 0.5f, 0.8f) };
        hud.magnetMaterial = new Material { name = "Magnet", color = new Color(0.7f, 0.3f, 0.3f) };
        hud.fading = MakeFading(canvas);
        hud.fading.fadeImage.canvasRenderer.SetAlpha(0f);

        // The pause menu; selecting any of its buttons plays the select sound.
        hud.pauseMenu = Make("PauseMenu", canvas).gameObject;
        Transform pause = hud.pauseMenu.transform;
        hud.countText = Label("CountText", pause, "");
        hud.continueButton = MakeButton("ContinueButton", pause, "CONTINUE", hud.UnpauseMenu, hud.SelectSound);
        MakeButton("ControlsButton", pause, "CONTROLS", hud.ToggleControls, hud.SelectSound);
        hud.fastTravelContainer = Make("FastTravel", pause);
        UnityEngine.Events.UnityAction[] travels = { hud.Fast1, hud.Fast2, hud.Fast3, hud.Fast4, hud.Fast5, hud.Fast6 };
        for (int i = 0; i < 6; i++) MakeButton("FastTravel" + (i + 1), hud.fastTravelContainer.transform, "PLACE " + (i + 1), travels[i], hud.SelectSound);
        MakeButton("ExitButton", pause, "EXIT", hud.ExitToMainMenu, hud.SelectSound);
        hud.controlsContainer = Make("Controls", canvas);
        Label("ControlsText", hud.controlsContainer.transform, "ARROWS MOVE  Z UNDO  X REDO  R RESTART  ESC PAUSE");
        hud.controlsBackButton = MakeButton("ControlsBackButton", hud.controlsContainer.transform, "BACK", hud.ToggleControls, hud.SelectSound);
        hud.uiInstructions = Label("Instructions", canvas, "Z UNDO  X REDO  ESC PAUSE").gameObject;
        hud.tutorialText1 = HudText("WelcomeText", canvas, "WELCOME HOME!");
        hud.tutorialText2 = HudText("PushHint", canvas, "WALK INTO A PIPE TO PUSH IT", false);
        hud.mainCountText = HudText("MainCount", canvas, "", false);

        // The player, its texts and the cameras.
        GameObject playerObject = Make("Player", null, typeof(BoxCollider), typeof(Animator), typeof(AudioSource));
        playerObject.tag = "Player";
        playerObject.layer = PlayerLayer;
        playerObject.transform.position = new Vector3(18, -11, 0);
        playerObject.GetComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        playerObject.AddComponent<Rigidbody>().isKinematic = true;
        PlayerController player = playerObject.AddComponent<PlayerController>();
        hud.player = player;
        player.gameHud = hud;
        player.rayCastMask = SolidMask;
        player.playerGraphics = Make("Graphics", playerObject.transform).transform;
        player.playerGraphics.localScale = new Vector3(0.4f, 0.4f, 0.4f);
        player.moveSound = Clip("step");
        player.moveSound2 = Clip("step grass");
        player.moveSoundWood = Clip("step wood");
        player.failToPushSound = Clip("blocked");
        player.levelText = Label("LevelTitle", canvas, "");
        player.levelImage = Make("LevelImage", canvas, typeof(RectTransform)).AddComponent<Image>();
        player.unsolveText = Label("UnsolveText", canvas, "PRESS R TO PLAY AGAIN").gameObject;
        player.deadText = Label("DeadText", canvas, "DEAD. PRESS Z TO UNDO").gameObject;
        player.soBrokenText = Label("SoBrokenText", canvas, "SO BROKEN! ONLY PUSHES ARE RECORDED NOW");

        GameObject cam = Make("Main Camera", null, typeof(Camera), typeof(PostProcessingBehaviour));
        Camera2DFollow follow = cam.AddComponent<Camera2DFollow>();
        follow.target = playerObject.transform;
        follow.gameHud = hud;
        player.camFollow = follow;
        hud.camMain = cam.GetComponent<Camera>();
        hud.camPause = Make("Pause Camera", null, typeof(Camera)).GetComponent<Camera>();

        // The levels: five behind the first gate near the start point, and the last one.
        Transform levels = Make("Levels").transform;
        hud.levelsParent = levels.gameObject;
        Transform tier1 = Make("Tier 1", levels).transform;

        Transform pipes = Level(tier1, "Level 87", "FIRST STEPS", 15, -16, 21, -13, 18);
        Pipe(pipes, "S", 16, -15, One, O, R);
        Pipe(pipes, "E", 20, -15, One, O, L);
        Pipe(pipes, "P", 18, -14, new[] { L, O, R }, L, L, R, R);

        pipes = Level(tier1, "Level 86", "TWO IN A ROW", 23, -17, 31, -13, 27);
        Pipe(pipes, "S", 26, -16, One, O, R);
        Pipe(pipes, "E", 28, -16, One, O, L);
        Pipe(pipes, "P", 27, -14, One, O, L, O, R);
        Pipe(pipes, "P", 27, -15, One, O, L, O, R);
        Pipe(pipes, "P", 25, -16, One, O, L, O, R);
        Pipe(pipes, "P", 29, -16, One, O, L, O, R);

        SmallLevel(tier1, "Level 69", 33);
        SmallLevel(tier1, "Level 75", 39);
        SmallLevel(tier1, "Level 91", 45);

        // The piece rules, left of the start point: below the path and above it.
        Transform tier2 = Make("Tier 2", levels).transform;
        Vector3 up = Vector3.up, down = Vector3.down, back = Vector3.back;

        // A plain piece drops into a hole and fills it; a long piece is pushed over it.
        pipes = Level(tier2, "Level 70", "HOLES", 7, -18, 13, -13, 10);
        Holes(pipes.parent, 8, 12, -15);
        Pipe(pipes, "P", 10, -14, One, O, L, O, R);
        Pipe(pipes, "P", 10, -16, new[] { L, O, R }, L, L, R, R);
        Pipe(pipes, "S", 8, -17, One, O, R);
        Pipe(pipes, "E", 12, -17, One, O, L);

        // An L pushed at its joint tips its two other tiles into the holes they lie over.
        pipes = Level(tier2, "Level 78", "TIPPING", -1, -18, 5, -13, 2);
        Holes(pipes.parent, 0, 4, -15);
        Bent(pipes, false, 2, -14, new[] { O, down, down + R });
        Pipe(pipes, "P", 2, -16, new[] { L, O, R }, L, L, R, R);
        Pipe(pipes, "S", 0, -17, One, O, R);
        Pipe(pipes, "E", 4, -17, One, O, L);

        // An S whose pivot lies two rows from the row it is pushed at; a piece pushed onto the
        // filled hole then joins it to the end pipe.
        pipes = Level(tier2, "Level 92", "S BEND", -9, -19, -2, -13, -6);
        Holes(pipes.parent, -5, -4, -15);
        Bent(pipes, true, -6, -16, new[] { 2 * up + R, 2 * up, up + R, up + 2 * R }, 2 * up + R, R, 2 * up, L);
        Pipe(pipes, "P", -4, -16, One, O, L, O, R);
        Pipe(pipes, "S", -7, -15, One, O, R);
        Pipe(pipes, "E", -3, -15, One, O, L);

        // A standing L tips over onto the board.
        pipes = Level(tier2, "Level 46", "STANDING", 8, -10, 12, -5, 10, true);
        Bent(pipes, false, 10, -9, new[] { O, back, R }, O, L, back, back);
        Pipe(pipes, "S", 9, -8, One, O, R);
        Pipe(pipes, "E", 10, -6, One, O, down);

        // A standing L whose landing is a wall only leans; an L too long to tip leans and slides
        // into place.
        pipes = Level(tier2, "Level 53", "LEANING", 0, -10, 7, -4, 2, true);
        Bent(pipes, false, 2, -9, new[] { O, back, R });
        Block("Hedge", pipes.parent.Find("Walls"), 2, -7, "Wall");
        Holes(pipes.parent, 4, 5, -6);
        Holes(pipes.parent, 4, 4, -7);
        Bent(pipes, false, 4, -8, new[] { O, up, 2 * up, 2 * up + R }, 2 * up, L, 2 * up + R, R);
        Pipe(pipes, "S", 3, -5, One, O, R);
        Pipe(pipes, "E", 6, -5, One, O, L);

        // A raised piece: left to fall on the player, or carried by the piece under it.
        pipes = Level(tier2, "Level 50", "FALLING", -9, -10, -3, -5, -6, true);
        Pipe(pipes, "P", -6, -8, One);
        Pipe(pipes, "P", -6, -9, new[] { back, up + back });
        HighWall(pipes.parent, -6, -7);
        Pipe(pipes, "P", -5, -8, One, O, L, O, R);
        Pipe(pipes, "P", -5, -9, new[] { up + back });
        Pipe(pipes, "S", -6, -6, One, O, R);
        Pipe(pipes, "E", -4, -6, One, O, L);

        // Magnetic pieces whose openings meet move, hold and fall together.
        pipes = Level(tier2, "Level 55", "MAGNETS", -18, -10, -10, -4, -13, true);
        Holes(pipes.parent, -13, -12, -5);
        Magnetic(Pipe(pipes, "P", -13, -8, One, O, L, O, R));
        Magnetic(Pipe(pipes, "P", -12, -8, One, O, L, O, R));
        Magnetic(Pipe(pipes, "P", -16, -8, One, O, R));
        Magnetic(Pipe(pipes, "P", -15, -8, One, O, L));
        Block("Wall", pipes.parent.Find("Walls"), -15, -7, "Wall");
        Pipe(pipes, "S", -14, -6, One, O, R);
        Pipe(pipes, "E", -11, -6, One, O, L);

        // The last puzzle, directly under Levels, behind the last gate; its pieces start on the
        // board (in the cage), so the end song starts as the player comes in.
        pipes = Level(levels, "Level End", "HOME", -38, 30, -34, 34, -36, true);
        Pipe(pipes, "P", -36, 31, One, O, L, O, R);
        Pipe(pipes, "S", -37, 32, One, O, R);
        Pipe(pipes, "E", -35, 32, One, O, L);


        hud.Gates1 = Gate("Gates 1", 35, 14);
        hud.Gates2 = Gate("Gates 2", 45, 22);
        hud.Gates3 = Gate("Gates 3", 64, 36);
        hud.Gates4 = Gate("Gates 4", 36, 55);
        hud.Gates5 = Gate("Gates 5", -2, 28);
        hud.GateLastLevel = Gate("Gate End", -36, 27);
        hud.ghostUncle = Make("GhostUncle");
        hud.ghostUncle.SetActive(false);
        hud.uncleGhost = hud.ghostUncle.transform;

        // The uncle's house: a hut with a wooden floor and a door at the bottom; the uncle
        // sleeps inside.
        Transform hut = Make("UncleHouse").transform;
        hud.uncle = Make("Uncle", hut).AddComponent<SpriteRenderer>();
        hud.uncle.transform.position = new Vector3(22, -4, 0);
        hud.uncleSprite1 = new Sprite { name = "uncle 1" };
        hud.uncleSprite2 = new Sprite { name = "uncle 2" };
        hud.uncleSprite3 = new Sprite { name = "uncle asleep" };
        hud.uncleSprite4 = new Sprite { name = "uncle 4" };
        hud.uncle.sprite = hud.uncleSprite3;
        hud.uncleSleepParticles = Make("SleepParticles", hud.uncle.transform);
        WallEdge(hut, 18, -8, 24, -2, 21, -8);
        Transform hutTrigger = Make("HutTrigger", hut).transform;
        Block("TriggerEnter", hutTrigger, 21, -7, "TriggerEnter", true);
        Block("TriggerExit", hutTrigger, 21, -9, "TriggerExit", true);
        Make("CamPosition", hut).transform.position = new Vector3(21, -3.6f, -14);
        hud.hutExterior = Make("Exterior", hut);
        hud.hutInterior = Make("Interior", hut);
        hud.hutInterior.SetActive(false);
        Transform floors = Make("Floors").transform;
        Block("Wood", floors, 21, -5, "WalkSound", true).GetComponent<BoxCollider>().size = new Vector3(5, 5, 1);
        Block("null", floors, 21, -8, "WalkSound", true);

        // Music triggers, each a column across the path; the world's south edge, under the puzzles
        // east of the first one, where the straight way back to the start point crosses no
        // level's entrance.
        hud.musicTriggerContainer = Make("MusicTriggers");
        Block("MusicWest", hud.musicTriggerContainer.transform, 14, -11.5f, "MusicTrigger", true).AddComponent<MusicTrigger>().song = Clip("west");
        Block("MusicHome", hud.musicTriggerContainer.transform, 16, -11.5f, "MusicTrigger", true).AddComponent<MusicTrigger>().song = music.clip;
        foreach (Transform t in hud.musicTriggerContainer.transform) t.GetComponent<BoxCollider>().size = new Vector3(1, 2, 1);
        Transform bounds = Make("OutOfBounds").transform;
        GameObject edge = Block("OutOfBounds (1)", bounds, 35, -21, "Untagged", true);
        edge.GetComponent<BoxCollider>().size = new Vector3(19, 1, 1);
        edge.AddComponent<OutOfBounds>();
        Island(canvas);
        AroundTheWorld();
        hud.outsideUncleHouse = Make("OutsideUncleHouse").transform;
        hud.outsideUncleHouse.position = new Vector3(21, -9, 0);

        // Townspeople: one who shows from one solved puzzle until three, one to talk to.
        hud.citizenContainer = Make("Citizens");
        CitizenPerson ann = Make("Ann", hud.citizenContainer.transform).AddComponent<CitizenPerson>();
        ann.transform.position = new Vector3(16, -9, 0);
        ann.spriteRenderer = Block("sprite", ann.transform, 16, -9, "Wall").AddComponent<SpriteRenderer>();
        ann.facingForwardSad = new Sprite { name = "ann forward sad" };
        ann.facingForwardHappy = new Sprite { name = "ann forward happy" };
        ann.facingSideSad = new Sprite { name = "ann side sad" };
        ann.spriteRenderer.sprite = ann.facingForwardSad;
        ann.player = playerObject.transform;
        ann.enableNum = 1;
        ann.disableNum = 3;
        Transform bob = Block("Bob", hud.citizenContainer.transform, 15, -6, "Wall").transform;
        Make("sprite", bob).AddComponent<SpriteRenderer>();
        Talk(Block("TalkTrigger", bob, 15, -6, "Untagged", true), follow, player, canvas, "BobDialogue", new Vector3(15, -4.6f, -14),
            new Sprite { name = "bob" }, Clip("bob voice"), 1.2f, "Hello there!", "The pipes have been dry since your uncle fell asleep.", "Fix them, will you?");
        bob.Find("TalkTrigger").GetComponent<BoxCollider>().size = new Vector3(3, 3, 1);
        // The final stage: a camera trigger on the way to the final pipe, and walls that close in behind.
        hud.cameraTriggers = Make("CameraTriggers");
        GameObject camTrigger = Block("CamTrigger", hud.cameraTriggers.transform, 28, -10, "CamTrigger", true);
        GameObject camSpot = Make("CameraPosition", camTrigger.transform);
        camSpot.tag = "CameraPosition";
        camSpot.transform.position = new Vector3(28, -5.6f, -14);
        hud.cameraTriggers.SetActive(false);
        hud.finalColliders = Make("FinalColliders");
        for (int x = 27; x <= 29; x++) Block("Wall", hud.finalColliders.transform, x, -11, "Wall");
        hud.finalColliders.SetActive(false);
        // The final dialogue, where the ending puts the player; its box is the HUD's dialogue box.
        hud.finalDialogue = Block("FinalDialogue", hut, 22, -7, "Untagged", true);
        CitizenTrigger uncleTalk = Talk(hud.finalDialogue, follow, player, canvas, "DialogueBox", new Vector3(22, -5.6f, -14),
            new Sprite { name = "uncle" }, Clip("uncle voice"), 0.8f, "...Is that you?", "The water runs again. Thank you.");
        hud.dialogueBox = uncleTalk.talkText.transform.parent.gameObject;
        hud.dialogueBox.SetActive(false);
        hud.finalDialogue.SetActive(false);

        Transform final = Make("Final").transform;
        Transform finalPipes = Make("FinalPipes", final).transform;
        GameObject finalStart = Pipe(finalPipes, "S", 27, -6, One, O, R);
        hud.finalStartPipeOpening = finalStart.transform.GetChild(0).GetChild(1).gameObject;
        GameObject finalPipe = Pipe(finalPipes, "P", 28, -7, One, O, L, O, R);
        finalPipe.GetComponent<WaterController>().isFinalPipe = true;
        finalPipe.SetActive(false);
        hud.finalPipe = finalPipe.GetComponent<CubeController>();
        hud.finalEndPipe = Pipe(finalPipes, "E", 29, -6, One, O, L).GetComponent<WaterController>();
        hud.dummyPipe = Make("DummyPipe", finalPipes);
        hud.dummyPipe.transform.position = new Vector3(28, -7, 0);
        hud.dummyPipe.AddComponent<MeshRenderer>();
        hud.dummyPipe.SetActive(false);
    }
}

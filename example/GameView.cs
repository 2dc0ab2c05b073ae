using System.Text;
using UnityEngine;
using Sokoban;

/// <summary>
/// The game's part of the view: the player's cell, the level the player is in, the solved count,
/// the camera, what is heard, what moves around, and a map of the cells around the player, top
/// row first:
///   @ player   # wall or gate   o open hole   _ filled hole   : level entrance   . floor
///   S start pipe   E/e end pipe with/without water   P/p piece with/without water
///   W/w a solved puzzle's fixed pipe with/without water   ^ a piece raised above the board
/// </summary>
static class GameView
{
    const int HalfWidth = 7, HalfHeight = 4;

    public static string Describe(GameHud hud)
    {
        StringBuilder v = new StringBuilder();
        Vector3 p = hud.player.transform.position;
        int px = Mathf.FloorToInt(p.x + 0.5f), py = Mathf.FloorToInt(p.y + 0.5f);
        v.AppendLine("  player: (" + px + ", " + py + ")" + (hud.player.isInPuzzle ? "  in: " + hud.currentLevel : "")
            + "  solved: " + hud.levelsSolved);
        Camera cam = hud.camPause.enabled ? hud.camPause : hud.camMain;
        Vector3 c = cam.transform.position;
        v.AppendLine("  camera: " + cam.name + " at (" + c.x.ToString("0.#") + ", " + c.y.ToString("0.#") + ")"
            + (hud.hutInterior.activeInHierarchy ? "  the hut's inside is shown" : ""));
        AudioSource music = GameObject.Find("Music").GetComponent<AudioSource>(), ambience = GameObject.Find("AmbientNoise").GetComponent<AudioSource>();
        v.AppendLine("  heard: music " + Sound(music) + ", ambience " + Sound(ambience));
        v.AppendLine("  around: " + Around());
        for (int y = py + HalfHeight; y >= py - HalfHeight; y--)
        {
            StringBuilder row = new StringBuilder("  ");
            for (int x = px - HalfWidth; x <= px + HalfWidth; x++) row.Append(x == px && y == py ? '@' : Cell(x, y));
            v.AppendLine(row.ToString());
        }
        return v.ToString();
    }

    static string Sound(AudioSource a)
    {
        return (a.clip == null ? "none" : a.clip.name) + " at " + a.volume.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>The butterfly and the boat while in view, the windmill's angle, the wheel's spin and its dust.</summary>
    static string Around()
    {
        System.Collections.Generic.List<string> seen = new System.Collections.Generic.List<string>();
        SpriteRenderer butterfly = GameObject.Find("Butterfly").GetComponent<SpriteRenderer>();
        if (butterfly.isVisible) seen.Add("the butterfly (" + butterfly.sprite.name + ")");
        GameObject boat = GameObject.Find("Boat");
        if (boat != null && boat.GetComponent<BobBoat>().boatMesh.isVisible) seen.Add("the boat bobbing at z " + boat.transform.position.z.ToString("0.00"));
        seen.Add("the windmill at " + GameObject.Find("Windmill").transform.eulerAngles.z.ToString("0") + " degrees");
        Rigidbody wheel = GameObject.Find("Wheel").GetComponent<Rigidbody>();
        seen.Add("the wheel spinning at " + wheel.angularVelocity.x.ToString("0.#") + " with dust " + GameObject.Find("Dust").GetComponent<MeshRenderer>().material.GetFloat("_MotionAmount").ToString("0.00"));
        return string.Join(", ", seen);
    }

    static char Cell(int x, int y)
    {
        if (Tile(x, y, -1) != ' ') return '^';
        char c = Tile(x, y, 0);
        if (c != ' ') return c;
        bool hole = false, entrance = false;
        foreach (Collider col in Physics.OverlapSphere(new Vector3(x, y, 0), 0.25f))
        {
            if (col.tag == "Wall") return '#';
            if (col.tag == "WallPlayer") hole = true;
            if (col.tag == "TriggerEnter") entrance = true;
        }
        if (hole) return Tile(x, y, 1) != ' ' ? '_' : 'o';
        return entrance ? ':' : '.';
    }

    /// <summary>The pipe tile at that cell and depth, or a space.</summary>
    static char Tile(int x, int y, int z)
    {
        foreach (Collider col in Physics.OverlapSphere(new Vector3(x, y, z), 0.25f))
        {
            if (col.tag != "Tile") continue;
            WaterController w = col.transform.parent.GetComponent<WaterController>();
            string tag = col.transform.parent.tag;
            char c = tag == "PipeStart" ? 's' : tag == "PipeEnd" ? 'e' : tag == "WallPipe" ? 'w' : 'p';
            return w != null && w.isFlowing ? char.ToUpperInvariant(c) : c;
        }
        return ' ';
    }
}

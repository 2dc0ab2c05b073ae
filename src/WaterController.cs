/*
 * Drives one pipe piece of a pipe puzzle: water spreads from pipe to pipe through child markers
 * tagged "Opening", and the pipe's meshes fade to a brighter tint while success is set. A
 * neighbour counts as connected when a short physics overlap probe, one unit beyond an opening,
 * hits another pipe's Tile that has an opening facing straight back. Awake hides every opening and
 * fixes saveName before Start collects the openings, picks colours and may restore a solved
 * layout. StartWater then begins the flow, and isFlowing stops each pipe from spreading water
 * twice. MagnetClear and MagnetCheck gather linked magnetic pipes, and SaveVector3 and
 * SolvedPosition store and restore the transform through GameHud.
 */
using System.Collections.Generic;
using UnityEngine;
using Sokoban;

public class WaterController : MonoBehaviour
{
    /// <summary>
    /// Key fragment built in Awake from the starting world position, so it keeps the same value
    /// after the pipe is moved; e.g. (3.4, 0, -1.6) gives "pipe3.0.-2".
    /// </summary>
    private string saveName;
    /// <summary>
    /// A start pipe marks itself flowing in Start, and WaterOn does nothing on start or end pipes,
    /// so water never passes through them.
    /// </summary>
    public bool isStart;
    public bool isEnd;
    /// <summary>
    /// A final pipe is never snapped back into a saved solved layout by Start.
    /// </summary>
    public bool isFinalPipe;
    [HideInInspector]
    public bool isFlowing;
    [HideInInspector]
    public bool success;
    public bool isMagnetic;
    [HideInInspector]
    public List<GameObject> openings = new List<GameObject>();
    [HideInInspector]
    public List<GameObject> magnetLinks = new List<GameObject>();
    [HideInInspector]
    public Dictionary<WaterController, Vector3> magnetsTouching = new Dictionary<WaterController, Vector3>();
    private CubeController cube;
    public GameHud gameHud;
    private Color color;
    private Color colorStart;
    /// <summary>
    /// colorStart brightened by 0.1 on each channel with alpha forced to 1; e.g. (0.5, 0.2, 0.2)
    /// gives (0.6, 0.3, 0.3, 1).
    /// </summary>
    private Color colorEnd;
    /// <summary>
    /// Seconds spent fading; Color.Lerp clamps it at 1, so the fade takes about one second.
    /// </summary>
    private float lerp;

    /// <summary>
    /// Openings start hidden; Flow and WaterOn switch them on one at a time as water reaches them.
    /// </summary>
    void Awake()
    {
        cube = GetComponent<CubeController>();
        saveName = SaveName(gameObject);

        foreach (Transform child in transform)
        {
            foreach (Transform grandChild in child)
            {
                if (grandChild.gameObject.tag == "Opening")
                    grandChild.gameObject.SetActive(false);
            }
        }
    }

    void Start()
    {
        // Falls back to finding the HUD by object name when none was assigned in the editor.
        if (gameHud == null)
            gameHud = GameObject.Find("GameHud").GetComponent<GameHud>();

        if (isMagnetic)
            color = colorStart = gameHud.magnetMaterial.color;
        else
            color = colorStart = gameHud.pipeMaterial.color;

        colorEnd = new Color(color.r + 0.1f, color.g + 0.1f, color.b + 0.1f, 1f);

        foreach (Transform child in transform)
        {
            foreach (Transform grandChild in child)
            {
                if (grandChild.gameObject.tag == "Opening")
                    openings.Add(grandChild.gameObject);
            }

            // Magnetic pipes swap in the magnet material on three layouts: a Tile's sprite,
            // PipeMesh grandchildren of a Tile without a sprite, and PipeMesh children or
            // PipeMeshHolder grandchildren.
            if (isMagnetic)
            {
                if (child.gameObject.tag == "Tile")
                {
                    SpriteRenderer tile = child.GetComponent<SpriteRenderer>();
                    if (tile != null)
                    {
                        tile.material = gameHud.magnetMaterial;
                    }
                    else
                    {
                        foreach (Transform grandChild in child.transform)
                        {
                            if (grandChild.transform.gameObject.tag == "PipeMesh")
                                grandChild.GetComponent<MeshRenderer>().material = gameHud.magnetMaterial;
                        }
                    }
                }

                if (child.transform.gameObject.tag == "PipeMesh")
                    child.GetComponent<MeshRenderer>().material = gameHud.magnetMaterial;

                if (child.transform.gameObject.tag == "PipeMeshHolder")
                {
                    foreach (Transform grandChild in child.transform)
                    {
                        if (grandChild.transform.gameObject.tag == "PipeMesh")
                            grandChild.GetComponent<MeshRenderer>().material = gameHud.magnetMaterial;
                    }
                }
            }
        }

        // The level is looked up by the grandparent's name; once it is completed, the pipe snaps
        // to its saved transform, shows no water, takes the final tint and disables itself so
        // Update no longer runs. The start-pipe step below still runs afterwards.
        if (!isFinalPipe && gameHud.CompletedLevel(transform.parent.parent.name))
        {
            SolvedPosition();
            WaterOff();
            SetPipeColor(colorEnd);
            enabled = false;
        }

        if (isStart)
        {
            isFlowing = true;
        }
        else
        {
            WaterOff();
        }
    }

    /// <summary>
    /// The fade steps until color equals colorEnd, which happens once lerp reaches 1, so a finished
    /// pipe stops calling SetPipeColor every frame.
    /// </summary>
    void Update()
    {
        if (success)
        {
            if (color != colorEnd)
            {
                lerp += Time.deltaTime;
                color = Color.Lerp(colorStart, colorEnd, lerp);
                SetPipeColor(color);
            }
        }
        else
        {
            if (color != colorStart)
            {
                // lerp is only reset here, so the next success fades again from the start.
                lerp = 0;
                color = colorStart;
                SetPipeColor(colorStart);
            }
        }
    }

    /// <summary>
    /// Clears success; with isSolved the meshes show colorEnd while the color field holds
    /// colorStart, so Update's reset branch sees no change and leaves that tint in place.
    /// </summary>
    public void ResetPipeColor(bool isSolved = false)
    {
        success = false;
        lerp = 0;
        color = colorStart;

        if(!isSolved)
            SetPipeColor(colorStart);
        else
            SetPipeColor(colorEnd);
    }

    /// <summary>
    /// Covers the same three mesh layouts as the magnet setup in Start. Reading .material gives
    /// each renderer its own material copy, so only this pipe is tinted.
    /// </summary>
    void SetPipeColor(Color newColor)
    {
        foreach (Transform child in transform)
        {
            if (child.gameObject.tag == "Tile")
            {
                foreach (Transform grandChild in child.transform)
                {
                    if (grandChild.transform.gameObject.tag == "PipeMesh")
                        grandChild.GetComponent<MeshRenderer>().material.SetColor("_Color", newColor);
                }
            }

            if (child.gameObject.tag == "PipeMesh")
                child.GetComponent<MeshRenderer>().material.SetColor("_Color", newColor);

            if (child.transform.gameObject.tag == "PipeMeshHolder")
            {
                foreach (Transform grandChild in child.transform)
                {
                    if (grandChild.transform.gameObject.tag == "PipeMesh")
                        grandChild.GetComponent<MeshRenderer>().material.SetColor("_Color", newColor);
                }
            }
        }
    }

    /// <summary>
    /// Spreads water out of every opening of this pipe; this is how a start pipe begins the chain.
    /// </summary>
    public void StartWater()
    {
        foreach (GameObject o in openings)
        {
            Flow(o);
        }
    }

    /// <summary>
    /// Shows the opening, then probes the spot one unit past it. If another pipe's Tile there has
    /// an opening facing back, this opening is hidden again as connected, and that pipe starts
    /// flowing unless it already is. An opening with no matching neighbour stays visible. The
    /// recursion goes Flow, then WaterOn, then Flow on the next pipe.
    /// </summary>
    void Flow(GameObject opening)
    {
        opening.SetActive(true);

        string donorOpening = DonorOpening(opening.transform);
        string recipientOpening = RecipientOpening(donorOpening);

        //cast a sphere around the Opening, position of opening +/- 1 unit depending on what opening it is i.e. Top at y + 1
        foreach (Collider c in Physics.OverlapSphere(OneOver(opening.transform.position, donorOpening), 0.25f))
        {
            //if the Collider is another Pipe
            if (c.tag == "Tile" && c.transform.parent.gameObject != gameObject)
            {
                //check child openings for the recipient opening
                foreach (Transform o in c.transform)
                {
                    if (o.gameObject.tag == "Opening")
                    {
                        //if the opening is the recipient, turn off this opening and let water flow on through the other pipe
                        if (DonorOpening(o.transform) == recipientOpening)
                        {
                            opening.SetActive(false);
                            // The pipe root is taken to be the Tile's parent; only that object is
                            // checked for the component.
                            WaterController water = c.transform.parent.GetComponent<WaterController>();
                            if (!water.isFlowing)
                            {
                                water.isFlowing = true;
                                water.WaterOn(donorOpening);
                            }
                        }
                    }

                }
            }
        }
    }

    /// <summary>
    /// Reads an opening's direction from where its children sit, using a 0.25 unit dead zone and
    /// checking x, then y, then z. The last child decides, and no children or none outside the dead
    /// zone give "". E.g. a child 0.5 to the left of the opening gives "OpeningLeft".
    /// </summary>
    string DonorOpening(Transform opening)
    {
        string donorOpening = "";
        foreach (Transform o in opening)
        {
            if (o.transform.position.x < opening.transform.position.x - 0.25f)
            {
                donorOpening = "OpeningLeft";
            }
            else if (o.transform.position.x > opening.transform.position.x + 0.25f)
            {
                donorOpening = "OpeningRight";
            }
            else if (o.transform.position.y < opening.transform.position.y - 0.25f)
            {
                donorOpening = "OpeningBottom";
            }
            else if (o.transform.position.y > opening.transform.position.y + 0.25f)
            {
                donorOpening = "OpeningTop";
            }
            else if (o.transform.position.z < opening.transform.position.z - 0.25f)
            {
                donorOpening = "OpeningBack";
            }
            else if (o.transform.position.z > opening.transform.position.z + 0.25f)
            {
                donorOpening = "OpeningForward";
            }
        }

        return donorOpening;
    }

    /// <summary>
    /// Maps a direction to its opposite; an unknown or empty direction gives "".
    /// </summary>
    string RecipientOpening(string sourceOpening)
    {
        string recipientOpening = "";
        if (sourceOpening == "OpeningTop")
        {
            recipientOpening = "OpeningBottom";
        }
        else if (sourceOpening == "OpeningBottom")
        {
            recipientOpening = "OpeningTop";
        }
        else if (sourceOpening == "OpeningRight")
        {
            recipientOpening = "OpeningLeft";
        }
        else if (sourceOpening == "OpeningLeft")
        {
            recipientOpening = "OpeningRight";
        }
        else if (sourceOpening == "OpeningBack")
        {
            recipientOpening = "OpeningForward";
        }
        else if (sourceOpening == "OpeningForward")
        {
            recipientOpening = "OpeningBack";
        }

        return recipientOpening;
    }

    /// <summary>
    /// Moves one world unit along the direction; "OpeningBack" is -z. An unknown direction leaves
    /// the position unchanged.
    /// </summary>
    Vector3 OneOver(Vector3 position, string sourceOpening)
    {
        if (sourceOpening == "OpeningTop")
        {
            position = new Vector3(position.x, position.y + 1f, position.z);
        }
        else if (sourceOpening == "OpeningBottom")
        {
            position = new Vector3(position.x, position.y - 1f, position.z);
        }
        else if (sourceOpening == "OpeningRight")
        {
            position = new Vector3(position.x + 1f, position.y, position.z);
        }
        else if (sourceOpening == "OpeningLeft")
        {
            position = new Vector3(position.x - 1f, position.y, position.z);
        }
        else if (sourceOpening == "OpeningBack")
        {
            position = new Vector3(position.x, position.y, position.z - 1f);
        }
        else if (sourceOpening == "OpeningForward")
        {
            position = new Vector3(position.x, position.y, position.z + 1f);
        }

        return position;
    }

    /// <summary>
    /// sourceDir is the direction of the neighbour opening that fed this pipe, so its opposite,
    /// destDir, is this pipe's own inlet. E.g. water rising from a pipe below comes in with
    /// "OpeningTop", gives destDir "OpeningBottom", and flows out of every opening but the bottom
    /// one.
    /// </summary>
    void WaterOn(string sourceDir)
    {
        if (!isStart && !isEnd)
        {
            string destDir = "";
            if (sourceDir == "OpeningTop")
            {
                destDir = "OpeningBottom";
            }
            else if (sourceDir == "OpeningBottom")
            {
                destDir = "OpeningTop";
            }
            else if (sourceDir == "OpeningRight")
            {
                destDir = "OpeningLeft";
            }
            else if (sourceDir == "OpeningLeft")
            {
                destDir = "OpeningRight";
            }
            else if (sourceDir == "OpeningBack")
            {
                destDir = "OpeningForward";
            }
            else if (sourceDir == "OpeningForward")
            {
                destDir = "OpeningBack";
            }

            foreach (GameObject o in openings)
            {
                //flow, every opening except for the opening that water came from
                if (DonorOpening(o.transform) != destDir)
                {
                    o.gameObject.SetActive(true);

                    Flow(o);
                }
            }
        }
    }

    /// <summary>
    /// Hides the openings only; isFlowing stays as it is.
    /// </summary>
    public void WaterOff()
    {
        foreach (GameObject o in openings)
        {
            o.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Call before MagnetCheck, because both collections only grow during a check.
    /// </summary>
    public void MagnetClear()
    {
        magnetLinks.Clear();
        magnetsTouching.Clear();
    }

    /// <summary>
    /// For each opening, finds magnetic pipes whose opening faces back into it and records each one
    /// once in magnetsTouching with its probe point. MagnetScan then walks outward from each new
    /// neighbour, so magnetLinks ends up with every magnetic pipe reachable through facing
    /// openings, not counting this pipe.
    /// </summary>
    public void MagnetCheck()
    {
        foreach (GameObject o in openings)
        {
            string donorOpening = DonorOpening(o.transform);
            string recipientOpening = RecipientOpening(donorOpening);
            Vector3 oneOver = OneOver(o.transform.position, donorOpening);

            foreach (Collider c in Physics.OverlapSphere(oneOver, 0.25f))
            {
                if (c.gameObject.tag == "Tile")
                {
                    foreach (Transform grandChild in c.transform)
                    {
                        if (grandChild.gameObject.tag == "Opening" && DonorOpening(grandChild.transform) == recipientOpening)
                        {
                            WaterController water = c.transform.parent.GetComponent<WaterController>();
                            if (water != null && water.isMagnetic)
                            {
                                if (magnetsTouching.ContainsKey(water) == false)
                                    magnetsTouching.Add(water, oneOver);

                                if (!magnetLinks.Contains(c.transform.parent.gameObject) && c.transform.parent.gameObject != gameObject)
                                {
                                    magnetLinks.Add(c.transform.parent.gameObject);

                                    MagnetScan(water);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Depth-first walk through sourceWater's openings. The Contains check stops cycles, and each
    /// pipe found is added to this pipe's magnetLinks, not to sourceWater's, and never to
    /// magnetsTouching.
    /// </summary>
    void MagnetScan(WaterController sourceWater)
    {
        foreach (GameObject o in sourceWater.openings)
        {
            string donorOpening = DonorOpening(o.transform);
            string recipientOpening = RecipientOpening(donorOpening);

            foreach (Collider c in Physics.OverlapSphere(OneOver(o.transform.position, donorOpening), 0.25f))
            {
                if (c.gameObject.tag == "Tile")
                {
                    foreach (Transform grandChild in c.transform)
                    {
                        if (grandChild.gameObject.tag == "Opening" && DonorOpening(grandChild.transform) == recipientOpening)
                        {
                            WaterController water = c.transform.parent.GetComponent<WaterController>();
                            if (water != null && water.isMagnetic)
                            {
                                if (!magnetLinks.Contains(c.transform.parent.gameObject) && c.transform.parent.gameObject != gameObject)
                                {
                                    magnetLinks.Add(c.transform.parent.gameObject);

                                    MagnetScan(water);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads keys shaped as prefix plus saveName plus axis, e.g. "Positionpipe3.0.-2x". Only the
    /// position x key is checked before the y, z and rotation keys are read.
    /// </summary>
    public void SolvedPosition()
    {
        if (cube != null)
        {
            if (gameHud.positions.ContainsKey("Position" + saveName + "x"))
            {
                Vector3 pos = new Vector3(gameHud.positions["Position" + saveName + "x"],
                gameHud.positions["Position" + saveName + "y"],
                gameHud.positions["Position" + saveName + "z"]);

                Vector3 rot = new Vector3(gameHud.positions["Rotation" + saveName + "x"],
                gameHud.positions["Rotation" + saveName + "y"],
                gameHud.positions["Rotation" + saveName + "z"]);

                transform.localPosition = pos;
                transform.localEulerAngles = rot;

                if (cube.isS)
                {
                    int i = 1; //start at 1 so the extended transform child will be equal to 1
                    // Each direct child of an "S" cube gets its own saved local position, indexed
                    // from 1 in hierarchy order; children with no saved key are left as they are.
                    foreach (Transform grandChild in transform)
                    {
                        if (gameHud.positions.ContainsKey("Position" + saveName + i + "x"))
                        {
                            Vector3 childPosition = new Vector3(gameHud.positions["Position" + saveName + i + "x"],
                            gameHud.positions["Position" + saveName + i + "y"],
                            gameHud.positions["Position" + saveName + i + "z"]);

                            grandChild.transform.localPosition = childPosition;
                        }
                        i++;
                    }
                }
            }
            // Retagged whenever a cube component exists, even when no saved transform was found.
            transform.gameObject.tag = "WallPipe";
        }
    }

    /// <summary>
    /// Stores the local transform under the same prefixes SolvedPosition reads; changing these
    /// prefixes or the child numbering breaks restoring.
    /// </summary>
    public void SaveVector3()
    {
        if (cube != null)
        {
            Vector3 pos = RoundPosition(transform.localPosition);
            Vector3 rot = RoundRotation(transform.localEulerAngles);
            gameHud.AddPosition("Position" + saveName, pos);
            gameHud.AddPosition("Rotation" + saveName, rot);
            if (cube.isS)
            {
                int i = 1; //start at 1 so the extended transform child will be equal to 1
                foreach (Transform grandChild in transform)
                {
                    Vector3 childPosition = RoundPosition(grandChild.transform.localPosition);
                    gameHud.AddPosition("Position" + saveName + i, childPosition);
                    i++;
                }
            }
        }
    }

    /// <summary>
    /// Snaps to whole units; Mathf.Round sends halves to the even number, so 1.5 and 2.5 both give
    /// 2.
    /// </summary>
    Vector3 RoundPosition(Vector3 pos)
    {
        pos.x = Mathf.Round(pos.x);
        pos.y = Mathf.Round(pos.y);
        pos.z = Mathf.Round(pos.z);

        return pos;
    }
    /// <summary>
    /// Snaps each angle to a multiple of 90; e.g. 89.6 gives 90, 44 gives 0, and both 135 and 225
    /// give 180 because halves round to even.
    /// </summary>
    Vector3 RoundRotation(Vector3 eulAng)
    {
        eulAng.x = Mathf.Round(eulAng.x / 90) * 90;
        eulAng.y = Mathf.Round(eulAng.y / 90) * 90;
        eulAng.z = Mathf.Round(eulAng.z / 90) * 90;

        return eulAng;
    }

    /// <summary>
    /// Uses world position rounded per axis, so nearby starting positions can share a name; e.g.
    /// (3.4, 0, -1.6) gives "pipe3.0.-2".
    /// </summary>
    static string SaveName(GameObject pipe)
    {
        return "pipe" + Mathf.Round(pipe.transform.position.x).ToString() + "." + Mathf.Round(pipe.transform.position.y).ToString() + "." + Mathf.Round(pipe.transform.position.z).ToString();
    }
}

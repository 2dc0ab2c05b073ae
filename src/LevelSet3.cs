/*
 * Runs the third level set's finale: a ship surfaces once eight bonus levels are solved, and an
 * ending plays once all of them are. Start fills missing scene references by name, registers the
 * bonus levels under its first child with GameHud, and calls IsEnabled. Triggers call IsEnabled
 * again to recount solved levels and toggle children, bridge, gate and blockers. ShipAppears and
 * EndAnim are coroutines that set GameHud.isAnimating and freeze, move this object along z and
 * drive the camera. Each saves a flag to SaveData so it plays only once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelSet3 : MonoBehaviour
{
    public Sokoban.GameHud gameHud;
    public Camera2DFollow cam;
    public GameObject outOfBoundsToDisable;
    public GameObject colliderToDisable;
    public GameObject smallBoatToHide;
    public GameObject citizens;
    public Transform camTarget;
    public Transform cabinCamTarget;
    public Transform endCanvas;
    public AudioSource humSource;
    public AudioSource brakeSource;
    public AudioSource waterEmergeSource;
    public AudioSource steamSource;
    public GameObject bridge;
    public GameObject gate;
    /// <summary>
    /// Found by name in Start. AddPosition stores "ShipAppeared" and "EndAnimed", and the checks
    /// look for those names with an x suffix.
    /// </summary>
    private SaveData saveData;
    public Transform worldMapImage;

    public void Start()
    {
        // Any reference left empty in the inspector is looked up by scene object name.
        if(gameHud == null)
        {
            gameHud = GameObject.Find("GameHud").GetComponent<Sokoban.GameHud>();
        }
        if(cam == null)
        {
            cam = GameObject.Find("Main Camera").GetComponent<Camera2DFollow>();
        }
        if(outOfBoundsToDisable == null)
        {
            Transform t = GameObject.Find("OutOfBounds").transform;
            // Among children of OutOfBounds, the last one named OutOfBounds (10) wins.
            foreach(Transform child in t)
            {
                if(child.name == "OutOfBounds (10)")
                {
                    outOfBoundsToDisable = child.gameObject;
                }
            }

            //special for set 3
            if(outOfBoundsToDisable == null)
            {
                // If it is not under OutOfBounds, the search moves to the children of OutOfBounds'
                // parent.
                t = t.parent;
                foreach(Transform child in t)
                {
                    if(child.name == "OutOfBounds (10)")
                    {
                        outOfBoundsToDisable = child.gameObject;
                    }
                }
            }
        }
        if(colliderToDisable == null)
        {
            // The search goes two levels deep, Boni then Colliders, to reach Cube (2).
            foreach(Transform child in GameObject.Find("Boni").transform)
            {
                if(child.name == "Colliders")
                {
                    foreach(Transform child1 in child)
                    {
                        if(child1.name == "Cube (2)")
                        {
                            colliderToDisable = child1.gameObject;
                        }
                    }
                }
            }
        }
        if(smallBoatToHide == null)
        {
            foreach(Transform child in GameObject.Find("AestheticGarbage").transform)
            {
                if(child.name == "Boat")
                {
                    smallBoatToHide = child.gameObject;
                }
            }
        }
        saveData = GameObject.Find("SaveData").GetComponent<SaveData>();

        // Each child of the first child counts as a bonus level, and its name is matched against
        // completedPuzzles.
        foreach(Transform child in transform.GetChild(0))
        {
            gameHud.levelsBoni.Add(child.gameObject);
        }

        foreach(GameObject child in gameHud.levelsBoni)
        {
            // Solved levels get their Pipes child shown. The count added here is replaced when
            // IsEnabled recounts from zero.
            if(gameHud.completedPuzzles.Contains(child.transform.name))
            {
                GameObject go = child.transform.Find("Pipes").gameObject;
                if(!go.activeSelf)
                {
                    go.SetActive(true);
                    gameHud.levelsBoniSolved++;
                }
            }
        }

        // The end panels start hidden; EndAnim later shows child 0 and then child 1.
        foreach(Transform child in endCanvas)
        {
            child.gameObject.SetActive(false);
        }

        IsEnabled();
    }

    public void IsEnabled()
    {
        // The count restarts from zero on every call, so repeated calls from triggers don't
        // inflate it.
        gameHud.levelsBoniSolved = 0;
        foreach(GameObject child in gameHud.levelsBoni)
        {
            if(gameHud.completedPuzzles.Contains(child.transform.name))
            {
                 gameHud.levelsBoniSolved++;
            }
        }

        // Every child except the one named Triggers is active only at 8 or more solved.
        foreach(Transform child in transform)
        {
            if(child.name != "Triggers")
            {
                child.gameObject.SetActive(gameHud.levelsBoniSolved >= 8);
            }
        }

        // At 8 or more solved, the out-of-bounds and collider blockers are removed; below 8, the
        // bridge is hidden.
        if(gameHud.levelsBoniSolved >= 8)
        {
            outOfBoundsToDisable.SetActive(false);
            colliderToDisable.SetActive(false);
        }
        else
        {
            bridge.SetActive(false);
        }

        // Skipped during an animation, so a trigger firing mid-sequence can't restart ShipAppears
        // or hide the citizens EndAnim just showed.
        if(!gameHud.isAnimating)
        {
            // The ship rises only at exactly 8 solved and only if no ShipAppeared flag is saved.
            if(gameHud.levelsBoniSolved == 8 && !saveData.positions.ContainsKey("ShipAppearedx"))
            {
                StartCoroutine(ShipAppears());
            }

            // Citizens stay hidden until every registered bonus level is solved.
            if(gameHud.levelsBoniSolved < gameHud.levelsBoni.Count)
            {
                citizens.SetActive(false);
            }
        }

        // The gate opens at 9 solved.
        if(gameHud.levelsBoniSolved >= 9 && gate.activeSelf)
        {
            gate.SetActive(false);
        }
    }

    /// <summary>
    /// Raises the ship by moving this object's z from 22 down to 0 while holding fixed camera
    /// shots, then hands the camera back to the player.
    /// </summary>
    IEnumerator ShipAppears()
    {
        gameHud.isAnimating = true;
        
        humSource.Play();
        waterEmergeSource.Play();

        yield return WaitFor.Seconds(3);
        gameHud.freeze = true;

        // The flag is saved before the motion, so the scene won't replay even if the motion is cut
        // short.
        saveData.AddPosition("ShipAppeared", Vector3.zero);
        saveData.SavePositions();

        bridge.SetActive(true);

        // The bonus-level container is hidden during the rise and shown again once z reaches 4 or
        // below.
        transform.GetChild(0).gameObject.SetActive(false);

        // A null target stops Camera2DFollow's Update from moving the camera, so this coroutine
        // can place it directly.
        yield return WaitFor.EndOfFrame;
        cam.target = null;
        cam.damping = 0;

        // At 2.5 units per second, z falls from 22 to 2 in about 8 seconds. The next loop covers
        // the last 2 units in about 2 seconds.
        float zValue = 22;
        //move
        while(zValue > 2)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y, zValue);
            zValue -= Time.deltaTime * 2.5f;

            if(zValue > 14)
            {
                cam.transform.position = new Vector3(-93f, -37f, -25);
            }
            else if(zValue > 4)
            {
                cam.transform.position = new Vector3(-93f, -37f, -25);
            }
            else
            {
                cam.transform.position = new Vector3(-130f, -70f, -74f);
                transform.GetChild(0).gameObject.SetActive(true);
            }
            yield return WaitFor.Seconds(Time.deltaTime);
        }

        humSource.Stop();
        brakeSource.Play();

        while(zValue > 0)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y, zValue);
            zValue -= Time.deltaTime;
            yield return WaitFor.Seconds(Time.deltaTime);
        }

        yield return WaitFor.Seconds(1);

        Transform player = GameObject.Find("Player").transform;
        Vector3 pos = player.position;
        // Rounding x and y snaps the player to whole-unit positions, and z 0 puts them back on the
        // play plane.
        player.position = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), 0);

        cam.target = player;
        cam.damping = .5f;

        yield return WaitFor.EndOfFrame;

        gameHud.isAnimating = gameHud.freeze = false;
    }

    /// <summary>
    /// Called when the player touches the end trigger. It always frames the cabin, but starts
    /// EndAnim only when every bonus level is solved and no EndAnimed flag is saved.
    /// </summary>
    public void ShouldEndAnim()
    {
        cam.target = cabinCamTarget;
        if(gameHud.levelsBoniSolved == gameHud.levelsBoni.Count && !saveData.positions.ContainsKey("EndAnimedx"))
        {
            StartCoroutine(EndAnim());
        }
    }

    public void SetPlayerAsCamTarget()
    {
        // Ignored during an animation, so leaving the trigger can't take the camera from a running
        // sequence.
        if(!gameHud.isAnimating)
        {
            Transform player = GameObject.Find("Player").transform;
            cam.target = player;
        }
    }

    /// <summary>
    /// Deactivates most of the world for the ending and shows the world map image. It keeps the
    /// waterfall, the alternate water, the level Pipes objects and Boni's Rocks.
    /// </summary>
    void HideStuff()
    {
        foreach(Transform child in GameObject.Find("AestheticGarbage").transform)
        {
             if(child.name != "Waterfall" && child.name != "Aesthetic-WaterAlt")
             {
                child.gameObject.SetActive(false);
             }
        }

        // Level End holds its pieces one level down. Other children of Levels are groups whose
        // levels hold their pieces two levels down.
        foreach(Transform child in GameObject.Find("Levels").transform)
        {
            if(child.name == "Level End")
            {
                foreach(Transform child1 in child.transform)
                {
                     if(child1.name != "Pipes")
                     {
                        child1.gameObject.SetActive(false);
                     }
                }
            }
            else
            {
                foreach(Transform child1 in child.transform)
                {
                    foreach(Transform child2 in child1)
                    {
                        if(child2.name != "Pipes")
                        {
                            child2.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }

        foreach(Transform child in GameObject.Find("Boni").transform)
        {
            if(child.name == "BoniLevels")
            {
                foreach(Transform child1 in child.transform)
                {
                    foreach(Transform child2 in child1)
                    {
                        if(child2.name != "Pipes")
                        {
                            child2.gameObject.SetActive(false);
                        }
                    }
                }
            }
            else if(child.name == "Aesthetic")
            {
                foreach(Transform child1 in child)
                {
                    if(child1.name != "Rocks")
                    {
                        child1.gameObject.SetActive(false);
                    }
                }  
            }
            else
            {
                // Any other Boni child, including Colliders, is hidden entirely.
                child.gameObject.SetActive(false);
            }
        }

        // GameObject.Find only matches active objects, so Citizens must be active when this runs.
        GameObject.Find("Citizens").SetActive(false);

        worldMapImage.gameObject.SetActive(true);
    }

    /// <summary>
    /// Plays the departure. It saves EndAnimed, strips the scene, carries the player along on this
    /// object and moves z from 0 to -8. It then fires the Depart animation, shows two end panels
    /// and loads scene index 1.
    /// </summary>
    IEnumerator EndAnim()
    {
        gameHud.isAnimating = true;

        yield return WaitFor.Seconds(.5f);
        gameHud.freeze = true;

        saveData.AddPosition("EndAnimed", Vector3.zero);
        saveData.SavePositions();

        bridge.SetActive(false);
        citizens.SetActive(true);

        HideStuff();

        yield return WaitFor.Seconds(3);

        cam.target = camTarget;
        // Damping 30 makes the camera drift slowly toward camTarget.
        cam.damping = 30;
        // Parenting carries the player with the ship through the z moves and the animation.
        GameObject.Find("Player").transform.SetParent(transform);

        humSource.Play();
        waterEmergeSource.Play();


        yield return WaitFor.Seconds(4);

        float zValue = 0;

        //move
        while(transform.position.z > -6)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y, zValue);
            zValue -= Time.deltaTime;
            yield return WaitFor.Seconds(Time.deltaTime);
        }

        humSource.Stop();
        brakeSource.Play();

        // About 2 more seconds reach -8 while the brake sound plays.
        while(transform.position.z > -8)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y, zValue);
            zValue -= Time.deltaTime;

            yield return WaitFor.Seconds(Time.deltaTime);
        }

        smallBoatToHide.SetActive(false);

        Animator anim = GetComponent<Animator>();
        anim.enabled = true;
        anim.SetTrigger("Depart");
        
        steamSource.Play();

        // Waits until the slowly damped camera's z is within 80 units of camTarget's z.
        while(cam.transform.position.z > camTarget.position.z + 80)
        {
            yield return null;
        }

        // Timing: the first panel shows for 8 seconds, then a 4-second gap, then the second panel
        // for 4 seconds, then the scene loads.
        endCanvas.GetChild(0).gameObject.SetActive(true);

        yield return WaitFor.Seconds(8);

        endCanvas.GetChild(0).gameObject.SetActive(false);

        yield return WaitFor.Seconds(4);

        endCanvas.GetChild(1).gameObject.SetActive(true);

        yield return WaitFor.Seconds(4);

        SceneManager.LoadScene(1);
    }
}

/*
 * Forwards player collisions to LevelSet3. Touching asks it to frame the cabin and possibly start
 * the ending; leaving restores the player as camera target.
 */
using UnityEngine;

public class LevelSet3EndTrigger : MonoBehaviour
{
    public LevelSet3 levelSet3;

    void Start()
    {
        if(levelSet3 == null)
        {
            // If the root's first child has no LevelSet3, falls back to an object named
            // LevelSet3Child.
            levelSet3 = transform.root.GetChild(0).GetComponent<LevelSet3>();
        }
        if(levelSet3 == null)
        {
            levelSet3 = GameObject.Find("LevelSet3Child").GetComponent<LevelSet3>();
        }
    }

    void OnCollisionEnter(Collision col)
    {

        if(col.transform.tag == "Player")
        {
            levelSet3.ShouldEndAnim();
        }
        
    }

    void OnCollisionExit(Collision col)
    {
        if(col.transform.tag == "Player")
        {
            levelSet3.SetPlayerAsCamTarget();
        }
    }
}

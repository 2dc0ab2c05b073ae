/*
 * Makes LevelSet3 recount solved bonus levels when the player touches this collider, after a
 * coroutine waits three end-of-frame points.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelTriggerSet3 : MonoBehaviour
{
    public LevelSet3 levelSet3;

    void OnCollisionEnter(Collision col)
    {
        if(col.transform.tag == "Player")
        {
            StartCoroutine(SetGate());
        }
    }

    IEnumerator SetGate()
    {
        // The three-frame delay lets changes made in the same and next frames land before
        // IsEnabled reads completedPuzzles.
        yield return WaitFor.EndOfFrame;
        yield return WaitFor.EndOfFrame;
        yield return WaitFor.EndOfFrame;

        // The lookup happens here on first use, with the same fallbacks as LevelSet3EndTrigger.
        if(levelSet3 == null)
        {
            levelSet3 = transform.root.GetChild(0).GetComponent<LevelSet3>();
        }
        if(levelSet3 == null)
        {
            levelSet3 = GameObject.Find("LevelSet3Child").GetComponent<LevelSet3>();
        }

        levelSet3.IsEnabled();
    }
}

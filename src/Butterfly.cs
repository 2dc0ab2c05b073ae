/*
 * Animates a butterfly sprite with bursts of wing flaps while it is visible. Start launches an
 * endless coroutine that waits a random 2 to 5 seconds, then swaps between two sprites five times
 * at .05-second steps, ending on butterfly1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Butterfly : MonoBehaviour
{
    public Sprite butterfly1;
    public Sprite butterfly2;
    private SpriteRenderer spriteRenderer;

    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        StartCoroutine(FlapWings());
    }

    IEnumerator FlapWings()
    {
        while(true)
        {
            // Yielding a frame first keeps the endless loop from spinning inside a single frame
            // while the sprite is off screen.
            yield return null;
            if(spriteRenderer.isVisible)
            {
                // Visibility is checked only before this wait, so the flap still plays if the
                // sprite leaves view during it.
                float time = Random.Range(2f, 5f);
                yield return WaitFor.Seconds(time);

                spriteRenderer.sprite = butterfly2;
                yield return WaitFor.Seconds(.05f);
                spriteRenderer.sprite = butterfly1;
                yield return WaitFor.Seconds(.05f);
                spriteRenderer.sprite = butterfly2;
                yield return WaitFor.Seconds(.05f);
                spriteRenderer.sprite = butterfly1;
                yield return WaitFor.Seconds(.05f);
                spriteRenderer.sprite = butterfly2;
                yield return WaitFor.Seconds(.05f);
                spriteRenderer.sprite = butterfly1;
            }
        }
    }
}

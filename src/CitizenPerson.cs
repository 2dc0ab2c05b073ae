/*
 * Shows a citizen only within a range of solved-puzzle counts and turns its sprite toward the
 * player. Start finds the child named sprite, subscribes IsEnabled to GameHud.solvedPuzzle and
 * runs it once. IsEnabled toggles that child and, once disableNum is reached, unsubscribes and
 * deactivates the whole object. Update picks a forward or side sprite from where the player
 * stands.
 */
using UnityEngine;

public class CitizenPerson : MonoBehaviour
{
    public Sokoban.GameHud gameHud;
    public SpriteRenderer spriteRenderer;
    public Sprite facingForwardSad;
    public Sprite facingForwardHappy;
    public Sprite facingSideSad;
    public Transform player;
    GameObject spriteObj;
    public int enableNum;
    public int disableNum;

    void Start()
    {
        if(gameHud == null)
        {
            gameHud = GameObject.Find("GameHud").GetComponent<Sokoban.GameHud>();
        }
        // If several children are named sprite, the last one found is used.
        foreach(Transform child in transform)
        {
            if(child.name == "sprite")
            {
                spriteObj = child.gameObject;
            }
        }

        gameHud.solvedPuzzle += IsEnabled;

        IsEnabled();
    }

    void IsEnabled()
    {
        // Example: with enableNum 3 and disableNum 6, the sprite shows at 3 to 5 solved puzzles
        // and the citizen is removed at 6.
        if(gameHud.completedPuzzles.Count >= enableNum)
        {
            spriteObj.SetActive(true);
        }
        else
        {
            spriteObj.SetActive(false);
        }

        if(gameHud.completedPuzzles.Count >= disableNum)
        {
            // Unsubscribing before deactivation stops later solvedPuzzle events from calling into
            // the disabled object.
            gameHud.solvedPuzzle -= IsEnabled;
            gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if(spriteRenderer.isVisible)
        {
            // The side view needs the player within .25 units vertically and more than .25 units
            // to one side. Inside that horizontal band the sprite is left unchanged.
            if(facingSideSad != null && player.position.y < transform.position.y + .25f && player.position.y > transform.position.y - .25f)
            {
                if(player.position.x < transform.position.x - .25f)
                {
                    spriteRenderer.sprite = facingSideSad;
                    spriteRenderer.transform.localScale = new Vector3(1, 1, 1);
                }
                else if(player.position.x > transform.position.x + .25f)
                {
                    spriteRenderer.sprite = facingSideSad;
                    // A negative x scale mirrors the side sprite for a player on the other side.
                    spriteRenderer.transform.localScale = new Vector3(-1, 1, 1);
                }
            }
            else
            {
                spriteRenderer.sprite = facingForwardSad;
            }
        }
    }
}

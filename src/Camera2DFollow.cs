/*
 * Moves the camera toward a target with SmoothDamp. For the player it holds an offset below and
 * behind them; for the named gate objects it uses fixed framing points. Start places the camera
 * from a saved player position in GameHud, or else at a default spot. Other scripts steer the
 * camera by setting target, damping and follow.
 */
using UnityEngine;

public class Camera2DFollow : MonoBehaviour
{
	public Transform target;
	[HideInInspector]
	public float damping = .5f;
	[HideInInspector]
	public bool follow = true;
	Vector3 currentVelocity;
	public Sokoban.GameHud gameHud;

	void Awake()
	{
		// A stored aaOn of 0 turns off the post-processing component. 0 is also what GetInt
		// returns when the key is missing.
		if(PlayerPrefs.GetInt("aaOn") == 0)
		{
			GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().enabled = false;
		}
	}

	void Start()
	{
		// Detaching from any parent stops a parent's movement from shifting the camera's world
		// position.
		transform.parent = null;

		// Only the x key is tested, and the y and z entries are read without a check.
		if(gameHud.positions.ContainsKey("PlayerPositionx"))
		{
			Vector3 pos = new Vector3(gameHud.positions["PlayerPositionx"], gameHud.positions["PlayerPositiony"], gameHud.positions["PlayerPositionz"]);
			transform.position = new Vector3(pos.x, pos.y - 1.4f,-14);
		}
		else
		{
	    	transform.position = new Vector3(18, -12.4f, -14);
		}
	}

	void Update()
	{
		// Restores damping to .5 whenever the final pipe is active and the player is the target.
		// This undoes slower values, such as the 30 that LevelSet3 sets for its ending.
		if(gameHud.finalPipe != null && gameHud.finalPipe.gameObject.activeSelf && target != null && target.tag == "Player")
		{
			damping = .5f;
		}

		if(target != null && !gameHud.isPaused && follow)
		{
			Vector3 targetPosition;
			if(target.tag == "Player")
			{
				targetPosition = target.position + new Vector3(0,-1.4f, -14);
			}
			else if(target.name == "Gates 1")
			{
				targetPosition = new Vector3(35, 13, -8);
			}
			else if(target.name == "Gates 2")
			{
				targetPosition = new Vector3(45, 20.5f, -8);
			}
			else if(target.name == "Gates 3")
			{
				targetPosition = new Vector3(64, 34.5f, -8);
			}
			else if(target.name == "Gates 4")
			{
				targetPosition = new Vector3(36, 54, -8);
			}
			else if(target.name == "Gates 5")
			{
				targetPosition = new Vector3(-1.5f, 26.5f, -8);
			}
			else if(target.name == "Gate End")
			{
				targetPosition = new Vector3(-36, 28, -8);
			}
			else
			{
				targetPosition = target.position + new Vector3(0, -1.4f, 0);
			}
			// damping is SmoothDamp's smooth time: larger values lag further behind, and 0 gives a
			// near-instant snap.
			transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref currentVelocity, damping);
		}
	}
}

/*
 * Drives one pushable multi-tile block on a grid, where z is height: positive z is below the board
 * and negative z is above it. CanMove uses raycasts and overlap probes to decide whether a push
 * succeeds and which touching blocks, magnet-linked blocks and riders go with it. ShouldRotate,
 * CheckDownwardPath and CheckUpwardPath decide whether the block tips over an axis tile, tips
 * partway and swings back, or only slides. PreMovePhaseOne settles those flags across a magnet
 * group, PreMovePhaseTwo fixes the step, and the move coroutine animates it, drops the block cell
 * by cell while it is unsupported, and snaps it to the grid. InHole drops a block whose whole
 * group lies over open holes, and parallel undo lists hold one pose per step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Sokoban
{
	/// <summary>
	/// Per-push state lives in fields shared by ShouldRotate, CanMove and its path helpers, the
	/// PreMove phases and move. ResetPushState clears that state, and OnEnable also runs it.
	/// </summary>
	public class CubeController : MonoBehaviour
	{
		/// <summary>
		/// Copied from PlayerController.moveSpeed in Start. Each lerp adds Time.deltaTime times
		/// this value, so a step lasts 1/moveSpeed seconds and each fall cell lasts two thirds of
		/// that.
		/// </summary>
		private float moveSpeed;
	
		/// <summary>
		/// True from the start of move until the block has snapped and finished any fall.
		/// CanOtherCrateMove refuses to push a block in this state, and addToUndoStack waits for it
		/// to clear.
		/// </summary>
		[HideInInspector]
		public bool isMoving;
	
		/// <summary>
		/// Lerp endpoints of the current step. PreMovePhaseTwo sets both, InHole reuses them for a
		/// drop, and the fall loop in move advances endPosition by one unit in z for each cell
		/// fallen.
		/// </summary>
		private Vector3 startPosition;
	
		[HideInInspector]
		public Vector3 endPosition;
	
		/// <summary>
		/// Shared lerp parameter of move, set back to 0 for the step and for each fall cell. Inside
		/// foreach loops in this class, a Transform that is also named t hides it.
		/// </summary>
		private float t;
		/// <summary>
		/// Mask for most raycasts and overlap probes here. The probes in CheckHoles, InHole and
		/// several in CanMove pass no mask, so they see every layer.
		/// </summary>
		public LayerMask rayCastMask;
		/// <summary>
		/// Axis of the 90 degree turn in move. ShouldRotate sets it from the push direction (up
		/// gives right, down gives left, left gives up, right gives down), or AssignAxis copies it;
		/// zero means no tipping.
		/// </summary>
		[HideInInspector]
		public Vector3 rotateDir = Vector3.zero;
		/// <summary>
		/// Pivot the block tips around. Null means the push slides the block, and CanMove picks its
		/// sliding or tipping branch on this.
		/// </summary>
		[HideInInspector]
		public GameObject axisTile;
		/// <summary>
		/// Set when another block's check found this one in contact and movable (CanOtherCrateMove)
		/// or as a magnet link. CanMove reads it on cubeToCheck to see whether a blocker will clear
		/// the way.
		/// </summary>
		[HideInInspector]
		public bool shouldMove;
		/// <summary>
		/// Set when every tile that would swing ahead of the axis lands over an open hole. CanMove
		/// then stops a block of fewer than five tiles from pushing crates met by tiles ahead of
		/// the axis.
		/// </summary>
		[HideInInspector]
		public bool rotateIntoHole;
		/// <summary>
		/// The last tile ShouldRotate found more than half a cell ahead of the axis. While it is
		/// set, CanMove and MagnetRotationPath skip CheckUpwardPath.
		/// </summary>
		private GameObject aheadChild;
		/// <summary>
		/// Axis position minus block position, written by AssignAxis. PreMovePhaseTwo shifts the
		/// pivot by these values onto the axis, and move shifts it back after the step.
		/// </summary>
		[HideInInspector]
		public float offsetX;
		[HideInInspector]
		public float offsetY;
		[HideInInspector]
		public float offsetZ;
	
		/// <summary>
		/// Tiles that ShouldRotate matches against the axis and against the leading tile. Each one
		/// in line with the leading tile adds to the swing path.
		/// </summary>
		public GameObject[] jointTiles;
	
		/// <summary>
		/// Block found in a tile's swing path by the path checks. Later in CanMove it decides
		/// whether the tip may complete, unless it is already marked to move.
		/// </summary>
		private CubeController cubeToCheck;
	
		/// <summary>
		/// False when the tip is blocked partway; move then swings the block back once t passes
		/// rotatePercent.
		/// </summary>
		private bool doRotation = true;
		/// <summary>
		/// False when the block may not start tipping at all. move then only slides it and plays
		/// the push sound.
		/// </summary>
		private bool rotateAtAll = true;
		/// <summary>
		/// Fraction of the step at which a blocked tip turns back. RotatePercentage only ever
		/// lowers it, and CheckDownwardPath caps it at 0.5.
		/// </summary>
		private float rotatePercent = 1f;
	
		/// <summary>
		/// Blocks this one marked to move with it, either because they touch it in the push
		/// direction or because they are its magnet links.
		/// </summary>
		[HideInInspector]
		public List<CubeController> cubesPushed = new List<CubeController>();
	
		/// <summary>
		/// Blocks already visited while walking the magnet chain in CanMove, so each one gets the
		/// axis once and the walk ends.
		/// </summary>
		private List<GameObject> cubesChecked = new List<GameObject>();
		/// <summary>
		/// Parallel per-step history. Entry i of undoPositions, undoRotations and each S tile's
		/// list all describe the same step, and UndoRedo, Restart, DeleteAltHistory and
		/// addToUndoStack keep them aligned.
		/// </summary>
		[HideInInspector]
		public List<Vector3> undoPositions = new List<Vector3>();
		[HideInInspector]
		public List<Vector3> undoRotations = new List<Vector3>();
		/// <summary>
		/// Filled in Awake from every child when isS is set, so those children's own local
		/// positions are restored and recorded along with the block.
		/// </summary>
		[HideInInspector]
		public List<STilePosition> sTiles = new List<STilePosition>();
		/// <summary>
		/// Set on a block resting on top of this one when CanMove carries it along. When CanMove's
		/// rays hit this block's cubeBelow, or that block's cubeBelow, it does not try to push
		/// them.
		/// </summary>
		[HideInInspector]
		public CubeController cubeBelow;
		[HideInInspector]
		public bool pushedByPlayer;
		/// <summary>
		/// True while InHole runs; a collision with the player in this state kills the player.
		/// </summary>
		[HideInInspector]
		public bool isFalling;
		/// <summary>
		/// Local pose captured in Awake. InitPosition and Restart restore it.
		/// </summary>
		[HideInInspector]
		public Vector3 initialPosition;
		[HideInInspector]
		public Vector3 initialRotation;
		public PlayerController player;
		public GameHud gameHud;
		[HideInInspector]
		public WaterController water;
		private AudioSource audioSource;
		private AudioClip pushSound;
		private AudioClip rotateUpSound;
		private AudioClip rotateDownSound;
		private AudioClip hitMetalSound;
		private AudioClip hitHedgeSound;
		private AudioSource metalClangSource;
		/// <summary>
		/// Blocks whose CanMove has already run with the magnet pass during this push; later hits
		/// on them skip that pass.
		/// </summary>
		private List<GameObject> magnetsChecked = new List<GameObject>();
		/// <summary>
		/// True selects the metal clang when a blocked tip swings back. RotatePercentage sets it
		/// from the obstacle that fixed rotatePercent, where tiles count as metal;
		/// CheckDownwardPath sets it false for a Wall-tagged block just ahead and below.
		/// </summary>
		private bool hitMetal = true;
		/// <summary>
		/// totalTiles and tilesInHole are InHole's running counts over this block and its magnet
		/// links. selfTiles is this block's own Tile count from Awake, and CheckHoles and InHole
		/// write selfTilesInHole.
		/// </summary>
		private int totalTiles;
		private int tilesInHole;
		private int selfTiles;
		[HideInInspector]
		public int selfTilesInHole;
		/// <summary>
		/// Marks a block whose children carry STilePosition data and whose pivot PreMovePhaseOne
		/// may move.
		/// </summary>
		public bool isS;
		public bool isL;
	
		private void Awake()
		{
			water = GetComponent<WaterController>();

			if (player == null)
			{
				player = GameObject.Find("Player").GetComponent<PlayerController>();
			}
	
			if (gameHud == null)
			{
				gameHud = GameObject.Find("GameHud").GetComponent<GameHud>();
			}

			// Sounds and the clang source come from the GameHud rather than being set on each
			// block.
			metalClangSource = gameHud.hitMetalSource;
			pushSound = gameHud.pushSound;
			rotateUpSound = gameHud.rotateUpSound;
			rotateDownSound = gameHud.rotateDownSound;
			hitMetalSound = gameHud.hitMetalSound;
			hitHedgeSound = gameHud.hitHedgeSound;
	
			// Only Tile-tagged children are counted, but with isS set an STilePosition is taken
			// from every child.
			foreach (Transform t in transform)
			{
				if (t.gameObject.tag == "Tile")
				{
					totalTiles++;
				}

				if (isS)
				{
					sTiles.Add(t.GetComponent<STilePosition>());
				}
			}
	
			initialPosition = endPosition = transform.localPosition;
			initialRotation = transform.localEulerAngles;
			// InHole overwrites totalTiles with group totals, so selfTiles keeps this block's own
			// count.
			selfTiles = totalTiles;
		}
	
		private void Start()
		{
			// In Unity every Awake in a loaded scene runs before any Start, so this source is read
			// after all Awake calls.
			audioSource = gameHud.movePipeSource;
			moveSpeed = PlayerController.moveSpeed;
		}
	
		private void OnEnable()
		{
			// A re-enabled block starts with no leftover push flags.
			ResetPushState();
		}

		private void OnDisable()
		{
			// Both counts are rebuilt the next time CheckHoles or InHole runs.
			tilesInHole = 0;
			selfTilesInHole = 0;
		}

		/// <summary>
		/// Returns the block and its S tiles to the spawn pose without touching history. Restart
		/// does the same but also appends that pose as a history entry.
		/// </summary>
		public void InitPosition()
		{
			transform.localPosition = initialPosition;
			transform.localEulerAngles = initialRotation;

			if (isS)
			{
				foreach (STilePosition s in sTiles)
				{
					s.transform.localPosition = s.initialPosition;
				}
			}
		}
	
		/// <summary>
		/// Only a block that InHole is dropping (isFalling) kills the player it touches.
		/// </summary>
		private void OnCollisionEnter(Collision other)
		{
			if (isFalling)
			{
				if (other.gameObject.tag == "Player")
				{
					player.Die();
				}
			}
		}

		public void ClearSTiles()
		{
			if (isS)
			{
				foreach (STilePosition s in sTiles)
				{
					s.undoPositions.Clear();
				}
			}
		}
	
		/// <summary>
		/// Sets every push field back to its no-push value: no axis, full tipping allowed,
		/// turn-back fraction 1, zero offsets, and no pushed or checked blocks.
		/// </summary>
		public void ResetPushState()
		{
			magnetsChecked.Clear();
			rotateDir = Vector3.zero;
			axisTile = null;
			rotateAtAll = true;
			doRotation = true;
			shouldMove = false;
			cubeToCheck = null;
			cubesPushed.Clear();
			cubeBelow = null;
			pushedByPlayer = false;
			rotatePercent = 1f;
			offsetX = 0f;
			offsetY = 0f;
			offsetZ = 0f;
			rotateIntoHole = false;
			aheadChild = null;
			hitMetal = true;
		}
	
		public void UndoRedo(int index)
		{
			// Accepts only an index below undoPositions.Count. With 3 entries, index 2 restores
			// the last one and index 3 does nothing; CheckHoles then recounts selfTilesInHole for
			// the restored pose.
			if (index + 1 <= undoPositions.Count)
			{
				transform.localPosition = undoPositions[index];
				transform.localEulerAngles = undoRotations[index];
	
				if (isS)
				{
					foreach (STilePosition s in sTiles)
					{
						s.transform.localPosition = s.undoPositions[index];
					}
				}

				CheckHoles();
			}
		}

		public void Restart()
		{
			transform.localPosition = initialPosition;
			// Appends the spawn pose as a new entry instead of clearing the lists, so all of them
			// stay the same length.
			undoPositions.Add(initialPosition);
			transform.localEulerAngles = initialRotation;
			undoRotations.Add(initialRotation);
	
			if (isS)
			{
				foreach (STilePosition s in sTiles)
				{
					s.transform.localPosition = s.initialPosition;
					s.undoPositions.Add(s.initialPosition);
				}
			}

			CheckHoles();
		}
	
		public void DeleteAltHistory(int index, int difference)
		{
			// Removes difference entries starting at index from every parallel list; index 4 with
			// difference 2 drops entries 4 and 5. RemoveRange throws if that range runs past the
			// end.
			undoPositions.RemoveRange(index, difference);
			undoRotations.RemoveRange(index, difference);
	
			if (isS)
			{
				foreach (STilePosition s in sTiles)
				{
					s.undoPositions.RemoveRange(index, difference);
				}
			}
		}
	
		public void ShouldRotate(GameObject axis, Vector3 dir)
		{
			// tips becomes true only when the push should tip the block, and only then does this
			// method set axisTile and rotateDir; otherwise it leaves them as they were.
			bool tips = false;
	
			GameObject jointHit = null;
	
			// Finds a joint tile in line with the axis across the push: same y for vertical
			// pushes, same x for horizontal ones. A match that also shares the axis z ends the
			// search; otherwise the last in-line match is kept.
			foreach (GameObject g in jointTiles)
			{
				if (dir == Vector3.up || dir == Vector3.down)
				{
					if (FastApprox(axis.transform.position.y, g.transform.position.y, .25f))
					{
						jointHit = g;
	
						if (FastApprox(axis.transform.position.z, g.transform.position.z, .25f))
						{
							break;
						}
					}
				}
				else if (dir == Vector3.right || dir == Vector3.left)
				{
					if (FastApprox(axis.transform.position.x, g.transform.position.x, .25f))
					{
						jointHit = g;
	
						if (FastApprox(axis.transform.position.z, g.transform.position.z, .25f))
						{
							break;
						}
					}
				}
			}
	
			// A matching joint raised above the board (z below -0.5) rules out tipping. With no
			// match, none of the path counting runs and tips stays false.
			if (jointHit != null && jointHit.transform.position.z < -.5f)
			{
				rotateAtAll = false;
			}
			else if (jointHit != null)
			{
				float magnetPath = 0f;
				float rotatePath = 0f;
				float holePath = 0f;
	
				// rayDistance is how far a tile lies ahead of the axis along the push, and
				// magnetPath keeps the largest such value. A tile more than half a cell ahead adds
				// 1 to rotatePath and 1 to holePath for each WallPlayer collider at it, the tag
				// CheckHoles counts as a hole.
				foreach (Transform t in transform)
				{
					if (t.gameObject.tag == "Tile")
					{
						float rayDistance = 0f;
	
						if (dir == Vector3.right)
						{
							rayDistance = t.position.x - axis.transform.position.x;
						}
						else if (dir == Vector3.left)
						{
							rayDistance = axis.transform.position.x - t.position.x;
						}
						else if (dir == Vector3.up)
						{
							rayDistance = t.position.y - axis.transform.position.y;
						}
						else if (dir == Vector3.down)
						{
							rayDistance = axis.transform.position.y - t.position.y;
						}
	
						if (magnetPath < rayDistance)
						{
							magnetPath = rayDistance;
						}
	
						if (rayDistance > .5f)
						{
							rotatePath++;
							aheadChild = t.gameObject;
	
							bool addHolePath = false;
	
							Collider[] tilesToCheck = Physics.OverlapSphere(t.position, .25f);
	
							foreach (Collider c in tilesToCheck)
							{
								if (c.tag == "WallPlayer")
								{
									holePath++;
									addHolePath = true;
								}
							}
	
							// A Tile one unit below the hole (+z) takes that count back, so a
							// filled hole does not count.
							if (addHolePath)
							{
								foreach (Collider c in Physics.OverlapSphere(t.position + Vector3.forward, .25f))
								{
									if (c.tag == "Tile")
									{
										holePath--;
									}
								}
							}
						}
					}
				}
	
				// Joint tiles in line with the leading tile (same x for vertical pushes, same y
				// for horizontal) are counted into both paths the same way.
				if (aheadChild != null)
				{
					foreach (GameObject g in jointTiles)
					{
						bool linedUp = false;
	
						if (dir == Vector3.up || dir == Vector3.down)
						{
							if (FastApprox(aheadChild.transform.position.x, g.transform.position.x, .25f))
							{
								linedUp = true;
							}
						}
						else if (dir == Vector3.right || dir == Vector3.left)
						{
							if (FastApprox(aheadChild.transform.position.y, g.transform.position.y, .25f))
							{
								linedUp = true;
							}
						}
	
						if (linedUp)
						{
							rotatePath++;
	
							bool addHolePath = false;
	
							Collider[] tilesToCheck = Physics.OverlapSphere(g.transform.position, .25f);
	
							foreach (Collider c in tilesToCheck)
							{
								if (c.tag == "WallPlayer")
								{
									holePath++;
									addHolePath = true;
								}
							}
	
							if (addHolePath)
							{
								Collider[] sTilesToCheck = Physics.OverlapSphere(g.transform.position + Vector3.forward, .25f);
								
								foreach (Collider c in sTilesToCheck)
								{
									if (c.tag == "Tile")
									{
										holePath--;
									}
								}
							}
						}
					}
				}
	
				// Tipping needs every swinging tile over an open hole. With two tiles ahead, both
				// over holes and nothing beneath, rotatePath is 2 and holePath is 2, so the block
				// tips; if one hole is filled below, holePath is 1 and it does not. With no tile
				// ahead both counts are 0, and the block also tips.
				if (rotatePath == holePath)
				{
					tips = true;
					rotateIntoHole = true;
					doRotation = true;
				}
	
				// A tile more than one cell ahead (magnetPath over 1.25) can only tip partway. It
				// turns back at 1/magnetPath of the step, so 0.5 for a tile two cells ahead; if
				// the holes do not all line up, tipping is ruled out.
				if (magnetPath > 1.25f)
				{
					if (rotatePath == holePath)
					{
						tips = true;
						rotateIntoHole = true;
						doRotation = false;
						rotatePercent = 1f / magnetPath;
					}
					else
					{
						rotateAtAll = false;
					}
				}
			}
			
			if (tips)
			{
				axisTile = axis;
	
				if (dir == Vector3.up)
				{
					rotateDir = Vector3.right;
				}
				else if (dir == Vector3.down)
				{
					rotateDir = Vector3.left;
				}
				else if (dir == Vector3.left)
				{
					rotateDir = Vector3.up;
				}
				else if (dir == Vector3.right)
				{
					rotateDir = Vector3.down;
				}
			}
		}
	
		/// <summary>
		/// True when a and b differ by at most threshold, with the edges included. With threshold
		/// 0.25, 1.2 against 1 gives true and 1.3 against 1 gives false.
		/// </summary>
		private bool FastApprox(float a, float b, float threshold)
		{
			float distance = a - b;
	
			if (distance < 0f)
			{
				distance *= -1f;
			}
			
			if (distance <= threshold)
			{
				return true;
			}
	
			return false;
		}
	
		/// <summary>
		/// Checks whether this block, and everything it would push or drag, can move one cell in
		/// the given direction. On success it adds itself to player.cubesToMove. Along the way it
		/// sets the rotation flags that move() reads, so ResetPushState must run before each new
		/// check.
		/// </summary>
		public bool CanMove(Vector3 direction, bool checkMagnets)
		{
			// A pivot below the board (z above 0.5) rules out tipping, so such a block can only
			// slide.
			if (transform.position.z > .5f)
			{
				rotateAtAll = false;
			}
	
			RaycastHit hit;
	
			// Sliding push: a sunk tile in the pivot's column (same x) blocks the block unless a
			// ray from the board cell above it hits another object's WallPlayer collider within
			// one cell. A miss, or a hit on this block, also returns false.
			if (axisTile == null)
			{
				foreach (Transform t in transform)
				{
					if (t.gameObject.tag == "Tile")
					{
						float rayDistance = 1f;
	
						if (t.transform.position.z > .5f)
						{
							if (FastApprox(t.position.x, transform.position.x, .25f))
							{
								if (Physics.Raycast(new Vector3(t.position.x, t.position.y, 0f), direction, out hit, rayDistance))
								{
									if (hit.transform.gameObject != transform.gameObject)
									{
										if (hit.collider.tag == "WallPlayer")
										{
											continue;
										}
										else
										{
											return false;
										}
									}
								}

								return false;
							}
						}
					}
				}
			}
	
			// Tipping push: a raised tile reaches 1 plus its rounded height (z -2 gives 3). A tile
			// reaching more than 1.25 takes CheckDownwardPath unless it lies behind the axis;
			// other tiles take CheckUpwardPath while ShouldRotate found no leading tile.
			if (axisTile != null)
			{
				foreach (Transform t in transform)
				{
					if (t.gameObject.tag == "Tile")
					{
						float rayDistance = 1f;
	
						if (t.position.z < -.5f)
						{
							rayDistance += Mathf.Round(-t.position.z);
						}
	
						if (rayDistance > 1.25f && BehindAxis(direction, t.position, axisTile.transform.position) == false)
						{
							CheckDownwardPath(direction, t, rayDistance);
						}
						else if (aheadChild == null)
						{
							CheckUpwardPath(direction, t, rayDistance);
						}
					}
				}
			}
	
			foreach (Transform t in transform)
			{
				if (t.gameObject.tag == "Tile")
				{
					// pipeAbove marks a tile on the axis line across the push. Such a tile gets
					// the straight-line checks below even while the block tips, and so does every
					// tile when the block slides or its tip is blocked or ruled out.
					bool pipeAbove = false;
	
					if (axisTile != null)
					{
						if (direction == Vector3.up || direction == Vector3.down)
						{
							if (FastApprox(axisTile.transform.position.y, t.position.y, .25f))
							{
								pipeAbove = true;
							}
						}
						else
						{
							if (FastApprox(axisTile.transform.position.x, t.position.x, .25f))
							{
								pipeAbove = true;
							}
						}
					}
	
					if (axisTile == null || doRotation == false || rotateAtAll == false || pipeAbove)
					{
						float rayDistance = 1f;
	
						if (t.position.z < -.5f)
						{
							rayDistance += Mathf.Round(-t.position.z);
						}
	
						// For a sunk tile, tipping is ruled out if the object one cell behind also
						// has a part two levels above this tile (z minus 2).
						if (t.position.z > .5f)
						{
							if (Physics.Raycast(t.position, -direction, out hit, 1f, rayCastMask))
							{
								Transform h = hit.transform;
								Collider[] tilesToCheck = Physics.OverlapSphere(t.position + new Vector3(0f, 0f, -2f), .25f);
	
								foreach (Collider c in tilesToCheck)
								{
									if (c.transform == h || c.transform.parent == h)
									{
										rotateAtAll = false;
									}
								}
							}
						}
	
						// A tile at board level or below probes one cell ahead. A wall or pipe end
						// there blocks a slide; during a tip it blocks only when it is not sunk
						// and the tile is either on the axis line or ahead of the axis.
						if (rayDistance == 1f)
						{
							if (Physics.Raycast(t.position, direction, out hit, rayDistance, rayCastMask))
							{
								if (hit.transform.gameObject != transform.gameObject)
								{
									if (hit.collider.tag == "Wall" || hit.collider.tag == "WallPipes" || hit.transform.parent.tag == "PipeStart" || hit.transform.parent.tag == "PipeEnd")
									{
										if (hit.distance < 1f)
										{
											if (axisTile != null)
											{
												if (hit.transform.position.z <= .5f)
												{
													if (pipeAbove == false)
													{
														if (AheadOfAxis(direction, t.position, axisTile.transform.position))
														{
															return false;
														}
													}
													else
													{
														return false;
													}
												}
											}
											else
											{
												return false;
											}
										}
									}
									else if (hit.transform.tag == "Crate" || hit.transform.tag == "WallPipe")
									{
										// An unlinked crate or wall pipe is pushed through
										// CanOtherCrateMove, with two exceptions: a small block
										// tipping into a hole meets it ahead of the axis, or a
										// sunk tile meets it at or behind the axis while the tip
										// completes.
										if (water.magnetLinks.Contains(hit.transform.gameObject) == false)
										{
											bool proceed = true;
	
											if (selfTiles < 5)
											{
												if (rotateIntoHole)
												{
													if (axisTile != null)
													{
														if (AheadOfAxis(direction, t.position, axisTile.transform.position))
														{
															proceed = false;
														}
													}
												}
											}
	
											if (t.position.z > .5f)
											{
												if (axisTile != null)
												{
													if (doRotation == true)
													{
														if (AheadOfAxis(direction, t.position, axisTile.transform.position) == false)
														{
															proceed = false;
														}
													}
												}
											}
	
											if (proceed)
											{
												CubeController cc = hit.transform.gameObject.GetComponent<CubeController>();
	
												// The block under this one, and the block under
												// that, are never pushed from here.
												if (cc != null && cc != cubeBelow)
												{
													if (cubeBelow == null || cc != cubeBelow.cubeBelow)
													{
														if (CanOtherCrateMove(cc, direction, hit.distance) == false)
														{
															return false;
														}
													}
												}
											}
										}
									}
								}
							}
						}
	
						// A raised tile probes only one cell ahead. Any obstacle that is not a
						// crate stops the push, and an unlinked crate makes the tip swing back
						// even if that crate can move.
						if (rayDistance > 1f)
						{
							if (Physics.Raycast(t.position, direction, out hit, 1f, rayCastMask))
							{
								if (hit.transform.gameObject != transform.gameObject)
								{
									if (hit.transform.tag == "Crate" || hit.transform.tag == "WallPipe")
									{
										CubeController cc = hit.transform.gameObject.GetComponent<CubeController>();
	
										if (cc != null && cc != cubeBelow)
										{
											if (cubeBelow == null || cc != cubeBelow.cubeBelow)
											{
												if (CanOtherCrateMove(cc, direction, hit.distance) == false)
												{
													return false;
												}
											}
										}
	
										if (water.magnetLinks.Contains(hit.transform.gameObject) == false)
										{
											doRotation = false;
										}
									}
									else
									{
										return false;
									}
								}
							}
						}
					}
				}
			}
	
			// For a player-pushed tipping block, each touching magnet whose stored vector lies off
			// the board plane, or off the axis line across the push, gets this block's axis and
			// has its swing paths checked. The walk then takes every unvisited neighbour of the
			// current magnet and continues from the last of them until none is left.
			if (pushedByPlayer && axisTile != null && water.magnetLinks.Count > 0 && rotateAtAll)
			{
				cubesChecked.Clear();
				cubesChecked.Add(gameObject);

				foreach (KeyValuePair<WaterController, Vector3> magnet in water.magnetsTouching)
				{
					if (cubesChecked.Contains(magnet.Key.gameObject) == false)
					{
						cubesChecked.Add(magnet.Key.gameObject);

						bool chainGoesOn = false;
		
						if (FastApprox(magnet.Value.z, 0f, .25f) == false)
						{
							AssignAxis(magnet.Key.gameObject);
							MagnetRotationPath(magnet.Key.transform, direction);
							chainGoesOn = true;
						}
						else
						{
							if (direction == Vector3.up || direction == Vector3.down)
							{
								if (FastApprox(magnet.Value.y, axisTile.transform.position.y, .25f) == false)
								{
									AssignAxis(magnet.Key.gameObject);
									MagnetRotationPath(magnet.Key.transform, direction);
									chainGoesOn = true;
								}
							}
							else
							{
								if (FastApprox(magnet.Value.x, axisTile.transform.position.x, .25f) == false)
								{
									AssignAxis(magnet.Key.gameObject);
									MagnetRotationPath(magnet.Key.transform, direction);
									chainGoesOn = true;
								}
							}
						}

						WaterController last = magnet.Key;

						while (chainGoesOn)
						{
							chainGoesOn = false;

							foreach (KeyValuePair<WaterController, Vector3> subMagnet in last.magnetsTouching)
							{
								if (cubesChecked.Contains(subMagnet.Key.gameObject) == false && subMagnet.Key.gameObject != gameObject)
								{
									AssignAxis(subMagnet.Key.gameObject);
									MagnetRotationPath(subMagnet.Key.transform, direction);
									cubesChecked.Add(subMagnet.Key.gameObject);
									last = subMagnet.Key;
									chainGoesOn = true;
								}
							}
						}
					}
				}
			}
			
			// Unless it is already marked to move, the block in the swing path lets the tip
			// complete only if one of its tiles sits directly on this block (a tile of this block
			// one unit below, +z) or one of its magnet links will move. A Wall under any of its
			// tiles rules out that first case.
			if (cubeToCheck != null)
			{
				if (cubeToCheck.shouldMove == false)
				{
					bool preMoveable = false;
					bool abort = false;
	
					foreach (Transform child in cubeToCheck.transform)
					{
						if (child.tag == "Tile")
						{
							Collider[] cols = Physics.OverlapSphere(child.position + Vector3.forward, .25f);
	
							foreach (Collider col in cols)
							{
								if (col.transform.tag == "Wall")
								{
									preMoveable = false;
									abort = true;
								}
	
								if (abort == false)
								{
									if (col.transform.parent != null)
									{
										CubeController colCube = col.transform.parent.GetComponent<CubeController>();
	
										if (colCube != null)
										{
											if (colCube == this)
											{
												preMoveable = true;
											}
										}
									}
								}
							}
						}
					}
	
					if (preMoveable == false)
					{
						foreach (GameObject g in cubeToCheck.water.magnetLinks)
						{
							if (g.GetComponent<CubeController>().shouldMove)
							{
								preMoveable = true;
							}
						}
					}
	
					if (preMoveable == false)
					{
						doRotation = false;
					}
				}
			}
	
			// Each magnet link must pass its own CanMove without a further magnet pass; it is then
			// marked to move and listed in cubesPushed. A link without a CubeController stops the
			// push.
			if (checkMagnets)
			{
				foreach (GameObject g in water.magnetLinks)
				{
					CubeController cc = g.GetComponent<CubeController>();
	
					if (cc != null)
					{
						if (cc.CanMove(direction, false) == false)
						{
							return false;
						}
					cubesPushed.Add(cc);
					cc.shouldMove = true;
					}
					else
					{
						return false;
					}
				}
			}

			// Carries riders: another block with a Tile one unit above (-z) one of this block's
			// tiles goes along only if none of its tiles sits on a Wall, none is sunk, and every
			// board-level tile lies over a hole.
			foreach (Transform child in transform)
			{
				if (child.tag == "Tile")
				{
					Collider[] colsTag = Physics.OverlapSphere(child.position + Vector3.back, .25f);

					foreach (Collider col in colsTag)
					{
						if (col.tag == "Tile" && col.transform.parent.gameObject != gameObject)
						{
							bool abortTag = true;

							foreach (Transform subChild in col.transform.parent)
							{
								if (subChild.tag == "Tile")
								{
									Collider[] colsSubTag = Physics.OverlapSphere(subChild.transform.position + Vector3.forward, .25f);

									foreach (Collider colSubTag in colsSubTag)
									{
										if (colSubTag.tag == "Wall")
										{
											abortTag = false;
										}
									}
								}

								if (subChild.position.z > -.5f)
								{
									if (subChild.position.z < .5f)
									{
										bool holeTag = false;

										foreach (Collider c in Physics.OverlapSphere(subChild.position, .25f))
										{
											if (c.tag == "WallPlayer")
											{
												holeTag = true;
											}
										}

										if (holeTag == false)
										{
											abortTag = false;
										}
									}
									else
									{
										abortTag = false;
									}
								}
							}

							// The rider gets this block as cubeBelow. An S rider is pushed only
							// when all its tiles are raised or exactly two lie over holes.
							// Distance 0 marks a movable rider to move, and the result is ignored,
							// so a rider that cannot move does not stop this block.
							if (abortTag)
							{
								if (col.transform.position.z < .5f)
								{
									if (transform.position.z < .5f)
									{
										CubeController firstPreCube = col.transform.parent.GetComponent<CubeController>();
	
										if (firstPreCube != null)
										{
											firstPreCube.cubeBelow = this;
	
											if (firstPreCube.isS)
											{
												bool preMove = true;
	
												foreach (Transform t in firstPreCube.transform)
												{
													if (t.tag == "Tile")
													{
														if (t.position.z > -.5f)
														{
															preMove = false;
														}
													}
												}
	
												firstPreCube.CheckHoles();
	
												if (preMove == false && firstPreCube.selfTilesInHole == 2)
												{
													preMove = true;
												}
	
												if (preMove)
												{
													CanOtherCrateMove(firstPreCube, direction, 0f);
												}
											}
											else
											{
												CanOtherCrateMove(firstPreCube, direction, 0f);
											}
										}
									}
								}
							}
						}
					}
				}
			}
	
			// Without a full tip the block ends the step by sliding, so each tile gets a last
			// one-cell wall check.
			if (rotateAtAll == false || doRotation == false)
			{
				foreach (Transform child in transform)
				{
					if (child.gameObject.tag == "Tile")
					{
						if (Physics.Raycast(child.position, direction, out hit, 1f, rayCastMask))
						{
							if (hit.transform.gameObject != transform.gameObject)
							{
								if (hit.collider.tag == "Wall" || hit.collider.tag == "WallPipes" || hit.transform.parent.tag == "PipeStart" || hit.transform.parent.tag == "PipeEnd")
								{
									return false;
								}
							}
						}
					}
				}
			}
	
			if (player.cubesToMove.Contains(this) == false)
			{
				player.cubesToMove.Add(this);
			}
	
			return true;
		}
	
		/// <summary>
		/// Checks the swing paths of a magnet-linked block's tiles against this block's axis. A
		/// raised tile's reach shrinks by its rounded distance from the axis, so z -2 gives 3 and a
		/// tile one cell from the axis then checks 2. Tiles reaching 1.25 or less, or behind the
		/// axis, take CheckUpwardPath while no leading tile was found.
		/// </summary>
		private void MagnetRotationPath(Transform magnet, Vector3 direction)
		{
			foreach (Transform child in magnet)
			{
				if (child.gameObject.tag == "Tile")
				{
					float rayDistance = 1f;
	
					if (child.position.z < -.5f)
					{
						rayDistance += Mathf.Round(-child.position.z);
					}
	
					if (rayDistance > 1.25f)
					{
						if (direction == Vector3.up || direction == Vector3.down)
						{
							rayDistance -= Mathf.Round(Mathf.Abs(child.position.y - axisTile.transform.position.y));
						}
						else if (direction == Vector3.right || direction == Vector3.left)
						{
							rayDistance -= Mathf.Round(Mathf.Abs(child.position.x - axisTile.transform.position.x));
						}
	
						if (BehindAxis(direction, child.position, axisTile.transform.position) == false)
						{
							CheckDownwardPath(direction, child, rayDistance);
						}
						else if (aheadChild == null)
						{
							CheckUpwardPath(direction, child, rayDistance);
						}
					}
					else if (aheadChild == null)
					{
						CheckUpwardPath(direction, child, rayDistance);
					}
				}
			}
		}
	
		/// <summary>
		/// Probes where a raised tile sweeps downward. Obstacles lower rotatePercent and clear
		/// doRotation or rotateAtAll, and a movable block in the way goes to cubeToCheck.
		/// </summary>
		private void CheckDownwardPath(Vector3 direction, Transform child, float rayDistance)
		{
			// A tile more than 1.5 cells ahead of the axis turns back at half the step. A nearer
			// tile completes only if a cell at board height is an open hole: with the tile one
			// cell ahead, distance is 1, and that cell lies 1+2+1 = 4 cells ahead of the axis.
			if (AheadOfAxis(direction, child.position, axisTile.transform.position))
			{
				float distance = 0f;
	
				if (direction.x != 0)
				{
					distance = Mathf.Abs(child.position.x - axisTile.transform.position.x);
				}
				else
				{
					distance = Mathf.Abs(child.position.y - axisTile.transform.position.y);
				}
	
				if (distance > 1.5f)
				{
					doRotation = false;
					rotatePercent = rotatePercent > 0.5f ? 0.5f : rotatePercent;
				}
				else
				{
					bool throwBack = true;
					Vector3 tile = child.position + direction * (distance + 1f);
					tile = new Vector3(tile.x, tile.y, 0f) + direction;
					Collider[] colliders = Physics.OverlapSphere(tile, .25f);
	
					foreach (Collider col in colliders)
					{
						if (col.tag == "WallPlayer")
						{
							throwBack = false;
						}
					}
	
					if (throwBack == false)
					{
						Collider[] colliders1 = Physics.OverlapSphere(tile + Vector3.forward, .25f);
	
						foreach (Collider col in colliders1)
						{
							if (col.tag == "Tile")
							{
								throwBack = true;
							}
						}
					}
	
					if (throwBack)
					{
						doRotation = false;
						rotatePercent = rotatePercent > 0.5f ? 0.5f : rotatePercent;
					}
				}
			}
	
			// With a reach of exactly 2, the cell one ahead and one level down is checked. Any
			// unlinked obstacle there turns the tip back at half the step, unless it is a Tile
			// whose WaterController is a start or an end; a Wall-tagged parent also picks the
			// hedge clang.
			if (rayDistance == 2)
			{
				Collider[] colliders = Physics.OverlapSphere(child.position + direction + new Vector3(0f, 0f, 1f), .25f, rayCastMask);
	
				foreach (Collider hit in colliders)
				{
					if (hit.transform.parent.gameObject != child.parent.gameObject)
					{
						if (water.magnetLinks.Contains(hit.transform.parent.gameObject) == false)
						{
							if (hit.transform.parent.gameObject.tag == "Wall")
							{
								hitMetal = false;
							}
	
							bool finish = false;
	
							if (hit.tag == "Tile")
							{
								WaterController w = hit.transform.parent.GetComponent<WaterController>();
	
								if (w.isStart == false && w.isEnd == false)
								{
									finish = true;
								}
							}
							else
							{
								finish = true;
							}
	
							if (finish)
							{
								rotatePercent = 0.5f;
								doRotation = false;
							}
						}
					}
				}
			}
	
			// Diagonal sweep: probe i sits i cells ahead and i-1 levels lower, so a tile at z -2
			// (reach 3) probes heights -2, -1 and 0 at 1, 2 and 3 cells ahead. An unlinked hit on
			// the first probe rules out tipping; later hits lower the turn-back point or hand a
			// block to cubeToCheck.
			Vector3 ray = child.position;
	
			for (int i = 1; i <= rayDistance; i++)
			{
				Collider[] colliders = Physics.OverlapSphere(ray + direction * i, .25f, rayCastMask);
	
				foreach (Collider hit in colliders)
				{
					if (hit.transform.parent.gameObject != child.parent.gameObject)
					{
						if (water.magnetLinks.Contains(hit.transform.parent.gameObject) == false)
						{
							if (i == 1)
							{
								rotateAtAll = false;
							}

							if (hit.tag == "Tile")
							{
								bool addMagnetPath = true;
	
								// If a tile of this block or of a linked magnet sits one level
								// above the swinging tile, the hit is treated as a fixed obstacle
								// rather than a block to push.
								foreach (Collider hitAgain in Physics.OverlapSphere(child.position + Vector3.back, .25f, rayCastMask))
								{
									if (hitAgain.tag == "Tile")
									{
										if (hitAgain.transform.parent.gameObject == gameObject || water.magnetLinks.Contains(hitAgain.transform.parent.gameObject))
										{
											addMagnetPath = false;
										}
									}
								}
	
								if (addMagnetPath)
								{
									CubeController c = hit.transform.parent.gameObject.GetComponent<CubeController>();
	
									if (c != null)
									{
										// Since i is at least 1, CanOtherCrateMove never marks the
										// block to move here; it only runs that block's CanMove.
										if (rayDistance < 1.5f)
										{
											CanOtherCrateMove(c, direction, i);
										}
	
										cubeToCheck = c;
									}
									else
									{
										RotatePercentage(-hit.transform.position.z, -child.position.z);
										doRotation = false;
									}
								}
								else
								{
									RotatePercentage(-hit.transform.position.z, -child.position.z);
									doRotation = false;
								}
							}
							else
							{
								RotatePercentage(-hit.transform.position.z, -child.position.z, false);
								doRotation = false;
							}
						}
					}
				}
	
				ray = ray + new Vector3(0f, 0f, 1f);
			}
		}
	
		/// <summary>
		/// Probes the path of a tile at or behind the axis that swings upward, setting the same
		/// flags as CheckDownwardPath.
		/// </summary>
		private void CheckUpwardPath(Vector3 direction, Transform child, float rayDistance)
		{
			// A tile ahead of the axis rules out tipping here.
			if (AheadOfAxis(direction, child.position, axisTile.transform.position))
			{
				rotateAtAll = false;
			}
	
			Vector3 ray = child.position;
			int rounds;

			// rounds is the signed whole-cell offset from the tile to the axis along the push, and
			// 0 skips all probes. For a push up with the axis at y 5 and the tile at y 3, rounds
			// is 2 and dir is +y, so probes sit at the tile plus (0,1,-1) and (0,2,-2), then a
			// final probe at (0,3,-2).
			if (direction == Vector3.up || direction == Vector3.down)
			{
				rounds = (int)Mathf.Round(axisTile.transform.position.y - child.position.y);
			}
			else
			{
				rounds = (int)Mathf.Round(axisTile.transform.position.x - child.position.x);
			}
	
			if (Mathf.Abs(rounds) > 0)
			{
				// An unlinked object directly above the tile (-z) rules out tipping.
				Collider[] check = Physics.OverlapSphere(ray + Vector3.back, .25f, rayCastMask);

				foreach (Collider hit in check)
				{
					if (hit.transform.parent.gameObject != child.parent.gameObject)
					{
						if (water.magnetLinks.Contains(hit.transform.parent.gameObject) == false)
						{
							rotateAtAll = false;
						}
					}
				}
	
				bool oppDirection = false;
	
				if (rounds < 0)
				{
					oppDirection = true;
	
					rounds = Mathf.Abs(rounds);
				}

				Vector3 dir = Vector3.zero;

				if (direction == Vector3.up || direction == Vector3.down)
				{
					dir = new Vector3(0f, 1f, 0f);
				}
				else
				{
					dir = new Vector3(1f, 0f, 0f);
				}
				
				if (oppDirection)
				{
					dir *= -1f;
				}
	
				// Each step moves one cell toward the axis and one level up. Hits lower the
				// turn-back point, and a hit on the first step rules out tipping.
				for (int i = 1; i <= rounds; i++)
				{
					ray = ray + dir + new Vector3(0f, 0f, -1f);
	
					Collider[] colliders = Physics.OverlapSphere(ray, .25f, rayCastMask);
	
					foreach (Collider hit in colliders)
					{
						if (hit.transform.parent.gameObject != child.parent.gameObject)
						{
							if (water.magnetLinks.Contains(hit.transform.parent.gameObject) == false)
							{
								if (hit.tag == "Tile")
								{
									RotatePercentage(-hit.transform.position.z, -child.position.z);
								}
								else
								{
									RotatePercentage(-hit.transform.position.z, -child.position.z, false);
								}
								
								doRotation = false;
	
								if (i == 1)
								{
									rotateAtAll = false;
								}
							}
						}
					}
				}

				// The final probe hands a block to cubeToCheck; with distance 1, CanOtherCrateMove
				// fails only when that block is already moving. Otherwise, that tile or any
				// non-tile lowers the turn-back point.
				ray = ray + dir;
	
				Collider[] colliders1 = Physics.OverlapSphere(ray, .25f, rayCastMask);
	
				foreach (Collider hit in colliders1)
				{
					if (hit.tag == "Tile" && hit.transform.parent.gameObject != child.parent.gameObject && water.magnetLinks.Contains(hit.transform.parent.gameObject) == false)
					{
						CubeController c = hit.transform.parent.gameObject.GetComponent<CubeController>();
	
						if (c != null && CanOtherCrateMove(c, direction, 1f))
						{
							cubeToCheck = c;
						}
						else
						{
							RotatePercentage(-hit.transform.position.z, -child.position.z);
							doRotation = false;
						}
					}
					else if (hit.tag != "Tile")
					{
						RotatePercentage(-hit.transform.position.z, -child.position.z, false);
	
						doRotation = false;
					}
				}
			}
		}
	
		/// <summary>
		/// Callers pass minus z, so these are heights. The result is 1 -
		/// (round(colZ)+1)/(round(pipeZ)+1): an obstacle at height 0 against a tile at height 2
		/// gives 1 - 1/3, about 0.67, and an obstacle at height 1 gives 0.33. Only a positive value
		/// below the current rotatePercent is kept, together with its metal flag.
		/// </summary>
		private void RotatePercentage(float colZ, float pipeZ, bool colIsMetal = true)
		{
			float percentage = (Mathf.Round(colZ) + 1f) / (Mathf.Round(pipeZ) + 1f);
			percentage = 1f - percentage;
	
			if (percentage < rotatePercent && percentage > 0f)
			{
				hitMetal = colIsMetal;
				rotatePercent = percentage;
			}
		}
	
		/// <summary>
		/// The other block's magnet pass runs only the first time this push meets it. A block in
		/// contact (hitDistance below 1) is marked and listed if it can move and stops the push if
		/// it cannot; a farther block never stops it. A block already moving always fails.
		/// </summary>
		private bool CanOtherCrateMove(CubeController hitCube, Vector3 direction, float hitDistance)
		{
			if (hitCube.isMoving)
			{
				return false;
			}
	
			bool checkMagnets = true;
	
			if (magnetsChecked.Contains(hitCube.gameObject))
			{
				checkMagnets = false;
			}
			else
			{
				magnetsChecked.Add(hitCube.gameObject);
			}
	
			if (hitCube.CanMove(direction, checkMagnets))
			{
				if (hitDistance < 1)
				{
					hitCube.shouldMove = true;
					cubesPushed.Add(hitCube);
				}
			}
			else
			{
				if (hitDistance < 1)
				{
					return false;
				}
			}
	
			return true;
		}
	
		/// <summary>
		/// True when the tile lies more than a quarter cell past the axis in the push direction.
		/// For a push right with the axis at x 3, x 4 is ahead and x 3 is neither ahead nor behind.
		/// </summary>
		private bool AheadOfAxis(Vector3 direction, Vector3 childPos, Vector3 axisPos)
		{
			if (direction == Vector3.down && childPos.y < axisPos.y - 0.25f ||
			    direction == Vector3.up && childPos.y > axisPos.y + 0.25f ||
			    direction == Vector3.left && childPos.x < axisPos.x - 0.25f ||
			    direction == Vector3.right && childPos.x > axisPos.x + 0.25f)
			{
				return true;
			}
	
			return false;
		}
	
		/// <summary>
		/// Mirror of AheadOfAxis: more than a quarter cell before the axis, against the push
		/// direction.
		/// </summary>
		private bool BehindAxis(Vector3 direction, Vector3 childPos, Vector3 axisPos)
		{
			if (direction == Vector3.up && childPos.y < axisPos.y - 0.25f ||
			    direction == Vector3.down && childPos.y > axisPos.y + 0.25f ||
			    direction == Vector3.right && childPos.x < axisPos.x - 0.25f ||
			    direction == Vector3.left && childPos.x > axisPos.x + 0.25f)
			{
				return true;
			}
	
			return false;
		}
	
		/// <summary>
		/// Moves the pivot of a player-pushed S block and settles the flags CanMove left across the
		/// block's magnet group.
		/// </summary>
		public void PreMovePhaseOne(Vector2 input)
		{
			if (pushedByPlayer && isS)
			{
				if (axisTile != null)
				{
					// An S pivot off the axis line moves two units toward the axis, and every
					// child shifts two units in local y: +2 when their local y values sum below
					// zero (a sum of -1 gives +2), -2 otherwise. A horizontal push moves the pivot
					// in x but still shifts the children in local y.
					if (input.y != 0f && Mathf.Approximately(axisTile.transform.position.y, transform.position.y) == false)
					{
						int sInput = axisTile.transform.position.y > transform.position.y ? 2 : -2;
						transform.position += new Vector3(0f, sInput, 0f);

						float totalY = 0f;

						foreach (Transform t in transform)
						{
							totalY += t.localPosition.y;
						}
						
						sInput = totalY < 0f ? 2 : -2;

						foreach (Transform t in transform)
						{
							t.localPosition += new Vector3(0f, sInput, 0f);
						}
					}
					else if (input.x != 0f && Mathf.Approximately(axisTile.transform.position.x, transform.position.x) == false)
					{
						int sInput = axisTile.transform.position.x > transform.position.x ? 2 : -2;
						transform.position += new Vector3(sInput, 0f, 0f);

						float totalY = 0f;

						foreach (Transform t in transform)
						{
							totalY += t.localPosition.y;
						}
						
						sInput = totalY < 0f ? 2 : -2;

						foreach (Transform t in transform)
						{
							t.localPosition += new Vector3(0f, sInput, 0f);
						}
					}
				}
			}
	
			if (pushedByPlayer && axisTile != null && water.magnetLinks.Count > 0 && rotateAtAll)
			{
				// The group tips fully only if every member can, so one blocked member turns back
				// all of them. All members take this block's rotatePercent so they turn back
				// together.
				if (doRotation)
				{
					foreach (GameObject subMagnet in water.magnetLinks)
					{
						CubeController cube = subMagnet.GetComponent<CubeController>();
	
						if (cube.doRotation == false)
						{
							doRotation = false;
							break;
						}
					}
				}
	
				if (doRotation == false)
				{
					foreach (GameObject subMagnet in water.magnetLinks)
					{
						CubeController cube = subMagnet.GetComponent<CubeController>();
						cube.doRotation = false;
					}
				}
	
				foreach (GameObject subMagnet in water.magnetLinks)
				{
					CubeController cube = subMagnet.GetComponent<CubeController>();
					cube.rotatePercent = rotatePercent;
				}
			}
	
			// A block that may not tip keeps its whole magnet group from tipping.
			if (rotateAtAll == false)
			{
				foreach (GameObject magnet in water.magnetLinks)
				{
					CubeController cube = magnet.GetComponent<CubeController>();
					cube.rotateAtAll = false;
				}
			}
		}
	
		/// <summary>
		/// The magnet tips around this block's axis, with the same rotateDir and turn-back point.
		/// Its offsets become axis minus its own position: an axis at (3,2,-1) and a block at
		/// (1,2,0) give (2,0,-1).
		/// </summary>
		private void AssignAxis(GameObject magnet)
		{
			CubeController cube = magnet.GetComponent<CubeController>();
			cube.rotateDir = rotateDir;
			cube.axisTile = axisTile;
			cube.offsetX = axisTile.transform.position.x - cube.transform.position.x;
			cube.offsetY = axisTile.transform.position.y - cube.transform.position.y;
			cube.offsetZ = axisTile.transform.position.z - cube.transform.position.z;
			cube.rotatePercent = rotatePercent;
		}
	
		/// <summary>
		/// For a magnetic block that will tip, the pivot shifts onto the axis by the offsets while
		/// every child shifts back by the same world amount, so tiles stay put and the turn in move
		/// is about the axis. The step then ends one input cell away in x and y, with z unchanged.
		/// </summary>
		public void PreMovePhaseTwo(Vector2 input)
		{
			if (rotateAtAll && water.isMagnetic)
			{
				if (offsetX != 0f || offsetY != 0f || offsetZ != 0f)
				{
					transform.position += new Vector3(offsetX, offsetY, offsetZ);
	
					foreach (Transform t in transform)
					{
						t.position += new Vector3(-offsetX, -offsetY, -offsetZ);
					}
				}
			}
	
			startPosition = transform.position;
			endPosition = new Vector3(startPosition.x + input.x, startPosition.y + input.y, startPosition.z);
		}
	
		public IEnumerator move(Vector2 input)
		{
			isMoving = true;
			t = 0f;
	
			if (water.isMagnetic)
			{
				water.MagnetClear();
			}
		
			// The tipping sound is rotateDown when the x or y Euler angle lies between 85 and 95
			// or between 260 and 280, and rotateUp otherwise.
			bool rotateUp = true;
	
			if (pushedByPlayer)
			{
				if (axisTile == null || rotateAtAll == false)
				{
					audioSource.pitch = Random.Range(0.9f, 1f);
					audioSource.clip = pushSound;
					audioSource.Play();
				}
				else
				{
					if (Mathf.Abs(transform.eulerAngles.x) > 85f && Mathf.Abs(transform.eulerAngles.x) < 95f || Mathf.Abs(transform.eulerAngles.y) > 85f && Mathf.Abs(transform.eulerAngles.y) < 95f || Mathf.Abs(transform.eulerAngles.x) > 260f && Mathf.Abs(transform.eulerAngles.x) < 280f || Mathf.Abs(transform.eulerAngles.y) > 260f && Mathf.Abs(transform.eulerAngles.y) < 280f)
					{
						rotateUp = false;
					}
	
					audioSource.pitch = Random.Range(0.37f, 0.43f);
					audioSource.clip = rotateUp ? rotateUpSound : rotateDownSound;
					audioSource.Play();
				}
			}
			
			if (rotateAtAll == false)
			{
				foreach (GameObject magnet in water.magnetLinks)
				{
					CubeController cube = magnet.GetComponent<CubeController>();
					cube.rotateAtAll = false;
				}
			}
	
			// endRotation is the rotation after a 90 degree turn about rotateDir through the axis
			// tile; the loop slerps toward it.
			Quaternion startRotation = transform.rotation;
			Quaternion endRotation = transform.rotation;
	
			if (rotateAtAll)
			{
				if (rotateDir != Vector3.zero)
				{
					if (axisTile != null)
					{
						transform.RotateAround(axisTile.transform.position, rotateDir, 90f);
						endRotation = transform.rotation;
						transform.rotation = startRotation;
					}
				}
			}
	
			float rotateMultiply = 1f;
			bool failedToRotate = false;
	
			// t grows by deltaTime times moveSpeed each frame, and the position lerps unless the
			// HUD is frozen. A blocked tip reverses once t passes rotatePercent, or 0.9 at the
			// latest, and plays the clang and the opposite swing sound once.
			while (t < 1f)
			{
				t += Time.deltaTime * moveSpeed;
	
				if (gameHud.freeze == false)
				{
					transform.position = Vector3.Lerp(startPosition, endPosition, t);
				}
	
				if (rotateAtAll)
				{
					if (rotateDir != Vector3.zero)
					{
						if (axisTile != null)
						{
							if (doRotation == false)
							{
								if (t > rotatePercent || (t > .9f))
								{
									if (failedToRotate == false)
									{
										failedToRotate = true;
										rotateUp = !rotateUp;
										rotateMultiply = -1f;
	
										metalClangSource.pitch = Random.Range(0.37f, 0.43f);
										metalClangSource.clip = hitMetal ? hitMetalSound : hitHedgeSound;
										metalClangSource.Play();
	
										audioSource.pitch = Random.Range(0.37f, 0.43f);
										audioSource.clip = rotateUp ? rotateUpSound : rotateDownSound;
										audioSource.Play();
									}
								}
							}

							// Quaternion.Slerp clamps its parameter to 0..1, so after the reversal
							// t times -1 gives startRotation.
							transform.rotation = Quaternion.Slerp(startRotation, endRotation, t * rotateMultiply);
						}
					}
				}
	
				yield return null;
			}
	
			// Shifts the pivot back off the axis. After a completed tip the offsets are permuted
			// to follow the turn, so input.x > 0 moves the pivot by (offsetZ, -offsetY, -offsetX).
			// After a turned-back tip, PreMovePhaseTwo's shift is simply undone, and the children
			// always move by the opposite amount.
			if (rotateAtAll && water.isMagnetic)
			{
				if (offsetX != 0f || offsetY != 0f || offsetZ != 0f)
				{
					if (doRotation)
					{
						if (input.x > 0)
						{
							transform.position += new Vector3(offsetZ, -offsetY, -offsetX);
	
							foreach (Transform t in transform)
							{
								t.position += new Vector3(-offsetZ, offsetY, offsetX);
							}
						}
						else if (input.x < 0)
						{
							transform.position += new Vector3(-offsetZ, -offsetY, offsetX);
	
							foreach (Transform t in transform)
							{
								t.position += new Vector3(offsetZ, offsetY, -offsetX);
							}
						}
						else if (input.y > 0)
						{
							transform.position += new Vector3(-offsetX, offsetZ, -offsetY);
	
							foreach (Transform t in transform)
							{
								t.position += new Vector3(offsetX, -offsetZ, offsetY);
							}
						}
						else if (input.y < 0)
						{
							transform.position += new Vector3(-offsetX, -offsetZ, offsetY);
	
							foreach (Transform t in transform)
							{
								t.position += new Vector3(offsetX, offsetZ, -offsetY);
							}
						}
					}
					else
					{
						transform.position += new Vector3(-offsetX, -offsetY, -offsetZ);
	
						foreach (Transform t in transform)
						{
							t.position += new Vector3(offsetX, offsetY, offsetZ);
						}
					}
				}
			}
	
			// Snaps the position to whole cells and the angles to multiples of 90 degrees,
			// removing lerp and slerp drift.
			if (gameHud.freeze == false)
			{
				transform.position = RoundPosition();
				transform.eulerAngles = RoundRotation();
			}
	
			// A pivot raised above the board may drop, but stays put if any board-level tile is
			// not over a hole.
			if (transform.position.z < -.5f)
			{
				bool shouldFall = true;
	
				foreach (Transform t in transform)
				{
					if (t.tag == "Tile")
					{
						if (t.position.z > -.5f && t.position.z < .5f)
						{
							bool quickFall = true;
	
							foreach (Collider c in Physics.OverlapSphere(t.position, .25f))
							{
								if (c.tag == "WallPlayer")
								{
									quickFall = false;
								}
							}
	
							if (quickFall)
							{
								shouldFall = false;
							}
						}
					}
				}
	
				// Each pass drops one cell (+z) at 1.5 times step speed, but only while every tile
				// of this block and of every magnet link is still raised with nothing directly
				// below it. Magnet links are refreshed before each check and cleared before each
				// drop.
				while (transform.position.z < -.5f && shouldFall)
				{
					if (water.isMagnetic)
					{
						water.MagnetCheck();
					}
	
					foreach (Transform t in transform)
					{
						if (t.tag == "Tile")
						{
							if (t.position.z > -.5f)
							{
								shouldFall = false;
							}
							else
							{
								Collider[] cols = Physics.OverlapSphere(t.position + Vector3.forward, .25f);
	
								foreach (Collider col in cols)
								{
									if (col.tag == "Tile" || col.tag == "Wall")
									{
										if (col.transform.parent != transform)
										{
											shouldFall = false;
										}
									}
								}
							}
						}
					}
	
					if (shouldFall && water.magnetLinks.Count > 0)
					{
						foreach (GameObject magnet in water.magnetLinks)
						{
							if (magnet.transform.position.z > -.5f)
							{
								shouldFall = false;
							}
							else if (magnet != gameObject && shouldFall)
							{
								foreach (Transform t in magnet.transform)
								{
									if (t.tag == "Tile")
									{
										if (t.position.z > -.5f)
										{
											shouldFall = false;
										}
										else
										{
											Collider[] cols = Physics.OverlapSphere(t.position + Vector3.forward, .25f);
	
											foreach (Collider col in cols)
											{
												if (col.tag == "Tile" || col.tag == "Wall")
												{
													shouldFall = false;
												}
											}
										}
									}
								}
							}
						}
					}
	
					if (shouldFall)
					{
						if (water.isMagnetic)
						{
							water.MagnetClear();
						}
						
						t = 0f;
	
						// The drop starts from endPosition, the cell the step ended in, and
						// endPosition follows each drop.
						Vector3 startPos = endPosition;
						Vector3 endPos = startPos + Vector3.forward;
	
						while (t < 1f)
						{
							t += Time.deltaTime * (moveSpeed * 1.5f);
							transform.position = Vector3.Lerp(startPos, endPos, t);
							yield return null;
						}
	
						endPosition = endPos;
					}
				}
			}
	
			if (gameHud.freeze == false)
			{
				transform.position = RoundPosition();
				transform.eulerAngles = RoundRotation();
			}
	
			isMoving = false;
		}
	
		/// <summary>
		/// Counts WallPlayer colliders touching this block's Tile children into selfTilesInHole, so
		/// a tile touching two such colliders counts twice.
		/// </summary>
		public void CheckHoles()
		{
			selfTilesInHole = 0;
	
			foreach (Transform t in transform)
			{
				if (t.gameObject.tag == "Tile")
				{
					Collider[] tilesToCheck = Physics.OverlapSphere(t.position, .25f);
	
					foreach (Collider c in tilesToCheck)
					{
						if (c.tag == "WallPlayer")
						{
							selfTilesInHole++;
						}
					}
				}
			}
		}
	
		/// <summary>
		/// Drops the block and its raised magnet links one cell once the whole group is over open
		/// holes or raised. Undo is disabled and isFalling is set while this runs.
		/// </summary>
		public IEnumerator InHole()
		{
			if (gameHud != null)
			{
				isFalling = true;
				gameHud.canUndo = false;
	
				bool inHole = false;
				selfTilesInHole = 0;
	
				foreach (Transform t in transform)
				{
					if (t.gameObject.tag == "Tile")
					{
						Collider[] tilesToCheck = Physics.OverlapSphere(t.position, .25f);
	
						foreach (Collider c in tilesToCheck)
						{
							if (c.tag == "WallPlayer")
							{
								selfTilesInHole++;
								inHole = true;
							}
						}
					}
				}
	
				// totalTiles is this block's tile count plus each link's count, with 1 for a link
				// without a CubeController. tilesInHole adds one per hole collider under a tile
				// and one per raised tile, and subtracts one per Wall or foreign Tile directly
				// below a tile.
				if (inHole)
				{
					tilesInHole = selfTilesInHole;
					totalTiles = selfTiles;
	
					if (water.isMagnetic)
					{
						water.MagnetCheck();
					}
	
					RaycastHit hit;
	
					if (water != null)
					{
						if (water.isMagnetic)
						{
							foreach (GameObject magnet in water.magnetLinks)
							{
								if (magnet != gameObject)
								{
									CubeController c = magnet.GetComponent<CubeController>();
									WaterController w = magnet.GetComponent<WaterController>();
	
									if (c != null)
									{
										totalTiles += c.selfTiles;
									}
									else
									{
										totalTiles += 1;
									}
	
									foreach (Transform t in magnet.transform)
									{
										if (t.gameObject.tag == "Tile")
										{
											Collider[] tilesToCheck = Physics.OverlapSphere(t.position, .25f);
	
											foreach (Collider tileC in tilesToCheck)
											{
												if (tileC.tag == "WallPlayer")
												{
													tilesInHole++;
												}
											}
	
											if (t.position.z < -.5f)
											{
												tilesInHole++;
											}
	
											Collider[] sTilesToCheck = Physics.OverlapSphere(t.position + Vector3.forward, .25f);
	
											foreach (Collider sTileC in sTilesToCheck)
											{
												if (sTileC.tag == "Wall" || (sTileC.tag == "Tile" && w.magnetLinks.Contains(sTileC.transform.parent.gameObject) == false && sTileC.transform.parent != magnet.transform))
												{
													tilesInHole--;
												}
											}
										}
									}
								}
							}
						}
					}

					foreach (Transform t in transform)
					{
						if (t.gameObject.tag == "Tile")
						{
							if (t.position.z < -.5f)
							{
								tilesInHole++;
							}

							Collider[] tilesToCheck = Physics.OverlapSphere(t.position + Vector3.forward, .25f);

							foreach (Collider c in tilesToCheck)
							{
								if (c.tag == "Wall" || (c.tag == "Tile" && c.transform.parent != transform))
								{
									tilesInHole--;
								}
							}
						}
					}
	
					// A two-tile block with both tiles over holes and nothing below scores 2 of 2
					// and drops; with a Wall under one tile it scores 1 of 2 and stays. The drop
					// is cancelled if any tile that is not raised has something on rayCastMask
					// within one unit below it.
					if (tilesInHole >= totalTiles)
					{
						float fallAmount = 1f;
	
						foreach (Transform t in transform)
						{
							if (t.gameObject.tag == "Tile")
							{
								if (t.position.z > -.5f)
								{
									if (Physics.Raycast(t.position, Vector3.forward, out hit, 2f, rayCastMask))
									{
										if (hit.distance < 1f)
										{
											fallAmount = 0f;
										}
									}
								}
							}
						}
	
						if (fallAmount > 0)
						{
							startPosition = transform.position;
							endPosition = startPosition + new Vector3(0f, 0f, fallAmount);
							float holeTime = 0f;
	
							List<FallingMagnet> magnets = new List<FallingMagnet>();
	
							foreach (GameObject magnet in water.magnetLinks)
							{
								FallingMagnet fm = new FallingMagnet();
								fm.GO = magnet;
								fm.startPosition = magnet.transform.position;
								fm.endPosition = fm.startPosition + new Vector3(0f, 0f, fallAmount);
								magnets.Add(fm);
							}
	
							while (holeTime < 1f)
							{
								holeTime += Time.deltaTime * moveSpeed;
	
								transform.position = Vector3.Lerp(startPosition, endPosition, holeTime);
	
								foreach (FallingMagnet fm in magnets)
								{
									// Only magnets that were raised above the board when the
									// drop began are moved along with it.
									if (fm.startPosition.z < -.5f)
									{
										fm.GO.transform.position = Vector3.Lerp(fm.startPosition, fm.endPosition, holeTime);
									}
								}

								yield return null;
							}
						}
					}
				}
	
				gameHud.canUndo = true;
				isFalling = false;
			}
		}
	
		/// <summary>
		/// Waits until this block has stopped moving and falling and the HUD is not animating, then
		/// appends the current pose, and each S tile's position, as one history entry.
		/// </summary>
		public IEnumerator addToUndoStack()
		{
			while (isMoving || isFalling || gameHud.isAnimating)
			{
				yield return null;
			}
	
			undoPositions.Add(transform.localPosition);
			undoRotations.Add(transform.localEulerAngles);
	
			if (isS)
			{
				foreach (STilePosition s in sTiles)
				{
					s.undoPositions.Add(s.transform.localPosition);
				}
			}
		}
	
		/// <summary>
		/// Snaps each world coordinate to the nearest whole cell, so (2.97, -1.02, 0.4) becomes (3,
		/// -1, 0).
		/// </summary>
		public Vector3 RoundPosition()
		{
			Vector3 roundedPos = transform.position;
			roundedPos.x = Mathf.Round(roundedPos.x);
			roundedPos.y = Mathf.Round(roundedPos.y);
			roundedPos.z = Mathf.Round(roundedPos.z);
			return roundedPos;
		}
	
		/// <summary>
		/// Snaps each Euler angle to the nearest multiple of 90, so 88.7 becomes 90 and 359.6
		/// becomes 360.
		/// </summary>
		public Vector3 RoundRotation()
		{
			Vector3 roundedRot = transform.eulerAngles;
			roundedRot.x = Mathf.Round(roundedRot.x / 90f) * 90f;
			roundedRot.y = Mathf.Round(roundedRot.y / 90f) * 90f;
			roundedRot.z = Mathf.Round(roundedRot.z / 90f) * 90f;
			return roundedRot;
		}
	
		/// <summary>
		/// Start and end of one magnet link's drop in InHole, fixed before the drop animates.
		/// </summary>
		private class FallingMagnet
		{
			public GameObject GO;
			public Vector3 startPosition;
			public Vector3 endPosition;
		}
	}
}

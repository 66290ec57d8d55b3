/*
 * Runs one cube on a grid board as a per-frame state machine, together with its six coloured
 * faces. Update calls UpdateState, which advances the timers and motion of rolls, slides, falls,
 * landings and explosions, and UpdateSpecial, which animates the special cube types. SetState
 * prepares the motion data and claims or releases grid cells for a new state. When a state
 * completes, MoveFinished picks the next step: an ice slide, a respawn, a return to the pool or a
 * spawned special. Face colours are stored per local side in sideColour and are mapped to the
 * sides facing each direction through the transform's local rotation. SetGrid must run before
 * Setup, SetPosition or any move, because all of these read grid.
 */
using UnityEngine;

public class CubeScript : MonoBehaviour 
{
	#region Public Properties
	/// <summary>
	/// States of the machine: the four Move states roll or slide into a neighbouring cell, Falling,
	/// Explode and SlideOff count as dying in IsDying, and Landing drops the cube into its cell
	/// from above.
	/// </summary>
	public enum EState
	{
		Normal,
		MoveRight,
		MoveLeft,
		MoveForward,
		MoveBackward,
		Falling,
		Landing,
		Explode,
		SlideOff
	}
	
	/// <summary>
	/// Changed only through SetState, which assigns it after the per-state setup has run.
	/// </summary>
	public EState state { get; private set; }
	/// <summary>
	/// Cell coordinates in the current grid; SetPosition and MoveToCell update them, and most grid
	/// calls in this class read them.
	/// </summary>
	public int gridX;
	public int gridY;
	public GridScript grid{ get; private set; }
	/// <summary>
	/// Orientation that Reset restores on a pooled cube before Setup runs.
	/// </summary>
	public Vector3 initUpVec = new Vector3(0, 1, 0);
	public Vector3 initForwardVec = new Vector3(0, 0, 1);
	/// <summary>
	/// Seconds for one roll or slide, and also for the SlideOff translation in UpdateState.
	/// </summary>
	public float moveTime = 1;
	public float fallTime = 1;
	public float landTime = 1;
	public bool multiColoured = true;
	/// <summary>
	/// SetDefaultColours reads this: 2 alternates the base colour with its secondary, 3 uses the
	/// matching three-colour table, and any other value uses the six-colour order.
	/// </summary>
	public int numberOfColours = 6;
	/// <summary>
	/// Faces past this count are painted White by SetDefaultColours.
	/// </summary>
	public int numberOfColouredSides = 6;
		
	public bool randomiseOrientation = false;
	public EColour orientateToColour = EColour.Red;
	public EState initialState = EState.Normal;
	
	public ECubeType type = ECubeType.Normal;
	/// <summary>
	/// Special type spawned in this cube's cell when an explosion finishes; Reset puts it back to
	/// Nothing.
	/// </summary>
	public ECubeType createOnDestroy = ECubeType.Nothing;
	public ECellType createdByCellType = ECellType.Random;
	
	public ECellPrimaryColour cellPrimaryColour = ECellPrimaryColour.Default;
	
	[Tooltip("MinusZ,PlusZ,MinusY,MinusX,PlusY,PlusX")]
	public int[] materialIndex = new int[(int)ECubeSide.Noof];
	
	[Header("Special Textures")]
	public Texture stripeTexture;
	public Texture transparentTexture;

	/// <summary>
	/// Roll turns the cube about its bottom edge, while Slide translates it with no rotation; Slide
	/// only takes effect when the destination cell is level with the source.
	/// </summary>
	public enum EMoveMode
	{
		Roll,
		Slide,
	}
	
	public enum EMoveValidResult 
	{
		Valid,
		NoCell,
		CellOccupied
	}
	#endregion Public Properties

	#region Private Properties

	/// <summary>
	/// Set by RequestMove, and only when the requested move is valid.
	/// </summary>
	private EMoveMode moveMode = EMoveMode.Roll;
	[Header("Explosion Settings")]
	public bool explodeOnMatch = true;
	/// <summary>
	/// Set by Matched; with 0 the Pop trigger fires on the first Explode frame.
	/// </summary>
	private float explosionDelay = 0f;
	
	/// <summary>
	/// CreateExplosion spawns (debrisNumber/3) squared pieces using integer division, so 4 gives 1
	/// piece and 9 gives 9.
	/// </summary>
	public int debrisNumber = 4;
	public Vector3 debrisScale = new Vector3(0.33f, 0.33f, 0.33f);
	public Vector3 debrisVelocity = new Vector3(0, 15, 0);
	public Vector3 debrisVariance = new Vector3(4, 5, 4);
		
	/// <summary>
	/// Cube up and forward axes in its parent's space; SetOrientation and the roll update keep them
	/// in step with localRotation.
	/// </summary>
	private Vector3 upVec;
	private Vector3 forwardVec;

	private float moveT;
	private Vector3 rotatePoint ;
	private Vector3 rotateAxis;
	private Quaternion destRotation;
	private Quaternion previousRotation;
	/// <summary>
	/// Total degrees for the current roll, which is about a quarter turn plus the angle between the
	/// source and destination cells.
	/// </summary>
	private float movementRotation;

	private Vector3 previousPosition;
	private Vector3 destinationPosition;
	/// <summary>
	/// World-space move direction bent by the edge angle; after a move onto ice it decides which
	/// way the cube keeps sliding.
	/// </summary>
	private Vector3 moveVectorInDestCell;
	
	/// <summary>
	/// False until the first SetPosition, so a fresh or reset cube does not release a cell it never
	/// owned.
	/// </summary>
	private bool hasSetPosition = false;
	
	private Rigidbody rigidBody;
	private BoxCollider boxCollider;
	
	public int bulldozerLives = 3;
	public float colourSpinTime = 5;
	public float colourMatchTime = 5;
	public float bombPulseTime = 1;
	public float bombWhitePercentage = 0.7f;
	
	private ObjectPoolScript fromPool;
	private Animator animator;
	private bool playingExplosionAnimation = false;
	
	/// <summary>
	/// Cell claimed at the start of a move; it is cleared after the move unless an ice slide claims
	/// a new one.
	/// </summary>
	private CellScript destCell;
	private int bulldozerLivesLeft;
	
	private float colourSpinTimer = 0;
	private float changeOrientationTimer = 0;
	private float timerToColourMatch = 0;
	private float bombTimer = 0;
	/// <summary>
	/// Counts down before physics and rendering resume during Landing; SetState sets it to 0 on
	/// entry.
	/// </summary>
	private float delayBeforeLand = 0f;
	
	/// <summary>
	/// When set, a cube that falls off regenerates the initial cube for this cell instead of using
	/// the template path.
	/// </summary>
	private CellScript respawnCell = null;
	/// <summary>
	/// Direction of travel for SlideOff, taken from the ice slide that found no cell.
	/// </summary>
	private EState slideOffMove = EState.Normal;
	
	/// <summary>
	/// Last cell with non-ice behaviour where the cube reached Normal; a fall respawns a copy of
	/// this cube on that cell's grid.
	/// </summary>
	private CellScript cellBeforeWeLandedOnIce = null;
	
	/// <summary>
	/// True when the source and destination cells' up vectors differ by a rounded non-zero angle,
	/// which means the move crossed onto another face; ice sliding is then skipped.
	/// </summary>
	private bool moveWrappedAround = false;
	
	private Renderer myRenderer;
	private bool landingPlaySound;
	
	/// <summary>
	/// Colour of each local side, indexed by ECubeSide; OverrideColour changes only materials,
	/// never this array.
	/// </summary>
	private EColour[] sideColour = new EColour[(int)ECubeSide.Noof];
	
	/// <summary>
	/// Colour orders used by SetDefaultColours, where element i goes to the face sideOrder[i]; each
	/// three-colour table gives two faces the same colour.
	/// </summary>
	private EColour[] colourOrder6Colours = new EColour[] {EColour.Red, EColour.Green, EColour.Yellow, EColour.Pink, EColour.Blue, EColour.Orange};
	private EColour[] colourOrder3ColoursRed = new EColour[] {EColour.Red, EColour.Red, EColour.Pink, EColour.Pink, EColour.Orange, EColour.Orange};
	private EColour[] colourOrder3ColoursYellow = new EColour[] {EColour.Yellow, EColour.Yellow, EColour.Orange, EColour.Orange, EColour.Green, EColour.Green};
	private EColour[] colourOrder3ColoursBlue = new EColour[] {EColour.Blue, EColour.Blue, EColour.Green, EColour.Green, EColour.Pink, EColour.Pink};
	private EColour[] colourOrder3ColoursGreen = new EColour[] {EColour.Green, EColour.Green, EColour.Yellow, EColour.Yellow, EColour.Blue, EColour.Blue};
	private EColour[] colourOrder3ColoursPink = new EColour[] {EColour.Pink, EColour.Pink, EColour.Blue, EColour.Blue, EColour.Red, EColour.Red};
	private EColour[] colourOrder3ColoursOrange = new EColour[] {EColour.Orange, EColour.Orange, EColour.Red, EColour.Red, EColour.Yellow, EColour.Yellow};
	
	private ECubeSide[] sideOrder = new ECubeSide[] {ECubeSide.PlusX, ECubeSide.MinusX, ECubeSide.PlusY, ECubeSide.MinusY, ECubeSide.PlusZ, ECubeSide.MinusZ};
	
	/// <summary>
	/// Returns the live array rather than a copy, so changes made by a caller alter the stored
	/// colours without updating materials.
	/// </summary>
	public EColour[] GetAllSideColours()
	{
		return sideColour;
	}
	
	public void SetRespawnCell(CellScript cell)
	{
		respawnCell = cell;
	}
	
	#endregion Private Properties
	
	#region Unity Methods

	/// <summary>
	/// Caches the components that the rest of the class uses every frame.
	/// </summary>
	void Awake()
	{
		rigidBody = GetComponent<Rigidbody>();
		boxCollider = GetComponent<BoxCollider>();
		animator = GetComponent<Animator>();
		myRenderer = GetComponent<Renderer>();
	}
	
	void Start () 
	{
	}
		
	/// <summary>
	/// Switches the cube to a grid: physics collisions are kept only with that grid's collider, and
	/// each material receives the grid position, the grid normal and the camera's gradient
	/// settings.
	/// </summary>
	public void SetGrid(GridScript newGrid)
	{
		grid = newGrid;

		IgnoreCollisionWithGridsExcept(grid, boxCollider);

		// Converting to Vector4 gives w = 0; the shader receives the xyz values.
		Vector4 gridPos = grid.transform.position;
		Vector4 gridNorm = grid.transform.up;
		
		for(int i = 0; i < myRenderer.materials.Length; i++)
		{
			myRenderer.materials[i].SetVector("_GridPos", gridPos);
			myRenderer.materials[i].SetVector("_GridNorm", gridNorm);
			myRenderer.materials[i].SetColor("_GradTop", CameraScript.instance.cubeGradientTop);
			myRenderer.materials[i].SetColor("_GradBottom", CameraScript.instance.cubeGradientBottom);
			myRenderer.materials[i].SetFloat("_GradRange", CameraScript.instance.cubeGradientFactor);
		}
	}
	#endregion Unity Methods

	#region Private Dynamic Methods
	/// <summary>
	/// Finds every grid on each call; collision is re-enabled for exceptGrid and disabled for all
	/// others, so calling it again after a grid change moves the exemption to the new grid.
	/// </summary>
	private void IgnoreCollisionWithGridsExcept(GridScript exceptGrid, BoxCollider box)
	{
		GridScript[] grids = FindObjectsOfType<GridScript>();
		foreach (GridScript gridScript in grids)
		{
			if (gridScript == exceptGrid)
				Physics.IgnoreCollision(box, gridScript.boxCollider, false);
			else Physics.IgnoreCollision(box, gridScript.boxCollider, true);
		}
	}
	
	/// <summary>
	/// State logic runs before the special effects each frame, so a state change made this frame is
	/// seen by UpdateSpecial.
	/// </summary>
	void Update () 
	{
		UpdateState();
		UpdateSpecial();
		
		// Fix for falling tetris cubes getting caught by lower cubes
		if (WorldScript.instance.gameRequirement == EGameRequirement.Tetris && state == EState.Landing)
		{
			// 1.5 is a height in the grid's local units above the cell.
			if (transform.localPosition.y < 1.5f)
			{
				CellScript cell = grid.GetCell(gridX, gridY);
				if (cell != null && cell.cube != this)
				{
					SetState(EState.Explode);
				}
			}
		}
	}

	private void UpdateSpecial()
	{
		switch(type)
		{
		case ECubeType.BulldozerSpecial:
			SkinnedMeshRenderer renderer = GetComponent<SkinnedMeshRenderer>();
			// The blend shape follows the remaining lives as a percentage, for example 2 of 3
			// lives gives about 66.7.
			renderer.SetBlendShapeWeight(0, ((float)bulldozerLivesLeft / (float)bulldozerLives)*100f);
			break;
		case ECubeType.ColourSpecial:
			if (state == EState.Normal)
			{
				// Spin phase: the cube picks a random different top colour at growing intervals,
				// since the wait is lerped from 0 to 1 second by progress; with colourSpinTime 5
				// and the timer at 2.5 the next change comes 0.5 seconds later.
				if (multiColoured && colourSpinTimer < colourSpinTime)
				{
					if (colourSpinTimer == 0)
					{
						SFXControllerScript.instance.PlaySound(GameSceneScript.instance.colourFirst, 1f);
					}
					
					colourSpinTimer += Time.deltaTime;
					colourSpinTimer = Mathf.Clamp(colourSpinTimer, 0, colourSpinTime);
					
					changeOrientationTimer -= Time.deltaTime;
					if (changeOrientationTimer <= 0)
					{
						RandomiseOrientation(true);
						SetOrientation(upVec, forwardVec);
						changeOrientationTimer = Mathf.Lerp(0f, 1f, colourSpinTimer / colourSpinTime);
					}
				}
				else
				{
					// Countdown phase, reached right away when the cube is not multi-coloured; the
					// sound and animation start only on its first frame.
					if (timerToColourMatch < colourMatchTime)
					{
						if (timerToColourMatch == 0)
						{
							SFXControllerScript.instance.PlaySound(GameSceneScript.instance.colourCountdown, 1f);
							animator.SetTrigger("ColourExplode");
						}
						
						timerToColourMatch += Time.deltaTime;
						timerToColourMatch = Mathf.Clamp(timerToColourMatch, 0, colourMatchTime);
						// The timer is clamped at colourMatchTime and the check is guarded by
						// timerToColourMatch < colourMatchTime, so the colour of the top face is
						// destroyed only once.
						if (timerToColourMatch >= colourMatchTime)
						{
							WorldScript.instance.DestroyAllCubesOfColour(GetColourForSideWorldSpace(ECubeSide.PlusY));
						}
					}
				}
			}

			break;
		case ECubeType.BombSpecial:
			break;
		case ECubeType.StripeSpecial:
			// The timer runs at double speed for the first half of the period and at half speed
			// for the second half; with bombPulseTime 1 these take 0.25 and 1 second.
			if (bombTimer < bombPulseTime * 0.5f)
			{
				bombTimer += Time.deltaTime * 2;
			}
			else
			{
				bombTimer += Time.deltaTime * 0.5f;
			}
					
			float lastBombTimer = bombTimer;
			bombTimer = Mathf.Repeat(bombTimer, bombPulseTime);
			// A drop after Repeat means the period wrapped, so one pulse sound plays per cycle.
			if (bombTimer < lastBombTimer)
			{
				SFXControllerScript.instance.PlaySound(GameSceneScript.instance.bombPulse, 1f);
			}
			
			// PingPong gives a texture alpha that rises from 0 to 1 and back over each period; a
			// timer of 0.25 or 0.75 out of 1 gives 0.5.
			float pulseAlpha = Mathf.PingPong((bombTimer / bombPulseTime) * 2, 1);
			// Only the materials are overridden here, so the stored side colours stay unchanged
			// for matching.
			OverrideColour(ECubeSide.MinusX, ColourScript.GetColour(sideColour[(int)ECubeSide.MinusX]), stripeTexture, false, pulseAlpha);
			OverrideColour(ECubeSide.MinusY, ColourScript.GetColour(sideColour[(int)ECubeSide.MinusY]), stripeTexture, false, pulseAlpha);
			OverrideColour(ECubeSide.MinusZ, ColourScript.GetColour(sideColour[(int)ECubeSide.MinusZ]), stripeTexture, false, pulseAlpha);
			OverrideColour(ECubeSide.PlusX, ColourScript.GetColour(sideColour[(int)ECubeSide.PlusX]), stripeTexture, false, pulseAlpha);
			OverrideColour(ECubeSide.PlusY, ColourScript.GetColour(sideColour[(int)ECubeSide.PlusY]), stripeTexture, false, pulseAlpha);
			OverrideColour(ECubeSide.PlusZ, ColourScript.GetColour(sideColour[(int)ECubeSide.PlusZ]), stripeTexture, false, pulseAlpha);
			break;
		}			
	}
	
	/// <summary>
	/// Adds 25 units/s² of extra gravity: world down while Falling, so the cube drops off the grid,
	/// and grid down otherwise. It only has an effect when the rigidbody is not kinematic.
	/// </summary>
	private void FixedUpdate()
	{
		if (state == EState.Falling)
		{
			rigidBody.AddForce(Vector3.up * -25, ForceMode.Acceleration);
		}
		else
		{
			rigidBody.AddForce(grid.gridUp * -25, ForceMode.Acceleration);
		}
	}
			
	/// <summary>
	/// Restores per-use values on a cube taken from the pool; ownership flags are cleared so the
	/// next SetPosition does not release a stale cell.
	/// </summary>
	public void Reset()
	{
		hasSetPosition = false;
		createOnDestroy = ECubeType.Nothing;
		transform.localScale = Vector3.one;
		rigidBody.velocity = Vector3.zero;
		playingExplosionAnimation = false;
		SetOrientation(initUpVec, initForwardVec);
		bulldozerLivesLeft = bulldozerLives;
		animator.enabled = true;
		colourSpinTimer = 0;
		changeOrientationTimer = 0;
		timerToColourMatch = 0;
		respawnCell = null;
		cellBeforeWeLandedOnIce = null;
	}

	/// <summary>
	/// Paints the faces for the cube type, sets the orientation and enters initialState; grid and
	/// gridX/gridY must already be valid, because SetState reads the cell and Normal claims it
	/// through SetPosition.
	/// </summary>
	public void Setup()
	{
		switch(type)
		{
		case ECubeType.Normal:
			SetDefaultColours();
			break;
		case ECubeType.Blocker:
			SetSideColour(ECubeSide.PlusX, EColour.Black);
			SetSideColour(ECubeSide.MinusX, EColour.Black);
			SetSideColour(ECubeSide.PlusY, EColour.Black);
			SetSideColour(ECubeSide.MinusY, EColour.Black);
			SetSideColour(ECubeSide.PlusZ, EColour.Black);
			SetSideColour(ECubeSide.MinusZ, EColour.Black);
			break;
		case ECubeType.BombSpecial:
			SetDefaultColours();
			break;
		case ECubeType.BulldozerSpecial:
			SetDefaultColours();
			break;
		case ECubeType.StripeSpecial:
			// Stripe cubes get the stripe texture with colouring turned off on every face.
			SetDefaultColours(stripeTexture, false);
			break;
		case ECubeType.ColourSpecial:
			SetDefaultColours();
			break;
		}

		if (randomiseOrientation)
		{
			// RandomiseOrientation already applies the orientation through SetOrientationByColour,
			// so the following SetOrientation reapplies the same vectors.
			RandomiseOrientation();
			SetOrientation(upVec, forwardVec);
		}
		else
		{
			SetOrientationByColour(orientateToColour);
		}

		SetState(initialState);
		SetConstraints();
	}

	/// <summary>
	/// Physics may move the cube but never turns it; rotation is set only through the transform.
	/// </summary>
	private void SetConstraints()
	{
		rigidBody.constraints = RigidbodyConstraints.FreezeRotation;
	}
	
	/// <summary>
	/// Collects the distinct colours visible on the world-facing sides, in ECubeSide order from
	/// MinusZ up to Noof.
	/// </summary>
	private EColour[] GetUniqueColours()
	{
		System.Collections.Generic.List<EColour> colours = new System.Collections.Generic.List<EColour>();
		for(ECubeSide i = ECubeSide.MinusZ; i < ECubeSide.Noof; i++)
		{
			EColour colour = GetColourForSideWorldSpace(i);
			if (colours.Contains(colour) == false)
			{
				colours.Add(colour);
			}
		}
		return colours.ToArray();
	}
		
	/// <summary>
	/// With excludeCurrent, a random distinct colour is chosen, and if it equals the current top
	/// colour the next one is taken, wrapping around; for the colours Red, Green, Blue with Green
	/// on top, a roll of 1 becomes 2 (Blue). With only one distinct colour the top stays the same.
	/// </summary>
	public void RandomiseOrientation(bool excludeCurrent = false)
	{
		if (excludeCurrent)
		{
			EColour currentColourUp = GetColourForSideWorldSpace(ECubeSide.PlusY);
			EColour[] uniqueColours = GetUniqueColours();
			int newColourIndex = Random.Range(0, uniqueColours.Length);
			if (currentColourUp == uniqueColours[newColourIndex])
			{
				newColourIndex++;
				if (newColourIndex >= uniqueColours.Length)
				{
					newColourIndex -= uniqueColours.Length;
				}
			}
			SetOrientationByColour(uniqueColours[newColourIndex]);
		}
		else
		{
			// Picks the colour of a random face, which may be the colour already on top.
			SetOrientationByColour(sideColour[Random.Range(0, sideColour.Length)]);
		}
	}
	
	/// <summary>
	/// Starts a move when the target cell is usable; on any other result the state and moveMode are
	/// left untouched, and the result is returned so the caller can tell a missing cell from an
	/// occupied one.
	/// </summary>
	public EMoveValidResult RequestMove(EState move, EMoveMode moveModeRequested = EMoveMode.Roll)
	{
		EMoveValidResult valid = IsMoveValid(move);
		
		// Get Tetris logic helper - allows partical blocks to be seen as free if cube above is falling towards the cell
		if (WorldScript.instance.gameRequirement == EGameRequirement.Tetris && 
			valid == EMoveValidResult.CellOccupied && WorldScript.instance.levelTimer < WorldScript.instance.timeToReachHardest)
		{
			ESide side = GetSideFromMove(move);
			CellScript cellInDir = GetCellInDirection(side);
			// An occupied result means the neighbour exists, so cellInDir is not null here.
			if (cellInDir.cube != null && cellInDir.cube.state == EState.Landing)
			{
				if (cellInDir.cube.transform.localPosition.y > 1.5f)
				{
					// Taking the landing cube's cell away lets this cube claim it in SetState; the
					// update after the landing cube's call to UpdateState then explodes it in
					// Update once it is low and the cell holds another cube.
					cellInDir.cube.ReleaseOwnershipOfCell();
					valid = EMoveValidResult.Valid;
				}
			}	
		}
		
		if (valid != EMoveValidResult.Valid)
		{
			return valid;
		}
		
		moveMode = moveModeRequested;
		
		SetState(move);
		
		return valid;
	}
	
	/// <summary>
	/// Converts a move state to a direction; any non-move state gives ESide.Noof.
	/// </summary>
	private ESide GetSideFromMove(EState move)
	{
		switch(move)
		{
		case EState.MoveBackward:
			return ESide.Back;
		case EState.MoveForward:
			return ESide.Front;
		case EState.MoveLeft:
			return ESide.Left;
		case EState.MoveRight:
			return ESide.Right;
		}
		return ESide.Noof;
	}
	
	/// <summary>
	/// Inverse of GetSideFromMove; Noof gives Normal.
	/// </summary>
	private EState GetMoveFromSide(ESide side)
	{
		switch(side)
		{
		case ESide.Back:
			return EState.MoveBackward;
		case ESide.Front:
			return EState.MoveForward;
		case ESide.Left:
			return EState.MoveLeft;
		case ESide.Right:
			return EState.MoveRight;
		}
		return EState.Normal;
	}
	
	/// <summary>
	/// Unit step in grid-local space for a direction; Noof gives zero.
	/// </summary>
	private Vector3 MoveVector(ESide side)
	{
		switch(side)
		{
		case ESide.Left:
			return Vector3.left;
		case ESide.Right:
			return Vector3.right;
		case ESide.Front:
			return Vector3.forward;
		case ESide.Back:
			return Vector3.back;
		}
		return Vector3.zero;
	}
	
	/// <summary>
	/// NoCell when there is no neighbour or its behaviour is Invalid; Valid when the cell is empty,
	/// or when this is a bulldozer and the occupant is in play (not dying and not landing);
	/// CellOccupied otherwise.
	/// </summary>
	public EMoveValidResult IsMoveValid(EState move)
	{
		bool isBulldozer = (type == ECubeType.BulldozerSpecial);
		
		ESide side = GetSideFromMove(move);
		CellScript cellInDir = GetCellInDirection(side);
		if (cellInDir != null && cellInDir.behaviour != ECellBehaviour.Invalid)
		{
			if( cellInDir.cube == null || (isBulldozer == true && cellInDir.cube.IsInPlay()))
			{
				return EMoveValidResult.Valid;
			}	
			else
			{
				return EMoveValidResult.CellOccupied;
			}
		}			
		else
		{
			return EMoveValidResult.NoCell;
		}
	}

	private void SetState(EState newState)
	{
		CellScript cell = grid.GetCell(gridX,gridY);
		// A quarter turn is just under 90 degrees; the Normal state snaps the axes with
		// RoundToAxis after every move.
		float distToRotate = 89.9f;
		switch(newState)
		{
			case EState.Normal:
				animator.enabled = true;
				// SetPosition snaps to the cell centre and reclaims the cell, which removes any
				// drift left by the roll.
				SetPosition(gridX, gridY);
				SetOrientation(MathsExtentionScript.RoundToAxis(upVec), MathsExtentionScript.RoundToAxis(forwardVec));
				if (cell.behaviour != ECellBehaviour.Ice)
				{
					// Store last non-ice cell to respawn on if we fall off
					cellBeforeWeLandedOnIce = cell;
				}				
				break;
			case EState.MoveRight:
				animator.enabled = true;

				if (type == ECubeType.BulldozerSpecial)
				{
					// The occupant is matched before the cell is claimed, so TakeOwnershipOfCell
					// finds the cell ready for the bulldozer.
					CheckForCubeDestructionByBulldozer(GetCellInDirection(ESide.Right));
				}
				
				// The destination is claimed at the start of the move so no other cube can move
				// into it while this one rolls.
				destCell = TakeOwnershipOfCell(ESide.Right);
				
				// Pivot on the bottom +X edge in cube units of half a cell; rolls around the Z
				// axis.
				rotatePoint = new Vector3(0.5f, -0.5f, 0 );
				rotateAxis = new Vector3(0, 0, 1);

				moveT = 0.0f;

				previousRotation = transform.localRotation;
				
				// Right and backward rolls turn negatively about their axis, so the edge angle is
				// negated for them. For a roll over a 90-degree edge, movementRotation = -89.9 -
				// 90 = -179.9.
				float angleBetween = -GetAngleBetweenCells(cell, destCell);
				
				moveWrappedAround = Mathf.Round(angleBetween) != 0f;
				
				movementRotation = -distToRotate + angleBetween;

				destRotation = Quaternion.AngleAxis(movementRotation, rotateAxis) * transform.localRotation;

				// Rotates the step direction by the edge angle and converts it to world space,
				// giving the direction the cube travels in when it arrives.
				moveVectorInDestCell = MathsExtentionScript.RotateAround(MoveVector(GetSideFromMove(newState)), rotateAxis, angleBetween);
				moveVectorInDestCell = cell.grid.transform.TransformDirection(moveVectorInDestCell);
				break;
			case EState.MoveLeft:
				animator.enabled = true;

				if (type == ECubeType.BulldozerSpecial)
				{
					CheckForCubeDestructionByBulldozer(GetCellInDirection(ESide.Left));
				}
				
				destCell = TakeOwnershipOfCell(ESide.Left);		
												
				// Pivot on the bottom -X edge; positive rotation about Z tips the cube to the
				// left.
				rotatePoint = new Vector3(-0.5f, -0.5f, 0 );
				rotateAxis = new Vector3(0, 0, 1);

				moveT = 0.0f;
				
				previousRotation = transform.localRotation;
				
				angleBetween = GetAngleBetweenCells(cell, destCell);
				
				moveWrappedAround = Mathf.Round(angleBetween) != 0f;
				
				movementRotation = distToRotate + angleBetween; 
			
				destRotation = Quaternion.AngleAxis(movementRotation, rotateAxis) * transform.localRotation;
				
				moveVectorInDestCell = MathsExtentionScript.RotateAround(MoveVector(GetSideFromMove(newState)), rotateAxis, angleBetween);
				moveVectorInDestCell = cell.grid.transform.TransformDirection(moveVectorInDestCell);
				break;
			case EState.MoveForward:
				animator.enabled = true;

				if (type == ECubeType.BulldozerSpecial)
				{
					CheckForCubeDestructionByBulldozer(GetCellInDirection(ESide.Front));
				}
				
				destCell = TakeOwnershipOfCell(ESide.Front);
				
				// Pivot on the bottom front edge; rolls around the X axis.
				rotatePoint = new Vector3(0f, -0.5f, 0.5f);
				rotateAxis = new Vector3(1, 0, 0);

				moveT = 0.0f;

				previousRotation = transform.localRotation;
				
				angleBetween = GetAngleBetweenCells(cell, destCell);
				
				moveWrappedAround = Mathf.Round(angleBetween) != 0f;
				
				movementRotation = distToRotate + angleBetween;

				destRotation = Quaternion.AngleAxis(movementRotation, rotateAxis) * transform.localRotation;

				moveVectorInDestCell = MathsExtentionScript.RotateAround(MoveVector(GetSideFromMove(newState)), rotateAxis, angleBetween);
				moveVectorInDestCell = cell.grid.transform.TransformDirection(moveVectorInDestCell);
				break;
			case EState.MoveBackward:
				animator.enabled = true;

				if (type == ECubeType.BulldozerSpecial)
				{
					CheckForCubeDestructionByBulldozer(GetCellInDirection(ESide.Back));
				}
				
				destCell = TakeOwnershipOfCell(ESide.Back);
				
				// Pivot on the bottom back edge; negative rotation about X, as for the right roll.
				rotatePoint = new Vector3(0, -0.5f, -0.5f);
				rotateAxis = new Vector3(1, 0, 0);

				moveT = 0.0f;

				previousRotation = transform.localRotation;
				
				angleBetween = -GetAngleBetweenCells(cell, destCell);
				
				moveWrappedAround = Mathf.Round(angleBetween) != 0f;
				
				movementRotation = -distToRotate + angleBetween;

				destRotation = Quaternion.AngleAxis(movementRotation, rotateAxis) * transform.localRotation;

				moveVectorInDestCell = MathsExtentionScript.RotateAround(MoveVector(GetSideFromMove(newState)), rotateAxis, angleBetween);
				moveVectorInDestCell = cell.grid.transform.TransformDirection(moveVectorInDestCell);
				break;
			case EState.Falling:
				animator.enabled = true;
				// Releases the current cell, switches physics on and ignores the grid's collider
				// so the cube drops through the board.
				grid.ReleaseOwnershipOfGridCell(this, gridX, gridY); 
				
				previousPosition = transform.localPosition;
				destinationPosition = previousPosition + new Vector3(0, -2, 0);
				moveT = 0.0f;
				rigidBody.isKinematic = false;
				
				Physics.IgnoreCollision(boxCollider, grid.boxCollider);
				
				break;
			case EState.SlideOff:
				previousPosition = transform.localPosition;
				// SlideOff moves one cell further in the direction that had no cell.
				destinationPosition = previousPosition + MoveVector(GetSideFromMove(slideOffMove));
				moveT = 0.0f;
				break;
			case EState.Landing:
				// Starts 9 units above the cell with a downward speed of 10 and physics on;
				// UpdateState waits for the rigidbody to sleep before finishing.
				previousPosition = GetGridPositionLocal(gridX,gridY) + new Vector3(0, 9, 0);
				destinationPosition = GetGridPositionLocal(gridX,gridY);
				transform.localPosition = previousPosition;
				rigidBody.velocity = new Vector3(0, -10, 0);
				moveT = 0.0f;
				animator.enabled = false;
				
				delayBeforeLand = 0f;
				rigidBody.isKinematic = false;
				GetComponent<Renderer>().enabled = true;
				// Falling cubes use a separate layer, and MoveFinished restores "Cube" when they
				// land.
				gameObject.layer = LayerMask.NameToLayer("Cube Falling");
				
				landingPlaySound = false;				
				break;
			case EState.Explode:
				// Releases a cell claimed by an interrupted move; the cube's own cell is released
				// when the explosion finishes in MoveFinished.
				if (destCell != null)
				{
					grid.ReleaseOwnershipOfGridCell(this, destCell.gridX, destCell.gridY);	
				}
				
				animator.enabled = true;
				moveT = 0f;
				break;
		}

		// Transition!
		state = newState;
	}

	/// <summary>
	/// Neighbour of the current cell in the given direction; it can be null at the edge of the
	/// board, which IsMoveValid and TakeOwnershipOfCell handle.
	/// </summary>
	private CellScript GetCellInDirection(ESide side)
	{
		CellScript cell = grid.GetCell(gridX,gridY);
		return cell.GetCellInDirection(side);
	}
	
	/// <summary>
	/// Matches the occupant with no delay and uses up one life; MoveFinished matches the bulldozer
	/// itself once no lives are left.
	/// </summary>
	private void CheckForCubeDestructionByBulldozer(CellScript cell)
	{
		if (cell.cube != null)
		{
			SFXControllerScript.instance.PlaySound(GameSceneScript.instance.balldozer, 1f);
			cell.grid.MatchCube(cell.cube, 0f, 1, false);
			bulldozerLivesLeft--;
		}
	}

	/// <summary>
	/// Unsigned angle from 0 to 180 between the two cells' up vectors: 0 on a flat grid, 90 across
	/// a right-angled edge.
	/// </summary>
	private float GetAngleBetweenCells(CellScript cellA, CellScript cellB)
	{
		return Vector3.Angle(cellA.transform.up, cellB.transform.up);
	}

	/// <summary>
	/// Claims the neighbour in its own grid, which may be a different grid from the cube's current
	/// one.
	/// </summary>
	private CellScript TakeOwnershipOfCell(ESide direction)
	{
		CellScript cellInDir = GetCellInDirection(direction);
		if (cellInDir != null)
		{
			cellInDir.grid.TakeOwnershipOfGridCell(this, cellInDir);					
		}	
		return cellInDir;		
	}
	
	/// <summary>
	/// Public so that the Tetris helper in RequestMove can free a landing cube's cell.
	/// </summary>
	public void ReleaseOwnershipOfCell()
	{
		grid.ReleaseOwnershipOfGridCell(this, gridX, gridY);	
	}

    private void UpdateState()
	{
		switch(state)
		{
			case EState.MoveRight:
			case EState.MoveLeft:		
			case EState.MoveForward:
			case EState.MoveBackward:

				moveT += Time.deltaTime;
				// Clamping makes the normalised time reach exactly 1, so the final pose matches
				// the destination before MoveFinished runs.
				moveT = Mathf.Clamp(moveT, 0f, moveTime);
				
				float normalisedMoveT = moveT / moveTime;
				
				CellScript sourceCell = grid.GetCell(gridX, gridY);
				
				// Destinations within 1 degree count as level; anything else always rolls, even in
				// Slide mode.
				bool destLevelWithSource = Mathf.Abs(GetAngleBetweenCells(sourceCell, destCell)) < 1.0f;
				
				// When destCell is one of the source cell's four remoteCell entries for this
				// direction, the position is computed both from the source grid and from the
				// destination grid shifted back one cell, and the candidate closer to the camera
				// is used.
				if (sourceCell.remoteCell[1,(int)GetSideFromMove(state)] == destCell
				    || sourceCell.remoteCell[2,(int)GetSideFromMove(state)] == destCell
				    || sourceCell.remoteCell[3,(int)GetSideFromMove(state)] == destCell
				    || sourceCell.remoteCell[0,(int)GetSideFromMove(state)] == destCell)
				{
					Vector3 rotatePart;
					Vector3 destRotatePart;
					
					if (moveMode == EMoveMode.Roll || destLevelWithSource == false)
					{
						// Rotating the vector from the pivot back to the cube centre and adding
						// the pivot turns the cube about its bottom edge; at angle 0 the offset is
						// zero.
						rotatePart = (MathsExtentionScript.RotateAround(-rotatePoint, rotateAxis, 
						                                                Mathf.Lerp(0, movementRotation, normalisedMoveT)) + rotatePoint);
						
						destRotatePart = (MathsExtentionScript.RotateAround(-rotatePoint, rotateAxis, 
						                                                    Mathf.Lerp(0, movementRotation, normalisedMoveT)) + rotatePoint);
					}
					else 
					{
						rotatePart = Vector3.Lerp(Vector3.zero, MoveVector(GetSideFromMove(state)), normalisedMoveT);
						
						destRotatePart = Vector3.Lerp(Vector3.zero, MoveVector(GetSideFromMove(state)), normalisedMoveT);
					}
					
					Vector3 sourcePos = transform.parent.TransformPoint(GetGridPositionLocal(gridX,gridY) + rotatePart);						
					Vector3 destPos = destCell.grid.transform.parent.TransformPoint(destCell.grid.GetGridPositionLocal(destCell.gridX,destCell.gridY) 
					                                                                + (destRotatePart) - MoveVector(GetSideFromMove(state)));
					
					if (Vector3.Distance(sourcePos, CameraScript.instance.transform.position) 
					    < Vector3.Distance(destPos, CameraScript.instance.transform.position))
					{
						transform.position = sourcePos;
					}
					else
					{
						transform.position = destPos;
					}					
				}
				else
				{				
					if (moveMode == EMoveMode.Roll || destLevelWithSource == false)
					{
						transform.localPosition =  GetGridPositionLocal(gridX,gridY) + 
							(MathsExtentionScript.RotateAround(-rotatePoint, rotateAxis, Mathf.Lerp(0, movementRotation, normalisedMoveT))
							 + rotatePoint);
					}
					else 
					{
						transform.localPosition = Vector3.Lerp(GetGridPositionLocal(gridX,gridY), 
						                                       destCell.grid.GetGridPositionLocal(destCell.gridX,destCell.gridY), normalisedMoveT);
					}
				}

				// A slide keeps the current orientation; only rolls update rotation and the cached
				// axes.
				if (moveMode == EMoveMode.Roll || destLevelWithSource == false)
				{
					transform.localRotation =  Quaternion.Slerp(previousRotation, destRotation, normalisedMoveT);
					upVec = transform.localRotation * Vector3.up;
					forwardVec = transform.localRotation * Vector3.forward;
				}

				if (moveT >= moveTime)
				{
					MoveFinished(state);						
				}
				break;
	
			case EState.SlideOff:

				moveT += Time.deltaTime;
				moveT = Mathf.Clamp(moveT, 0f, moveTime);
				
				transform.localPosition = Vector3.Lerp(previousPosition, destinationPosition, moveT / moveTime);

				if (moveT >= moveTime)
				{
					MoveFinished(state);						
				}
				break;
			case EState.Falling:
				moveT += Time.deltaTime;
				// Finishes after just over one second of falling, when MoveFinished respawns and
				// returns the cube to the pool.
				if (moveT > 1f)
				{
					MoveFinished(state);
				}
				break;
			case EState.Landing:
				if (delayBeforeLand > 0f)
				{
					delayBeforeLand -= Time.deltaTime;
					if (delayBeforeLand <= 0f)
					{
						rigidBody.isKinematic = false;
						GetComponent<Renderer>().enabled = true;
					}
				}
				else
				{
					// Waits until the physics body comes to rest on the cell before snapping to
					// it.
					if (rigidBody.IsSleeping())
					{
						MoveFinished(state);
					}
				}
				break;
			case EState.Explode:
				if (moveT < explosionDelay || explosionDelay == 0f)
				{
					moveT += Time.deltaTime;
					// Fires Pop once the delay has passed, guarded by the flag so it fires only
					// once; the Explode state itself is finished by TriggerExplosion, not here.
					if (moveT >= explosionDelay && playingExplosionAnimation == false)
					{
						animator.SetTrigger("Pop");
						playingExplosionAnimation = true;
					}
				}
				break;
		}
	}
	
	/// <summary>
	/// Runs the type effects, spawns debris and then finishes the current state; in Explode this
	/// returns the cube to its pool.
	/// </summary>
	public void TriggerExplosion()
	{
		TriggerSpecials();
		CreateExplosion();
		MoveFinished(state);
	}
	
	public void BombPulseStart()
	{
		SFXControllerScript.instance.PlaySound(GameSceneScript.instance.bombPulse, 1f);
	}

	private void TriggerSpecials()
	{
		switch(type)
		{
		case ECubeType.BulldozerSpecial:
			SFXControllerScript.instance.PlaySound(GameSceneScript.instance.ballDozerExplode, 1f);
			break;
		case ECubeType.BombSpecial:
			SFXControllerScript.instance.PlaySound(GameSceneScript.instance.bomb, 1f);
			// Calls DestroyInAxis on the bomb's own cell with both flags set, on the left and
			// right neighbours with only the second flag, and on the front and back neighbours
			// with only the first, each with a reach of 1.
			grid.DestroyInAxis(GetCell(), true, true, 1);
			grid.DestroyInAxis(GetCell().GetCellInDirection(ESide.Right), false, true, 1);
			grid.DestroyInAxis(GetCell().GetCellInDirection(ESide.Left), false, true, 1);
			grid.DestroyInAxis(GetCell().GetCellInDirection(ESide.Front), true, false, 1);
			grid.DestroyInAxis(GetCell().GetCellInDirection(ESide.Back), true, false, 1);
			break;
		case ECubeType.ColourSpecial:
			SFXControllerScript.instance.PlaySound(GameSceneScript.instance.colourExplode, 1f);
			break;
		case ECubeType.StripeSpecial:
			SFXControllerScript.instance.PlaySound(GameSceneScript.instance.stripeExplode, 1f);
			// Uses the stripe axis of the face now on top; whichever of x and z has the larger
			// magnitude decides the flag, so an axis of (1,0,0) gives true, false with a reach of
			// 10.
			Vector3 axis = GetStripeAxisForSide(GetLocalSideFromWorldSide(ECubeSide.PlusY));
			grid.DestroyInAxis(GetCell(),(Mathf.Abs(axis.x) > Mathf.Abs(axis.z)), (Mathf.Abs(axis.z) > Mathf.Abs(axis.x)), 10);
			break;
		}
	}
		
	public CellScript GetCell()
	{
		return grid.GetCell(gridX, gridY);
	}

	/// <summary>
	/// Only cubes in play of the four listed types can be matched, so Blocker and ColourSpecial are
	/// excluded.
	/// </summary>
	public bool IsMatchable()
	{
		return IsInPlay() && (type == ECubeType.Normal || 
						   type == ECubeType.BombSpecial || 
						   type == ECubeType.StripeSpecial || 
						   type == ECubeType.BulldozerSpecial);
	}

	public bool IsMoveable()
	{
		return (type != ECubeType.Blocker && type != ECubeType.ColourSpecial);
	}
	
	public bool IsCubeCounted()
	{
		return (type != ECubeType.Blocker);
	}

	/// <summary>
	/// In play means neither dying nor landing.
	/// </summary>
	public bool IsInPlay()
	{
		return IsDying() == false && state != EState.Landing;
	}

	public bool IsDying()
	{
		return (state == EState.Falling || state == EState.Explode || state == EState.SlideOff);
	}

	public bool IsMoving()
	{
		return (state == EState.MoveBackward 
		     || state == EState.MoveForward 
		     || state == EState.MoveLeft 
		     || state == EState.MoveRight);
	}
	
	public bool IsSpecial()
	{
		return (type == ECubeType.BombSpecial 
		     || type == ECubeType.BulldozerSpecial 
		     || type == ECubeType.ColourSpecial 
		     || type == ECubeType.StripeSpecial);
	}

	/// <summary>
	/// Returns false when the cube is already in the target state, so repeated matches are counted
	/// once; the delay only applies on the explode path.
	/// </summary>
	public bool Matched(float delay)
	{
		if (explodeOnMatch)
		{
			if (state != EState.Explode)
			{
				explosionDelay = delay;
				SetState(EState.Explode);
				return true;
			}
		}
		else
		{
			if (state != EState.Falling)
			{
				SetState(EState.Falling);
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Handles the end of a state; the Falling and Explode cases return early because the cube has
	/// gone back to its pool.
	/// </summary>
	private void MoveFinished(EState move)
	{
		switch(move)
		{
		case EState.MoveRight:
		case EState.MoveLeft:
		case EState.MoveForward:
		case EState.MoveBackward:
			// Moves ownership, grid and parent to the claimed cell before SetState(Normal) snaps
			// the position there.
			MoveToCell(destCell);
			
			if (moveMode == EMoveMode.Roll)
			{
				SFXControllerScript.instance.PlaySound(GameSceneScript.instance.cube[Random.Range(0, GameSceneScript.instance.cube.Length)], 0.25f);
			}
			
			SetState(EState.Normal);
			
			if (destCell.behaviour == ECellBehaviour.Ice)
			{
				if (moveWrappedAround == false)
				{
					// Converts the arrival direction into the destination grid's space and keeps
					// sliding one more cell the same way.
					EState slideMove = GetMoveFromSide(GetSideFromVector(destCell.grid.transform.InverseTransformDirection(moveVectorInDestCell)));
					EMoveValidResult result = RequestMove(slideMove, EMoveMode.Slide);
					if (result != EMoveValidResult.Valid)
					{
						destCell = null;					
						// Only NoCell reaches this branch, which slides the cube off the board; an
						// occupied cell stops it with a skid effect.
						if (result != EMoveValidResult.CellOccupied)
						{
							slideOffMove = slideMove;
							SetState(EState.SlideOff);
						}
						else
						{
							Instantiate(GameSceneScript.instance.snowSkidEffect, transform.position - grid.transform.up*0.5f, grid.transform.rotation);
						}
					}
				}
				else
				{
					// After crossing onto another face the cube does not slide; it stops with a
					// skid.
					Instantiate(GameSceneScript.instance.snowSkidEffect, transform.position - grid.transform.up*0.5f, grid.transform.rotation);
					destCell = null;
				}
			}
			else destCell = null;
			break;
		case EState.SlideOff:
			SetState(EState.Falling);
			break;
		case EState.Falling:
			// Releases the cell, then respawns either the initial cube of respawnCell or a copy of
			// this cube on the last non-ice cell's grid, and returns the cube to its pool.
			grid.ReleaseOwnershipOfGridCell(this, gridX, gridY);

			// Respawn
			if (respawnCell != null)
			{
				respawnCell.grid.GenerateInitialCubeForCell(respawnCell);
			}
			else if (cellBeforeWeLandedOnIce != null)
			{
				cellBeforeWeLandedOnIce.grid.GenerateCubeFromTemplate(this);
			}
			
			fromPool.ReleaseObject(gameObject);
			return;
		case EState.Landing:
			gameObject.layer = LayerMask.NameToLayer("Cube");
			rigidBody.isKinematic = true;
			animator.enabled = true;
			// Snaps to the exact cell position and applies paint before entering Normal.
			transform.localPosition = destinationPosition;
			CheckForBeingPainted();
			SetState(EState.Normal);
			break;
		case EState.Explode:
			grid.ReleaseOwnershipOfGridCell(this, gridX, gridY);
			fromPool.ReleaseObject(gameObject);
			if (createOnDestroy != ECubeType.Nothing)
			{
				// Runs after the cell is released, so the special is created in an empty cell at
				// the same coordinates.
				grid.CreateSpecial(createOnDestroy, gridX, gridY);
			}
			return;
		}
		
		// A bulldozer with no lives left matches itself once its move or landing is done.
		if (type == ECubeType.BulldozerSpecial && bulldozerLivesLeft <= 0)
		{
			grid.MatchCube(this, 0f, 1, false);
		}
	}

	/// <summary>
	/// The old cell must be released before the coordinates change, because the release reads gridX
	/// and gridY.
	/// </summary>
	private void MoveToCell(CellScript newCell)
	{
		GridScript oldGrid = grid;
		grid.ReleaseOwnershipOfGridCell(this, gridX, gridY);
		SetGrid(newCell.grid);
		transform.parent = newCell.grid.transform.parent;
		gridX = newCell.gridX;
		gridY = newCell.gridY;
		
		CheckForBeingPainted();
		
		// Converts the axes to world space through the old grid and back through the new one, so
		// the cube keeps its world orientation when it changes grid.
		Vector3 vectorToSourceUp = oldGrid.transform.TransformDirection(upVec);
		Vector3 vectorToSourceForward = oldGrid.transform.TransformDirection(forwardVec);

		upVec = grid.transform.InverseTransformDirection(vectorToSourceUp);
		forwardVec = grid.transform.InverseTransformDirection(vectorToSourceForward);
	}
	
	/// <summary>
	/// A paint cell recolours the face that points along MinusY in parent space, which is the face
	/// resting on the cell; other cell behaviours change nothing.
	/// </summary>
	private void CheckForBeingPainted()
	{
		CellScript cell = grid.GetCell(gridX, gridY);
		
		EColour colourToUse = EColour.Noof;
		
		switch(cell.behaviour)
		{
			case ECellBehaviour.BluePaint:
				colourToUse = EColour.Blue;
				break;
			case ECellBehaviour.GreenPaint:
				colourToUse = EColour.Green;
				break;
			case ECellBehaviour.RedPaint:
				colourToUse = EColour.Red;
				break;
			case ECellBehaviour.PinkPaint:
				colourToUse = EColour.Pink;
				break;
			case ECellBehaviour.YellowPaint:
				colourToUse = EColour.Yellow;
				break;
			case ECellBehaviour.OrangePaint:
				colourToUse = EColour.Orange;
				break;
		}
		
		if (colourToUse != EColour.Noof)
		{
			ECubeSide sideToPaint = GetLocalSideFromWorldSide(ECubeSide.MinusY);
			SetSideColour(sideToPaint, colourToUse);
		}
	}
	
	/// <summary>
	/// Unit vector for a side in cube-local space; Noof gives zero.
	/// </summary>
	public static Vector3 GetVectorFromSide(ECubeSide side)
	{
		switch(side)
		{
		case ECubeSide.MinusZ:
			return new Vector3(0,0,-1);
		case ECubeSide.PlusZ:
			return new Vector3(0,0,1);
		case ECubeSide.MinusY:
			return new Vector3(0,-1,0);
		case ECubeSide.MinusX:
			return new Vector3(-1,0,0);
		case ECubeSide.PlusY:
			return new Vector3(0,1,0);
		case ECubeSide.PlusX:
			return new Vector3(1,0,0);
		}
		
		return Vector3.zero;
	}

	/// <summary>
	/// Finds the first face with the colour and turns the cube so that face points up; with no
	/// match the orientation is unchanged. For a red PlusX face, up = left and forward = forward
	/// put local +X along +Y.
	/// </summary>
	public void SetOrientationByColour(EColour colour)
	{
		ECubeSide side = ECubeSide.MinusZ;
		for(; side < ECubeSide.Noof; side++)
		{
			if (sideColour[(int)side] == colour)
			{
				break;
			}
		}
		
		if (side == ECubeSide.Noof)
			return;
		
		switch(side)
		{
		case ECubeSide.PlusX:
			SetOrientation(Vector3.left, Vector3.forward);
			break;
		case ECubeSide.MinusX:
			SetOrientation(Vector3.right, Vector3.forward);
			break;
		case ECubeSide.PlusY:
			SetOrientation(Vector3.up, Vector3.forward);
			break;
		case ECubeSide.MinusY:
			SetOrientation(Vector3.down, Vector3.back);
			break;
		case ECubeSide.PlusZ:
			SetOrientation(Vector3.back, Vector3.up);
			break;
		case ECubeSide.MinusZ:
			SetOrientation(Vector3.forward, Vector3.down);
			break;
		}
	}
	
	/// <summary>
	/// Rounds to the nearest axis and matches one of the six unit vectors; a zero vector gives
	/// Noof.
	/// </summary>
	private ECubeSide GetCubeSideFromVector(Vector3 vector)
	{
		vector = MathsExtentionScript.RoundToAxis(vector);
					
		if (Vector3.Distance(GetVectorFromSide(ECubeSide.MinusX), vector) < 0.1f)
		{
			return ECubeSide.MinusX;
		}
		
		if (Vector3.Distance(GetVectorFromSide(ECubeSide.MinusY), vector) < 0.1f)
		{
			return ECubeSide.MinusY;
		}
		
		if (Vector3.Distance(GetVectorFromSide(ECubeSide.MinusZ), vector) < 0.1f)
		{
			return ECubeSide.MinusZ;
		}
		
		if (Vector3.Distance(GetVectorFromSide(ECubeSide.PlusX), vector) < 0.1f)
		{
			return ECubeSide.PlusX;
		}
		
		if (Vector3.Distance(GetVectorFromSide(ECubeSide.PlusY), vector) < 0.1f)
		{
			return ECubeSide.PlusY;
		}
		
		if (Vector3.Distance(GetVectorFromSide(ECubeSide.PlusZ), vector) < 0.1f)
		{
			return ECubeSide.PlusZ;
		}
		
		return ECubeSide.Noof;
	}
	
	/// <summary>
	/// Only horizontal directions match; up or down gives Noof.
	/// </summary>
	private ESide GetSideFromVector(Vector3 vector)
	{
		vector = MathsExtentionScript.RoundToAxis(vector);
					
		if (Vector3.Distance(MoveVector(ESide.Left), vector) < 0.1f)
		{
			return ESide.Left;
		}
		
		if (Vector3.Distance(MoveVector(ESide.Right), vector) < 0.1f)
		{
			return ESide.Right;
		}
		
		if (Vector3.Distance(MoveVector(ESide.Front), vector) < 0.1f)
		{
			return ESide.Front;
		}
		
		if (Vector3.Distance(MoveVector(ESide.Back), vector) < 0.1f)
		{
			return ESide.Back;
		}
		
		return ESide.Noof;
	}

	/// <summary>
	/// Claims cell (x, y) in the current grid and places the cube at its centre, releasing the old
	/// cell only after the first placement.
	/// </summary>
	public void SetPosition(int x, int y)
	{
		if (hasSetPosition)
			grid.ReleaseOwnershipOfGridCell(this, gridX, gridY);

		transform.localPosition =  GetGridPositionLocal(x, y);
		
		gridX = x;
		gridY = y;
		
		hasSetPosition = true;

		grid.TakeOwnershipOfGridCell(this, gridX, gridY);
	}
	
	/// <summary>
	/// LookRotation maps local +Z to forward and local +Y to up, so the two must not be parallel.
	/// </summary>
	public void SetOrientation(Vector3 up, Vector3 forward)
	{
		upVec = up;
		forwardVec = forward;

		transform.localRotation = Quaternion.LookRotation(forward, up);
	}
	
	public Vector3 GetGridPositionLocal(int x, int y)
	{
		return grid.GetGridPositionLocal(x, y);
	}

	public void SetSideColour(ECubeSide side, EColour colour, Texture texture = null, bool colourTexture = true)
	{		
		// A sprite registered for the colour replaces any texture passed in and switches colouring
		// off for that face.
		Sprite texByColour = GameSceneScript.instance.GetTextureForColour(colour);
		if (texByColour != null)
		{
			texture = texByColour.texture;
			colourTexture = false;
		}
		
		Color col = ColourScript.GetColour(colour);
		
		GetComponent<Renderer>().materials[materialIndex[(int)side]].SetColor("_Colour", col);
		// With no texture the transparent one is used, so the face shows only its colour.
		GetComponent<Renderer>().materials[materialIndex[(int)side]].mainTexture = (texture != null ? texture : transparentTexture);
		GetComponent<Renderer>().materials[materialIndex[(int)side]].SetFloat("_UseTexture", colourTexture ? 0f : 1f);
		GetComponent<Renderer>().materials[materialIndex[(int)side]].SetFloat("_TextureAlpha", 1f);
		
		// Recording the colour here is what matching and GetColourForSideWorldSpace read.
		sideColour[(int)side] = colour;
	}
	
	/// <summary>
	/// Changes only the material of a face; sideColour keeps the logical colour.
	/// </summary>
	public void OverrideColour(ECubeSide side, Color colour, Texture texture = null, bool colourTexture = true, float textureAlpha = 1f)
	{
		GetComponent<Renderer>().materials[materialIndex[(int)side]].SetColor("_Colour", colour);
		GetComponent<Renderer>().materials[materialIndex[(int)side]].mainTexture = (texture != null ? texture : transparentTexture);
		GetComponent<Renderer>().materials[materialIndex[(int)side]].SetFloat("_UseTexture", colourTexture ? 0f : 1f);
		GetComponent<Renderer>().materials[materialIndex[(int)side]].SetFloat("_TextureAlpha", textureAlpha);
	}
	
	public EColour GetSideColour(ECubeSide side)
	{
		return sideColour[(int)side];
	}

	/// <summary>
	/// Pairs each colour with its partner in both directions; any other colour gives Noof.
	/// </summary>
	private EColour GetSecondaryColour(EColour colour)
	{
		switch(colour)
		{
		case EColour.Blue:
			return EColour.Orange;
		case EColour.Orange:
			return EColour.Blue;
		case EColour.Red:
			return EColour.Green;
		case EColour.Green:
			return EColour.Red;
		case EColour.Yellow:
			return EColour.Pink;
		case EColour.Pink:
			return EColour.Yellow;
		}
		
		return EColour.Noof;
	}
	
	public void SetDefaultColours(Texture texture = null, bool colourTexture = true)
	{
		// Base colour: Red when the orientation is randomised, otherwise orientateToColour.
		EColour colour = EColour.Red;
		if (!randomiseOrientation)
		{
			colour = orientateToColour;
		}
		
		EColour secondaryColour = GetSecondaryColour(colour);
		EColour[] options = new EColour[6] {colour, secondaryColour, colour, secondaryColour, colour, secondaryColour};
		
		EColour[] order = colourOrder6Colours;
		switch(numberOfColours)
		{
		case 2:
			order = options;
			break;
		case 3:
			switch(colour)
			{
			case EColour.Red:
				order = colourOrder3ColoursRed;
				break;
			case EColour.Yellow:
				order = colourOrder3ColoursYellow;
				break;
			case EColour.Blue:
				order = colourOrder3ColoursBlue;
				break;
			case EColour.Green:
				order = colourOrder3ColoursGreen;
				break;
			case EColour.Pink:
				order = colourOrder3ColoursPink;
				break;
			case EColour.Orange:
				order = colourOrder3ColoursOrange;
				break;
			}
			break;
		}
		
		if (multiColoured)
		{
			int index = 0;
			// Starts at the first position of the base colour in the order; side and colour use
			// the same index, so each face keeps its positional colour and only which faces turn
			// White depends on the start. With six colours, base Yellow at index 2 and four
			// coloured sides, sideOrder entries 2 to 5 are coloured and 0 and 1 turn White.
			for(; index < order.Length; index++)
			{
				if (order[index] == colour)
					break;
			}
			
			for(int i=0; i<(int)ECubeSide.Noof; i++)
			{			
				if(i < numberOfColouredSides)
				{
					SetSideColour(sideOrder[index], order[index], texture, colourTexture);			
				}
				else
				{
					SetSideColour(sideOrder[index], EColour.White, texture, colourTexture);			
				}
				
				index++;
				if (index >= sideOrder.Length)
					index = 0;
				
			}
		}
		else
		{
			// Single-colour cubes colour faces in this listed order while the count allows, so 3
			// colours PlusX, MinusX and PlusY and leaves the rest White.
			SetSideColour(ECubeSide.PlusX, (numberOfColouredSides > 0 ? colour : EColour.White), texture, colourTexture);
			SetSideColour(ECubeSide.MinusX, (numberOfColouredSides > 1 ? colour : EColour.White), texture, colourTexture);
			SetSideColour(ECubeSide.PlusY, (numberOfColouredSides > 2 ? colour : EColour.White), texture, colourTexture);
			SetSideColour(ECubeSide.MinusY, (numberOfColouredSides > 3 ? colour : EColour.White), texture, colourTexture);
			SetSideColour(ECubeSide.PlusZ, (numberOfColouredSides > 4 ? colour : EColour.White), texture, colourTexture);
			SetSideColour(ECubeSide.MinusZ, (numberOfColouredSides > 5 ? colour : EColour.White), texture, colourTexture);
		}
	}
	
	public EColour GetColourForSideWorldSpace(ECubeSide side)
	{
		return sideColour[(int)GetLocalSideFromWorldSide(side)];
	}
	
	/// <summary>
	/// Undoes the cube's local rotation to find which local face points along the given side's
	/// direction; after SetOrientationByColour has put PlusX up, PlusY maps back to PlusX.
	/// </summary>
	public ECubeSide GetLocalSideFromWorldSide(ECubeSide side)
	{
		Vector3 vec = GetVectorFromSide(side);
		vec = (Quaternion.Inverse(transform.localRotation) * vec);
		vec = MathsExtentionScript.RoundToAxis(vec);
		
		return GetCubeSideFromVector(vec);
	}
	
	private void CreateExplosion()
	{
		// Bottom-left corner of the debris block, offset by a third of a cell in grid space.
		Vector3 from = transform.position + grid.transform.TransformDirection(new Vector3(-1f/3.0f, 1f/3.0f, -1f/3.0f));
		
		GameObject obj = GameSceneScript.instance.explosionPool.GetFreeObject(false);
		// When the effect pool is empty the explosion effect is skipped, and the same applies to
		// each debris piece.
		if (obj != null)
		{
			obj.transform.position = transform.position;
			obj.transform.rotation = grid.transform.rotation;
			obj.GetComponent<OneShotEffectScript>().fromPool = GameSceneScript.instance.explosionPool;
			obj.GetComponent<OneShotEffectScript>().Play();
		}
		
		for(int x = 0; x < debrisNumber/3; x++)
		{
			for(int z = 0; z < debrisNumber/3; z++)
			{
				GameObject debris = GameSceneScript.instance.cubeDebrisPool.GetFreeObject(false);
				if (debris != null)
				{
					CubeDebrisScript debrisScript = debris.GetComponent<CubeDebrisScript>();
					debrisScript.Reset();
					// Debris pieces are laid out a third of a cell apart in the grid's x and z
					// directions.
					debrisScript.transform.position = from + grid.transform.TransformDirection(new Vector3(x * 1f/3f, 0, z * 1f/3f));
					debrisScript.SetSideColour(ECubeSide.PlusX, sideColour[(int)ECubeSide.PlusX]);
					debrisScript.SetSideColour(ECubeSide.MinusX, sideColour[(int)ECubeSide.MinusX]);
					debrisScript.SetSideColour(ECubeSide.PlusY, sideColour[(int)ECubeSide.PlusY]);
					debrisScript.SetSideColour(ECubeSide.MinusY, sideColour[(int)ECubeSide.MinusY]);
					debrisScript.SetSideColour(ECubeSide.PlusZ, sideColour[(int)ECubeSide.PlusZ]);
					debrisScript.SetSideColour(ECubeSide.MinusZ, sideColour[(int)ECubeSide.MinusZ]);
					debrisScript.transform.rotation = transform.rotation;

					// Base velocity plus a random spread on each axis, turned to the grid's
					// orientation.
					Vector3 velocity = grid.transform.TransformDirection(
							debrisVelocity 
							+ new Vector3(Random.Range(-debrisVariance.x, debrisVariance.x), 
									Random.Range(-debrisVariance.y, debrisVariance.y),
									Random.Range(-debrisVariance.z, debrisVariance.z)));
					
					// Applying the impulse 0.2 units behind the centre along the velocity adds
					// some spin to the piece.
					Vector3 pointOfApplication = debrisScript.transform.position - velocity.normalized * 1f/5f;
					debrisScript.GetComponent<Rigidbody>().AddForceAtPosition(velocity, pointOfApplication, ForceMode.Impulse);

					debrisScript.SetPool(GameSceneScript.instance.cubeDebrisPool);
					
					debrisScript.transform.localScale = debrisScale;

					// Debris falls toward the grid and collides only with the current grid, like
					// the cube.
					debrisScript.gravity = grid.gridUp * -25f;
					IgnoreCollisionWithGridsExcept(grid, debrisScript.GetComponent<BoxCollider>());
				}
				
			}
		}	
		
	}
		
	/// <summary>
	/// Pool that receives the cube when Falling or Explode finishes; it must be set before either
	/// can complete.
	/// </summary>
	public void SetPool(ObjectPoolScript pool)
	{
		fromPool = pool;
	}
	
	#endregion Private Dynamic Methods
	
	#region OnCollision Methods
	private void OnCollisionEnter(Collision collisionInfo)
	{
		// Play Landing Noise
		if (state == EState.Landing)
		{
			// Plays one landing sound per landing; SetState resets the flag when a landing starts.
			if (landingPlaySound == false)
			{
				landingPlaySound = true;
				SFXControllerScript.instance.PlaySound(GameSceneScript.instance.cube[Random.Range(0, GameSceneScript.instance.cube.Length)], 0.25f);
			}
		}
	}
	
	private void OnCollisionStay(Collision collisionInfo)
	{		
		// Any contact at near-zero speed makes the body kinematic, whatever the state.
		if (rigidBody.velocity.magnitude < 0.01f)
		{
			rigidBody.isKinematic = true;
		}
	}
	#endregion OnCollision Methods
	
	#region Helper Methods	

	/// <summary>
	/// For a local face, returns one of the cube's axes in parent space, with opposite faces
	/// sharing an axis: the Y faces give up crossed with forward, the Z faces give up, and the X
	/// faces give forward. With no rotation the PlusY face gives (1,0,0).
	/// </summary>
	private Vector3 GetStripeAxisForSide(ECubeSide side)
	{
		switch(side)
		{
		case ECubeSide.PlusY:
			return Vector3.Cross(upVec, forwardVec);
		case ECubeSide.MinusY:
			return Vector3.Cross(upVec, forwardVec);
		case ECubeSide.MinusZ:
			return upVec;
		case ECubeSide.PlusZ:
			return upVec;
		case ECubeSide.PlusX:
			return forwardVec;
		case ECubeSide.MinusX:
			return forwardVec;
		}
		
		return Vector3.zero;
	}
	#endregion Helper Methods	
}

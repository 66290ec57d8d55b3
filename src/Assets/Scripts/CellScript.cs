using System;
using UnityEngine;

/// <summary>
/// Update also runs in the editor. Runtime work is guarded by Application.isPlaying.
/// </summary>
[ExecuteInEditMode]
public class CellScript : MonoBehaviour
{
	[HideInInspector]
	public GridScript grid { get; private set; }	//My grid

	public ECellType type;				//What type of cell I am
	public ECellBehaviour behaviour;	//How the cell behaves

	[Tooltip("Leave as default unless you're setting colour of special")] public ECellPrimaryColour primaryColour;		//My primary colour

	public GameObject editorCube;		//The cube that's displayed in the editor
	public GameObject decal;			//Decal for my surface

	public GameObject specialExplosion;	//Explosion when we collect special

	public ScoreTextScript score;		//Where to display this cell's score

	[HideInInspector]					//Did we hit this cell
	public long moveIndex;

	[HideInInspector]					//The cube on my surface
	public CubeScript cube;
	[HideInInspector]					//My x position on my grid
	public int gridX;
	[HideInInspector]					//My y position on my grid
	public int gridY;
	[HideInInspector]					//What matching cluster of cells i'm in
	public int matchId;

	private bool hasInstanced = false;		//Have we instanced our tricks?

	public Color surfaceTint = Color.white;	//Tint of mesh

	public bool multiColoured = true;		//Can we have multiple colours?

	[Range(1, 6)]
	public int numberOfColours = 6;	//Number of colours we can have on this side

	[Range(0, 6)]
	public int numberOfColourSides = 6;	//Number of sides on this cell that are coloured

	[HideInInspector]
	public CellScript[] otherGridCell = new CellScript[(int)ESide.Noof];		//Cell on next grid

	[HideInInspector]
	public CellScript[,] remoteCell = new CellScript[(int)ECameraOrientation.Noof, (int)ESide.Noof];	//Cell in another direction

	[HideInInspector]
	public CellScript[] matchingCells = new CellScript[(int)ESide.Noof];		//References to matching touching cells

	private float delayToEffect = 0;

	private Renderer surfaceRenderer;
	private Renderer editorCubeRenderer;
	private Renderer decalRenderer;

	private bool materialsSet = false;

	// Use this for initialization
	void Awake()
	{
		//Cache components
		surfaceRenderer = GetComponent<Renderer>();
		decalRenderer = decal.GetComponent<Renderer>();

		// Single-colour cells always end up with one colour, whatever the inspector value is.
		if (!multiColoured)
			numberOfColours = 1;
	}
	
	// Use this for initialization
	void Start()
	{
	}

	//Reset this cell
	public void Reset()
	{
		moveIndex = 0;
		delayToEffect = 0;

		score.Reset();
	}

	//Update is called once per frame
	void Update()
	{
		if (Application.isPlaying)
		{
			if (WorldScript.instance.cellMaterialsReady)
			{
				var myShade = GetShade();

				// Materials are assigned once. The latch is set only when a grid exists, so a cell
				// without a grid retries every frame.
				if (!materialsSet)
				{
					editorCube.SetActive(false);

					if (grid != null)
					{
						var localGridUp = MathsExtentionScript.RoundToAxis(grid.gridUp);

						if (localGridUp.y > 0.99f)		//Grass grid
						{
							// The shade value (0 to 2) indexes the material arrays, so each array
							// needs at least three entries.
							surfaceRenderer.sharedMaterial = WorldScript.instance.cellGrassSurfaceMaterials[(int)myShade];
						}
						else                            //Mud grid
						{
							surfaceRenderer.sharedMaterial = WorldScript.instance.cellMudSurfaceMaterials[(int)myShade];
						}

						if (behaviour == ECellBehaviour.Ice)
						{
							decalRenderer.sharedMaterial = WorldScript.instance.cellIceDecalMaterials[(int)myShade];
							surfaceRenderer.enabled = false;
						}
						else
							decalRenderer.sharedMaterial = GameSceneScript.instance.cellDecalMaterial;

						materialsSet = true;

						switch (behaviour)
						{
							// Reading `.material` gives this cell its own material instance, so
							// each painted cell keeps its own random texture and colour.
							// renderQueue -1 uses the shader's queue.
							case ECellBehaviour.YellowPaint: decal.SetActive(true); decalRenderer.material.mainTexture = GameSceneScript.instance.paintTextures[UnityEngine.Random.Range(0, GameSceneScript.instance.paintTextures.Length)]; decalRenderer.material.SetColor("_Colour", ColourScript.yellow); decalRenderer.material.renderQueue = -1; break;
							case ECellBehaviour.RedPaint: decal.SetActive(true); decalRenderer.material.mainTexture = GameSceneScript.instance.paintTextures[UnityEngine.Random.Range(0, GameSceneScript.instance.paintTextures.Length)]; decalRenderer.material.SetColor("_Colour", ColourScript.red); decalRenderer.material.renderQueue = -1; break;
							case ECellBehaviour.GreenPaint: decal.SetActive(true); decalRenderer.material.mainTexture = GameSceneScript.instance.paintTextures[UnityEngine.Random.Range(0, GameSceneScript.instance.paintTextures.Length)]; decalRenderer.material.SetColor("_Colour", ColourScript.green); decalRenderer.material.renderQueue = -1; break;
							case ECellBehaviour.PinkPaint: decal.SetActive(true); decalRenderer.material.mainTexture = GameSceneScript.instance.paintTextures[UnityEngine.Random.Range(0, GameSceneScript.instance.paintTextures.Length)]; decalRenderer.material.SetColor("_Colour", ColourScript.pink); decalRenderer.material.renderQueue = -1; break;
							case ECellBehaviour.BluePaint: decal.SetActive(true); decalRenderer.material.mainTexture = GameSceneScript.instance.paintTextures[UnityEngine.Random.Range(0, GameSceneScript.instance.paintTextures.Length)]; decalRenderer.material.SetColor("_Colour", ColourScript.blue); decalRenderer.material.renderQueue = -1; break;
							case ECellBehaviour.OrangePaint: decal.SetActive(true); decalRenderer.material.mainTexture = GameSceneScript.instance.paintTextures[UnityEngine.Random.Range(0, GameSceneScript.instance.paintTextures.Length)]; decalRenderer.material.SetColor("_Colour", ColourScript.orange); decalRenderer.material.renderQueue = -1; break;
							case ECellBehaviour.Invalid:
								surfaceRenderer.enabled = false;
								break;
						}
					}
				}

				switch (behaviour)
				{
					case ECellBehaviour.Ice:
					{
						decal.SetActive(true);

						var right = GetCellInDirection(ESide.Right);
						var left = GetCellInDirection(ESide.Left);
						var front = GetCellInDirection(ESide.Front);
						var back = GetCellInDirection(ESide.Back);

						// Each side that borders ice shrinks the decal UVs by this amount.
						// Example: ice on the left only gives uScale 0.87 and uOffset 0. Ice on
						// both sides gives uScale 0.74 and uOffset (1 - 0.74) * 0.5 = 0.13.
						const float edgeBoundary = 0.13f;

						float uScale = 1; float uOffset = 0;
						float vScale = 1; float vOffset = 0;

						bool changedLeft = false;
						if (left != null && left.behaviour == ECellBehaviour.Ice)
						{
							uScale -= edgeBoundary;
							changedLeft = true;
						}
						
						bool changedRight = false;
						if (right != null && right.behaviour == ECellBehaviour.Ice)
						{
							uScale -= edgeBoundary;
							// With ice only on the right the whole trim shifts the offset: 0.13.
							// With ice on both sides it is split: 0.13 of 0.26.
							uOffset += (1.0f - uScale) * (changedLeft ? 0.5f : 1.0f);
							changedRight = true;
						}

						bool changedBack = false;
						if (back != null && back.behaviour == ECellBehaviour.Ice)
						{
							vScale -= edgeBoundary;
							changedBack = true;
						}
						
						bool changedFront = false;
						if (front != null && front.behaviour == ECellBehaviour.Ice)
						{
							vScale -= edgeBoundary;
							// Same split as the u axis, with back taking the place of left.
							vOffset += (1.0f - vScale) * (changedBack ? 0.5f : 1.0f);
							changedFront = true;
						}

						if (changedLeft && changedRight && changedFront && changedBack)
						{
							if (surfaceRenderer.enabled)
							{
								//Don't bother if this cell is fully enclosed
								decalRenderer.material.SetTextureScale("_MainTex", new Vector2(0.74f, 0.74f));
								// 0.74 and 0.13 are the scale and offset the edge logic gives when
								// all four neighbours are ice.
								decalRenderer.material.SetTextureOffset("_MainTex", new Vector2(0.13f, 0.13f));
							}
						}
						else
						{
							surfaceRenderer.enabled = true;
							decalRenderer.material.SetTextureScale("_MainTex", new Vector2(uScale, vScale));
							decalRenderer.material.SetTextureOffset("_MainTex", new Vector2(uOffset, vOffset));
						}
						break;
					}
				}
			}

			//Delayed effect on cell (eg. special)
			if (delayToEffect > 0)
			{
				// Uses scaled time, so the delayed effect pauses with Time.timeScale.
				delayToEffect -= Time.deltaTime;
				if (delayToEffect <= 0)
				{
					// Clamping to exactly 0 is what makes IsWaitingToPlaySpecialEffect return
					// false.
					delayToEffect = 0;
					specialExplosion.GetComponent<OneShotEffectScript>().Play();
				}
			}
		}
	}

	//Get cell in specified direction
	public CellScript GetCellInDirection(ESide side, bool sameAxis=false)
	{
		// Search order: this grid, then the adjacent grid's cell, then the remote cell for the
		// current camera orientation. Returns null when none exists. With sameAxis, the adjacent
		// cell counts only when the two grid normals are within about 18 degrees (dot > 0.95).
		CellScript otherCell = null;

		var myX = gridX;
		var myY = gridY;

		switch (side)
		{
			case ESide.Right:
				myX++;
				break;
			case ESide.Left:
				myX--;
				break;
			case ESide.Front:
				myY++;
				break;
			case ESide.Back:
				myY--;
				break;
		}

		if (grid != null)
		{
			otherCell = grid.GetCell(myX, myY);
		}

		//If the cell wasn't in my grid, look at other grid's cells
		if (otherCell == null)
		{
			if (otherGridCell[(int)side] != null)
			{
				if (!sameAxis || Vector3.Dot(grid.gridUp, otherGridCell[(int)side].grid.gridUp) > 0.95f)
				{
					otherCell = otherGridCell[(int)side];
				}
			}
		}

        //If the cell still wasn't found, look at xref
		if (otherCell == null)
		{
            otherCell = remoteCell[(int)CameraScript.instance.orientation, (int)side];
		}

		return otherCell;
	}

	//Return what shade this cell is - one of four squares that checkerboard the grid
	private EShade GetShade()
	{
		// The sum of the x and y parities gives 0, 1 or 2. Example: x 3 and y 4 give 1 + 0 = 1.
		int uvFlip = 0;
		int outwardsOffset = 0;
		Vector2 localPos = new Vector2(transform.localPosition.x, transform.localPosition.z);

		if (grid != null)
		{
			var localGridUp = MathsExtentionScript.RoundToAxis(grid.gridUp);
			
			if (localGridUp.y > 0.99f)
			{
				// Grass grids use floored world coordinates. Their height divided by 1.41 shifts
				// the parity, so a grid at y 2.82 is offset by 2.
				localPos = new Vector2(Mathf.Floor(transform.position.x), Mathf.Floor(transform.position.z));
				outwardsOffset = Mathf.RoundToInt(grid.transform.position.y / 1.41f);
			}
		}

		//Grid coord UVs
		int xFlipped = Mathf.RoundToInt(Mathf.Repeat(localPos.x - outwardsOffset, 2));
		if (xFlipped == 1)
		{
			uvFlip += 1;
		}
		int yFlipped = Mathf.RoundToInt(Mathf.Repeat(localPos.y - outwardsOffset, 2));
		if (yFlipped == 1)
		{
			uvFlip += 1;
		}

		return (EShade)uvFlip;
	}

	//Set my grid
	public void SetGrid(GridScript newGrid)
	{
		grid = newGrid;
	}

	//Explode with a delay
	public void PlaySpecialEffect(float delay)
	{
		delayToEffect = delay;
	}

	//Are we waiting to play an explosion
	public bool IsWaitingToPlaySpecialEffect()
	{
		// Any nonzero value means an explosion is pending.
		return delayToEffect != 0;
	}

	//Display score for a score pop
	public void DisplayScore(int value)
	{
		score.DisplayScore(value);
	}
}

/*
 * Turns a level description into scene objects. LevelLayout holds grids as rows of character codes
 * plus the win requirement, built by Default or read from a text file by Load. Scenes.level holds
 * the layout BuildLevelScene uses: it copies the requirement onto WorldScript, fills
 * GameSceneScript with silent clips, blank textures and effects, sizes object pools from the total
 * cell count, and calls BuildGrid for each grid. BuildGrid turns every character into a CellScript
 * through Cell.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

// What a level scene holds: the board's layout, laid out by the scene's cells
public class LevelLayout
{
	// One row a string, the first row at the front (gridY 0); one character a cell:
	// '.' random cube, 'R' 'G' 'P' 'B' 'Y' 'O' a cube of that colour on top, '#' blocker, '_' empty cell,
	// 'X' invalid cell, 'i' ice, 'r' 'g' 'p' 'b' 'y' 'o' paint of that colour,
	// 'S' stripe, 'C' colour, 'D' bulldozer, 'M' bomb special
	public List<string[]> grids = new List<string[]>();
	// Where each grid stands in the world
	public List<Vector3> gridPositions = new List<Vector3>();
	/// <summary>
	/// With no other settings a level has a 20-move limit, and the score, time and initial-move
	/// values stay zero.
	/// </summary>
	public EGameRequirement requirement = EGameRequirement.Moves;
	public int maxNumberOfMoves = 20;
	public int minimumScore;
	public float maximumTime;
	public int initialRandomMoves;

	/// <summary>
	/// One 6 by 6 grid at the origin, with two pairs of empty cells, one red paint cell and one ice
	/// cell.
	/// </summary>
	public static LevelLayout Default()
	{
		LevelLayout layout = new LevelLayout();
		layout.AddGrid(Vector3.zero,
			"......",
			"..__..",
			".r....",
			"....i.",
			"..__..",
			"......");
		return layout;
	}

	/// <summary>
	/// Returns the layout so calls can chain. BuildGrid later takes the grid's width from its first
	/// row.
	/// </summary>
	public LevelLayout AddGrid(Vector3 position, params string[] rows)
	{
		grids.Add(rows);
		gridPositions.Add(position);
		return this;
	}

	// A level from a text file: one line a row as above, and lines that set the rest: "grid X Z" starts another grid
	// standing at X, 0, Z; "moves N", "time SECONDS", "score N" or "tetris" sets the requirement
	public static LevelLayout Load(string path)
	{
		// Positions and row lists start with one entry for a first grid at the origin, and each
		// "grid" line adds a pair, so index i of both describes one grid.
		LevelLayout layout = new LevelLayout();
		List<Vector3> positions = new List<Vector3> { Vector3.zero };
		List<List<string>> rows = new List<List<string>> { new List<string>() };
		foreach (string line in File.ReadAllLines(path))
		{
			// Only the first word of a row line is kept, so a row cannot contain spaces; blank
			// lines are skipped.
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			switch (words.Length == 0 ? "" : words[0])
			{
				case "": break;
				case "grid":
					// "grid 3 1" places the next grid at (3, 0, 1). Floats parse with the
					// invariant culture and integers with the current one, and a missing number
					// throws.
					positions.Add(new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), 0f, float.Parse(words[2], CultureInfo.InvariantCulture)));
					rows.Add(new List<string>());
					break;
				// Each requirement line replaces the last, so the final one in the file wins. Load
				// never sets initialRandomMoves.
				case "moves": layout.requirement = EGameRequirement.Moves; layout.maxNumberOfMoves = int.Parse(words[1]); break;
				case "time": layout.requirement = EGameRequirement.Time; layout.maximumTime = float.Parse(words[1], CultureInfo.InvariantCulture); break;
				case "score": layout.requirement = EGameRequirement.Score; layout.minimumScore = int.Parse(words[1]); break;
				case "tetris": layout.requirement = EGameRequirement.Tetris; break;
				default: rows[rows.Count - 1].Add(words[0]); break;
			}
		}
		// Grids that received no rows are dropped. A file that begins with "grid" therefore leaves
		// no grid at the origin.
		for (int i = 0; i < rows.Count; i++)
		{
			if (rows[i].Count > 0)
			{
				layout.AddGrid(positions[i], rows[i].ToArray());
			}
		}
		return layout;
	}
}

public static partial class Scenes
{
	/// <summary>
	/// The layout that BuildLevelScene and Game.Show read; replace it before the level scene is
	/// built.
	/// </summary>
	public static LevelLayout level = LevelLayout.Default();

	public const int cubeLayer = 8;
	public const int cubeFallingLayer = 9;

	private static void BuildLevelScene()
	{
		LayerMask.SetLayerName(cubeLayer, "Cube");
		LayerMask.SetLayerName(cubeFallingLayer, "Cube Falling");

		Transform prefabs = PrefabHolder("Level Prefabs");

		// Tagged MainCamera so that Camera.main, which Game.Roll uses, finds it. It hangs 12 above
		// (0.5, 0, 0.5), looking straight down.
		Camera camera = Make<Camera>("Main Camera");
		camera.gameObject.tag = "MainCamera";
		camera.fieldOfView = 60f;
		camera.transform.position = new Vector3(0.5f, 12f, 0.5f);
		camera.transform.rotation = Quaternion.Euler(new Vector3(90f, 0f, 0f));
		camera.gameObject.AddComponent<AudioListener>();
		CameraScript cameraScript = camera.gameObject.AddComponent<CameraScript>();
		cameraScript.orientation = ECameraOrientation.PlusZMinusX;

		WorldScript world = Make<WorldScript>("World");
		world.gameRequirement = level.requirement;
		world.maxNumberOfMoves = level.maxNumberOfMoves;
		world.minimumScore = level.minimumScore;
		world.maximumTime = level.maximumTime;

		GameSceneScript scene = Make<GameSceneScript>("GameScene");
		scene.gameCamera = cameraScript;
		scene.worldScript = world;
		scene.cube = new AudioClip[] { Clip("Cube1"), Clip("Cube2") };
		scene.cubeFinish = new AudioClip[] { Clip("CubeFinish") };
		scene.bomb = Clip("Bomb");
		scene.bombPulse = Clip("BombPulse");
		scene.balldozer = Clip("Bulldozer");
		scene.ballDozerExplode = Clip("BulldozerExplode");
		scene.match = Clip("Match");
		scene.levelComplete = Clip("LevelComplete");
		scene.colourFirst = Clip("ColourFirst");
		scene.colourCountdown = Clip("ColourCountdown");
		scene.colourExplode = Clip("ColourExplode");
		scene.stripeExplode = Clip("StripeExplode");
		scene.fail = Clip("Fail");
		scene.tutorialSprite = Blank("Tutorial");
		scene.grassTexturesForWorld = new Texture[] { new Texture2D(4, 4) };
		scene.mudTexturesForWorld = new Texture[] { new Texture2D(4, 4) };
		scene.paintTextures = new Texture[] { new Texture2D(4, 4) };
		scene.cellSurfaceMaterial = new Material("CellSurface");
		scene.cellDecalMaterial = new Material("CellDecal");
		scene.snowSkidEffect = Effect("SnowSkid", prefabs).gameObject;
		scene.fruitTextures = Sprites("Fruit");
		scene.animalTextures = Sprites("Animal");
		scene.flowerTextures = Sprites("Flower");
		scene.diceTextures = Sprites("Dice");
		scene.textTextures = Sprites("Text");

		// Counts cells from each grid's first row: the default 6 by 6 grid gives 36, so the cube,
		// debris and explosion pools hold 44 each.
		int cells = 0;
		foreach (string[] rows in level.grids)
		{
			cells += rows.Length * rows[0].Length;
		}
		scene.cubePool = Pool("CubePool", CubePrefab("Cube", prefabs, false), cells + 8);
		scene.stripePool = Pool("StripePool", CubePrefab("Stripe", prefabs, false), 8);
		// Only the bulldozer prefab gets a SkinnedMeshRenderer.
		scene.bulldozerPool = Pool("BulldozerPool", CubePrefab("Bulldozer", prefabs, true), 8);
		scene.bombPool = Pool("BombPool", CubePrefab("Bomb", prefabs, false), 8);
		scene.cubeDebrisPool = Pool("CubeDebrisPool", CubeDebrisPrefab(prefabs), cells + 8);
		scene.explosionPool = Pool("ExplosionPool", Effect("Explosion", prefabs).gameObject, cells + 8);
		scene.tokenPool = Pool("TokenPool", TokenPrefab(prefabs), 16);

		// Grids are built in index order, so Board{i} and Grid{i} match the names Game.Grid looks
		// up.
		for (int i = 0; i < level.grids.Count; i++)
		{
			BuildGrid(i, level.grids[i], level.gridPositions[i]);
		}
	}

	// A grid, its cells beside it under one parent
	private static void BuildGrid(int index, string[] rows, Vector3 position)
	{
		// The board carries the level position; the grid and its cells are its children in
		// board-local space.
		Transform board = Make("Board" + index).transform;
		board.position = position;

		GridScript grid = Make<GridScript>("Grid" + index, board);
		grid.sizeX = rows[0].Length;
		grid.sizeY = rows.Length;
		grid.initialRandomMoves = level.initialRandomMoves;
		grid.minimumMatchCount = 3;
		grid.gameObject.AddComponent<BoxCollider>();
		grid.gameObject.AddComponent<MeshRenderer>().material = new Material("Grid");

		// Integer halving: a width of 6 gives an offset of -2, cells at x -2 to 3 and the grid at
		// 2.5 - 2 = 0.5, under the camera. A width of 5 gives -2, cells -2 to 2 and the grid at 0.
		int offsetX = -((grid.sizeX - 1) / 2);
		int offsetY = -((grid.sizeY - 1) / 2);
		// The grid stands at the centre of its cells
		grid.transform.localPosition = new Vector3((grid.sizeX - 1) / 2f + offsetX, 0, (grid.sizeY - 1) / 2f + offsetY);
		for (int y = 0; y < rows.Length; y++)
		{
			for (int x = 0; x < rows[y].Length; x++)
			{
				CellScript cell = Cell(rows[y][x], board);
				// Row y becomes z, so row 0 sits at the smallest z, at the front.
				cell.transform.localPosition = new Vector3(x + offsetX, 0, y + offsetY);
			}
		}
	}

	private static CellScript Cell(char code, Transform parent)
	{
		CellScript cell = Make<CellScript>("Cell", parent);
		cell.gameObject.AddComponent<MeshRenderer>().material = new Material("CellSurface");
		cell.decal = Make("Decal", cell.transform, false);
		cell.decal.AddComponent<MeshRenderer>().material = new Material("CellDecal");
		cell.editorCube = Make("EditorCube", cell.transform);
		cell.specialExplosion = Effect("SpecialExplosion", cell.transform).gameObject;

		ScoreTextScript score = Make<ScoreTextScript>("Score", cell.transform);
		score.movement = 1f;
		score.scoreText = Make<UnityEngine.UI.Text>("Text", score.transform);
		cell.score = score;

		// Any character not listed, including '.', leaves the cell Random with its default
		// behaviour.
		cell.type = ECellType.Random;
		switch (code)
		{
			case 'R': cell.type = ECellType.Red; break;
			case 'G': cell.type = ECellType.Green; break;
			case 'P': cell.type = ECellType.Pink; break;
			case 'B': cell.type = ECellType.Blue; break;
			case 'Y': cell.type = ECellType.Yellow; break;
			case 'O': cell.type = ECellType.Orange; break;
			case '#': cell.type = ECellType.Blocker; break;
			case 'S': cell.type = ECellType.StripeSpecial; break;
			case 'C': cell.type = ECellType.ColourSpecial; break;
			case 'D': cell.type = ECellType.BulldozerSpecial; break;
			case 'M': cell.type = ECellType.BombSpecial; break;
			case '_': cell.type = ECellType.Empty; break;
			// 'X', 'i' and the lowercase paint codes make an empty cell whose behaviour carries
			// the invalid, ice or paint state.
			case 'X': cell.type = ECellType.Empty; cell.behaviour = ECellBehaviour.Invalid; break;
			case 'i': cell.type = ECellType.Empty; cell.behaviour = ECellBehaviour.Ice; break;
			case 'r': cell.type = ECellType.Empty; cell.behaviour = ECellBehaviour.RedPaint; break;
			case 'g': cell.type = ECellType.Empty; cell.behaviour = ECellBehaviour.GreenPaint; break;
			case 'p': cell.type = ECellType.Empty; cell.behaviour = ECellBehaviour.PinkPaint; break;
			case 'b': cell.type = ECellType.Empty; cell.behaviour = ECellBehaviour.BluePaint; break;
			case 'y': cell.type = ECellType.Empty; cell.behaviour = ECellBehaviour.YellowPaint; break;
			case 'o': cell.type = ECellType.Empty; cell.behaviour = ECellBehaviour.OrangePaint; break;
		}
		return cell;
	}

	// A cube with six faces, each its own material, and its "Pop" clip that ends in the explosion
	private static GameObject CubePrefab(string name, Transform prefabs, bool skinned)
	{
		GameObject cube = Make(name, prefabs);
		cube.layer = cubeLayer;
		cube.AddComponent<Rigidbody>();
		cube.AddComponent<BoxCollider>();
		Animator animator = cube.AddComponent<Animator>();
		animator.AddClip("Pop", 0.3f, "TriggerExplosion", 0.25f);
		animator.AddClip("ColourExplode", 1f);
		Renderer renderer = skinned ? (Renderer)cube.AddComponent<SkinnedMeshRenderer>() : cube.AddComponent<MeshRenderer>();
		renderer.materials = Materials("CubeFace", 6);
		CubeScript script = cube.AddComponent<CubeScript>();
		// Maps the six face slots one-to-one onto the six materials, CubeFace0 to CubeFace5.
		script.materialIndex = new int[] { 0, 1, 2, 3, 4, 5 };
		script.moveTime = 0.25f;
		script.stripeTexture = new Texture2D(4, 4);
		script.transparentTexture = new Texture2D(4, 4);
		return cube;
	}

	private static GameObject CubeDebrisPrefab(Transform prefabs)
	{
		GameObject debris = Make("CubeDebris", prefabs);
		debris.AddComponent<Rigidbody>();
		debris.AddComponent<BoxCollider>();
		debris.AddComponent<CubeDebrisScript>();
		Make("Mesh", debris.transform).AddComponent<MeshRenderer>().materials = Materials("DebrisFace", 6);
		return debris;
	}

	private static GameObject TokenPrefab(Transform prefabs)
	{
		GameObject token = Make("Token", prefabs);
		token.AddComponent<Rigidbody>();
		token.AddComponent<DebrisScript>();
		Make("Mesh", token.transform).AddComponent<MeshRenderer>().material = new Material("Token");
		return token;
	}

	// A particle effect that plays once
	private static OneShotEffectScript Effect(string name, Transform parent)
	{
		// Used both for effects held as prefabs and for each cell's special explosion.
		GameObject effect = Make(name, parent);
		effect.AddComponent<EffectControllerScript>();
		Make<ParticleSystem>("Particles", effect.transform);
		return effect.AddComponent<OneShotEffectScript>();
	}

	private static ObjectPoolScript Pool(string name, GameObject prefab, int size)
	{
		// Each pool is its own root object holding a prefab and a size.
		ObjectPoolScript pool = Make<ObjectPoolScript>(name);
		pool.prefab = prefab;
		pool.size = size;
		return pool;
	}

	private static Material[] Materials(string name, int count)
	{
		Material[] materials = new Material[count];
		for (int i = 0; i < count; i++)
		{
			// Names are the given name plus the index, for example DebrisFace0 to DebrisFace5.
			materials[i] = new Material(name + i);
		}
		return materials;
	}

	private static Sprite[] Sprites(string name)
	{
		// One blank sprite per colour below EColour.Noof, each named after the set plus the
		// colour's enum name.
		Sprite[] sprites = new Sprite[(int)EColour.Noof];
		for (int i = 0; i < sprites.Length; i++)
		{
			sprites[i] = Blank(name + (EColour)i);
		}
		return sprites;
	}
}

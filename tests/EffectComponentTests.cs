/*
 * Tests for small visual and utility components, each built in a bare scene and stepped frame by
 * frame. Expected values assume 60 frames a second, so frame counts are converted to seconds to
 * check timings. Helpers from the shared scene setup build objects, often inactive, so fields can
 * be set before the component first runs. Pools built with Pool back the effect, debris and tile
 * tests, whose objects are expected to come back to their pool when finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Scenes;

// Motion, animation, effect and pool components
public class EffectComponentTests : ComponentTest
{
	private static Vector3 V(float x, float y, float z)
	{
		return new Vector3(x, y, z);
	}

	private static ObjectPoolScript Pool(GameObject prefab, int size)
	{
		// Created inactive so prefab and size are set before activation. The pool test below finds
		// both copies as children immediately after activation.
		ObjectPoolScript pool = Make<ObjectPoolScript>(prefab.name + "Pool", null, false);
		pool.prefab = prefab;
		pool.size = size;
		pool.gameObject.SetActive(true);
		return pool;
	}

	[Fact]
	public void MotionScriptsTurnPulseGrowAndFlashFrameByFrame()
	{
		Bare();
		RotateScript spinner = Make<RotateScript>("Spinner");
		spinner.transform.rotation = Quaternion.Euler(V(0f, 0f, 30f));
		spinner.rotateSpeed = V(0f, 180f, 0f);
		ModulateScaleScript pulse = Make<ModulateScaleScript>("Pulse");
		pulse.maxScale = V(2f, 2f, 2f);
		OnEnableScript popUp = Make<OnEnableScript>("PopUp", null, false);
		popUp.transform.localScale = V(2f, 2f, 2f);
		popUp.scaleUp = true;
		popUp.scaleSpeed = 0.5f;
		popUp.gameObject.SetActive(true);
		FlasherScript flasher = Make<FlasherScript>("Flasher");
		flasher.onTime = 0.2f;
		flasher.offTime = 0.3f;
		flasher.playing = true;

		List<bool> flashes = new List<bool>();
		List<float> pulses = new List<float>();
		// 126 frames are 2.1 s. The spinner turns 180 degrees a second about y, so it reaches 378
		// degrees on top of its starting 30-degree tilt about z.
		for (int frame = 0; frame < 126; frame++)
		{
			Game.Wait(1);
			flashes.Add(flasher.state);
			pulses.Add(pulse.transform.localScale.y);
		}
		// On 0.2 s (12 frames) and off 0.3 s (18 frames) make a 30-frame cycle. Frame 5 is in the
		// first on phase, frame 20 in the off phase, and frame 35 in the second on phase.
		Assert.Equal(new[] { true, false, true }, new[] { 5, 20, 35 }.Select(frame => flashes[frame]));
		// The pulse must reach its maximum of 2 at some point and come back close to 1 after the
		// first second.
		Assert.True(pulses.Max() > 1.99f && pulses.Skip(60).Min() < 1.01f);
		Near(Quaternion.Euler(V(0f, 378f, 0f)) * (Quaternion.Euler(V(0f, 0f, 30f)) * Vector3.up), spinner.transform.up);
		Near(V(2f, 2f, 2f), popUp.transform.localScale);
		// Toggling the object off and on restarts the pop-up from zero scale. Fifteen frames, a
		// quarter second, are expected to bring it to 1, half its original scale of 2.
		popUp.gameObject.SetActive(false);
		popUp.gameObject.SetActive(true);
		Assert.Equal(Vector3.zero, popUp.transform.localScale);
		Game.Wait(15);
		Near(Vector3.one, popUp.transform.localScale);
	}

	[Fact]
	public void PlacementScriptsFaceScatterAndRestoreTheirObjects()
	{
		Bare();
		FaceObjectScript looker = Make<FaceObjectScript>("Looker");
		looker.faceObject = Make("Target");
		looker.faceObject.transform.position = V(3f, 0f, 4f);
		RandomPositionScript scattered = Make<RandomPositionScript>("Scattered");
		scattered.transform.position = V(10f, 20f, 0f);
		scattered.randomOffsetRange = new Vector2(1f, 2f);
		// Created inactive and activated only after its local position is set, so (1, 2, 3) is the
		// position Reset restores below.
		ResetTransformScript piece = Make<ResetTransformScript>("Piece", Make("Holder").transform, false);
		piece.transform.localPosition = V(1f, 2f, 3f);
		piece.gameObject.SetActive(true);

		Game.Wait(1);
		// The target at (3, 0, 4) lies 5 units from the origin, so facing it gives the unit
		// direction (0.6, 0, 0.8).
		Near(V(0.6f, 0f, 0.8f), looker.transform.forward);
		Vector3 moved = scattered.transform.position;
		// The offset range is 1 in x and 2 in y, and x must actually have changed.
		Assert.True(moved.x != 10f && Math.Abs(moved.x - 10f) <= 1f && Math.Abs(moved.y - 20f) <= 2f);
		piece.transform.localPosition = Vector3.zero;
		piece.transform.localScale = V(2f, 2f, 2f);
		piece.Reset();
		Assert.Equal(V(1f, 2f, 3f), piece.transform.localPosition);
		Assert.Equal(Vector3.one, piece.transform.localScale);
	}

	[Fact]
	public void ClipsDestroyTheirObjectAtTheEndAndBehavioursSetRandomIntegers()
	{
		Bare();
		Animator burst = Make<Animator>("Burst");
		// The clip is 0.5 s long with its destroy event at 0.5 s. At 20 frames (0.33 s) the object
		// survives; by 32 frames (0.53 s) it is gone. Unity's bool conversion reports a destroyed
		// object as false.
		burst.AddClip("Burst", 0.5f, "DestroyOnAnimComplete", 0.5f);
		burst.gameObject.AddComponent<DestroyOnAnimCompleteScript>();
		burst.Play("Burst");
		Game.Wait(20);
		Assert.True(burst.gameObject);
		Game.Wait(12);
		Assert.False(burst.gameObject);

		Animator duck = Make<Animator>("Duck");
		duck.AddClip("Idle", 2f);
		// "Random" is expected to be set 0.5 s into the state, to a value from 2 up to but not
		// including 5. At 20 frames it is still 0 and by 32 frames it is set.
		duck.AddBehaviour(new RandomIntAnimationScript { setAfterTime = 0.5f, startRange = 2, randomRange = 3 });
		// "randomIndex" is read right after Play, so it must be chosen on entering the state, from
		// 0 to 2.
		duck.AddBehaviour(new RandomAnimStateBehaviour { numAnims = 3 });
		HashSet<int> randoms = new HashSet<int>(), indices = new HashSet<int>();
		// Twelve restarts are run so that more than one distinct value is expected for each
		// parameter.
		for (int i = 0; i < 12; i++)
		{
			duck.Play("Idle", 0, 0f);
			indices.Add(duck.GetInteger("randomIndex"));
			Game.Wait(20);
			Assert.Equal(0, duck.GetInteger("Random"));
			Game.Wait(12);
			randoms.Add(duck.GetInteger("Random"));
		}
		Assert.True(randoms.All(r => r >= 2 && r < 5) && randoms.Count > 1);
		Assert.True(indices.All(r => r >= 0 && r < 3) && indices.Count > 1);
	}

	[Fact]
	public void ChildAnimationsShowSwapCameraAndHideTheListedObjectsUntilTheClipEnds()
	{
		Bare();
		Camera main = MainCamera(Vector3.zero), cutscene = Make<Camera>("Cutscene");
		Renderer hud = Make<MeshRenderer>("Hud");
		PlayChildAnimationScript show = Make<PlayChildAnimationScript>("Show", null, false);
		show.useCamera = cutscene;
		show.hideObjects = new[] { hud.gameObject };
		Renderer[] actors = { Make<MeshRenderer>("Actor", show.transform), Make<MeshRenderer>("Actor", show.transform) };
		actors[0].gameObject.AddComponent<Animator>().AddClip("Dance", 0.5f);
		actors[1].gameObject.AddComponent<Animator>().AddClip("Dance", 1f);
		show.gameObject.SetActive(true);
		Game.Wait(1);
		// Before Play, the child renderers and the cutscene camera stay off and the main camera
		// stays on.
		Assert.True(actors.All(a => !a.enabled) && !cutscene.enabled && main.enabled);

		show.Play("Dance");
		// At 45 frames (0.75 s) the 1-second clip is still running, so the show is still playing.
		// At 65 frames (1.08 s) every clip has ended and the cameras and hidden objects are
		// restored.
		Game.Wait(45);
		Assert.True(show.IsPlaying() && actors.All(a => a.enabled) && !hud.enabled && cutscene.enabled && !main.enabled);
		Game.Wait(20);
		Assert.True(!show.IsPlaying() && actors.All(a => !a.enabled) && hud.enabled && !cutscene.enabled && main.enabled);
	}

	[Fact]
	public void AScenicOpensAtTheStartAndWobblesOnlyWhenAMovingCubeTouchesIt()
	{
		StartGame(new LevelLayout().AddGrid(Vector3.zero, "RG_", "BPY"));
		Animator tree = Make<Animator>("Tree", null, false);
		tree.AddClip("Default", 1f);
		tree.AddClip("Open", 1f);
		tree.AddClip("Wobble", 1f);
		tree.gameObject.AddComponent<ScenicScript>();
		tree.gameObject.SetActive(true);
		Game.Wait(1);
		Assert.True(tree.GetCurrentAnimatorStateInfo(0).IsName("Open"));

		CubeScript still = Game.Grid(0).GetCell(0, 0).cube, rolling = Game.Grid(0).GetCell(1, 0).cube;
		// SendMessage calls the trigger handler directly. A cube at rest leaves the tree in Open;
		// only the cube made to move by Game.Roll switches it to Wobble.
		tree.gameObject.SendMessage("OnTriggerStay", still.GetComponent<Collider>());
		Assert.True(tree.GetCurrentAnimatorStateInfo(0).IsName("Open"));
		Game.Roll(1, 0, "right");
		Assert.True(rolling.IsMoving());
		tree.gameObject.SendMessage("OnTriggerStay", rolling.GetComponent<Collider>());
		Assert.True(tree.GetCurrentAnimatorStateInfo(0).IsName("Wobble"));
	}

	[Fact]
	public void APoolHandsOutFreeCopiesGrowsOnlyWhenAskedAndTakesThemBack()
	{
		Bare();
		ObjectPoolScript pool = Pool(Make("Crate", PrefabHolder("Prefabs")), 2);
		Assert.Equal(2, pool.transform.childCount);
		GameObject first = pool.GetFreeObject(false), second = pool.GetFreeObject(false);
		Assert.True(first.activeInHierarchy && second.activeInHierarchy && first != second);
		// Without permission to grow, an exhausted pool returns null. Passing true adds a third
		// copy, so three are then in use.
		Assert.True(pool.GetFreeObject(false) == null);
		GameObject third = pool.GetFreeObject(true);
		Assert.Equal(3, pool.NumberInUse());

		// The released object was detached first, so the assertion shows ReleaseObject also puts
		// it back under the pool, besides deactivating it.
		first.transform.SetParent(null);
		pool.ReleaseObject(first);
		Assert.True(!first.activeSelf && first.transform.parent == pool.transform);
		Assert.Equal(new[] { second, third }, pool.GetAllActiveObjects());
		pool.ReleaseAllObjects();
		Assert.Equal(0, pool.NumberInUse());
		// After ReleaseAllObjects the first copy is the one handed out again.
		Assert.Same(first, pool.GetFreeObject(false));
	}

	[Fact]
	public void AnEffectNodePlaysAPooledEffectOnItselfThatGoesBackWhenItStops()
	{
		Bare();
		GameObject spark = Make("Spark", PrefabHolder("Prefabs"));
		spark.AddComponent<EffectControllerScript>();
		// The effect's particles last 0.5 s. The effect is still playing at 25 frames (0.42 s) and
		// back in the pool at 35 frames (0.58 s).
		Make<ParticleSystem>("Particles", spark.transform).duration = 0.5f;
		spark.AddComponent<OneShotEffectScript>();
		ObjectPoolScript pool = Pool(spark, 1);
		EffectNodeScript node = Make<EffectNodeScript>("Node"), other = Make<EffectNodeScript>("Other");
		node.transform.position = V(5f, 0f, 0f);
		node.effectPool = other.effectPool = pool;

		node.Play();
		// The pool holds one copy and the node already has it, so the second node plays nothing
		// and gets no child.
		other.Play();
		Assert.Equal(0, other.transform.childCount);
		EffectControllerScript effect = node.GetComponentInChildren<EffectControllerScript>();
		Assert.Equal(V(5f, 0f, 0f), effect.transform.position);
		Game.Wait(25);
		Assert.True(effect.IsPlaying());
		Game.Wait(10);
		Assert.True(!effect.gameObject.activeSelf && effect.transform.parent == pool.transform);
	}

	[Fact]
	public void DebrisShrinksThenGoesBackToItsPoolAndABorrowedChildToItsParent()
	{
		Bare();
		Transform prefabs = PrefabHolder("Prefabs");
		GameObject shard = Make("Shard", prefabs), chunk = Make("Chunk", prefabs);
		shard.AddComponent<Rigidbody>();
		chunk.AddComponent<Rigidbody>();
		DebrisScript shardScript = shard.AddComponent<DebrisScript>();
		CubeDebrisScript chunkScript = chunk.AddComponent<CubeDebrisScript>();
		shardScript.lifeTime = chunkScript.lifeTime = 1f;
		// With no variance, both lifetimes are exactly 1 s, so the frame counts below are
		// deterministic.
		shardScript.lifeTimeVariance = chunkScript.lifeTimeVariance = 0f;
		chunkScript.gravity = V(0f, -9f, 0f);
		// Six materials, one for each side; SetSideColour colours the material at the side's
		// index.
		Make<MeshRenderer>("Mesh", chunk.transform).materials = new Material[6].Select(m => new Material("Face")).ToArray();
		ObjectPoolScript shards = Pool(shard, 1), chunks = Pool(chunk, 1);

		Transform cube = Make("Cube").transform, mesh = Make("CubeMesh", cube).transform;
		mesh.localPosition = Vector3.up;
		bool finished = false;
		DebrisScript debris = shards.GetFreeObject(false).GetComponent<DebrisScript>();
		debris.SetPool(shards);
		debris.Reset();
		// SetChild moves the cube's mesh under the debris with its local position zeroed. The
		// callback marks the moment it is handed back.
		debris.SetChild(mesh.gameObject, cube.gameObject, () => finished = true);
		CubeDebrisScript cubeDebris = chunks.GetFreeObject(false).GetComponent<CubeDebrisScript>();
		cubeDebris.SetPool(chunks);
		cubeDebris.Reset();
		cubeDebris.SetSideColour(ECubeSide.PlusY, EColour.Red);
		Transform piece = cubeDebris.transform.GetChild(0);
		Assert.True(mesh.parent == debris.transform && mesh.localPosition.y == 0f);

		// At 20 frames neither piece has shrunk yet. At 45 frames both are partway and equal in
		// scale. At 65 frames, past the 1 s lifetime, both are back in their pools and the mesh is
		// back on the cube with its old offset and scale.
		Game.Wait(20);
		Assert.True(mesh.localScale.x == 1f && piece.localScale.x == 1f);
		Game.Wait(25);
		Assert.True(mesh.localScale.x > 0.01f && mesh.localScale.x < 0.99f && piece.localScale.x == mesh.localScale.x);
		// Gravity of -9 applied for 45 frames (0.75 s) gives a vertical velocity of -6.75.
		Near(V(0f, -9f * 45f / 60f, 0f), cubeDebris.GetComponent<Rigidbody>().velocity);
		Assert.Equal(ColourScript.GetColour(EColour.Red), piece.GetComponent<Renderer>().materials[(int)ECubeSide.PlusY].GetColor("_Colour"));
		Assert.False(finished);
		Game.Wait(20);
		Assert.True(!debris.gameObject.activeSelf && !cubeDebris.gameObject.activeSelf && finished);
		Assert.True(mesh.parent == cube && mesh.localPosition.y == 1f && mesh.localScale.x == 1f);
	}

	[Fact]
	public void AScoreRisesGrowsFadesAndHidesFacingAwayFromTheCamera()
	{
		Bare();
		MainCamera(V(0f, 0f, -10f));
		ScoreTextScript score = Make<ScoreTextScript>("Score", null, false);
		score.movement = 1f;
		score.scoreText = Make<Text>("Text", score.transform);
		score.transform.localPosition = V(0f, 2f, 0f);
		score.gameObject.SetActive(true);
		// Reset runs after activation so the score starts from its base position before
		// DisplayScore.
		score.Reset();

		score.DisplayScore(30);
		Assert.Equal("30", score.scoreText.text);
		// After 15 frames the score has risen but by less than 1 unit, is at half scale and is
		// fully opaque. The text's forward points along the line from the camera, so its readable
		// face is toward the camera.
		Game.Wait(15);
		Near(Vector3.one * 0.5f, score.transform.localScale);
		Assert.True(score.transform.localPosition.y > 2.1f && score.transform.localPosition.y < 2.9f && score.scoreText.color.a == 1f);
		Near((score.transform.position - Camera.main.transform.position).normalized, score.scoreText.transform.forward, 0.01f);
		// After 45 frames it is at full scale and about half faded. After 65 frames it has
		// deactivated itself.
		Game.Wait(30);
		Near(Vector3.one, score.transform.localScale);
		Assert.InRange(score.scoreText.color.a, 0.4f, 0.6f);
		Game.Wait(20);
		Assert.False(score.gameObject.activeSelf);
	}

	[Fact]
	public void TilesAreAddedWhileTheLastIsInViewAndTheOldestIsRecycledWhenThePoolIsEmpty()
	{
		Bare();
		Camera camera = MainCamera(V(0f, 0f, -10f));
		camera.orthographic = true;
		GameObject tile = Make("Tile", PrefabHolder("Prefabs"));
		Make<MeshRenderer>("Mesh", tile.transform);
		TileObjectScript road = Make<TileObjectScript>("Road");
		road.tileObjectInX = true;
		road.tileOffset = V(2f, 0f, 0f);
		road.objectPool = Pool(tile, 3);
		Func<float[]> tiles = () => road.objectPool.GetAllActiveObjects().Select(t => t.transform.position.x).OrderBy(x => x).ToArray();

		// Tiles are placed 2 units apart in x. With the camera at x 0 the tiles at 2 and 4 exist.
		Game.Wait(5);
		Assert.Equal(new[] { 2f, 4f }, tiles());
		// Moving the camera to x 4 needs tiles at 6 and 8, but the pool has only three. The oldest
		// tile, at 2, is reused, leaving 4, 6 and 8.
		camera.transform.position = V(4f, 0f, -10f);
		Game.Wait(5);
		Assert.Equal(new[] { 4f, 6f, 8f }, tiles());
	}

	[Fact]
	public void AModelIsCopiedAsFlattenedInactiveCubesInLevelsOfThreeByHeight()
	{
		Bare();
		GameObject tower = Make("Tower", PrefabHolder("Prefabs"));
		// Sorted, the heights are 0 to 5, so level 0 should hold heights 0, 1 and 2, and level 1
		// should hold 3, 4 and 5.
		float[] heights = { 3f, 0f, 5f, 1f, 4f, 2f };
		for (int i = 0; i < heights.Length; i++)
		{
			Make<MeshRenderer>("Block", tower.transform).transform.localPosition = V(i, heights[i], 0f);
		}
		ReplicateAndFlattenObjectScript levels = Make<ReplicateAndFlattenObjectScript>("Levels", null, false);
		levels.objectToReplicate = tower;
		levels.gameObject.SetActive(true);
		Game.Wait(1);

		// The original model keeps its six blocks; the copies are separate children of the
		// replicator.
		Assert.True(levels.transform.childCount == 6 && tower.transform.childCount == 6);
		GameObject[] cubes = levels.GetLevelCubes(0).Concat(levels.GetLevelCubes(1)).ToArray();
		Assert.Equal(new[] { 0f, 1f, 2f, 3f, 4f, 5f }, cubes.Select(c => c.transform.position.y));
		Assert.All(cubes, c => Assert.True(!c.activeSelf && c.transform.localScale.x == 0.5f));
	}
}

/*
 * Coordinates a level played across all the GridScript grids in the scene, as a singleton driven
 * by a per-frame state machine. Setup waits for every grid to initialise, then links cells edge to
 * edge between touching grids and across stacked horizontal grids for each camera orientation, and
 * builds the shared cell materials before entering Idle. In Normal it advances the level timer,
 * finds same-coloured groups on cube tops once all grids are static, drops timed cubes in Tetris
 * mode, sums moves and scores from the grids and decides success or failure. End waits for
 * destruction effects before calling GameSceneScript, and leaving Idle resets the grids and
 * counters.
 */
using UnityEngine;
using System.Collections.Generic;

public class WorldScript : MonoBehaviour {
    /// <summary>
    /// UpdateState does nothing in Idle, and leaving Idle triggers Reset through SetState.
    /// </summary>
    public enum EState {
        Setup,
        Idle,
        Normal,
        End
    }

    public static WorldScript instance { get; private set; }

    /// <summary>
    /// These decide failure in CheckForGameEnd; a zero maxNumberOfMoves, minimumScore or
    /// maximumTime means that limit is not enforced.
    /// </summary>
    [Header("Game Type")]
    public EGameRequirement gameRequirement;
    public int maxNumberOfMoves;
    public int minimumScore;
    public float maximumTime;

    /// <summary>
    /// In Tetris mode UpdateState rewrites these flags, and sixColour, on every unpaused frame from
    /// the level timer.
    /// </summary>
    [Header("Cube Drops")]
    public bool singleColour;
    public bool twoColour;
    public bool threeColour;

    /// <summary>
    /// Vertical spacing between stacked horizontal grids; MatchRemoteCells divides their height
    /// difference by it to get the number of diagonal steps between them.
    /// </summary>
    public float remoteGridHeightOffset = 1.41f;
    /// <summary>
    /// Smallest linked group that CheckForMatches destroys; groups larger than this are flagged as
    /// such to MatchCube.
    /// </summary>
    public int minimumMatchCount = 3;
    /// <summary>
    /// The Tetris drop interval falls from dropTimeStart to dropTimeEnd over timeToReachHardest
    /// seconds, then rises from dropTimeEnd to dropTimeSuperHard until timeToReachSuperHard. With
    /// the defaults it goes from 5 s to 0.1 s in the first minute and back up to 0.5 s by two
    /// minutes.
    /// </summary>
    public float dropTimeStart = 5.0f;
    public float dropTimeEnd = 0.1f;
    public float timeToReachHardest = 60.0f;
    /// <summary>
    /// A six-colour cube is allowed only after this many seconds have passed since the last one was
    /// generated.
    /// </summary>
    public float minTimeBetween6Colour = 20.0f;
    public float timeToReachSuperHard = 120.0f;
    public float dropTimeSuperHard = 0.5f;

    public bool sixColour = true;

    [Header("Effects")]
    public float explosionDelayMult = 0.1f;

    [HideInInspector]
    public Material[] cellGrassSurfaceMaterials = new Material[(int)EShade.Noof];
    [HideInInspector]
    public Material[] cellMudSurfaceMaterials = new Material[(int)EShade.Noof];
    [HideInInspector]
    public Material[] cellIceDecalMaterials = new Material[(int)EShade.Noof];

    public bool cellMaterialsReady { get; private set; }

    [HideInInspector]
    public bool canSelectCube = true;

    public int levelNumber { get; private set; }
    public float levelTimer { get; private set; }

    public int totalNumberOfMoves { get; private set; }
    public int totalScore { get; private set; }

    private bool amILoadingCommon;
    private bool levelComplete;
    private bool levelSuccess;

    /// <summary>
    /// Every GridScript in the scene, gathered once in Start. Every per-grid loop, including
    /// Shutdown, reads it.
    /// </summary>
    private GridScript[] grids;

    /// <summary>
    /// For each camera orientation, the diagonal XZ step to a grid stacked one
    /// remoteGridHeightOffset away. Set in Awake and scaled in MatchRemoteCells.
    /// </summary>
    private Vector3[] remoteOffset = new Vector3[(int)ECameraOrientation.Noof];

    /// <summary>
    /// Makes the Setup work run only once; Reset clears it.
    /// </summary>
    private bool matchedGridCells;

    /// <summary>
    /// Reset clears this array in place, so the array handed out by GetAchievements stays the same
    /// object.
    /// </summary>
    private bool[] achievements = new bool[(int)EGameRequirement.Noof];

    /// <summary>
    /// Scratch lists that CheckForMatches reuses on each pass, preallocated for 1024 (16 × 16 × 4)
    /// entries.
    /// </summary>
    private List<CubeScript> matchableCubes = new List<CubeScript>(16 * 16 * 4);
    private List<CellScript> processingCells = new List<CellScript>(16 * 16 *4);

    /// <summary>
    /// Starts at zero and Reset puts it back to zero, so the first Tetris cube drops on the first
    /// unpaused Normal frame.
    /// </summary>
    private float timeTillNextCubeDrop = 0;

    public string tutorialText { get; private set; }

    public EState state { get; private set; }

    private float timeSinceLast6Colour = 0.0f;

    [HideInInspector]
    public long moveIndex = 1;

    /// <summary>
    /// Only the first instance is kept: a later one destroys its GameObject and returns before the
    /// static reference is touched. Each remoteOffset entry has ±1 on X and Z, pairing the axes its
    /// ECameraOrientation name lists.
    /// </summary>
    void Awake() {
        if (instance != null) {
            Destroy(gameObject);
            return;
        }
        instance = this;

        remoteOffset[(int)ECameraOrientation.PlusXPlusZ] = new Vector3(1.0f, 0.0f, 1.0f);
        remoteOffset[(int)ECameraOrientation.PlusZMinusX] = new Vector3(-1.0f, 0.0f, 1.0f);
        remoteOffset[(int)ECameraOrientation.MinusXMinusZ] = new Vector3(-1.0f, 0.0f, -1.0f);
        remoteOffset[(int)ECameraOrientation.MinusZPlusX] = new Vector3(1.0f, 0.0f, -1.0f);
    }

	// Use this for initialization
	void Start () {
        grids = FindObjectsOfType<GridScript>();
        SetState(EState.Setup);
    }

    /// <summary>
    /// Builds three shaded copies of the surface material for grass, three for mud, and three of
    /// the decal material for ice. Grass and mud take the texture for the current world, falling
    /// back to entry 0 when the array is shorter than the world index: level 45 is world 2, so it
    /// uses entry 0 if only two textures exist. cellMaterialsReady is raised only after all three
    /// arrays are filled.
    /// </summary>
    void CreateSharedMaterials() {
        for (int i = 0; i < (int)EShade.Noof; i++) {
            cellGrassSurfaceMaterials[i] = new Material(GameSceneScript.instance.cellSurfaceMaterial);
            int world = GetWorld();
            if (GameSceneScript.instance.grassTexturesForWorld.Length > world) {
                cellGrassSurfaceMaterials[i].mainTexture = GameSceneScript.instance.grassTexturesForWorld[world];
            } else {
                cellGrassSurfaceMaterials[i].mainTexture = GameSceneScript.instance.grassTexturesForWorld[0];
            }
            Color col = Color.white;
            // Shades darken by multiplying RGB by 1.0, 0.95 or 0.9, so white becomes (0.9, 0.9,
            // 0.9) for Dark; alpha is kept.
            float colMult = 1.0f;
            switch ((EShade)i) {
                case EShade.Normal: cellGrassSurfaceMaterials[i].name = "CellSurfaceGrassNormal"; break;
                case EShade.Medium: colMult = 0.95f; cellGrassSurfaceMaterials[i].name = "CellSurfaceGrassMedium"; break;
                case EShade.Dark: colMult = 0.9f; cellGrassSurfaceMaterials[i].name = "CellSurfaceGrassDark"; break;
            }
            Color matCol = new Color(col.r * colMult, col.g * colMult, col.b * colMult, col.a);
            cellGrassSurfaceMaterials[i].SetColor("_Colour", matCol);
        }

        for (int i = 0; i < (int)EShade.Noof; i++) {
            cellMudSurfaceMaterials[i] = new Material(GameSceneScript.instance.cellSurfaceMaterial);
            int world = GetWorld();
            if (GameSceneScript.instance.mudTexturesForWorld.Length > world) {
                cellMudSurfaceMaterials[i].mainTexture = GameSceneScript.instance.mudTexturesForWorld[world];
            } else {
                cellMudSurfaceMaterials[i].mainTexture = GameSceneScript.instance.mudTexturesForWorld[0];
            }
            Color col = Color.white;
            float colMult = 1.0f;
            switch ((EShade)i) {
                case EShade.Normal: cellMudSurfaceMaterials[i].name = "CellSurfaceMudNormal"; break;
                case EShade.Medium: colMult = 0.95f; cellMudSurfaceMaterials[i].name = "CellSurfaceMudMedium"; break;
                case EShade.Dark: colMult = 0.9f; cellMudSurfaceMaterials[i].name = "CellSurfaceMudDark"; break;
            }
            Color matCol = new Color(col.r * colMult, col.g * colMult, col.b * colMult, col.a);
            cellMudSurfaceMaterials[i].SetColor("_Colour", matCol);
        }

        for (int i = 0; i < (int)EShade.Noof; i++) {
            cellIceDecalMaterials[i] = new Material(GameSceneScript.instance.cellDecalMaterial);
            Color col = Color.white;
            float colMult = 1.0f;
            switch ((EShade)i) {
                case EShade.Normal: cellIceDecalMaterials[i].name = "CellIceDecalNormal"; break;
                case EShade.Medium: colMult = 0.9f; cellIceDecalMaterials[i].name = "CellIceDecalMedium"; break;
                case EShade.Dark: colMult = 0.8f; cellIceDecalMaterials[i].name = "CellIceDecalDark"; break;
            }
            // Ice shades scale only the red channel, by 0.9 or 0.8, so Dark ice is (0.8, 1, 1), a
            // cyan tint rather than a grey.
            Color matCol = new Color(col.r * colMult, col.g, col.b, col.a);
            cellIceDecalMaterials[i].SetColor("_Colour", matCol);
            // A scale of 0.74 with an offset of 0.13 on each axis samples the centred middle of
            // the texture, since 0.13 + 0.74 + 0.13 = 1.
            cellIceDecalMaterials[i].SetTextureScale("_MainTex", new Vector2(0.74f, 0.74f));
            cellIceDecalMaterials[i].SetTextureOffset("_MainTex", new Vector2(0.13f, 0.13f));
            // A render queue of -1 makes Unity use the shader's own queue.
            cellIceDecalMaterials[i].renderQueue = -1;
        }


        cellMaterialsReady = true;
    }

    /// <summary>
    /// Reset runs only when leaving Idle, including a switch from Idle to Idle, and before the new
    /// state is stored. A level started from Idle therefore begins with fresh grids and counters,
    /// while entering Idle does not reset anything.
    /// </summary>
    public void SetState(EState newState)
    {
        switch (state) {
            case EState.Idle:
                Reset();
                break;
        }
        state = newState;
    }

    void UpdateState()
    {
        switch (state) {
            case EState.Setup:
                // Linking needs every grid's cells to exist, so nothing happens until all grids
                // report hasInitialised.
                if (!matchedGridCells) {
                    bool setupComplete = true;
                    foreach (GridScript grid in grids) {
                        if (!grid.hasInitialised) {
                            setupComplete = false;
                        }
                    }

                    if (setupComplete) {
                        // Both linking steps add to each grid's connectedGrids before the grids
                        // are asked to cache them, so this order must hold.
                        MatchGridCells();
                        MatchRemoteCells();
                        CacheAllConnectedGrids();
                        CreateSharedMaterials();
                        matchedGridCells = true;
                        SetState(EState.Idle);
                    }
                }
                break;
            case EState.Normal:
                // While paused, the timer and the drops freeze, but the end checks below this
                // block still run.
                if (!GameControllerScript.instance.IsPaused()) {
                    levelTimer += Time.deltaTime;                
                    bool gridIsIdle = true;
                    // Matches are searched only when every grid reports static. The flag passed
                    // here is true only in Tetris mode, while the second loop always passes false
                    // to decide whether a Tetris level can end.
                    foreach (GridScript grid in grids) {
                        if (!grid.IsEverythingStatic(gameRequirement == EGameRequirement.Tetris)) {
                            gridIsIdle = false;
                        }
                    }
                    if (gridIsIdle) {
                        CheckForMatches();
                    }
                    bool gridIsIdleNotFalling = true;
                    foreach (GridScript grid in grids) {
                        if (!grid.IsEverythingStatic(false)) {
                            gridIsIdleNotFalling = false;
                        }
                    }

                    // With timeToReachHardest at 60, two colours start after 15 s and three after
                    // 30 s. Six start after 45 s, but only if more than minTimeBetween6Colour
                    // seconds have passed since the last six-colour cube.
                    if (gameRequirement == EGameRequirement.Tetris) {
                        singleColour = true;
                        twoColour = levelTimer > (timeToReachHardest * 0.25f);
                        threeColour = levelTimer > (timeToReachHardest * 0.5f);
                        sixColour = (levelTimer > (timeToReachHardest * 0.75f)) && (timeSinceLast6Colour > minTimeBetween6Colour);

                        timeSinceLast6Colour += Time.deltaTime;

                        timeTillNextCubeDrop -= Time.deltaTime;
                        // A new interval is set only when GenerateCube returns a cube. A null
                        // result leaves the timer at or below zero, so generation is tried again
                        // every frame.
                        if (timeTillNextCubeDrop <= 0.0f) {
                            CubeScript testCube = grids[0].GenerateCube();
                            if (testCube != null) {
                                if (testCube.numberOfColours == 6) {
                                    timeSinceLast6Colour = 0.0f;
                                }
                                if (instance.levelTimer > timeToReachHardest)
                                {
                                    // Past timeToReachHardest the interval rises again: at 90 s
                                    // with the defaults, t = (90 - 60) / (120 - 60) = 0.5, giving
                                    // Lerp(0.1, 0.5, 0.5) = 0.3 s. Mathf.Lerp clamps t, so after
                                    // 120 s the interval stays at 0.5 s.
                                    timeTillNextCubeDrop = Mathf.Lerp(dropTimeEnd, dropTimeSuperHard, (instance.levelTimer - timeToReachHardest) / (timeToReachSuperHard - timeToReachHardest));
                                }
                                else
                                {
                                    // At 30 s with the defaults, Lerp(5, 0.1, 30 / 60) gives 2.55
                                    // s.
                                    timeTillNextCubeDrop = Mathf.Lerp(dropTimeStart, dropTimeEnd, instance.levelTimer / timeToReachHardest);
                                }
                            } else {
                                // No cube could be generated; once nothing is moving either, the
                                // Tetris level ends.
                                if (gameRequirement == EGameRequirement.Tetris && gridIsIdleNotFalling) {
                                    levelComplete = true;
                                }
                            }
                        }
                    }
                }

                CheckForGameEnd();
                TotalScores();
                // The level-complete sound plays for every ended level, whether levelSuccess is
                // true or false.
                if (levelComplete) {
                    SFXControllerScript.instance.PlaySound(GameSceneScript.instance.levelComplete);
                    SetState(EState.End);
                }
                break;
            case EState.End:
                // Stays in End until every grid's destruction effects finish and the game is
                // unpaused. Then GameFinished is called once and Idle is entered, which holds off
                // Reset until the next state change.
                bool destructionComplete = true;                
                foreach (GridScript grid in grids) {
                    if (!grid.DestructionEffectsComplete()) {
                        destructionComplete = false;
                    }
                }

                TotalScores();
                if (destructionComplete && !GameControllerScript.instance.IsPaused()) {
                    GameSceneScript.instance.GameFinished();
                    SetState(EState.Idle);
                }
                break;
        }
    }

    /// <summary>
    /// Puts the level back to its starting values: grids and scenic objects reset, counters zeroed,
    /// achievements cleared in place and moveIndex set back to 1. The grids null check lets it run
    /// before Start has gathered them. Clearing matchedGridCells means a later return to Setup
    /// links the grids again; levelSuccess and levelNumber are left as they are.
    /// </summary>
    public void Reset() {
        if (grids != null) {
            foreach (GridScript grid in grids) {
                grid.Reset();
            }
        }
        moveIndex = 1;

        for (int i = 0; i < (int)EGameRequirement.Noof; i++) {
            achievements[i] = false;
        }

        ScenicScript[] scenicScripts = FindObjectsOfType<ScenicScript>();
        foreach (ScenicScript scenicScript in scenicScripts) {
            scenicScript.Reset();
        }
        levelComplete = false;

        totalNumberOfMoves = 0;
        totalScore = 0;

        levelTimer = 0.0f;

        matchedGridCells = false;
        timeTillNextCubeDrop = 0.0f;
    }

    /// <summary>
    /// Needs Start to have run, because grids is iterated without a null check.
    /// </summary>
    public void Shutdown() {
        foreach (GridScript grid in grids) {
            grid.DestroyGrid();
        }
    }

    // Update is called once per frame
    void Update() {
        // Selection is re-enabled on every frame the left mouse button is not held, before the
        // state update runs.
        if (!Input.GetMouseButton(0)) {
            canSelectCube = true;
        }
        UpdateState();
    }

    public void DestroyAllCubesOfColour(EColour colour) {
        foreach (GridScript grid in grids) {
            grid.DestroyAllCubesOfColour(colour);
        }
    }

    /// <summary>
    /// Appends rather than clears, so GetAllActiveCubes can gather from several pools into one
    /// list; cubes whose IsMatchable is false are left out.
    /// </summary>
    void GetAllActiveCubesFromPool(List<CubeScript> list, ObjectPoolScript pool) {
        List<GameObject> cubeObjects = pool.GetAllActiveObjectsList();
        for (int i = 0; i < cubeObjects.Count; i++) {
            CubeScript cube = cubeObjects[i].GetComponent<CubeScript>();
            if (cube.IsMatchable()) {
                list.Add(cube);
            }
        }
    }

    /// <summary>
    /// The caller must clear the list first. It gathers from the normal cube, stripe, bulldozer and
    /// bomb pools.
    /// </summary>
    public void GetAllActiveCubes(List<CubeScript> list) {
        GetAllActiveCubesFromPool(list, GameSceneScript.instance.cubePool);
        GetAllActiveCubesFromPool(list, GameSceneScript.instance.stripePool);
        GetAllActiveCubesFromPool(list, GameSceneScript.instance.bulldozerPool);
        GetAllActiveCubesFromPool(list, GameSceneScript.instance.bombPool);
    }

    /// <summary>
    /// Finds groups of same-coloured top faces in two passes. First, every matchable cube on a cell
    /// links both ways to each same-coloured matchable neighbour on its four sides; then a flood
    /// fill from each cube labels its group with a new matchId. For example, three red tops in a
    /// row A-B-C link A-B and B-C, the fill from A reaches B and then C, and a count of 3 meets
    /// minimumMatchCount.
    /// </summary>
    void CheckForMatches() {
        // A matchId of 0 means not yet grouped, so ids start at 1.
        int matchId = 1;
        foreach (GridScript grid in grids) {
            grid.ClearMatchCells();
        }
        matchableCubes.Clear();
        GetAllActiveCubes(matchableCubes);
        // for each cube
        if (matchableCubes.Count == 0) {
            return;
        }

        // check each cube for matches in x and y
        for (int i = 0; i < matchableCubes.Count; i++) {
            CubeScript cube = matchableCubes[i];
            CellScript cell = cube.GetCell();
            // not in warp
            if (cell != null) {
                EColour colour = cube.GetColourForSideWorldSpace(ECubeSide.PlusY);
                // Only non-white tops start links, and a neighbour must have the same colour, so
                // white tops never join a group.
                if (colour != EColour.White) {
                    for (ESide side = ESide.Left; side < ESide.Noof; side++) {
                        // A side already linked from the neighbour's own pass is skipped; each
                        // link is written on both cells, so each pair is compared once.
                        if (cell.matchingCells[(int)side] == null) {
                            CellScript nextCell = cell.GetCellInDirection(side, true);
                            if (nextCell != null && nextCell.cube != null && nextCell.cube.IsMatchable()) {
                                EColour nextColour = nextCell.cube.GetColourForSideWorldSpace(ECubeSide.PlusY);
                                if (colour == nextColour) {
                                    cell.matchingCells[(int)side] = nextCell;
                                    nextCell.matchingCells[(int)GetOppositeSide(side)] = cell;
                                }
                            }
                        }
                    }
                }
            }
        }

        // A cube whose cell was reached by an earlier fill still gets a fresh id. Its linked
        // neighbours all carry ids already, though, so its group stays at one cell and is skipped
        // while minimumMatchCount is above 1.
        for (int i = 0; i < matchableCubes.Count; i++) {
            // not in warp
            if (matchableCubes[i].GetCell() == null) {
                continue;
            }
            processingCells.Clear();
            processingCells.Add(matchableCubes[i].GetCell());
            matchableCubes[i].GetCell().matchId = matchId;

            // for each magic cell
            for (int j = 0; j < processingCells.Count; j++) {
                for (ESide side = ESide.Left; side < ESide.Noof; side++) {
                    //add all magic cells from cells still to look at
                    if (processingCells[j].matchingCells[(int)side] != null && processingCells[j].matchingCells[(int)side].matchId == 0) {
                        processingCells.Add(processingCells[j].matchingCells[(int)side]);
                        processingCells[j].matchingCells[(int)side].matchId = matchId;
                    }
                }
            }

            // Specials are never created in Tetris mode. If no special was made and the connected
            // grids still hold cubes after MatchCubes, the grid of one random cell gets an extra
            // pending cube. Random.Range with ints excludes its upper bound, so indices 0 to Count
            // - 1 can be picked.
            if (processingCells.Count >= minimumMatchCount) {
                int numberOfMatchings = 0;
                if (gameRequirement != EGameRequirement.Tetris && AnalyseMatchAndCreateSpecials(processingCells)) {
                    numberOfMatchings++;
                }
                MatchCubes(processingCells);
                bool couldSpawnExtra = (processingCells[0].grid.GetNumberOfCubesInConnectedGrids() != 0);
                if (couldSpawnExtra && numberOfMatchings == 0) {
                    CellScript cell = processingCells[Random.Range(0, processingCells.Count)];
                    cell.grid.pendingCubesToCreate++;
                }
            }
            //next matchId
            matchId++;
        }
    }

    /// <summary>
    /// For groups of four or more, picks a special for the cube whose cell has the largest
    /// moveIndex (the first such cell on ties). If every link runs along one axis, the group is a
    /// straight line: four cells give a stripe special, five or more a colour special. Otherwise,
    /// any cell with three or more links (a T or a cross) gives a bomb. Failing that, a bulldozer
    /// goes on the first corner cell, one with exactly two links that are not opposite. Returns
    /// whether a special was assigned.
    /// </summary>
    bool AnalyseMatchAndCreateSpecials(List<CellScript> match) {
        int numberOfCells = match.Count;
        bool createdMatching = false;
        if (numberOfCells >= 4) {
            bool allVertical = true;
            bool allHorisontal = true;
            CellScript chosenCell = null;
            long bestMoveIndex = 0;
            for (int i = 0; i < match.Count; i++) {
                CellScript cell = match[i];
                if (cell.moveIndex > bestMoveIndex) {
                    bestMoveIndex = cell.moveIndex;
                    chosenCell = cell;
                }

                // A Left or Right link rules out a vertical line, and a Front or Back link a
                // horizontal one. Every cell of a linked group has a link, so both flags cannot
                // stay true, and unequal flags mean exactly one axis is used.
                if (cell.matchingCells[(int)ESide.Left] != null || cell.matchingCells[(int)ESide.Right] != null) {
                    allVertical = false;
                }
                if (cell.matchingCells[(int)ESide.Front] != null || cell.matchingCells[(int)ESide.Back] != null) {
                    allHorisontal = false;
                }
            }

            if (allVertical != allHorisontal) {
                if (numberOfCells == 4) {
                    chosenCell.cube.createOnDestroy = ECubeType.StripeSpecial;
                    createdMatching = true;
                } else {
                    chosenCell.cube.createOnDestroy = ECubeType.ColourSpecial;
                    createdMatching = true;
                }
            } else {
                for (int i = 0; i < match.Count; i++) {
                    CellScript cell = match[i];
                    int numberOfNeighbours = 0;
                    for (ESide side = ESide.Left; side < ESide.Noof; side++) {
                        if (cell.matchingCells[(int)side] != null) {
                            numberOfNeighbours++;
                        }
                    }
                    // The bomb goes on the cube with the highest moveIndex, not on the junction
                    // cell that caused it.
                    if (numberOfNeighbours > 2) {
                        chosenCell.cube.createOnDestroy = ECubeType.BombSpecial;
                        createdMatching = true;
                        return createdMatching;
                    }
                }

                for (int i = 0; i < match.Count; i++) {
                    CellScript cell = match[i];
                    int numberOfNeighbours = 0;
                    for (ESide side = ESide.Left; side < ESide.Noof; side++) {
                        if (cell.matchingCells[(int)side] != null) {
                            numberOfNeighbours++;
                        }
                    }
                    // A cell with two opposite links lies inside a straight run, so only a corner
                    // replaces chosenCell. In an L of five cells, the bend cell with a Left and a
                    // Front link is the one chosen.
                    if (numberOfNeighbours == 2) {
                        if (cell.matchingCells[(int)ESide.Left] != null && cell.matchingCells[(int)ESide.Right] != null) {
                            continue;
                        }
                        if (cell.matchingCells[(int)ESide.Front] != null && cell.matchingCells[(int)ESide.Back] != null) {
                            continue;
                        }
                        chosenCell = cell;
                        break;
                    }
                }
                if (chosenCell.cube != null) {
                    chosenCell.cube.createOnDestroy = ECubeType.BulldozerSpecial;
                    createdMatching = true;
                } else {
                    Debug.Log("Tried to create a special where there isn't a cube, error in match analysis");
                }
            }
        }
        return createdMatching;
    }

    /// <summary>
    /// Called in Setup after both linking steps have added to connectedGrids.
    /// </summary>
    void CacheAllConnectedGrids() {
        foreach (GridScript grid in grids) {
            grid.CacheAllConnectedGrids();
        }
    }

    /// <summary>
    /// The cube in the cell with the largest moveIndex is the centre, and each cube's delay is its
    /// Manhattan grid distance from it times explosionDelayMult. A cube 3 across and 1 along is
    /// delayed 4 × 0.1 = 0.4. Each cube is matched through its own cell's grid, with a flag for
    /// groups larger than minimumMatchCount. Plays the match sound once and returns true for any
    /// non-empty group.
    /// </summary>
    bool MatchCubes(List<CellScript> match) {
        bool anyMatches = false;
        CubeScript masterCube = null;
        long bestMoveIndex = 0;
        foreach (CellScript cell in match) {
            if (cell.moveIndex > bestMoveIndex) {
                bestMoveIndex = cell.moveIndex;
                masterCube = cell.cube;
            }
        }

        foreach (CellScript cell in match) {
            float explosionDelay = (Mathf.Abs(cell.gridX - masterCube.gridX) + Mathf.Abs(cell.gridY - masterCube.gridY)) * explosionDelayMult;
            cell.grid.MatchCube(cell.cube, explosionDelay, 1, (match.Count > minimumMatchCount));
            anyMatches = true;
        }
        SFXControllerScript.instance.PlaySound(GameSceneScript.instance.match);
        
        return anyMatches;
    }

    /// <summary>
    /// Tests every unordered pair of grids once, and every pairing of their four sides. When two
    /// sides face each other along a common line, their cells are linked edge to edge. joinedUp
    /// keeps this method from adding a pair to each other's connectedGrids more than once, however
    /// many side pairs link.
    /// </summary>
    void MatchGridCells() {
        for (int i = 0; i < grids.Length - 1; i++) {
            for (int j = i + 1; j < grids.Length; j++) {
                bool joinedUp = false;
                for (ESide sideA = ESide.Left; sideA < ESide.Noof; sideA++) {
                    for (ESide sideB = ESide.Left; sideB < ESide.Noof; sideB++) {
                        Vector3 sideAPos, sideADir;
                        grids[i].GetSideVectors(sideA, out sideAPos, out sideADir);
                        Vector3 sideBPos, sideBDir;
                        grids[j].GetSideVectors(sideB, out sideBPos, out sideBDir);

                        if (DoSideVectorsMatch(sideAPos, sideADir, sideBPos, sideBDir)) {
                            if (MatchGridCells(grids[i], sideA, grids[j], sideB) && !joinedUp) {
                                grids[i].connectedGrids.Add(grids[j]);
                                grids[j].connectedGrids.Add(grids[i]);
                                joinedUp = true;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Links cells across the gaps between horizontal grids at different heights, separately for
    /// each camera orientation. The height difference divided by remoteGridHeightOffset and rounded
    /// gives a step count: grid i 2.82 above grid j with the default 1.41 gives 2. The probe point
    /// is then an edge cell's position plus one unit outward plus remoteOffset × 2, such as (2, 0,
    /// 2) for PlusXPlusZ. If grid j has a cell there, the two cells are linked in remoteCell on
    /// opposite sides.
    /// </summary>
    void MatchRemoteCells() {
        for (ECameraOrientation cameraOrientation = ECameraOrientation.PlusZMinusX; cameraOrientation < ECameraOrientation.Noof; cameraOrientation++) {
            //for every grid that are horisontally orientated
            for (int i = 0; i < grids.Length - 1; i++) {
                // Only grids whose rounded up vector has a y of at least 0.99 take part.
                if (grids[i].gridUp.RoundToAxis().y < 0.99f) {
                    continue;
                }

                // for every other grid that is horisontally orientated
                for (int j = i + 1; j < grids.Length; j++) {
                    if (grids[j].gridUp.RoundToAxis().y < 0.99f) {
                        continue;
                    }
                    bool joinedUp = false;
                    float heightDiff = grids[i].transform.position.y - grids[j].transform.position.y;
                    float counts = Mathf.Round(heightDiff / remoteGridHeightOffset);
                    // Grids at the same height, to the nearest step, are not remote neighbours.
                    if (counts == 0) {
                        continue;
                    }


                    //check if any cell with edges on the outside matches up to cell with the same orientation
                    for (ESide side = ESide.Left; side < ESide.Noof; side++) {
                        CellScript[] edgeCells = grids[i].GetCellsWithEdgeOnSide(side);
                        foreach (CellScript cell in edgeCells) {
                            // Invalid cells, and cells that already have an edge-to-edge neighbour
                            // on this side, are not probed, so direct links take precedence over
                            // remote ones.
                            if (cell.behaviour == ECellBehaviour.Invalid) {
                                continue;
                            }
                            if (cell.otherGridCell[(int)side] == null) {

                                Vector3 position = cell.transform.position + MoveVector(side) + remoteOffset[(int)cameraOrientation] * counts;
                                CellScript other = grids[j].GetCellFromWorldPosition(position);

                                if (other != null) {
                                    cell.remoteCell[(int)cameraOrientation, (int)side] = other;
                                    other.remoteCell[(int)cameraOrientation, (int)GetOppositeSide(side)] = cell;

                                    if (!joinedUp) {
                                        grids[i].connectedGrids.Add(grids[j]);
                                        grids[j].connectedGrids.Add(grids[i]);
                                        joinedUp = true;
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }
    }

    /// <summary>
    /// Pairs Left with Right and Front with Back; any other value, such as Noof, returns Noof.
    /// </summary>
    ESide GetOppositeSide(ESide side) {
        switch (side) {
            case ESide.Left: return ESide.Right;
            case ESide.Right: return ESide.Left;
            case ESide.Front: return ESide.Back;
            case ESide.Back: return ESide.Front;
        }
        return ESide.Noof;
    }

    /// <summary>
    /// World-space unit step for a side: Left is -X, Right +X, Front +Z and Back -Z, with zero for
    /// anything else. Grid rotation is not applied.
    /// </summary>
    Vector3 MoveVector(ESide side) {
        switch (side) {
            case ESide.Left: return Vector3.left;
            case ESide.Right: return Vector3.right;
            case ESide.Front: return Vector3.forward;
            case ESide.Back: return Vector3.back;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Two sides match when their directions point nearly opposite (a dot product of at most -0.9)
    /// and B's position lies within a squared distance of 0.1 of the line through A's position
    /// along A's direction. The projection assumes sideADir has length 1. For example, A at the
    /// origin facing +X and B at (2, 0, 0.2) facing -X give a dot of -1, a projected point of (2,
    /// 0, 0) and a squared distance of 0.04, so they match.
    /// </summary>
    bool DoSideVectorsMatch(Vector3 sideAPos, Vector3 sideADir, Vector3 sideBPos, Vector3 sideBDir) {
        if (Vector3.Dot(sideADir, sideBDir) > -0.9f) {
            return false;
        }
        Vector3 sideBVector = sideBPos - sideAPos;
        Vector3 sideAIntersect = Vector3.Dot(sideBVector, sideADir) * sideADir + sideAPos;
        if (Vector3.SqrMagnitude(sideAIntersect - sideBPos) > 0.1f) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Links every cell on side A to every cell on side B that lies within a squared distance of
    /// 1.1 (about 1.05 units), writing each into the other's otherGridCell slot for its own side. A
    /// later pair in range overwrites an earlier one. Returns whether any pair was linked.
    /// </summary>
    bool MatchGridCells(GridScript gridA, ESide sideA, GridScript gridB, ESide sideB) {
        bool joinedUp = false;
        CellScript[] sideACells = gridA.GetCellsAlongSide(sideA);
        CellScript[] sideBCells = gridB.GetCellsAlongSide(sideB);
        foreach (CellScript cellA in sideACells) {
            foreach (CellScript cellB in sideBCells) {
                if (Vector3.SqrMagnitude(cellB.transform.position - cellA.transform.position) < 1.1f) {
                    cellA.otherGridCell[(int)sideA] = cellB;
                    cellB.otherGridCell[(int)sideB] = cellA;
                    joinedUp = true;
                }
            }
        }
        return joinedUp;
    }
    /// <summary>
    /// Recomputes both totals from scratch by summing every grid, so repeated calls give the same
    /// result.
    /// </summary>
    private void TotalScores() {
        totalNumberOfMoves = 0;
        totalScore = 0;
        foreach (GridScript grid in grids) {
            totalNumberOfMoves += grid.numberOfMoves;
            totalScore += grid.score;
        }
    }

    /// <summary>
    /// Once levelComplete is set, the result is frozen. Completion by grids or by running out of
    /// moves is judged only when no grid is moving. The time limit is checked on every call and
    /// runs last, so when a time-out and a success fall in the same call, levelSuccess ends false.
    /// </summary>
    void CheckForGameEnd() {
        if (levelComplete) {
            return;
        }

        TotalScores();
        bool nothingRunning = true;
        bool allComplete = true;
        bool destructionComplete = true;
        foreach (GridScript grid in grids) {
            if (!grid.IsEverythingStatic(false)) {
                nothingRunning = false;
            }
            if (!grid.gridComplete) {
                allComplete = false;
            }
            if (!grid.DestructionEffectsComplete()) {
                destructionComplete = false;
            }
        }


        if (nothingRunning) {
            // Debug shortcuts: the AutoComplete player preference set to 1, or holding W in a
            // development build, passes minimumScore to grid 0's DebugSetScore and forces
            // completion. The allComplete branch below then recomputes levelSuccess from the
            // totals.
            if (PlayerPrefs.GetInt("AutoComplete", 0) == 1) {
                grids[0].DebugSetScore(minimumScore);

                TotalScores();
                allComplete = true;
                levelComplete = true;
                levelSuccess = true;
            }
            if (Debug.isDebugBuild && Input.GetKey(KeyCode.W)) {
                grids[0].DebugSetScore(minimumScore);
                
                TotalScores();
                allComplete = true;
                levelComplete = true;
                levelSuccess = true;
            }

            if (allComplete) {
                // A Score level fails when its total is below a non-zero minimumScore, while every
                // other requirement succeeds as soon as all grids are complete. With minimumScore
                // 1000 and a total of 950, the level ends as a failure.
                if (gameRequirement != EGameRequirement.Score || minimumScore == 0 || totalScore >= minimumScore) {
                    levelComplete = true;
                    levelSuccess = true;
                } else {
                    levelComplete = true;
                    levelSuccess = false;
                }
            }
            

            // A move limit fails the level only when the grids are not all complete, the move
            // total has reached the limit and destruction effects are finished. With a limit of
            // 20, the 20th move ends the level once everything settles.
            if (!allComplete && gameRequirement == EGameRequirement.Moves && maxNumberOfMoves > 0) {
                if (totalNumberOfMoves >= maxNumberOfMoves && destructionComplete) {
                    levelComplete = true;
                    levelSuccess = false;
                }
            }
        }

        // The time limit fails a level even while cubes are moving, because this check sits
        // outside the nothingRunning block.
        if (gameRequirement == EGameRequirement.Time && maximumTime > 0.0f) {
            if (levelTimer >= maximumTime) {
                levelComplete = true;
                levelSuccess = false;
            }
        }
    }

    /// <summary>
    /// A zero limit counts as met. Moves passes at or under the limit (18 of 20 passes, 21 does
    /// not), Score at or above minimumScore, and Time at or under maximumTime. Tetris and Noof
    /// always return false.
    /// </summary>
    public bool DidAchieveRequirement(EGameRequirement requirement) {
        bool achieved;
        switch (requirement) {
            case EGameRequirement.Moves:
                achieved = maxNumberOfMoves == 0 || totalNumberOfMoves <= maxNumberOfMoves;
                break;
            case EGameRequirement.Score:
                achieved = minimumScore == 0 || totalScore >= minimumScore;
                break;
            case EGameRequirement.Time:
                achieved = maximumTime == 0.0f || levelTimer <= maximumTime;
                break;
            default:
                achieved = false;
                break;
        }
        return achieved;
    }

    public bool IsLevelComplete() {
        return levelComplete;
    }

    /// <summary>
    /// Returns the live array, not a copy, so callers see and can change the values that Reset
    /// clears.
    /// </summary>
    public bool[] GetAchievements() {
        return achievements;
    }

    /// <summary>
    /// Twenty levels make a world: levels 1 to 20 give 0 and 21 to 40 give 1. C# integer division
    /// truncates toward zero, so level 0 also gives 0.
    /// </summary>
    public int GetWorld() {
        return (levelNumber - 1) / 20;
    }

    /// <summary>
    /// Returns the array itself, which is null before Start.
    /// </summary>
    public GridScript[] GetGrids()
    {
        return grids;
    }

    public bool LevelSuccess() {
        return levelSuccess;
    }
}

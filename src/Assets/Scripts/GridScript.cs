/*
 * Runs one board of cells on which cubes roll, match and are created again. In edit mode Update
 * only stretches the transform to the configured size. In play mode it waits for
 * GameControllerScript.instance, then Reset sizes the cell array, maps the CellScript objects
 * under the parent onto grid indices and drops a first cube on each non-empty cell. After a few
 * shuffle rounds, each frame turns mouse drags into cube rolls and tops up cubes when all
 * connected grids are still. Cubes come from GameSceneScript's shared pools and claim cells
 * through the ownership methods, while counting and colour choices read the allConnectedGrids list
 * that CacheAllConnectedGrids fills.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Makes Update run in the editor too, so changing sizeX or sizeY in the Inspector resizes the
/// board right away.
/// </summary>
[ExecuteInEditMode]
public class GridScript : MonoBehaviour
{
    /// <summary>
    /// Cell counts along local x (sizeX) and local z (sizeY). Edit-mode Update copies them into the
    /// scale, and SetSize overwrites them with the size it is given.
    /// </summary>
    public int sizeX = 11;
    public int sizeY = 11;

    public int initialNumberOfCubes = 20;
    /// <summary>
    /// Number of shuffle rounds in which every cube tries one random roll after the first Reset.
    /// Update counts it down and never restores it, so a later Reset does not shuffle again.
    /// </summary>
    public int initialRandomMoves = 5;
 
    [Header("Grid Properties")]
    [HideInInspector]
    public Vector3 gridUp;
    public GameObject cellPrefab;
    public GameObject cubePrefab;
    /// <summary>
    /// Optional marker that GetCellFromMouse moves to the point it tests.
    /// </summary>
    public GameObject debugSphere;

    [HideInInspector]
    public GridScript[] gridsFront;
    [HideInInspector]
    public GridScript[] gridsBack;
    [HideInInspector]
    public GridScript[] gridsLeft;
    [HideInInspector]
    public GridScript[] gridsRight;

    /// <summary>
    /// When false, CheckForCubeGeneration does nothing, so no cubes are topped up and gridComplete
    /// is never set.
    /// </summary>
    public bool checkForMatches = true;
    /// <summary>
    /// The fewest cubes that must share a colour. Below this, CheckForCubeGeneration adds cubes,
    /// and GetMostCommonColourOnGrid falls back to a paint colour.
    /// </summary>
    public int minimumMatchCount = 2;
    /// <summary>
    /// The length a drag must have, in world units on the grid plane, before CheckForCubeMovement
    /// tries a roll.
    /// </summary>
    public float minInputForMove = 0.5f;

    /// <summary>
    /// Counts successful player rolls only; shuffle rolls are not counted. In Moves mode,
    /// HandleInput stops once this reaches WorldScript's maxNumberOfMoves.
    /// </summary>
    public int numberOfMoves { get; private set; }

    public BoxCollider boxCollider { get; private set; }

    /// <summary>
    /// Shift from grid index to local cell position, set in SetSize. For sizeX 11, offsetX is
    /// -(10/2) = -5, so index 0 sits at local x -5 and index 10 at +5. For sizeX 10, integer
    /// division gives -(9/2) = -4, so indices 0..9 span -4..+5.
    /// </summary>
    private int offsetX, offsetY;

    /// <summary>
    /// Indexed [gridX, gridY]. SetSize allocates it and FindCellsAndAssignGridPositions fills it.
    /// The scanning loops dereference every slot, so each index needs a cell.
    /// </summary>
    private CellScript[,] cells;

    /// <summary>
    /// The cube being dragged. It is cleared when a roll succeeds, when the button is released, or
    /// when the grabbed cube cannot move.
    /// </summary>
    private CubeScript cubeSelected;
    /// <summary>
    /// Grid-plane point where the press started. HandleInput subtracts it from the current point to
    /// get the drag vector.
    /// </summary>
    private Vector3 selectionOffset;

    private int movesSinceLastCubeGeneration = 0;
    /// <summary>
    /// Counts cubes made by GenerateCubeAtPosition. CreateInitialCubes zeroes it afterwards, so the
    /// first fill is not counted.
    /// </summary>
    private int cubesSinceLastIncrease;

    /// <summary>
    /// Cubes requested for this grid. CheckForCubeGeneration creates them once all connected grids
    /// are still, then zeroes this even if free cells ran out. It is also summed across connected
    /// grids as a pending total.
    /// </summary>
    [HideInInspector]
    public int pendingCubesToCreate = 0;

    public int score { get; private set; }
    public bool hasInitialised { get; private set; }
    public bool gridComplete { get; private set; }

    /// <summary>
    /// A special cube scores scoreForSpecial whatever multiplier is passed to MatchCube. A normal
    /// cube scores scoreForCubeMatch times the multiplier.
    /// </summary>
    public const int scoreForCubeMatch = 1;
    public const int scoreForSpecial = 1;
    public const int specialScoreMultiplier = 1;

    void Awake()
    {
        // Cached once here, because the property setter is private.
        boxCollider = GetComponent<BoxCollider>();
    }

    void Start()
    {
        gridUp = transform.up;
    }

    /// <summary>
    /// The order matters. SetSize releases the old cubes while the old cell array still exists,
    /// then allocates the new array and offsets. Cell mapping needs those offsets, and
    /// CreateInitialCubes needs the filled array. Score, move and pending counters go back to zero,
    /// and hasInitialised is set last so Update starts the shuffle phase.
    /// </summary>
    public void Reset()
    {
        movesSinceLastCubeGeneration = 0;
        numberOfMoves = 0;
        score = 0;
        pendingCubesToCreate = 0;
        gridComplete = false;

        SetSize(sizeX, sizeY);
        FindCellsAndAssignGridPositions();
        CreateInitialCubes();

        hasInitialised = true;
    }

    private void CreateInitialCubes()
    {
        for (int i = 0; i < cells.GetLength(0); i++)
        {
            for (int j = 0; j < cells.GetLength(1); j++)
            {
                GenerateInitialCubeForCell(cells[i, j]);
            }
        }

        // Zeroed after the fill so only cubes created later count toward this total.
        cubesSinceLastIncrease = 0;
    }

    /// <summary>
    /// Empty cells get no cube. Other cells pass their own colour settings, type and primary
    /// colour. GenerateCubeAtPosition still returns without a cube if the slot is invalid or
    /// occupied.
    /// </summary>
    public void GenerateInitialCubeForCell(CellScript cell)
    {
        if (cell.type != ECellType.Empty)
        {
            GenerateCubeAtPosition(cell.multiColoured, cell.numberOfColours, cell.numberOfColourSides, cell.gridX, cell.gridY, cell.type, cell.primaryColour);
        }
    }

    void Update()
    {
        // In the editor, only the x and z scale follow the size fields. The y scale is left alone
        // here, although SetSize forces it to 0.1.
        if (!Application.isPlaying)
        {
            Vector3 scale = transform.localScale;
            scale.x = sizeX;
            scale.z = sizeY;

            transform.localScale = scale;
        }
        else
        {
            if (!hasInitialised)
            {
                // Reset waits until the game controller exists, because later frames call into it
                // through IsPaused.
                if (GameControllerScript.instance != null)
                {
                    Reset();
                }
            }
            else
            {
                // Each shuffle round starts only when every cube on this grid is back in Normal
                // state, so rounds do not overlap. With the default 5, five rounds run one after
                // another.
                if (initialRandomMoves > 0)
                {
                    if (IsEverythingStatic())
                    {
                        MoveAllCubesRandom();
                        initialRandomMoves--;
                    }
                }
                else if (!GameControllerScript.instance.IsPaused())
                {
                    HandleInput();

                    // Under the Tetris rule, cubes are never topped up from here.
                    if (WorldScript.instance.gameRequirement != EGameRequirement.Tetris)
                    {
                        CheckForCubeGeneration();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns false while any cube on this grid is exploding, or while any debris object is in
    /// use. The debris pool lives on GameSceneScript and is shared, so debris from another grid
    /// also delays a true result.
    /// </summary>
    public bool DestructionEffectsComplete()
    {
        for (int x = 0; x < cells.GetLength(0); x++)
        {
            for (int y = 0; y < cells.GetLength(1); y++)
            {
                if (cells[x, y].cube != null && cells[x, y].cube.state == CubeScript.EState.Explode)
                {
                    return false;
                }
            }
        }

        return GameSceneScript.instance.cubeDebrisPool.NumberInUse() == 0;
    }

    /// <summary>
    /// Searches everything under the grid's parent, so every CellScript found there is mapped into
    /// this grid. Each cell's rounded local x and z, minus the offsets, become its indices. For an
    /// 11-wide grid (offset -5), a cell at local x 3 becomes gridX 8. The first pass only logs
    /// cells that fall outside the grid. The second pass stores each cell, links it to this grid
    /// and resets it.
    /// </summary>
    private void FindCellsAndAssignGridPositions()
    {
        // find the cells, they should all be children
        CellScript[] cells = transform.parent.GetComponentsInChildren<CellScript>();

        foreach (CellScript cell in cells)
        {
            cell.gridX = Mathf.RoundToInt(cell.transform.localPosition.x) - offsetX;
            cell.gridY = Mathf.RoundToInt(cell.transform.localPosition.z) - offsetY;

            if (cell.gridX < 0 || cell.gridX >= sizeX || cell.gridY < 0 || cell.gridY >= sizeY)
            {
                Debug.Log("Grid: " + name + ", cell: " + cell.name + " is out of position, " + cell.gridX + ", " + cell.gridY);
            }
        }

        foreach (CellScript cell in cells)
        {
            // The local array shadows the field, so the field is reached through this.cells.
            this.cells[cell.gridX, cell.gridY] = cell;
            cell.SetGrid(this);
            cell.Reset();
        }
    }

    private void CheckForCubeGeneration()
    {
        // Nothing is generated while the world is in any state other than Normal.
        if (WorldScript.instance.state != WorldScript.EState.Normal)
            return;

        if (checkForMatches)
        {
            int numMadeOfSpecial;
            int numBulldozers = 0;
            int totalPending = 0;

            // Out arguments bind by position. numMadeOfSpecial receives the summed pending count
            // of the connected grids, numBulldozers receives the number of special cubes, and
            // totalPending receives the bulldozer count.
            int gridCubeCount = GetNumberOfCubesInConnectedGrids(out numMadeOfSpecial, out numBulldozers, out totalPending);
            // Given those bindings, this is the pending count of the other connected grids: the
            // summed pending count minus this grid's own.
            int totalActiveCubes = numMadeOfSpecial - pendingCubesToCreate;

            // All decisions wait until no cube on any connected grid is mid-move, so counts are
            // not taken while cubes are in transit.
            if (IsEverythingStaticOnConnectedGrids())
            {
                // With no counted cubes left, the board is finished and any pending request is
                // dropped.
                if (gridCubeCount <= 0 && WorldScript.instance.gameRequirement != EGameRequirement.Tetris)
                {
                    gridComplete = true;
                    pendingCubesToCreate = 0;
                }
                else if (gridCubeCount == numBulldozers)
                {
                    DestroySpecial();

                    pendingCubesToCreate = 0;
                }
                else
                {
                    // GenerateCube returns null when no free cell remains, so some requested cubes
                    // may never appear. The counter is cleared regardless.
                    for (int i = 0; i < pendingCubesToCreate; i++)
                    {
                        GenerateCube();
                    }

                    pendingCubesToCreate = 0;

                    // only try this if we don't have any pending
                    if (totalActiveCubes == 0 && totalPending == 0)
                    {
                        int numOfMostCommonColour;
                        GetMostCommonColourOnGrid(out numOfMostCommonColour);

                        // Adds just enough cubes to reach the minimum. With minimumMatchCount 2
                        // and the best colour on one cube, one cube is added. GenerateCube orients
                        // it toward the most common colour, so the shortfall can be met.
                        if (numOfMostCommonColour < minimumMatchCount)
                        {
                            for (int i = 0; i < (minimumMatchCount - numOfMostCommonColour); i++)
                            {
                                GenerateCube();
                            }
                        }
                    }
                }
            }
        }
    }

    private void HandleInput()
    {
        // In Moves mode, input is ignored once the move limit is reached. A limit of 0 means
        // unlimited.
        if (WorldScript.instance.maxNumberOfMoves > 0 && numberOfMoves >= WorldScript.instance.maxNumberOfMoves && WorldScript.instance.gameRequirement == EGameRequirement.Moves)
            return;

        // only check for input if the grid is facing us
        if (!(Vector3.Dot(gridUp, CameraScript.instance.transform.forward) > 0))
        {
            if (cubeSelected)
            {
                if (Input.GetMouseButton(0))
                {
                    // Drag vector on the grid plane, from the press point to the current mouse
                    // point.
                    Vector3 inputPos = GetMousePositionOnGrid() - selectionOffset;

                    if (CheckForCubeMovement(inputPos))
                    {
                        // if we've made a move we're already selecting a new cube
                        cubeSelected = null;
                        // movesSinceLastCubeGeneration is zeroed in Reset and counted here.
                        // Nothing in this component reads it back.
                        movesSinceLastCubeGeneration++;
                        numberOfMoves++;
                    }
                }
                else
                {
                    cubeSelected = null;
                }
            }
            else
            {
                // if we're not currently selecting anything, check for a touch and make sure we're not already touching something
                if (WorldScript.instance.canSelectCube && Input.GetMouseButton(0))
                {
                    cubeSelected = GetCubeFromMouse();

                    // if we've made a touch and not selected a cube, stop
                    if (cubeSelected)
                    {
                        // A cube that cannot move is dropped at once and leaves canSelectCube
                        // untouched.
                        if (!cubeSelected.IsMoveable())
                        {
                            cubeSelected = null;
                        }
                        else
                        {
                            selectionOffset = GetMousePositionOnGrid();

                            WorldScript.instance.canSelectCube = false;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Refuses while the cube is immovable, out of play or already rolling. The drag is not
    /// normalised, so the 0.7 tests compare world-space lengths along the grid's forward and right
    /// axes. A drag of (0.6, 0, 0.6) passes the 0.5 length test but neither axis reaches 0.7, so
    /// nothing moves and the cube stays selected until the drag grows. For (1, 0, 1), forward is
    /// tested first and wins.
    /// </summary>
    private bool CheckForCubeMovement(Vector3 movement)
    {
        bool moveMade = false;

        if (!cubeSelected.IsMoveable() || !cubeSelected.IsInPlay() || cubeSelected.IsMoving())
        {
            return false;
        }

        if (movement.magnitude < minInputForMove)
            return false;

        if (Vector3.Dot(movement, transform.forward) > 0.7f)
        {
            moveMade = cubeSelected.RequestMove(CubeScript.EState.MoveForward, CubeScript.EMoveMode.Roll) == CubeScript.EMoveValidResult.Valid;
        }
        else if (Vector3.Dot(movement, transform.forward) < -0.7f)
        {
            moveMade = cubeSelected.RequestMove(CubeScript.EState.MoveBackward, CubeScript.EMoveMode.Roll) == CubeScript.EMoveValidResult.Valid;
        }
        else if (Vector3.Dot(movement, transform.right) > 0.7f)
        {
            moveMade = cubeSelected.RequestMove(CubeScript.EState.MoveRight, CubeScript.EMoveMode.Roll) == CubeScript.EMoveValidResult.Valid;
        }
        else if (Vector3.Dot(movement, transform.right) < -0.7f)
        {
            moveMade = cubeSelected.RequestMove(CubeScript.EState.MoveLeft, CubeScript.EMoveMode.Roll) == CubeScript.EMoveValidResult.Valid;
        }

        return moveMade;
    }

    /// <summary>
    /// True as soon as any cube on this grid reports it is moving. Empty cells are skipped.
    /// </summary>
    private bool AreAnyCubesMoving()
    {
        for (int x = 0; x < cells.GetLength(0); x++)
        {
            for (int y = 0; y < cells.GetLength(1); y++)
            {
                if (cells[x, y].cube != null && cells[x, y].cube.IsMoving())
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Any cube not in Normal state makes the grid non-static. With ignoreLanding true, cubes still
    /// landing are tolerated.
    /// </summary>
    public bool IsEverythingStatic(bool ignoreLanding = false)
    {
        for (int x = 0; x < cells.GetLength(0); x++)
        {
            for (int y = 0; y < cells.GetLength(1); y++)
            {
                if (cells[x, y].cube != null)
                {
                    if (cells[x, y].cube.state != CubeScript.EState.Normal)
                    {
                        if (!ignoreLanding || cells[x, y].cube.state != CubeScript.EState.Landing)
                        {
                            return false;
                        }
                    }
                }
            }
        }

        return true;
    }


    /// <summary>
    /// Requires CacheAllConnectedGrids to have run first. While the list is empty, this returns
    /// true without checking anything.
    /// </summary>
    public bool IsEverythingStaticOnConnectedGrids()
    {
        for (int i = 0; i < allConnectedGrids.Count; i++)
        {
            if (!allConnectedGrids[i].IsEverythingStatic())
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Picks the dominant axis of the index difference, and ties go to the y axis. For xDiff 2 and
    /// yDiff -2, the absolute values are equal, so it requests MoveBackward. When the target is the
    /// cube's own cell, or the cube is not in Normal state, it returns false.
    /// </summary>
    private bool MoveCubeTowardsCell(CellScript cell)
    {
        if (cubeSelected.state != CubeScript.EState.Normal)
            return false;

        int xDiff = cell.gridX - cubeSelected.gridX;
        int yDiff = cell.gridY - cubeSelected.gridY;

        if (xDiff == 0 && yDiff == 0)
        {
            return false;
        }

        bool moveMade = false;

        if (Mathf.Abs(xDiff) > Mathf.Abs(yDiff))
        {
            if (xDiff > 0)
            {
                moveMade = cubeSelected.RequestMove(CubeScript.EState.MoveRight, CubeScript.EMoveMode.Roll) == CubeScript.EMoveValidResult.Valid;
            }
            else
            {
                moveMade = cubeSelected.RequestMove(CubeScript.EState.MoveLeft, CubeScript.EMoveMode.Roll) == CubeScript.EMoveValidResult.Valid;
            }
        }
        else
        {
            if (yDiff > 0)
            {
                moveMade = cubeSelected.RequestMove(CubeScript.EState.MoveForward, CubeScript.EMoveMode.Roll) == CubeScript.EMoveValidResult.Valid;
            }
            else
            {
                moveMade = cubeSelected.RequestMove(CubeScript.EState.MoveBackward, CubeScript.EMoveMode.Roll) == CubeScript.EMoveValidResult.Valid;
            }

        }

        return moveMade;
    }

    /// <summary>
    /// A cube met a second time in this scan is skipped by the Normal-state check in
    /// MoveInRandomAvailableDirection, for example if it has claimed a later cell while starting
    /// its roll.
    /// </summary>
    private void MoveAllCubesRandom()
    {
        for (int x = 0; x < cells.GetLength(0); x++)
        {
            for (int y = 0; y < cells.GetLength(1); y++)
            {
                if (cells[x, y].cube != null)
                {
                    MoveInRandomAvailableDirection(cells[x, y].cube);
                }
            }
        }
    }

    /// <summary>
    /// Collects every direction IsMoveValid accepts and picks one uniformly. It returns true once a
    /// direction is requested, whatever RequestMove answers. It returns false for a cube that is
    /// not Normal or has no valid direction.
    /// </summary>
    private bool MoveInRandomAvailableDirection(CubeScript cube)
    {
        if (cube.state != CubeScript.EState.Normal)
            return false;

        List<CubeScript.EState> availableSides = new List<CubeScript.EState>();

        // try right
        if (cube.IsMoveValid(CubeScript.EState.MoveRight) == CubeScript.EMoveValidResult.Valid)
        {
            availableSides.Add(CubeScript.EState.MoveRight);
        }

        // try left
        if (cube.IsMoveValid(CubeScript.EState.MoveLeft) == CubeScript.EMoveValidResult.Valid)
        {
            availableSides.Add(CubeScript.EState.MoveLeft);
        }

        // try up
        if (cube.IsMoveValid(CubeScript.EState.MoveForward) == CubeScript.EMoveValidResult.Valid)
        {
            availableSides.Add(CubeScript.EState.MoveForward);
        }

        // try down
        if (cube.IsMoveValid(CubeScript.EState.MoveBackward) == CubeScript.EMoveValidResult.Valid)
        {
            availableSides.Add(CubeScript.EState.MoveBackward);
        }

        if (availableSides.Count == 0)
        {
            return false;
        }

        // With an int argument, Random.Range excludes the upper bound, so each collected direction
        // has an equal chance.
        cube.RequestMove(availableSides[UnityEngine.Random.Range(0, availableSides.Count)], CubeScript.EMoveMode.Roll);

        return true;
    }

    /// <summary>
    /// DestroyGrid runs first, while the old array is still in place. It returns at once on the
    /// very first call, when the array is null. The board is scaled one unit per cell with a thin
    /// 0.1 height. The texture is tiled sizeX by sizeY, so it repeats once per cell.
    /// </summary>
    public void SetSize(int x, int y)
    {
        DestroyGrid();

        cells = new CellScript[x, y];
        sizeX = x;
        sizeY = y;

        // Integer division centres odd sizes exactly and puts the extra cell of an even size on
        // the positive side.
        offsetX = -((sizeX - 1) / 2);
        offsetY = -((sizeY - 1) / 2);

        transform.localScale = new Vector3(sizeX, 0.1f, sizeY);

        GetComponent<Renderer>().material.mainTextureScale = new Vector2(sizeX, sizeY);
    }

    /// <summary>
    /// Scans every cell for the smallest world distance to the tested point. When distances are
    /// equal, the earlier cell in x-major order is kept.
    /// </summary>
    private CellScript GetCellFromMouse()
    {
        Vector3 pos = GetMousePositionOnGrid();

        pos -= selectionOffset;
        
        float dist = float.MaxValue;
        CellScript closest = null;

        for (int x = 0; x < cells.GetLength(0); x++)
        {
            for (int y = 0; y < cells.GetLength(1); y++)
            {
                float newDist = Vector3.Distance(cells[x, y].transform.position, pos);

                if (newDist < dist)
                {
                    dist = newDist;
                    closest = cells[x, y];
                }
            }
        }

        if (debugSphere != null)
        {
            debugSphere.transform.position = pos;
        }
            
        return closest;
    }

    /// <summary>
    /// Score, the floating score display and the optional token happen only when cube.Matched
    /// accepts the match. The score is added to this grid. The display cell is looked up on
    /// cube.grid, which may be a different grid. For example, a normal cube with multiplier 3 adds
    /// 3, while a bomb special with the same multiplier adds scoreForSpecial.
    /// </summary>
    public void MatchCube(CubeScript cube, float delay, int scoreMultiplier = 1, bool awardToken = false)
    {
        if (cube.Matched(delay))
        {
            int scoreToAdd = 0;

            switch (cube.type)
            {
                case ECubeType.StripeSpecial:
                case ECubeType.ColourSpecial:
                case ECubeType.BulldozerSpecial:
                case ECubeType.BombSpecial:
                    scoreToAdd = scoreForSpecial;
                    break;
                default:
                    scoreToAdd = scoreForCubeMatch * scoreMultiplier;
                    break;
            }

            score += scoreToAdd;

            CellScript cell = cube.grid.GetCell(cube.gridX, cube.gridY);

            cell.DisplayScore(scoreToAdd);

            if (awardToken)
            {
                GameSceneScript.instance.GenerateToken(cube.transform.position, "BONUS");
            }
        }
    }

    /// <summary>
    /// Two walkers step out from startCell in opposite directions for range + 1 steps, so step 0
    /// covers startCell itself. A walker that leaves the board becomes null and stays null. With
    /// both axes enabled, this clears a cross. At step i the cell effect is delayed by i times
    /// explosionDelayMult over 2, and the match by i times explosionDelayMult. With range 2 and a
    /// multiplier of 0.1, effects fire at 0, 0.05 and 0.1 and matches at 0, 0.1 and 0.2.
    /// </summary>
    public void DestroyInAxis(CellScript startCell, bool xAxis, bool yAxis, int range)
    {
        if (startCell == null)
            return;

        if (xAxis)
        {
            CellScript rightCell = startCell;
            CellScript leftCell = startCell;

            for (int i = 0; i < range + 1; i++)
            {
                if (rightCell != null)
                {
                    // At step 0 both walkers stand on startCell. This check stops its effect from
                    // being queued twice.
                    if (!rightCell.IsWaitingToPlaySpecialEffect())
                    {
                        rightCell.PlaySpecialEffect(i * WorldScript.instance.explosionDelayMult / 2f);
                    }
                
                    if (rightCell.cube != null && rightCell.cube.IsInPlay())
                    {
                        MatchCube(rightCell.cube, i * WorldScript.instance.explosionDelayMult);
                    }
                }

                if (leftCell != null)
                {
                    if (!leftCell.IsWaitingToPlaySpecialEffect())
                    {
                        leftCell.PlaySpecialEffect(i * WorldScript.instance.explosionDelayMult / 2f);
                    }
                    
                    if (leftCell.cube != null && leftCell.cube.IsInPlay())
                    {
                        MatchCube(leftCell.cube, i * WorldScript.instance.explosionDelayMult);
                    }
                }

                rightCell = rightCell != null ? rightCell.GetCellInDirection(ESide.Right, false) : null;
                leftCell = leftCell != null ? leftCell.GetCellInDirection(ESide.Left, false) : null;
            }
        }

        if (yAxis)
        {
            CellScript frontCell = startCell;
            CellScript backCell = startCell;

            for (int i = 0; i < range + 1; i++)
            {
                if (frontCell != null)
                {
                    if (!frontCell.IsWaitingToPlaySpecialEffect())
                    {
                        frontCell.PlaySpecialEffect(i * WorldScript.instance.explosionDelayMult / 2f);
                    }

                    if (frontCell.cube != null && frontCell.cube.IsInPlay())
                    {
                        MatchCube(frontCell.cube, i * WorldScript.instance.explosionDelayMult);
                    }
                }

                if (backCell != null)
                {
                    if (!backCell.IsWaitingToPlaySpecialEffect())
                    {
                        backCell.PlaySpecialEffect(i * WorldScript.instance.explosionDelayMult / 2f);
                    }

                    if (backCell.cube != null && backCell.cube.IsInPlay())
                    {
                        MatchCube(backCell.cube, i * WorldScript.instance.explosionDelayMult);
                    }
                }

                frontCell = frontCell != null ? frontCell.GetCellInDirection(ESide.Front, false) : null;
                backCell = backCell != null ? backCell.GetCellInDirection(ESide.Back, false) : null;
            }
        }
    }

    /// <summary>
    /// The preset values are overwritten by the out parameters. The colour cell type chosen by
    /// CalculateCubeToDrop becomes the special's primary colour; a non-colour type maps to Default,
    /// which makes GenerateCubeAtPosition randomise the orientation. Cube types other than the four
    /// specials create nothing. The cube is placed only if the cell at x, y is valid and empty.
    /// </summary>
    public void CreateSpecial(ECubeType type, int x, int y)
    {
        bool multiColoured = true;
        int noOfColours = 6;
        int noOfColouredSides = 6;
        ECellType cellType = ECellType.Random;

        CalculateCubeToDrop(out multiColoured, out noOfColours, out noOfColouredSides, out cellType);

        switch (type)
        {
            case ECubeType.StripeSpecial:
                GenerateCubeAtPosition(multiColoured, noOfColours, noOfColouredSides, x, y, ECellType.StripeSpecial, GetPrimaryColourFromCellType(cellType));
                break;
            case ECubeType.BulldozerSpecial:
                GenerateCubeAtPosition(multiColoured, noOfColours, noOfColouredSides, x, y, ECellType.BulldozerSpecial, GetPrimaryColourFromCellType(cellType));
                break;
            case ECubeType.BombSpecial:
                GenerateCubeAtPosition(multiColoured, noOfColours, noOfColouredSides, x, y, ECellType.BombSpecial, GetPrimaryColourFromCellType(cellType));
                break;
            case ECubeType.ColourSpecial:
                GenerateCubeAtPosition(multiColoured, noOfColours, noOfColouredSides, x, y, ECellType.ColourSpecial, GetPrimaryColourFromCellType(cellType));
                break;
        }
    }

    /// <summary>
    /// Only the six colour cell types map to a colour. Blocker, Random, Empty and the special types
    /// all give Default.
    /// </summary>
    private ECellPrimaryColour GetPrimaryColourFromCellType(ECellType cellType)
    {
        switch (cellType)
        {
            case ECellType.Blue:
                return ECellPrimaryColour.Blue;
            case ECellType.Red:
                return ECellPrimaryColour.Red;
            case ECellType.Green:
                return ECellPrimaryColour.Green;
            case ECellType.Yellow:
                return ECellPrimaryColour.Yellow;
            case ECellType.Pink:
                return ECellPrimaryColour.Pink;
            case ECellType.Orange:
                return ECellPrimaryColour.Orange;
        }

        return ECellPrimaryColour.Default;
    }

    /// <summary>
    /// Intersects the mouse ray with a plane raised 0.05 above the board along gridUp. If the ray
    /// misses, for example when it runs parallel to the plane, the result is Vector3.zero, which
    /// callers cannot tell apart from a real hit at the world origin.
    /// </summary>
    private Vector3 GetMousePositionOnGrid()
    {
        Plane plane = new Plane(gridUp, transform.position + gridUp * 0.05f);
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        float distance;
        Vector3 hitPoint = Vector3.zero;

        if (plane.Raycast(ray, out distance))
        {
            hitPoint = ray.GetPoint(distance);
        }

        return hitPoint;
    }

    /// <summary>
    /// Places a cube with settings from CalculateCubeToDrop on a random free cell. It returns null
    /// when no cell is free. The primary colour is Default, so the cube's cellPrimaryColour carries
    /// no colour.
    /// </summary>
    public CubeScript GenerateCube()
    {
        CellScript dest = FindRandomFreeCell();

        if (dest == null)
            return null;

        bool multiColoured = true;
        int noOfColours = 6;
        int noOfColouredSides = 6;
        ECellType cellType = ECellType.Random;

        CalculateCubeToDrop(out multiColoured, out noOfColours, out noOfColouredSides, out cellType);

        return GenerateCubeAtPosition(multiColoured, noOfColours, noOfColouredSides, dest.gridX, dest.gridY, cellType, ECellPrimaryColour.Default);
    }

    /// <summary>
    /// A free cell is valid, holds no cube and is not Ice. The choice is uniform over the
    /// qualifying cells.
    /// </summary>
    private CellScript FindRandomFreeCell()
    {
        List<CellScript> freeCells = new List<CellScript>();

        for (int x = 0; x < cells.GetLength(0); x++)
        {
            for (int y = 0; y < cells.GetLength(1); y++)
            {
                if (IsGridCellEmpty(x, y) && cells[x, y].behaviour != ECellBehaviour.Ice)
                {
                    freeCells.Add(cells[x, y]);
                }
            }
        }

        if (freeCells.Count == 0)
        {
            return null;
        }

        // choose random free cell
        CellScript cell = freeCells[UnityEngine.Random.Range(0, freeCells.Count)];

        return cell;
    }

    /// <summary>
    /// Each enabled colour option takes one value of randOption, in the order single, two, three.
    /// When randOption lands on an option, that option applies; otherwise the counter drops by one
    /// and the next option is tried. With single and three enabled, 0 gives one colour and not
    /// multicoloured, while 1 gives three colours. Drawing the six-colour slot, or having no option
    /// enabled (Range(0, 0) returns 0 but every branch is skipped), keeps the six-colour defaults.
    /// Every case leaves six coloured sides.
    /// </summary>
    private void CalculateCubeToDrop(out bool multiColoured, out int noOfColours, out int noOfColouredSides, out ECellType cellType)
    {
        noOfColouredSides = 6;

        int availableOptions = (WorldScript.instance.singleColour ? 1 : 0) + (WorldScript.instance.twoColour ? 1 : 0) + (WorldScript.instance.threeColour ? 1 : 0) + (WorldScript.instance.sixColour ? 1 : 0);

        int randOption = UnityEngine.Random.Range(0, availableOptions);

        noOfColours = 6;

        multiColoured = true;

        if (WorldScript.instance.singleColour)
        {
            if (randOption == 0)
            {
                multiColoured = false;
                noOfColours = 1;
            }

            randOption--;
        }

        if (randOption >= 0 && WorldScript.instance.twoColour)
        {
            if (randOption == 0)
            {
                noOfColours = 2;
            }

            randOption--;
        }

        if (randOption >= 0 && WorldScript.instance.threeColour)
        {
            if (randOption == 0)
            {
                noOfColours = 3;
            }

            randOption--;
        }

        // Under the Tetris rule the orientation colour is a random one of the first six EColour
        // values. Otherwise it follows the most common colour on the connected grids.
        if (WorldScript.instance.gameRequirement == EGameRequirement.Tetris)
        {
            cellType = GetCellTypeFromColour((EColour)UnityEngine.Random.Range(0, 6));
        }
        else
        {
            int qty;
            EColour mostCommonColour = GetMostCommonColourOnGrid(out qty);
            cellType = GetCellTypeFromColour(mostCommonColour);
        }
    }

    /// <summary>
    /// Black maps to a blocker cell. Any colour without a case maps to Empty, which
    /// GenerateCubeAtPosition handles through its default branches.
    /// </summary>
    private ECellType GetCellTypeFromColour(EColour colour)
    {
        switch (colour)
        {
            case EColour.Black:
                return ECellType.Blocker;
            case EColour.Red:
                return ECellType.Red;
            case EColour.Yellow:
                return ECellType.Yellow;
            case EColour.Green:
                return ECellType.Green;
            case EColour.Blue:
                return ECellType.Blue;
            case EColour.Pink:
                return ECellType.Pink;
            case EColour.Orange:
                return ECellType.Orange;
        }

        return ECellType.Empty;
    }

    /// <summary>
    /// Reusable buffers, so colour counting allocates nothing per call. The list returned by
    /// GetAllPaintInConnectedGrids is one of these buffers, so its contents change on the next
    /// call.
    /// </summary>
    [NonSerialized]
    private List<CubeScript> scratchCubeList = new List<CubeScript> (6 * 8 * 8);
    [NonSerialized]
    private bool[] scratchColoursUsed = new bool[(int) EColour.Noof];
    [NonSerialized]
    private int[] scratchCubesUsingColour = new int[(int)EColour.Noof];
    [NonSerialized]
    private List<EColour> scratchColours = new List<EColour>((int)EColour.Noof);

    /// <summary>
    /// Counts how many counted cubes show each colour on at least one face, so a cube with three
    /// red faces and one blue face adds one to red and one to blue. Only side values from 0 up to
    /// Orange are recorded. The strict greater-than keeps the earliest colour in enum order on a
    /// tie, and with no cubes the result is Red with a count of 0.
    /// </summary>
    private EColour GetMostCommonColourOnGrid(out int numberOfColour)
    {
        scratchCubeList.Clear ();
        GetAllCountableCubesInConnectedGrids(scratchCubeList);

        List<CubeScript> allCubes = scratchCubeList;

        for (EColour checkColour = EColour.Red; checkColour < EColour.Noof; ++checkColour)
        {
            scratchCubesUsingColour[(int)checkColour] = 0;
        }

        // check every cube and determine which it contains
        for (int i = 0; i < allCubes.Count; i++)
        {
            CubeScript cube = allCubes[i];

            // is this colour already counted for this cube?
            for (EColour checkColour = EColour.Red; checkColour < EColour.Noof; ++checkColour)
            {
                scratchColoursUsed[(int)checkColour] = false;
            }

            // get all sides
            EColour[] sideColours = cube.GetAllSideColours();

            for (ECubeSide side = ECubeSide.MinusZ; side < ECubeSide.Noof; side++)
            {
                if (sideColours[(int)side] >= 0 && sideColours[(int)side] <= EColour.Orange)
                {
                    scratchColoursUsed[(int)sideColours[(int)side]] = true;
                }
                    
            }

            for (EColour checkColour = EColour.Red; checkColour < EColour.Noof; ++checkColour)
            {
                if (scratchColoursUsed[(int)checkColour])
                    scratchCubesUsingColour[(int)checkColour]++;
            }

        }

        numberOfColour = 0;
        int most = 0;

        EColour mostCommonColour = EColour.Red;

        for (EColour checkColour = EColour.Red; checkColour <= EColour.Orange; ++checkColour)
        {
            if (scratchCubesUsingColour[(int)checkColour] > most)
            {
                mostCommonColour = checkColour;
                most = scratchCubesUsingColour[(int)checkColour];
                numberOfColour = most;
            }
        }

        // When the best colour falls short of the minimum, a random paint colour on the connected
        // grids is returned, and the count is set to the total cube count. With 5 cubes and no
        // colour on 2, a paint colour is returned with a count of 5. CheckForCubeGeneration
        // therefore adds no top-up cubes.
        if (numberOfColour < minimumMatchCount)
        {
            List<EColour> allPaintColours = GetAllPaintInConnectedGrids();

            if (allPaintColours.Count > 0)
            {
                mostCommonColour = allPaintColours[UnityEngine.Random.Range(0, allPaintColours.Count)];
                numberOfColour = allCubes.Count;
            }
        }

        return mostCommonColour;
    }

    /// <summary>
    /// Copies the template cube's colour settings, creating cell type and primary colour onto a
    /// random free cell. It does nothing when the board is full.
    /// </summary>
    public void GenerateCubeFromTemplate(CubeScript cube)
    {
        CellScript dest = FindRandomFreeCell();

        if (dest == null)
            return;

        GenerateCubeAtPosition(cube.multiColoured, cube.numberOfColours, cube.numberOfColouredSides, dest.gridX, dest.gridY, cube.createdByCellType, cube.cellPrimaryColour);
    }

    /// <summary>
    /// Returns null for an invalid or occupied slot. The stripe, bulldozer and bomb types draw from
    /// their own pools. Every other type, including ColourSpecial, uses the plain cube pool. The
    /// pooled cube is reset before any field is set, and Setup runs last, after grid, pool,
    /// position, landing state and colour settings are all in place.
    /// </summary>
    private CubeScript GenerateCubeAtPosition(bool multiColoured, int numberOfColours, int numberOfColouredSides, int x, int y, ECellType type, ECellPrimaryColour primaryColour)
    {
        if (!IsGridCellEmpty(x, y))
            return null;

        CellScript cell = cells[x, y];
        CubeScript newCube;

        ObjectPoolScript pool = null;

        switch (type)
        {
            case ECellType.StripeSpecial:
                pool = GameSceneScript.instance.stripePool;
                break;
            case ECellType.BulldozerSpecial:
                pool = GameSceneScript.instance.bulldozerPool;
                break;
            case ECellType.BombSpecial:
                pool = GameSceneScript.instance.bombPool;
                break;
            default:
                pool = GameSceneScript.instance.cubePool;
                break;
        }

        GameObject newGameObject = pool.GetFreeObject(false);

        newCube = newGameObject.GetComponent<CubeScript>();
        newCube.transform.parent = transform.parent;
        newCube.Reset();
        newCube.SetGrid(this);
        newCube.SetPool(pool);
        newCube.SetPosition(cell.gridX, cell.gridY);
        newCube.initialState = CubeScript.EState.Landing;
        newCube.randomiseOrientation = false;
        newCube.cellPrimaryColour = primaryColour;

        // Ice cells record themselves as the respawn cell of the cube placed on them.
        if (cell.behaviour == ECellBehaviour.Ice)
        {
            newCube.SetRespawnCell(cell);
        }

        newCube.createdByCellType = type;

        // Normal is set first. Blocker and the special types overwrite it in the switch below, and
        // Blocker also clears multiColoured.
        newCube.type = ECubeType.Normal;
        newCube.multiColoured = multiColoured;
        newCube.numberOfColours = numberOfColours;
        newCube.numberOfColouredSides = numberOfColouredSides;

        // Red is only a fallback. For a special with a Default primary colour,
        // randomiseOrientation is set, so this value is not what orients the cube.
        EColour cellPrimaryCol = EColour.Red;

        switch (primaryColour)
        {
            case ECellPrimaryColour.Blue:
                cellPrimaryCol = EColour.Blue; break;
            case ECellPrimaryColour.Red:
                cellPrimaryCol = EColour.Red; break;
            case ECellPrimaryColour.Green:
                cellPrimaryCol = EColour.Green; break;
            case ECellPrimaryColour.Pink:
                cellPrimaryCol = EColour.Pink; break;
            case ECellPrimaryColour.Yellow:
                cellPrimaryCol = EColour.Yellow; break;
            case ECellPrimaryColour.Orange:
                cellPrimaryCol = EColour.Orange; break;
        }

        switch (type)
        {
            case ECellType.Random:
                newCube.randomiseOrientation = true;
                break;
            case ECellType.Yellow:
                newCube.orientateToColour = EColour.Yellow;
                break;
            case ECellType.Red:
                newCube.orientateToColour = EColour.Red;
                break;
            case ECellType.Green:
                newCube.orientateToColour = EColour.Green;
                break;
            case ECellType.Blue:
                newCube.orientateToColour = EColour.Blue;
                break;
            case ECellType.Pink:
                newCube.orientateToColour = EColour.Pink;
                break;
            case ECellType.Orange:
                newCube.orientateToColour = EColour.Orange;
                break;
            case ECellType.Blocker:
                newCube.multiColoured = false;
                newCube.type = ECubeType.Blocker;
                break;
            case ECellType.StripeSpecial:
                newCube.type = ECubeType.StripeSpecial;
                newCube.orientateToColour = cellPrimaryCol;
                newCube.randomiseOrientation = primaryColour == ECellPrimaryColour.Default;
                break;
            case ECellType.BulldozerSpecial:
                newCube.type = ECubeType.BulldozerSpecial;
                newCube.orientateToColour = cellPrimaryCol;
                newCube.randomiseOrientation = primaryColour == ECellPrimaryColour.Default;
                break;
            case ECellType.BombSpecial:
                newCube.type = ECubeType.BombSpecial;
                newCube.orientateToColour = cellPrimaryCol;
                newCube.randomiseOrientation = primaryColour == ECellPrimaryColour.Default;
                break;
            case ECellType.ColourSpecial:
                newCube.type = ECubeType.ColourSpecial;
                newCube.orientateToColour = cellPrimaryCol;
                newCube.randomiseOrientation = primaryColour == ECellPrimaryColour.Default;
                break;
        }

        newCube.Setup();

        cubesSinceLastIncrease++;

        return newCube;
    }


    /// <summary>
    /// Appends to the caller's list without clearing it. It keeps active pooled cubes whose grid is
    /// in allConnectedGrids and that report themselves as counted.
    /// </summary>
    private void GetAllCountableCubesInConnectedGrids(List<CubeScript> cubes)
    {
        List<GameObject> allCubes = GameSceneScript.instance.GetAllActiveCubesInPoolsList();

        for (int i = 0; i < allCubes.Count; i++)
        {
            GameObject go = allCubes[i];
            CubeScript cube = go.GetComponent<CubeScript>();

            if (allConnectedGrids.Contains(cube.grid) && cube.IsCubeCounted())
                cubes.Add(cube);
        }
    }

    /// <summary>
    /// Lists each paint colour found on any connected grid once, in the order first met.
    /// </summary>
    private List<EColour> GetAllPaintInConnectedGrids()
    {
        scratchColours.Clear();

        for (int gi = 0; gi < allConnectedGrids.Count; gi++)
        {
            GridScript grid = allConnectedGrids[gi];

            for (int i = 0; i < grid.cells.GetLength(0); i++)
            {
                for (int j = 0; j < grid.cells.GetLength(1); j++)
                {
                    switch (grid.cells[i, j].behaviour)
                    {
                        case ECellBehaviour.BluePaint:
                            if (!scratchColours.Contains(EColour.Blue))
                            {
                                scratchColours.Add(EColour.Blue);
                            }
                            break;
                        case ECellBehaviour.GreenPaint:
                            if (!scratchColours.Contains(EColour.Green))
                            {
                                scratchColours.Add(EColour.Green);
                            }
                            break;
                        case ECellBehaviour.RedPaint:
                            if (!scratchColours.Contains(EColour.Red))
                            {
                                scratchColours.Add(EColour.Red);
                            }
                            break;
                        case ECellBehaviour.YellowPaint:
                            if (!scratchColours.Contains(EColour.Yellow))
                            {
                                scratchColours.Add(EColour.Yellow);
                            }
                            break;
                        case ECellBehaviour.OrangePaint:
                            if (!scratchColours.Contains(EColour.Orange))
                            {
                                scratchColours.Add(EColour.Orange);
                            }
                            break;
                        case ECellBehaviour.PinkPaint:
                            if (!scratchColours.Contains(EColour.Pink))
                            {
                                scratchColours.Add(EColour.Pink);
                            }
                            break;
                    }
                }
            }
        }

        return scratchColours;
    }

    public int GetNumberOfCubesInConnectedGrids()
    {
        int totalPending, numSpecials, numBulldozers;
        return GetNumberOfCubesInConnectedGrids(out totalPending, out numSpecials, out numBulldozers);
    }

    /// <summary>
    /// Sums over every cached connected grid. The pending total adds up each grid's
    /// pendingCubesToCreate, including this grid's own.
    /// </summary>
    public int GetNumberOfCubesInConnectedGrids(out int totalPending, out int numSpecials, out int numBulldozers)
    {
        int ret = 0;
        totalPending = 0;
        numSpecials = 0;
        numBulldozers = 0;

        for (int i = 0; i < allConnectedGrids.Count; i++)
        {
            GridScript grid = allConnectedGrids[i];

            int gridSpecials, gridBulldozers;
            ret += grid.GetNumberOfCubes(out gridSpecials, out gridBulldozers);
            totalPending += grid.pendingCubesToCreate;
            numSpecials += gridSpecials;
            numBulldozers += gridBulldozers;
        }

        return ret;
    }

    /// <summary>
    /// Only cubes that are counted and not dying are included. A bulldozer adds to numBulldozers,
    /// and also to numSpecials whenever IsSpecial reports true for it.
    /// </summary>
    public int GetNumberOfCubes(out int numSpecials, out int numBulldozers)
    {
        int count = 0;
        numSpecials = 0;
        numBulldozers = 0;

        for (int i = 0; i < cells.GetLength(0); i++)
        {
            for (int j = 0; j < cells.GetLength(1); j++)
            {
                if (cells[i, j].cube != null && !cells[i, j].cube.IsDying() && cells[i, j].cube.IsCubeCounted())
                {
                    if (cells[i, j].cube.IsSpecial())
                        numSpecials++;

                    if (cells[i, j].cube.type == ECubeType.BulldozerSpecial)
                        numBulldozers++;

                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Filled only by CacheAllConnectedGrids and not serialized. While it is empty, connected-grid
    /// counts are zero, so CheckForCubeGeneration would mark the grid complete.
    /// </summary>
    [NonSerialized]
    private List<GridScript> allConnectedGrids = new List<GridScript>();

    /// <summary>
    /// Serialized direct links to other grids. They need not be mutual, because the cache follows
    /// each link outward from this grid.
    /// </summary>
    public List<GridScript> connectedGrids = new List<GridScript> ();

    /// <summary>
    /// Appends to the existing list without clearing it. Repeat calls add only newly reachable
    /// grids; a grid whose link is removed stays in the list.
    /// </summary>
    public void CacheAllConnectedGrids()
    {
        GetAllConnectedGrids(allConnectedGrids);
    }

    /// <summary>
    /// Depth-first walk. The Contains checks stop cycles: with A and B linked both ways, A adds
    /// itself, visits B, B adds itself, finds A already listed and stops.
    /// </summary>
    private void GetAllConnectedGrids(List<GridScript> gridList)
    {
        if (!gridList.Contains(this))
        {
            gridList.Add(this);
        }

        foreach (GridScript gridScript in connectedGrids)
        {
            if (!gridList.Contains(gridScript))
            {
                gridScript.GetAllConnectedGrids(gridList);
            }
        }
    }

    public bool IsGridCellValid(int x, int y)
    {
        // Uses sizeX and sizeY, which match the array's dimensions once SetSize has run.
        if (x < 0 || x >= sizeX || y < 0 || y >= sizeY)
        {
            return false;
        }

        // Cells marked Invalid act as holes inside the rectangle and are rejected like
        // out-of-range indices.
        if (cells[x, y].behaviour == ECellBehaviour.Invalid)
        {
            return false;
        }

        return true;
    }

    public bool IsGridCellEmpty(int x, int y)
    {
        if (!IsGridCellValid(x, y))
        {
            return false;
        }

        return cells[x, y].cube == null;
    }

    /// <summary>
    /// Performs no bounds check, so indices outside the array throw.
    /// </summary>
    public CellScript TakeOwnershipOfGridCell (CubeScript cube, int x, int y)
    {
        return TakeOwnershipOfGridCell (cube, cells [x, y]);
    }

    /// <summary>
    /// Always assigns the cell to the given cube, even when another cube already holds it; that
    /// case is only logged. Each claim takes the next value of WorldScript's shared moveIndex
    /// counter, so the stamps keep increasing across all grids.
    /// </summary>
    public CellScript TakeOwnershipOfGridCell (CubeScript cube, CellScript cell)
    {
        if (cell.cube != null && cell.cube != cube)
        {
            Debug.Log("Trying to take ownership of cell owned by another cube");
        }

        cell.cube = cube;
        cell.moveIndex = WorldScript.instance.moveIndex++;
        return cell;
    }

    public void ReleaseOwnershipOfGridCell(CubeScript cube, int x, int y)
    {
        // A release from a cube that no longer owns the cell is ignored, so a cube that has moved
        // on cannot clear its successor.
        if (cells[x, y].cube != cube)
            return;

        cells[x, y].cube = null;
    }

    /// <summary>
    /// Casts up to 100 units against the Cube layer only, and accepts the first hit only if it
    /// belongs to this grid. If the first hit is another grid's cube, the result is null.
    /// </summary>
    private CubeScript GetCubeFromMouse()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        int layermask = 1 << LayerMask.NameToLayer("Cube");

        if (Physics.Raycast(ray, out hit, 100, layermask))
        {
            if (hit.collider.gameObject.GetComponent<CubeScript>() != null && hit.collider.gameObject.GetComponent<CubeScript>().grid == this)
            {
                CubeScript cube = hit.collider.gameObject.GetComponent<CubeScript>();
                
                return cube;
            }
        }

        return null;
    }

    /// <summary>
    /// Before the first SetSize the array is null, and nothing is released. Otherwise, every debris
    /// object in the shared pool is released, including debris from other grids. Each cube pool
    /// releases only cubes whose grid is this one, and then every cell's cube reference is cleared.
    /// </summary>
    public void DestroyGrid()
    {
        if (cells == null)
            return;

        if (GameSceneScript.instance.cubeDebrisPool != null)
        {
            GameSceneScript.instance.cubeDebrisPool.ReleaseAllObjects();
        }

        if (GameSceneScript.instance.cubePool != null)
        {
            GameObject[] cubes = GameSceneScript.instance.cubePool.GetAllActiveObjects();

            foreach (GameObject go in cubes)
            {
                if (go.GetComponent<CubeScript>().grid == this)
                {
                    GameSceneScript.instance.cubePool.ReleaseObject(go);
                }
            }
        }

        if (GameSceneScript.instance.stripePool != null)
        {
            GameObject[] cubes = GameSceneScript.instance.stripePool.GetAllActiveObjects();

            foreach (GameObject go in cubes)
            {
                if (go.GetComponent<CubeScript>().grid == this)
                {
                    GameSceneScript.instance.stripePool.ReleaseObject(go);
                }
            }
        }

        if (GameSceneScript.instance.bulldozerPool != null)
        {
            GameObject[] cubes = GameSceneScript.instance.bulldozerPool.GetAllActiveObjects();

            foreach (GameObject go in cubes)
            {
                if (go.GetComponent<CubeScript>().grid == this)
                {
                    GameSceneScript.instance.bulldozerPool.ReleaseObject(go);
                }
            }
        }

        if (GameSceneScript.instance.bombPool != null)
        {
            GameObject[] cubes = GameSceneScript.instance.bombPool.GetAllActiveObjects();

            foreach (GameObject go in cubes)
            {
                if (go.GetComponent<CubeScript>().grid == this)
                {
                    GameSceneScript.instance.bombPool.ReleaseObject(go);
                }
            }
        }

        for (int x = 0; x < cells.GetLength(0); x++)
        {
            for (int y = 0; y < cells.GetLength(1); y++)
            {
                if (cells[x, y].cube != null)
                {
                    cells[x, y].cube = null;
                }
            }
        }
    }

    /// <summary>
    /// Clears each cell's matching neighbours on every side, along with its match id.
    /// </summary>
    public void ClearMatchCells()
    {
        for (int x = 0; x < cells.GetLength(0); x++)
        {
            for (int y = 0; y < cells.GetLength(1); y++)
            {
                for (ESide side = ESide.Left; side < ESide.Noof; side++)
                {
                    cells[x, y].matchingCells[(int)side] = null;
                    cells[x, y].matchId = 0;
                }
            }
        }
    }

    /// <summary>
    /// Plays the effect on every cell, empty ones included. A cube in play is matched with no delay
    /// when its face pointing up in world space shows the given colour.
    /// </summary>
    public void DestroyAllCubesOfColour(EColour colour)
    {
        for (int i = 0; i < cells.GetLength(0); i++)
        {
            for (int j = 0; j < cells.GetLength(1); j++)
            {
                cells[i, j].PlaySpecialEffect(0);

                if (cells[i, j].cube != null && cells[i, j].cube.IsInPlay())
                {
                    if (cells[i, j].cube.GetColourForSideWorldSpace(ECubeSide.PlusY) == colour)
                    {
                        MatchCube(cells[i, j].cube, 0);
                    }
                }
            }
        }

    }

    /// <summary>
    /// The inverse of the cell mapping. For sizeX 11 (offset -5), x = 0 gives local x -5.
    /// </summary>
    public Vector3 GetGridPositionLocal(int x, int y)
    {
        return new Vector3(x + offsetX, 0, y + offsetY);
    }

    public CellScript GetCell(int x, int y)
    {
        if (!IsGridCellValid(x, y))
        {
            return null;
        }
        else
        {
            return cells[x, y];
        }
    }

    /// <summary>
    /// Reads the world x and z offset from the grid's position directly, and adds half a cell on
    /// each axis with an even size. For sizeX 10 (offset -4), a point 0.6 to the right becomes 1.1,
    /// rounds to 1 and gives gridX 5. For sizeX 11 the same point rounds to 1 and gives gridX 6.
    /// Holes and out-of-range results come back null through GetCell.
    /// </summary>
    public CellScript GetCellFromWorldPosition(Vector3 position)
    {
        Vector3 simpleworldPos = position - transform.position;
        simpleworldPos.x += ((sizeX & 1) == 1 ? 0 : 0.5f);
        simpleworldPos.z += ((sizeY & 1) == 1 ? 0 : 0.5f);

        int gridX = Mathf.RoundToInt(simpleworldPos.x) - offsetX;
        int gridY = Mathf.RoundToInt(simpleworldPos.z) - offsetY;

        return GetCell(gridX, gridY);
    }

    /// <summary>
    /// Returns the midpoint of each edge, half of sizeX or sizeY along the grid's axes, together
    /// with a direction along that edge. Taking Left, Front, Right, Back in turn circles the board
    /// clockwise when looking down its up axis.
    /// </summary>
    public void GetSideVectors(ESide side, out Vector3 pos, out Vector3 dir)
    {
        dir = Vector3.zero;
        pos = Vector3.zero;

        switch (side)
        {
            case ESide.Left:
                dir = transform.forward; pos = transform.position + -transform.right * (sizeX / 2.0f);
                break;
            case ESide.Front:
                dir = transform.right; pos = transform.position + transform.forward * (sizeY / 2.0f);	
                break;
            case ESide.Right:
                dir = -transform.forward; pos = transform.position + transform.right * (sizeX / 2.0f);	
                break;
            case ESide.Back:
                dir = -transform.right; pos = transform.position + -transform.forward * (sizeY / 2.0f);	
                break;
        }
    }

    /// <summary>
    /// Returns the whole outer row or column, Invalid cells included, in increasing index order.
    /// Left is x = 0, Right is x = sizeX - 1, Back is y = 0 and Front is y = sizeY - 1.
    /// </summary>
    public CellScript[] GetCellsAlongSide(ESide side)
    {
        List<CellScript> ret = new List<CellScript>();

        switch (side)
        {
            case ESide.Left:
                {
                    for (int j = 0; j < sizeY; j++)
                    {
                        ret.Add(cells[0, j]);
                    }
                    break;
                }
            case ESide.Front:
                {
                    for (int j = 0; j < sizeX; j++)
                    {
                        ret.Add(cells[j, sizeY - 1]);
                    }
                    break;
                }
            case ESide.Right:
                {
                    for (int j = 0; j < sizeY; j++)
                    {
                        ret.Add(cells[sizeX - 1, j]);
                    }
                    break;
                }
            case ESide.Back:
                {
                    for (int j = 0; j < sizeX; j++)
                    {
                        ret.Add(cells[j, 0]);
                    }
                    break;
                }
        }

        return ret.ToArray();
    }

    /// <summary>
    /// Collects every non-Invalid cell whose neighbour on that side is out of range or Invalid, and
    /// which has no link to another grid's cell there. Cells bordering interior holes are included.
    /// Results come in x-major order.
    /// </summary>
    public CellScript[] GetCellsWithEdgeOnSide(ESide side)
    {
        List<CellScript> ret = new List<CellScript>();

        switch (side)
        {
            case ESide.Left:
                {
                    for (int j = 0; j < cells.GetLength(0); j++)
                    {
                        for (int i = 0; i < cells.GetLength(1); i++)
                        {
                            if (cells[j, i].behaviour != ECellBehaviour.Invalid)
                            {
                                CellScript c = GetCell(j - 1, i);
                                if (c == null && cells[j, i].otherGridCell[(int)ESide.Left] == null)
                                {
                                    ret.Add(cells[j, i]);
                                }
                            }
                        }
                    }
                        
                    break;
                }
            case ESide.Right:
                {
                    for (int j = 0; j < cells.GetLength(0); j++)
                    {
                        for (int i = 0; i < cells.GetLength(1); i++)
                        {
                            if (cells[j, i].behaviour != ECellBehaviour.Invalid)
                            {
                                CellScript c = GetCell(j + 1, i);
                                if (c == null && cells[j, i].otherGridCell[(int)ESide.Right] == null)
                                {
                                    ret.Add(cells[j, i]);
                                }
                            }
                        }
                    }
                        
                    break;
                }
            case ESide.Front:
                {
                    for (int j = 0; j < cells.GetLength(0); j++)
                    {
                        for (int i = 0; i < cells.GetLength(1); i++)
                        {
                            if (cells[j, i].behaviour != ECellBehaviour.Invalid)
                            {
                                CellScript c = GetCell(j, i + 1);
                                if (c == null && cells[j, i].otherGridCell[(int)ESide.Front] == null)
                                {
                                    ret.Add(cells[j, i]);
                                }
                            }
                        }
                    }
                        
                    break;
                }
            case ESide.Back:
                {
                    for (int j = 0; j < cells.GetLength(0); j++)
                    {
                        for (int i = 0; i < cells.GetLength(1); i++)
                        {
                            if (cells[j, i].behaviour != ECellBehaviour.Invalid)
                            {
                                CellScript c = GetCell(j, i - 1);
                                if (c == null && cells[j, i].otherGridCell[(int)ESide.Back] == null)
                                {
                                    ret.Add(cells[j, i]);
                                }
                            }
                        }
                    }
                        
                    break;
                }
        }

        return ret.ToArray();
    }

    /// <summary>
    /// Matches the first special found in x-major order, with no delay. It returns false when there
    /// is none.
    /// </summary>
    public bool DestroySpecial()
    {
        CubeScript cube = null;

        for (int x = 0; x < cells.GetLength(0); x++)
        {
            for (int y = 0; y < cells.GetLength(1); y++)
            {
                if (cells[x, y].cube != null && cells[x, y].cube.IsSpecial() && cube == null)
                {
                    cube = cells[x, y].cube;
                }
            }
        }

        if (cube != null)
        {
            MatchCube(cube, 0);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Overwrites the score directly and bypasses MatchCube and its display.
    /// </summary>
    public void DebugSetScore (int scoreIn)
    {
        score = scoreIn;
    }
}

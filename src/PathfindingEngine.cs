/*
 * Keeps a board-sized grid of blocker objects for an A* grid graph and answers synchronous
 * cell-to-cell path queries against it. CreateNewPathScene must run first, and Start does this; it
 * builds one static collider object and one dynamic SingleNodeBlocker per cell.
 * UpdateStaticBlockers and UpdateDynamicBlockers then switch those on and off from boolean grids.
 * Static changes only reach the graph through a scan, while dynamic blockers act through
 * BlockManagerRef while a search runs. Search returns an AStarSearchQuery holding the resulting
 * cells, which callers can trim with ClampToDistance.
 */
using Pathfinding;
using System.Collections.Generic;
using UnityEngine;

public class PathfindingEngine : SingletonMonoBehaviour<PathfindingEngine>
{
    public AstarPath AStarRef;
    public GameObject Obstacles;
    public Seeker seeker;
    protected ABPath path;
    private bool ShouldScan;
    public BlockManager BlockManagerRef;

    public GameObject DynamicObstaclesRoot;
    /// <summary>
    /// Traversal provider built in Awake on BlockManagerRef and the DynamicObstacles list, in
    /// OnlySelector mode.
    /// </summary>
    private BlockManager.TraversalProvider DefaultTraversal;

    /// <summary>
    /// Both grids are indexed [x, y] in board cells and sized by the most recent CreateNewPathScene
    /// call.
    /// </summary>
    private SingleNodeBlocker[,] DynamicBlockers;
    private GameObject[,] StaticBlockers;

    /// <summary>
    /// Flat lists holding the same objects as the grids; Search hands DynamicObstacles to its
    /// traversal provider.
    /// </summary>
    private List<SingleNodeBlocker> DynamicObstacles = new List<SingleNodeBlocker>();
    private List<GameObject> StaticObstacles = new List<GameObject>();
    protected override void Awake()
    {
        base.Awake();
        DefaultTraversal = new BlockManager.TraversalProvider(BlockManagerRef, BlockManager.BlockMode.OnlySelector, DynamicObstacles);
    }
    void Start()
    {
        CreateNewPathScene(Map.BoardSize.x, Map.BoardSize.y);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    // Update is called once per frame

    private void Update()
    {
        if (ShouldScan)
        {
            // Only the first graph is rescanned, and it is assumed to be a GridGraph.
            GridGraph gg = AStarRef.graphs[0] as GridGraph;
            AStarRef.Scan(gg);

            ShouldScan = false;
        }
    }

    /// <summary>
    /// blockedCells must be no larger than the grid from CreateNewPathScene, or the indexing
    /// throws; a smaller array updates only its own corner of the board.
    /// </summary>
    public void UpdateDynamicBlockers(bool[,] blockedCells)
    {
        int width = blockedCells.GetLength(0);
        int height = blockedCells.GetLength(1);

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                if (blockedCells[x, y])
                {
                    // Only cells whose state differs are touched, so calling this every turn with
                    // an unchanged grid does no work. The object is activated before
                    // BlockAtCurrentPosition, and on release Unblock runs before deactivation.
                    if (DynamicBlockers[x, y].gameObject.activeSelf == false)
                    {
                        DynamicBlockers[x, y].gameObject.SetActive(true);
                        DynamicBlockers[x, y].BlockAtCurrentPosition();
                    }
                }
                else if (DynamicBlockers[x, y].gameObject.activeSelf == true)
                {
                    // No rescan is needed here, because dynamic blockers are not baked into the
                    // graph but checked through BlockManagerRef during Search.
                    DynamicBlockers[x, y].Unblock();
                    DynamicBlockers[x, y].gameObject.SetActive(false);
                }
            }
        }
    }

    public void UpdateStaticBlockers(bool[,] blockedCells)
    {
        int width = blockedCells.GetLength(0);
        int height = blockedCells.GetLength(1);

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                if (blockedCells[x, y])
                {
                    if (StaticBlockers[x, y].activeSelf == false)
                    {
                        StaticBlockers[x, y].SetActive(true);
                    }
                }
                else
                {
                    if (StaticBlockers[x, y].activeSelf == true)
                    {
                        StaticBlockers[x, y].SetActive(false);
                    }
                }
            }
        }
        // Scans at once so a Search later in this same frame sees the new colliders, then also
        // flags a second scan for the next Update.
        GridGraph gg = AStarRef.graphs[0] as GridGraph;
        AStarRef.Scan(gg);
        ShouldScan = true;
    }

    public void CreateNewPathScene(int width, int height)
    {
        // SetParent(null) is needed because Destroy is deferred to the end of the frame; without
        // it the child would stay under the root and childCount would never reach zero.
        while (DynamicObstaclesRoot.transform.childCount > 0)
        {
            var child = DynamicObstaclesRoot.transform.GetChild(0).GetComponent<SingleNodeBlocker>();
            // Each old dynamic blocker releases its node in the BlockManager before it is
            // destroyed.
            child.Unblock();
            child.transform.SetParent(null);
            Destroy(child.gameObject);
        }

        while (Obstacles.transform.childCount > 0)
        {
            var child = Obstacles.transform.GetChild(0).gameObject;
            child.transform.SetParent(null);
            Destroy(child.gameObject);
        }

        // The arrays and lists are rebuilt for the new size; no scan is started here.
        DynamicBlockers = new SingleNodeBlocker[width, height];
        DynamicObstacles.Clear();
        StaticBlockers = new GameObject[width, height];
        StaticObstacles.Clear();


        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                GameObject blockerRootDynamic = new GameObject("Dynamic Blocker " + x + "__" + y);
                blockerRootDynamic.transform.SetParent(DynamicObstaclesRoot.transform);
                // Cell (x, y) is centred at (x + 0.5, y + 0.5), so cell (2, 3) sits at world (2.5,
                // 3.5).
                blockerRootDynamic.transform.position = new Vector3(x + 0.5f, y + 0.5f, 0f);
                blockerRootDynamic.transform.localScale = new Vector3(1f, 1f, 1f);
                var box = blockerRootDynamic.AddComponent<BoxCollider2D>();
                // At 0.9 units the collider stays inside its 1-unit cell and does not reach
                // neighbouring cells.
                box.size = new Vector2(0.9f, 0.9f);

                // it will be active only when it should act as a real obstacle
                var block = blockerRootDynamic.AddComponent<SingleNodeBlocker>();
                block.manager = BlockManagerRef;
                block.Unblock();
                DynamicBlockers[x, y] = block;
                DynamicObstacles.Add(block);
                blockerRootDynamic.SetActive(false);

                // static blocker acts like a real obstacle from the start
                GameObject blockerRootStatic = new GameObject("Static Blocker " + x + "__" + y);
                blockerRootStatic.transform.SetParent(Obstacles.transform);
                blockerRootStatic.transform.position = new Vector3(x + 0.5f, y + 0.5f, 0f);
                blockerRootStatic.transform.localScale = new Vector3(1f, 1f, 1f);
                var box2 = blockerRootStatic.AddComponent<BoxCollider2D>();
                box2.size = new Vector2(0.9f, 0.9f);
                StaticBlockers[x, y] = blockerRootStatic;
                StaticObstacles.Add(blockerRootStatic);
            }
        }
    }


    public AStarSearchQuery Search(Vector2Int startPoint, Vector2Int endPoint, int unitSize)
    {
        var query = new AStarSearchQuery();
        query.Start = startPoint;
        query.End = endPoint;

        // Start and end are aimed at cell centres, which matches how CreateNewPathScene places
        // blockers.
        var p = ABPath.Construct(new Vector3(startPoint.x + 0.5f, startPoint.y + 0.5f), new Vector3(endPoint.x + 0.5f, endPoint.y + 0.5f), null);
        // The traversal provider is a square shape of unitSize, checked against BlockManagerRef
        // and DynamicObstacles.
        p.traversalProvider = GridShapeTraversalProvider.SquareShape(unitSize, BlockManagerRef, DynamicObstacles);

        AstarPath.StartPath(p);
        // Blocking makes Search synchronous, so the returned query is already complete and
        // IsWaitingForPath is false.
        p.BlockUntilCalculated();
        if (p.error)
        {
            query.PathFound = false;
        }
        else
        {
            // A path can end at the closest reachable node instead of the goal, so success needs
            // the last waypoint's cell to equal endPoint. For example, goal (3, 4) is aimed at
            // (3.5, 4.5), and a last waypoint of (3.5, 4.5) truncates back to (3, 4).
            Vector2Int endPath = new Vector2Int((int)p.vectorPath[p.vectorPath.Count - 1].x, (int)p.vectorPath[p.vectorPath.Count - 1].y);
            if (endPath == endPoint)
            {
                query.PathFound = true;
            }
            else
            {
                query.PathFound = false;
            }
        }

        // The query is filled from vectorPath even when no path was found.
        query.OnPathComplete(p);
        return query;
    }
}

/// <summary>
/// Result of one Search call: the start and end cells, whether the goal was reached, and the path
/// as a list of cells.
/// </summary>
public class AStarSearchQuery
{
    public Vector2Int Start;
    public Vector2Int End;
    public List<Vector2Int> CalculatedPath = new();
    public bool IsWaitingForPath = true;
    public bool PathFound;

    /// <summary>
    /// LastCell needs at least one cell, and DirectionToLastCell needs at least two. For example,
    /// ... (2, 4), (3, 4) gives a direction of (1, 0).
    /// </summary>
    public Vector2Int LastCell => CalculatedPath[CalculatedPath.Count - 1];
    public Vector2Int DirectionToLastCell => CalculatedPath[CalculatedPath.Count - 1] - CalculatedPath[CalculatedPath.Count - 2];

    /// <summary>
    /// Each waypoint is truncated to its integer cell, so (3.5, 4.5) becomes (3, 4).
    /// </summary>
    public void OnPathComplete(Path p)
    {
        for (int i = 0; i < p.vectorPath.Count; i++)
        {
            CalculatedPath.Add(new Vector2Int((int)p.vectorPath[i].x, (int)p.vectorPath[i].y));
        }
        IsWaitingForPath = false;
    }

    /// <summary>
    /// Index 0 is the start cell, so this keeps the start plus maxMovement steps. For example, 6
    /// cells (5 steps) with maxMovement 3 removes 2 cells from index 4, leaving 4.
    /// </summary>
    public void ClampToDistance(int maxMovement)
    {
        if (CalculatedPath.Count - 1 > maxMovement)
        {
            int cellsToRemove = CalculatedPath.Count - (maxMovement + 1);
            CalculatedPath.RemoveRange(maxMovement + 1, cellsToRemove);
        }
    }
}

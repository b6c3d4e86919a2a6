/*
 * Manages a board of 20 by 17 cells and keeps its map areas as child objects, with one active at a
 * time. ActiveMapAreaIndex picks the child that MapAreaRef returns, and ActivateMapArea swaps
 * which child is active. Grid checks compare cell coordinates against BoardSize, while world-space
 * clamping projects points onto a lazily cached four-corner outline of the board.
 */
using Assets.SimpleLocalization;
using Steamworks;
using System.Collections.Generic;
using UnityEngine;

public class Map : SingletonMonoBehaviour<Map>
{
    public static readonly Vector2Int BoardSize = new Vector2Int(20, 17);

	public List<bool> Database_Booleans = new List<bool>();
	public List<byte> Database_Bytes = new List<byte>();
	public List<MapData.LinkedPositionData> Database_Positions = new List<MapData.LinkedPositionData>();

    public int ActiveMapAreaIndex = 0;

    public MapArea MapAreaRef {
        get {
            // ActiveMapAreaIndex must be a valid child index here.
            return transform.GetChild(ActiveMapAreaIndex).GetComponent<MapArea>();
        }
    }

    #region Delete and Build

    [NaughtyAttributes.Button]
    public void DeleteGameObjects()
    {
        RecursiveDelete(gameObject);
    }

    /// <summary>
    /// Recurses into active children and destroys inactive ones at each level, so active objects
    /// themselves are kept.
    /// </summary>
    private void RecursiveDelete(GameObject g)
    {
        for (int i = 0; i < g.transform.childCount; ++i) {
            GameObject child = g.transform.GetChild(i).gameObject;

            if (child.gameObject.activeSelf) {
                RecursiveDelete(child.gameObject);
            } else {
                Destroy(child);
            }
        }
    }

    public void Build() {
        for (var i = 0; i < transform.childCount; i++) {
            var mapArea = transform.GetChild(i).GetComponent<MapArea>();

            mapArea.Build();
        }
    }
    #endregion
    
    #region Query
    public MapArea GetMapAreaByIndex(int index) {
        // For example, with 3 children, index 3 logs an error and returns null.
        if ((index < 0) || (index > transform.childCount - 1)) {
            Debug.LogError("MapArea index out of bounds: " + index);
            return null;
        }

        return transform.GetChild(index).GetComponent<MapArea>();
    }

    /// <summary>
    /// True only when a next child exists and at least three of its direct children carry a
    /// StartLocationTrigger.
    /// </summary>
    public bool HasNextFloor() {
        if (ActiveMapAreaIndex + 1 >= transform.childCount) {
            return false;
        }

        var nextFloor = transform.GetChild(ActiveMapAreaIndex + 1).GetComponent<MapArea>();

        List<StartLocationTrigger> startLocationTriggers = new List<StartLocationTrigger>();
        for (int i = 0; i < nextFloor.transform.childCount; i++) {
            var child = nextFloor.transform.GetChild(i).GetComponent<StartLocationTrigger>();
            if (child != null) {
                startLocationTriggers.Add(child);
            }
        }

        return startLocationTriggers.Count >= 3;
    }
    #endregion
    
    public void ActivateMapArea(int index) {
        // The current area is hidden before the index changes, so MapAreaRef refers to the old
        // area first and the new one after.
        MapAreaRef.gameObject.SetActive(false);
        ActiveMapAreaIndex = index;
        MapAreaRef.gameObject.SetActive(true);
    }

    public MapArea AddMapArea() {
        // The name uses the child count before parenting, so with 2 areas the new one is "Map Area
        // 2"; it starts inactive.
        GameObject newAreaObj = new GameObject("Map Area " + transform.childCount);
        newAreaObj.AddComponent<MapArea>();
        newAreaObj.transform.SetParent(transform);
        newAreaObj.gameObject.SetActive(false);

        return newAreaObj.GetComponent<MapArea>();
    }

    #region Board Size Queries
    /// <summary>
    /// If not all the positions of a rectangle of size mapObjectSize at grid coordinates spawnPos are inside the board return false.
    /// </summary>
    public bool IsWithinBoardSize(Vector2Int spawnPos, Vector2Int mapObjectSize) {
        bool result = true;

        // Tests every covered cell; for example, spawnPos (18, 5) with size (3, 1) reaches x = 20
        // and fails.
        for (int xOffset = 0; xOffset < mapObjectSize.x; xOffset++) {
            for (int yOffset = 0; yOffset < mapObjectSize.y; yOffset++) {
                if (!IsWithinBoardSize(spawnPos.x + xOffset, spawnPos.y + yOffset)) {
                    result = false;
                    // This break leaves only the inner loop, but result stays false.
                    break;
                }
            }
        }

        return result;
    }
    
    public bool IsWithinBoardSize(Vector2Int pos) {
        return IsWithinBoardSize(pos.x, pos.y);
    }

    /// <summary>
    /// Check if a grid position falls inside the board size
    /// </summary>
    public bool IsWithinBoardSize(int x, int y) {
        // Valid cells are x from 0 to 19 and y from 0 to 16.
        if (x < 0) {
            return false;
        }

        if (y < 0) {
            return false;
        }

        if (x >= BoardSize.x) {
            return false;
        }

        if (y >= BoardSize.y) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// For example, (-3, 20) becomes (0, 16).
    /// </summary>
    public Vector2Int ClampInsideBoard(Vector2Int gridPos) {
        if (gridPos.x < 0) {
            gridPos.x = 0;
        }

        if (gridPos.y < 0) {
            gridPos.y = 0;
        }

        if (gridPos.x >= BoardSize.x) {
            gridPos.x = BoardSize.x - 1;
        }

        if (gridPos.y >= BoardSize.y) {
            gridPos.y = BoardSize.y - 1;
        }

        return gridPos;
    }
    #endregion
    #region Board Edges
    Vector2[] cachedBoardEdgesInWorldCoordinates;
    Vector2[] BoardEdgesInWorldSpace {
        get {
            // The corners are computed once and reused, so later changes to grid settings are not
            // picked up.
            if (cachedBoardEdgesInWorldCoordinates != null) {
                return cachedBoardEdgesInWorldCoordinates;
            }

            cachedBoardEdgesInWorldCoordinates = new Vector2[4]; 
            Vector3 minusHalf = Vector3.left * Queries.GridWidth * 0.5f;
            // Leftmost corner is not the origin. Needs to be adjusted by half the length of a grid cell cause cells are in the center.
            cachedBoardEdgesInWorldCoordinates[0] = Vector3.zero + minusHalf;
            // Corners run from the origin to (0, H), (W, H) and (W, 0), each shifted by the same
            // half-cell offset.
            cachedBoardEdgesInWorldCoordinates[1] = Queries.GetRenderCoordinatesFromGridCell(0, BoardSize.y) + minusHalf;;
            cachedBoardEdgesInWorldCoordinates[2] = Queries.GetRenderCoordinatesFromGridCell(BoardSize.x, BoardSize.y) + minusHalf;;
            cachedBoardEdgesInWorldCoordinates[3] = Queries.GetRenderCoordinatesFromGridCell(BoardSize.x, 0) + minusHalf;;

            return cachedBoardEdgesInWorldCoordinates;
        }
    }

    public Vector2 ClampInsideBoardWorldSpace(Vector2 point) {
        return ClampInsideEdges(point, BoardEdgesInWorldSpace);
    }

    /// <summary>
    /// Edges must be ordered so the interior lies on the left (cross &gt;= 0) of each one; a point
    /// outside an edge is projected onto it, and later edges see the already moved point.
    /// </summary>
    public static Vector2 ClampInsideEdges(Vector2 point, Vector2[] edges) {
        for (int i = 0; i < edges.Length; i++) {
            var edgeStart = edges[i];
            var edgeEnd = edges[(i + 1) % edges.Length];

            if (!IsPointOnTheLeftOfVector(edgeStart, edgeEnd, point)) {
                point = ClosestPointOnSegment(point, edgeStart, edgeEnd);
            }
        }

        return point;
    }

    static bool IsPointOnTheLeftOfVector(Vector2 A, Vector2 B, Vector2 P) {
        Vector2 AB = B - A;
        Vector2 AP = P - A;

        // For example, A(0,0), B(1,0), P(0,1) gives cross = 1, so P is on the left; points on the
        // line also count.
        float cross = AB.x * AP.y - AB.y * AP.x;
        return cross >= 0;
    }

    static Vector2 ClosestPointOnSegment(Vector2 p, Vector2 a, Vector2 b) {
        Vector2 ab = b - a;
        float t = Vector2.Dot(p - a, ab) / ab.sqrMagnitude;
        // For example, a(0,0), b(4,0), p(6,3) gives t = 24/16 = 1.5, which clamps to 1 and returns
        // (4,0).
        t = Mathf.Clamp01(t);
        return a + t * ab;
    }
    #endregion
}

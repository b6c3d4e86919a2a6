/*
 * Provides static grid helpers for an isometric tile board. It converts between integer cells and
 * render positions, measures distances and tests adjacency between cells and multi-cell map
 * objects. A map object's cells are a rectangle from GridPosition spanning Size. Standability
 * checks ask the Map singleton for board bounds, Floor tiles and path blockers. The path helpers
 * chain together: CreatePointsAroundTargetThatICanMove picks candidate cells,
 * GetAllPosiblePathsAroundTarget runs FindPathTo for each, and GetShortestPath keeps the smallest.
 * FindPathTo pushes fresh dynamic blockers into the PathfindingEngine before searching, so a
 * search reflects the board at the time of the call.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using UnityEngine.SceneManagement;
using DG.Tweening;
using static HeroAttributes;

/// <summary>
/// all distance and grid calculations here
/// </summary>

public static class Queries
{
    //render of a tile is x5.6 y2.8
    public const float GridWidth = 5.6f;
    /// <summary>
    /// Half of GridWidth; both coordinate conversions use it as the step size.
    /// </summary>
    public const float GridHeight = 2.8f;



    /// <summary>
    /// Named screen-side offsets: a grid step of (0,-1) is treated as "top", (1,0) as "right",
    /// (-1,0) as "left" and (0,1) as "bottom".
    /// </summary>
    public static Vector2Int TopLeft_orTOP = new Vector2Int(0, -1);
    public static Vector2Int TopRight_orRIGHT = new Vector2Int(1, 0);
    public static Vector2Int BottomLeft_orLEFT = new Vector2Int(-1, 0);
    public static Vector2Int BottomRight_orBOTTOM = new Vector2Int(0, 1);
    /// <summary>
    /// The four orthogonal offsets in the order left, right, up, down.
    /// </summary>
    public static Vector2Int[] AdjacentCells = new Vector2Int[] { new Vector2Int(-1, 0),
        new Vector2Int(1, 0), new Vector2Int(0, -1), new Vector2Int(0, 1)};

    /// <summary>
    /// The same four orthogonal offsets as AdjacentCells, followed by the four diagonals.
    /// </summary>
    public static Vector2Int[] AdjacentAndDiagonalCells = new Vector2Int[] {
        new Vector2Int(-1, 0),   new Vector2Int(1, 0), new Vector2Int(0, -1),
        new Vector2Int(0, 1), new Vector2Int(-1, -1), new Vector2Int(1, 1),   new Vector2Int(1, -1),   new Vector2Int(-1, 1)};

    public static Vector2Int[] DiagonalCells = new Vector2Int[] { new Vector2Int(-1, -1), new Vector2Int(1, 1),
        new Vector2Int(1, -1), new Vector2Int(-1, 1)};

    /// <summary>
    /// Manhattan distance. For example, (1,2) to (4,0) gives 3 + 2 = 5.
    /// </summary>
    public static int DistanceXY(Vector2Int value1, Vector2Int value2)
    {
        return Mathf.Abs(value1.x - value2.x) + Mathf.Abs(value1.y - value2.y);
    }
    /// <summary>
    /// Absolute difference on each axis separately. For example, (1,2) to (4,0) gives (3,2).
    /// </summary>
    public static Vector2Int DistancePerAxis(Vector2Int value1, Vector2Int value2)
    {
        return new Vector2Int(Mathf.Abs(value1.x - value2.x), Mathf.Abs(value1.y - value2.y));
    }
    /// <summary>
    /// Straight-line distance. For example, (1,2) to (4,0) gives sqrt(13), about 3.61.
    /// </summary>
    public static float FloatDistanceXY(Vector2Int value1, Vector2Int value2)
    {
        return Vector2.Distance(new Vector2(value1.x, value1.y), new Vector2(value2.x, value2.y));
    }
    public static Vector3 GetRenderCoordinatesFromGridCell(Vector2Int cell)
    {
        return GetRenderCoordinatesFromGridCell(cell.x, cell.y);
    }
    /// <summary>
    /// Isometric projection. The grid Y is negated first, then screen x = (x - y) * 2.8 and screen
    /// y = (x + y) * 1.4. For example, cell (1,0) maps to (2.8, 1.4) and cell (0,1) maps to (2.8,
    /// -1.4).
    /// </summary>
    public static Vector3 GetRenderCoordinatesFromGridCell(int gridX, int gridY)
    {
        float x, y, xPos, yPos;
        x = gridX;
        y = -gridY;
        xPos = (x - y) * GridHeight;
        yPos = (x + y) * (GridHeight / 2);

        return new Vector3(xPos, yPos, 0f);
    }
    /// <summary>
    /// Inverse of GetRenderCoordinatesFromGridCell. For example, (2.8, 1.4) gives x = 0.5 + 0.5 = 1
    /// and y = 0, which is cell (1,0). (2.8, -1.4) gives x = 0 and y = -1, which is returned as
    /// cell (0,1).
    /// </summary>
    public static Vector2Int GetGridFromWorldPosition(Vector2 finalPosition)
    {
        //render of a tile is x5.6 y2.8
        double x, y;
        x = finalPosition.y / GridHeight + finalPosition.x / GridWidth; //positive is right
        y = finalPosition.y / GridHeight - finalPosition.x / GridWidth; //positive goes down
        // Rounding to two decimals absorbs float error such as 0.9999 becoming 1.0. The int cast
        // that follows truncates toward zero, so a fractional -0.4 becomes 0 rather than -1.
        x = Math.Round(x, 2);
        y = Math.Round(y, 2);
        return new Vector2Int((int)x, -(int)y);
    }

    /// <summary>
    /// Maps a hit direction to a one-cell offset. FromTop adds +y and FromBottom adds -y. Any other
    /// enum value returns the position unchanged.
    /// </summary>
    public static Vector2Int GetFinalPositionFromDirectionOffset(Vector2Int position, RayCastHitFromDirectionId direction)
    {
        var finalPos = position;
        if (direction == RayCastHitFromDirectionId.FromLeft)
        {
            finalPos = position + new Vector2Int(-1, 0);
        }
        else if (direction == RayCastHitFromDirectionId.FromRight)
        {
            finalPos = position + new Vector2Int(1, 0);
        }
        else if (direction == RayCastHitFromDirectionId.FromTop)
        {
            finalPos = position + new Vector2Int(0, 1);
        }
        else if (direction == RayCastHitFromDirectionId.FromBottom)
        {
            finalPos = position + new Vector2Int(0, -1);
        }

        return finalPos;
    }

    /// <summary>
    /// Half-open rectangle test. With x = 2 and xSize = 3, columns 2, 3 and 4 are inside and column
    /// 5 is not. A size of zero or less never contains anything.
    /// </summary>
    public static bool IsCellWithinArea(Vector2Int position, int x, int y, int xSize, int ySize)
    {
        if (position.x >= x && position.x < x + xSize)
            if (position.y >= y && position.y < y + ySize)
            {
                return true;
            }
        return false;
    }
    /// <summary>
    /// Both bounds are inclusive on Manhattan distance. With min 2 and max 4, distances 2 to 4
    /// pass. If min is greater than max, every input fails.
    /// </summary>
    public static bool AreWithinMinMaxDistance(Vector2Int A, Vector2Int B, int minDistance, int maxDistance)
    {
        if (Queries.DistanceXY(A, B) > maxDistance)
        {
            return false;
        }
        else if (Queries.DistanceXY(A, B) < minDistance)
        {
            return false;
        }

        return true; //all right, must be in display range
    }
    /// <summary>
    /// Compares only the GridPosition origins; Size is ignored.
    /// </summary>
    public static bool AreWithinDistance(MapObject A, MapObject B, int distance)
    {
        return AreWithinDistance(A.GridPosition, B.GridPosition, distance);
    }
    /// <summary>
    /// Inclusive: passes when the Manhattan distance is at most the given distance.
    /// </summary>
    public static bool AreWithinDistance(Vector2Int A, Vector2Int B, int distance)
    {
        if (Queries.DistanceXY(A, B) > distance)
        {
            return false;
        }

        return true; //all right, must be in display range
    }
    /// <summary>
    /// True exactly when the cells differ by one step on a single axis. Diagonal neighbours and
    /// identical cells return false.
    /// </summary>
    public static bool AreAdjacent(Vector2Int A, Vector2Int B)
    {
        //simple adjacent
        if (A + Queries.TopLeft_orTOP == B) return true;
        if (A + Queries.TopRight_orRIGHT == B) return true;
        if (A + Queries.BottomLeft_orLEFT == B) return true;
        if (A + Queries.BottomRight_orBOTTOM == B) return true;
        //mirrored order check
        if (B + Queries.TopLeft_orTOP == A) return true;
        if (B + Queries.TopRight_orRIGHT == A) return true;
        if (B + Queries.BottomLeft_orLEFT == A) return true;
        if (B + Queries.BottomRight_orBOTTOM == A) return true;

        return false; //failed
    }
    /// <summary>
    /// Tests the ring of cells touching the target's rectangle, without its corners. That ring is
    /// the row above (y = -1), the row below (y = Size.y), the column at x = -1 and the column at x
    /// = Size.x. For a 2x1 target at (0,0) the matches are (0,-1), (1,-1), (0,1), (1,1), (-1,0) and
    /// (2,0). Corner (-1,-1) and the target's own cells return false.
    /// </summary>
    public static bool IsCellAdjacentTo(Vector2Int position, MapObject target)
    {
        for (int i = 0; i < target.Size.x; i++)
        {
            if (target.GridPosition + new Vector2Int(i, -1) == position)
            {
                return true;
            }

            if (target.GridPosition + new Vector2Int(i, target.Size.y) == position)
            {
                return true;
            }
        }

        for (int i = 0; i < target.Size.y; i++)
        {
            if (target.GridPosition + new Vector2Int(-1, i) == position)
            {
                return true; // LEFT
            }

            if (target.GridPosition + new Vector2Int(target.Size.x, i) == position)
            {
                return true; // RIGHT
            }
        }

        return false;
    }

    /// <summary>
    /// Brute force over every cell of "to", every cell of "target" and the four orthogonal offsets;
    /// the first touching pair returns true. The cost grows with the product of both areas.
    /// </summary>
    public static bool IsTargetAdjacentTo(MapObject to, MapObject target)
    {
        for (int o = 0; o < to.Size.x; o++)
        {
            for (int p = 0; p < to.Size.y; p++)
            {
                var checkedCell = to.GridPosition + new Vector2Int(o, p);
                for (int i = 0; i < target.Size.x; i++)
                {
                    for (int j = 0; j < target.Size.y; j++)
                    {
                        var targetCell = target.GridPosition + new Vector2Int(i, j);
                        for (int k = 0; k < AdjacentCells.Length; k++)
                        {
                            if (targetCell == checkedCell + AdjacentCells[k])
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Same scan as IsTargetAdjacentTo but with the eight offsets, so touching only at a corner
    /// also counts.
    /// </summary>
    public static bool IsTargetAdjacentOrDiagonalTo(MapObject to, MapObject target)
    {
        for (int o = 0; o < to.Size.x; o++)
        {
            for (int p = 0; p < to.Size.y; p++)
            {
                var checkedCell = to.GridPosition + new Vector2Int(o, p);
                for (int i = 0; i < target.Size.x; i++)
                {
                    for (int j = 0; j < target.Size.y; j++)
                    {
                        var targetCell = target.GridPosition + new Vector2Int(i, j);
                        for (int k = 0; k < AdjacentAndDiagonalCells.Length; k++)
                        {
                            if (targetCell == checkedCell + AdjacentAndDiagonalCells[k])
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Returns a single-axis unit step toward "to". When |dx| and |dy| tie, the x axis wins. For
    /// example, (0,0) to (3,-2) gives (1,0) and (0,0) to (-1,2) gives (0,1). When from equals to,
    /// the first branch yields (0,-1).
    /// </summary>
    public static Vector2Int GetDirection(Vector2Int from, Vector2Int to)
    {
        var result = new Vector2Int(0, 0);
        if (to.x == from.x)
        {
            if (to.y > from.y)
            {
                result = new Vector2Int(0, 1);
            }
            else
            result = new Vector2Int(0, -1);
        }
        else if (to.y == from.y)
        {
             if (to.x > from.x)
            {
                result = new Vector2Int(1, 0);
            }
            else
               result = new Vector2Int(-1, 0);
        }
        else if (Mathf.Abs(to.x - from.x) >= Mathf.Abs(to.y - from.y))
        {
            if (to.x > from.x)
            {
                result = new Vector2Int(1, 0);
            }
            else
                result = new Vector2Int(-1, 0);
        }
        else
        {
            if (to.y > from.y)
            {
                result = new Vector2Int(0, 1);
            }
            else
            result = new Vector2Int(0, -1);
        }

        return result;
    }
    /// <summary>
    /// Separation tests run in the order left, right, top, bottom, and the first one that holds
    /// wins, so an object that is diagonally off reports left or right. For example, main 1x1 at
    /// (2,2) and toCheck 1x1 at (0,0): 0 + 1 &lt;= 2, so the result is left. Overlapping rectangles
    /// log a warning and return zero.
    /// </summary>
    public static Vector2Int GetDirectionSide(MapObject main, MapObject toCheck)
    {
        if (toCheck.GridPosition.x + toCheck.Size.x <= main.GridPosition.x)
        {
            return BottomLeft_orLEFT;
        }
        else if (toCheck.GridPosition.x >= main.GridPosition.x + main.Size.x)
        {
            return TopRight_orRIGHT;
        }
        else if (toCheck.GridPosition.y + toCheck.Size.y <= main.GridPosition.y)
        {
            return TopLeft_orTOP;
        }
        else if (toCheck.GridPosition.y >= main.GridPosition.y + main.Size.y)
        {
            return BottomRight_orBOTTOM;
        }

        Debug.LogWarning("failed to find which side the other object is");
        return Vector2Int.zero;
    }
    /// <summary>
    /// Point version with the same order as the rectangle version. A point inside main's rectangle
    /// logs a warning and returns zero.
    /// </summary>
    public static Vector2Int GetDirectionSide(MapObject main, Vector2Int toCheck)
    {
        if (toCheck.x < main.GridPosition.x)
        {
            return BottomLeft_orLEFT;
        }
        else if (toCheck.x >= main.GridPosition.x + main.Size.x)
        {
            return TopRight_orRIGHT;
        }
        else if (toCheck.y < main.GridPosition.y)
        {
            return TopLeft_orTOP;
        }
        else if (toCheck.y >= main.GridPosition.y + main.Size.y)
        {
            return BottomRight_orBOTTOM;
        }

        Debug.LogWarning("failed to find which side the other object is");
        return Vector2Int.zero;
    }
    //this comparison might not work for bigger objects!
    public static bool IsAdjacentTo(MapObject caster, MapObject target)
    {
        // Both out values go to one discard variable; only the bool is used.
        Vector2Int _;
        return IsAdjacentTo(caster, target, out _, out _);
    }
    /// <summary>
    /// Lists the caster's cells, then tests every target cell against each of them with
    /// AreAdjacent. Target cells are walked x-outer and y-inner. The first adjacent pair is
    /// returned through the out values. On false both outs are (0,0), which is also a valid cell,
    /// so callers must check the bool.
    /// </summary>
    public static bool IsAdjacentTo(MapObject caster, MapObject target, out Vector2Int adjacentPoint, out Vector2Int myCell)
    {
        adjacentPoint = Vector2Int.zero;
        myCell = Vector2Int.zero;
        List<Vector2Int> calculatedPoints = new List<Vector2Int>();
        for (int i = 0; i < caster.Size.x; i++)
        {
            for (int j = 0; j < caster.Size.y; j++)
            {
                calculatedPoints.Add(new Vector2Int(caster.GridPosition.x +
                i, caster.GridPosition.y + j));
            }
        }

        for (int i = 0; i < target.Size.x; i++)
        {
            for (int j = 0; j < target.Size.y; j++)
            {
                for (int k = 0; k < calculatedPoints.Count; k++)
                {
                    if (AreAdjacent(calculatedPoints[k], target.GridPosition + new Vector2Int(i, j)))
                    {
                        adjacentPoint = target.GridPosition + new Vector2Int(i, j);
                        myCell = calculatedPoints[k];
                        return true;
                    }
                }
            }
        }

        return false; //failed
    }
     /// <summary>
     /// Fills two caller-owned parallel lists, which are appended to and not cleared: index i of
     /// tilesToStandOn is a stand origin and index i of tilesToAttackTo is the cell it can hit the
     /// target from. Candidate origins slide along the four sides of the target so the creature's
     /// rectangle touches that side edge. For a 1x1 creature and target at T, the four passes yield
     /// T + (0,-1), T + (-1,0), T + (0,1) and T + (1,0) in that order. Only origins that pass
     /// CanCreatureStandOnTile with visibility required are kept.
     /// </summary>
     public static void CreateNeighbourCellsForCreatureAroundPoint(MapObject creatureToMove, MapObject targetMapObject, List<Vector2Int> tilesToStandOn, List<Vector2Int> tilesToAttackTo)
    {
        List<Vector2Int> standPositions = new();
        // The start sits one step before the first origin, because each loop iteration advances
        // before testing. For a 2x2 creature and a 1x1 target at (0,0), the start is (-2,-2) and
        // the top pass tests (-1,-2) and then (0,-2).
        var tempStandPos = targetMapObject.GridPosition - new Vector2Int(creatureToMove.Size.x, creatureToMove.Size.y);
        //x axis
        var internalRange = creatureToMove.Size.x + targetMapObject.Size.x - 1;
        for(int i = 0; i < internalRange; i++)
        {
            tempStandPos += Queries.TopRight_orRIGHT;
            if (CanCreatureStandOnTile(creatureToMove, tempStandPos, true))
            {
                standPositions.Add(tempStandPos);
            }
        }
        //y axis
        tempStandPos = targetMapObject.GridPosition - new Vector2Int(creatureToMove.Size.x, creatureToMove.Size.y);
        internalRange = creatureToMove.Size.y + targetMapObject.Size.y - 1;
        for (int i = 0; i < internalRange; i++)
        {
            tempStandPos += Queries.BottomRight_orBOTTOM;
            if (CanCreatureStandOnTile(creatureToMove, tempStandPos, true))
            {
                standPositions.Add(tempStandPos);
            }
        }

        //2.y
        tempStandPos = targetMapObject.GridPosition + new Vector2Int(-creatureToMove.Size.x, targetMapObject.Size.y);
        internalRange = creatureToMove.Size.x + targetMapObject.Size.x - 1;
        for (int i = 0; i < internalRange; i++)
        {
            tempStandPos += Queries.TopRight_orRIGHT;
            if (CanCreatureStandOnTile(creatureToMove, tempStandPos, true))
            {
                standPositions.Add(tempStandPos);
            }
        }
        //2.x
        tempStandPos = targetMapObject.GridPosition + new Vector2Int(targetMapObject.Size.x, -creatureToMove.Size.y);
        internalRange = creatureToMove.Size.y + targetMapObject.Size.y - 1;
        for (int i = 0; i < internalRange; i++)
        {
            tempStandPos += Queries.BottomRight_orBOTTOM;
            if (CanCreatureStandOnTile(creatureToMove, tempStandPos, true))
            {
                standPositions.Add(tempStandPos);
            }
        }

        // For each origin, scans the offsets from -1 to Size on both axes around it, skipping the
        // four diagonal corners. The scan runs n-outer and j-inner and stops at the first cell
        // whose tiles contain the target object. Origins where no such cell is found are dropped
        // from both outputs.
        for (int i = 0; i < standPositions.Count; i++)
        {
            bool attackPointFound = false;
            for (int n = -1; n <= creatureToMove.Size.x && !attackPointFound; n++)
            {
                for (int j = -1; j <= creatureToMove.Size.y; j++)
                {
                    if (n == -1 && j == -1)
                        continue;
                    if (n == creatureToMove.Size.x && j == -1)
                        continue;
                    if (n == -1 && j == creatureToMove.Size.y)
                        continue;
                    if (n == creatureToMove.Size.x && j == creatureToMove.Size.y)
                        continue;

                    var attackPoint = standPositions[i] + new Vector2Int(n, j);
                    if (SingletonMonoBehaviour<Map>.Instance.IsWithinBoardSize(attackPoint.x, attackPoint.y))
                    {
                        bool isTarget = false;
                        var passableTiles = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TilesAt(attackPoint);
                        for (int k = 0; k < passableTiles.Count; k++)
                        {
                            if (passableTiles[k] == targetMapObject)
                            {
                                isTarget = true;
                                break;
                            }
                        }
                        if (isTarget) //if is target && is standable pos
                        {

                            tilesToAttackTo.Add(attackPoint);
                            tilesToStandOn.Add(standPositions[i]);
                            attackPointFound = true;
                            // Leaves the j loop, and attackPointFound stops the n loop, so at most
                            // one pair is recorded per origin.
                            break;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Grows rings outward. Pass k adds the object's rectangle expanded by k to searchedPoints,
    /// which is never cleared. Any orthogonal neighbour of a searched point that is not already
    /// searched or collected, is on the board and is standable for the creature's origin gets
    /// collected. With offsetRadius 1 the result is the non-corner border ring. Larger radii add
    /// outer rings while keeping the earlier ones. A radius of 0 or less returns an empty list. The
    /// List.Contains lookups make each pass quadratic in the number of points.
    /// </summary>
    public static List<Vector2Int> CreatePointsAroundMapObjectCreatureCanStandOn(MapObject creature, MapObject mapObject, bool mustBeVisible = true, int offsetRadius = 1)
    {
        List<Vector2Int> searchedPoints = new List<Vector2Int>();
        List<Vector2Int> resultPoints = new List<Vector2Int>();
        for (int k = 0; k < offsetRadius; k++)
        {
            for (int i = -k; i < mapObject.Size.x + k; i++)
            {
                for (int j = -k; j < mapObject.Size.y + k; j++)
                {
                    searchedPoints.Add(mapObject.GridPosition + new Vector2Int(i, j));
                }
            }
            for (int i = 0; i < searchedPoints.Count; i++)
            {
                for (int j = 0; j < AdjacentCells.Length; j++)
                {
                    var pointToCheck = searchedPoints[i] + AdjacentCells[j];
                    if (searchedPoints.Contains(pointToCheck) || resultPoints.Contains(pointToCheck))
                    {
                        continue;
                    }
                    if (SingletonMonoBehaviour<Map>.Instance.IsWithinBoardSize(pointToCheck.x, pointToCheck.y) && CanCreatureStandOnTile(creature, pointToCheck, mustBeVisible))
                    {
                        resultPoints.Add(pointToCheck);
                    }
                }
            }
        }
        return resultPoints;
    }
    /// <summary>
    /// Every cell of the size-by-size footprint from point must be on the board, must have no path
    /// blocker, and must contain a Floor. When mustBeVisible is set, that Floor must be active in
    /// the hierarchy. The exception list is empty here, so any blocker counts, including a creature
    /// already standing there. A zero size skips both loops and returns true.
    /// </summary>
    public static bool CanStandOnTile(Vector2Int size, Vector2Int point, bool mustBeVisible = true)
    {
        List<MapObject> exceptions = new ();
        for (int i = 0; i < size.x; i++)
        {
            for (int j = 0; j < size.y; j++)
            {
                Vector2Int finalPosition = new(point.x + i, point.y + j);
                if (SingletonMonoBehaviour<Map>.Instance.IsWithinBoardSize(finalPosition.x, finalPosition.y))
                {
                    var tiles = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TilesAt(finalPosition);
                    bool haveGround = false;
                    bool passableTile = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasPathBlockerAt(finalPosition, exceptions);
                    for (int k = 0; k < tiles.Count; k++)
                    {
                        var tile = tiles[k].GetComponent<Floor>();
                        if (tile != null)
                        {
                            if (!mustBeVisible || tile.gameObject.activeInHierarchy)
                            {
                                haveGround = true;
                            }
                        }
                    }

                    if (passableTile || !haveGround)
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
        return true;
    }
    /// <summary>
    /// Same test as CanStandOnTile, using the creature's Size. The creature itself is passed as a
    /// blocker exception, so its own current cells do not block a position that overlaps where it
    /// stands.
    /// </summary>
    public static bool CanCreatureStandOnTile(MapObject creature, Vector2Int point, bool mustBeVisible = true)
    {
        List<MapObject> exceptions = new();
        exceptions.Add(creature);

        for (int i = 0; i < creature.Size.x; i++)
        {
            for (int j = 0; j < creature.Size.y; j++)
            {
                Vector2Int finalPosition = new(point.x + i, point.y + j);
                if (SingletonMonoBehaviour<Map>.Instance.IsWithinBoardSize(finalPosition.x, finalPosition.y))
                {
                    var tiles = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TilesAt(finalPosition);
                    bool haveGround = false;
                    bool passableTile = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasPathBlockerAt(finalPosition, exceptions);
                    for (int k = 0; k < tiles.Count; k++)
                    {
                        var tile = tiles[k].GetComponent<Floor>();
                        if (tile != null)
                        {
                            if (!mustBeVisible || tile.gameObject.activeInHierarchy)
                            {
                                haveGround = true;
                            }
                        }
                    }

                    if (passableTile || !haveGround)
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
        return true;
    }

   

    
    /// <summary>
    /// Requires a non-null query whose CalculatedPath has at least two entries; the creature
    /// argument is not read.
    /// </summary>
    public static bool IsQueryWalkable(AStarSearchQuery query,  Creature creature)
    {
        if (query == null || query.CalculatedPath.Count < 2)
        {
            return false;
        }

        return true;
    }
    /// <summary>
    /// Also requires that the step count, CalculatedPath.Count - 1, is no more than
    /// MaxSquaresToMovePerAction. For example, 4 entries make 3 steps, which passes with a limit of
    /// 3 and fails with a limit of 2.
    /// </summary>
    public static bool IsQueryWalkableWithMaxSquaresLimit(AStarSearchQuery query, Creature creature)
    {
        if (query == null || query.CalculatedPath.Count < 2)
        {
            return false;
        }
        if (query != null && query.CalculatedPath.Count - 1 > creature.PrimaryActions.MaxSquaresToMovePerAction)
        {
            return false;
        }

        return true;
    }




    /// <summary>
    /// Appends the mover to ignoreMapObjects, so a list supplied by the caller keeps growing across
    /// calls. When calculateDynamicBlockers is true, a blocker grid is rebuilt from the map and
    /// pushed into the engine before the search. WalkOverAllies passes the mover's team, which
    /// requires a Creature component. With the flag false, the engine keeps whatever blockers were
    /// last pushed. The search passes only Size.x as the mover's size. Returns null unless a path
    /// is found with more than one entry.
    /// </summary>
    public static AStarSearchQuery FindPathTo(MapObject mapObject, Vector2Int target, PathSearchStyleId searchId, List<Vector2Int> ignorecells = null, List<MapObject> ignoreMapObjects = null, bool calculateDynamicBlockers = true)
    {
        if (ignoreMapObjects == null)
        {
            ignoreMapObjects = new List<MapObject>();
        }
        var myself = mapObject;
        ignoreMapObjects.Add(myself);

        if (calculateDynamicBlockers)
        {
            CreatureTeamId? friendlyTeam = null;
            if (searchId == PathSearchStyleId.WalkOverAllies)
            {
                friendlyTeam = myself.GetComponent<Creature>().Team;
            }
            bool[,] dynamicBlockers = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.GetAllDynamicBlockers(friendlyTeam, ignoreMapObjects);
            SingletonMonoBehaviour<PathfindingEngine>.Instance.UpdateDynamicBlockers(dynamicBlockers);
        }

        AStarSearchQuery searchQuery = SingletonMonoBehaviour<PathfindingEngine>.Instance.Search(mapObject.GridPosition, target, mapObject.Size.x);
        if (searchQuery.PathFound)
        {
            if (searchQuery.CalculatedPath.Count > 1)
            {
                return searchQuery;
            }
        }
        return null;
    }
    /// <summary>
    /// Each candidate cell gets its own FindPathTo with fresh ignore lists, so dynamic blockers are
    /// recomputed for every candidate. Unreachable cells are skipped, and the result is empty when
    /// none are reachable.
    /// </summary>
    public static List<AStarSearchQuery> GetAllPosiblePathsAroundTarget(MapObject mapObject, Vector2Int targetLocation, 
        Vector2Int[] neighbourCells, PathSearchStyleId searchId)
    {
        //find closest spot, in close neighbourhood, then try to walk there.
        List<Vector2Int> calculatedCells = CreatePointsAroundTargetThatICanMove(mapObject, targetLocation, neighbourCells);
        List<AStarSearchQuery> possiblePaths = new();
        
        if (calculatedCells.Count > 0)
        {
            for (int i = 0; i < calculatedCells.Count; i++)
            {
                var temp = FindPathTo(mapObject, calculatedCells[i], searchId, null, null);

                if (temp != null)
                {
                    possiblePaths.Add(temp);
                }
            }
        }
        return possiblePaths;
    }
    /// <summary>
    /// On ties the earliest entry is kept. Returns null for an empty list.
    /// </summary>
    public static AStarSearchQuery GetShortestPath(List<AStarSearchQuery> list)
    {
        //in the list, find one with lower CalculatedPath.Count;
        if (list.Count > 0)
        {
            var smallestPathSearch = list[0];
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].CalculatedPath.Count < smallestPathSearch.CalculatedPath.Count)
                {
                    smallestPathSearch = list[i];
                }
            }
            return smallestPathSearch;
        }
        return null;
    }
    //find shortest path, from all points that are stand able around target, max distance 1
    public static AStarSearchQuery GetShortestPath(MapObject creatureCast, Vector2Int targetLocation, Vector2Int[] neighbourCells, PathSearchStyleId searchId)
    {
        return GetShortestPath(GetAllPosiblePathsAroundTarget(creatureCast, targetLocation, neighbourCells, searchId));
    }
    /// <summary>
    /// neighbourCells are offsets added to target. Each resulting origin is kept if the creature
    /// can stand there with visibility required.
    /// </summary>
    public static List<Vector2Int> CreatePointsAroundTargetThatICanMove(MapObject creatureToMove, Vector2Int target, Vector2Int[] neighbourCells)
    {
        List<Vector2Int> closestPossiblePoints = new List<Vector2Int>();
        for (int i = 0; i < neighbourCells.Length; i++)
        {
            var closeCell = target + neighbourCells[i];

            //if can creature stand there, add
            if (CanCreatureStandOnTile(creatureToMove, closeCell))
            {
                closestPossiblePoints.Add(closeCell);
            }
        }
        return closestPossiblePoints;
    }

    

    /// <summary>
    /// Living, active creatures whose team differs from this object's team. The object must carry a
    /// Creature component.
    /// </summary>
    public static List<Creature> GetAllVisibleEnemies(MapObject creature)
    {
        return GetAllCreaturesWithAlignment(creature.GetComponent<Creature>().Team, TeamAlignmentId.Enemies);
    }
    public static List<Creature> GetAllAllies(MapObject creature)
    {
        return GetAllCreaturesWithAlignment(creature.GetComponent<Creature>().Team, TeamAlignmentId.Friends);
    }

    //this function is important!
    //for example, if player turn start, player is team heroes.
    //this will check, for all enemies, enemies, are there enemies of enemies? Yes, heroes! disregard, is monters
    public static List<Creature> GetAllCreaturesWithAlignment(CreatureTeamId team, TeamAlignmentId alignment)
    {
        List<Creature> enemies = new List<Creature>();
        for (int i = 0; i < SingletonMonoBehaviour<Map>.Instance.MapAreaRef.AllMapObjects.Count; i++)
        {
            var creatureRef = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.AllMapObjects[i].GetComponent<Creature>();
            if (creatureRef == null || !creatureRef.gameObject.activeInHierarchy || creatureRef.GetComponent<Health>().IsDead || !IsAlignment(creatureRef.Team, team, alignment)) continue;

            enemies.Add(creatureRef);
        }
        return enemies;
    }
    /// <summary>
    /// Returns the first living creature among the tiles at the cell. Returns null when the cell is
    /// off the board or no such creature is there.
    /// </summary>
    public static Creature HasCreatureInTargetPosition(Vector2Int position)
    {
        if(SingletonMonoBehaviour<Map>.Instance.IsWithinBoardSize(position))
        {
            var objectInTargetPosition = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TilesAt(position);
            for (int i = 0; i < objectInTargetPosition.Count; i++)
            {
                var creature = objectInTargetPosition[i].GetComponent<Creature>();
                if (creature != null && !creature.GetComponent<Health>().IsDead)
                {
                    return creature;
                }
            }
        }
        return null;
    }

    public enum TeamAlignmentId
    {
        None,
        Enemies,
        Friends,
        Neutral
    }
    ///<summary>You can only pass CreatureTeamId with this function</summary> 
    public static bool IsAlignment(CreatureTeamId teamA, CreatureTeamId teamB, TeamAlignmentId alignment)
    {
        switch (alignment)
        {
            case TeamAlignmentId.Enemies:
                {
                    if (teamA == teamB)
                    {
                        break;
                    }
                    return true;
                }
            case TeamAlignmentId.Friends:
                {
                    if (teamA != teamB)
                    {
                        break;
                    }
                    return true;
                }
            case TeamAlignmentId.Neutral:
                {
                    if ((teamA != default(CreatureTeamId)) && (teamB != default(CreatureTeamId)))
                    {
                        break;
                    }
                    return true;
                }
        }

        return false;
    }
}

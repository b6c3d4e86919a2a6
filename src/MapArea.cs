/*
 * Holds the tile grid of one map area and answers every spatial question about it. Build scans the
 * child MapObjects into per-cell lists and derives floor, static-blocker and floor-object grids
 * from them. Spawn and the insert, remove and move methods keep those lists in step as objects
 * appear and move. Queries for blockers, tiles, line of sight and spawn validity read the lists.
 * Reveal flood-fills a room from starting cells, activates its hidden objects and then refreshes
 * wall skins, floor edges and floor masks, one call after another.
 */
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
using System;
using System.Collections;
using DG.Tweening;
using System.Linq;

public class MapArea : MonoBehaviour
{
    /// <summary>
    /// Per-cell dynamic blockers sent to the pathfinder by ActivatePathfinding. Build allocates it
    /// and leaves every cell false.
    /// </summary>
    public bool[,] DynamicBlocks;
    /// <summary>
    /// True where a cell has no objects, has a static path blocker, or has neither a Floor nor a
    /// Door.
    /// </summary>
    public bool[,] Staticblocks;
    /// <summary>
    /// True where a cell holds a Floor or a Door. A cell with only a door still counts as having
    /// floor.
    /// </summary>
    public bool[,] HasFloor;
    /// <summary>
    /// Marks cells whose floor mask has already been merged into a square group, so GroupMasks
    /// never processes a cell twice.
    /// </summary>
    public bool[,] HasFloorBeenOptimized;

    /// <summary>
    /// The Floor component found on each cell. If a cell has several, the last one in its object
    /// list wins.
    /// </summary>
    public Floor[,] FloorObjects;

    /// <summary>
    /// Objects indexed by every cell they cover. An object of Size (2,1) at (3,4) appears in the
    /// lists of both (3,4) and (4,4).
    /// </summary>
    public List<MapObject>[,] MapObjectsPerTile;

    public List<MapObject> AllMapObjects { get; set; } = new List<MapObject>();
    public List<Wall> AllWalls { get; set; } = new List<Wall>();

    /// <summary>
    /// Shared buffer that GetAllDynamicBlockers clears and refills, so each call overwrites the
    /// array returned by the previous one.
    /// </summary>
    bool[,] TempIsDynamicBlocker;
    /// <summary>
    /// Per-call visited marks for the room flood fill. GatherRoomPoints clears them before each
    /// fill.
    /// </summary>
    bool[,] TempVisitedCellsForRoomDiscovery;
    /// <summary>
    /// Cells that any flood fill has reached. They stay set across reveals until
    /// ResetVisibilityForPoint clears one, and IsVisible reads them.
    /// </summary>
    bool[,] PermanentVisitedCellsForRoomDiscovery;

    public int Width => Map.BoardSize.x;
    public int Height => Map.BoardSize.y;


    /// <summary>
    /// Must run before any query: it allocates every grid at board size, and Width and Height come
    /// from Map.BoardSize. Children are inserted first, because the flag pass below reads the
    /// per-cell lists that insertion fills.
    /// </summary>
    public void Build()
    {
        PermanentVisitedCellsForRoomDiscovery = new bool[Width, Height];
        TempVisitedCellsForRoomDiscovery = new bool[Width, Height];
        MapObjectsPerTile = new List<MapObject>[Width, Height];
        for (int x = 0; x < Width; x++)
        {
            for (int y = 0; y < Height; y++)
            {
                MapObjectsPerTile[x, y] = new List<MapObject>();
            }
        }

        TempIsDynamicBlocker = new bool[Width, Height];

        // Only direct children that have a MapObject component are registered. Deeper descendants
        // and other children are ignored.
        for (int i = 0; i < transform.childCount; i++)
        {
            MapObject o = transform.GetChild(i).GetComponent<MapObject>();
            if (o == null)
            {
                continue;
            }
            InsertMapObject(o);
        }
        DynamicBlocks = new bool[Width, Height];
        Staticblocks = new bool[Width, Height];
        HasFloor = new bool[Width, Height];
        HasFloorBeenOptimized = new bool[Width, Height];

        FloorObjects = new Floor[Width, Height];
        for (int x = 0; x < Width; x++)
        {
            for (int y = 0; y < Height; y++)
            {
                List<MapObject> objectsAtTile = TilesAt(new Vector2Int(x, y));
                // An empty cell cannot be walked, so it is marked as statically blocked and its
                // other flags keep their default false.
                if (objectsAtTile.Count == 0)
                {
                    Staticblocks[x, y] = true;
                    continue;
                }
                bool hasFloor = false;
                bool staticBlocker = false;
                for (int i = 0; i < objectsAtTile.Count; i++)
                {
                    MapObject o = objectsAtTile[i];
                    var floor = o.GetComponent<Floor>();
                    if (floor != null)
                    {
                        FloorObjects[x, y] = floor;
                    }
                    if (o.IsPathBlocker == PathBlockingType.Static)
                    {
                        staticBlocker = true;
                    }
                    if (floor != null || o.GetComponent<Door>() != null)
                    {
                        hasFloor = true;
                    }
                    // Walls are collected as they are met, so a wall covering several cells is
                    // added once per cell it occupies.
                    if (o.GetComponent<Wall>() != null)
                    {
                        AllWalls.Add(o.GetComponent<Wall>());
                    }
                }
                HasFloor[x, y] = hasFloor;
                if (staticBlocker || !hasFloor)
                {
                    Staticblocks[x, y] = true;
                }
            }
        }
    }

    /// <summary>
    /// Tries each cell as the top-left corner of a square group, in x-major order, for x below
    /// Width-1 and y below Height-1. Cells already merged are rejected by IsTileGoodForMask, so
    /// each cell ends up in at most one group.
    /// </summary>
    public void GroupMasks()
    {
        for (int x = 0; x < Map.BoardSize.x - 1; x++)
        {
            for (int y = 0; y < Map.BoardSize.y - 1; y++)
            {
                if (IsTileGoodForMask(x, y))
                {
                    GroupMasks(new Vector2Int(x, y), this);
                }
            }
        }
    }
    /// <summary>
    /// A cell qualifies for mask merging only if it is on the board and not yet merged, and it has
    /// an active Floor object and no door according to WallSkin.HasDoor.
    /// </summary>
    bool IsTileGoodForMask(int x, int y)
    {
        if (!Map.Instance.IsWithinBoardSize(x, y))
        {
            return false;
        }
        if (HasFloorBeenOptimized[x, y])
        {
            return false;
        }
        if (!HasFloor[x, y])
        {
            return false;
        }
        if (FloorObjects[x, y] == null)
        {
            return false;
        }
        if (!FloorObjects[x, y].gameObject.activeSelf)
        {
            return false;
        }
        var skinRef = WallSkin.HasDoor(new Vector2Int(x, y));
        if (skinRef)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Grows a square from mapPoint toward +x and +y until a cell fails IsTileGoodForMask, then
    /// keeps one enlarged mask on the anchor tile and hides the masks of the other covered tiles.
    /// The caller has already checked that mapPoint itself is good.
    /// </summary>
    public void GroupMasks(Vector2Int mapPoint, MapArea areaRef)
    {
        // x is the side length minus one of the square being tested. The first test is therefore
        // 2x2.
        int x = 1;
        while (true)
        {
            bool result = true;
            for (int ax = mapPoint.x; ax <= mapPoint.x + x; ax++)
            {
                for (int ay = mapPoint.y; ay <= mapPoint.y + x; ay++)
                {
                    if (!IsTileGoodForMask(ax, ay))
                    {
                        result = false;
                        break;
                    }
                }
            }

            // Example: if the 3x3 test (x=2) passes and the 4x4 test (x=3) fails, the loop stops
            // with x=3, and the step below reduces it to 2. If the very first 2x2 test fails, x
            // becomes 0 and only the anchor tile is handled.
            if (!result)
            {
                break;
            }
            x++;
        }

        float smallestX = float.MaxValue;
        float biggestX = float.MinValue;
        x -= 1;
        // Measures the horizontal render-space span of the square, because grid cells do not map
        // to render x in a straight line.
        for (int ax = mapPoint.x; ax <= mapPoint.x + x; ax++)
        {
            for (int ay = mapPoint.y; ay <= mapPoint.y + x; ay++)
            {
                var pos = Queries.GetRenderCoordinatesFromGridCell(ax, ay);
                smallestX = Mathf.Min(smallestX, pos.x);
                biggestX = Mathf.Max(biggestX, pos.x);
            }
        }
        // After this, biggestX holds the width of the span, so the lerp below moves the mask right
        // by half that width, which is the square's horizontal centre relative to the anchor.
        biggestX -= smallestX;
        smallestX = 0;


        // The mask scale grows with the side length plus a fixed margin. For a 3x3 group it is
        // 2.2*3+3 = 9.6, and for a single tile it is 2.2+3 = 5.2.
        float multiplicator = 2.2f;
        float scale = 3f;
        for (int ax = mapPoint.x; ax <= mapPoint.x + x; ax++)
        {
            for (int ay = mapPoint.y; ay <= mapPoint.y + x; ay++)
            {
                var floor = areaRef.FloorObjects[ax, ay];
                if (ax == mapPoint.x && ay == mapPoint.y)
                {
                    floor.FloorMask_Center.transform.localScale = new Vector3(multiplicator * (x+1), multiplicator * (x + 1), 1);
                    floor.FloorMask_Center.transform.localScale += new Vector3(scale, scale, 0);
                    // The shift is added to the current localPosition, so running this on a tile a
                    // second time would move it again. HasFloorBeenOptimized keeps that from
                    // happening through GroupMasks.
                    floor.FloorMask_Center.transform.localPosition += new Vector3(Mathf.Lerp(smallestX, biggestX, 0.5f), 0, 0);
                }
                else
                {
                    floor.FloorMask_Center.SetActive(false);
                }

                areaRef.HasFloorBeenOptimized[ax, ay] = true; ;
            }
        }
    }


    /// <summary>
    /// Pushes the current blocker grids to the pathfinding engine. It should run after Build, since
    /// Build is where the arrays are allocated.
    /// </summary>
    public void ActivatePathfinding()
    {
        PathfindingEngine.Instance.UpdateStaticBlockers(Staticblocks);
        PathfindingEngine.Instance.UpdateDynamicBlockers(DynamicBlocks);
    }

    /// <summary>
    /// Refreshes every wall's block visuals and every floor's edges across the whole board, using
    /// the registered object lists for each cell.
    /// </summary>
    public void UpdateWallSkins()
    {
        for (int x = 0; x < Width; x++)
        {
            for (int y = 0; y < Height; y++)
            {
                var mapObjects = TilesAt(new Vector2Int(x, y));
                for (int i = 0; i < mapObjects.Count; i++)
                {
                    Wall wallRef = mapObjects[i].GetComponent<Wall>();
                    if (wallRef != null)
                    {
                        wallRef.ActiveSkinRef.UpdateBlocks(new Vector2Int(x, y));
                    }
                    Floor floorRef = mapObjects[i].GetComponent<Floor>();
                    if (floorRef != null)
                    {
                        floorRef.UpdateFloorEdges(new Vector2Int(x, y));
                    }
                }
            }
        }
    }
    public GameObject Spawn(GameObject mapObject, Vector2Int position)
    {
        return Spawn(mapObject, position.x, position.y);
    }
    /// <summary>
    /// Walls get a skin prefab from Resources, chosen by the current tileset name, and prefabs with
    /// CreatureClothes go through the creature template. Everything else is instantiated directly.
    /// None of these paths adds the object to the per-cell lists; that only happens through
    /// InsertMapObject, or when Build scans the children.
    /// </summary>
    public GameObject Spawn(GameObject mapObject, int x, int y)
    {
        if (mapObject.GetComponent<Wall>() != null)
        {
            var spawnedWallGO = SpawnMapObjectAt(mapObject, x, y);
            string skinPath = "Walls/WallSkin_" + TilesetManager.Instance.CurrentTileset.ToString();
            // When a Creator instance exists, the dummy skin is loaded instead of the tileset
            // skin.
            if (Creator.Instance != null)
            {
                skinPath = "Walls/WallSkin_Dummy";
            }
            var wallSkin = Instantiate(Resources.Load<GameObject>(skinPath), spawnedWallGO.GetComponent<Wall>().SkinRoot);
            spawnedWallGO.GetComponent<Wall>().ActiveSkinRef = wallSkin.GetComponent<WallSkin>();

            return spawnedWallGO;
        }
        else if (mapObject.GetComponent<CreatureClothes>() != null)
        {
            return SpawnCreatureAt(mapObject, x, y);
        }

        return SpawnMapObjectAt(mapObject, x, y);
    }
    /// <summary>
    /// The shared creature template provides the MapObject and the grid placement. The given prefab
    /// is instantiated only as a visual child under SkinVisualsRoot, then clothes are set up and
    /// visuals refreshed, so those steps need that child to exist first.
    /// </summary>
    public GameObject SpawnCreatureAt(GameObject creature, int x, int y)
    {
        var spawned = SpawnMapObjectAt(PrefabLibrary.Instance.CreatureTemplate, x, y);
        Instantiate(creature, spawned.GetComponent<CreaturePresentation>().SkinVisualsRoot.transform);

        spawned.GetComponentInChildren<CreatureClothes>().Setup();
        spawned.name = creature.name;
        spawned.GetComponent<CreaturePresentation>().UpdateVisuals();
        return spawned;
    }
    /// <summary>
    /// Places the prefab at the render position of the cell, parented to this area, and records the
    /// grid cell. The prefab must carry a MapObject component.
    /// </summary>
    public GameObject SpawnMapObjectAt(GameObject prefab, int x, int y)
    {
        Vector3 renderCoord = Queries.GetRenderCoordinatesFromGridCell(x, y);
        var obj = Instantiate(prefab, renderCoord, Quaternion.identity, transform);
        obj.GetComponent<MapObject>().GridPosition = new Vector2Int(x, y);
        return obj;
    }


    /// <summary>
    /// The object is removed while GridPosition still holds the old cell, because RemoveMapObject
    /// finds the cells to clear through GridPosition. Only after that is the object moved and
    /// re-inserted.
    /// </summary>
    public void ChangeMapObjectPosition(MapObject o, Vector2Int newPosition)
    {
        RemoveMapObject(o);
        o.GridPosition = newPosition;
        InsertMapObject(o);
        MapEvents.Instance.RaiseWorldEvent(GameServerObjectEventId.CreatureChangedPosition, new CreatureChangedPositionEventData() { MapObject = o });
    }
    /// <summary>
    /// The object is detached and hidden first and then unregistered. The GameObject itself is not
    /// destroyed.
    /// </summary>
    public void DestroyMapObject(MapObject o)
    {
        o.transform.SetParent(null);
        o.gameObject.SetActive(false);
        RemoveMapObject(o);
    }
    /// <summary>
    /// Removes the object from every cell its Size covers, starting at GridPosition. A cell that
    /// does not contain it only logs an error, and removal goes on for the remaining cells.
    /// </summary>
    public void RemoveMapObject(MapObject o)
    {
        for (int x = 0; x < o.Size.x; x++)
        {
            for (int y = 0; y < o.Size.y; y++)
            {
                Vector2Int gridCell = o.GridPosition + new Vector2Int(x, y);
                if (!MapObjectsPerTile[gridCell.x, gridCell.y].Remove(o))
                {
                    Debug.LogError("should have been already in");
                }
            }
        }

        AllMapObjects.Remove(o);
    }



    /// <summary>
    /// Adds the object to every cell of its footprint. A Size of (2,2) at (5,5) fills (5,5), (5,6),
    /// (6,5) and (6,6). Nothing checks for duplicates, so inserting twice lists the object twice.
    /// </summary>
    public void InsertMapObject(MapObject o)
    {
        for (int x = 0; x < o.Size.x; x++)
        {
            for (int y = 0; y < o.Size.y; y++)
            {
                Vector2Int gridCell = o.GridPosition + new Vector2Int(x, y);
                MapObjectsPerTile[gridCell.x, gridCell.y].Add(o);
            }
        }

        AllMapObjects.Add(o);
    }

    /// <summary>
    /// Any blocking type other than None counts, whether the object is active or not. The position
    /// must be on the board, since TilesAt returns null outside it.
    /// </summary>
    public bool HasPathBlockerAt(Vector2Int position, List<MapObject> ignoreThisMapObject = null)
    {
        var objs = TilesAt(position);
        for (int i = 0; i < objs.Count; i++)
        {
            if (ignoreThisMapObject != null && ignoreThisMapObject.Contains(objs[i]))
            {
                continue;
            }
            if (objs[i].IsPathBlocker != PathBlockingType.None)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Unlike HasPathBlockerAt, this only counts Dynamic blockers that are active in the hierarchy,
    /// so objects not yet revealed do not block.
    /// </summary>
    public bool HasDynamicPathBlockerAt(Vector2Int position, List<MapObject> ignoreThisMapObject = null)
    {
        var objs = TilesAt(position);
        for (int i = 0; i < objs.Count; i++)
        {
            if (ignoreThisMapObject != null && ignoreThisMapObject.Contains(objs[i]))
            {
                continue;
            }
            if (objs[i].gameObject.activeInHierarchy && objs[i].IsPathBlocker == PathBlockingType.Dynamic)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Returns true whenever any Door is on the cell, whatever the door's state.
    /// </summary>
    public bool HasBlockingDoor(Vector2Int position)
    {
        if (TileAt<Door>(position) != null )
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// A cell is valid for spawning only if it has revealed, unblocked floor and none of the listed
    /// occupant types. The checks go through Map.Instance.MapAreaRef rather than through this
    /// instance.
    /// </summary>
    public bool IsCreatureSpawnPositionValid(Vector2Int posToCheck)
    {
        return Map.Instance.MapAreaRef.HasFloorThatIsNotStaticBlockedAndIsExplored(posToCheck) &&
                    Map.Instance.MapAreaRef.TileAt<Door>(posToCheck) == null &&
                    Map.Instance.MapAreaRef.TileAt<MechanicalDoor>(posToCheck) == null &&
                    Map.Instance.MapAreaRef.TileAt<Creature>(posToCheck) == null &&
                    Map.Instance.MapAreaRef.TileAt<ExitTile>(posToCheck) == null &&
                    Map.Instance.MapAreaRef.TileAt<ExitArrowTile>(posToCheck) == null &&
                    Map.Instance.MapAreaRef.TileAt<Bookcase>(posToCheck) == null &&
                    Map.Instance.IsWithinBoardSize(posToCheck);
    }
    /// <summary>
    /// Bounds are checked here first because TilesAt would return null off the board. A Floor that
    /// is inactive, meaning not yet revealed, ends the check with false right away.
    /// </summary>
    public bool HasFloorThatIsNotStaticBlockedAndIsExplored(Vector2Int position)
    {
        if (position.x < 0)
        {
            return false;
        }
        if (position.y < 0)
        {
            return false;
        }
        if (position.x >= Map.Instance.MapAreaRef.Width)
        {
            return false;
        }
        if (position.y >= Map.Instance.MapAreaRef.Height)
        {
            return false;
        }

        var objs = TilesAt(position);


        bool foundFloor = false;
        bool foundStaticBlocker = false;
        for (int i = 0; i < objs.Count; i++)
        {
            if (objs[i].IsPathBlocker == PathBlockingType.Static)
            {
                foundStaticBlocker = true;
            }
            var floor = objs[i].GetComponent<Floor>();
            if (floor != null)
            {
                foundFloor = true;
                if (!floor.gameObject.activeInHierarchy)
                {
                    return false;
                }
            }
        }

        if (!foundFloor)
        {
            return false;
        }
        if (foundStaticBlocker)
        {
            return false;
        }

        return true;
    }




    /// <summary>
    /// Returns the live per-cell list, not a copy, so callers that change it change the index
    /// itself. Positions off the board give null.
    /// </summary>
    public List<MapObject> TilesAt(Vector2Int newPosition)
    {
        if (Map.Instance.IsWithinBoardSize(newPosition))
        {
            return MapObjectsPerTile[newPosition.x, newPosition.y];
        }
        return null;
    }

    /// <summary>
    /// Returns the first component of type T in the cell's list order. With shouldBeVisible,
    /// objects whose own GameObject is inactive are skipped. Off-board positions give null.
    /// </summary>
    public T TileAt<T>(Vector2Int newPosition, bool shouldBeVisible = false) where T : MonoBehaviour
    {
        if (newPosition.x < 0 || newPosition.y < 0)
        {
            return null;
        }
        if (newPosition.x >= Width || newPosition.y >= Height)
        {
            return null;
        }

        var mapObjects = MapObjectsPerTile[newPosition.x, newPosition.y];

        for (int i = 0; i < mapObjects.Count; i++)
        {
            if (shouldBeVisible && !mapObjects[i].gameObject.activeSelf)
            {
                continue;
            }
            T desiredComponent = mapObjects[i].GetComponent<T>();
            if (desiredComponent != null)
            {
                return desiredComponent;
            }
        }
        return null;
    }




    /// <summary>
    /// True as soon as one object on the cell is active itself. It checks activeSelf, not whether
    /// the object is active in the hierarchy.
    /// </summary>
    public bool HasAtLeastOneVisibleTileAt(Vector2Int newPosition)
    {
        if (newPosition.x < 0 || newPosition.y < 0)
        {
            return false;
        }
        if (newPosition.x >= Width || newPosition.y >= Height)
        {
            return false;
        }

        var mapObjects = MapObjectsPerTile[newPosition.x, newPosition.y];

        for (int i = 0; i < mapObjects.Count; i++)
        {
            if (!mapObjects[i].gameObject.activeSelf)
            {
                continue;
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Builds a fresh dynamic-blocker grid on every call, skipping the listed objects and creatures
    /// of ignoreTeam. Active state is not checked. The returned array is the shared buffer, so the
    /// next call overwrites it.
    /// </summary>
    public bool[,] GetAllDynamicBlockers(CreatureTeamId? ignoreTeam, List<MapObject> ignoreObjects)
    {
        Array.Clear(TempIsDynamicBlocker, 0, TempIsDynamicBlocker.Length);

        for (int x = 0; x < Width; x++)
        {
            for (int y = 0; y < Height; y++)
            {
                var mapObjects = MapObjectsPerTile[x, y];
                for (int i = 0; i < mapObjects.Count; i++)
                {
                    var mapObject = mapObjects[i];
                    if (ignoreObjects != null)
                    {
                        if (ignoreObjects.Contains(mapObject))
                        {
                            continue;
                        }
                    }
                    if (ignoreTeam != null)
                    {
                        var creature = mapObject.GetComponent<Creature>();
                        if (creature != null)
                        {
                            if (creature.Team == ignoreTeam)
                            {
                                continue;
                            }
                        }
                    }

                    if (mapObject.IsPathBlocker == PathBlockingType.Dynamic)
                    {
                        TempIsDynamicBlocker[x, y] = true;
                    }
                }
            }
        }

        return TempIsDynamicBlocker;
    }




    /// <summary>
    /// Tests every pair of cells from the two footprints and returns true on the first clear line.
    /// A 2x2 viewer and a 1x1 target mean up to four ray casts.
    /// </summary>
    public bool HasVisionFromTo(MapObject raycaster, MapObject targetObject)
    {
        for (int rayX = 0; rayX < raycaster.Size.x; rayX++)
        {
            for (int rayY = 0; rayY < raycaster.Size.y; rayY++)
            {
                for (int tarX = 0; tarX < targetObject.Size.x; tarX++)
                {
                    for (int tarY = 0; tarY < targetObject.Size.y; tarY++)
                    {
                        if (HasVisionFromTo(raycaster.GridPosition + new Vector2Int(rayX, rayY), targetObject.GridPosition + new Vector2Int(tarX, tarY), out Vector2Int blockVisionTile))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Same as the object overload, but from one cell to each cell the target covers.
    /// </summary>
    public bool HasVisionFromTo(Vector2Int raycaster, MapObject targetObject)
    {
        for (int tarX = 0; tarX < targetObject.Size.x; tarX++)
        {
            for (int tarY = 0; tarY < targetObject.Size.y; tarY++)
            {
                if (HasVisionFromTo(raycaster, targetObject.GridPosition + new Vector2Int(tarX, tarY), out Vector2Int blockVisionTile))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Walks a Bresenham line from start to end and fails at the first cell with a vision blocker.
    /// The start cell is never tested, but the end cell is. On success, blockVisionTile stays equal
    /// to start.
    /// </summary>
    public bool HasVisionFromTo(Vector2Int start, Vector2Int end, out Vector2Int blockVisionTile)
    {
        blockVisionTile = start;

        if (start == end)
        {
            return true;
        }

        Vector2Int _from = start;
        Vector2Int _to = end;

        // For steep lines the axes are swapped, so the loop always steps one cell along the major
        // axis. The coordinates are swapped back when each cell is checked.
        var steep = Mathf.Abs(_to.y - _from.y) > Mathf.Abs(_to.x - _from.x);

        if (steep)
        {
            _from = new Vector2Int(_from.y, _from.x);
            _to = new Vector2Int(_to.y, _to.x);
        }

        var deltaX = Mathf.Abs(_to.x - _from.x);
        var deltaY = Mathf.Abs(_to.y - _from.y);
        var error = 0;
        var deltaError = deltaY;
        int stepX, stepY;
        var y = _from.y;
        var x = _from.x;
        if (_from.y < _to.y)
        {
            stepY = 1;
        }
        else
        {
            stepY = -1;
        }

        if (_from.x < _to.x)
        {
            stepX = 1;
        }
        else
        {
            stepX = -1;
        }

        int lastX = 0;
        int lastY = 0;
        while (x != _to.x)
        {
            x += stepX;
            error += deltaError;
            // The error term adds the minor delta at each step, and once twice the error passes
            // the major delta, the line moves one cell on the minor axis. From (0,0) to (4,2) the
            // cells checked are (1,0), (2,1), (3,1) and (4,2).
            if (2 * error > deltaX)
            {
                y += stepY;
                error -= deltaX;
            }

            if (steep)
            {
                lastX = y;
                lastY = x;
            }
            else
            {
                lastX = x;
                lastY = y;
            }


            if (HasVisionBlockerAt(lastX, lastY))
            {
                blockVisionTile = new Vector2Int(lastX, lastY);
                return false;
            }
        }

        return true;
    }
    /// <summary>
    /// Expects an on-board cell, since TilesAt returns null outside the board.
    /// </summary>
    bool HasVisionBlockerAt(int x, int y)
    {
        var mapObjects = TilesAt(new Vector2Int(x, y));
        for (int i = 0; i < mapObjects.Count; i++)
        {
            if (mapObjects[i].IsVisionBlocker)
            {
                return true;
            }
        }
        return false;
    }

    public void Reveal(List<Vector2Int> startingCells)
    {
        Debug.Log("Reveal");
        StartCoroutine(RevealSlowly(startingCells));
    }
    /// <summary>
    /// Registers itself in ActiveEvents for the whole coroutine and removes itself after the final
    /// event, so the turn system can tell a reveal is running. Creatures are switched on one at a
    /// time, 0.1 seconds apart.
    /// </summary>
    IEnumerator RevealSlowly(List<Vector2Int> startingCells)
    {
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        List<Vector2Int> points = GatherRoomPoints(startingCells);



        var walls = new List<Wall>();
        var floors = new List<Floor>();
        var creatures = new List<Creature>();
        var animations = new List<MapObjectAnimations>();
        var alphaMapObjects = new List<MapObject>();

        for (int pointIndex = 0; pointIndex < points.Count; pointIndex++)
        {
            var mapObjects = TilesAt(points[pointIndex]);
            for (int j = 0; j < mapObjects.Count; j++)
            {
                var mapObject = mapObjects[j];

                // Objects that are already active were revealed earlier and are skipped. This is
                // also what keeps creatures from being collected twice.
                if (mapObject.gameObject.activeInHierarchy)
                {
                    continue;
                }

                var args = new ShouldBeRevealedArgs();
                // Listeners may set args.Reveal to false to keep this object hidden for this
                // reveal.
                mapObject.OnMapObject_RoomIsRevealing?.Invoke(args);

                if (!args.Reveal)
                {
                    continue;
                }

                if (mapObject.HasTag(MapObjectTagId.StayHiddenWhenRoomRevealed))
                {
                    continue;
                }

                if (mapObject.HasTag(MapObjectTagId.DropBounceRevealAnimation))
                {
                    animations.Add(mapObject.GetComponent<MapObjectAnimations>());
                }
                if (mapObject.HasTag(MapObjectTagId.AlphaBlendingRevealAnimation))
                {
                    alphaMapObjects.Add(mapObject);
                }


                var creature = mapObject.GetComponent<Creature>();
                if (creature != null)
                {
                    if (creature.gameObject.activeInHierarchy)//prevent TimeTravels to do bad things
                    {
                        continue;
                    }
                    if (!creatures.Contains(creature))
                    {
                        creatures.Add(creature);
                    }
                }
                else
                {
                    mapObject.gameObject.SetActive(true);
                }

                var wallRef = mapObject.GetComponent<Wall>();
                if (wallRef != null)
                {
                    walls.Add(wallRef);
                }

                var floorRef = mapObject.GetComponent<Floor>();
                if (floorRef != null)
                {
                    floors.Add(floorRef);
                }
            }
        }

        // The skins and edges are refreshed only after every object in the room is active, so
        // neighbouring tiles are already visible when each one decides its shape.
        for (int i = 0; i < walls.Count; i++)
        {
            walls[i].ActiveSkinRef.UpdateBlocks(walls[i].GetComponent<MapObject>().GridPosition);
        }

        for (int i = 0; i < floors.Count; i++)
        {
            floors[i].UpdateFloorEdges(floors[i].GetComponent<MapObject>().GridPosition);
        }


        // Masks are grouped after the floors are active, since IsTileGoodForMask rejects any floor
        // that is not activeSelf.
        GroupMasks();

        for (int i = 0; i < walls.Count; i++)
        {
            walls[i].ActiveSkinRef.DecideForDoubleAndTripleWalls(walls[i].GetComponent<MapObject>().GridPosition);
        }

        for (int i = 0; i < animations.Count; i++)
        {
            animations[i].SpawnFall(true);
        }

        for (int i = 0; i < alphaMapObjects.Count; i++)
        {
            AlphaReveal(alphaMapObjects[i]);
        }

        for (int i = 0; i < creatures.Count; i++)
        {
            creatures[i].RegisterWithTurnSystem();
        }
        // Every active wall on the board is checked for collapsing, not just the walls of this
        // room.
        for (int i = 0; i < AllWalls.Count; i++)
        {
            if (AllWalls[i].gameObject.activeInHierarchy)
            {
                AllWalls[i].ActiveSkinRef.GetComponent<WallSkin>().CollapseIfNeeded(AllWalls[i].GetComponent<MapObject>());
            }
        }

        for (int i = 0; i < creatures.Count; i++)
        {
            creatures[i].gameObject.SetActive(true);
            creatures[i].GetComponent<CreatureAnimations>().SpawnFall();
            yield return new WaitForSeconds(0.1f);
        }

        MapEvents.Instance.RaiseWorldEvent(GameServerObjectEventId.OnRoomRevealed, null);
        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }



    /// <summary>
    /// Includes inactive children. Each sprite is set to fully transparent and then tweened back to
    /// full alpha over 0.6 seconds, keeping its RGB.
    /// </summary>
    void AlphaReveal(MapObject mapObject)
    {
        var sprites = mapObject.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < sprites.Length; i++)
        {
            var c = sprites[i].color;
            c.a = 0;
            sprites[i].color = c;
            c.a = 1;
            sprites[i].DOColor(c, 0.6f).SetEase(Ease.InSine);
        }
    }



    /// <summary>
    /// Flood-fills from each starting cell, sharing one visited set so that overlapping fills add
    /// no cell twice. Cells a previous reveal reached are skipped entirely, so a fully revealed
    /// start gives an empty list.
    /// </summary>
    public List<Vector2Int> GatherRoomPoints(List<Vector2Int> startingCells)
    {
        var foundCells = new List<Vector2Int>();
        Array.Clear(TempVisitedCellsForRoomDiscovery, 0, TempVisitedCellsForRoomDiscovery.Length);
        for (int i = 0; i < startingCells.Count; i++)
        {
            RecursivePoints(startingCells[i], foundCells);
        }
        return foundCells;
    }
    public bool IsVisible(Vector2Int point)
    {
        return PermanentVisitedCellsForRoomDiscovery[point.x, point.y];
    }
    public void ResetVisibilityForPoint(Vector2Int point)
    {
        PermanentVisitedCellsForRoomDiscovery[point.x, point.y] = false;
    }
    /// <summary>
    /// A cell is recorded both in the per-call and in the permanent visited grid. The fill spreads
    /// to all eight neighbours only from cells that hold a Floor, FloorPit or Door and have no
    /// vision blocker. Walls and other blocking cells are still added to the result, but the fill
    /// does not pass through them.
    /// </summary>
    void RecursivePoints(Vector2Int start, List<Vector2Int> foundCells)
    {
        if (TempVisitedCellsForRoomDiscovery[start.x, start.y])
        {
            return;
        }
        if (PermanentVisitedCellsForRoomDiscovery[start.x, start.y])
        {
            return;
        }

        TempVisitedCellsForRoomDiscovery[start.x, start.y] = true;
        PermanentVisitedCellsForRoomDiscovery[start.x, start.y] = true;
        var foundAdjacentsCells = new List<Vector2Int>();
        var mapObjects = TilesAt(start);
        if (mapObjects != null)
        {
            bool isRevealableRoomTyle = false;
            bool hasVisionBlocker = false;
            for (int i = 0; i < mapObjects.Count; i++)
            {
                if (mapObjects[i].GetComponent<Floor>() != null)
                {
                    isRevealableRoomTyle = true;
                }
                if (mapObjects[i].GetComponent<FloorPit>() != null)
                {
                    isRevealableRoomTyle = true;
                }
                if (mapObjects[i].GetComponent<Door>() != null)
                {
                    isRevealableRoomTyle = true;
                }

                if (mapObjects[i].IsVisionBlocker)
                {
                    hasVisionBlocker = true;
                }
            }

            // The fill only spreads from on-board cells, so one that ends up here as a neighbour
            // is on the board. Cells with no floor, pit or door are also recorded, but the fill
            // stops at them.
            if (!foundCells.Contains(start))
            {
                foundCells.Add(start);
            }
            if (!hasVisionBlocker)
            {
                if (isRevealableRoomTyle)
                {
                    for (int i = 0; i < Queries.AdjacentAndDiagonalCells.Length; i++)
                    {
                        Vector2Int dir = start + Queries.AdjacentAndDiagonalCells[i];
                        if (Map.Instance.IsWithinBoardSize(dir.x, dir.y))
                        {
                            if (!foundAdjacentsCells.Contains(dir))
                            {
                                foundAdjacentsCells.Add(dir);
                            }
                        }
                    }
                }
            }
        }

        for (int i = 0; i < foundAdjacentsCells.Count; i++)
        {
            RecursivePoints(foundAdjacentsCells[i], foundCells);
        }
    }
}

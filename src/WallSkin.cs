/*
 * Picks which visual variant of a wall tile is shown, based on which of its four Queries
 * neighbours hold walls or doors on the Map. DecideVariationFromPoint hides every variant,
 * classifies the neighbours into a corner, straight or special piece, activates one random entry
 * and stores the choice in ActiveWallType. DecideForDoubleAndTripleWalls then reads that stored
 * type on this tile and on a neighbour to merge two matching straight walls into one double piece,
 * so every wall's variation must be set before it runs. Skins with NewSkin_Intersection assigned
 * take a parallel NewSkin_ path that uses the children of single roots instead of arrays.
 * CollapseIfNeeded swaps the shown piece for a nested one once nearby tiles become visible.
 */
using System.Linq;
using UnityEngine;

public class WallSkin : MonoBehaviour
{
    /// <summary>
    /// Tags the variant currently shown. Set and OvverideWall write it, and neighbouring tiles read
    /// it through HasSpecificWallType and the double-wall checks.
    /// </summary>
    public enum WallTypeId
    {
        Unknown,
        BottomLeftToTopRight,
        BottomLeftToTopRightSpecialDiagonalBottomRight,
        BottomLeftToTopRight_DoubleWall,
        TopLeftToBottomRight,
        TopLeftToBottomRight_DoubleWall,
        TopLeftToBottomRightSpecialDiagonalTopLeft,

        TopLeftCorner,
        TopRightCorner,
        BottomRightCorner,
        BottomLeftCorner,
        ByOtherWall,

        Intersection
    }

    /// <summary>
    /// These are the variant arrays of the older skin. Each array holds alternative GameObjects for
    /// one piece type, and Set activates one of them at random.
    /// </summary>
    public GameObject[] BottomLeftToTopRight;
    public GameObject[] BottomLeftToTopRightWithFloorNextToItSpecial;
    public GameObject[] BottomLeftToTopRight_DoubleWall;

    public GameObject[] TopLeftToBottomRight;
    public GameObject[] TopLeftToBottomRight_DoubleWall;

    public GameObject[] TopLeftWallWithFloorNextToItSpecial;

    public GameObject[] TopLeftCorner;
    public GameObject[] TopRightCorner;
    public GameObject[] BottomRightCorner;
    public GameObject[] BottomLeftCorner;
    public GameObject[] X;

    public GameObject WallBlockTopLeft;
    public GameObject WallBlockTopRight;
    public GameObject WallBlockBottomRight;
    public GameObject WallBlockBottomLeft;

    // New Skin
    public GameObject NewSkin_BottomLeftToTopRight;
    /// <summary>
    /// Each NewSkin_ root holds its variants as direct children. A non-null NewSkin_Intersection
    /// switches both decision methods to the NewSkin_ path.
    /// </summary>
    public GameObject NewSkin_BottomLeftToTopRight_DoubleWall;
    public GameObject NewSkin_TopLeftToBottomRight;
    public GameObject NewSkin_TopLeftToBottomRight_DoubleWall;
    public GameObject NewSkin_Intersection;

    /// <summary>
    /// This stays Unknown, the first enum member, until Set or OvverideWall runs. Neighbours
    /// compare against it, so it must be current before the double-wall checks run.
    /// </summary>
    public WallTypeId ActiveWallType { get; private set; }

    /// <summary>
    /// Latches to true once CollapseIfNeeded hides a piece, so later calls return at once.
    /// </summary>
    private bool HasBeenCollapsed = false;

    /// <summary>
    /// Marks this tile as absorbed into a neighbour's double wall. It records id and hides the
    /// single straight pieces of both directions, for both the old and new skin. It activates
    /// nothing, because the calling neighbour shows the double piece itself.
    /// </summary>
    public void OvverideWall(WallTypeId id)
    {
        ActiveWallType = id;
        // The older arrays are checked for null and empty. The NewSkin_ roots are only
        // null-checked, and their children are hidden through the GameObject overload.
        if (TopLeftToBottomRight != null && TopLeftToBottomRight.Length > 0)
        {
            DisableAllObjectsOnList(TopLeftToBottomRight);
        }

        if (BottomLeftToTopRight != null && BottomLeftToTopRight.Length > 0)
        {
            DisableAllObjectsOnList(BottomLeftToTopRight);
        }

        if (NewSkin_TopLeftToBottomRight != null)
            DisableAllObjectsOnList(NewSkin_TopLeftToBottomRight);

        if (NewSkin_BottomLeftToTopRight != null)
            DisableAllObjectsOnList(NewSkin_BottomLeftToTopRight);
    }

    /// <summary>
    /// Hides every entry of the array. The entries themselves are not null-checked.
    /// </summary>
    private void DisableAllObjectsOnList(GameObject[] list)
    {
        for (int i = 0; i < list.Length; i++)
        {
            list[i].SetActive(false);
        }
    }

    /// <summary>
    /// Hides each direct child of the root. The root itself and deeper descendants are left
    /// untouched.
    /// </summary>
    private void DisableAllObjectsOnList(GameObject list)
    {
        for (int i = 0; i < list.transform.childCount; i++)
        {
            list.transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Merges this straight wall with a matching straight neighbour. A TopLeftToBottomRight tile
    /// looks at its BottomRight_orBOTTOM neighbour. On a match, the neighbour is switched to the
    /// double type and hidden through OvverideWall, and this tile swaps its single piece for a
    /// random double piece. Corners and the special diagonals are left alone.
    /// </summary>
    public void DecideForDoubleAndTripleWalls(Vector2Int mapPoint)
    {
        if (NewSkin_Intersection != null)
        {
            NewSkin_DecideForDoubleWalls(mapPoint);
        }
        else
        {
            bool isDungeon = Game.Instance != null;

            if (ActiveWallType == WallTypeId.TopLeftToBottomRight)
            {
                Wall wall = Map.Instance.MapAreaRef.TileAt<Wall>(mapPoint + Queries.BottomRight_orBOTTOM, shouldBeVisible: false);
                // Once the neighbour holds a double type, its own later call skips merging. For
                // walls A, B, C in a row, calling A first pairs A with B, B is then skipped, and C
                // only checks its own neighbour, so the pairing depends on call order.
                if (wall != null && wall.ActiveSkinRef.ActiveWallType == WallTypeId.TopLeftToBottomRight)
                {
                    wall.ActiveSkinRef.OvverideWall(WallTypeId.TopLeftToBottomRight_DoubleWall);

                    // The single piece chosen earlier is hidden first, because Set only turns a
                    // piece on.
                    DisableAllObjectsOnList(TopLeftToBottomRight);
                    Set(TopLeftToBottomRight_DoubleWall, WallTypeId.TopLeftToBottomRight_DoubleWall);
                }
            }
            else if (ActiveWallType == WallTypeId.BottomLeftToTopRight)
            {
                // This is the mirror case: a BottomLeftToTopRight tile merges with its
                // BottomLeft_orLEFT neighbour.
                Wall wall = Map.Instance.MapAreaRef.TileAt<Wall>(mapPoint + Queries.BottomLeft_orLEFT, shouldBeVisible: false);
                if (wall != null && wall.ActiveSkinRef.ActiveWallType == WallTypeId.BottomLeftToTopRight)
                {
                    wall.ActiveSkinRef.OvverideWall(WallTypeId.BottomLeftToTopRight_DoubleWall);

                    DisableAllObjectsOnList(BottomLeftToTopRight);
                    Set(BottomLeftToTopRight_DoubleWall, WallTypeId.BottomLeftToTopRight_DoubleWall);
                }
            }
        }
    }

    /// <summary>
    /// Recomputes the shown variant from scratch from the current neighbours.
    /// </summary>
    public void DecideVariationFromPoint(Vector2Int mapPoint)
    {
        if (NewSkin_Intersection != null)
        {
            NewSkin_DecideVariationFromPoint(mapPoint);
        }
        else
        {
            // While a Game instance exists, the neighbour tests pass shouldBeVisible as true.
            // Walls on tiles that are not visible yet then don't shape this one. Outside a Game,
            // every wall counts.
            bool isDungeon = false;
            if (Game.Instance != null)
            {
                isDungeon = true;
            }

            // Every variant is hidden first because Set only turns one entry on. Without this, an
            // earlier variant would stay visible beside the new one.
            DisableAllObjectsOnList(BottomLeftToTopRight_DoubleWall);
            DisableAllObjectsOnList(TopLeftToBottomRight_DoubleWall);
            DisableAllObjectsOnList(BottomLeftToTopRight);
            DisableAllObjectsOnList(BottomLeftToTopRightWithFloorNextToItSpecial);
            DisableAllObjectsOnList(TopLeftToBottomRight);
            DisableAllObjectsOnList(TopLeftWallWithFloorNextToItSpecial);
            DisableAllObjectsOnList(TopLeftCorner);
            DisableAllObjectsOnList(TopRightCorner);
            DisableAllObjectsOnList(BottomRightCorner);
            DisableAllObjectsOnList(BottomLeftCorner);

            bool hasTopLeft = HasWallOrDoor(mapPoint + Queries.TopLeft_orTOP, isDungeon);
            bool hasTopRight = HasWallOrDoor(mapPoint + Queries.TopRight_orRIGHT, isDungeon);
            bool hasBottomRight = HasWallOrDoor(mapPoint + Queries.BottomRight_orBOTTOM, isDungeon);
            bool hasBottomLeft = HasWallOrDoor(mapPoint + Queries.BottomLeft_orLEFT, isDungeon);

            // Order matters here: corner pairs are tested before straight pairs, so three or four
            // neighbours resolve to the first matching corner. For example, neighbours at TopLeft,
            // TopRight and BottomRight match this first test and give TopLeftCorner.
            if (hasTopRight && hasBottomRight)
            {
                Set(TopLeftCorner, WallTypeId.TopLeftCorner);
                return;
            }
            else if (hasBottomLeft && hasBottomRight)
            {
                Set(TopRightCorner, WallTypeId.TopRightCorner);
                return;
            }
            else if (hasTopLeft && hasBottomLeft)
            {
                Set(BottomRightCorner, WallTypeId.BottomRightCorner);
                return;
            }
            else if (hasTopLeft && hasTopRight)
            {
                Set(BottomLeftCorner, WallTypeId.BottomLeftCorner);
                return;
            }
            else if (hasTopLeft && hasBottomRight)
            {
                bool tlRight = HasSpecificWallType(mapPoint + Queries.TopLeft_orTOP, WallTypeId.BottomLeftToTopRight);
                bool tlRightDouble = HasSpecificWallType(mapPoint + Queries.TopLeft_orTOP, WallTypeId.BottomLeftToTopRight_DoubleWall);
                bool nextToItBellow = HasFloor(mapPoint + Queries.TopLeft_orTOP + Queries.BottomLeft_orLEFT, isDungeon);
                bool hasSpecialDiagonalBottomRight = tlRight | tlRightDouble;

                if (hasSpecialDiagonalBottomRight && nextToItBellow)
                {
                    Set(TopLeftWallWithFloorNextToItSpecial, WallTypeId.TopLeftToBottomRightSpecialDiagonalTopLeft);
                }
                else
                {
                    Set(TopLeftToBottomRight, WallTypeId.TopLeftToBottomRight);
                }
                return;
            }
            else if (hasBottomLeft && hasTopRight)
            {
                bool bottomRightLeft = HasSpecificWallType(mapPoint + Queries.TopRight_orRIGHT, WallTypeId.TopLeftToBottomRight);
                bool bottomRightLeftDouble = HasSpecificWallType(mapPoint + Queries.TopRight_orRIGHT, WallTypeId.TopLeftToBottomRight_DoubleWall);
                bool nextToItBellow = HasFloor(mapPoint + Queries.TopRight_orRIGHT + Queries.BottomRight_orBOTTOM, isDungeon);
                bool hasSpecialDiagonalTopLeft = bottomRightLeft | bottomRightLeftDouble;

                if (hasSpecialDiagonalTopLeft && nextToItBellow)
                {
                    Set(BottomLeftToTopRightWithFloorNextToItSpecial, WallTypeId.BottomLeftToTopRightSpecialDiagonalBottomRight);
                }
                else
                {
                    Set(BottomLeftToTopRight, WallTypeId.BottomLeftToTopRight);
                }
                return;
            }
            else if (hasTopLeft || hasBottomRight)
            {
                Set(TopLeftToBottomRight, WallTypeId.TopLeftToBottomRight);
                return;
            }
            else if (hasBottomLeft || hasTopRight)
            {
                Set(BottomLeftToTopRight, WallTypeId.BottomLeftToTopRight);
                return;
            }
            else
            {
                Set(BottomLeftToTopRight, WallTypeId.BottomLeftToTopRight);
                return;
            }
        }
    }

    /// <summary>
    /// Activates the entry at index RNG.Next(0, list.Length) and records id. It hides nothing, so
    /// callers disable the list first. Rerunning the decision can show a different entry of the
    /// same type.
    /// </summary>
    private void Set(GameObject[] list, WallTypeId id)
    {
        int rnd = RNG.Next(0, list.Length);
        bool on = true;
        list[rnd].SetActive(on);
        ActiveWallType = id;
    }

    /// <summary>
    /// Same as the array overload, but picks among the root's direct children.
    /// </summary>
    private void Set(GameObject list, WallTypeId id)
    {
        int rnd = RNG.Next(0, list.transform.childCount);
        bool on = true;
        list.transform.GetChild(rnd).gameObject.SetActive(on);
        ActiveWallType = id;
    }

    /// <summary>
    /// Valid cells run from 0 to BoardSize-1 on each axis. With BoardSize.x of 10, x of 9 is
    /// inside, while 10 and -1 are outside.
    /// </summary>
    public static bool IsOutsideBoard(Vector2Int gridPoint)
    {
        if (gridPoint.x < 0)
            return true;
        if (gridPoint.y < 0)
            return true;
        if (gridPoint.x >= Map.BoardSize.x)
            return true;
        if (gridPoint.y >= Map.BoardSize.y)
            return true;
        return false;
    }

    /// <summary>
    /// The neighbour queries share one order. An off-board point returns false before the Map is
    /// touched, then the optional visibility filter applies, then the tile lookup runs.
    /// </summary>
    public static bool HasFloor(Vector2Int gridPoint, bool shouldBeVisible = false)
    {
        if (IsOutsideBoard(gridPoint))
            return false;

        if (shouldBeVisible == true)
        {
            if (Map.Instance.MapAreaRef.IsVisible(gridPoint) == false)
                return false;
        }

        return Map.Instance.MapAreaRef.TileAt<Floor>(gridPoint) != null;
    }

    public static bool HasWall(Vector2Int gridPoint, bool shouldBeVisible = false)
    {
        if (IsOutsideBoard(gridPoint))
            return false;

        if (shouldBeVisible == true)
        {
            if (Map.Instance.MapAreaRef.IsVisible(gridPoint) == false)
                return false;
        }

        return Map.Instance.MapAreaRef.TileAt<Wall>(gridPoint) != null;
    }

    /// <summary>
    /// Reads the wall's stored ActiveWallType, so the answer reflects whatever that wall last
    /// decided, or Unknown if it has not decided yet.
    /// </summary>
    public static bool HasSpecificWallType(Vector2Int gridPoint, WallTypeId id, bool shouldBeVisible = false)
    {
        if (IsOutsideBoard(gridPoint))
            return false;

        if (shouldBeVisible == true)
        {
            if (Map.Instance.MapAreaRef.IsVisible(gridPoint) == false)
                return false;
        }

        Wall wall = Map.Instance.MapAreaRef.TileAt<Wall>(gridPoint);
        return wall != null && wall.ActiveSkinRef.ActiveWallType == id;
    }

    /// <summary>
    /// Counts Door tiles but not MechanicalDoor, unlike HasDoor.
    /// </summary>
    public static bool HasWallOrDoor(Vector2Int gridPoint, bool shouldBeVisible = false)
    {
        if (IsOutsideBoard(gridPoint))
            return false;

        if (shouldBeVisible == true)
        {
            if (Map.Instance.MapAreaRef.IsVisible(gridPoint) == false)
                return false;
        }

        return Map.Instance.MapAreaRef.TileAt<Wall>(gridPoint) != null
            || Map.Instance.MapAreaRef.TileAt<Door>(gridPoint) != null;
    }

    /// <summary>
    /// Accepts either a Door or a MechanicalDoor on the tile.
    /// </summary>
    public static bool HasDoor(Vector2Int gridPoint, bool shouldBeVisible = false)
    {
        if (IsOutsideBoard(gridPoint))
            return false;

        if (shouldBeVisible == true)
        {
            if (Map.Instance.MapAreaRef.IsVisible(gridPoint) == false)
                return false;
        }

        if (Map.Instance.MapAreaRef.TileAt<Door>(gridPoint) != null
             || Map.Instance.MapAreaRef.TileAt<MechanicalDoor>(gridPoint) != null )

            return true;
        return false;
    }

    /// <summary>
    /// Re-runs only the variation decision for this point; double walls are not merged again here.
    /// </summary>
    public void UpdateBlocks(Vector2Int mapPoint)
    {
        DecideVariationFromPoint(mapPoint);
    }

    /// <summary>
    /// Includes hidden ones too, so make sure to disable all/destroy first if you wish to remove.
    /// </summary>
    private GameObject[] GetAllSubChildren(GameObject g)
    {
        // Collects only the direct children, one level deep, as an array snapshot.
        var list = new System.Collections.Generic.List<GameObject>();
        for (int i = 0; i < g.transform.childCount; i++)
        {
            list.Add(g.transform.GetChild(i).gameObject);
        }
        return list.ToArray();
    }

    /// <summary>
    /// This is the NewSkin_ version of the double-wall merge. It uses the same neighbour offsets
    /// and type rules, but works on the children of the NewSkin_ roots.
    /// </summary>
    public void NewSkin_DecideForDoubleWalls(Vector2Int mapPoint)
    {
        bool isDungeon = Game.Instance != null;

        // The array named bottomLeftToTopRight holds the children of NewSkin_TopLeftToBottomRight,
        // and topLeftToBottomRight holds those of NewSkin_BottomLeftToTopRight. Each branch below
        // therefore hides the children of the root matching its own direction.
        var bottomLeftToTopRight = this.GetAllSubChildren(this.NewSkin_TopLeftToBottomRight);
        var topLeftToBottomRight = this.GetAllSubChildren(this.NewSkin_BottomLeftToTopRight);
        var topLeftToBottomRight_DoubleWall = this.GetAllSubChildren(this.NewSkin_TopLeftToBottomRight_DoubleWall);
        var bottomLeftToTopRight_DoubleWall = this.GetAllSubChildren(this.NewSkin_BottomLeftToTopRight_DoubleWall);

        if (ActiveWallType == WallTypeId.TopLeftToBottomRight)
        {
            Wall wall = Map.Instance.MapAreaRef.TileAt<Wall>(mapPoint + Queries.BottomRight_orBOTTOM, shouldBeVisible: false);
            if (wall != null && wall.ActiveSkinRef.ActiveWallType == WallTypeId.TopLeftToBottomRight)
            {
                wall.ActiveSkinRef.OvverideWall(WallTypeId.TopLeftToBottomRight_DoubleWall);

                DisableAllObjectsOnList(bottomLeftToTopRight);
                Set(topLeftToBottomRight_DoubleWall, WallTypeId.TopLeftToBottomRight_DoubleWall);
            }
        }
        else if (ActiveWallType == WallTypeId.BottomLeftToTopRight)
        {
            Wall wall = Map.Instance.MapAreaRef.TileAt<Wall>(mapPoint + Queries.BottomLeft_orLEFT, shouldBeVisible: false);
            if (wall != null && wall.ActiveSkinRef.ActiveWallType == WallTypeId.BottomLeftToTopRight)
            {
                wall.ActiveSkinRef.OvverideWall(WallTypeId.BottomLeftToTopRight_DoubleWall);

                DisableAllObjectsOnList(topLeftToBottomRight);
                Set(bottomLeftToTopRight_DoubleWall, WallTypeId.BottomLeftToTopRight_DoubleWall);
            }
        }
    }

    /// <summary>
    /// The NewSkin_ decision uses the same neighbour tests in the same order. Every corner case,
    /// and the case with no neighbours, shows an Intersection child, and there is no special
    /// diagonal variant.
    /// </summary>
    public void NewSkin_DecideVariationFromPoint(Vector2Int mapPoint)
    {
        bool isDungeon = false;
        if (Game.Instance != null)
        {
            isDungeon = true;
        }

        DisableAllObjectsOnList(NewSkin_BottomLeftToTopRight_DoubleWall);
        DisableAllObjectsOnList(NewSkin_TopLeftToBottomRight_DoubleWall);
        DisableAllObjectsOnList(NewSkin_BottomLeftToTopRight);
        DisableAllObjectsOnList(NewSkin_TopLeftToBottomRight);
        DisableAllObjectsOnList(NewSkin_Intersection);

        bool hasTopLeft = HasWallOrDoor(mapPoint + Queries.TopLeft_orTOP, isDungeon);
        bool hasTopRight = HasWallOrDoor(mapPoint + Queries.TopRight_orRIGHT, isDungeon);
        bool hasBottomRight = HasWallOrDoor(mapPoint + Queries.BottomRight_orBOTTOM, isDungeon);
        bool hasBottomLeft = HasWallOrDoor(mapPoint + Queries.BottomLeft_orLEFT, isDungeon);

        // Example: neighbours only at TopLeft and BottomRight skip all four corner tests and show
        // a NewSkin_TopLeftToBottomRight child.
        if (hasTopRight && hasBottomRight)
        {
            Set(NewSkin_Intersection, WallTypeId.Intersection);
            return;
        }
        else if (hasBottomLeft && hasBottomRight)
        {
            Set(NewSkin_Intersection, WallTypeId.Intersection);
            return;
        }
        else if (hasTopLeft && hasBottomLeft)
        {
            Set(NewSkin_Intersection, WallTypeId.Intersection);
            return;
        }
        else if (hasTopLeft && hasTopRight)
        {
            Set(NewSkin_Intersection, WallTypeId.Intersection);
            return;
        }
        else if (hasTopLeft && hasBottomRight)
        {
            Set(NewSkin_TopLeftToBottomRight, WallTypeId.TopLeftToBottomRight);
            return;
        }
        else if (hasBottomLeft && hasTopRight)
        {
            Set(NewSkin_BottomLeftToTopRight, WallTypeId.BottomLeftToTopRight);
            return;
        }
        else if (hasTopLeft || hasBottomRight)
        {
            Set(NewSkin_TopLeftToBottomRight, WallTypeId.TopLeftToBottomRight);
            return;
        }
        else if (hasBottomLeft || hasTopRight)
        {
            Set(NewSkin_BottomLeftToTopRight, WallTypeId.BottomLeftToTopRight);
            return;
        }
        else
        {
            Set(NewSkin_Intersection, WallTypeId.Intersection);
            return;
        }
    }

    /// <summary>
    /// Returns true when any direct child is active in the hierarchy. It is false if the root or
    /// one of its parents is inactive.
    /// </summary>
    private bool HasVisibleFromGroup(GameObject root)
    {
        for (int i = 0; i < root.transform.childCount; i++)
        {
            var child = root.transform.GetChild(i).gameObject;
            if (child.activeInHierarchy == true)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Swaps the shown NewSkin_ piece for the child nested under it once any checked cell near
    /// root's grid position holds a visible tile. Groups are tested in a fixed order, and only the
    /// first group with an active child is used. The cells checked depend on that group's
    /// direction, and double walls check two cells.
    /// </summary>
    public void CollapseIfNeeded(MapObject root)
    {
        if (HasBeenCollapsed == true)
            return;

        if (NewSkin_BottomLeftToTopRight == null)
            return;

        // A skin whose first variant has no nested child has nothing to collapse into, so the
        // method returns. This line needs NewSkin_BottomLeftToTopRight to have at least one child.
        if (NewSkin_BottomLeftToTopRight.transform.GetChild(0).childCount == 0)
            return;

        var toCheck = new System.Collections.Generic.List<Vector2Int>();
        GameObject source = null;

        // A BottomLeftToTopRight piece checks its TopLeft neighbour. An Intersection piece checks
        // the cell one TopLeft step and one TopRight step away.
        if (HasVisibleFromGroup(NewSkin_BottomLeftToTopRight) == true)
        {
            toCheck.Add(root.GridPosition + Queries.TopLeft_orTOP);
            source = NewSkin_BottomLeftToTopRight;
        }
        else if (HasVisibleFromGroup(NewSkin_Intersection) == true)
        {
            toCheck.Add(root.GridPosition + Queries.TopLeft_orTOP + Queries.TopRight_orRIGHT);
            source = NewSkin_Intersection;
        }
        else if (HasVisibleFromGroup(NewSkin_BottomLeftToTopRight_DoubleWall) == true)
        {
            toCheck.Add(root.GridPosition + Queries.TopLeft_orTOP);
            toCheck.Add(root.GridPosition + Queries.TopLeft_orTOP + Queries.BottomLeft_orLEFT);
            source = NewSkin_BottomLeftToTopRight_DoubleWall;
        }
        else if (HasVisibleFromGroup(NewSkin_TopLeftToBottomRight) == true)
        {
            toCheck.Add(root.GridPosition + Queries.TopRight_orRIGHT);
            source = NewSkin_TopLeftToBottomRight;
        }
        else if (HasVisibleFromGroup(NewSkin_TopLeftToBottomRight_DoubleWall) == true)
        {
            toCheck.Add(root.GridPosition + Queries.TopRight_orRIGHT);
            toCheck.Add(root.GridPosition + Queries.TopRight_orRIGHT + Queries.BottomRight_orBOTTOM);
            source = NewSkin_TopLeftToBottomRight_DoubleWall;
        }

        // If no group had an active child, toCheck stays empty and the loop body never runs. The
        // flag then stays false, so a later call can try again.
        for (int i = 0; i < toCheck.Count; i++)
        {
            if (Map.Instance.MapAreaRef.HasAtLeastOneVisibleTileAt(toCheck[i]) == true)
            {
                for (int j = 0; j < source.transform.childCount; j++)
                {
                    var child = source.transform.GetChild(j).gameObject;

                    // Only active children are swapped: each one's SpriteRenderer is turned off
                    // and its first child is enabled. Each active variant therefore needs a
                    // SpriteRenderer and at least one child.
                    if (child.activeInHierarchy == true)
                    {
                        child.GetComponent<SpriteRenderer>().enabled = false;
                        child.transform.GetChild(0).gameObject.SetActive(true);
                        HasBeenCollapsed = true;
                    }
                }
            }
        }
    }
}

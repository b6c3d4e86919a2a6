/*
 * Shows one movement preview for a creature: a pulsing X on the destination cell, plus dots or
 * arrows on each cell the path passes through. The cell overload refreshes the pathfinder's
 * dynamic blockers and runs an A* search, then hands any path it finds to the query overload. That
 * overload trims the path to the creature's per-action move limit and to the farthest cell it can
 * stand on, then places the markers. Markers are existing children of DotsMarkRoot and
 * ArrowMarkRoot that get moved and toggled, never created. CellPath and QueryUsed keep the last
 * request for IsVisibleFor and outside readers.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class WalkPath : SingletonMonoBehaviour<WalkPath>
{
    public enum PathIndicatorType
    {
        Dots,
        Arrows
    }

    public GameObject XMark;

    public GameObject DotsMarkRoot;

    public GameObject ArrowMarkRoot;

    public Vector2Int CellPath;

    public Vector2Int XMarkCellPosition;

    public float XScaleAnimationAmount = 1.9f;

    public float XScaleAnimationLength = 1f;

    public PathIndicatorType PathIndicator;

    public bool IsSupported => true;

    public AStarSearchQuery QueryUsed { get; private set; }

    private void Start()
    {
        // Loops forever (-1 loops) between the current scale and XScaleAnimationAmount on x and y,
        // each leg taking XScaleAnimationLength seconds.
        XMark.transform.DOScale(new Vector3(XScaleAnimationAmount, XScaleAnimationAmount, 1f), XScaleAnimationLength).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
    }

    /// <summary>
    /// Compares against CellPath, the cell that was asked for, not XMarkCellPosition, where the X
    /// landed after trimming.
    /// </summary>
    public bool IsVisibleFor(Vector2Int cell)
    {
        if (XMark.activeSelf && CellPath == cell)
        {
            return true;
        }

        return false;
    }

    public void ShowFor(Vector2Int cell, MapObject mapObject)
    {
        // The mover and everything on the target cell go into the ignore list passed to the
        // blocker query.
        List<MapObject> ignoreList = new List<MapObject> { mapObject };
        List<MapObject> tilesAtCell = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TilesAt(cell);
        ignoreList.AddRange(tilesAtCell);
        // The team passed here is always Heroes, whatever team the mover is on.
        CreatureTeamId? team = CreatureTeamId.Heroes;
        SingletonMonoBehaviour<PathfindingEngine>.Instance.UpdateDynamicBlockers(SingletonMonoBehaviour<Map>.Instance.MapAreaRef.GetAllDynamicBlockers(team, ignoreList));
        // The footprint passed to the search is the x of the object's Size.
        AStarSearchQuery query = SingletonMonoBehaviour<PathfindingEngine>.Instance.Search(mapObject.GridPosition, cell, mapObject.Size.x);
        // With no path, neither Hide nor the other overload runs, so markers from an earlier call
        // stay as they were.
        if (query.PathFound)
        {
            ShowFor(query, cell, mapObject);
        }
    }

    public void ShowFor(AStarSearchQuery query, Vector2Int cell, MapObject mapObject)
    {
        Creature creature = mapObject.GetComponent<Creature>();
        // Clears markers from a previous, possibly longer, path before any are placed.
        Hide();
        CellPath = cell;
        QueryUsed = query;
        // An index here counts steps from the start. A path of 8 cells has lastIndex 7; with
        // MaxSquaresToMovePerAction 5, the search below starts at index 5.
        int lastIndex = QueryUsed.CalculatedPath.Count - 1;
        if (lastIndex > creature.PrimaryActions.MaxSquaresToMovePerAction)
        {
            lastIndex = creature.PrimaryActions.MaxSquaresToMovePerAction;
        }

        bool foundStandableTile = false;
        // Walks back from the farthest allowed step and never tests index 0, the start cell.
        // Example: if cell 5 is not standable but cell 4 is, ClampToDistance(4) runs. If none of
        // cells 1..lastIndex is standable, only the Hide above takes effect.
        for (int index = lastIndex; index > 0; index--)
        {
            if (Queries.CanCreatureStandOnTile(mapObject, QueryUsed.CalculatedPath[index], true))
            {
                foundStandableTile = true;
                QueryUsed.ClampToDistance(index);
                break;
            }
        }

        if (foundStandableTile)
        {
            XMark.SetActive(value: true);
            // Reads the path's last cell after the clamp, so the X sits at the trimmed
            // destination.
            XMark.transform.localPosition = Queries.GetRenderCoordinatesFromGridCell(QueryUsed.CalculatedPath[QueryUsed.CalculatedPath.Count - 1]);
            XMarkCellPosition = QueryUsed.CalculatedPath[QueryUsed.CalculatedPath.Count - 1];
            switch (PathIndicator)
            {
                case PathIndicatorType.Dots:
                    SetupDots(QueryUsed);
                    break;
                case PathIndicatorType.Arrows:
                    SetupArrows(QueryUsed);
                    break;
            }
        }
    }

    private void SetupArrows(AStarSearchQuery query)
    {
        // These are child indices inside each arrow object, so each arrow object's children must
        // follow this order.
        int rightArrow = 0;
        int leftArrow = 1;
        int upArrow = 2;
        int downArrow = 3;
        // Places one arrow per step, on the cell the step leaves. The final cell gets the X
        // instead, so ArrowMarkRoot needs at least Count-1 children.
        for (int i = 0; i < query.CalculatedPath.Count - 1; i++)
        {
            Transform child = ArrowMarkRoot.transform.GetChild(i);
            Vector2Int current = query.CalculatedPath[i];
            Vector2Int next = query.CalculatedPath[i + 1];
            int arrowIndex;
            // Growing y counts as up. Any step that is not purely right, left or up, including a
            // diagonal one, gets the down arrow.
            if (next.x > current.x && next.y == current.y)
            {
                arrowIndex = rightArrow;
            }
            else if (next.x < current.x && next.y == current.y)
            {
                arrowIndex = leftArrow;
            }
            else if (next.x == current.x && next.y > current.y)
            {
                arrowIndex = upArrow;
            }
            else
            {
                arrowIndex = downArrow;
            }

            ActivateArrowByIndex(child, arrowIndex);
            child.localPosition = Queries.GetRenderCoordinatesFromGridCell(current);
            child.gameObject.SetActive(value: true);
        }
    }

    /// <summary>
    /// Turns every child off first, so at most one arrow shows; a null index leaves them all off.
    /// </summary>
    private void ActivateArrowByIndex(Transform root, int? index)
    {
        for (int i = 0; i < root.childCount; i++)
        {
            root.GetChild(i).gameObject.SetActive(value: false);
        }

        if (index.HasValue)
        {
            root.GetChild(index.Value).gameObject.SetActive(value: true);
        }
    }

    private void SetupDots(AStarSearchQuery query)
    {
        // Puts one dot on every path cell except the last, which holds the X; DotsMarkRoot needs
        // at least Count-1 children.
        for (int i = 0; i < query.CalculatedPath.Count - 1; i++)
        {
            DotsMarkRoot.transform.GetChild(i).localPosition = Queries.GetRenderCoordinatesFromGridCell(query.CalculatedPath[i]);
            DotsMarkRoot.transform.GetChild(i).gameObject.SetActive(value: true);
        }
    }

    public void Hide()
    {
        XMark.SetActive(value: false);
        for (int i = 0; i < DotsMarkRoot.transform.childCount; i++)
        {
            DotsMarkRoot.transform.GetChild(i).gameObject.SetActive(value: false);
        }

        for (int j = 0; j < ArrowMarkRoot.transform.childCount; j++)
        {
            ArrowMarkRoot.transform.GetChild(j).gameObject.SetActive(value: false);
        }
    }
}

/*
 * Outlines the area a creature can reach in one action, using edge pieces drawn from a fixed pool
 * of prefab instances. Each frame, Update decides whether the outline belongs on screen. If so, it
 * takes the creature under the cursor or else the active turn character, and recomputes on the
 * first such frame or when that creature changes. The computation collects explored, non-blocked
 * floor cells in a square around the creature and refreshes the pathfinder's dynamic blockers. It
 * keeps the cells whose A* path ends on them within MaxSquaresToMovePerAction steps. ShowPath then
 * places one piece per missing neighbour of each kept cell, so only the outer border is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class WalkablePathManager : SingletonMonoBehaviour<WalkablePathManager>
{
    public GameObject Prefab;

    /// <summary>
    /// Filled once in Awake with MaxWalkableTiles inactive instances and never grown, so no more
    /// edge pieces than that can show at once.
    /// </summary>
    private List<GameObject> Pool = new List<GameObject>();

    public int MaxWalkableTiles = 100;

    public GameObject ArrowToMakeActionFrom;

    [NonSerialized]
    public Vector2Int ArrowCell;

    private Creature LastCreatureSearched;

    /// <summary>
    /// Zero forces a recompute on the next showable frame; a compute raises it, and only a frame
    /// where ShouldShowPath fails resets it.
    /// </summary>
    private int UpdateCounter;

    /// <summary>
    /// The result of the last computation, with the creature's own cell first.
    /// </summary>
    private List<Vector2Int> AllowedVisiblePoints = new List<Vector2Int>();

    protected override void Awake()
    {
        base.Awake();
        // The pool is sized here, so changing MaxWalkableTiles after Awake changes nothing.
        for (int i = 0; i < MaxWalkableTiles; i++)
        {
            GameObject newDeckCard = CreateMapObjectAt(Prefab);
            newDeckCard.SetActive(false);
            Pool.Add(newDeckCard);
        }
    }

    /// <summary>
    /// Does not turn off pool entries it leaves unused, so callers run HidePath first, as Update
    /// does.
    /// </summary>
    public void ShowPath(List<Vector2Int> points)
    {
        int count = 0;
        for (int i = 0; i < points.Count; i++)
        {
            Vector2Int point = points[i];
            Vector2Int below = new Vector2Int(point.x, point.y - 1);
            Vector2Int right = new Vector2Int(point.x + 1, point.y);
            Vector2Int above = new Vector2Int(point.x, point.y + 1);
            Vector2Int left = new Vector2Int(point.x - 1, point.y);
            // List.Contains scans the whole list, so the cost grows with the square of the number
            // of points.
            bool hasBelow = points.Contains(below);
            bool hasRight = points.Contains(right);
            bool hasAbove = points.Contains(above);
            bool hasLeft = points.Contains(left);
            // A cell whose four neighbours are all in the set is interior and draws no edge.
            if (hasBelow && hasRight && hasAbove && hasLeft)
            {
                continue;
            }

            // Each missing side takes the next pool object with only its matching child on: 0
            // below, 1 right, 2 above, 3 left. Example: a cell missing only its upper neighbour
            // uses one piece with child 2; an isolated cell uses four pieces.
            if (!hasBelow)
            {
                if (!Pool[count].activeSelf)
                {
                    Pool[count].SetActive(value: true);
                }

                Pool[count].transform.localPosition = Queries.GetRenderCoordinatesFromGridCell(point);
                Pool[count].transform.GetChild(0).gameObject.SetActive(value: true);
                Pool[count].transform.GetChild(1).gameObject.SetActive(value: false);
                Pool[count].transform.GetChild(2).gameObject.SetActive(value: false);
                Pool[count].transform.GetChild(3).gameObject.SetActive(value: false);
                count++;
                if (count >= Pool.Count)
                {
                    // This break leaves the for loop, so once the pool runs out the remaining
                    // points draw nothing.
                    break;
                }
            }

            if (!hasRight)
            {
                if (!Pool[count].activeSelf)
                {
                    Pool[count].SetActive(value: true);
                }

                Pool[count].transform.localPosition = Queries.GetRenderCoordinatesFromGridCell(point);
                Pool[count].transform.GetChild(0).gameObject.SetActive(value: false);
                Pool[count].transform.GetChild(1).gameObject.SetActive(value: true);
                Pool[count].transform.GetChild(2).gameObject.SetActive(value: false);
                Pool[count].transform.GetChild(3).gameObject.SetActive(value: false);
                count++;
                if (count >= Pool.Count)
                {
                    break;
                }
            }

            if (!hasAbove)
            {
                if (!Pool[count].activeSelf)
                {
                    Pool[count].SetActive(value: true);
                }

                Pool[count].transform.localPosition = Queries.GetRenderCoordinatesFromGridCell(point);
                Pool[count].transform.GetChild(0).gameObject.SetActive(value: false);
                Pool[count].transform.GetChild(1).gameObject.SetActive(value: false);
                Pool[count].transform.GetChild(2).gameObject.SetActive(value: true);
                Pool[count].transform.GetChild(3).gameObject.SetActive(value: false);
                count++;
                if (count >= Pool.Count)
                {
                    break;
                }
            }

            if (!hasLeft)
            {
                if (!Pool[count].activeSelf)
                {
                    Pool[count].SetActive(value: true);
                }

                Pool[count].transform.localPosition = Queries.GetRenderCoordinatesFromGridCell(point);
                Pool[count].transform.GetChild(0).gameObject.SetActive(value: false);
                Pool[count].transform.GetChild(1).gameObject.SetActive(value: false);
                Pool[count].transform.GetChild(2).gameObject.SetActive(value: false);
                Pool[count].transform.GetChild(3).gameObject.SetActive(value: true);
                count++;
                if (count >= Pool.Count)
                {
                    break;
                }
            }
        }
    }

    public void HidePath()
    {
        for (int i = 0; i < Pool.Count; i++)
        {
            // Only touches active objects, skipping SetActive calls on pieces already off.
            if (Pool[i].activeSelf)
            {
                Pool[i].SetActive(value: false);
            }
        }
    }

    private void CalculateWalkableAreaForCharacter(Creature c)
    {
        LastCreatureSearched = c;
        MapObject mapObject = c.GetComponent<MapObject>();
        List<Vector2Int> visiblePoints = new List<Vector2Int>();
        // Candidates are a square of side 2×MaxSquaresToMovePerAction+1 around the creature; the
        // searches below decide which are actually reachable.
        CreateListOfPointsThatCreatureHasVisionOf(mapObject.GridPosition, c.PrimaryActions.MaxSquaresToMovePerAction, visiblePoints);
        List<MapObject> ignoreList = new List<MapObject> { mapObject };
        // Heroes pass their own team to the blocker query; other teams pass null.
        CreatureTeamId? ignoredTeam = null;
        if (c.Team == CreatureTeamId.Heroes)
        {
            ignoredTeam = CreatureTeamId.Heroes;
        }

        SingletonMonoBehaviour<PathfindingEngine>.Instance.UpdateDynamicBlockers(SingletonMonoBehaviour<Map>.Instance.MapAreaRef.GetAllDynamicBlockers(ignoredTeam, ignoreList));
        List<Vector2Int> walkablePoints = new List<Vector2Int>();
        // The start cell is always counted walkable, and the loop below skips searching it.
        walkablePoints.Add(c.GetComponent<MapObject>().GridPosition);
        for (int i = 0; i < visiblePoints.Count; i++)
        {
            if (visiblePoints[i] == mapObject.GridPosition)
            {
                continue;
            }

            AStarSearchQuery query = SingletonMonoBehaviour<PathfindingEngine>.Instance.Search(mapObject.GridPosition, visiblePoints[i], mapObject.Size.x);
            // Keeps a cell only if a path exists, the path ends on that cell (a search that stops
            // short is rejected) and its step count, Count-1, is within the limit. Example: with a
            // limit of 4, a 6-cell path has 5 steps and is rejected.
            if (query.PathFound && query.CalculatedPath[query.CalculatedPath.Count - 1] == visiblePoints[i] && query.CalculatedPath.Count - 1 <= c.PrimaryActions.MaxSquaresToMovePerAction)
            {
                walkablePoints.Add(visiblePoints[i]);
            }
        }

        // The shared list is replaced only after every candidate has been checked.
        AllowedVisiblePoints.Clear();
        AllowedVisiblePoints.AddRange(walkablePoints);
    }

    /// <summary>
    /// Appends to visionPoints without clearing it. Example: center (1,1) with distance 2 spans x
    /// and y from -1 to 3; the negative row and column drop out, leaving 16 of 25 cells before the
    /// floor test.
    /// </summary>
    public static void CreateListOfPointsThatCreatureHasVisionOf(Vector2Int centerPosition, int distance, List<Vector2Int> visionPoints)
    {
        for (int i = -distance; i <= distance; i++)
        {
            for (int j = -distance; j <= distance; j++)
            {
                Vector2Int cell = new Vector2Int(centerPosition.x + i, centerPosition.y + j);
                if (cell.x < 0 || cell.y < 0 || cell.x >= SingletonMonoBehaviour<Map>.Instance.MapAreaRef.Width || cell.y >= SingletonMonoBehaviour<Map>.Instance.MapAreaRef.Height || !SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasFloorThatIsNotStaticBlockedAndIsExplored(cell))
                {
                    continue;
                }

                visionPoints.Add(cell);
            }
        }
    }

    private bool ShouldShowPath()
    {
        if (SkullOfFate.Instance.HeroTrappedInsideSkull != null)
        {
            return false;
        }

        if (CharacterTurnSystem.Instance.State == CharacterTurnSystem.TurnBasedStateId.EnterCombat)
        {
            return false;
        }

        if (CharacterTurnSystem.Instance.State == CharacterTurnSystem.TurnBasedStateId.ExitCombat)
        {
            return false;
        }

        if (CharacterTurnSystem.Instance.ActiveEvents.Count > 0)
        {
            return false;
        }

        if (CharacterTurnSystem.Instance.WaitingEvents.Count > 0)
        {
            return false;
        }

        // This null check has to come before the HasActionsLeft read below, which dereferences
        // ActiveTurnCharacter.
        if (CharacterTurnSystem.Instance.ActiveTurnCharacter == null)
        {
            return false;
        }

        if (!CharacterTurnSystem.Instance.ActiveTurnCharacter.PrimaryActions.HasActionsLeft)
        {
            return false;
        }

        if (CharacterTurnSystem.Instance.ActiveTurnCharacter != null && CharacterTurnSystem.Instance.ActiveTurnCharacter.Team == CreatureTeamId.Monsters)
        {
            return false;
        }

        return true;
    }

    private void Update()
    {
        if (GameBoot.Instance.IsVideoBuild)
        {
            HidePath();
            return;
        }

        if (Game.Instance.State == Game.GameStateId.Playing)
        {
            if (ShouldShowPath())
            {
                Creature creature = CharacterTurnSystem.Instance.ActiveTurnCharacter;
                // Hovering any creature shows that creature's area instead of the active
                // character's.
                if (PlayerInput.Instance.CreatureUnderCursor)
                {
                    creature = PlayerInput.Instance.CreatureUnderCursor;
                }

                // Otherwise the outline from the last computation stays up unchanged until a frame
                // where ShouldShowPath fails, which resets UpdateCounter.
                if (UpdateCounter == 0 || creature != LastCreatureSearched)
                {
                    HidePath();
                    CalculateWalkableAreaForCharacter(creature);
                    ShowPath(AllowedVisiblePoints);
                    UpdateCounter++;
                }
            }
            else
            {
                HidePath();
                UpdateCounter = 0;
            }
        }
        else
        {
            HidePath();
        }
    }

    private GameObject CreateMapObjectAt(GameObject prefab)
    {
        // Pieces are parented under this object, so the localPosition set in ShowPath is relative
        // to it.
        GameObject gameObject = UnityEngine.Object.Instantiate(prefab);
        gameObject.transform.SetParent(base.transform);
        return gameObject;
    }
}

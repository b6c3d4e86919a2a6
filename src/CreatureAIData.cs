/*
 * Builds and caches, per creature, the combat target lists that AI code reads when choosing an
 * action. The Update_ methods do not call one another, so the caller must run them in dependency
 * order: enemies and allies first, then the adjacent/non-adjacent split, then walk paths to
 * non-adjacent enemies, then the line-up search that reads both earlier results; the ranged search
 * needs only the targetable-enemy list. Each method clears its own output lists before refilling
 * them, so a list keeps its last contents until its own update runs again.
 * HasAtLeastOneEnemyToAttack only reads these cached lists and never triggers an update.
 */
using Pathfinding;
using System.Collections.Generic;
using UnityEngine;

public class CreatureAIData : MonoBehaviour
{
    /// <summary>
    /// NonSerialized keeps these runtime lists out of Unity serialization, so they start empty on
    /// each load and are filled only by the Update_ methods.
    /// </summary>
    [System.NonSerialized] public List<Creature> AllEnemiesInCombat = new List<Creature>();
    [System.NonSerialized] public List<Creature> AllAlliesInCombat = new List<Creature>();

    [System.NonSerialized] public List<Creature> AllEnemiesInCombatNOTAdjacent = new List<Creature>();
    /// <summary>
    /// Each entry holds exactly one cell in ActionCellPerPath (the enemy-side cell) and one in
    /// ActionCellMyPosition (this creature's cell), both reported by the adjacency check.
    /// </summary>
    [System.NonSerialized] public List<AIActionData> AllEnemiesInCombatAdjacent = new List<AIActionData>();

    /// <summary>
    /// An enemy lands in at most one of these two lists; the limited list wins whenever at least
    /// one path fits within a single action's movement.
    /// </summary>
    [System.NonSerialized] public List<AIActionData> DefendersICanWalkNextToThemWithMovementLimit = new List<AIActionData>();
    [System.NonSerialized] public List<AIActionData> DefendersICanWalkNextToThemWithNoMovementLimit = new List<AIActionData>();

    [System.NonSerialized] public List<Creature> AllEnemiesCanBeTargeted = new List<Creature>();
    [System.NonSerialized] public List<Creature> AllAlliesCanBeTargeted = new List<Creature>();

    [System.NonSerialized] public List<AIActionData> EnemiesInLineInSequence = new List<AIActionData>();
    [System.NonSerialized] public List<AIRangedActionData> RangedTargetsWithLineOfSight = new List<AIRangedActionData>();

    /// <summary>
    /// Answers from cached lists only, so stale results are returned if the Update_ methods were
    /// not run for the current turn state. Returns false when the creature has no default weapon.
    /// </summary>
    public bool HasAtLeastOneEnemyToAttack()
    {
        Creature creature = GetComponent<Creature>();

        PowerSlot weapon = creature.GetDefaultWeapon();

        if (weapon != null)
        {
            // A weapon carrying either ranged power component is treated as ranged, and only
            // RangedTargetsWithLineOfSight decides the answer; adjacency and walk lists are not
            // consulted in this branch.
            if (weapon.PowerPrefabInstance.GetComponent<WeaponRangedPower>() != null || weapon.PowerPrefabInstance.GetComponent<ExplosiveRangedPower>() != null)
            {
                if (RangedTargetsWithLineOfSight.Count > 0)
                {
                    return true;
                }
            }
            else
            {
                // Melee counts an enemy already adjacent, or one reachable within this action's
                // movement; enemies only reachable beyond the limit do not count.
                if (AllEnemiesInCombatAdjacent.Count > 0)
                {
                    return true;
                }

                if (DefendersICanWalkNextToThemWithMovementLimit.Count > 0)
                {
                    return true;
                }
            }
        }

        return false;
    }
    public void Update_AllEnemiesInCombat()
    {
        Creature creature = GetComponent<Creature>();
        // Clearing both lists first stops repeated calls from piling up duplicates.
        AllEnemiesInCombat.Clear();
        AllEnemiesCanBeTargeted.Clear();


        AllEnemiesInCombat.AddRange(SingletonMonoBehaviour<CharacterTurnSystem>.Instance.GetAllEnemies(creature));
        for (int i = 0; i < AllEnemiesInCombat.Count; i++)
        {
            // AllEnemiesInCombat keeps every enemy, including ones that cannot be targeted; this
            // second list is the filtered subset used by the ranged search.
            if (AllEnemiesInCombat[i].CanBeTargetedDirectly())
            {
                AllEnemiesCanBeTargeted.Add(AllEnemiesInCombat[i]);
            }
        }
    }
    public void Update_AllAlliesInCombat()
    {
        Creature creature = GetComponent<Creature>();
        AllAlliesInCombat.Clear();
        AllAlliesCanBeTargeted.Clear();

        AllAlliesInCombat.AddRange(SingletonMonoBehaviour<CharacterTurnSystem>.Instance.GetAllAllies(creature));
        for (int i = 0; i < AllAlliesInCombat.Count; i++)
        {
            if (AllAlliesInCombat[i].CanBeTargetedDirectly())
            {
                AllAlliesCanBeTargeted.Add(AllAlliesInCombat[i]);
            }
        }
    }

    /// <summary>
    /// Reads AllEnemiesInCombat, so Update_AllEnemiesInCombat must run first. Enemies that cannot
    /// be targeted directly go into neither output list.
    /// </summary>
    public void Update_AllEnemiesInCombatAdjacentState()
    {
        Creature creature = GetComponent<Creature>();

        AllEnemiesInCombatNOTAdjacent.Clear();
        AllEnemiesInCombatAdjacent.Clear();

        for (int i = 0; i < AllEnemiesInCombat.Count; i++)
        {
            if (AllEnemiesInCombat[i].CanBeTargetedDirectly())
            {
                Vector2Int enemyPosition;
                Vector2Int myPosition;
                             
                // The out parameters give the touching cells of the enemy and of this creature,
                // which become the attack and stand positions of the entry.
                if (Queries.IsAdjacentTo(creature.AsMapObject, AllEnemiesInCombat[i].AsMapObject, out enemyPosition, out myPosition))
                {
                    AIActionData aIActionData = new AIActionData()
                    {
                        Enemy = AllEnemiesInCombat[i],

                    };
                    aIActionData.ActionCellPerPath.Add(enemyPosition);
                    aIActionData.ActionCellMyPosition.Add(myPosition);

                    AllEnemiesInCombatAdjacent.Add(aIActionData);
                }
                else
                {
                    AllEnemiesInCombatNOTAdjacent.Add(AllEnemiesInCombat[i]);
                }
            }
        }
    }

    public void Update_AllNonAdjacentEnemiesICanWalkToThem()
    {
        Creature creature = GetComponent<Creature>();

        // Path length is later compared against this per-action movement budget to decide which
        // list a reachable enemy joins.
        int maxSquaresToMovePerAction = creature.PrimaryActions.MaxSquaresToMovePerAction;
        DefendersICanWalkNextToThemWithMovementLimit.Clear();
        DefendersICanWalkNextToThemWithNoMovementLimit.Clear();

        List<MapObject> filters = new List<MapObject>();
        filters.Add(creature.AsMapObject);

        // Refreshes the pathfinder's dynamic blockers, with this creature in the filter list,
        // before any path search below runs.
        SingletonMonoBehaviour<PathfindingEngine>.Instance.UpdateDynamicBlockers(SingletonMonoBehaviour<Map>.Instance.MapAreaRef.GetAllDynamicBlockers(null, filters));

        for (int i = 0; i < AllEnemiesInCombatNOTAdjacent.Count; i++)
        {
            if (AllEnemiesInCombatNOTAdjacent[i].CanBeTargetedDirectly())
            {
                List<Vector2Int> points = new List<Vector2Int>();
                List<Vector2Int> pointsOnMyArea = new List<Vector2Int>();
                // Fills two parallel lists: points are destination cells around the enemy and
                // pointsOnMyArea the matching action cells, both indexed by j below, so they must
                // stay the same length.
                Queries.CreateNeighbourCellsForCreatureAroundPoint(creature.AsMapObject, AllEnemiesInCombatNOTAdjacent[i].AsMapObject, points, pointsOnMyArea);

                if (points.Count > 0)
                {
                    AIActionData aIActionDataWalk = new AIActionData()
                    {
                        Enemy = AllEnemiesInCombatNOTAdjacent[i],
                    };
                    AIActionData aIActionDataWalkNoLimit = new AIActionData()
                    {
                        Enemy = AllEnemiesInCombatNOTAdjacent[i],
                    };

                    for (int j = 0; j < points.Count; j++)
                    {
                        // Each candidate cell gets its own search, so an entry can hold several
                        // alternative paths to the same enemy.
                        AStarSearchQuery search = Queries.FindPathTo(creature.AsMapObject, points[j], PathSearchStyleId.NoWalkingOverAllies);                   

                        // CalculatedPath counts cells including the start, so Count - 1 is the
                        // number of moves; a path of one cell would mean no movement and is
                        // dropped. Example: a 5-cell path is 4 moves, so with a budget of 4 it
                        // goes to the limited entry and with a budget of 3 to the no-limit entry.
                        if (search != null && search.CalculatedPath.Count >= 2)
                        {
                            if ((search.CalculatedPath.Count - 1) > maxSquaresToMovePerAction)
                            {
                                aIActionDataWalkNoLimit.AllAvailablePaths.Add(search);
                                aIActionDataWalkNoLimit.ActionCellPerPath.Add(pointsOnMyArea[j]);
                            }
                            else
                            {
                                aIActionDataWalk.AllAvailablePaths.Add(search);
                                aIActionDataWalk.ActionCellPerPath.Add(pointsOnMyArea[j]);
                            }
                        }
                    }

                    // The no-limit entry is kept only when no path fits the budget, so each enemy
                    // appears in one list at most.
                    if (aIActionDataWalk.AllAvailablePaths.Count > 0)
                    {
                        DefendersICanWalkNextToThemWithMovementLimit.Add(aIActionDataWalk);
                    }
                    else if (aIActionDataWalkNoLimit.AllAvailablePaths.Count > 0)
                    {
                        DefendersICanWalkNextToThemWithNoMovementLimit.Add(aIActionDataWalkNoLimit);
                    }

                }
            }
        }
    }

    /// <summary>
    /// Collects enemies that form a contiguous line of at least two occupied cells, either from an
    /// adjacent enemy outward or from a reachable attack cell, reading AllEnemiesInCombatAdjacent,
    /// DefendersICanWalkNextToThemWithMovementLimit and AllEnemiesInCombat.
    /// </summary>
    public void Update_EnemiesInLineInSequence()
    {
        EnemiesInLineInSequence.Clear();
        Creature creature = GetComponent<Creature>();

        List<MapObject> filters = new List<MapObject>();
        filters.Add(creature.AsMapObject);

        SingletonMonoBehaviour<PathfindingEngine>.Instance.UpdateDynamicBlockers(SingletonMonoBehaviour<Map>.Instance.MapAreaRef.GetAllDynamicBlockers(null, filters));

        for (int i = 0; i < AllEnemiesInCombatAdjacent.Count; i++)
        {
            // Direction from this creature toward the adjacent enemy; the scan walks from the
            // creature's grid position along it.
            Vector2Int direction = Queries.GetDirectionSide(creature.AsMapObject, AllEnemiesInCombatAdjacent[i].Enemy.AsMapObject);
            int numberInLine = 0;
            Vector2Int checkPos = creature.AsMapObject.GridPosition + direction;
            // Counts consecutive cells covered by any enemy footprint, stopping at the first empty
            // cell, the board edge, or a cell that is not explored, unblocked floor. Example:
            // enemies covering the first and second cells and nothing on the third gives
            // numberInLine = 2, so the entry is kept. Cells are counted, not creatures, so one
            // large enemy spanning two cells in line also reaches 2.
            while (true)
            {
                bool found = false;
                for (int j = 0; j < AllEnemiesInCombat.Count; j++)
                {
                    if (Queries.IsCellWithinArea(checkPos, AllEnemiesInCombat[j].AsMapObject.X, AllEnemiesInCombat[j].AsMapObject.Y, AllEnemiesInCombat[j].AsMapObject.Size.x, AllEnemiesInCombat[j].AsMapObject.Size.y))
                    {
                        found = true;
                        numberInLine++;
                        break;
                    }
                }

                if (!found)
                {
                    break;
                }

                checkPos += direction;
                if (!(SingletonMonoBehaviour<Map>.Instance.IsWithinBoardSize(checkPos.x, checkPos.y) && SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasFloorThatIsNotStaticBlockedAndIsExplored(checkPos)))
                {
                    break;
                }
            }

            AIActionData aIActionDataWalk = new AIActionData()
            {
                Enemy = AllEnemiesInCombatAdjacent[i].Enemy,
            };

            // The stored action cell is the first cell in the scanned direction, next to the
            // creature's grid position.
            aIActionDataWalk.ActionCellPerPath.Add(creature.AsMapObject.GridPosition + direction);
            if (numberInLine > 1)
            {
                EnemiesInLineInSequence.Add(aIActionDataWalk);
            }
        }

        for (int i = 0; i < DefendersICanWalkNextToThemWithMovementLimit.Count; i++)
        {
            AIActionData aIActionDataFront = new AIActionData()
            {
                Enemy = DefendersICanWalkNextToThemWithMovementLimit[i].Enemy,
            };
            AIActionData aIActionDataBack = new AIActionData()
            {
                Enemy = DefendersICanWalkNextToThemWithMovementLimit[i].Enemy,
            };
            for (int k = 0; k < DefendersICanWalkNextToThemWithMovementLimit[i].AllAvailablePaths.Count; k++)
            {
                int numberInLineFront = 0;
                int numberInLineBack = 0;
                // Direction runs from the end of the walk path to its action cell, so the scan
                // continues straight past where the creature would stop.
                Vector2Int direction = Queries.GetDirection(DefendersICanWalkNextToThemWithMovementLimit[i].AllAvailablePaths[k].LastCell, DefendersICanWalkNextToThemWithMovementLimit[i].ActionCellPerPath[k]);
                // The front scan starts on the action cell itself and uses the same stop rules as
                // the adjacent scan above.
                Vector2Int checkPos = DefendersICanWalkNextToThemWithMovementLimit[i].ActionCellPerPath[k];
                while (true)
                {
                    bool found = false;
                    for (int j = 0; j < AllEnemiesInCombat.Count; j++)
                    {
                        if (Queries.IsCellWithinArea(checkPos, AllEnemiesInCombat[j].AsMapObject.X, AllEnemiesInCombat[j].AsMapObject.Y, AllEnemiesInCombat[j].AsMapObject.Size.x, AllEnemiesInCombat[j].AsMapObject.Size.y))
                        {
                            found = true;
                            numberInLineFront++;
                            break;
                        }
                    }

                    if (!found)
                    {
                        break;
                    }

                    checkPos += direction;
                    if (!(SingletonMonoBehaviour<Map>.Instance.IsWithinBoardSize(checkPos.x, checkPos.y) && SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasFloorThatIsNotStaticBlockedAndIsExplored(checkPos)))
                    {
                        break;
                    }
                }
                // A path is kept only if at least two consecutive enemy-covered cells lie ahead of
                // it; paths and action cells are added in pairs to keep their indexes aligned.
                if (numberInLineFront > 1)
                {
                    aIActionDataFront.AllAvailablePaths.Add(DefendersICanWalkNextToThemWithMovementLimit[i].AllAvailablePaths[k]);
                    aIActionDataFront.ActionCellPerPath.Add(DefendersICanWalkNextToThemWithMovementLimit[i].ActionCellPerPath[k]);
                }

                //backline
                checkPos = DefendersICanWalkNextToThemWithMovementLimit[i].ActionCellPerPath[k];

                while (true)
                {
                    for (int j = 0; j < AllEnemiesInCombat.Count; j++)
                    {
                        if (AllEnemiesInCombat[j].AsMapObject.GridPosition == checkPos)
                        {
                            numberInLineBack++;
                        }
                    }

                    checkPos += direction;
                    if (!(SingletonMonoBehaviour<Map>.Instance.IsWithinBoardSize(checkPos.x, checkPos.y) && SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasFloorThatIsNotStaticBlockedAndIsExplored(checkPos)))
                    {
                        break;
                    }
                }
                
                if (numberInLineBack > 1)
                {
                    aIActionDataBack.AllAvailablePaths.Add(DefendersICanWalkNextToThemWithMovementLimit[i].AllAvailablePaths[k]);
                    aIActionDataBack.ActionCellPerPath.Add(DefendersICanWalkNextToThemWithMovementLimit[i].ActionCellPerPath[k]);
                }
            }

            // An enemy is added only if at least one of its walk paths produced a qualifying line.
            if (aIActionDataFront.ActionCellPerPath.Count > 0)
            {
                EnemiesInLineInSequence.Add(aIActionDataFront);
            }
        }
    }

    /// <summary>
    /// Reads AllEnemiesCanBeTargeted, so Update_AllEnemiesInCombat must run first. A creature
    /// without a ranged attack ends with an empty list.
    /// </summary>
    public void Update_RangedEnemiesWithLineOfSight()
    {
        RangedTargetsWithLineOfSight.Clear();
        Creature creature = GetComponent<Creature>();
        if (creature.HasRangedAttack())
        {
            List<MapObject> filters = new List<MapObject>();
            filters.Add(creature.AsMapObject);

            SingletonMonoBehaviour<PathfindingEngine>.Instance.UpdateDynamicBlockers(SingletonMonoBehaviour<Map>.Instance.MapAreaRef.GetAllDynamicBlockers(null, filters));

            int maxSquaresToMovePerAction = GetComponent<Creature>().PrimaryActions.MaxSquaresToMovePerAction;
            List<Vector2Int> pointsThatIHaveVisionOf = new List<Vector2Int>();
            // Candidate cells around the creature's position, bounded by its per-action movement,
            // that serve as possible shooting spots.
            WalkablePathManager.CreateListOfPointsThatCreatureHasVisionOf(creature.AsMapObject.GridPosition, maxSquaresToMovePerAction, pointsThatIHaveVisionOf);
            for (int i = 0; i < AllEnemiesCanBeTargeted.Count; i++)
            {             
                AIRangedActionData aIRangedActionData = null;
                // With vision from where it stands, the entry gets no paths at all, which marks
                // the enemy as shootable without moving.
                if (SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasVisionFromTo(creature.AsMapObject, AllEnemiesCanBeTargeted[i].AsMapObject))
                {
                    aIRangedActionData = new AIRangedActionData()
                    {
                        Enemy = AllEnemiesCanBeTargeted[i],
                    };
                }
                else
                {
                    for (int j = 0; j < pointsThatIHaveVisionOf.Count; j++)
                    {
                        // Cells inside the creature's current footprint are skipped, since
                        // standing there is already covered by the direct vision check.
                        if (!Queries.IsCellWithinArea(pointsThatIHaveVisionOf[j], creature.AsMapObject.GridPosition.x, creature.AsMapObject.GridPosition.y, creature.AsMapObject.Size.x, creature.AsMapObject.Size.y))
                        {
                            bool found = false;
                            // Vision is tested from every cell the creature's footprint would
                            // cover if its origin moved to the candidate, so a multi-cell creature
                            // qualifies if any of its cells can see.
                            for (int x = 0; x < creature.AsMapObject.Size.x; x++)
                            {
                                for (int y = 0; y < creature.AsMapObject.Size.y; y++)
                                {
                                    if (SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasVisionFromTo(pointsThatIHaveVisionOf[j] + new Vector2Int(x, y), AllEnemiesCanBeTargeted[i].AsMapObject))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                            }

                            if (found)
                            {
                                AStarSearchQuery search = SingletonMonoBehaviour<PathfindingEngine>.Instance.Search(creature.AsMapObject.GridPosition, pointsThatIHaveVisionOf[j], creature.AsMapObject.Size.x);
                                // A spot counts only if the path exists, ends exactly on the
                                // candidate rather than somewhere near it, and needs no more moves
                                // than the budget. Example: a 4-cell path is 3 moves and passes
                                // with a budget of 3.
                                if (search.PathFound && search.CalculatedPath[search.CalculatedPath.Count - 1] == pointsThatIHaveVisionOf[j]
                                   && (search.CalculatedPath.Count - 1) <= maxSquaresToMovePerAction)
                                {
                                    // The entry is created lazily, so enemies with no reachable
                                    // vantage cell are never added.
                                    if(aIRangedActionData == null)
                                    {
                                        aIRangedActionData = new AIRangedActionData()
                                        {
                                            Enemy = AllEnemiesCanBeTargeted[i],
                                        };                                   
                                    }
                                    aIRangedActionData.AllAvailablePaths.Add(search);                              
                                }
                            }
                        }
                    }
                }

                if (aIRangedActionData != null)
                {
                    RangedTargetsWithLineOfSight.Add(aIRangedActionData);
                }
            }
        }
    }
}

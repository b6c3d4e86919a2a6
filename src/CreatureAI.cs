/*
 * Runs one AI-controlled creature's turn on a combat grid. Cached targeting lists in
 * CreatureAIData are refreshed, then the creature tries to use a power; if no power can be used it
 * tries to move toward an enemy, and if both fail its primary actions are zeroed.
 * DecideActionForPower turns a power's AI usage type and the creature's clothing strategy into a
 * PowerCastData holding the target cell, an optional cast-from cell and a path.
 * TryUsePowerWithCastingData checks that data with VerifyCaRun before announcing and using the
 * power. Movement runs fresh PathfindingEngine searches after resetting dynamic blockers, so the
 * refresh methods must run before TryUsePower or TryMoveTowardsClosestEnemy.
 */
using Pathfinding;
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Component that drives one creature. Targeting lists are read through AIDataRef, but
/// DecideActionForPower looks up CreatureAIData with GetComponent on this object, so both see the
/// same data only when AIDataRef references that component.
/// </summary>
public class CreatureAI : MonoBehaviour
{

    #region references

    /// <summary>
    /// Used for the creature's grid position, PrimaryActions, its GridMovement component and the
    /// CreatureClothes lookup; several methods instead call GetComponent&lt;Creature&gt;() on this
    /// object.
    /// </summary>
    public  Creature  CreatureRef;
    /// <summary>
    /// Holds the lists that the Prepare methods rebuild and that the power and movement decisions
    /// read.
    /// </summary>
    public CreatureAIData AIDataRef;

    #endregion

    #region functions


    #region ai functionalities

    /// <summary>
    /// Virtual entry point for a full AI turn: refresh, then power, then movement, then give up.
    /// </summary>
    public virtual void Play()
    {
        // Must come first, because the power and movement methods below only read the cached lists
        // and never rebuild them.
        PrepareDataForStandAloneAction();
        Debug.Log(name + " ACTIVATED AI ->" + name);



        // A null slot makes TryUsePower choose at random among the creature's own non-passive
        // attack-group powers; true marks any use as a player action.
        if (!TryUsePower(null, true, null))
        {
            if (!TryMoveTowardsClosestEnemy(true))
            {
                Debug.Log(name + " AI - > Can't perform any further actions");


                    // Reached only when neither a power nor a move was carried out, so the
                    // creature's remaining primary actions are cleared.
                    CreatureRef.PrimaryActions.SetToZero();
            }
            
        }
    }

    /// <summary>
    /// Rebuilds every targeting list from the whole combat. Allies and enemies are refreshed first,
    /// and the adjacency, walkable, in-line and line-of-sight updates run after them in a fixed
    /// order.
    /// </summary>
    public void PrepareDataForStandAloneAction()
    {
        
        AIDataRef.Update_AllAlliesInCombat();
        AIDataRef.Update_AllEnemiesInCombat();

        AIDataRef.Update_AllEnemiesInCombatAdjacentState();

        AIDataRef.Update_AllNonAdjacentEnemiesICanWalkToThem();

        AIDataRef.Update_EnemiesInLineInSequence();

        AIDataRef.Update_RangedEnemiesWithLineOfSight();

    }

    /// <summary>
    /// Narrows the AI data to a single enemy. Ally lists, enemy lists and the ranged list are
    /// emptied, only the given enemy is added back, and the derived updates are rerun.
    /// Update_AllAlliesInCombat and Update_AllEnemiesInCombat are not called, since they would
    /// repopulate the lists from the whole combat. Ally lists therefore stay empty afterwards.
    /// </summary>
    public void PrepareDataForStandAloneAction_AgainstSpecificEnemy(Creature enemy)
    {
        AIDataRef.AllAlliesInCombat.Clear();
        AIDataRef.AllAlliesCanBeTargeted.Clear();


        AIDataRef.AllEnemiesInCombat.Clear();
        AIDataRef.AllEnemiesCanBeTargeted.Clear();


        AIDataRef.RangedTargetsWithLineOfSight.Clear();

        // Added whether or not it can be targeted directly, so the derived updates and movement
        // still consider it.
        AIDataRef.AllEnemiesInCombat.Add(enemy);


        // enemy cannot be targeted with a direct attack? if yes no need to add to list
        if (enemy.CanBeTargetedDirectly())
        {
            AIDataRef.AllEnemiesCanBeTargeted.Add(enemy);

        }


        // Same derived updates as PrepareDataForStandAloneAction, in the same order, but fed by
        // the one-enemy lists built above.
        AIDataRef.Update_AllEnemiesInCombatAdjacentState();

        AIDataRef.Update_AllNonAdjacentEnemiesICanWalkToThem();

        AIDataRef.Update_EnemiesInLineInSequence();

        AIDataRef.Update_RangedEnemiesWithLineOfSight();


        
    }

    /// <summary>
    /// Builds UsePowerArgs from the cast data and has the power verify them. Only when verification
    /// adds no errors is the AIAboutToUsePower event raised and Use called, and true returned. On
    /// false nothing has been raised or used by this method.
    /// </summary>
    public bool TryUsePowerWithCastingData(PowerCastData castingData, bool isPlayerAction, List<PowerModifierId> modifiers)
    {
        
       MapObject CasterMapObject = GetComponent<MapObject>();
        List<FunctionResultId> errors = new List<FunctionResultId>();


        UsePowerArgs args = new UsePowerArgs()
        {
            Caster = CasterMapObject,
            IsPlayerAction = isPlayerAction,
            TargetPosition = castingData.powerTargetLocation,
            UseFromPosition = castingData.UseFromPosition,
            TeamDuringDamageEvent = GetComponent<Creature>().Team,
            Direction = Queries.GetDirection(CasterMapObject.GridPosition, castingData.powerTargetLocation)
        };

        // Modifiers are appended to args.Events only when the list is non-null and non-empty;
        // otherwise Events keeps what the initializer gave it.
        if(modifiers != null && modifiers.Count > 0)
            args.Events.AddRange(modifiers);


        // VerifyCaRun reports problems by adding entries to errors; an empty list afterwards is
        // the only pass condition checked here.
        castingData.powerSlotToUse.PowerPrefabInstance.VerifyCaRun(args, errors);

        

        if (errors.Count == 0)
        {
            BasePower cachedPrefab = castingData.powerSlotToUse.PowerPrefabInstance;



            // Raised before Use, so listeners receive the caster, the exact args and the power
            // instance before the power runs.
            MapEvents.Instance.RaiseWorldEvent(GameServerObjectEventId.AIAboutToUsePower, new AiWillUsePowerArgs()
            {
                Caster = CasterMapObject,
                PowerArgs = args,
                PowerInstanceRef = cachedPrefab
            }) ;



            cachedPrefab.Use(args);




            return true;
        }

        return false;
    }

    /// <summary>
    /// With a specific slot, tries only that slot, once. With null, collects the usable non-passive
    /// powers into three lists by group, but the loop draws only from heroAttacks. It picks a
    /// random attack, decides a cast and tries it, removing each tried slot. Example: attacks A, B,
    /// C; B is picked and fails verification, so it is removed; A is then picked and
    /// DecideActionForPower returns null, so false is returned without trying C.
    /// </summary>
    public bool TryUsePower(PowerSlot useSpecificPower, bool isPlayerAction = false, List<PowerModifierId> modifiers = null)
    {
        Creature CasterCreature = GetComponent<Creature>();

        List<PowerSlot> heroAttacks = new List<PowerSlot>();
        List<PowerSlot> heroSkill = new List<PowerSlot>();
        List<PowerSlot> monsterPower = new List<PowerSlot>();


        if (useSpecificPower == null)
        {
            for (int i = 0; i < CasterCreature.Powers.Count; i++)
            {
                // Passive powers are never collected.
                if (CasterCreature.Powers[i].PowerPrefabInstance.HowToTarget.CastType != PowerCastingTypeId.Passive)
                {

                    // A once-per-battle power qualifies only while TimesUsedThisCombat is zero or
                    // below; other powers qualify regardless of use count.
                    if (!CasterCreature.Powers[i].PowerPrefabInstance.IsOncePerBattle || (CasterCreature.Powers[i].PowerPrefabInstance.IsOncePerBattle && CasterCreature.Powers[i].TimesUsedThisCombat <= 0))
                    {
                        // HeroCard goes to heroSkill, AttackCard to heroAttacks, and every other
                        // group to monsterPower.
                        if (CasterCreature.Powers[i].PowerPrefabInstance.Group == CardGroupId.HeroCard)
                        {
                            heroSkill.Add(CasterCreature.Powers[i]);
                        }
                        else if (CasterCreature.Powers[i].PowerPrefabInstance.Group == CardGroupId.AttackCard)
                        {
                            heroAttacks.Add(CasterCreature.Powers[i]);
                        }
                        else
                        {
                            monsterPower.Add(CasterCreature.Powers[i]);
                        }

                    }

                }
            }
        }

        // Ends only through a return: true on a successful use, false as soon as no cast data is
        // produced.
        while (true)
        {
            // Reset on every pass, so a pass in which neither branch assigns it ends the loop with
            // false.
            PowerCastData data = null;


            // The slot is nulled after one decision, and heroAttacks is empty in this mode, so the
            // next pass yields no data. A specific slot is therefore tried exactly once.
            if (useSpecificPower != null)
            {
                heroAttacks.Clear();

                data = DecideActionForPower(useSpecificPower);
                useSpecificPower = null;
            }
            else if (heroAttacks.Count > 0)
            {

                // The slot is chosen at random among the remaining attack slots.
                PowerSlot slot = heroAttacks[RNG.Next(0, heroAttacks.Count)];
                data = DecideActionForPower(slot);
                // Removing the tried slot stops it from being picked again and guarantees the list
                // eventually empties.
                heroAttacks.Remove(slot);
            }

        

            // our choice to stop the sequence
            if (data != null)
            {
               
                // A verification failure falls through to the next pass instead of returning, so
                // another attack can be tried.
                if (TryUsePowerWithCastingData(data, isPlayerAction, modifiers))
                    return true;
            }
            else // fails, Power use stops regardless, no choice can be made
            {
                // A null decision ends the whole attempt even if untried attacks remain.
                return false;
            }
                
        }
    }

    /// <summary>
    /// Moves toward an enemy using one of two strategies. If precomputed paths with no movement
    /// limit exist, the shortest is trimmed to the move allowance and the farthest standable cell
    /// on it is used. Otherwise fresh searches are run: first to targetable non-adjacent enemies,
    /// then, with team-aware blockers, to any non-adjacent enemy. Returns true only after Move has
    /// been issued.
    /// </summary>
    public bool TryMoveTowardsClosestEnemy(bool isPlayerAction)
    {
        MapObject CasterMapObject = GetComponent<MapObject>();
        Creature CasterCreature = GetComponent<Creature>();


        if (AIDataRef.DefendersICanWalkNextToThemWithNoMovementLimit.Count > 0)
        {
            // minStep tracks the fewest path cells over every path of every reachable defender;
            // the strict comparison keeps the first path found on a tie.
            int minStep = int.MaxValue;
            AStarSearchQuery chosenQuery = null;


            for (int i = 0; i < AIDataRef.DefendersICanWalkNextToThemWithNoMovementLimit.Count; i++)
            {
                for (int j = 0; j < AIDataRef.DefendersICanWalkNextToThemWithNoMovementLimit[i].AllAvailablePaths.Count; j++)
                {
                    AStarSearchQuery query = AIDataRef.DefendersICanWalkNextToThemWithNoMovementLimit[i].AllAvailablePaths[j];

                    if (query.CalculatedPath.Count < minStep)
                    {
                        minStep = query.CalculatedPath.Count;
                        chosenQuery = query;
                    }
                }
            }


            if(chosenQuery != null)
            {


                // clamp to max movement of creature
                //remove 1 so that we do not step on enemy

                int counter = chosenQuery.CalculatedPath.Count;
                // Path counts include the start cell, so MaxSquaresToMovePerAction + 1 cells
                // covers a full move. Example: max 4 and a 7-cell path gives counter 5, so indices
                // 4 down to 1 are checked.
                if (counter > CasterCreature.PrimaryActions.MaxSquaresToMovePerAction + 1)
                    counter = CasterCreature.PrimaryActions.MaxSquaresToMovePerAction + 1;

                bool isItPossibleToChangeDest = false;
                // Scans from the farthest allowed cell back toward the start. Index 0, the start
                // cell, is never chosen, and ClampToDistance(i) makes the chosen cell the path's
                // LastCell. If no cell is standable, the method falls through and returns false.
                for (int i = counter - 1; i > 0; i--)
                {
                    
                    if (Queries.CanCreatureStandOnTile(CasterMapObject, chosenQuery.CalculatedPath[i], true))
                    {
                        isItPossibleToChangeDest = true;
                        chosenQuery.ClampToDistance(i); 
                        break;
                    }
                }


                if (isItPossibleToChangeDest)
                {
                    // Unlike the other two moves, this one passes no UseExistingQuery, only the
                    // target cell.
                    CreatureRef.GetComponent<GridMovement>().Move(new MovePowerArgs()
                    {
                        TargetPoint = chosenQuery.LastCell,
                        IsPlayerAction = isPlayerAction
                        
                    });
                    return true;
                }
            }
        }
        else if (AIDataRef.AllEnemiesInCombat.Count > 0)
        {
            // Holds the caster and every enemy in combat; it is passed as the second argument each
            // time dynamic blockers are rebuilt below.
            List<MapObject> cachedOccupiedTiles = new List<MapObject>();
            cachedOccupiedTiles.Add(CasterMapObject);


            // add tanks and cells that are occupied
            for (int i = 0; i < AIDataRef.AllEnemiesInCombat.Count; i++)
            {

                cachedOccupiedTiles.Add(AIDataRef.AllEnemiesInCombat[i].AsMapObject);

            }

            // The blockers are set before any Search call, so the searches in the first pass run
            // against this blocker set, built with a null first argument.
            PathfindingEngine.Instance.UpdateDynamicBlockers(Map.Instance.MapAreaRef.GetAllDynamicBlockers(null, cachedOccupiedTiles));

            int minStep = int.MaxValue;
            AStarSearchQuery chosenQuery = null;

            // 1 - Search if we can attack any unadjacent enemy (cannot be targeted with ranged weapon and is out of movement range)
            for (int i = 0; i < AIDataRef.AllEnemiesInCombat.Count; i++)
            {
                // First pass: only enemies that can be targeted directly and are not already
                // adjacent. Each search uses the caster's Size.x.
                if (AIDataRef.AllEnemiesInCombat[i].CanBeTargetedDirectly() && !Queries.IsAdjacentTo(CasterMapObject, AIDataRef.AllEnemiesInCombat[i].AsMapObject))
                {
                  
                   AStarSearchQuery query = PathfindingEngine.Instance.Search(CasterMapObject.GridPosition, AIDataRef.AllEnemiesInCombat[i].AsMapObject.GridPosition, CasterMapObject.Size.x);

                    if (query != null)
                    {

                      

                        // A non-null query can still have no path, so PathFound is checked; the
                        // strict comparison keeps the earliest enemy on a tie.
                        if (query.PathFound && query.CalculatedPath.Count < minStep)
                        {
                            minStep = query.CalculatedPath.Count;
                            chosenQuery = query;
                        }
                    }


                }
            }


           

            if (chosenQuery != null)
            {


                // clamp to max movement of creature
                //remove 1 so that we do not step on enemy
                int counter = chosenQuery.CalculatedPath.Count;
                // Same clamp as above: at most the move allowance plus the start cell.
                if (counter > CasterCreature.PrimaryActions.MaxSquaresToMovePerAction + 1)
                    counter = CasterCreature.PrimaryActions.MaxSquaresToMovePerAction + 1;

                bool isItPossibleToChangeDest = false;
                int bestStep = 0;

                // Walks forward from the start and counts consecutive standable cells. At the
                // first blocked cell the path is clamped to the last standable index, bestStep -
                // 1. Example: cells 0 to 2 standable and cell 3 blocked gives bestStep 3 and a
                // clamp to index 2.
                for (int i = 0;i < counter;i++)
                {
                    
                    if (Queries.CanCreatureStandOnTile(CasterMapObject, chosenQuery.CalculatedPath[i], true))
                    {
                        isItPossibleToChangeDest = true;
                        bestStep++;
                    }
                    else
                    {
                        chosenQuery.ClampToDistance(bestStep-1);
                        break;
                    }
                }

                if (isItPossibleToChangeDest)
                {
                    // The clamped query is handed to GridMovement so it can move along that path
                    // rather than search again.
                    CreatureRef.GetComponent<GridMovement>().Move(new MovePowerArgs()
                    {
                        TargetPoint = chosenQuery.LastCell,
                        IsPlayerAction = isPlayerAction,
                       UseExistingQuery = chosenQuery
                    });
                    return true;
                }
               
            }
            else
            {


                // Second pass, taken when no targetable enemy was reachable. Blockers are rebuilt
                // with the caster's team as the first argument, and every non-adjacent enemy is
                // searched, whether or not it can be targeted directly.
                PathfindingEngine.Instance.UpdateDynamicBlockers(Map.Instance.MapAreaRef.GetAllDynamicBlockers(CasterMapObject.GetComponent<Creature>().Team, cachedOccupiedTiles));
                chosenQuery = null;
                minStep = int.MaxValue;
                
                for (int i = 0; i < AIDataRef.AllEnemiesInCombat.Count; i++)
                {
                    if (!Queries.IsAdjacentTo(CasterMapObject, AIDataRef.AllEnemiesInCombat[i].AsMapObject))
                    {

                        AStarSearchQuery query = PathfindingEngine.Instance.Search(CasterMapObject.GridPosition, AIDataRef.AllEnemiesInCombat[i].AsMapObject.GridPosition, CasterMapObject.Size.x);

                        if (query != null)
                        {



                            if (query.PathFound && query.CalculatedPath.Count < minStep)
                            {
                                minStep = query.CalculatedPath.Count;
                                chosenQuery = query;
                            }

                        }


                    }
                }


                if(chosenQuery != null)
                {
                    // The found path is clamped to the move allowance before the cells along it
                    // are tested.
                    chosenQuery.ClampToDistance(CasterCreature.PrimaryActions.MaxSquaresToMovePerAction);
                    AStarSearchQuery bestPath = null;

                    // Blockers are reset to the null-team set used in the first pass before the
                    // re-searches below.
                    PathfindingEngine.Instance.UpdateDynamicBlockers(Map.Instance.MapAreaRef.GetAllDynamicBlockers(null, cachedOccupiedTiles));

                    // Re-searches from the caster to each cell of the clamped path, from farthest
                    // back to index 1, and takes the first result within the allowance. Example:
                    // with max 3, a cell needing a 6-cell path (5 steps) is skipped and one
                    // reachable in a 4-cell path (3 steps) is taken.
                    for (int i = chosenQuery.CalculatedPath.Count-1; i > 0; i--)
                    {
                        AStarSearchQuery query = PathfindingEngine.Instance.Search(CasterMapObject.GridPosition, chosenQuery.CalculatedPath[i], CasterMapObject.Size.x);


                        // A path of fewer than two cells contains no step to move.
                        if(query == null || query.CalculatedPath.Count < 2)
                        {
                            continue;
                        }




                        if (query == null || (query.CalculatedPath.Count-1) <= CasterCreature.PrimaryActions.MaxSquaresToMovePerAction)
                        {
                            bestPath = query;

                            break;
                        }
                        
                    }

                    if(bestPath != null)
                    {
                        CreatureRef.GetComponent<GridMovement>().Move(new MovePowerArgs()
                        {
                            TargetPoint = bestPath.LastCell,
                            IsPlayerAction = isPlayerAction,
                            UseExistingQuery = bestPath
                        });
                        return true;
                    }


                }


            }
        }



        return false;
    }

    /// <summary>
    /// Picks among the creatures nearest to a cell, choosing at random between ties. The first pass
    /// finds the smallest distance rounded to two decimals; the second pass collects every creature
    /// at or below it. Example: distances 2.004, 2.001 and 3 round to 2.00, 2.00 and 3.00, so the
    /// first two are candidates. With an empty list there is no candidate to index.
    /// </summary>
    public  Creature GetCreatureThatIsClosestToPoint(Vector2Int cell, List<Creature> creatures)
    {
        float startDistance = float.MaxValue;

        for (int i = 0; i < creatures.Count; i++)
        {
            float distance = (float)Math.Round(Queries.FloatDistanceXY(creatures[i].AsMapObject.GridPosition, cell), 2);

            if (distance < startDistance)
            {
                startDistance = distance;
            }
        }

        List<Creature> possiblities = new List<Creature>();


        for (int i = 0; i < creatures.Count; i++)
        {
            float distance = (float)Math.Round(Queries.FloatDistanceXY(creatures[i].AsMapObject.GridPosition, cell), 2);

            if (distance <= startDistance)
            {
                possiblities.Add(creatures[i]);
            }
        }

        return possiblities[RNG.Next(0, possiblities.Count)];
    }

    /// <summary>
    /// Returns the index of the path whose end cell is nearest to the given cell. It returns 0 when
    /// there are no paths, and the strict comparison keeps the earliest index on ties.
    /// </summary>
    public int GetCreatureThatIsClosestToPoint(Vector2Int cell, AIActionData creatures)
    {
        float startDistance = float.MaxValue;
        int chosenDefender = 0;

        for (int i = 0; i < creatures.AllAvailablePaths.Count; i++)
        {
            float distance = (float)Math.Round(Queries.FloatDistanceXY(creatures.AllAvailablePaths[i].LastCell, cell), 2);

            if (distance < startDistance)
            {
                startDistance = distance;

                chosenDefender = i;
            }
        }

        return chosenDefender;

    }

    /// <summary>
    /// Scans every path of every entry, skipping those whose step count (cells minus one) exceeds
    /// maxMovement. Returns the entry owning the path whose end cell is nearest to the given cell
    /// and writes that path's index into bestPathIndex. When no path qualifies it returns null and
    /// leaves bestPathIndex unchanged.
    /// </summary>
    public AIActionData GetCreatureThatIsClosestToPoint(Vector2Int cell, List<AIActionData> creatures, int maxMovement, ref int bestPathIndex)
    {
        float startDistance = float.MaxValue;

        AIActionData result = null;


        for (int i = 0; i < creatures.Count; i++)
        {
            for (int j = 0; j < creatures[i].AllAvailablePaths.Count; j++)
            {

            if (creatures[i].AllAvailablePaths[j].CalculatedPath.Count - 1 <= maxMovement)
            {



                    float distance = (float)Math.Round(Queries.FloatDistanceXY(creatures[i].AllAvailablePaths[j].LastCell, cell), 2);

                    if (distance < startDistance)
                    {

                        result = creatures[i];
                        startDistance = distance;
                        bestPathIndex = j;
                    }
                }
                
            }
        }

      

        return result;
    }


    #endregion


    #region binary decision tree

    /// <summary>
    /// Decides in two stages. The first switch maps the power's AIHowToUse to an AIDecisionId, or
    /// returns early: null means the power cannot be used, while the melee health and random
    /// strategies return a finished result. The second switch fills the target cell, the cast-from
    /// cell and the move path for the chosen decision.
    /// </summary>
    PowerCastData DecideActionForPower(PowerSlot powerSlot)
    {

        CreatureAIData AIData = GetComponent<CreatureAIData>();


        MapObject casterMap = GetComponent<MapObject>();
        PowerCastData result = new PowerCastData();

        result.powerSlotToUse = powerSlot;

        BasePower power = powerSlot.PowerPrefabInstance;



        // The clothing's AIStrategy selects the target-picking rule in the melee, ranged and
        // adjacent branches.
        CreatureClothes clothes = CreatureRef.GetComponentInChildren<CreatureClothes>();

        AIDecisionId usageAIBehaviour = AIDecisionId.None;


        Debug.Log("DECIDE ACTION: " + power.name);

        switch (power.AIHowToUse)
        {
            // Null here makes TryUsePower stop trying further attacks.
            case AIUsagePowerId.Unknown:
                Debug.Log("NO AI FOR ACTION: " + power.name);
                return null;
            // Self-cast: the second switch targets the creature's own cell.
            case AIUsagePowerId.Self:
                usageAIBehaviour = AIDecisionId.CastWhereIAm;

                break;
            // Handled exactly like Self: the power is cast on the caster's own cell.
            case AIUsagePowerId.SelfOrAllyRanged:

                usageAIBehaviour = AIDecisionId.CastWhereIAm;
                break;
            case AIUsagePowerId.EnemyMelee:




                // The random, lowest-health and highest-health strategies return from inside this
                // switch. Any other strategy falls through to the adjacency checks after it.
                switch (clothes.AIStrategy)
                {

                    case AIAttackStrategyId.AttackRandomEnemy:

                        // The pool is adjacent enemies plus enemies reachable within the movement
                        // limit, and one entry is picked at random. If the pool is empty, the
                        // result is still returned with powerTargetLocation at its default and no
                        // UseFromPosition, leaving acceptance to VerifyCaRun.
                        List<AIActionData> enemiesNear = new List<AIActionData>();
                        if (AIData.AllEnemiesInCombatAdjacent.Count > 0)
                            enemiesNear.AddRange(AIData.AllEnemiesInCombatAdjacent);

                        if (AIData.DefendersICanWalkNextToThemWithMovementLimit.Count > 0)
                            enemiesNear.AddRange(AIData.DefendersICanWalkNextToThemWithMovementLimit);

                        if (enemiesNear.Count > 0)
                        {
                            int index = RNG.Next(0, enemiesNear.Count);
                            AIActionData data = enemiesNear[index];

                            // Entries with paths use the first path's end as the cast-from cell.
                            // Entries without paths, such as adjacent enemies, target their first
                            // action cell and no move is planned.
                            if(data.AllAvailablePaths.Count > 0)
                            {
                                int findPathToMoveTo = 0;

                                result.powerAStarQueyToUseForMove = data.AllAvailablePaths[findPathToMoveTo];
                                result.UseFromPosition = result.powerAStarQueyToUseForMove.LastCell;
                                result.powerTargetLocation = data.ActionCellPerPath[findPathToMoveTo];
                            }
                            else
                            {
                                result.powerTargetLocation = data.ActionCellPerPath[0];
                            }
                           

                        }

                        return result;
                    case AIAttackStrategyId.AttackLowerstHealthEnemy:
                    case AIAttackStrategyId.AttackHighestHealthEnemy:



                        // The starting limit is MaxValue when seeking the lowest health and
                        // MinValue when seeking the highest, so the first enemy checked always
                        // replaces it.
                        int limitToConsiderHP = int.MaxValue;
                        if (clothes.AIStrategy == AIAttackStrategyId.AttackHighestHealthEnemy)
                            limitToConsiderHP = int.MinValue;


                        AIActionData moreValidEnemy = null;

                        // Adjacent enemies are scanned before walkable ones, and the strict
                        // comparisons keep the earlier entry on equal health. Example: adjacent
                        // enemy at 7 HP, walkable enemies at 4 and 9, lowest strategy: the 4 HP
                        // enemy is chosen.
                        for (int i = 0; i < AIData.AllEnemiesInCombatAdjacent.Count; i++)
                        {
                            if (clothes.AIStrategy == AIAttackStrategyId.AttackLowerstHealthEnemy && AIData.AllEnemiesInCombatAdjacent[i].Enemy.GetComponent<Health>().Amount < limitToConsiderHP
                                || clothes.AIStrategy == AIAttackStrategyId.AttackHighestHealthEnemy && AIData.AllEnemiesInCombatAdjacent[i].Enemy.GetComponent<Health>().Amount > limitToConsiderHP)
                            {
                                moreValidEnemy = AIData.AllEnemiesInCombatAdjacent[i];
                                limitToConsiderHP = AIData.AllEnemiesInCombatAdjacent[i].Enemy.GetComponent<Health>().Amount;

                            }
                        }

                        for (int i = 0; i < AIData.DefendersICanWalkNextToThemWithMovementLimit.Count; i++)
                        {
                            // Skips a walkable entry only when it refers to the enemy currently
                            // held as best.
                            if (moreValidEnemy != null && moreValidEnemy.Enemy == AIData.DefendersICanWalkNextToThemWithMovementLimit[i].Enemy)
                                continue;
                            if (clothes.AIStrategy == AIAttackStrategyId.AttackLowerstHealthEnemy && AIData.DefendersICanWalkNextToThemWithMovementLimit[i].Enemy.GetComponent<Health>().Amount < limitToConsiderHP
                                || clothes.AIStrategy == AIAttackStrategyId.AttackHighestHealthEnemy && AIData.DefendersICanWalkNextToThemWithMovementLimit[i].Enemy.GetComponent<Health>().Amount > limitToConsiderHP)
                            {
                                moreValidEnemy = AIData.DefendersICanWalkNextToThemWithMovementLimit[i];
                                limitToConsiderHP = AIData.DefendersICanWalkNextToThemWithMovementLimit[i].Enemy.GetComponent<Health>().Amount;

                            }
                        }

                        if (moreValidEnemy != null)
                        {

                            if (moreValidEnemy.AllAvailablePaths.Count > 0)
                            {
                                int findPathToMoveTo = 0;

                                result.powerAStarQueyToUseForMove = moreValidEnemy.AllAvailablePaths[findPathToMoveTo];
                                result.UseFromPosition = result.powerAStarQueyToUseForMove.LastCell;
                                result.powerTargetLocation = moreValidEnemy.ActionCellPerPath[findPathToMoveTo];
                            }
                            else
                            {
                                result.powerTargetLocation = moreValidEnemy.ActionCellPerPath[0];
                            }
                        }

                        return result;
                   
                }

                // For the remaining strategies, an adjacent enemy is preferred, then one reachable
                // within the limit; with neither, the power is not used.
                if (AIData.AllEnemiesInCombatAdjacent.Count > 0)
                {
                    usageAIBehaviour = AIDecisionId.RandomEnemyAdjacentToMyLocation;
                    break;
                }
                else if (AIData.DefendersICanWalkNextToThemWithMovementLimit.Count > 0)
                {
                    usageAIBehaviour = AIDecisionId.EnemyICanMoveAdjacentTo;
                    break;
                }
                else
                {
                   
                    return null;
                }


                
         
            case AIUsagePowerId.EnemyRanged:

                // A ranged power is considered only if at least one enemy is in line of sight.
                if (AIData.RangedTargetsWithLineOfSight.Count > 0)
                {
                    usageAIBehaviour = AIDecisionId.EnemiesRangedOrNoMovementRequired;

                }
                else
                {
                    return null;
                }

                break;
            case AIUsagePowerId.EnemiesInLineOrClosestOrAny:

                // This usage type raises an exception instead of returning null, so it propagates
                // out through TryUsePower to the caller.
                throw new Exception(" TEMPORARY DISABLED");
            case AIUsagePowerId.EnemiesLineSequenceOrClosestOrAny:



                // Priority is enemies in a line sequence, then adjacent enemies, then walkable
                // ones. If none apply, usageAIBehaviour stays None, the second switch sets
                // nothing, and the result keeps its default target.
                if (AIData.EnemiesInLineInSequence.Count > 0)
                {
                    usageAIBehaviour = AIDecisionId.ClosestEnemiesInSequenceInLine;
                }
                else if (AIData.AllEnemiesInCombatAdjacent.Count > 0)
                {
                    usageAIBehaviour = AIDecisionId.RandomEnemyAdjacentToMyLocation;
                }
                else if (AIData.DefendersICanWalkNextToThemWithMovementLimit.Count > 0)
                {
                    usageAIBehaviour = AIDecisionId.EnemyICanMoveAdjacentTo;
                }

                break;
            case AIUsagePowerId.EnemyWithWeaponOrAlly:

               throw new Exception(" TEMPORARY DISABLED");
            case AIUsagePowerId.RandomEnemy:

                // Picks any enemy in combat regardless of distance or line of sight; with no
                // enemies there is nothing to cast at.
                List<Creature> possibleTargets = new List<Creature>(AIData.AllEnemiesInCombat);
                if (possibleTargets.Count == 0) return null;

                // The index comes from AllEnemiesInCombat.Count, which equals the copy's count
                // taken just above.
                int chosenCreature = RNG.Next(0, AIData.AllEnemiesInCombat.Count);
                result.powerTargetLocation = possibleTargets[chosenCreature].GetComponent<MapObject>().GridPosition;
                // TargetSpecificEnemy has no case in the second switch, so the enemy cell set here
                // is the final target.
                usageAIBehaviour = AIDecisionId.TargetSpecificEnemy;

                break;
        }



        // Second stage: turns the chosen decision into concrete cells and an optional move path.
        switch(usageAIBehaviour)
        {
            case AIDecisionId.CastWhereIAm:
                // No move path or UseFromPosition is set, so the power is cast from where the
                // creature stands.
                result.powerTargetLocation = CreatureRef.AsMapObject.GridPosition;
                break;
          
            // Chooses the in-line entry whose enemy is nearest to the caster by rounded distance.
            // Among its paths, the one ending nearest to the caster's cell is taken, and its end
            // cell becomes the cast-from cell.
            case AIDecisionId.ClosestEnemiesInSequenceInLine:
                float enemyLeastDistance = float.MaxValue;
                AIActionData cretsEnemyAction = null;

                for (int i = 0; i < AIData.EnemiesInLineInSequence.Count; i++)
                {
                    float distance = (float)Math.Round(Queries.FloatDistanceXY(AIData.EnemiesInLineInSequence[i].Enemy.AsMapObject.GridPosition, CreatureRef.AsMapObject.GridPosition), 2);

                    if (distance < enemyLeastDistance)
                    {
                        cretsEnemyAction = AIData.EnemiesInLineInSequence[i];
                        enemyLeastDistance = distance;
                    }
                }

                if (cretsEnemyAction.AllAvailablePaths.Count > 0)
                {
                    int chosenIndintedPath = GetCreatureThatIsClosestToPoint(CreatureRef.AsMapObject.GridPosition, cretsEnemyAction);

                    result.powerAStarQueyToUseForMove = cretsEnemyAction.AllAvailablePaths[chosenIndintedPath];
                    result.UseFromPosition = result.powerAStarQueyToUseForMove.LastCell;
                    result.powerTargetLocation = cretsEnemyAction.ActionCellPerPath[chosenIndintedPath];
                }
                else
                {
                    // Without paths, the entry's first action cell is targeted and no move is
                    // planned.
                    result.powerTargetLocation = cretsEnemyAction.ActionCellPerPath[0];
                }

                break;
            case AIDecisionId.RandomEnemiesInLine:


                // Random in-line entry; when it has paths, a random path and its matching action
                // cell are used, otherwise a random action cell.
                AIActionData creatureActionData = AIData.EnemiesInLineInSequence[RNG.Next(0, AIData.EnemiesInLineInSequence.Count)];

                if (creatureActionData.AllAvailablePaths.Count > 0)
                {
                    int findPathToMoveTo = RNG.Next(0, creatureActionData.AllAvailablePaths.Count);

                    result.powerAStarQueyToUseForMove = creatureActionData.AllAvailablePaths[findPathToMoveTo];
                    result.UseFromPosition = creatureActionData.AllAvailablePaths[findPathToMoveTo].LastCell;
                    result.powerTargetLocation = creatureActionData.ActionCellPerPath[findPathToMoveTo];
                }
                else
                {
                    int useFirstEntryPoint = RNG.Next(0, creatureActionData.ActionCellPerPath.Count);

                    result.powerTargetLocation = creatureActionData.ActionCellPerPath[useFirstEntryPoint];
                }


                break;
            // Picks a line-of-sight target by strategy: random, closest by unrounded distance, or
            // the lowest or highest health. Any other strategy reaches the health loop, where
            // neither comparison matches, so tank stays null and no target is set.
            case AIDecisionId.EnemiesRangedOrNoMovementRequired:

                int tankHP = int.MaxValue;

                AIRangedActionData tank = null;


                 // Same sentinel scheme as the melee branch: MinValue when seeking the highest
                 // health.
                 if (clothes.AIStrategy == AIAttackStrategyId.AttackHighestHealthEnemy)
                    tankHP = int.MinValue;


                if (clothes.AIStrategy == AIAttackStrategyId.AttackRandomEnemy)
                {
                    int randomChoice = RNG.Next(0, AIData.RangedTargetsWithLineOfSight.Count);
                    tank = AIData.RangedTargetsWithLineOfSight[randomChoice];
                }
                else if (clothes.AIStrategy == AIAttackStrategyId.AttackClosestEnemy)
                {
                    float closestTargetToMeearly = float.MaxValue;


                    for (int i = 0; i < AIData.RangedTargetsWithLineOfSight.Count; i++)
                    {
                        float distance = Queries.FloatDistanceXY(AIData.RangedTargetsWithLineOfSight[i].Enemy.AsMapObject.GridPosition, casterMap.GridPosition);
                        if(distance < closestTargetToMeearly)
                        {
                            closestTargetToMeearly = distance;
                            tank = AIData.RangedTargetsWithLineOfSight[i];
                        }
                    }
                }
                else
                {


                    for (int i = 0; i < AIData.RangedTargetsWithLineOfSight.Count; i++)
                    {
                        Health enemyHealth = AIData.RangedTargetsWithLineOfSight[i].Enemy.GetComponent<Health>();

                        if (clothes.AIStrategy == AIAttackStrategyId.AttackLowerstHealthEnemy && enemyHealth.Amount < tankHP
                            || clothes.AIStrategy == AIAttackStrategyId.AttackHighestHealthEnemy && enemyHealth.Amount > tankHP)
                        {
                            tankHP = enemyHealth.Amount;
                            tank = AIData.RangedTargetsWithLineOfSight[i];
                        }
                    }
                }




                if (tank != null)
                {
                    // With no walk paths, the enemy's cell is targeted from the caster's current
                    // cell. Otherwise the path with the fewest cells is used and its end cell
                    // becomes the firing position. The target is always the enemy's own cell.
                    if(tank.AllAvailablePaths.Count == 0)
                    {
                        result.powerTargetLocation = tank.Enemy.AsMapObject.GridPosition;
                        result.UseFromPosition = CreatureRef.AsMapObject.GridPosition;
                    }
                    else
                    {
                        int shortestIndex = tank.GetShortestWalkPath();

                        result.powerAStarQueyToUseForMove = tank.AllAvailablePaths[shortestIndex];
                        result.UseFromPosition = tank.AllAvailablePaths[shortestIndex].LastCell;
                        result.powerTargetLocation = tank.Enemy.AsMapObject.GridPosition;
                    }

               
                }



                break;
            case AIDecisionId.RandomEnemyAdjacentToMyLocation:
            case AIDecisionId.EnemyICanMoveAdjacentTo:
            case AIDecisionId.EnemyAdjacentOrICanMoveAdjacentTo:

                // The two flags select between an adjacent target and a walk-then-attack target.
                // The combined decision uses the adjacent option for the closest strategy and a
                // coin flip for every other strategy.
                bool isRandomEnemyAdjacent = false;
                bool isEnemyICanWalkNext = false;


                if (usageAIBehaviour == AIDecisionId.RandomEnemyAdjacentToMyLocation)
                {
                    isRandomEnemyAdjacent = true;
                }
                else if (usageAIBehaviour == AIDecisionId.EnemyICanMoveAdjacentTo)
                {
                    isEnemyICanWalkNext = true;
                }
                else if (usageAIBehaviour == AIDecisionId.EnemyAdjacentOrICanMoveAdjacentTo)
                {
                    if (clothes.AIStrategy == AIAttackStrategyId.AttackClosestEnemy)
                    {
                        isRandomEnemyAdjacent = true;
                    }
                    else
                    {
                        if (RNG.Next(0, 2) == 0)
                        {
                            isRandomEnemyAdjacent = true;
                        }
                        else
                        {
                            isEnemyICanWalkNext = true;
                        }
                    }
                }





                // A random adjacent enemy is targeted at its first action cell, with no move path
                // and no UseFromPosition.
                if (isRandomEnemyAdjacent)
                {
                    int index = RNG.Next(0, AIData.AllEnemiesInCombatAdjacent.Count);
                    AIActionData data = AIData.AllEnemiesInCombatAdjacent[index];
                    result.powerTargetLocation = data.ActionCellPerPath[0];
                }
                else if (isEnemyICanWalkNext)
                {

                    // Both closest strategies take the walkable path ending nearest to the caster.
                    // Passing int.MaxValue lets every path qualify.
                    if (clothes.AIStrategy == AIAttackStrategyId.AttackClosestEnemy || clothes.AIStrategy == AIAttackStrategyId.AttackClosestEnemyInLine)
                    {

                        int index = 0;
                        AIActionData data = GetCreatureThatIsClosestToPoint(CreatureRef.AsMapObject.GridPosition, AIData.DefendersICanWalkNextToThemWithMovementLimit, int.MaxValue, ref index);

                        result.powerAStarQueyToUseForMove = data.AllAvailablePaths[index];
                        result.UseFromPosition = result.powerAStarQueyToUseForMove.LastCell;
                        result.powerTargetLocation = data.ActionCellPerPath[index];
                    }
                    else if (clothes.AIStrategy == AIAttackStrategyId.AttackRandomEnemy)
                    {
                        // A random reachable enemy and a random one of its paths, together with
                        // the action cell paired with that path.
                        AIActionData data = AIData.DefendersICanWalkNextToThemWithMovementLimit[RNG.Next(0, AIData.DefendersICanWalkNextToThemWithMovementLimit.Count)];

                        int pathIndex = RNG.Next(0, data.AllAvailablePaths.Count);

                        result.powerAStarQueyToUseForMove = data.AllAvailablePaths[pathIndex];
                        result.UseFromPosition = result.powerAStarQueyToUseForMove.LastCell;
                        result.powerTargetLocation = data.ActionCellPerPath[pathIndex];
                    }
                    else if (clothes.AIStrategy == AIAttackStrategyId.AttackLowerstHealthEnemy || clothes.AIStrategy == AIAttackStrategyId.AttackHighestHealthEnemy)
                    {
                        // Same lowest or highest health scan as above, but over walkable enemies
                        // only; a random path of the chosen enemy is then used.
                        int limitToConsiderHP = int.MaxValue;


                         if (clothes.AIStrategy == AIAttackStrategyId.AttackHighestHealthEnemy)
                            limitToConsiderHP = int.MinValue;


                        AIActionData moreValidEnemy = null;

                        for (int i = 0; i < AIData.DefendersICanWalkNextToThemWithMovementLimit.Count; i++)
                        {

                            Health enemyHealth = AIData.DefendersICanWalkNextToThemWithMovementLimit[i].Enemy.GetComponent<Health>();
                            bool cond = false;

                            if (clothes.AIStrategy == AIAttackStrategyId.AttackHighestHealthEnemy && enemyHealth.Amount > limitToConsiderHP)
                            {
                                cond = true;
                            }
                        
                            else if (clothes.AIStrategy == AIAttackStrategyId.AttackLowerstHealthEnemy && enemyHealth.Amount < limitToConsiderHP)
                            {
                                cond = true;
                            }

                            if (cond)
                            {
                                limitToConsiderHP = AIData.DefendersICanWalkNextToThemWithMovementLimit[i].Enemy.GetComponent<Health>().Amount;
                                moreValidEnemy = AIData.DefendersICanWalkNextToThemWithMovementLimit[i];
                            }
                        }

                        int pathIndex = RNG.Next(0,moreValidEnemy.AllAvailablePaths.Count);

                        result.powerAStarQueyToUseForMove = moreValidEnemy.AllAvailablePaths[pathIndex];
                        result.UseFromPosition = result.powerAStarQueyToUseForMove.LastCell;
                        result.powerTargetLocation = moreValidEnemy.ActionCellPerPath[pathIndex];
                    }
                }

                break;

        }

        // Returned even when the second switch set nothing, so callers receive default cells in
        // that case.
        return result;
    }

    #endregion

   

    #endregion
}


/// <summary>
/// Carries one planned power use. The slot to use, the target cell and UseFromPosition are copied
/// into UsePowerArgs by TryUsePowerWithCastingData.
/// </summary>
public class PowerCastData
{
    public PowerSlot  powerSlotToUse;

    public bool UseDecideActionForPower = true;

    /// <summary>
    /// Null when no move precedes the cast, meaning the power is used from the caster's current
    /// cell.
    /// </summary>
    public Vector2Int? UseFromPosition = null;
    public Vector2Int powerTargetLocation = Vector2Int.zero;

    /// <summary>
    /// Set together with UseFromPosition, which is taken from this path's LastCell.
    /// </summary>
    public AStarSearchQuery powerAStarQueyToUseForMove;
}

/// <summary>
/// Groups a path, a cell to attack and an enemy count into one record.
/// </summary>
public class AICreaturesInLineData
{
   public AStarSearchQuery Query;
   public Vector2Int AttackCell;
    public int EnemiesInLine;
}

/// <summary>
/// Planned approaches to one enemy. ActionCellPerPath[i] is the cell to target after following
/// AllAvailablePaths[i]. Entries with no paths still supply ActionCellPerPath[0], which the
/// decision code reads directly.
/// </summary>
public class AIActionData
{
   public Creature Enemy;
   public List<AStarSearchQuery> AllAvailablePaths = new List<AStarSearchQuery>();
   public List<Vector2Int> ActionCellPerPath = new List<Vector2Int>();
   public List<Vector2Int> ActionCellMyPosition = new List<Vector2Int>();

}

/// <summary>
/// A line-of-sight target together with the walk paths that lead to firing positions for it.
/// </summary>
public class AIRangedActionData
{
    public Creature Enemy;
  
    /// <summary>
    /// Returns the index of the path with the fewest cells. The strict comparison keeps the
    /// earliest index on ties, and it returns 0 for an empty list, so callers check Count first.
    /// </summary>
    public int GetShortestWalkPath()
    {
        int shortestIndex = 0;
        int shortestDistance = int.MaxValue;


        for(int i=0;i < AllAvailablePaths.Count;i++)
        {
            if(AllAvailablePaths[i].CalculatedPath.Count < shortestDistance)
            {
                shortestDistance = AllAvailablePaths[i].CalculatedPath.Count;
                shortestIndex = i;
            }
        }

        return shortestIndex;

    }
    public List<AStarSearchQuery> AllAvailablePaths = new List<AStarSearchQuery>();

}

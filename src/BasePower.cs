/*
 * Defines the shared base for powers: inspector configuration, a check pass that reports why a
 * cast cannot happen, and the cast itself. VerifyCaRun collects error codes from VerifyStates and
 * from path checks, and Use relies on those checks having passed, throwing when a path it needs is
 * missing or too long. Use dispatches on HowToTarget.TargetAcquire: it either starts the cast
 * coroutine at once or first walks the caster through GridMovement, storing the arguments so
 * OnMoveSuccess can resume the cast. The cast coroutine keeps the power in
 * CharacterTurnSystem.ActiveEvents while it plays the cast animation, runs the subclass
 * UseRoutine, then settles action use, use count and charges on PowerSlotRef. Static knockback and
 * status-registration helpers are offered to subclasses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Represents a base class for power objects that provide various functionalities and effects.
/// </summary>
public abstract class BasePower : MonoBehaviour
{
    public Sprite Icon;
    public Sprite TriggerEffectIcon;
    public CardGroupId Group;
    public string Title = "Global.None";
    /// <summary>
    /// Kept as a key; GetDescriptionLocalKey returns it unchanged unless a subclass overrides that
    /// method.
    /// </summary>
    public string Description = "Global.None";
    
    public int UnlockCost = 1;
    public AIUsagePowerId AIHowToUse;
    /// <summary>
    /// Its TargetAcquire mode decides which branch Use, VerifyCaRun and ResolveMovementToUsePower
    /// take, and its RequiredStates feed VerifyStates.
    /// </summary>
    public UsePowerTargetData HowToTarget = new UsePowerTargetData();

    public Sprite OverheadStatusIcon;
    public AudioClip[] SoundFxGroup1;
    public AudioClip[] SoundFxGroup2;
    public AudioClip[] OnCastPowerSfx;
    public AudioClip[] OnMoveToCastPowerSfx;
    /// <summary>
    /// Read only by PlaySpellCastAnimationIfAny; PlaySpellCastAnimationImediatelyOnly plays the
    /// animation regardless of this flag.
    /// </summary>
    public bool UsesCastAnimation;

    /// <summary>
    /// When set, each completed cast takes one charge from PowerSlotRef, and the slot is removed
    /// from the caster's powers once charges reach zero or below.
    /// </summary>
    public bool IsConsumable;
    public bool IsOncePerBattle;
    public UIBigCardTooltips.CardUsageEffectId[] AdditionlCardUsageIds;

    /// <summary>
    /// Not serialized, so it is assigned at runtime; VerifyStates, movement and the status helpers
    /// read the owner's grid position, size and Creature from it.
    /// </summary>
    [NonSerialized]
    public MapObject OwnerRef;
    /// <summary>
    /// Must be assigned before a cast finishes, since the cast coroutine always increments its use
    /// count.
    /// </summary>
    public PowerSlot PowerSlotRef
    {
        get;
        set;
    }

    /// <summary>
    /// Holds the arguments of the latest Use call across an asynchronous move, because the move
    /// success callback takes no parameters; a second Use before the move ends replaces them.
    /// </summary>
    UsePowerArgs StoredUsePowerArgs;

    /// <summary>
    /// Truncates rather than rounds: current 2 of maxNumber 3 gives 66.67, cast to 66, returning
    /// "66%"; 1 of 4 gives "25%".
    /// </summary>
    protected string GetPercentTooltip(int current, int maxNumber)
    {
        float percent = ((float)current / (float)maxNumber) * 100.0f;
        int intPercent = (int)(percent);
        string val = "";

        val += intPercent.ToString() + "%";
        return val;
    }

    public virtual bool ShouldBeVisibleAtHand()
    {
        return true;
    }

    public virtual bool IsPositiveEffect()
    {
        return true;
    }

    /// <summary>
    /// Expects VerifyCaRun to have reported no errors for the same args; the moving branch throws
    /// when the path it recomputes is missing or longer than the caster may move. Charges are not
    /// touched here but after the cast coroutine's effect ends.
    /// </summary>
    public void Use(UsePowerArgs args)
    {
        StoredUsePowerArgs = args;
        switch (HowToTarget.TargetAcquire)
        {
            // These modes never move the caster, so the cast begins immediately.
            case PowerTargetAcquireId.None:
            case PowerTargetAcquireId.NTargets:
            case PowerTargetAcquireId.CastToPositionWithDirection:
                StartCoroutine(PlayCastAnimationIfRequiredAndUse(args));
                break;
            // These modes cast in place when the caster is already positioned; otherwise the
            // caster first walks a path and OnMoveSuccess starts the cast.
            case PowerTargetAcquireId.AdjacentAutomatic:
            case PowerTargetAcquireId.AdjacentManualSelectTargetAndFromPosition:
            case PowerTargetAcquireId.AdjacentManualFromPositionAndDirection:
            case PowerTargetAcquireId.MoveToTargetLocation:
                if (HelperCanCastFromCurrentPositionWithoutMoving(args))
                {
                    StartCoroutine(PlayCastAnimationIfRequiredAndUse(args));
                }
                else
                {
                    // Recomputed with the same resolver VerifyCaRun used, so a passing check
                    // yields the same path here.
                    AStarSearchQuery searchQuery = ResolveMovementToUsePower(args.Caster, args.TargetPosition, args.UseFromPosition);
                    // CalculatedPath includes the start cell, so fewer than two nodes means there
                    // is no step to take.
                    if(searchQuery == null || searchQuery.CalculatedPath.Count < 2)
                    {
                        throw new Exception("it should never fail, check before entering this function");
                    }
                    //verify if it is more squares than allowed to move
                    if (searchQuery != null && searchQuery.CalculatedPath.Count - 1 > args.Caster.GetComponent<Creature>().PrimaryActions.MaxSquaresToMovePerAction)
                    {
                        // Count minus one is the number of squares walked: a 4-node path is 3
                        // squares and passes only when MaxSquaresToMovePerAction is at least 3.
                        // VerifyCaRun reports this case as ErrPathHasTooManyNodes.
                        throw new Exception("it should never fail, check before entering this function");
                    }
                    else
                    {
                        //moving action here
                        MovePowerArgs moveArgs = new MovePowerArgs();
                        moveArgs.IsPlayerAction = false;
                        moveArgs.TargetPoint = args.TargetPosition;
                        // Reusing the checked query makes the walk follow the exact path that was
                        // validated instead of searching again.
                        moveArgs.UseExistingQuery = searchQuery;
                        moveArgs.WalkOverAllies = false;
                        // A failed move only logs, so the power is not cast and no use count or
                        // charge is spent.
                        moveArgs.OnCompletedFailed = OnMoveFailed;
                        // On arrival the cast resumes with StoredUsePowerArgs.
                        moveArgs.OnCompletedSuccesfully = OnMoveSuccess;
                        args.Caster.GetComponent<GridMovement>().Move(moveArgs);
                    }
                }
                break;
            // These modes move only when UseFromPosition is given and lies outside the owner's
            // current footprint; otherwise the cast starts where the owner stands.
            case PowerTargetAcquireId.CreatureAndTargetLocation:
            case PowerTargetAcquireId.TargetLocationAndPositionToMove:
            case PowerTargetAcquireId.NTargetsAndPositionToMove:
                //move to the UseFromPosition to cast the power
                if (args.UseFromPosition.HasValue && !Queries.IsCellWithinArea(args.UseFromPosition.Value, OwnerRef.GridPosition.x, OwnerRef.GridPosition.y, OwnerRef.Size.x, OwnerRef.Size.y))
                {
                    MovePowerArgs moveArgs = new MovePowerArgs();
                    moveArgs.IsPlayerAction = false;
                    moveArgs.TargetPoint = args.UseFromPosition.Value;
                    // No query is passed, so GridMovement plans its own route to UseFromPosition;
                    // VerifyCaRun checked that a route within the move limit exists.
                    moveArgs.UseExistingQuery = null;
                    moveArgs.WalkOverAllies = false;
                    moveArgs.OnCompletedFailed = OnMoveFailed;
                    moveArgs.OnCompletedSuccesfully = OnMoveSuccess;
                    // This branch moves OwnerRef, while the adjacent branch above moves
                    // args.Caster.
                    OwnerRef.GetComponent<GridMovement>().Move(moveArgs);
                }
                else
                {
                    StartCoroutine(PlayCastAnimationIfRequiredAndUse(args));
                }
                break;
            case PowerTargetAcquireId.LineDirection:
                break;
            default:
                break;           
        }
    }

    /// <summary>
    /// Determine if we are adjacent and can cast without moving
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    private bool HelperCanCastFromCurrentPositionWithoutMoving(UsePowerArgs args)
    {
        // Adjacent modes can cast in place when self-cast is allowed and the target is inside the
        // caster's footprint, or when the target is adjacent and any UseFromPosition equals the
        // caster's anchor cell.
        if (HowToTarget.TargetAcquire == PowerTargetAcquireId.AdjacentManualSelectTargetAndFromPosition 
            || HowToTarget.TargetAcquire == PowerTargetAcquireId.AdjacentManualFromPositionAndDirection
            || HowToTarget.TargetAcquire == PowerTargetAcquireId.AdjacentAutomatic)
        {
            if (HowToTarget.AlsoAllowSelfCast && Queries.IsCellWithinArea(args.TargetPosition, args.Caster.GridPosition.x, args.Caster.GridPosition.y, args.Caster.Size.x, args.Caster.Size.y))
                return true;

            if (Queries.IsCellAdjacentTo(args.TargetPosition, args.Caster))
            {
                if (args.UseFromPosition.HasValue)
                {
                    // Only GridPosition is compared, so a UseFromPosition on another cell of a
                    // multi-cell footprint still counts as needing a move.
                    if (args.UseFromPosition.Value == args.Caster.GridPosition)
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
        }
        else if (HowToTarget.TargetAcquire == PowerTargetAcquireId.MoveToTargetLocation)
        {
            if (args.UseFromPosition.HasValue)
            {
                if (args.UseFromPosition.Value == args.Caster.GridPosition)
                {
                    return true;
                }
                
            }
            else
            { 
                if (Queries.IsCellWithinArea(args.TargetPosition, args.Caster.GridPosition.x, args.Caster.GridPosition.y, args.Caster.Size.x, args.Caster.Size.y))
                {
                    return true;
                }              
            }
        }
        else
        {
            List<FunctionResultId> errorsResult = new List<FunctionResultId>();
            List<PowerCastingRequiredStateId> requiredStates = new List<PowerCastingRequiredStateId>();
            requiredStates.Add(PowerCastingRequiredStateId.MustBeAdjacent);
            VerifyStates(requiredStates, errorsResult, args);
            if(errorsResult.Count == 0)
            {
                return true;
            }
        }


        return false;
 
    }

    /// <summary>
    /// Waits for the spell animation of this effect to trigger, and after it does it calls the Routine of the inherited class.
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    private IEnumerator PlayCastAnimationIfRequiredAndUse(UsePowerArgs args)
    {
        
        // The power stays in ActiveEvents from before the animation until after charges are
        // settled; the matching Remove is the last step.
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);

        // The caster needs a CreatureClothes component among its children.
        args.Caster.GetComponentInChildren<CreatureClothes>().ResetAlternativeAnimationTimer();

        // Order matters: the subclass effect starts only after the animation reaches its trigger
        // point, and the bookkeeping below waits for the effect coroutine to end.
        yield return StartCoroutine(PlaySpellCastAnimationIfAny(args.Caster));
        yield return StartCoroutine(UseRoutine(args));


        // Only player-issued attack cards use up the primary action, matching the
        // ErrActionAlreadyDone check in VerifyCaRun.
        if (args.IsPlayerAction && this.Group == CardGroupId.AttackCard)
        {
            args.Caster.GetComponent<Creature>().PrimaryActions.OnActionCompleted();
        }

        // Counts every finished cast, whether issued by the player or not.
        PowerSlotRef.TimesUsedThisCombat++;

        if (this.IsConsumable)
        {
            // With 3 charges a cast leaves 2; with 1 charge it leaves 0 and the slot is removed
            // below.
            this.PowerSlotRef.Charges--;
            if (PowerSlotRef.Charges <= 0)
            {
                // The slot is removed from args.Caster's powers, so the consumable disappears from
                // that creature.
                args.Caster.GetComponent<Creature>().Powers.Remove(this.PowerSlotRef);
            }
        }
        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }

    /// <summary>
    /// Try to find a path to use given card (correct cell, no obstacles like enemies or traps)
    /// </summary>
    /// <param name="caster"></param>
    /// <param name="targetLocation"></param>
    /// <param name="usePowerFromTile"></param>
    /// <returns></returns>
    private AStarSearchQuery ResolveMovementToUsePower(MapObject caster, Vector2Int targetLocation, Vector2Int? usePowerFromTile)
    {
        // Hero casters may path through allies; any other team plans around them.
        PathSearchStyleId style = PathSearchStyleId.NoWalkingOverAllies;
        if (caster.GetComponent<Creature>().Team == CreatureTeamId.Heroes)
        {
            style = PathSearchStyleId.WalkOverAllies;
        }

        switch (HowToTarget.TargetAcquire)
        {
            // Neither Use nor VerifyCaRun asks for a path in this mode.
            case PowerTargetAcquireId.None:
                throw new Exception("should never come here");
            case PowerTargetAcquireId.AdjacentManualFromPositionAndDirection:
            case PowerTargetAcquireId.AdjacentManualSelectTargetAndFromPosition:
            case PowerTargetAcquireId.AdjacentAutomatic:
                // With a chosen cast cell, the path goes to that cell; a secret door there or a
                // cell the caster cannot stand on yields null.
                if (usePowerFromTile.HasValue)
                {
                    SecretDoor secretDoorOnCastFromCell = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<SecretDoor>(usePowerFromTile.Value, true);
                    if (secretDoorOnCastFromCell != null)
                    {
                        return null;
                    }
                    // When the caster cannot stand there, control falls to the break and the
                    // method returns null.
                    if (Queries.CanCreatureStandOnTile(caster, usePowerFromTile.Value, true))
                    {
                        return Queries.FindPathTo(caster, usePowerFromTile.Value, style);
                    }
                }
                else
                {
                    // Without a chosen cell, the shortest path to any cell adjacent to the target
                    // is used.
                    return Queries.GetShortestPath(caster, targetLocation, Queries.AdjacentCells, style);
                }
                break;
            case PowerTargetAcquireId.MoveToTargetLocation:
                // MoveToTargetLocation walks onto the target cell itself, so a secret door there
                // blocks it.
                SecretDoor secretDoorOnTargetLocation = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<SecretDoor>(targetLocation, true);
                if (secretDoorOnTargetLocation != null)
                {
                    return null;
                }
                return Queries.FindPathTo(caster, targetLocation, style);
            case PowerTargetAcquireId.CreatureAndTargetLocation:
            case PowerTargetAcquireId.TargetLocationAndPositionToMove:
                // These modes require UseFromPosition; reading Value without one throws
                // InvalidOperationException. VerifyCaRun reaches this branch only after checking
                // HasValue.
                Vector2Int target = usePowerFromTile.Value;
                SecretDoor secretDoorOnTarget = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<SecretDoor>(target, true);
                if (secretDoorOnTarget != null)
                {
                    return null;
                }
                return Queries.FindPathTo(caster, target, style);
        }


        // Other acquire modes return null, which both callers treat as no path found.
        return null;
    }
    
    /// <summary>
    /// Called when the walk cannot be completed; the cast never starts, so ActiveEvents, the use
    /// count and charges stay as they were.
    /// </summary>
    private void OnMoveFailed()
    {
        Debug.Log("OnMoveFailed");
    }

    /// <summary>
    /// Resumes the cast once the caster reaches the cast position.
    /// </summary>
    private void OnMoveSuccess()
    {
        StartCoroutine(PlayCastAnimationIfRequiredAndUse(StoredUsePowerArgs));
    }

    /// <summary>
    /// Runs the effect of the power once the caster is in position and the cast animation has triggered.
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    protected virtual IEnumerator UseRoutine(UsePowerArgs args)
    {
        yield break;
    }


    /// <summary>
    /// The Use function has it's own logic since there's no guarantee the power implementation using this function will
    /// make use of all parameters, eg a power that has a target may not use the direction.
    /// Verify if the arguments are valid. Can be called from the UI/whenever to double about this action
    /// Also used by the AI to double check before doing an action
    /// </summary>
    /// <param name="args"> The given args</param>
    /// <param name="errors"> The list of errors (nothing to do, no mana etc)</param>
    public virtual void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        List<PowerCastingRequiredStateId> requiredStates = new List<PowerCastingRequiredStateId>();
        // A null or empty RequiredStates array adds no state checks.
        if (HowToTarget.RequiredStates != null && HowToTarget.RequiredStates.Length > 0)
        {
            requiredStates.AddRange(HowToTarget.RequiredStates);
        }

        // State failures do not stop the checks below, so they may be reported together with path
        // errors.
        VerifyStates(requiredStates, errors, args);

        Creature caster = args.Caster.GetComponent<Creature>();
        // if it's an attack, verify if the caster already did an action
        if (args.IsPlayerAction && this.Group == CardGroupId.AttackCard && !caster.PrimaryActions.HasActionsLeft)
        {
            // Returns before the path checks, so this is the last error added in that case.
            errors.Add(FunctionResultId.ErrActionAlreadyDone);
            return;
        }

        // Mirrors the path checks in Use's moving branches; modes not listed here add no path
        // errors.
        switch (HowToTarget.TargetAcquire)
        {
            case PowerTargetAcquireId.AdjacentManualSelectTargetAndFromPosition:
            case PowerTargetAcquireId.AdjacentManualFromPositionAndDirection:
            case PowerTargetAcquireId.AdjacentAutomatic:
                // Skips the path search when the caster can already cast where it stands.
                if (!HelperCanCastFromCurrentPositionWithoutMoving(args))
                {
                    // try to find a path. It should not matter if we are standing in a position
                    AStarSearchQuery searchQuery = ResolveMovementToUsePower(args.Caster, args.TargetPosition, args.UseFromPosition);
                    if (searchQuery == null || searchQuery.CalculatedPath.Count < 2)
                    {
                        // Returns at once, so a missing path is never paired with a path-length
                        // error.
                        errors.Add(FunctionResultId.ErrNoPathFound);
                        return;
                    }
                    //verify if it is more squares than allowed to move
                    if (searchQuery != null && searchQuery.CalculatedPath.Count - 1 > args.Caster.GetComponent<Creature>().PrimaryActions.MaxSquaresToMovePerAction)
                    {
                        errors.Add(FunctionResultId.ErrPathHasTooManyNodes);
                    }
                }
                break;
            // For these modes a chosen cast cell outside the owner's footprint must be standable
            // and reachable within one move; a cell inside the footprint needs no check.
            case PowerTargetAcquireId.MoveToTargetLocation:
            case PowerTargetAcquireId.CreatureAndTargetLocation:
            case PowerTargetAcquireId.TargetLocationAndPositionToMove:
                if (args.UseFromPosition.HasValue)
                {
                    //if the cell we are casting from is not within the caster
                    if (!Queries.IsCellWithinArea(args.UseFromPosition.Value, OwnerRef.GridPosition.x, OwnerRef.GridPosition.y, OwnerRef.Size.x, OwnerRef.Size.y))
                    {
                        if(!Queries.CanCreatureStandOnTile(OwnerRef,args.UseFromPosition.Value, true))//cant stand on this square
                        {                            
                            errors.Add(FunctionResultId.ErrCannotWalkCell);
                            // Leaves the switch, skipping the path search, since no path can end
                            // on that cell.
                            break;
                        }

                        //try to find a path
                        AStarSearchQuery searchQuery = ResolveMovementToUsePower(args.Caster, args.TargetPosition, args.UseFromPosition);
                        if (searchQuery == null || searchQuery.CalculatedPath.Count < 2)
                        {
                            errors.Add(FunctionResultId.ErrNoPathFound);
                            break;
                        }
                        //verify if it is more squares than allowed to move
                        if (searchQuery != null && searchQuery.CalculatedPath.Count - 1 > OwnerRef.GetComponent<Creature>().PrimaryActions.MaxSquaresToMovePerAction)
                        {
                            // The limit here is taken from OwnerRef's Creature, the mover in Use's
                            // matching branch.
                            errors.Add(FunctionResultId.ErrPathHasTooManyNodes);
                        }
                    }
                }
                else if (HowToTarget.TargetAcquire == PowerTargetAcquireId.MoveToTargetLocation && !HelperCanCastFromCurrentPositionWithoutMoving(args))
                {
                    //try to find a path to the target cell
                    AStarSearchQuery searchQuery = ResolveMovementToUsePower(args.Caster, args.TargetPosition, args.UseFromPosition);
                    // Without a cast cell only MoveToTargetLocation needs a path, to the target
                    // cell itself; the other two modes then cast in place and add nothing.
                    if (searchQuery == null || searchQuery.CalculatedPath.Count < 2)
                    {
                        errors.Add(FunctionResultId.ErrNoPathFound);
                        break;
                    }
                    //verify if it is more squares than allowed to move
                    if (searchQuery.CalculatedPath.Count - 1 > args.Caster.GetComponent<Creature>().PrimaryActions.MaxSquaresToMovePerAction)
                    {
                        errors.Add(FunctionResultId.ErrPathHasTooManyNodes);
                    }
                }
                break;
        }        
    }

    /// <summary>
    /// Each listed state is tested on its own and may add an error, so a state listed twice can add
    /// its error twice.
    /// </summary>
    private void VerifyStates(List<PowerCastingRequiredStateId> requiredStates, List<FunctionResultId> errors, UsePowerArgs args)
    {
        for (int i = 0; i < requiredStates.Count; i++)
        {
            if (requiredStates[i] == PowerCastingRequiredStateId.MustBeInCombat && CharacterTurnSystem.Instance.State != CharacterTurnSystem.TurnBasedStateId.Combat)
            {
                errors.Add(FunctionResultId.ErrWrongTurnBattle);
            }

            if (requiredStates[i] == PowerCastingRequiredStateId.MustNotBeInCombat && CharacterTurnSystem.Instance.State == CharacterTurnSystem.TurnBasedStateId.Combat)
            {
                errors.Add(FunctionResultId.ErrWrongTurnExploration);
            }

            // Vision holds when any cell of the caster's footprint, offset from the owner's
            // position, sees the target; a 2x2 caster tries four origins.
            if (requiredStates[i] == PowerCastingRequiredStateId.MustHaveVisionOfTarget)
            {
                bool hasVision = false;
                for (int w = 0; w < args.Caster.Size.x; w++)
                {
                    for (int h = 0; h < args.Caster.Size.y; h++)
                    {
                        Vector2Int outBlockPosition;
                        if (SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasVisionFromTo(OwnerRef.GridPosition + new Vector2Int(w, h), args.TargetPosition, out outBlockPosition))
                        {
                            hasVision = true;
                        }
                    }
                }

                if (!hasVision)
                {
                    errors.Add(FunctionResultId.ErrMustHaveVisionFromTargetCell);
                }
            }


            if (requiredStates[i] == PowerCastingRequiredStateId.MustHaveCharacter)
            {
                // Any creature on the target cell satisfies this state, whatever its team.
                Creature creature = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(args.TargetPosition);
                if (creature == null)
                {
                    errors.Add(FunctionResultId.ErrMustHaveCharacter);
                }
            }

            if (requiredStates[i] == PowerCastingRequiredStateId.MustTargetDirectly)
            {
                Creature creature = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(args.TargetPosition);
                // An empty target cell passes; only a creature that refuses direct targeting
                // fails.
                if (creature != null)
                {
                    if (!creature.CanBeTargetedDirectly())
                    {
                        errors.Add(FunctionResultId.ErrMustTargetDirectly);
                    }
                }
            }

            if (requiredStates[i] == PowerCastingRequiredStateId.CannotTargetSelf)
            {
                // A target inside the owner's footprint fails this state.
                if (Queries.IsCellWithinArea(args.TargetPosition, OwnerRef.GridPosition.x, OwnerRef.GridPosition.y, OwnerRef.Size.x, OwnerRef.Size.y))
                {
                    errors.Add(FunctionResultId.ErrMustHaveCharacter);
                }
            }

            //Verify if the target is standable for the caster (if it's holding an item)
            if (requiredStates[i] == PowerCastingRequiredStateId.FloorCreatureCanStandOn)
            {
                if(!Queries.CanCreatureStandOnTile(OwnerRef,args.TargetPosition,true))//cant stand on this square
                {
                    errors.Add(FunctionResultId.ErrCannotWalkCell);
                }
            }
            // The check starts from UseFromPosition when given, otherwise from the owner's
            // position, offset by each footprint cell.
            if (requiredStates[i] == PowerCastingRequiredStateId.LineOfSightFromCastPositionToTargetPosition)
            {
                // Apply offset to caster position if necessary
                Vector2Int casterPosition = OwnerRef.GridPosition;
                if (args.UseFromPosition != null)
                {
                    casterPosition = args.UseFromPosition.Value;
                }

                Vector2Int outBlockingPostion;
                bool hasBlock = false;

                // With several targets, any origin that cannot see any target sets the flag and
                // adds ErrNoLineOfSight.
                if (args.NTargets != null && args.NTargets.Count > 0)
                {
                    // Verify line-of-sight to all target tiles
                    for (int j = 0; j < args.NTargets.Count; j++)
                    {
                        for (int w = 0; w < args.Caster.Size.x; w++)
                        {
                            for (int h = 0; h < args.Caster.Size.y; h++)
                            {
                                // Check for a blocker from the caster position to the target position
                                if (!SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasVisionFromTo(casterPosition + new Vector2Int(w, h), args.NTargets[j], out outBlockingPostion))
                                {
                                    hasBlock = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (hasBlock)
                    {
                        errors.Add(FunctionResultId.ErrNoLineOfSight);
                    }
                }
                else
                {
                    // Verify a single point for line-of-sight
                    for (int w = 0; w < args.Caster.Size.x; w++)
                    {
                        for (int h = 0; h < args.Caster.Size.y; h++)
                        {
                            // Check for a blocker from the caster position to the target position
                            if (SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasVisionFromTo(casterPosition + new Vector2Int(w, h), args.TargetPosition, out outBlockingPostion))
                            {
                                hasBlock = true;
                                break;
                            }
                        }
                    }
                    // In this branch the flag is set when a footprint cell does see
                    // TargetPosition, so the error is added only when none of them do.
                    if (!hasBlock)
                    {
                        errors.Add(FunctionResultId.ErrNoLineOfSight);
                    }
                }
            }

            if(requiredStates[i] == PowerCastingRequiredStateId.MustBeAdjacent)
            {
                // With a cast cell, adjacency is tested between the Floor objects on the target
                // and cast cells; if either cell has no Floor, no error is added.
                if (args.UseFromPosition != null)
                {
                    Floor floorAtTargetPos = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Floor>(args.TargetPosition);                    
                    Floor floorAtUsePos = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Floor>(args.UseFromPosition.Value);
                    if(floorAtTargetPos != null && floorAtUsePos != null)
                    {
                        if (!Queries.IsTargetAdjacentTo(floorAtTargetPos.GetComponent<MapObject>(), floorAtUsePos.GetComponent<MapObject>()))
                        {
                            errors.Add(FunctionResultId.ErrNotAdjacent);
                        }
                    }
                }
                else
                {
                    // Without one, the target's Floor is tested against the owner; a target cell
                    // with no Floor adds no error.
                    Floor floorAtTargetPos = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Floor>(args.TargetPosition);
                    if (floorAtTargetPos != null && !Queries.IsTargetAdjacentTo(floorAtTargetPos.GetComponent<MapObject>(), OwnerRef))
                    {
                        errors.Add(FunctionResultId.ErrNotAdjacent);
                    }
                }

            }

            if (requiredStates[i] == PowerCastingRequiredStateId.OnlyOneInstanceActive)
            {
                Debug.Log("NOT IMPLEMENTED");
            }
            
            if (requiredStates[i] == PowerCastingRequiredStateId.MustHaveEnemyCreaturesInMyVision)
            {
                Debug.Log("NOT IMPLEMENTED");
            }
        }
    }

    // Play Template's spell cast animation if one is in use.
    protected IEnumerator PlaySpellCastAnimationIfAny(MapObject caster)
    {
        // The caster needs a CreatureClothes component among its children.
        CreatureClothes hasTemplate = caster.GetComponentInChildren<CreatureClothes>();
        // The cast sound plays in both branches; with an animation it is delayed until the
        // animation's trigger point.
        if (UsesCastAnimation && hasTemplate.SpineAnimationRef != null && !string.IsNullOrEmpty(hasTemplate.SpineAnimationRef.CastSpellAnimation))
        {
            hasTemplate.SpineAnimationRef.PlayCastSpell();
            yield return null;
            // Polled once per frame; until the trigger is reported, this coroutine and the cast
            // awaiting it do not finish.
            while (!hasTemplate.SpineAnimationRef.IsCastSpellTrigger())
            {
                yield return null;
            }
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(OnCastPowerSfx);
        }
        else
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(OnCastPowerSfx);
        }
    }

    // Play Template's spell cast animation if one is in use.
    protected IEnumerator PlaySpellCastAnimationImediatelyOnly(MapObject caster, float normalizedTriggerTime)
    {
        // Unlike PlaySpellCastAnimationIfAny, this ignores UsesCastAnimation, waits for the given
        // normalizedTriggerTime and plays no sound; without a cast animation it ends at once.
        CreatureClothes hasTemplate = caster.GetComponentInChildren<CreatureClothes>();
        if (hasTemplate.SpineAnimationRef != null && !string.IsNullOrEmpty(hasTemplate.SpineAnimationRef.CastSpellAnimation))
        {        
            hasTemplate.SpineAnimationRef.PlayCastSpell();
            yield return null;
            while (!hasTemplate.SpineAnimationRef.IsCastSpellTrigger(normalizedTriggerTime))
            {
                yield return null;
            }
        }
    }    

    /// <summary>
    /// Returns a string that tells the user what the current power will do.
    /// </summary>
    /// <returns></returns>
    public virtual string GetDescriptionLocalKey()
    {
        // Returns the key stored in Description; subclasses may build a different key.
        return Description;
    }

    public virtual string GetTooltipDescription(string baseText)
    {
        // The base version returns the text unchanged; BaseWeaponPower fills it with its Damage
        // component's tooltip format.
        return baseText;
    }

    public virtual string GetHoverTooltipDescription(string baseText, Creature hoverCreature)
    {
        return baseText;
    }



    /// <summary>
    /// Initialize the power, giving access to things like the Owner if they change.
    /// </summary>
    public abstract void Initialize();





    /// <summary>
    /// Returns if the power is considered a weapon card
    /// </summary>
    /// <returns></returns>
    public bool IsWeaponCard()
    {
        // True when this GameObject also carries any of the three weapon power components.
        if (GetComponent<WeaponPower>() != null ||
            GetComponent<WeaponRangedPower>() != null ||
            GetComponent<ExplosiveRangedPower>() != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns if the power is considered a weapon card
    /// </summary>
    /// <returns></returns>
    public bool IsDefaultNormalWeaponCard()
    {
        // Uses the same three component checks as IsWeaponCard.
        if (GetComponent<WeaponPower>() != null ||
            GetComponent<WeaponRangedPower>() != null ||
            GetComponent<ExplosiveRangedPower>() != null)
        {
            return true;
        }
        return false;
    }



    /// <summary>
    /// Apply knockback, returns true if successfull 
    /// </summary>
    public static bool ApplyKnockback(MapObject caster,MapObject targetCreature,int distance)
    {
        //Get Direction 
        Vector2Int dir = Queries.GetDirection(caster.GridPosition,targetCreature.GridPosition);

        // The push direction runs from caster to target, so the target is moved away from the
        // caster.
        return ApplyKnockback(targetCreature,dir,distance);
    }

    /// <summary>
    /// Apply knockback, returns true if successfull 
    /// </summary>
    public static bool ApplyKnockback(MapObject creature, Vector2Int direction, int distance)
    {
        // First advances one cell at a time until a path blocker or the distance is reached, then
        // steps back until the end cell is standable. Example: distance 3 with a blocker on the
        // third cell gives 2 cells; if that second cell is unstandable but the first is, the push
        // is 1 cell.
        Vector2Int static_origin = creature.GridPosition;
        Vector2Int dest = static_origin;
        int walkableDistance = 0;

        //Figure out how much the creature can walk. 
        for (int i = 0; i < distance; i++)
        {
            if (!Map.Instance.MapAreaRef.HasPathBlockerAt(dest + direction))
            {
                dest += direction;
                walkableDistance += 1;
            }
            else
            {
                break;
            }
        }

        //Ensure the creature won't end up in a nonwalkable area- eg: for harrier eagles wings
        int walkableDistance_loop = walkableDistance;
        // At most walkableDistance steps back, so the loop never retreats past the origin; backing
        // all the way leaves 0.
        for (int i = 0; i < walkableDistance_loop; i++)
        {
            if (Queries.CanCreatureStandOnTile(creature, dest, true))
            {
                break;
            }
            //Else, Backforward
            dest -= direction;
            walkableDistance -= 1;
        }
        // A distance of zero or less, or a push blocked at once, returns false and leaves the
        // creature unmoved.
        if (walkableDistance <= 0)
            return false;//We're blocked

        // The animation is started with the final distance before the map position is updated to
        // the destination.
        creature.GetComponent<MapObjectAnimations>().MoveWithDirection(direction, walkableDistance);
        Map.Instance.MapAreaRef.ChangeMapObjectPosition(creature, dest);

        return true;
    }

    /// <summary>
    /// Add a reference to his power at the CREATURE power vault, so that it will keep itself active
    /// over time
    /// </summary>
    protected void AddAsActiveStatusPower()
    {
        // Registers on the owner's Creature; RemoveAsActiveStatusPower undoes it.
        OwnerRef.GetComponent<Creature>().ActiveStatusPowersForReference.Add(this);
    }

    /// <summary>
    /// Remove the reference
    /// </summary>
    protected void RemoveAsActiveStatusPower()
    {
        OwnerRef.GetComponent<Creature>().ActiveStatusPowersForReference.Remove(this);
    }

    /// <summary>
    /// Add a reference to his power at the CREATURE power vault, so that it will keep itself active
    /// over time
    /// </summary>
    protected void AddAsActiveStatusPower(Creature target)
    {
        // The same registration on a given creature instead of the owner.
        target.ActiveStatusPowersForReference.Add(this);
    }

    /// <summary>
    /// Remove the reference
    /// </summary>
    protected void RemoveAsActiveStatusPower(Creature target)
    {
        target.ActiveStatusPowersForReference.Remove(this);
    }

    protected Creature HelperIsCreatureAndAllyAt(MapObject caster,Vector2Int target)
    {
        // Returns the creature on the target cell only when it shares the caster's team; an enemy
        // or an empty cell gives null.
        Creature creature = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(target);
        
        if(creature != null)
        {
            if (creature.Team == caster.GetComponent<Creature>().Team)
            {
                return creature;
            }
        }
        return null;
    }

    protected Vector2Int? GetAdjacentAttackCell(Creature requiredTarget)
    {
        Vector2Int? output = null;
        // Scans a box one cell wider than the owner on every side, skipping only its four corners,
        // so cells inside the footprint are visited too. For a 1x1 owner that is 5 cells: the four
        // orthogonal neighbours and its own cell.
        for (int w = -1; w <= OwnerRef.Size.x; w++)
        {
            for (int h = -1; h <= OwnerRef.Size.y; h++)
            {
                //Ensure we're scanning around the creature, not at it's position, or it's width end
                if (w == -1 && h == -1)
                {
                    continue;
                }
                if (w == OwnerRef.Size.x && h == -1)
                {
                    continue;
                }
                if (w == -1 && h == OwnerRef.Size.y)
                {
                    continue;
                }
                if (w == OwnerRef.Size.x && h == OwnerRef.Size.y)
                {
                    continue;
                }

                Vector2Int scanPos = OwnerRef.GridPosition + new Vector2Int(w, h);
                //If we're in board size
                if (Map.Instance.IsWithinBoardSize(scanPos))
                {
                    //If we're next to the requested target, return posiitons that would work
                    if (Queries.HasCreatureInTargetPosition(scanPos) == requiredTarget)
                    {
                        // Later matches overwrite earlier ones, so the last matching cell in scan
                        // order is returned; null if none match.
                        output = scanPos;
                    }
                }
            }
        }
        return output;
    }

    /// <summary>
    /// Inspector-serialized targeting rules read by Use, VerifyCaRun and the path resolver.
    /// </summary>
    [Serializable]
    public class UsePowerTargetData
    {
        public PowerCastingTypeId CastType;
        public PowerTargetAcquireId TargetAcquire;
        public PowerCastingRequiredStateId[] RequiredStates;
        public int NTargets;
        /// <summary>
        /// Lets adjacent modes target a cell inside the caster's own footprint without moving.
        /// </summary>
        public bool AlsoAllowSelfCast;

        /// <summary>
        /// Return if the power requires a given state. Simple helper for vanity 
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public bool HasRequiredState(PowerCastingRequiredStateId state)
        {
            // Returns on the first match, so a state listed several times still yields true.
            for (int i = 0; i < RequiredStates.Length; i++)
            {
                if (RequiredStates[i] == state)
                {
                    return true;
                }
            }
            return false;
        }
    }

 
}

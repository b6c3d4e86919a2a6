/*
 * Defines the argument objects passed through events for powers, searches, weapon attacks,
 * movement, interaction and reveal checks. Each one derives from the empty EventArguments base, so
 * handlers receive the base and cast it, as Search overrides do with SearchArgs. Every list field
 * starts as an empty list, so a new object never has a null list. WeaponAttackArgs also records
 * which modifiers apply to which defender.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class EventArguments
{

}

public class AiWillUsePowerArgs : EventArguments
{
    public UsePowerArgs PowerArgs;
    public BasePower PowerInstanceRef;
    public MapObject Caster;
}

/// <summary>
/// Used for powers to interact with each other, and record data
/// </summary>
public class UsePowerArgs : EventArguments
{
    public CreatureTeamId TeamDuringDamageEvent;
    public List<PowerModifierId> Events = new List<PowerModifierId>();
    public Vector2Int? UseFromPosition;//override
    public List<Vector2Int> NTargets = new List<Vector2Int>();
    public Vector2Int TargetPosition;
    public bool IsPlayerAction;
    public MapObject Caster;
    public Vector2Int? Direction;
}

public class PrepareToAttackTargetArgs: EventArguments
{
    public MapObject Target;
}

public class SearchArgs : EventArguments
{
    public Creature CreatureRef;
}

public class UseWeaponPowerArgs : EventArguments
{
    public Vector2Int TileToAttack;
    public AStarSearchQuery UseExistingPathQuery;
}

public class WeaponAttackArgs : EventArguments
{
    public List<Creature> Defenders = new List<Creature>();
    /// <summary>
    /// I.E. Haste attack
    /// </summary>
    public List<PowerModifierId> AttackModifiers = new List<PowerModifierId>();
    public List<CreatureModifierPairData> DefenderModifiers = new List<CreatureModifierPairData>();

    public MapObject Attacker;
    public int Amount;
    public DamageId Id;
    public BasePower PowerUsed;
    public float AnimationTimeLength;
    
    /// <summary>
    /// Duplicates are not checked, so adding the same pair twice stores two entries; HasModifier
    /// still just reports true.
    /// </summary>
    public void AddDefenderModifier(Creature c, PowerModifierId modifier)
    {
        DefenderModifiers.Add(new CreatureModifierPairData()
        {
            CreatureRef = c,
            Id = modifier
        });
    }

    /// <summary>
    /// Linear scan that needs both the modifier and the same creature reference; a modifier
    /// recorded for another defender does not count.
    /// </summary>
    public bool HasModifier(Creature c, PowerModifierId modifier)
    {
        for (int i = 0; i < DefenderModifiers.Count; i++)
        {
            if (DefenderModifiers[i].Id == modifier &&
                DefenderModifiers[i].CreatureRef == c)
            {
                return true;
            }
        }

        return false;
    }

    public class CreatureModifierPairData
    {
        public Creature CreatureRef;
        public PowerModifierId Id;
    }
}

public class MovePowerArgs : EventArguments
{
    public Vector2Int TargetPoint;
    public AStarSearchQuery UseExistingQuery;
    public System.Action OnCompletedSuccesfully;
    public System.Action OnCompletedFailed;
    public bool WalkOverAllies;
    public bool IsPlayerAction;

    public EventArguments Args;
}

public class InteractArgs : EventArguments
{
    public Vector2Int TargetPoint;
    public Vector2Int UseFromPosition;
    public bool IsPlayerAction;
}

public class MoveStepArgs : EventArguments
{
    public bool InterruptMovement;
    public MapObject CreatureRef;
    public List<Coroutine> WaitForRoutineToCompleteBeforeContinue = new List<Coroutine>();
}

public class ShouldBeRevealedArgs : EventArguments
{
    /// <summary>
    /// Starts true; ExitArrowTile.OnRoomIsRevealing sets it to false when a Door occupies the same
    /// cell.
    /// </summary>
    public bool Reveal = true;
}

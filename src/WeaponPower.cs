/*
 * Plays a melee weapon attack and damages the creatures in a line of cells in front of the owner.
 * UseRoutine blocks the turn system through ActiveEvents and gathers creatures up to
 * WeaponAttackDistance cells away. It then steps through lunge, hit, damage, retract and
 * completion, passing one shared WeaponAttackArgs to the defenders' callbacks at each stage and to
 * the attacker's callback at the end. Subclasses can add per-defender effects through OnHit, which
 * runs right after each defender's hit callback and before any damage is dealt.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;

public class WeaponPower : BaseWeaponPower
{
    /// <summary>
    /// Fraction of the way toward the neighbouring cell that the attacker faces and the camera
    /// shifts; 0.1 means a tenth of one cell step.
    /// </summary>
    public float ForwardMovementPercent = 0.1f;
    /// <summary>
    /// This and AttackBackwardLength are only reported to listeners as AnimationTimeLength; the
    /// lunge itself uses the CreatureAnimations timings.
    /// </summary>
    public float AttackForwardLength = 0.1f;
    public float AttackBackwardLength = 0.1f;
    public int WeaponAttackDistance = 1;
    public float DelayAfterAttackForward;
    public float ShakeAmplitude;
    public float ShakeFrequency;
    public float ShakeDuration;
    public WeaponTypeId WeaponType;

    public override void Initialize()
    {

    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        Creature creature = OwnerRef.GetComponent<Creature>();
        Creature creatureToAttack = Map.Instance.MapAreaRef.TileAt<Creature>(args.TargetPosition);
        Vector2Int attackDirection = Queries.GetDirectionSide( OwnerRef, args.TargetPosition);
        CharacterTurnSystem.Instance.ActiveEvents.Add(this); //This will block new actions while the attacking chain is going

        Damage damage = GetComponent<Damage>();

        Vector3 worldMovementTarget = Queries.GetRenderCoordinatesFromGridCell( OwnerRef.GridPosition + attackDirection);

        CreatureAnimations attackerAnimations = creature.GetComponent<CreatureAnimations>();
        List<Creature> directionAttackCreatures = new List<Creature>();

        //Gather Creatures
        for (int i =0; i< WeaponAttackDistance; i++)
        {
            // Each distance adds the next row in the same direction, so WeaponAttackDistance 2 on
            // a 1x1 owner collects up to two creatures in a line. Creatures are not filtered by
            // team here.
            GatherEnemiesInMyDirectionAndSize(directionAttackCreatures, args.TargetPosition, i+1);
        }

        //Look them
        Vector3 startPosition = OwnerRef.transform.position;
        // A point part of the way toward the neighbouring cell, used both for the attacker's
        // facing and as the camera offset.
        Vector3 attackerPosition = Vector3.Lerp(OwnerRef.transform.position, worldMovementTarget, ForwardMovementPercent);
        OwnerRef.GetComponent<CreaturePresentation>().LookAt(attackerPosition);

        WeaponAttackArgs weaponAttackResult = new WeaponAttackArgs();
        weaponAttackResult.Attacker = OwnerRef;
        weaponAttackResult.AttackModifiers.AddRange( args.Events );
        if (args.IsPlayerAction) weaponAttackResult.AttackModifiers.Add(PowerModifierId.WeaponFuryTurnStarted);
        weaponAttackResult.AnimationTimeLength = AttackForwardLength;
        weaponAttackResult.Defenders.AddRange(directionAttackCreatures);
        weaponAttackResult.PowerUsed = this;

        for (int i = 0; i < directionAttackCreatures.Count; i++)
        {
            // Begin callbacks run before any animation, and each defender turns to face the
            // attacker's start position.
            directionAttackCreatures[i].GetComponent<MapObject>().OnWeaponBegin_IAmDefender?.Invoke(weaponAttackResult);
            directionAttackCreatures[i].GetComponent<CreaturePresentation>().LookAt(startPosition);
        }

        // Shifts the camera toward the lunge over the attack animation time; the retract step
        // moves it back to zero.
        WorldCameraDirectionEffect.Instance.transform.DOLocalMove(attackerPosition - startPosition, attackerAnimations.AttackTimeLength).SetEase(Ease.OutQuad);

        yield return StartCoroutine(attackerAnimations.AttackForwardAnimation(attackDirection));
        for (int i = 0; i < directionAttackCreatures.Count; i++)
        {
            // The damage step skips any defender the shared args mark as Blocked, so marks added
            // here by hit callbacks or OnHit take effect.
            directionAttackCreatures[i].GetComponent<MapObject>().OnWeaponHit_IAmDefender?.Invoke(weaponAttackResult);

            OnHit(directionAttackCreatures[i]);
        }

        //Wait for retraction happen
        weaponAttackResult.AnimationTimeLength = AttackBackwardLength;

        for (int i = 0; i < directionAttackCreatures.Count; i++)
        {
            if (!weaponAttackResult.HasModifier(directionAttackCreatures[i], PowerModifierId.Blocked))
            {
                directionAttackCreatures[i].GetComponent<Health>().ReceiveDamageSource(this, OwnerRef, args.TeamDuringDamageEvent);
                // WeaponKilled goes into the shared modifiers, so the retract and completion
                // callbacks can see that the attack killed a defender.
                if (directionAttackCreatures[i].GetComponent<Health>().IsDead) weaponAttackResult.AttackModifiers.Add(PowerModifierId.WeaponKilled);
            }
        }

        for (int i = 0; i < directionAttackCreatures.Count; i++)
        {
            directionAttackCreatures[i].GetComponent<MapObject>().OnWeaponHitRetract_IAmDefender?.Invoke(weaponAttackResult);
        }

        WorldCameraDirectionEffect.Instance.transform.DOLocalMove(new Vector3(0,0,0), attackerAnimations.AttackRetractTimeLength).SetEase(Ease.InQuad);

        yield return StartCoroutine(attackerAnimations.AttackRetractAnimation(attackDirection));


        //Call Weapon Attack Completed
        for (int i = 0; i < directionAttackCreatures.Count; i++)
        {
            directionAttackCreatures[i].GetComponent<MapObject>().OnWeaponHitCompleted_IAmDefender?.Invoke(weaponAttackResult);
        }

        // The attacker's completion callback runs after every defender's completion callback, and
        // then the block is lifted.
        OwnerRef.OnWeaponHitCompleted_Attacker?.Invoke(weaponAttackResult);
        CharacterTurnSystem.Instance.ActiveEvents.Remove(this); //This will unlock the action that was blocked above
    }

    protected virtual void OnHit(Creature defender)
    {

    }

    /// <summary>
    /// Reads the row of cells at the given distance on the side facing tileToAttack, as wide as the
    /// owner, and appends creatures not already in the list. Size.x is used as the width on both
    /// axes. For a 2x2 owner facing right, distance 1 gives cells (+2,0) and (+2,1) from
    /// GridPosition, and distance 2 gives (+3,0) and (+3,1). A direction that matches none of the
    /// four sides adds nothing.
    /// </summary>
    protected void GatherEnemiesInMyDirectionAndSize(List<Creature> creatures, Vector2Int tileToAttack, int distance = 1)
    {
        Vector2Int dir = Queries.GetDirectionSide(OwnerRef, tileToAttack);
        int size = OwnerRef.Size.x; //Because is a square

        if (dir == Queries.BottomLeft_orLEFT)
        {
            Creature creature = null;
            for (int i =0; i< size; i++)
            {
                creature = Map.Instance.MapAreaRef.TileAt<Creature>(OwnerRef.GridPosition + new Vector2Int(-distance, i));
                if (creature != null)
                {
                    if (!creatures.Contains(creature)) creatures.Add(creature);
                }
            }
        }
        else if (dir == Queries.BottomRight_orBOTTOM)
        {
            Creature creature = null;
            for (int i = 0; i < size; i++)
            {
                // size + distance - 1 is the first row past the footprint when distance is 1.
                creature = Map.Instance.MapAreaRef.TileAt<Creature>(OwnerRef.GridPosition + new Vector2Int(i,size + distance-1));
                if (creature != null)
                {
                    if (!creatures.Contains(creature)) creatures.Add(creature);
                }
            }
        }
        else if (dir == Queries.TopLeft_orTOP)
        {
            Creature creature = null;
            for (int i = 0; i < size; i++)
            {
                creature = Map.Instance.MapAreaRef.TileAt<Creature>(OwnerRef.GridPosition + new Vector2Int(i, -distance));
                if (creature != null)
                {
                    if (!creatures.Contains(creature)) creatures.Add(creature);
                }
            }
        }
        else if (dir == Queries.TopRight_orRIGHT)
        {
            Creature creature = null;
            for (int i = 0; i < size; i++)
            {
                creature = Map.Instance.MapAreaRef.TileAt<Creature>(OwnerRef.GridPosition + new Vector2Int(size + distance -1, i));
                if (creature != null)
                {
                    if (!creatures.Contains(creature)) creatures.Add(creature);
                }
            }
        }

    }
}

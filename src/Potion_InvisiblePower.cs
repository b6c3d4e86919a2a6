/*
 * Makes one allied creature unable to be targeted directly until it next deals damage or combat
 * ends, and adds BonusAttackDamage to that attack. Initialize subscribes both handlers once, for
 * the object's lifetime. UseRoutine stores the creature in TargetCreature and gives it the
 * CannotBeTargetedDirectly state. OnBeforeApplyDamageSource checks every damage event and, when
 * the attacker is the stored creature's map object, raises the bonus, removes the state and
 * forgets the target. ExitCombat removes the state if a target is still stored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Potion_InvisiblePower : BasePower
{
    public Color PotionColor = Color.white;
    /// <summary>
    /// Only one creature is tracked at a time; null means no creature is currently invisible.
    /// </summary>
    private Creature TargetCreature;
    public int BonusAttackDamage;

    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);

        int badFunctionResultPlaceHolder = 0;


        if (HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition) == null)
        {
            errors.Add(FunctionResultId.BAD_NO_TARGET);
        }

        if (badFunctionResultPlaceHolder != 0)
        {
            errors.Add(FunctionResultId.FAILED_TILE_BLOCKED_BY_MAP_OBJECT);
        }
    }

    public override void Initialize()
    {
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
    }

    private void ExitCombat(EventArguments eventArgs)
    {
        // The null check stops a second removal after an attack has already ended the effect.
        if (TargetCreature != null)
        {
            TargetCreature.RemoveModifiedState(ModifiedStateId.CannotBeTargetedDirectly);
            TargetCreature = null;
        }
    }

    private void OnBeforeApplyDamageSource(EventArguments args)
    {
        DamageSourceEventArgs d = args as DamageSourceEventArgs;
        // The attacker is compared by map object, so only hits dealt by the stored creature count.
        if (TargetCreature != null && d.Attacker == TargetCreature.AsMapObject)
        {
            // Example: an event carrying BonusDamage 2 with BonusAttackDamage 3 leaves 5. Because
            // TargetCreature is then cleared, only the first hit gets the bonus.
            d.BonusDamage += BonusAttackDamage;
            TargetCreature.RemoveModifiedState(ModifiedStateId.CannotBeTargetedDirectly);
            TargetCreature = null;
        }
    }

    public override string GetTooltipDescription(string baseText)
    {
        // The placeholder shows BonusAttackDamage unchanged.
        return string.Format(baseText, BonusAttackDamage);
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

        // The target comes from TileAt here, not from the ally helper used in validation. A
        // second use clears the earlier target's state first.
        if (TargetCreature != null)
            TargetCreature.RemoveModifiedState(ModifiedStateId.CannotBeTargetedDirectly);
        // The false argument is passed through to TileAt as given.
        TargetCreature = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(args.TargetPosition, false);
        TargetCreature.AddModifiedState(ModifiedStateId.CannotBeTargetedDirectly);



        SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("DrinkPotionGeneric", TargetCreature.AsMapObject.transform.position + new Vector3(0f, -0.1f, 0f)).GetComponentInChildren<SpriteRenderer>().color = PotionColor;
        yield return null;
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);

    }
}

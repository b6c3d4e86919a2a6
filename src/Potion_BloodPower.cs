/*
 * Runs after a one-frame wait and finds the ally at the target position. It asks this object's
 * Healing component for its next value and hands that value to the target's Health component as a
 * heal source, crediting args.Caster and this power. VerifyCaRun accepts only positions where
 * HelperIsCreatureAndAllyAt finds an ally.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Heals an allied target by the amount of the Healing component.
/// </summary>
public class Potion_BloodPower : BasePower
{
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

    public override void Initialize() { }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {        
        // Adding to ActiveEvents before the yield keeps the power listed until the heal has been
        // applied.
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

        yield return null;
        Creature target = HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition);
        target.GetComponent<Health>().ReceiveHealSource(GetComponent<Healing>().GetNextHealingAndRoll(), args.Caster, this);

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }
}

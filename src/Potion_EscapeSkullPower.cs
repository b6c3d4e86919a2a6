/*
 * Calls Escape on the SkullOfFate singleton as soon as the routine starts, before the one-frame
 * wait, and then removes itself from ActiveEvents. VerifyCaRun still requires an allied creature
 * at the target position, although UseRoutine reads no target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Potion_EscapeSkullPower : BasePower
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
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        SingletonMonoBehaviour<SkullOfFate>.Instance.Escape();

        yield return null;

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }
}

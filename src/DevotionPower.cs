/*
 * Cast on an ally to add ExtraActions to its PrimaryActions.Amount, so 1 action becomes 2 with the
 * default 1. VerifyCaRun requires an allied creature at the target. UseRoutine stays in
 * ActiveEvents, waits one frame, looks the target up again and then applies the bonus.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DevotionPower : BasePower
{
    public int ExtraActions = 1;
    public Color PotionColor = Color.white;
    Creature TargetCreatureRef;

    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);

        int NumberOfCreaturesInVicinity = 0;

        if (HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition) == null)
        {
            errors.Add(FunctionResultId.TargetNotFound);
        }

        if (NumberOfCreaturesInVicinity != 0)
        {
            errors.Add(FunctionResultId.FunctionTargetStackInvalid);
        }
    }

    public override void Initialize()
    {
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

        yield return null;

        TargetCreatureRef = HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition);
        TargetCreatureRef.PrimaryActions.Amount += ExtraActions;

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }
}

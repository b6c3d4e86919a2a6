/*
 * Adds no effect of its own. Verification is left to the base class, and UseRoutine only keeps the
 * power in ActiveEvents for one frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Rune_BackpackPower : BasePower
{
    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);
	}

    public override void Initialize()
    {
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        yield return null;
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }
}

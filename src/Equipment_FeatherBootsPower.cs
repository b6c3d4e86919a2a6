/*
 * Adds no setup or checks of its own. Using it registers the power in the turn system's
 * ActiveEvents for one frame, then removes it.
 */
using System.Collections;
using System.Collections.Generic;using UnityEngine;

public class Equipment_FeatherBootsPower : BasePower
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
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        yield return null;
        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
	}
}

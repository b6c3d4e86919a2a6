/*
 * Has no effect of its own: using it only keeps it in the turn system's ActiveEvents for one
 * yielded frame.
 */
using System.Collections;
using System.Collections.Generic;

public class SkipTurnPower : BasePower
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

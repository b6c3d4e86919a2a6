using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Targets one ally and clears its movement and power ailments.
/// </summary>
public class Potion_AntiVenomPower : BasePower
{
	public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
	{
		base.VerifyCaRun(args, errors);
		
		// count stays 0, so only the invalid-target error can be added.
		int count = 0;
		
		if(HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition) == null)
		{
			errors.Add(FunctionResultId.PowerVerificationFailed_InvalidTargets);
		}
		
		if (count != 0)
		{
			errors.Add(FunctionResultId.PowerVerificationFailed_CancelledQuery);
		}
		
	}
	
	public override void Initialize()
    {
		
    }
	
	protected override IEnumerator UseRoutine(UsePowerArgs args)
	{
		// Kept registered for one frame so the turn system treats the use as in progress.
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this); // Without this we encounter issues with the master reordering the events.
		yield return null;
		Creature target = HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition);
		target.RemoveModifiedState(ModifiedStateId.CannotMove);
		target.RemoveModifiedState(ModifiedStateId.CannotUsePowers);

		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
	}
}

/*
 * Passes all of the owner's current health to every other ally as healing, then drops the owner to
 * zero health and raises its death event by hand.
 */
using System.Collections;
using System.Collections.Generic;

public class Rune_SacrificePower : BasePower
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
		List<Creature> allAllies = Queries.GetAllAllies(OwnerRef);
		allAllies.Remove(OwnerRef.GetComponent<Creature>());
		for (int i = 0; i < allAllies.Count; i++)
		{
			allAllies[i].GetComponentInChildren<CreatureClothes>();
			// Each ally receives the same amount, since the owner's health is read before Set(0);
			// an owner at 7 heals two allies by 7 each.
			allAllies[i].GetComponent<Health>().ReceiveHealSource(OwnerRef.GetComponent<Health>().Amount, OwnerRef, this);
		}
		OwnerRef.GetComponent<Health>().Set(0);
		// Set(0) is followed by a direct raise of OnHealthReachedZero, so death handlers such as
		// rebirth still run.
		OwnerRef.GetComponent<Health>().OnHealthReachedZero?.Invoke(new HealthChangedEventArgs());
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
	}
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gives one ally bonus damage on default weapon attacks until combat ends.
/// </summary>
public class Lady_BlessPower : BasePower
{
	public int BonusDamage = 5;
	
	Creature TargetCreatureRef;
	private List<Creature> TargetCreatureRefs = new List<Creature>();
	
	public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
	{
		base.VerifyCaRun(args, errors);
		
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
	
	/// <summary>
	/// Clears the status icons of every creature blessed since the last exit and drops both
	/// subscriptions.
	/// </summary>
	void ExitCombat(EventArguments args)
	{
		foreach (Creature target in TargetCreatureRefs)
		{
			RemoveAsActiveStatusPower(target);
		}
		TargetCreatureRefs.Clear();
		SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
		SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
	}
	
	public override string GetTooltipDescription(string baseText) // Use this for more accurate tooltips. Ignored if translated.
	{
        return string.Format(baseText, BonusDamage);
	}
	public override string GetHoverTooltipDescription(string baseText, Creature affectedUnit) // Use this for more accurate tooltips when hovering over a creature.
	{
		return string.Format(baseText, BonusDamage);
	}
	
	protected override IEnumerator UseRoutine(UsePowerArgs args)
	{
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this); // Without this we encounter issues with the master reordering the events.
		
		// Subscribed on the first use in a combat rather than in Initialize, and removed again in
		// ExitCombat.
		if (TargetCreatureRefs.Count == 0)
		{
			SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
			SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
		}
		
		TargetCreatureRef = HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition);
		TargetCreatureRefs.Add(TargetCreatureRef);
		
		AddAsActiveStatusPower(TargetCreatureRef);
		
		GameObject g = SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("Bless", TargetCreatureRef.transform.position + new Vector3(0f, -0.10f, 0f));
		
		// The turn system event is released only when the bless effect completes, not when this
		// routine ends.
		g.GetComponent<IVisualEffect>().OnCompleted += SpawnLoopEffect;
		
		
		yield return null;
	}
	
	/// <summary>
	/// Clearing OnCompleted removes every listener on that effect, not just this one.
	/// </summary>
	void SpawnLoopEffect(IVisualEffect fx, GameObject g)
	{
		fx.OnCompleted = null;
		
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
	}
	
	/// <summary>
	/// Runs for every staged attack, so it is filtered down to the blessed creature's default
	/// weapon card.
	/// </summary>
	void OnBeforeApplyDamageSource(EventArguments args) // Here we're subscribed to the event when an attack is staged but not yet applied. Apply any damage and bonus modifiers here.
	{
		DamageSourceEventArgs consData = args as DamageSourceEventArgs;

		if ( consData.Attacker != null && consData.Attacker.GetComponent<Creature>() != null)
		if (consData.CardUsed != null && consData.CardUsed.IsDefaultNormalWeaponCard())
		if (TargetCreatureRefs.Exists(c => c != null && consData.Attacker == c.AsMapObject))
		{
			consData.BonusDamage += BonusDamage;
		}
	}
}

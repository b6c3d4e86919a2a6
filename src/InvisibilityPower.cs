/*
 * Makes one creature unable to be targeted directly until it attacks or combat ends. UseRoutine
 * gives the creature on the target tile the CannotBeTargetedDirectly state and stores it in
 * TargetCreature. When that creature is the attacker of a staged hit, OnBeforeApplyDamageSource
 * adds BonusAttackDamage to the hit and removes the state. ExitCombat also removes it. Both paths
 * set TargetCreature back to null, so each invisibility ends at most once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InvisibilityPower : BasePower
{
	/// <summary>
	/// Holds the one creature made invisible by this power, and is null when none is.
	/// </summary>
	Creature TargetCreature;
	public int BonusAttackDamage;
	
	public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
	{
		base.VerifyCaRun(args, errors);
	}
	
	public override void Initialize()
	{
		SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
		SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
	}
	
	void ExitCombat(EventArguments eventArgs)
	{
		if (TargetCreature != null)
		{
			TargetCreature.RemoveModifiedState(ModifiedStateId.CannotBeTargetedDirectly);
			TargetCreature = null;
		}
	}
	
	void OnBeforeApplyDamageSource(EventArguments args)
	{
		DamageSourceEventArgs consData = args as DamageSourceEventArgs;

		// This runs on the staged hit, before damage applies, so the bonus lands on that same
		// attack. The first qualifying attack uses up the invisibility.
		if (TargetCreature != null && consData.Attacker == TargetCreature.AsMapObject)
		{
			consData.BonusDamage += BonusAttackDamage;
			TargetCreature.RemoveModifiedState(ModifiedStateId.CannotBeTargetedDirectly);
			TargetCreature = null;
		}
	}
	
	public override string GetTooltipDescription(string baseText) // Use this for more accurate tooltips. Ignored if translated.
	{
        return string.Format(baseText, BonusAttackDamage);
	}
	
	protected override IEnumerator UseRoutine(UsePowerArgs args)
	{
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
		
		// Only one target is tracked; using the power again clears the earlier target's state
		// before replacing the reference.
		if (TargetCreature != null)
			TargetCreature.RemoveModifiedState(ModifiedStateId.CannotBeTargetedDirectly);
		// VerifyCaRun adds no checks beyond the base class, so any creature on the tile is taken,
		// whatever its team.
		TargetCreature = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(args.TargetPosition, false);
		
		TargetCreature.AddModifiedState(ModifiedStateId.CannotBeTargetedDirectly);
		
		yield return null;
		
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
	}
}

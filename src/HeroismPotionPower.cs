/*
 * Grants an allied creature extra primary actions as a potion effect. VerifyCaRun rejects a target
 * tile that holds no allied creature. UseRoutine resolves the same tile again, adds ExtraActions
 * to that creature's primary action amount, and plays a drink effect tinted with PotionColor. The
 * power is listed in the turn system's active events for as long as the routine runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeroismPotionPower : BasePower
{
	/// <summary>
	/// Added to the target's PrimaryActions.Amount on each use and shown as {0} in the hover
	/// tooltip.
	/// </summary>
	public int ExtraActions = 1;
	public Color PotionColor = Color.white;
	
	Creature TargetCreatureRef;
	
	public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
	{
		base.VerifyCaRun(args, errors);
		
		int count = 0;
		
		// A null result from the ally lookup means the tile holds no creature on the caster's
		// side.
		if(HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition) == null)
		{
			errors.Add(FunctionResultId.PowerVerificationFailed_InvalidTargets);
		}
		
		if (count != 0)
		{
			errors.Add(FunctionResultId.PowerVerificationFailed_CancelledQuery);
		}
		
	}
	
	public override string GetHoverTooltipDescription(string baseText, Creature affectedUnit) // Use this for more accurate tooltips when hovering over a creature.
	{
        return string.Format(baseText, ExtraActions);
	}
	
	public override void Initialize()
    {
		
    }
	
	protected override IEnumerator UseRoutine(UsePowerArgs args)
	{
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this); // Without this we encounter issues with the master reordering the events.
		yield return null;
		
		// The target is looked up again here, after the first frame, instead of being carried over
		// from verification.
		TargetCreatureRef = HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition);
		
		TargetCreatureRef.PrimaryActions.Amount += ExtraActions;
		
		// The effect spawns 0.10 units below the creature's position, and its child sprite is then
		// recolored to PotionColor.
		GameObject g = SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("DrinkPotionGeneric", TargetCreatureRef.transform.position + new Vector3(0f, -0.10f, 0f));
		g.GetComponentInChildren<SpriteRenderer>().color = PotionColor;

		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
	}
}

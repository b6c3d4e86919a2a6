/*
 * Strikes a random number of visible enemies with lightning. UseRoutine rolls a count, picks that
 * many distinct enemies that can be targeted indirectly, and starts one delayed coroutine per
 * target. Each coroutine plays a sound, a screen shake and EffectPrefab. The effect's impact-frame
 * callback applies this power's damage to its creature, and its completion callback clears both
 * callbacks. The routine holds its active-event slot for a fixed two seconds after scheduling the
 * strikes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightingStorm : BasePower
{
	public GameObject EffectPrefab;
	/// <summary>
	/// The count is rolled with an upper bound of MaxTargets + 1, so MaxTargets itself can come up.
	/// For example, 2 and 4 give 2, 3 or 4 strikes.
	/// </summary>
	public int MinTargets;
	public int MaxTargets;
	/// <summary>
	/// The i-th strike waits i * DelayPerLighting. With 0.3, strikes start at 0, 0.3 and 0.6
	/// seconds.
	/// </summary>
	public float DelayPerLighting;
	
	List<GameObject> CreaturesCalled = new List<GameObject>();
	
	public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
	{
		base.VerifyCaRun(args, errors);
		
		// Verification fails when no visible enemy can be targeted indirectly. The target location
		// plays no part in this check.
		if (GetPotentialListOfTargets(OwnerRef, args.TargetPosition).Count == 0)
		{
			errors.Add(FunctionResultId.PowerVerificationFailed_CancelledQuery);
		}
	}

	public override string GetTooltipDescription(string baseText) // Use this for more accurate tooltips. Ignored if translated.
	{
        return string.Format(baseText, GetComponent<Damage>().GetTooltipFormat(), string.Format("{0}-{1}", MinTargets, MaxTargets));
	}

	public override void Initialize()
    {
    }
    
	protected override IEnumerator UseRoutine(UsePowerArgs args)
	{
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this); // Without this we encounter issues with the master reordering the events.
		
		List<Creature> allAvailableTargets = GetPotentialListOfTargets(OwnerRef, args.TargetPosition);
		
		int randomTargets = RNG.Next(MinTargets, MaxTargets + 1);
		
		if (SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild)
			randomTargets = 4; // 4 Maximum targets in the video.
		
		for (int i = 0; i < randomTargets; i++)
		{
			// With fewer candidates than the rolled count, the loop stops early. A roll of 4
			// against 2 enemies strikes only those 2.
			if (allAvailableTargets.Count == 0)
				break;
			
			int index = RNG.Next(0, allAvailableTargets.Count);
			
			Creature target = allAvailableTargets[index];
			
			// Removing the chosen creature from the candidates keeps any enemy from being struck
			// twice in one cast.
			allAvailableTargets.Remove(target);
			
			CreaturesCalled.Add(target.gameObject);
			
			StartCoroutine(SpawnLighting(target, i * DelayPerLighting));
			
			yield return null;
		}
		
		// The two-second wait does not depend on DelayPerLighting or on the number of targets.
		yield return new WaitForSeconds(2f);
		
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
	}
	
	List<Creature> GetPotentialListOfTargets(MapObject caster, Vector2Int targetLocation)
	{
		List<Creature> validTargets = new List<Creature>();
		
		List<Creature> candidates = Queries.GetAllVisibleEnemies(caster);
		
		for (int i = 0; i < candidates.Count; i++)
		{
			if (candidates[i].CanBeTargetedIndirectly())
				validTargets.Add(candidates[i]);
		}
		
		return validTargets;
	}
	
	IEnumerator SpawnLighting(Creature target, float delay)
	{
		if (delay > 0f)
			yield return new WaitForSeconds(delay);
		
		SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
		
		if (SingletonMonoBehaviour<VisualEffectsManagement>.Instance != null)
			SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("DefaultShakeEffect", Vector2.zero);
		
		// The effect is placed at the creature's local position, offset by its DamageReportRoot's
		// local position when that root exists.
		Vector3 position = target.transform.localPosition;
		
		if (target.GetComponent<CreaturePresentation>().DamageReportRoot != null)
			position += target.GetComponent<CreaturePresentation>().DamageReportRoot.transform.localPosition;
		
		GameObject fx = SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect(EffectPrefab, position);
		
		fx.GetComponent<VisualEffectClientObject>().ActionGameObjectAffected = target.gameObject;
		// Damage is dealt at the effect's impact frame, not when the effect spawns.
		fx.GetComponent<VisualEffectClientObject>().OnImpactFrameReached = OnImpact;
		fx.GetComponent<VisualEffectClientObject>().OnCompleted = OnCompleted;
	}
	
	void OnImpact(GameObject fx, GameObject creature)
	{
		creature.GetComponent<Health>().ReceiveDamageSource(this, OwnerRef, null);
	}
	
	void OnCompleted(IVisualEffect fx, GameObject creature)
	{
		(fx as Component).GetComponent<VisualEffectClientObject>().OnImpactFrameReached = null;
		(fx as Component).GetComponent<VisualEffectClientObject>().OnCompleted = null;
		
		// Each struck creature's entry in CreaturesCalled is removed once its effect completes.
		CreaturesCalled.Remove(creature);
	}
}

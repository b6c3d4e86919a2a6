/*
 * When the owner blocks a default weapon attack, queues a waiting event. Once the turn system runs
 * that event, the owner counterattacks the attacker with its first weapon, but only if the
 * attacker is still alive and adjacent.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParryPower : BasePower
{
	public override void Initialize()
    {
		SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnAfterReceiveDamageSource, OnAfterReceiveDamageSource, this);
    }
	
	void OnAfterReceiveDamageSource(EventArguments args)
	{
		DamageSourceEventArgs consData = args as DamageSourceEventArgs;
		
		if(consData.Defender == OwnerRef) // Target is my creature that was hit.
		if (consData.CardUsed != null && consData.CardUsed.IsDefaultNormalWeaponCard()) // It was a normal weapon attack
		if (consData.DamageModifiers.Contains(DamageSourceModifierId.Blocked)) // The attack was blocked.
		{
			// The counterattack is deferred through WaitingEvents instead of running inside the
			// damage handler. The original event arguments travel with it so the callback can
			// reach the attacker.
			SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Add
			(
				new WaitingEventData()
				{
					ActionRef = OnWaitingEventExecuted,
					Args = args,
				}
			);
		}
	}
	
	public void OnWaitingEventExecuted(EventArguments sourceArgs) // Callback.
	{
		DamageSourceEventArgs consData = sourceArgs as DamageSourceEventArgs;
		
		// Both conditions are checked again here because the attacker may have died or moved
		// between the queuing and the execution.
		if (!consData.Attacker.GetComponent<Health>().IsDead) // Target is still alive.
		if (Queries.IsAdjacentTo(OwnerRef, consData.Attacker)) // Attacker is still next to us.
		{
			CreatureAI myAI = OwnerRef.GetComponent<CreatureAI>();
			
			List<PowerSlot> equippedWeapons = OwnerRef.GetComponent<Creature>().GetAllWeapons();
			
			if (equippedWeapons.Count > 0)
			{
				// The AI is first aimed at this attacker, and then the first weapon returned by
				// GetAllWeapons is used.
				myAI.PrepareDataForStandAloneAction_AgainstSpecificEnemy(consData.Attacker.GetComponent<Creature>());
				myAI.TryUsePower(equippedWeapons[0], false, null);
				
				SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
			}
		}
	}
}

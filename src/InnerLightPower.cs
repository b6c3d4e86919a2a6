/*
 * When an enemy creature hits the owner with a default weapon attack that costs it health, the
 * attacker receives this power's own damage source in return. It listens to the after-damage
 * event, so it reacts only once the hit has been resolved.
 */
using UnityEngine;

public class InnerLightPower : BasePower
{
	public int BonusDamage = 1;
	
	public override void Initialize()
    {
		SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnAfterReceiveDamageSource, OnBeforeAttackerApplyDamageSourceToEnemy, this);
    }
	
	public override string GetTooltipDescription(string baseText) // Use this for more accurate tooltips. Ignored if translated.
	{
        // {0} comes from the Damage component's format, so the object holding this power needs a
        // Damage component.
        return string.Format(baseText, GetComponent<Damage>().GetTooltipFormat());
	}
	
	void OnBeforeAttackerApplyDamageSourceToEnemy(EventArguments args)
	{
		DamageSourceEventArgs consData = args as DamageSourceEventArgs;
		
		// The event is raised for every damage source on the map, so only hits whose defender is
		// the owner go further.
		if (consData.Defender != OwnerRef)
			return;
		
		if ( consData.HealthLostAfterDamage > 0 && consData.Attacker != null && consData.Attacker.GetComponent<Creature>() != null) // If we actually damaged them.
		{
			if (consData.Attacker.GetComponent<Creature>().Team != OwnerRef.GetComponent<Creature>().Team)
			if (consData.CardUsed != null && consData.CardUsed.IsDefaultNormalWeaponCard())
			{
				// The retaliation is this power's damage source, with OwnerRef given as its
				// origin.
				consData.Attacker.GetComponent<Health>().ReceiveDamageSource(this, OwnerRef, null);
			}
		}
	}
}

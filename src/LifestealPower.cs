using UnityEngine;

/// <summary>
/// Heals the owner after it damages a non-dummy target with a default weapon attack.
/// </summary>
public class LifestealPower : BasePower
{
	public int TriggerEveryXRolls = 1;
	
	RandomDiceRollerTrueOrFalse Dice;
	
	public override void Initialize()
    {
		Dice = new RandomDiceRollerTrueOrFalse(TriggerEveryXRolls);
		
		SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnAfterReceiveDamageSource, OnAfterIApplyDamageSourceToEnemy, this);
		
		// The status icon shows whether the next roll will succeed, using Preview without
		// consuming a roll.
		if(Dice.Preview())
			AddAsActiveStatusPower();
	}
	
	public override string GetTooltipDescription(string baseText) // Use this for more accurate tooltips. Ignored if translated.
	{
        return string.Format(baseText, GetPercentTooltip(1, TriggerEveryXRolls), GetComponent<Healing>().GetTooltipFormat(0));
	}
	public override string GetHoverTooltipDescription(string baseText, Creature affectedUnit) // Use this for more accurate tooltips when hovering over a creature.
	{
		return string.Format(baseText, GetComponent<Healing>().GetTooltipFormat(0));
	}
	
	void OnAfterIApplyDamageSourceToEnemy(EventArguments args)
	{
		DamageSourceEventArgs consData = args as DamageSourceEventArgs;

		// Hits on walls give a null Defender, so that check has to come before the clothes lookup.
		if (consData.Attacker == OwnerRef)
		if (consData.CardUsed != null && consData.CardUsed.IsDefaultNormalWeaponCard())
		if (consData.Defender != null) // Defender could be null if we're targeting a Wall.
		if (consData.Defender.GetComponentInChildren<CreatureClothes>().Category != CreatureCategoryId.Dummy) // No healing from attacking dummies.
		if (consData.HealthLostAfterDamage > 0) // If we actually damaged them.
		{
			if (Dice.Roll())
			{
				int healingPower = GetComponent<Healing>().GetNextHealingAndRoll();
				OwnerRef.GetComponent<Health>().ReceiveHealSource(healingPower, OwnerRef, this);
				
				SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
			}	
			
			// Refreshed after every qualifying hit, whether it healed or not, so the icon matches
			// the next roll.
			RemoveAsActiveStatusPower();
			
			if(Dice.Preview())
				AddAsActiveStatusPower();
		}
	}
}

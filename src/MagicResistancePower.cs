/*
 * On each staged hit against the owner, rolls a dice built in Initialize from TriggerEveryXRolls.
 * On a success it shows a RESIST! text over the owner and adds the MagicResist modifier to the hit
 * before damage applies.
 */
using UnityEngine;

public class MagicResistancePower : BasePower
{
	public int TriggerEveryXRolls = 1;
	
	RandomDiceRollerTrueOrFalse Dice;
	
	public override void Initialize()
    {
		Dice = new RandomDiceRollerTrueOrFalse(TriggerEveryXRolls);
		SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeAttackerApplyDamageSourceToEnemy, this);
    }
	
	void OnDisable()
	{
	}
	
	void OnBeforeAttackerApplyDamageSourceToEnemy(EventArguments args)
	{
		DamageSourceEventArgs consData = args as DamageSourceEventArgs;
		
		if (consData.Defender == OwnerRef)
		if (Dice.Roll())
		{
			SingletonMonoBehaviour<Game>.Instance.PlayTextEffect(OwnerRef.transform.position, "RESIST!");
			consData.DamageModifiers.Add(DamageSourceModifierId.MagicResist);
		}
	}
}

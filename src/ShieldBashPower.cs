/// <summary>
/// Lets the owner's default weapon attacks sometimes take every primary action away from a defender
/// who still has some, using a dice roller set by TriggerEveryXRolls. A preview of the next roll
/// decides whether the power is shown as an active status.
/// </summary>
public class ShieldBashPower : BasePower
{
	private RandomDiceRollerTrueOrFalse Dice;

	public int TriggerEveryXRolls = 1;

	public override void Initialize()
	{
		Dice = new RandomDiceRollerTrueOrFalse(TriggerEveryXRolls);
		SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
		// The status shows from the start only when the first roll is already known to succeed.
		if (Dice.Preview())
		{
			AddAsActiveStatusPower();
		}
	}

	public override string GetTooltipDescription(string baseText)
	{
		return base.GetTooltipDescription(string.Format(baseText, GetPercentTooltip(1, TriggerEveryXRolls)));
	}

	private void OnBeforeApplyDamageSource(EventArguments args)
	{
		if ((args as DamageSourceEventArgs).Attacker == OwnerRef && (args as DamageSourceEventArgs).CardUsed != null && (args as DamageSourceEventArgs).CardUsed.IsDefaultNormalWeaponCard() && (args as DamageSourceEventArgs).Defender.GetComponent<Creature>().PrimaryActions.Amount > 0)
		{
			if (Dice.Roll())
			{
				(args as DamageSourceEventArgs).Defender.GetComponent<Creature>().PrimaryActions.SetToZero();
				(args as DamageSourceEventArgs).Defender.GetComponent<GlowColorManager>().ApplyHighlights(false);
			}
			// The status is refreshed after every qualifying attack, hit or miss, so it always
			// reflects the next roll.
			RemoveAsActiveStatusPower();
			if (Dice.Preview())
			{
				AddAsActiveStatusPower();
			}
		}
	}
}

/*
 * Heals a random heroic ally whenever the owner loses health, armor or magic resistance to a
 * damage source. The handler listens to a map-wide event, so it first checks that the owner was
 * the defender. The heal amount comes from the Healing component on this object, which also fills
 * the tooltip. Using the card only keeps it in ActiveEvents for one frame.
 */
using System.Collections;
using System.Collections.Generic;

public class SacrificePower : BasePower
{
	public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
	{
		base.VerifyCaRun(args, errors);
	}

	public override void Initialize()
	{
		SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnAfterReceiveDamageSource, OnAfterReceiveDamageSource, this);
	}

	public override string GetTooltipDescription(string baseText)
	{
		return string.Format(baseText, GetComponent<Healing>().GetTooltipFormat());
	}

	protected override IEnumerator UseRoutine(UsePowerArgs args)
	{
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
		yield return null;
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
	}

	private void OnAfterReceiveDamageSource(EventArguments args)
	{
		if (!((args as DamageSourceEventArgs).Defender != OwnerRef) && ((args as DamageSourceEventArgs).HealthLostAfterDamage > 0 || (args as DamageSourceEventArgs).ArmorLostInAttack > 0 || (args as DamageSourceEventArgs).MagicResistanceLostInAttack > 0))
		{
			List<Creature> allAllies = Queries.GetAllAllies(OwnerRef);
			allAllies.Remove(OwnerRef.GetComponent<Creature>());
			// Removes non-heroic allies in place; stepping num back after RemoveAt keeps the next
			// ally from being skipped.
			for (int num = 0; num < allAllies.Count; num++)
			{
				if (allAllies[num].GetComponentInChildren<CreatureClothes>().Category != CreatureCategoryId.Heroic)
				{
					allAllies.RemoveAt(num);
					num--;
				}
			}
			if (allAllies.Count > 0)
			{
				// No heal and no sound happen when the owner has no other heroic ally.
				Creature creature = allAllies[RNG.Next(0, allAllies.Count)];
				SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
				creature.GetComponent<Health>().ReceiveHealSource(GetComponent<Healing>().GetNextHealingAndRoll(), OwnerRef, this);
			}
		}
	}
}

/*
 * Holds a BonusDamage value that only fills the tooltip here; using the rune keeps it in the turn
 * system's ActiveEvents for one frame.
 */
using System.Collections;

public class Rune_OverwhelmPower : BasePower
{
	public int BonusDamage = 1;

	public override string GetTooltipDescription(string baseText)
	{
		return string.Format(baseText, BonusDamage);
	}

	public override void Initialize()
	{
	}

	protected override IEnumerator UseRoutine(UsePowerArgs args)
	{
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
		yield return null;
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
	}
}

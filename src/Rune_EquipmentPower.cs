/*
 * Bonus is only formatted into the tooltip here. UseRoutine just keeps the power in ActiveEvents
 * for one frame.
 */
using System.Collections;
using UnityEngine;

public class Rune_EquipmentPower : BasePower
{
    public int Bonus = 1;

    public override string GetTooltipDescription(string baseText) => string.Format(baseText, Bonus);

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

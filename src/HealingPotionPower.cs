/*
 * Heals an allied creature at the target tile with a Healing roll and shows a drink effect tinted
 * PotionColor. BonusHealingAtLowHealth is added when the target's health is below
 * BonusHealingThreshold.
 */
using System.Collections;
using System.Collections.Generic;using UnityEngine;

public class HealingPotionPower : BasePower
{
    private Creature TargetCreatureRef;
    public int BonusHealingAtLowHealth;
    public int BonusHealingThreshold;
    public Color PotionColor = Color.white;
    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
	{
        base.VerifyCaRun(args, errors);
        int errCount = 0;

        // A use is rejected with CannotMove unless the target tile holds a creature that counts as
        // an ally of the caster.
        if (HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition) == null)
        {
            errors.Add(FunctionResultId.CannotMove);
        }

        if (errCount != 0)
        {
            errors.Add(FunctionResultId.CannotUseThePowerMora);
        }
    }
    public override void Initialize()
    {
    }
    public override string GetTooltipDescription(string baseText)
    {
        // With a bonus, the tooltip takes three arguments: the threshold, the healing text with
        // the bonus, and the healing text without it.
        if(BonusHealingAtLowHealth > 0)
        {
            return string.Format(baseText, BonusHealingThreshold, GetComponent<Healing>().GetTooltipFormat(BonusHealingAtLowHealth), GetComponent<Healing>().GetTooltipFormat(0));
        }
        return string.Format(baseText, GetComponent<Healing>().GetTooltipFormat(0));
    }
    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);

        yield return null;
        // The target is looked up again after the one-frame wait, not stored from the check in
        // VerifyCaRun.
        TargetCreatureRef = HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition);
        int amount = GetComponent<Healing>().GetNextHealingAndRoll();
        // The comparison is strict and uses health before healing. Example: threshold 5, bonus 3,
        // roll 4 and current health 2 heals 7. At health 5, only the 4 is applied.
        if (TargetCreatureRef.GetComponent<Health>().Amount < BonusHealingThreshold)
        {
            amount += BonusHealingAtLowHealth;
        }
        TargetCreatureRef.GetComponent<Health>().ReceiveHealSource(amount, TargetCreatureRef.AsMapObject, this);
		// The effect spawns 0.1 units below the target's position, and its child sprite is tinted
		// PotionColor.
		SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("DrinkPotionGeneric", TargetCreatureRef.AsMapObject.transform.position + new Vector3(0, -0.1f, 0)).GetComponentInChildren<SpriteRenderer>().color = PotionColor;

        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }
}

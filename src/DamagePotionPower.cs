/*
 * Potion power cast on an ally. Every creature it has been used on gets BonusDamage on default
 * normal weapon attacks until combat ends. UseRoutine records each target in TargetCreatureRefs
 * and marks it with the status. OnBeforeApplyDamageSource checks attackers against that list.
 * ExitCombat clears the marks and the list and unsubscribes, so the next use subscribes again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DamagePotionPower : BasePower
{
    public int BonusDamage = 5;
    public Color PotionColor = Color.white;
    /// <summary>
    /// Set on use; each new use overwrites it. Every target since the last combat exit is kept in
    /// TargetCreatureRefs and gets the bonus.
    /// </summary>
    Creature TargetCreatureRef;
    private List<Creature> TargetCreatureRefs = new List<Creature>();

    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);

        int NumberOfCreaturesInVicinity = 0;

        // The target must be a creature allied to the caster, as judged by
        // HelperIsCreatureAndAllyAt.
        if (HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition) == null)
        {
            errors.Add(FunctionResultId.TargetNotFound);
        }

        if (NumberOfCreaturesInVicinity != 0)
        {
            errors.Add(FunctionResultId.FunctionTargetStackInvalid);
        }
    }

    public override void Initialize()
    {
    }

    void ExitCombat(EventArguments args)
    {
        foreach (Creature target in TargetCreatureRefs)
        {
            RemoveAsActiveStatusPower(target);
        }
        TargetCreatureRefs.Clear();
        SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
        SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
    }
    public override string GetTooltipDescription(string baseText)
    {
        return string.Format(baseText, BonusDamage);
    }

    public override string GetHoverTooltipDescription(string baseText, Creature affectedUnit)
    {
        return string.Format(baseText, BonusDamage);
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        // Held in ActiveEvents until the drink effect has played, so the turn system waits for it.
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

        // Subscribed on the first use in a combat rather than at initialization, and unsubscribed
        // when combat ends.
        if (TargetCreatureRefs.Count == 0)
        {
            SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
            SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
        }

        TargetCreatureRef = HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition);
        // The same creature can be added more than once; Exists below still matches it once per
        // attack, so the bonus does not stack.
        TargetCreatureRefs.Add(TargetCreatureRef);
        AddAsActiveStatusPower(TargetCreatureRef);

        yield return null;

        // Invoke potion drink effect
        GameObject e = SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("DrinkPotionGeneric", TargetCreatureRef.transform.position + new Vector3(0, -0.1f, 0));
        e.GetComponentInChildren<SpriteRenderer>().color = PotionColor;

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }

    void OnBeforeApplyDamageSource(EventArguments args)
    {
        DamageSourceEventArgs source = args as DamageSourceEventArgs;

        if (source.Attacker != null
            && source.Attacker.GetComponent<Creature>() != null
            && source.CardUsed != null 
            && source.CardUsed.IsDefaultNormalWeaponCard()
            && TargetCreatureRefs.Exists(c => c != null && source.Attacker == c.AsMapObject))
        {
            source.BonusDamage += BonusDamage;
        }
    }

}

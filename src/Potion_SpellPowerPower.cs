/*
 * Adds BonusDamage to magic-damage attacks made with non-weapon cards by allies who drank the
 * potion, until combat ends. UseRoutine records the target, marks its status, and on the first use
 * in a combat subscribes both handlers. OnBeforeApplyDamageSource applies the bonus only when the
 * attacker is recorded. ExitCombat removes each status mark, empties the list and drops both
 * subscriptions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Potion_SpellPowerPower : BasePower
{
    /// <summary>
    /// Added once per qualifying hit, however many times the attacker drank, since Exists only
    /// checks membership.
    /// </summary>
    public int BonusDamage = 5;
    public Color PotionColor = Color.white;
    private Creature TargetCreatureRef;
    /// <summary>
    /// Count doubles as the first-use flag for subscribing the handlers.
    /// </summary>
    private List<Creature> TargetCreatureRefs = new List<Creature>();

    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);
        int badFunctionResultPlaceHolder = 0;

        if (HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition) == null)
        {
           errors.Add(FunctionResultId.BAD_NO_TARGET);
        }

        if (badFunctionResultPlaceHolder != 0)
        {
            errors.Add(FunctionResultId.FAILED_TILE_BLOCKED_BY_MAP_OBJECT);
        }
    }

    public override void Initialize() { }

    private void ExitCombat(EventArguments args)
    {
        foreach (Creature target in TargetCreatureRefs)
        {
            // One removal per entry mirrors the one AddAsActiveStatusPower call made per use.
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
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        // Both handlers are subscribed on the first use in a combat and removed together on combat exit.
        if (TargetCreatureRefs.Count == 0)
        {
            SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
            SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
        }

        // The target is resolved before the wait, so the status mark and the damage bonus are live
        // at once.
        TargetCreatureRef = HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition);
        TargetCreatureRefs.Add(TargetCreatureRef);

        AddAsActiveStatusPower(TargetCreatureRef);

        yield return null;


        SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("DrinkPotionGeneric", TargetCreatureRef.transform.position + new Vector3(0f,-0.1f, 0f)).GetComponentInChildren<SpriteRenderer>().color = PotionColor;

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }

    private void OnBeforeApplyDamageSource(EventArguments args)
    {
        DamageSourceEventArgs d = args as DamageSourceEventArgs;
        // The weapon test is inverted compared with the weapon potions, and the damage id must be
        // Magic. A default weapon hit, or a non-magic card, gets nothing.
        if (d.Attacker != null
            && d.Attacker.gameObject.GetComponent<Creature>() != null
             && d.CardUsed != null
              && d.CardUsed.IsDefaultNormalWeaponCard() == false
            && TargetCreatureRefs.Exists(c => c != null && d.Attacker == c.AsMapObject)
            && d.AttackDamageId == DamageId.Magic)
        {
            // Example: an event carrying BonusDamage 1 becomes 6 with the default of 5.
            d.BonusDamage += BonusDamage;

        }
    }
}

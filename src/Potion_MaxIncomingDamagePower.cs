/*
 * Caps the damage that normal weapon attacks from creatures can deal to allies who drank the
 * potion, until combat ends. UseRoutine records the target in TargetCreatureRefs, marks its
 * status, and on the first use in a combat subscribes the damage and exit handlers.
 * OnBeforeApplyDamageSource lowers d.LimitDamage when the defender is a recorded creature.
 * ExitCombat removes each status mark, empties the list and drops both subscriptions, so the next
 * combat starts fresh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Potion_MaxIncomingDamagePower : BasePower
{
    /// <summary>
    /// Mathf.Min means this value only lowers an existing limit: an event limit of 8 becomes 5,
    /// while a limit of 3 stays 3.
    /// </summary>
    public int LimitDamage = 5;
    public Color PotionColor = Color.white;
    private Creature TargetCreatureRef;
    /// <summary>
    /// Count doubles as the first-use flag that decides whether the handlers get subscribed.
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
            // One RemoveAsActiveStatusPower call per recorded entry matches the one
            // AddAsActiveStatusPower call per use.
            RemoveAsActiveStatusPower(target);
        }
        TargetCreatureRefs.Clear();
        SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
        SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
    }

    public override string GetTooltipDescription(string baseText)
    {
        return string.Format(baseText, LimitDamage);
    }

    public override string GetHoverTooltipDescription(string baseText, Creature affectedUnit)
    {
        return string.Format(baseText, LimitDamage);
    }


    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        // Both handlers are subscribed on the first use in a combat and removed together when
        // combat ends.
        if (TargetCreatureRefs.Count == 0)
        {
            SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
            SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
        }

        // Unlike some potions, the target is resolved before the wait, so the status mark appears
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
        // Every condition must hold: the attacker exists and has a Creature component, a card was
        // used, that card is a default normal weapon card, and the defender is recorded. Any other
        // hit passes through uncapped.
        if(    d.Attacker != null
            && d.Attacker.gameObject.GetComponent<Creature>() != null
             && d.CardUsed != null
              && d.CardUsed.IsDefaultNormalWeaponCard()
            && TargetCreatureRefs.Exists(c => c != null && d.Defender == c.AsMapObject))
        {
            // Several recorded entries for one defender still apply the same single cap.
            d.LimitDamage = Mathf.Min(d.LimitDamage, LimitDamage);

        }
    }
}

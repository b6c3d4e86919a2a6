/*
 * Adds ExtraMovement to an ally's squares moved per action and BonusDamage to its normal weapon
 * attacks for the rest of combat. UseRoutine subscribes ExitCombat on each use, records the
 * target, marks its status and raises MaxSquaresToMovePerAction immediately. After a one-frame
 * wait it plays the drink effect and resubscribes OnBeforeApplyDamageSource. ExitCombat removes
 * the movement bonus for every recorded entry, empties the list and drops both handlers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Potion_MovementPower : BasePower
{
    /// <summary>
    /// Example: a creature with 3 squares per action gets 8. Drinking twice gives 13, and because
    /// the creature is recorded twice, the exit subtracts 10.
    /// </summary>
    public int ExtraMovement = 5;
    public Color PotionColor = Color.white;
    private Creature TargetCreatureRef;
    /// <summary>
    /// Holds one entry per drink, and duplicates are kept so the movement bonus is reversed as many
    /// times as it was added.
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
        // Unsubscribing first means repeated exit events do nothing until another use subscribes
        // again.
        SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
        // Reverses the ExtraMovement added in UseRoutine for every target since the last exit; the
        // amount must match what was added.
        foreach (Creature target in TargetCreatureRefs)
        {
            RemoveAsActiveStatusPower(target);
            target.PrimaryActions.MaxSquaresToMovePerAction -= ExtraMovement;
        }
        TargetCreatureRefs.Clear();
        SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
    }

    /// <summary>
    /// Added once per qualifying hit no matter how many times the attacker drank, since Exists only
    /// tests whether the attacker is recorded.
    /// </summary>
    public int BonusDamage = 1;


    public override string GetTooltipDescription(string baseText)
    {
        // {0} shows ExtraMovement and {1} shows BonusDamage.
        return string.Format(baseText, ExtraMovement, BonusDamage);
    }

    public override string GetHoverTooltipDescription(string baseText, Creature affectedUnit)
    {
        return string.Format(baseText, ExtraMovement, BonusDamage);
    }


    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);

        TargetCreatureRef = HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition);
        TargetCreatureRefs.Add(TargetCreatureRef);

        AddAsActiveStatusPower(TargetCreatureRef);
        // The bonus applies before the one-frame wait, so the creature can move further right
        // away.
        TargetCreatureRef.PrimaryActions.MaxSquaresToMovePerAction += ExtraMovement;



        yield return null;


        SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("DrinkPotionGeneric", TargetCreatureRef.transform.position + new Vector3(0f,-0.1f, 0f)).GetComponentInChildren<SpriteRenderer>().color = PotionColor;

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);

        // The damage handler is subscribed only after the yield, so bonus damage starts a frame
        // after the movement bonus. It is subscribed once however many targets there are.
        SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
    }
    private void OnBeforeApplyDamageSource(EventArguments args)
    {
        DamageSourceEventArgs d = args as DamageSourceEventArgs;
        // Only creatures attacking with a default normal weapon card, who are recorded in
        // TargetCreatureRefs, qualify.
        if (d.Attacker != null
            && d.Attacker.gameObject.GetComponent<Creature>() != null
             && d.CardUsed != null
              && d.CardUsed.IsDefaultNormalWeaponCard()
            && TargetCreatureRefs.Exists(c => c != null && d.Attacker == c.AsMapObject))
        {
            // Example: an event carrying BonusDamage 2 becomes 3 with the default BonusDamage of
            // 1.
            d.BonusDamage += BonusDamage;

        }
    }
}

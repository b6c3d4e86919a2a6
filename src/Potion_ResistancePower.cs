/*
 * Raises an allied creature's BaseMagicResistance by Amount until combat ends. UseRoutine waits a
 * frame, subscribes ExitCombat, adds a status entry, enqueues the target in buffedTargets, plays
 * the tinted drink effect and adds Amount. ExitCombat dequeues every buffed creature, removing one
 * status entry and subtracting Amount for each, so the queue ends empty. Tooltips show Amount
 * times ten.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Potion_ResistancePower : BasePower
{
    /// <summary>
    /// Added per drink and subtracted per dequeued entry, so it must stay the same between use and
    /// combat exit. Example: Amount 4 turns a resistance of 2 into 6, and the exit turns it back to
    /// 2.
    /// </summary>
    public int Amount;
    public Color PotionColor = Color.white;
    private Creature TargetCreatureRef;
    /// <summary>
    /// A creature drunk on twice is queued twice. Draining the queue in ExitCombat empties it
    /// without a separate Clear.
    /// </summary>
    private Queue<Creature> buffedTargets = new Queue<Creature>();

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

    public override string GetTooltipDescription(string baseText)
    {
        // Amount 4 is shown as 40.
        return string.Format(baseText, Amount * 10);
    }

    public override string GetHoverTooltipDescription(string baseText, Creature affectedUnit)
    {
        return string.Format(baseText, Amount * 10);
    }

    private void ExitCombat(EventArguments args)
    {
        SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
        // Undoes the bonus and the status entry from UseRoutine for every creature buffed since the
        // last exit; this handler runs once per exit.
        while (buffedTargets.Count > 0)
        {
            RemoveAsActiveStatusPower();
            buffedTargets.Dequeue().GetComponentInChildren<HeroAttributes>().BaseMagicResistance -= Amount;
        }
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

        yield return null;

        // Subscribed per use; the exit handler unsubscribes every copy, so it runs once per exit and
        // reverses each drink since the last one.
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
        AddAsActiveStatusPower();

        // The ally is looked up from args after the wait, not kept from validation.
        TargetCreatureRef = HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition);
        buffedTargets.Enqueue(TargetCreatureRef);

        HeroAttributes heroAttribute = TargetCreatureRef.GetComponentInChildren<HeroAttributes>();

        SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("DrinkPotionGeneric", TargetCreatureRef.AsMapObject.transform.position + new Vector3(0f, -0.1f, 0f)).GetComponentInChildren<SpriteRenderer>().color = PotionColor;
        heroAttribute.BaseMagicResistance += Amount;

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }
}

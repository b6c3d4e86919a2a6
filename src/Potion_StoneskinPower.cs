/*
 * Raises both BaseDefence and BaseMagicResistance of an allied creature by Amount until combat
 * ends. UseRoutine waits one frame, subscribes ExitCombat on the first use in a combat, records
 * the target in TargetCreatures, marks its status and adds Amount to both attributes. ExitCombat
 * unsubscribes, subtracts Amount from both for each recorded entry and empties the list. Tooltips
 * show Amount times ten.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Potion_StoneskinPower : BasePower
{
    /// <summary>
    /// Example: Amount 2 moves defence from 5 to 7 and resistance from 3 to 5. Two drinks on one
    /// creature record it twice, so the exit takes 4 from each.
    /// </summary>
    public int Amount;
    public Color PotionColor = Color.white;
    private Creature TargetCreatureRef;
    /// <summary>
    /// Count doubles as the first-use flag, and it returns to zero after each exit, so the next
    /// combat subscribes again.
    /// </summary>
    private List<Creature> TargetCreatures = new List<Creature>();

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
        // Amount 2 is shown as 20.
        return string.Format(baseText, Amount * 10);
    }

    public override string GetHoverTooltipDescription(string baseText, Creature affectedUnit)
    {
        return string.Format(baseText, Amount * 10);
    }

    private void ExitCombat(EventArguments args)
    {

        SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
        foreach (Creature target in TargetCreatures)
        {
            // Each removal matches the AddAsActiveStatusPower call made for the same entry.
            RemoveAsActiveStatusPower(target);
            HeroAttributes heroAttribute = target.GetComponentInChildren<HeroAttributes>();


            heroAttribute.BaseMagicResistance -= Amount;
            heroAttribute.BaseDefence -= Amount;
        }
        TargetCreatures.Clear();
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

        yield return null;


        // Subscribed on the first use in a combat; the handler unsubscribes itself on combat exit.
        if (TargetCreatures.Count == 0)
        {
            SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
        }
        
        // The ally is resolved from args after the wait rather than kept from validation.
        TargetCreatureRef = HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition);
        TargetCreatures.Add(TargetCreatureRef);
        AddAsActiveStatusPower(TargetCreatureRef);

        HeroAttributes heroAttribute = TargetCreatureRef.GetComponentInChildren<HeroAttributes>();

        SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("DrinkPotionGeneric", TargetCreatureRef.AsMapObject.transform.position + new Vector3(0f, -0.1f, 0f)).GetComponentInChildren<SpriteRenderer>().color = PotionColor;

        heroAttribute.BaseMagicResistance += Amount;
        heroAttribute.BaseDefence += Amount;

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }
}

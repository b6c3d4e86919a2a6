/*
 * Raises an allied creature's BaseDefence by Amount when the potion is drunk, and takes the bonus
 * back when combat ends. VerifyCaRun rejects a target position that holds no allied creature.
 * UseRoutine waits one frame, then subscribes ExitCombat, adds a status entry, records the target
 * in TargetCreatureRefs, plays the drink effect tinted with PotionColor, and adds Amount.
 * ExitCombat walks the recorded list, subtracting Amount for each entry, and then empties the
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Potion_ArmorPower : BasePower
{
    /// <summary>
    /// Defence points added per drink and subtracted per recorded entry at combat exit. Both sides
    /// read the field at run time, so it must not change mid-combat. Example: with Amount 3,
    /// drinking twice on one creature gives +6, the list holds that creature twice, and the exit
    /// subtracts 6.
    /// </summary>
    public int Amount;
    private Creature TargetCreatureRef;
    /// <summary>
    /// Holds one entry per drink, and duplicates are kept, so each drink is undone separately.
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

    public override string GetTooltipDescription(string baseText)
    {
        // The placeholder shows ten times Amount; Amount 2 appears as 20.
        return string.Format(baseText, Amount * 10);
    }

    public override string GetHoverTooltipDescription(string baseText, Creature affectedUnit)
    {
        return string.Format(baseText, Amount * 10);
    }

    private void ExitCombat(EventArguments args)
    {
        // Unsubscribing first means later ExitCombat events do nothing until a new use subscribes
        // again.
        SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
        // Undoes the bonus and the status entry added in UseRoutine for every creature that
        // received it.
        foreach (Creature target in TargetCreatureRefs)
        {
            RemoveAsActiveStatusPower();
            target.GetComponentInChildren<HeroAttributes>().BaseDefence -= Amount;
        }
        TargetCreatureRefs.Clear();
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        // The power stays in ActiveEvents for the whole routine, including across the one-frame
        // wait, and is removed only at the end.
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

        yield return null;

        // The subscription is made per use; the exit handler unsubscribes every copy, so it runs
        // once per exit and undoes each drink since the last one.
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
        AddAsActiveStatusPower();
        
        // The ally is looked up again from args after the wait rather than kept from VerifyCaRun.
        TargetCreatureRef = HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition);
        TargetCreatureRefs.Add(TargetCreatureRef);

        HeroAttributes heroAttribute = TargetCreatureRef.GetComponentInChildren<HeroAttributes>();

        // The effect spawns 0.1 units below the creature's map object position, and its child
        // SpriteRenderer takes PotionColor.
        SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("DrinkPotionGeneric", TargetCreatureRef.AsMapObject.transform.position + new Vector3(0f,-0.1f, 0f)).GetComponentInChildren<SpriteRenderer>().color = PotionColor;

        heroAttribute.BaseDefence += Amount;

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }

    public Color PotionColor = Color.white;
}

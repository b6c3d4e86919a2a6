/*
 * Sacrifices the owner to strengthen an ally's weapons. VerifyCaRun requires an allied creature at
 * the target. UseRoutine raises both damage bounds of every weapon power on that ally by
 * BonusAttack. It then sets the owner's health to zero and raises its zero-health event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Ruine_SacriificeForAttackPower : BasePower
{
    public int BonusAttack = 5;

    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);
        Creature targetCreature = HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition);
        // A missing creature or one on another team is rejected.
        if (targetCreature == null || targetCreature.Team != OwnerRef.GetComponent<Creature>().Team)
        {
            errors.Add(FunctionResultId.InvalidTarget);
        }
	}

    public override string GetTooltipDescription(string baseText)
    {
        // BonusAttack fills the {0} slot of the tooltip text.
        return string.Format(baseText, BonusAttack);
    }

    public override void Initialize()
    {
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        // The routine is listed in ActiveEvents while it runs and waits one frame before applying
        // the bonus.
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        yield return null;

        Creature targetCreature = HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition);
        // Every power instance that has a BaseWeaponPower gets the bonus on both bounds. With
        // BonusAttack 5, a 2–4 weapon becomes 7–9.
        for (int i = 0; i < targetCreature.Powers.Count; ++i)
        {
            BaseWeaponPower weaponPower = targetCreature.Powers[i].PowerPrefabInstance.GetComponent<BaseWeaponPower>();
            if (weaponPower != null)
            {
                weaponPower.GetComponent<Damage>().MinAmount += BonusAttack;
                weaponPower.GetComponent<Damage>().MaxAmount += BonusAttack;
            }
        }

        OwnerRef.GetComponent<Health>().Set(0);

        // After the health is set to 0, the event is invoked directly so that its subscribers
        // learn of the sacrifice. The ?. does nothing when no handler is attached.
        OwnerRef.GetComponent<Health>().OnHealthReachedZero?.Invoke(new HealthChangedEventArgs());
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }

}

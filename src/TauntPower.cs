/*
 * Forces the targeted creature to attack the owner at once with its first weapon, then empties its
 * primary actions. VerifyCaRun rejects dummy creatures and creatures on the owner's team. A cell
 * with no creature adds no error here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TauntPower : BasePower
{
    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args,errors);

        var target = Queries.HasCreatureInTargetPosition(args.TargetPosition);
        if (target!=null)
        {
            // Returns right after a dummy so that only one NoTargets error is added.
            if ( target.GetComponentInChildren<CreatureClothes>().Category == CreatureCategoryId.Dummy)
            {
                errors.Add( FunctionResultId.NoTargets);
                return;
            }

            if (target.Team == OwnerRef.GetComponent<Creature>().Team)
                errors.Add( FunctionResultId.NoTargets);
        }
    }

    public override void Initialize()
    {
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        // There is no null check, so a creature must be present at the target cell. A target with
        // no weapons does nothing.
        Creature target = Queries.HasCreatureInTargetPosition(args.TargetPosition);

        List<PowerSlot> allWeapons = target.GetComponent<Creature>().GetAllWeapons();
        if (allWeapons.Count > 0)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
            // Points the target's AI at the owner alone before TryUsePower, so the forced attack
            // goes at the taunter.
            target.GetComponent<CreatureAI>().PrepareDataForStandAloneAction_AgainstSpecificEnemy(OwnerRef.GetComponent<Creature>());
            target.GetComponent<CreatureAI>().TryUsePower(allWeapons[0], false);

            //When he does a forced attack, he will not attack anyone else, so we gotta reset his move, in order to just force a attack for this moment
            target.PrimaryActions.SetToZero();
        }

        yield return null;
    }
}

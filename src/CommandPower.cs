/*
 * Lets the caster make the creature on the target cell attack with its first weapon as if it were
 * on the caster's team. VerifyCaRun and UseRoutine both switch the target's Team to the owner's,
 * refresh its AI data, act, and then restore the original team. VerifyCaRun rejects targets wider
 * than one cell, Dummy category creatures, and any creature that would then have no enemy to
 * attack. An empty cell adds no error here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CommandPower : BasePower
{
    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);
        Creature creature = Queries.HasCreatureInTargetPosition(args.TargetPosition);
        if (creature != null && creature.AsMapObject.Size.x > 1)
        {
            errors.Add(FunctionResultId.TargetNotFound);
            return;
        }
        if (creature != null)
        {
            //exclude dummy
            if(creature.GetComponentInChildren<CreatureClothes>().Category == CreatureCategoryId.Dummy)
            {
                errors.Add(FunctionResultId.TargetNotFound);
                return;
            }

            CreatureTeamId team = creature.Team;
            creature.Team = OwnerRef.GetComponent<Creature>().Team;
            creature.GetComponent<CreatureAI>().PrepareDataForStandAloneAction();
            if (!creature.GetComponent<CreatureAIData>().HasAtLeastOneEnemyToAttack())
            {
                errors.Add(FunctionResultId.TargetNotFound);
            }
            // Restored right after the check, so only the enemy test sees the borrowed team.
            creature.Team = team;
        }
    }
    public override void Initialize()
    {
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        Creature component = Queries.HasCreatureInTargetPosition(args.TargetPosition);
        List<PowerSlot> allWeapons = component.GetComponent<Creature>().GetAllWeapons();
        if (allWeapons.Count > 0)
        {
            CreatureTeamId team = component.Team;
            component.Team = OwnerRef.GetComponent<Creature>().Team;
            component.GetComponent<CreatureAI>().PrepareDataForStandAloneAction();
            // The team is switched back as soon as TryUsePower returns.
            component.GetComponent<CreatureAI>().TryUsePower(allWeapons[0]);
            component.Team = team;
        }
        yield return null;
    }
}

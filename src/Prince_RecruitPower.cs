/*
 * Turns an enemy creature into a member of the caster's side. VerifyCaRun rejects targets that
 * cannot be taken over. UseRoutine then moves the creature to the caster's player and team,
 * refreshes its visuals and powers, and raises OnRecruited. The event is raised after the team has
 * changed, so a handler such as RoomModifierPower.ModifyAttributesOfEnemies already sees the
 * creature as a Heroes member.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Prince_RecruitPower : BasePower
{
    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);
        // The target must be an occupied tile on another team, one tile wide, and neither a Dummy
        // nor a summon. Each check returns early, so this method adds at most one InvalidTarget.
        Creature creature = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(args.TargetPosition);
        if (creature == null || creature.Team == OwnerRef.GetComponent<Creature>().Team)
        {
            errors.Add(FunctionResultId.InvalidTarget);
            return;
        }

        if (creature != null && creature.AsMapObject.Size.x > 1)
        {
            errors.Add(FunctionResultId.InvalidTarget);
            return;
        }

        if (creature != null && creature.GetComponentInChildren<CreatureClothes>().Category == CreatureCategoryId.Dummy)
        {
            errors.Add(FunctionResultId.InvalidTarget);
            return;
        }

        if (creature != null && creature.GetComponentInChildren<CreatureClothes>().IsSummon)
        {
            errors.Add(FunctionResultId.InvalidTarget);
            return;
        }
    }

    public override void Initialize()
    {
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        // The routine is listed in ActiveEvents while it runs and is removed at the end. The yield
        // lets one frame pass before the takeover.
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        yield return null;
        Creature creature = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(args.TargetPosition);
        // Command passes from the creature's old player to the caster's player before the team is
        // copied.
        creature.PlayerOwnerRef.RemoveCreatureFromMyCommand(creature);
        OwnerRef.GetComponent<Creature>().PlayerOwnerRef.AddCreatureToMyCommand(creature);

        creature.Team = OwnerRef.GetComponent<Creature>().Team;
        creature.GetComponent<GlowColorManager>().ApplyHighlights(false);
        SingletonMonoBehaviour<Game>.Instance.RegisteredHeroes.Add(creature.gameObject);
        creature.GetComponent<CreatureAnimations>().SpawnFall();
        creature.AddNewPower(SingletonMonoBehaviour<PrefabLibrary>.Instance.SkipTurnPowerPrefab);
        // The health bar swaps from red to green to match the creature's new side.
        creature.GetComponent<CreaturePresentation>().RedHealth.SetActive(false);
        creature.GetComponent<CreaturePresentation>().GreenHealth.SetActive(true);
        var vc = creature.GetComponentInChildren<VictoryObjective>();
        // If the recruited creature carries a VictoryObjective child, recruiting it completes that
        // objective.
        if (vc != null)
        {
            vc.MarkAsCompleted();
        }
        SingletonMonoBehaviour<MapEvents>.Instance.RaiseWorldEvent(GameServerObjectEventId.OnRecruited, new CreatureRecruitedEventData { CreatureRef = creature });
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }
}

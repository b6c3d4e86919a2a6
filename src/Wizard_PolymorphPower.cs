/*
 * Replaces an enemy creature with a new one spawned from `SubTemplate`. `VerifyCaRun` rejects
 * targets already of that asset, targets wider than one cell, dummies and creatures on the
 * caster's team. `UseRoutine` zeroes the target's health and strips its owner, map slot and turn
 * registration, then deactivates it. It spawns the replacement on the same cell under
 * `ComputerDungeonMaster`. If the target still had actions, the replacement takes its battle-order
 * slot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

public class Wizard_PolymorphPower : BasePower
{
    public GameObject SubTemplate;
    UsePowerArgs UsePowerArgsStored;

    Creature TargetCreature;

    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);

        // An empty cell adds no error here; `UseRoutine` handles it with an error shake.
        TargetCreature = Map.Instance.MapAreaRef.TileAt<Creature>(args.TargetPosition);
        if (TargetCreature != null)
        {
            CreatureClothes target = TargetCreature.GetComponentInChildren<CreatureClothes>();
            
            if (target.GetComponent<GlobalAssetId>().Id == SubTemplate.GetComponent<GlobalAssetId>().Id)
            {
                errors.Add(FunctionResultId.NOT_APPLICABLE_TARGET_ALREADY_THE_POWER);
                return;
            }
            if (TargetCreature.AsMapObject.Size.x > 1)
            {
                errors.Add(FunctionResultId.NOT_APPLICABLE_TARGET_SIZE_MISMATCH);
                return;
            }
            if (target.Category == CreatureCategoryId.Dummy)
            {
                // The dummy and same-team checks report the same size-mismatch code as the width
                // check.
                errors.Add(FunctionResultId.NOT_APPLICABLE_TARGET_SIZE_MISMATCH);
                return;
            }
            if (TargetCreature.Team == OwnerRef.GetComponent<Creature>().Team)
            {
                errors.Add(FunctionResultId.NOT_APPLICABLE_TARGET_SIZE_MISMATCH);
                return;
            }
        }
    }

    public override void Initialize()
    {
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        UsePowerArgsStored = args;
        TargetCreature = Map.Instance.MapAreaRef.TileAt<Creature>(args.TargetPosition);
        if (TargetCreature == null)
        {
            OwnerRef.GetComponent<CreatureAnimations>().PlayErrorShake();
            yield break;
        }
        
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        
        // Read before `UnregisterWithTurnSystem` removes the target from the turn order.
        int positionOrder = CharacterTurnSystem.Instance.GetBattleOrderPosition(TargetCreature);
        
        TargetCreature.HealthRef.Set(0);
        MapObjectProperties prop = TargetCreature.GetComponentInChildren<MapObjectProperties>();
        TargetCreature.PlayerOwnerRef.RemoveCreatureFromMyCommand(TargetCreature);
        TargetCreature.transform.SetParent(null);
        Map.Instance.MapAreaRef.RemoveMapObject(TargetCreature.GetComponent<MapObject>());
        TargetCreature.UnregisterWithTurnSystem();
        TargetCreature.gameObject.SetActive(false);
        
        GameObject SpawnedObject =
            Map.Instance.MapAreaRef.SpawnCreatureAt(SubTemplate, args.TargetPosition.x, args.TargetPosition.y);
        MapObject SpawnedMapObject = SpawnedObject.GetComponent<MapObject>();
        Map.Instance.MapAreaRef.InsertMapObject(SpawnedMapObject);
        
        VictoryObjective victobj = TargetCreature.GetComponentInChildren<VictoryObjective>();
        if (victobj != null)
        {
            victobj.Unitialize();
            bool? enabledOnStart = prop.GetData_Bool(MapData.StoredPropertyId.IsVictoryObjectiveEnabled_Bool);
            MapObjectProperties newProp = SpawnedObject.GetComponentInChildren<MapObjectProperties>();
            if (enabledOnStart != null)
            {
                newProp.AddOrUpdateProperty_Bool(MapData.StoredPropertyId.IsVictoryObjectiveEnabled_Bool,(bool)enabledOnStart);
            }
            newProp.GetComponent<VictoryObjective>().Initialize();
        }

        // The replacement always joins `ComputerDungeonMaster`, whoever owned the target.
        Game.Instance.GetPlayer(PlayerId.ComputerDungeonMaster)
            .AddCreatureToMyCommand(SpawnedObject.GetComponent<Creature>());
        
        // One frame passes before the fall animation and another before turn registration, so the
        // new creature is set up over separate frames.
        yield return null;
        SpawnedObject.GetComponent<CreatureAnimations>().SpawnFall();
        yield return null;
        SpawnedObject.GetComponent<Creature>().RegisterWithTurnSystem();
        
        // Only a target with actions left hands its slot over. Example: a target fourth in order
        // with 1 action left puts the replacement fourth.
        if (TargetCreature.PrimaryActions.Amount > 0)
        {
            CharacterTurnSystem.Instance.ManualBattleOrderPosition(SpawnedObject.GetComponent<Creature>(), positionOrder);
        }
        
        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }
}

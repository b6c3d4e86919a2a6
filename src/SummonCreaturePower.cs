/*
 * Spawns a copy of SubTemplate at the target cell and tracks every spawned object in
 * SpawnedObjects so the summons can be killed later. Initialize always subscribes to floor
 * changes, and subscribes to combat exit only when AutoDeathOnCombatExit is set. Both handlers
 * call DieManually on the living summons and then empty the list. UseRoutine keeps the turn system
 * blocked through ActiveEvents until the spawn, its fall animation and the OnSummoned world event
 * are done. Tooltip text is filled from stats read off the template.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SummonCreaturePower : BasePower
{
    public enum SummonCreatureTooltipAssistantId
    {
        None,
        DamageFromFirstPower,
        HealthFromSummonHealth,
    }

    /// <summary>
    /// Each entry fills one format slot, in order; only arrays of one to three entries are used for
    /// formatting.
    /// </summary>
    public SummonCreatureTooltipAssistantId[] TooltipAssists;
    public GameObject SubTemplate;
    public bool AutoDeathOnCombatExit = true;
    public bool AddToPlayerCommand;
    public bool IsUncontrolable;

    protected List<GameObject> SpawnedObjects = new List<GameObject>();

    public override void Initialize()
    {
        MapEvents.Instance.Subscribe(GameServerObjectEventId.ChangeFloor, ChangeFloor, this);
        if (AutoDeathOnCombatExit)
        {
            MapEvents.Instance.Subscribe(GameServerObjectEventId.ExitCombat, OnCombatExit, this);
        }
    }

    void ChangeFloor(EventArguments eventArgs)
    {
        for (int i = 0; i < SpawnedObjects.Count; i++)
        {
            if (!SpawnedObjects[i].GetComponent<Health>().IsDead)
            {
                // Passes false as the first DieManually argument, where the combat-exit handler
                // passes true.
                SpawnedObjects[i].GetComponent<Creature>().DieManually(false, false);
            }
        }
        SpawnedObjects.Clear();
    }

    void OnCombatExit(EventArguments eventArgs)
    {
        // Checked again here because the public flag can change after Initialize has already
        // subscribed.
        if (AutoDeathOnCombatExit)
        {
            for (int i = 0; i < SpawnedObjects.Count; i++)
            {
                if (!SpawnedObjects[i].GetComponent<Health>().IsDead)
                {
                    SpawnedObjects[i].GetComponent<Creature>().DieManually(true, false);
                }
            }
            SpawnedObjects.Clear();
        }
    }

    string GetTooltipEnding(SummonCreatureTooltipAssistantId id)
    {
        if (id == SummonCreatureTooltipAssistantId.DamageFromFirstPower)
        {
            // Reads the damage text of the template's first starting power, so the template needs
            // at least one StartingPowers entry that carries a Damage component.
            return SubTemplate.GetComponent<CreatureClothes>().StartingPowers[0].GetComponent<Damage>().GetTooltipFormat();
        }
        else if (id == SummonCreatureTooltipAssistantId.HealthFromSummonHealth)
        {
            return SubTemplate.GetComponent<CreatureClothes>().MinStartingHealth.ToString();
        }
        return string.Empty;
    }

    public override string GetTooltipDescription(string baseText)
    {
        // With four or more entries no branch below matches and the base description is returned,
        // the same as with none.
        if (TooltipAssists != null && TooltipAssists.Length > 0)
        {
            List<string> myStrings = new List<string>();
            for (int i = 0; i < TooltipAssists.Length;i++)
            {
                myStrings.Add(GetTooltipEnding(TooltipAssists[i]));
            }

            if (TooltipAssists.Length == 1) return string.Format(baseText, myStrings[0]);
            if (TooltipAssists.Length == 2) return string.Format(baseText, myStrings[0], myStrings[1]);
            if (TooltipAssists.Length == 3) return string.Format(baseText, myStrings[0], myStrings[1], myStrings[2]);
        }
        return base.GetTooltipDescription(baseText);
    }

    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);
    }

    

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        CharacterTurnSystem.Instance.ActiveEvents.Add(this); //This will block new actions while the attacking chain is going

        Creature creature = OwnerRef.GetComponent<Creature>();
        // The summon is spawned, inserted into the map and registered with the turn system, then
        // tracked so that a floor change or combat exit can remove it.
        GameObject SpawnedObject = Map.Instance.MapAreaRef.SpawnCreatureAt(SubTemplate, args.TargetPosition.x, args.TargetPosition.y);
        Map.Instance.MapAreaRef.InsertMapObject(SpawnedObject.GetComponent<MapObject>());
        SpawnedObject.GetComponent<Creature>().RegisterWithTurnSystem();
        SpawnedObjects.Add(SpawnedObject);
        SpawnedObject.GetComponent<Creature>().IsSummon = true;

        // An uncontrollable summon gets no player owner assigned here. Otherwise it joins the
        // player's command when AddToPlayerCommand is set and the owner has a player. In every
        // other case it copies the owner's PlayerOwnerRef, which may be null.
        if (!IsUncontrolable)
        {
            if (AddToPlayerCommand && OwnerRef.GetComponent<Creature>().PlayerOwnerRef != null)
            {
                OwnerRef.GetComponent<Creature>().PlayerOwnerRef.AddCreatureToMyCommand(SpawnedObject.GetComponent<Creature>());
            }
            else
            {
                SpawnedObject.GetComponent<Creature>().PlayerOwnerRef = OwnerRef.GetComponent<Creature>().PlayerOwnerRef;
            }
        }

        yield return null; //A little bit of delay is needed before the omn fall, in order for the creaute ot have time to be replaced 
        SpawnedObject.GetComponent<CreatureAnimations>().SpawnFall();

        // A second frame passes after the fall starts before OnSummoned is raised and the block is
        // lifted.
        yield return null;

        MapEvents.Instance.RaiseWorldEvent(GameServerObjectEventId.OnSummoned,null);
        
        
        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }
}

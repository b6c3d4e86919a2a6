/*
 * Hides the owner inside a summoned object. One frame after the base summon, the owner is taken
 * from its player's command, has its actions zeroed, is unregistered from turns, removed from the
 * map and deactivated. RemoveAll reverses this when the summoned object's health reaches zero or
 * when combat ends. If the object was destroyed by a known map object, restoring is deferred to a
 * waiting event, which also has the owner attack that object when it is adjacent.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class Dwarf_HideBarrelPower : SummonCreaturePower
{
    /// <summary>
    /// The player who commanded the owner when it was hidden; RemoveAll hands the owner back to
    /// this player.
    /// </summary>
    private Player SavedPlayer;
    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        yield return base.UseRoutine(args);
        StartCoroutine(WaitFrameAndProccess());
    }
    private IEnumerator WaitFrameAndProccess()
    {
        // SpawnedObjects[0] is read at the end of this routine, so it must hold the summoned
        // object by this point.
        yield return null; //Wait right after frame

        SavedPlayer = OwnerRef.GetComponent<Creature>().PlayerOwnerRef;

        OwnerRef.GetComponent<Creature>().PlayerOwnerRef.RemoveCreatureFromMyCommand(OwnerRef.GetComponent<Creature>());

        OwnerRef.GetComponent<Creature>().PrimaryActions.SetToZero();
        OwnerRef.GetComponent<Creature>().UnregisterWithTurnSystem();
        SingletonMonoBehaviour<Map>.Instance.MapAreaRef.RemoveMapObject(OwnerRef);
        OwnerRef.gameObject.SetActive(false);

        MapEvents.Instance.Subscribe(GameServerObjectEventId.ExitCombat, OnCombatExit, this);

        SpawnedObjects[0].GetComponent<Health>().OnHealthReachedZero += OnHealthReachedZero;
    }
    /// <summary>
    /// When the destroyer is a known map object, restoring is queued so the owner can strike back;
    /// in every other case the owner is restored at once.
    /// </summary>
    private void OnHealthReachedZero(HealthChangedEventArgs heath)
    {
        if (heath.WhoChangedIt != null)
        {
            MapObject WhoChangedIt = heath.WhoChangedIt.GetComponent<MapObject>();

            if (WhoChangedIt != null)
            {
                CharacterTurnSystem.Instance.WaitingEvents.Add(new WaitingEventData
                {
                    ActionRef = OnWaitingEventExecuted,
                    Args = new PrepareToAttackTargetArgs
                    {
                        Target = WhoChangedIt
                    }
                });
            }
            else
            {
                RemoveAll();
            }
        }
        else
        {
            RemoveAll();
        }
    }

    public void OnWaitingEventExecuted(EventArguments sourceArgs)
    {
        PrepareToAttackTargetArgs args = sourceArgs as PrepareToAttackTargetArgs;

        // The owner is restored first, so that it is back on the map before the adjacency check
        // and the attack.
        RemoveAll();

        if (Queries.IsAdjacentTo(OwnerRef, args.Target))
        {
            CreatureAI ownerAI = OwnerRef.GetComponent<CreatureAI>();
            List<PowerSlot> weapons = OwnerRef.GetComponent<Creature>().GetAllWeapons();

            if (weapons.Count > 0)
            {
                ownerAI.PrepareDataForStandAloneAction_AgainstSpecificEnemy(args.Target.GetComponent<Creature>());
                ownerAI.TryUsePower(weapons[0], false);
            }
        }
    }
    /// <summary>
    /// At combat end the summoned object is taken off the map, unregistered and deactivated, and
    /// then the owner is brought back.
    /// </summary>
    private void OnCombatExit(EventArguments eventArgs)
    {
        SingletonMonoBehaviour<Map>.Instance.MapAreaRef.RemoveMapObject(SpawnedObjects[0].GetComponent<MapObject>());
        SpawnedObjects[0].GetComponent<Creature>().UnregisterWithTurnSystem();
        SpawnedObjects[0].SetActive(false);
        RemoveAll();
    }
    /// <summary>
    /// Undoes the hiding in reverse: it unhooks the health handler and returns the owner to
    /// SavedPlayer. It then reactivates the owner, plays its spawn fall and re-inserts it on the
    /// map. Actions are zeroed before the owner re-registers with the turn system. Finally it
    /// clears SpawnedObjects and drops the ExitCombat subscription.
    /// </summary>
    private void RemoveAll()
    {
        SpawnedObjects[0].GetComponent<Health>().OnHealthReachedZero -= OnHealthReachedZero;

        SavedPlayer.AddCreatureToMyCommand(OwnerRef.GetComponent<Creature>());

        OwnerRef.gameObject.SetActive(true);
        OwnerRef.GetComponent<CreatureAnimations>().SpawnFall();
        SingletonMonoBehaviour<Map>.Instance.MapAreaRef.InsertMapObject(OwnerRef);
        OwnerRef.GetComponent<Creature>().PrimaryActions.SetToZero();
        OwnerRef.GetComponent<Creature>().RegisterWithTurnSystem();

        SpawnedObjects.Clear();

        MapEvents.Instance.Unsubscribe(GameServerObjectEventId.ExitCombat, OnCombatExit, this);
    }
}

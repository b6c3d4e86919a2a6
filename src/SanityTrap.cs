/*
 * A BlackTile variant. After the base move handling, if HelpePlay returns false for the hero's
 * Sanity skill, a waiting event is queued that makes the hero use its first weapon through the AI.
 * While that event runs, this tile is listed in the turn system's ActiveEvents, and it is removed
 * at the end of the coroutine.
 */
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using Unity.Burst.CompilerServices;
using UnityEngine;

public class SanityTrap : BlackTile
{
    protected override void OnActivatedOnMove(MoveStepArgs args)
    {
        base.OnActivatedOnMove(args);

        if (!HeroAttributes.HelpePlay("SanityAttributeTest", args.CreatureRef, HeroSkillId.Sanity, false))
        {
            // The lambda captures this tile, which becomes the ActiveEvents entry for the
            // sequence.
            SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Add(new WaitingEventData { ActionRef = a => AttackEvent(a, this), Args = args });
        }
    }

    /// <summary>
    /// Adds mono to ActiveEvents before starting the coroutine on the creature; DelaySequence
    /// removes it when it finishes.
    /// </summary>
    public static void AttackEvent(EventArguments sourceArgs, MonoBehaviour mono)
    {
        var args = sourceArgs as MoveStepArgs;
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(mono);
        args.CreatureRef.StartCoroutine(DelaySequence(sourceArgs, mono));
    }

    /// <summary>
    /// With no weapons, this only removes mono from ActiveEvents. Otherwise it waits 0.2 s, shows
    /// the speech line and waits 1 s before switching the team. The hero's team is set to Monsters
    /// around the AI power use and then set back to Heroes, not to whatever team it had before.
    /// </summary>
    public static  IEnumerator  DelaySequence(EventArguments sourceArgs, MonoBehaviour mono)
    {
        var args = sourceArgs as MoveStepArgs;
        var creature = args.CreatureRef.GetComponent<Creature>();
        var weapons = args.CreatureRef.GetComponent<Creature>().GetAllWeapons();

        if (weapons.Count > 0)
        {
            yield return new WaitForSeconds(0.2f);
            var messageData1 = new MessageData(Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("CharacterSpeech.NoTrust"), creature.transform);
            SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(messageData1);

          


            yield return new WaitForSeconds(1f);
            creature.Team = CreatureTeamId.Monsters;

            bool wasInPlayerTurn = false;
            // If the turn state is None, it is forced to Combat for the AI action and returned to
            // None afterwards.
            if (SingletonMonoBehaviour<CharacterTurnSystem>.Instance.State == CharacterTurnSystem.TurnBasedStateId.None)
            {
                wasInPlayerTurn = true;
                SingletonMonoBehaviour<CharacterTurnSystem>.Instance.SetStateManually(CharacterTurnSystem.TurnBasedStateId.Combat);
            }
            creature.GetComponent<CreatureAI>().PrepareDataForStandAloneAction();
            // Uses the first weapon only; PrepareDataForStandAloneAction is called first to set up
            // the AI for this single action.
            creature.GetComponent<CreatureAI>().TryUsePower(weapons[0]);


            
            creature.Team = CreatureTeamId.Heroes;
            if (wasInPlayerTurn)
            {
                SingletonMonoBehaviour<CharacterTurnSystem>.Instance.SetStateManually(CharacterTurnSystem.TurnBasedStateId.None);
            }
        }

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(mono);
    }
}

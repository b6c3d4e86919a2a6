using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// When its owner hits a living target with its default normal weapon, it may call in the nearest
/// ally with a weapon to attack that same target. The damage handler rolls the dice and queues the
/// follow-up in WaitingEvents with the original event arguments. It then refreshes the status icon
/// from the next roll's preview. When the queued event runs, OnWaitingEventExecuted picks and tries
/// allies one by one.
/// </summary>
public class FollowMePower : BasePower
{
    public int TriggerEveryXRolls = 1;
    RandomDiceRollerTrueOrFalse Dice;
    public float DelayToTrigger;
    public override void Initialize()
    {
        Dice = new RandomDiceRollerTrueOrFalse(TriggerEveryXRolls);
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnAfterReceiveDamageSource, OnAfterReceiveDamageSource, this);
        if (Dice.Preview())
        {
            AddAsActiveStatusPower();
        }
    }
    public override string GetTooltipDescription(string baseText)
    {
        return base.GetTooltipDescription(string.Format(baseText, GetPercentTooltip(1, TriggerEveryXRolls)));
    }
    void OnAfterReceiveDamageSource(EventArguments args)
    {
        var evtArgs = args as DamageSourceEventArgs;
        // The event is raised for all damage on the map, so only hits the owner dealt are
        // considered.
        if (evtArgs.Attacker == OwnerRef) //Only if the owner is the attacker.
        {
            if (evtArgs.CardUsed != null && evtArgs.CardUsed.IsDefaultNormalWeaponCard())
            {
                // Checked after damage is applied, so a killing blow never triggers a follow-up
                // attack.
                if (evtArgs.Defender.GetComponent<Health>().Amount > 0)  //If target is ALIVE
                {
                    if (Dice.Roll())
                    {
                        CharacterTurnSystem.Instance.WaitingEvents.Add(new WaitingEventData()
                        {
                            ActionRef = OnWaitingEventExecuted,
                            Args = args
                        });
                    }
                    RemoveAsActiveStatusPower();
                    if (Dice.Preview())
                    {
                        AddAsActiveStatusPower();
                    }
                }
            }
        }
    }
    /// <summary>
    /// The owner's alive state and the defender's health are checked again when the queued event
    /// runs, since either may have changed while it waited.
    /// </summary>
    public void OnWaitingEventExecuted(EventArguments args) 
    {
        DamageSourceEventArgs evtArgs = args as DamageSourceEventArgs;
        Creature creature = OwnerRef.GetComponent<Creature>();

        //If the owner died, then the pet can't attack.
        if (creature.GetComponent<Health>().IsDead == true)
        {
            return;
        }
        if (creature.PlayerOwnerRef == null)  //This can happen in bugged crashes when the OwnerRef reference is lost.
        {
            return;
        }
        // The copy lets failed allies be removed without changing the player's real list.
        List<Creature> Friendlies = new List<Creature>(creature.PlayerOwnerRef.CreaturesUnderMyCommand);  //Copy so we don't have to modify the original list each time
        while (true)
        {
            float ClosestDistance = System.Single.MaxValue;
            Creature ClosestTarget = null;
            for (int i = 0; i < Friendlies.Count; i++)
            {
                // The owner and allies without a default weapon are never picked. Stealthed allies
                // are skipped as well.
                if (Friendlies[i] != creature && Friendlies[i].GetDefaultWeapon() != null)
                {
                    if (Friendlies[i].CanBeTargetedIndirectly() == false) continue;  //If it's stealthed, skip it

                    // The closest remaining ally by FloatDistanceXY wins. On a tie, the first one
                    // in the list is kept.
                    float Distance = Queries.FloatDistanceXY(OwnerRef.GridPosition, Friendlies[i].GetComponent<MapObject>().GridPosition);
					if (Distance < ClosestDistance)
                    {
                        ClosestDistance = Distance;
                        ClosestTarget = Friendlies[i];
                    }
                }
            }
            if (ClosestTarget != null && evtArgs.Defender.GetComponent<Health>().Amount > 0)  //If ally, attack it
            {
                //Attack the target
                CreatureAI AI = ClosestTarget.GetComponent<CreatureAI>();
                PowerSlot WeaponSlot = AI.GetComponent<Creature>().GetDefaultWeapon();
                if(WeaponSlot == null) { break; }
                AI.PrepareDataForStandAloneAction_AgainstSpecificEnemy(evtArgs.Defender.GetComponent<Creature>());
                // The AI is pointed at the original defender before trying its default weapon.
                bool AttackedSuccessfully = AI.TryUsePower(WeaponSlot);

                // Only one ally attacks. The first success plays the sound and stops the search.
                if (AttackedSuccessfully)  //We've got someone to attack
                {
                    //Make the SFX play
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
                    break;
                }
                else
                {
                    // A failed ally is dropped and the nearest of the rest is tried. This repeats
                    // until one succeeds, none are left, or the defender is no longer alive.
                    Friendlies.Remove(ClosestTarget);  //Invalid target, try again with another
                    continue;
                }
            }
            break; //No more target. Stop.
        }
    }
}

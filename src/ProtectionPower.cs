/*
 * Lets the owner guard one creature and strike back at whoever hits it with a plain weapon attack.
 * UseRoutine picks the guarded creature from the target tile and marks it with an active status.
 * OnAfterReceiveDamageSource does not counterattack at once. It queues a WaitingEventData on
 * CharacterTurnSystem, and OnWaitingEventExecuted performs the strike later. ExitCombat clears the
 * guard.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ProtectionPower : BasePower
{
    public int TriggerEveryXRolls = 1;
    private UsePowerArgs  UsePowerArgsStored;
    private RandomDiceRollerTrueOrFalse Dice;
    /// <summary>
    /// Holds the creature currently guarded, or null. Only one creature is guarded at a time.
    /// </summary>
    public Creature WhoIsProtected { get; private set; }

    public float DelayToTrigger;

    public override void Initialize()
    {
        Dice = new RandomDiceRollerTrueOrFalse(TriggerEveryXRolls);
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnAfterReceiveDamageSource, OnAfterReceiveDamageSource, this);
    }

    /// <summary>
    /// Leaving combat removes the status from the guarded creature and clears the reference, so a
    /// later combat needs a new use.
    /// </summary>
    private void ExitCombat(EventArguments args)
    {
        if (WhoIsProtected != null)
        {
            RemoveAsActiveStatusPower(WhoIsProtected);
        }
        WhoIsProtected = null;
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        // Using the power again moves the guard. The status is removed from the previous creature
        // before it is added to the new one.
        if (WhoIsProtected != null)
        {
            RemoveAsActiveStatusPower(WhoIsProtected);
        }
        UsePowerArgsStored = args;
        WhoIsProtected = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(args.TargetPosition);
        AddAsActiveStatusPower(WhoIsProtected);
        yield return null;
    }

    private void OnAfterReceiveDamageSource(EventArguments args)
    {
        DamageSourceEventArgs dse = args as DamageSourceEventArgs;
        // A counter is queued only when an attacker exists, a creature is guarded, that creature
        // is the defender, and the hit used the default normal weapon card.
        if (dse.Attacker != null 
            && WhoIsProtected != null 
            && dse.Defender == WhoIsProtected.AsMapObject 
            && dse.CardUsed != null && dse.CardUsed.IsDefaultNormalWeaponCard())
        {
            SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Add( new WaitingEventData {ActionRef = OnWaitingEventExecuted, Args = args });
        }
    }

    public void OnWaitingEventExecuted(EventArguments args)
    {
        MapObject attacker = (args as DamageSourceEventArgs).Attacker;
        Creature me = OwnerRef.GetComponent<Creature>();

        // The counter is skipped if the owner is missing or dead, or if the attacker's health has
        // already dropped to 0 or below before the queued event runs.
        if (me != null && !me.GetComponent<Health>().IsDead && attacker.GetComponent<Health>().Amount > 0)
        {
            CreatureAI ai = me.GetComponent<CreatureAI>();
            
            PowerSlot weapon = ai.GetComponent<Creature>().GetDefaultWeapon();
            if(weapon != null)
            {
                // The AI is aimed at this attacker before the default weapon is tried. The sound
                // plays only when TryUsePower reports success.
                ai.PrepareDataForStandAloneAction_AgainstSpecificEnemy(attacker.GetComponent<Creature>());
                if (ai.TryUsePower(weapon))
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
                }
            }
        }
    }
}

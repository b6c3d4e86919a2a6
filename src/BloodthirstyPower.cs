/*
 * Queues a follow-up weapon attack after the owner's turn-start fury attack lands. Initialize
 * subscribes to the owner's attacker hit event; a qualifying hit adds a waiting event to
 * CharacterTurnSystem, whose execution starts a delayed attack through CreatureAI with the first
 * weapon slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BloodthirstyPower : BasePower
{
    public float DelayToTrigger;

    public override void Initialize()
    {
        // Requires OwnerRef to be set before Initialize runs.
        OwnerRef.OnWeaponHitCompleted_Attacker += OnWeaponHitCompleted;
    }




    private void OnWeaponHitCompleted(WeaponAttackArgs args)
    {
        // Only hits tagged WeaponFuryTurnStarted queue a follow-up; the attack args travel with
        // the waiting event.
        if (args.AttackModifiers.Contains(PowerModifierId.WeaponFuryTurnStarted))
        {
            WaitingEventData evntArgs = new WaitingEventData
            {
                ActionRef = OnWaitingEventExecuted,
                Args = args
            };
            CharacterTurnSystem.Instance.WaitingEvents.Add(evntArgs);
        }
    }

    public void OnWaitingEventExecuted(EventArguments sourceArgs)
    {
        WeaponAttackArgs attackArgs = (WeaponAttackArgs)sourceArgs;
        
        // The follow-up attack carries this modifier, so its own hit does not queue another one.
        if (attackArgs.AttackModifiers.Contains(PowerModifierId.WeaponFuryPostAttackTriggered))
        {
            return;
        }



        if (!CharacterTurnSystem.Instance.HasEnemies(OwnerRef.GetComponent<Creature>()))
        {
            return;
        }

        StartCoroutine(PlayAttack());
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        yield break;
    }

    private IEnumerator PlayAttack()
    {
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        // The power stays in ActiveEvents only during the delay, not during the attack.
        yield return new WaitForSeconds(DelayToTrigger);
        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);

        CreatureAI ai = OwnerRef.GetComponent<CreatureAI>();
        List<PowerSlot> weapons = OwnerRef.GetComponent<Creature>().GetAllWeapons();
        if (weapons.Count > 0)
        {
            ai.PrepareDataForStandAloneAction();
            // Uses the first weapon returned; with no weapons nothing happens.
            ai.TryUsePower(weapons[0], false, new List<PowerModifierId>()
            {
                PowerModifierId.WeaponFuryPostAttackTriggered
            });
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
        }
    }
}

/*
 * This power gives the owner a chance to counter-attack when it is hit. Each weapon hit where the
 * owner defends is checked, and a dice roll decides whether the counter fires. On success, the
 * owner plays a short cast animation and uses its default weapon on the cell next to the attacker.
 * The status marker is shown or hidden depending on the dice preview, both at setup and after each
 * attempt.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;

public class Barbarian_CounterAttackPower : BasePower
{
    /// <summary>
    /// The dice is built from TriggerEveryXRolls. Roll decides whether the counter fires, and
    /// Preview decides whether the status marker is shown.
    /// </summary>
    RandomDiceRollerTrueOrFalse Dice;
    public int TriggerEveryXRolls = 1;
    public override void Initialize()
    {
        Dice = new RandomDiceRollerTrueOrFalse(TriggerEveryXRolls);
        OwnerRef.OnWeaponHitCompleted_IAmDefender += OnWeaponHit;
        if (Dice.Preview() == true)
        {
            AddAsActiveStatusPower();
        }
    }

    public override string GetTooltipDescription(string baseText)
    {
        // GetPercentTooltip(1, TriggerEveryXRolls) fills the percentage shown in the tooltip, so
        // for example a value of 4 describes one trigger in four rolls.
        return base.GetTooltipDescription(string.Format(baseText, GetPercentTooltip(1, TriggerEveryXRolls)));
    }

    private void OnWeaponHit(WeaponAttackArgs args)
    {
        // Attacks tagged as invalid for counter-attacks are ignored before any other check, so
        // they never start the routine.
        if (args.AttackModifiers.Contains(PowerModifierId.InvalidForCounterAttack))
        {
            return;
        }
        if (this.gameObject.activeInHierarchy == true && VerifyCanRun(args) == true)
        {
            StartCoroutine(OnWaitingEventExecutedRoutine(args));
        }
    }

    /// <summary>
    /// The counter needs four things: the attacker exists, the attacker has a Health component with
    /// an amount above zero, the owner is still alive, and at least one defender is alive. An empty
    /// defender list gives zero alive defenders and returns false.
    /// </summary>
    public bool VerifyCanRun(WeaponAttackArgs args)
    {
        if (args.Attacker == null)
        {
            return false;
        }
        if (args.Attacker.GetComponent<Health>() == null)
        {
            return false;
        }
        if (args.Attacker.GetComponent<Health>().Amount <= 0)
        {
            return false;
        }

        if (OwnerRef.GetComponent<Health>().Amount <= 0)
        {
            return false;
        }

        int numAlive = 0;
        for (int i = 0; i < args.Defenders.Count; i++)
        {
            if (args.Defenders[i].GetComponent<Health>().Amount > 0)
            {
                numAlive++;
            }
        }
        if (numAlive == 0)
        {
            return false;
        }

        return true;
    }

    public void OnWaitingEventExecuted(EventArguments sourceArgs)
    {
        WeaponAttackArgs args = (WeaponAttackArgs)sourceArgs;
        if (VerifyCanRun(args) == false)
        {
            return;
        }
        StartCoroutine(OnWaitingEventExecutedRoutine(sourceArgs));
    }

    private IEnumerator OnWaitingEventExecutedRoutine(EventArguments sourceArgs)
    {
        WeaponAttackArgs args = (WeaponAttackArgs)sourceArgs;
        // If no adjacent attack cell is found, the routine ends before the dice is rolled, and the
        // status marker is not updated.
        Vector2Int? target = GetAdjacentAttackCell(args.Attacker.GetComponent<Creature>());
        if (target != null)
        {
            if (Dice.Roll() == true)
            {
                // The power joins the active events before the cast animation and leaves after the
                // weapon use is started. The weapon's Use is not waited on here.
                SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
                RemoveAsActiveStatusPower();
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
                yield return StartCoroutine(PlaySpellCastAnimationImediatelyOnly(OwnerRef, 0.8f));
                UsePowerArgs usePowerArgs = new UsePowerArgs()
                {
                    TargetPosition = target.Value,
                    IsPlayerAction = false,
                    TeamDuringDamageEvent = OwnerRef.GetComponent<Creature>().Team,
                    Caster = OwnerRef,
                };
                // If the owner has no default weapon, the counter uses up the roll but makes no
                // attack.
                PowerSlot defaultWeapon = OwnerRef.GetComponent<Creature>().GetDefaultWeapon();
                if (defaultWeapon != null)
                {
                    defaultWeapon.PowerPrefabInstance.Use(usePowerArgs);
                }

                SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
            }

            // The marker was removed when the counter fired, and it is added again only if the
            // next roll previews as a trigger.
            if (Dice.Preview() == true)
            {
                AddAsActiveStatusPower();
            }
        }
    }
}

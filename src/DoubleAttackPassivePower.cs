/*
 * Gives the owner a chance at an extra weapon attack after each weapon hit it lands. Every hit
 * queues a waiting event on CharacterTurnSystem instead of acting inside the hit callback. When
 * that event runs, the attacker, the owner and at least one defender must still be alive. A
 * coroutine then checks adjacency to the first defender and rolls the dice, and on success it
 * attacks again with the owner's first weapon. That extra attack carries NoDoubleTriggerDataTag,
 * which OnWeaponHit ignores, so it cannot chain. The active-status marker follows Dice.Preview().
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class DoubleAttackPassivePower : BasePower
{
    /// <summary>
    /// Passed to the dice roller and, as the second argument of GetPercentTooltip, to the tooltip
    /// text.
    /// </summary>
    public int TriggerEveryXRolls = 1;
    private RandomDiceRollerTrueOrFalse Dice;

    public override void Initialize()
    {
        Dice = new RandomDiceRollerTrueOrFalse(TriggerEveryXRolls);
        OwnerRef.OnWeaponHitCompleted_Attacker += OnWeaponHit;

        // The marker is shown whenever the dice preview is true; the routine removes it on a
        // successful roll and adds it back when the preview turns true again.
        if (Dice.Preview())
        {
            AddAsActiveStatusPower();
        }
    }

    public override string GetTooltipDescription(string baseText)
    {
        return base.GetTooltipDescription(string.Format(baseText, GetPercentTooltip(1, TriggerEveryXRolls)));
    }
    private void OnWeaponHit(WeaponAttackArgs args)
    {
        // Hits from the extra attack itself carry this tag, so they queue no further attack.
        if(args.AttackModifiers.Contains(PowerModifierId.NoDoubleTriggerDataTag))
        {
            return;
        }

        CharacterTurnSystem.Instance.WaitingEvents.Add(new WaitingEventData
        {
            ActionRef = OnWaitingEventExecuted,
            Args = args
        });
    }
    /// <summary>
    /// Returns false if the attacker is missing, has no Health or is at zero health, or if the
    /// owner is at zero health. It also returns false when no defender is above zero health, which
    /// includes an empty Defenders list. One living defender is enough to pass.
    /// </summary>
    public bool VerifyCanRun(WeaponAttackArgs args)
    {
        //If this no longer makes sense

        if (args.Attacker == null)
        {
            return false;
        }
        if (args.Attacker.GetComponent<Health>() == null)
        {
            return false;
        }
        if(args.Attacker.GetComponent<Health>().Amount <= 0)
        {
            return false;
        }
        if(OwnerRef.GetComponent<Health>().Amount <= 0)
        {
            return false;
        }


        int countAlive = 0;
        for (int i = 0; i < args.Defenders.Count; i++)
        {
            if (args.Defenders[i].GetComponent<Health>().Amount > 0)
            {
                countAlive++;
            }
        }

        if(countAlive == 0)
        {
            return false;
        }

        return true;
    }
    public void OnWaitingEventExecuted(EventArguments sourceArgs)
    {
        WeaponAttackArgs args = sourceArgs as WeaponAttackArgs;

        // Unity cannot start coroutines on an inactive GameObject, so the check comes before
        // StartCoroutine.
        if (gameObject.activeInHierarchy &&
            VerifyCanRun(args))
        {
            StartCoroutine(OnWaitingEventExecutedRoutine(sourceArgs));
        }
    }
    private IEnumerator OnWaitingEventExecutedRoutine(EventArguments sourceArgs)
    {
        WeaponAttackArgs args = sourceArgs as WeaponAttackArgs;
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);

        // Only the first defender is considered here, even if VerifyCanRun passed because a
        // different defender was still alive.
        if (!args.Defenders[0].GetComponent<Health>().IsDead)
        {
            if (Queries.IsAdjacentTo(OwnerRef, args.Defenders[0].AsMapObject))
            {
                CreatureAI ownerAI = OwnerRef.GetComponent<CreatureAI>();
                List<PowerSlot> weapons = OwnerRef.GetComponent<Creature>().GetAllWeapons();

                if (weapons.Count > 0)
                {
                    ownerAI.PrepareDataForStandAloneAction_AgainstSpecificEnemy(args.Defenders[0]);

                    CreatureAIData d = ownerAI.GetComponent<CreatureAIData>();

                    if (d.AllEnemiesInCombatAdjacent.Count > 0)
                    {
                        // The dice roll only after the defender, adjacency, weapon and
                        // adjacent-enemy checks all pass; a failed check consumes no roll.
                        if (Dice.Roll())
                        {
                            RemoveAsActiveStatusPower();
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
                            yield return StartCoroutine(PlaySpellCastAnimationImediatelyOnly(OwnerRef, 0.8f));
                            // Attacks with the first weapon slot, tagged so that OnWeaponHit
                            // ignores its hits.
                            ownerAI.TryUsePower(weapons[0], false, new List<PowerModifierId>() { PowerModifierId.NoDoubleTriggerDataTag });
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
                        }
                        if (Dice.Preview())
                        {
                            AddAsActiveStatusPower();
                        }
                    }
                }
            }

        }
        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }
}

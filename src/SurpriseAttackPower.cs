/*
 * Gives the owner a chance at a free weapon attack when combat starts. The enter-combat event is
 * queued as a waiting event. When it runs and the owner is alive and active, the AI uses the
 * owner's first weapon if an enemy is available and the dice roll succeeds. The status icon is
 * shown while Dice.Preview returns true and is refreshed once all active and waiting events are
 * finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SurpriseAttackPower : BasePower
{
    RandomDiceRollerTrueOrFalse Dice;
    public int TriggerEveryXRolls = 1;
    public float DelayToTrigger;

    public override void Initialize()
    {
        Dice = new RandomDiceRollerTrueOrFalse(TriggerEveryXRolls);
        MapEvents.Instance.Subscribe(GameServerObjectEventId.EnterCombat,OnCombatEnter, this);

        if (Dice.Preview()) AddAsActiveStatusPower();
    }

    public override string GetTooltipDescription(string baseText)
    {
        // Inserts the chance from GetPercentTooltip(1, TriggerEveryXRolls), then passes the text
        // on to the base formatting.
        return base.GetTooltipDescription(string.Format(baseText, GetPercentTooltip(1, TriggerEveryXRolls)));
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        //This power is not meant to use
        throw new System.NotImplementedException();
    }

    void OnCombatEnter(EventArguments eventArgs )
    {
        // Deferred into WaitingEvents instead of attacking inside the enter-combat event itself.
        CharacterTurnSystem.Instance.WaitingEvents.Add(new WaitingEventData() { ActionRef = OnWaitingEventExecuted, Args = eventArgs });
    }

    public void OnWaitingEventExecuted(EventArguments sourceArgs)
    {
        if (!( OwnerRef.GetComponent<Health>().IsDead || !gameObject.activeInHierarchy)) //If Is inactive in hierarchy, means it wasnt destroyed, and Isnt gonna be destroyed in one more frame, so we shouldnt expend this Power
        {
            StartCoroutine( OnWaitingEventExecutedRoutine(sourceArgs));
        }
    }

    IEnumerator OnWaitingEventExecutedRoutine(EventArguments sourceArgs)
    {
        CreatureAI AI = OwnerRef.GetComponent<CreatureAI>();
        List<PowerSlot> allWeapons = OwnerRef.GetComponent<Creature>().GetAllWeapons();
        if (allWeapons.Count > 0)
        {
            AI.PrepareDataForStandAloneAction();
            if (AI.AIDataRef.HasAtLeastOneEnemyToAttack())
            {
                // The dice are rolled only after the weapon and enemy checks pass.
                if ( Dice.Roll() )
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);

                    AI.TryUsePower(allWeapons[0], false);
                }
                yield return null;

                // Runs whether or not the roll succeeded. When there are no weapons or no enemy,
                // the icon is not refreshed at all.
                StartCoroutine(ActivateIcon());
            }
        }
    }
    IEnumerator ActivateIcon()
    {
        yield return null;
        // Waits until the attack chain and any queued events are finished before changing the
        // icon.
        while (CharacterTurnSystem.Instance.ActiveEvents.Count>0 || CharacterTurnSystem.Instance.WaitingEvents.Count>0)
        {
            yield return null;
        }
        RemoveAsActiveStatusPower();
        if (Dice.Preview()) AddAsActiveStatusPower();
    }
}

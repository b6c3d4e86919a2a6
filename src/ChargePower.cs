/*
 * At each combat start, lets the owner try a free attack with its first weapon. The attempt is
 * gated by a RandomDiceRollerTrueOrFalse built from TriggerEveryXRolls. OnCombatEnter only queues
 * a waiting event. When the turn system runs it, OnWaitingEventExecuted checks that the owner is
 * alive and active, refreshes its AI data, and rolls only if an enemy can be attacked.
 * ActivateIcon then sets the status icon from Dice.Preview() once the turn system is idle.
 * OwnerDied drops both subscriptions.
 */
using System.Collections;
using UnityEngine;

public class ChargePower : BasePower
{
    public int TriggerEveryXRolls = 1;

    RandomDiceRollerTrueOrFalse Dice;
    public float DelayToTrigger;

    public override void Initialize()
    {
        OwnerRef.GetComponent<Health>().OnHealthReachedZero += OwnerDied;
        Dice = new RandomDiceRollerTrueOrFalse(TriggerEveryXRolls);

        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.EnterCombat, OnCombatEnter, this);

        if (Dice.Preview())
            AddAsActiveStatusPower();
    }

    void OwnerDied(HealthChangedEventArgs args)
    {
        OwnerRef.GetComponent<Health>().OnHealthReachedZero -= OwnerDied;
        SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.EnterCombat, OnCombatEnter, this);
    }

    public override string GetTooltipDescription(string baseText)
    {
        return base.GetTooltipDescription(string.Format(baseText, GetPercentTooltip(1, TriggerEveryXRolls)));
    }

    void OnCombatEnter(EventArguments eventArgs)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Add(new WaitingEventData()
        {
            ActionRef = OnWaitingEventExecuted,
            Args = eventArgs
        });
    }

    public void OnWaitingEventExecuted(EventArguments sourceArgs)
    {
        if (OwnerRef.GetComponent<Health>().IsDead || gameObject.activeInHierarchy == false)
            return;

        CreatureAI ai = OwnerRef.GetComponent<CreatureAI>();
        CreatureAIData aiData = OwnerRef.GetComponent<CreatureAIData>();

        OwnerRef.GetComponent<CreatureAI>().PrepareDataForStandAloneAction();

        if (aiData.HasAtLeastOneEnemyToAttack())
        {
            if (Dice.Roll())
            {
                // Only the first weapon is tried, and the sound plays only when the AI actually
                // used it.
                var weapons = OwnerRef.GetComponent<Creature>().GetAllWeapons();
                if (weapons.Count > 0)
                {
                    ai.PrepareDataForStandAloneAction();

                    if (ai.TryUsePower(weapons[0]))
                        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
                }
            }
            StartCoroutine(ActivateIcon());
        }
    }
    IEnumerator ActivateIcon()
    {
        // Skips two frames, then waits until no active or waiting events remain, so the icon
        // changes only after the attack has played out.
        yield return null;
        yield return null;

        while (SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Count > 0 || SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Count > 0)
        {
            yield return null;
        }

        RemoveAsActiveStatusPower();

        if (Dice.Preview())
            AddAsActiveStatusPower();
    }
}

/*
 * Lets the owner survive a hit. When a health reduction leaves the amount below 1 and the dice
 * roll succeeds, health is set back to 1 and the change is tagged CheatDeath. The handler is
 * removed in OnDisable.
 */
using UnityEngine;

public class CheatDeathPower : BasePower
{
    public int TriggerEveryXRolls = 1;

    RandomDiceRollerTrueOrFalse Dice;

    public override void Initialize()
    {
        Dice = new RandomDiceRollerTrueOrFalse(TriggerEveryXRolls);

        OwnerRef.GetComponent<Health>().OnHealthReduced += OnHealthReduced;
    }

    private void OnDisable()
    {
        OwnerRef.GetComponent<Health>().OnHealthReduced -= OnHealthReduced;
    }

    void OnHealthReduced(HealthChangedEventArgs args)
    {
        if (args.HealthRef.Amount < 1)
        {
            if (Dice.Roll())
            {
                args.Modifiers.Add(HealthEventModifierId.CheatDeath);
                args.HealthRef.Set(1);
            }
        }
    }
}

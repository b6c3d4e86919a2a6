/*
 * Tracks a per-turn action budget: Set fixes the maximum and fills Amount to it, each completed
 * action takes one away, SetToMax refills it, and SetToZero empties it.
 */
using NaughtyAttributes;
using UnityEngine;

public class Actions
{
    public int MaxSquaresToMovePerAction { get; set; }

    [ShowNativeProperty]
    public int Amount { get; set; }

    public int MaxActionsPerTurn { get; set; }

    public bool HasActionsLeft => Amount > 0;

    public void Set(int amount)
    {
        MaxActionsPerTurn = amount;
        Amount = amount;
    }

    public void SetToMax()
    {
        Amount = MaxActionsPerTurn;
    }

    public void OnActionCompleted()
    {
        Amount -= 1;
    }

    public void SetToZero()
    {
        Amount = 0;
    }
}

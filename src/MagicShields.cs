/*
 * Tracks a shield count that can be raised, lowered or set, and fires a callback after any
 * reduction that leaves the count at zero or below.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

public class MagicShields : MonoBehaviour
{
    [ShowNativeProperty]
    public int Amount { get; private set; }

    public bool IsDead => Amount <= 0;
    public Action<MagicShields> OnMagicShieldsReachedZero;
    public void Reduce(int amount)
    {
        Amount -= amount;
        if (Amount <= 0)
        {
            OnMagicShieldsReachedZero.Invoke(this);
        }
    }

    public void Increase(int amount)
    {
        Amount += amount;
    }

    public void Set(int amount)
    {
        Amount = amount;
    }
}

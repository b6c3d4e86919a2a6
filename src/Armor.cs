/*
 * Holds an armor count; Reduce subtracts and invokes OnArmorReachedZero every time the result is
 * zero or below, while Increase and Set change it without notifying.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

public class Armor : MonoBehaviour
{
    public Action<Armor> OnArmorReachedZero;

    [ShowNativeProperty]
    public int Amount { get; private set; }

    public bool IsDead => Amount <= 0;

    public void Reduce(int amount)
    {
        Amount -= amount;

        if (Amount <= 0)
        {
            OnArmorReachedZero(this);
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

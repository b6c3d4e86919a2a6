/*
 * Holds a damage range and keeps the next amount already rolled in NextDamage; taking it through
 * GetNextDamageAndRoll rerolls.
 */
using UnityEngine;

public class Damage : MonoBehaviour {
    public DamageId Id;

    public int MinAmount = 1;
    public int MaxAmount = 1;

    public int NextDamage { get; private set; }

    void Start() {
        Roll();
    }

    public string GetTooltipFormat() {
        // Equal bounds give a single number, e.g. "3" rather than "3-3".
        if (MinAmount == MaxAmount) return $"{MinAmount}";
        return $"{MinAmount}-{MaxAmount}";
    }

    void Roll() {
        NextDamage = RNG.Next(MinAmount, MaxAmount + 1);
    }

    public int GetNextDamageAndRoll() {
        int toReturn = NextDamage;
        Roll();
        return toReturn;
    }
}

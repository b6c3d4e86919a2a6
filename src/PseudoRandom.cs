/*
 * Produces a boolean roll that comes up true exactly once in each block of MaxTries rolls, at a
 * position chosen at random from MinTries to MaxTries - 1 (zero-based). For example, Seed(2, 5)
 * makes the 3rd, 4th or 5th roll true, then starts a new block of 5.
 */
using System;

public class PseudoRandom
{
    int MinTries;
    int MaxTries;
    private int TriesPerformed;

    private bool[] preGeneratedTable;
    /// <summary>
    /// 0 - false 
    /// 1 - true
    /// </summary>

    public bool Roll()
    {
        bool result = false;
        // Seed must be called first; before it, the table is unset.
        if (preGeneratedTable[TriesPerformed])
        {
            result = true;
        }

        TriesPerformed++;
        if (TriesPerformed >= MaxTries)
        {
            PickWhenTheGoodRollWillHappen();
        }

        return result;
    }

    public void Seed(int minTries, int maxTries)
    {
        this.MinTries = minTries;
        this.MaxTries = maxTries;
        preGeneratedTable = new bool[MaxTries];
        PickWhenTheGoodRollWillHappen();
    }

    private void PickWhenTheGoodRollWillHappen()
    {
        TriesPerformed = 0;
        // RNG.Next excludes its upper bound, so the index always falls inside the MaxTries-long
        // table.
        int MinimumRolls = RNG.Next(MinTries, MaxTries);
        Array.Clear(preGeneratedTable, 0, preGeneratedTable.Length);

        preGeneratedTable[MinimumRolls] = true;
    }
}

/*
 * Dice helpers that draw from the shared RNG ahead of time, so each one can preview its next
 * result before rolling it.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class RandomDiceRoller
{

}


public class RandomDiceRoller_Default : RandomDiceRoller
{
    protected int Sides;
    private int NextRoll;

    public int Roll()
    {
        int result = NextRoll;

        // The following value is drawn now, so Preview always shows what the next Roll will
        // return; with 6 sides, Next(1, 7) gives 1 to 6.
        NextRoll = RNG.Next(1, Sides + 1);

        return result;
    }

    public RandomDiceRoller_Default(int sides)
    {
        this.Sides = sides;
        NextRoll = RNG.Next(1, Sides + 1);
    }

    public int Preview()
    {
        return NextRoll;
    }
}

/// <summary>
/// Shuffle-bag style roller: each batch of Sides rolls has exactly one true. With 4 sides, one roll
/// in every consecutive 4 is true.
/// </summary>
public class RandomDiceRollerTrueOrFalse : RandomDiceRoller
{
    protected int Sides;
    List<bool> Rolls = new List<bool>();
    public RandomDiceRollerTrueOrFalse(int sides)
    {
        this.Sides = sides;
        Populate();
    }

    public bool Roll()
    {
        // In a video build both Roll and Preview return false without consuming the bag.
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild)
            return false;

        bool result = Rolls[0];
        Rolls.RemoveAt(0);

        if (Rolls.Count == 0)
        {
            Populate();
        }
        return result;
    }

    public bool Preview()
    {
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild)
            return false;

        return Rolls[0];
    }

    private void Populate()
    {
        for (int i = 0; i < Sides; i++)
        {
            Rolls.Add(false);
        }

        // Populate only runs on an empty list, so the index always points into the batch just
        // added.
        int validRoll = RNG.Next(0, Sides);
        Rolls[validRoll] = true;
    }
}

/// <summary>
/// Queue of MaxPool pre-rolled values in the inclusive range MinNumber..MaxNumber. Roll takes the
/// front and appends a new value, so the pool size stays constant.
/// </summary>
public class RandomNumberFromPool : RandomDiceRoller
{
    private int MaxPool;
    private int MinNumber;
    private int MaxNumber;
    List<int> Pool = new List<int>();
    public RandomNumberFromPool(int minNumber, int maxNumber, int maxPool = 3)
    {
        this.MinNumber = minNumber;
        this.MaxNumber = maxNumber;
        this.MaxPool = maxPool;

        for (int i = 0; i < MaxPool; i++)
        {
            Pool.Add(RNG.Next(minNumber, maxNumber + 1));
        }
    }

    public int Roll()
    {
        int result = Pool[0];
        Pool.RemoveAt(0);

        Pool.Add(RNG.Next(MinNumber, MaxNumber + 1));

        return result;
    }

    public int Preview()
    {
        return Pool[0];
    }

    public void ReRoll()
    {
        Pool.Clear();
        for (int i = 0; i < MaxPool; i++)
        {
            Pool.Add(RNG.Next(MinNumber, MaxNumber + 1));
        }
    }

    public void SetNextRollToMax()
    {
        if (Pool.Count > 0)
        {
            // Only the front value changes; the rest of the queued values are kept.
            Pool[0] = MaxNumber;
        }
    }
}

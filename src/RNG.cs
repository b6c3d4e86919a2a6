/*
 * Keeps a single seeded System.Random for gameplay, so the same seed and the same sequence of
 * calls give the same results. TimesUsedCounter counts every draw, and Initialize must run before
 * any draw.
 */
using System;

public static class RNG
{
    static System.Random DetermisticGameplayRandom;
    public static int TimesUsedCounter { get; private set; }

    public static void Initialize(int seed)
    {
        DetermisticGameplayRandom = new System.Random(seed);
        TimesUsedCounter = 0;
    }

    public static int Next(int minValue, int maxValueNotInclusive)
    {
        TimesUsedCounter++;
        return DetermisticGameplayRandom.Next(minValue, maxValueNotInclusive);
    }

    public static bool NextBool()
    {
        TimesUsedCounter++;
        // Next(0, 2) returns 0 or 1, so this is true for 1.
        return DetermisticGameplayRandom.Next(0, 2) > 0;
    }
}

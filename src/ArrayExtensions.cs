/*
 * Picks a random element from an array or list; Next's exclusive upper bound keeps the index
 * within range.
 */
using System;
using System.Collections.Generic;

public static class ArrayExtensions
{
    private static System.Random Rand = new System.Random();

    public static T RandomElement<T>(this T[] items)
    {
        return items[Rand.Next(0, items.Length)];
    }

    public static T RandomElement<T>(this List<T> items)
    {
        return items[Rand.Next(0, items.Count)];
    }
}

/*
 * Shuffles a list in place with a Fisher–Yates pass from the end, using one shared Random.
 */
using System;
using System.Collections.Generic;

public static class ListExtensions
{
    static System.Random rng = new System.Random();

    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            // Next(n + 1) allows k == n, so an element may stay in place.
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
}

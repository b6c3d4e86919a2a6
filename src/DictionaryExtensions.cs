/*
 * Builds a new dictionary from the source's pairs after sorting them by a random number drawn per
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class DictionaryExtensions
{
    public static Dictionary<TKey, TValue> Shuffle<TKey, TValue>(this Dictionary<TKey, TValue> source)
    {
        Random r = new Random();
        return source.OrderBy(x => r.Next()).ToDictionary(item => item.Key, item => item.Value);
    }
}

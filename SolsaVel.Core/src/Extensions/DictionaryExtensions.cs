/*
 * Adds entries to a dictionary without throwing. SafeAdd keeps an existing key's value, while
 * Update overwrites it. Both do nothing when the dictionary is null.
 */
using System.Collections.Generic;

namespace SolsaVel.Core.Extensions
{
    public static class DictionaryExtensions
    {
        public static void SafeAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            // A null dictionary makes this comparison null rather than false, so Add is not
            // reached.
            if (dictionary?.ContainsKey(key) == false)
                dictionary.Add(key, value);
        }

        public static void Update<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary == null) return;
            if (dictionary.ContainsKey(key)) dictionary[key] = value;
            else dictionary.Add(key, value);
        }
    }
}

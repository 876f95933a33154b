using System.Collections.Generic;

namespace LORRAVIA
{
    public static class DictionaryExtension
    {
        /// <summary>
        /// The value stored under the key, or the default value (null for a class) when the key is
        /// not in the dictionary.
        /// </summary>
        public static TValue Get<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : default;
        }

        /// <summary>
        /// Counts one more occurrence of the key: its count goes up by one, starting from 0 when
        /// the key is not in the dictionary yet.
        /// </summary>
        public static void IncrementDictionaryEntryCount<TKey>(this IDictionary<TKey, int> dictionary, TKey key)
        {
            dictionary[key] = dictionary.TryGetValue(key, out var count) ? count + 1 : 1;
        }
    }
}

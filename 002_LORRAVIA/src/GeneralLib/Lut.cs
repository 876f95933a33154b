using System.Collections.Generic;

namespace GeneralLib
{
    /// <summary>
    /// Look-up helpers for tables kept in dictionaries.
    /// </summary>
    public static class Lut
    {
        /// <summary>
        /// The value stored under <paramref name="key"/>, or <paramref name="defaultValue"/> when
        /// the table has no entry for it.
        /// </summary>
        public static TValue Get<TKey, TValue>(IDictionary<TKey, TValue> table, TKey key, TValue defaultValue)
        {
            TValue value;
            return table.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}

/*
 * A dictionary whose keys and values are RefItem wrappers. Without a custom comparer, a lookup
 * matches only the same wrapper instance, not an equal struct value. Constructors that take an
 * ordinary dictionary first wrap every key and value in fresh RefItem objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace LORRAVIA
{
    public class ReferenceOnlyDictionary<TKey, TValue> : Dictionary<RefItem<TKey>, RefItem<TValue>>
        where TKey : struct
        where TValue : struct
    {
        public ReferenceOnlyDictionary() : base() { }
        public ReferenceOnlyDictionary(int capacity) : base(capacity) { }
        public ReferenceOnlyDictionary(int capacity, IEqualityComparer<RefItem<TKey>> comparer) : base(capacity, comparer) { }
        public ReferenceOnlyDictionary(IEqualityComparer<RefItem<TKey>> comparer) : base(comparer) { }

        public ReferenceOnlyDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<RefItem<TKey>> comparer)
            : base(ConvertToReferenceDictionary(dictionary), comparer) { }

        public ReferenceOnlyDictionary(IDictionary<TKey, TValue> dictionary)
            : base(ConvertToReferenceDictionary(dictionary)) { }

        public ReferenceOnlyDictionary(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Each pair gets new wrappers, so wrapping an original key again will not find it. Callers
        /// must take the wrapped keys from Keys.
        /// </summary>
        private static Dictionary<RefItem<TKey>, RefItem<TValue>> ConvertToReferenceDictionary(IDictionary<TKey, TValue> dict)
        { return dict.Select(kv => new KeyValuePair<RefItem<TKey>, RefItem<TValue>>(new RefItem<TKey>(kv.Key), new RefItem<TValue>(kv.Value)))
                     .ToDictionary(x => x.Key, x => x.Value); }
    }
}

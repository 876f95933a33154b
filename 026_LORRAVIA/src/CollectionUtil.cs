using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LORRAVIA
{
    /// <summary>
    /// Helpers for collections: ranges added to or removed from any collection, the last index of a
    /// list, values gathered per key, and deep copies.
    /// </summary>
    public static class CollectionUtil
    {
        /// <summary>
        /// Adds every item to the collection, in order.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
                collection.Add(item);
        }

        /// <summary>
        /// Removes every item from the collection. The items are read first, so they may come from
        /// the collection itself.
        /// </summary>
        public static void RemoveRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items.ToList())
                collection.Remove(item);
        }

        /// <summary>
        /// Removes the last item; an empty list is left as it is.
        /// </summary>
        public static void RemoveLast<T>(this IList<T> list)
        {
            if (list.Count > 0)
                list.RemoveAt(list.Count - 1);
        }

        /// <summary>
        /// The index of the last item: Count - 1, so -1 for an empty list.
        /// </summary>
        public static int UpperBound<T>(this IList<T> list)
        {
            return list.Count - 1;
        }

        /// <summary>
        /// True when the sequence has no item.
        /// </summary>
        public static bool Empty<T>(this IEnumerable<T> items)
        {
            return !items.Any();
        }

        /// <summary>
        /// Adds the value to the collection kept under the key, creating that collection on the
        /// key's first value.
        /// </summary>
        public static void AddValue<TKey, TValue, TCollection>(this IDictionary<TKey, TCollection> dictionary, TKey key, TValue value)
            where TCollection : ICollection<TValue>, new()
        {
            if (!dictionary.TryGetValue(key, out TCollection values))
            {
                values = new TCollection();
                dictionary.Add(key, values);
            }

            values.Add(value);
        }

        /// <summary>
        /// A new list holding a clone of each item.
        /// </summary>
        public static List<T> DeepClone<T>(IEnumerable<T> items) where T : ICloneable
        {
            return items.Select(item => (T)item.Clone()).ToList();
        }

        /// <summary>
        /// A copy of the whole object graph: every field of every object reached is copied, and an
        /// object reached twice is copied once. Strings, types and other immutable values are
        /// shared; delegates (event subscribers) are not copied and stay null in the copy.
        /// </summary>
        public static T DeepCopyClone<T>(this T original)
        {
            return (T)_deepCopy(original, new Dictionary<object, object>(ReferenceComparer.Instance));
        }

        private static readonly MethodInfo _memberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance);

        private static bool _isShared(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || typeof(MemberInfo).IsAssignableFrom(type) || type.IsPointer;
        }

        private static object _deepCopy(object original, Dictionary<object, object> copies)
        {
            if (original == null)
                return null;

            Type type = original.GetType();
            if (_isShared(type))
                return original;
            if (original is Delegate)
                return null;

            if (!type.IsValueType && copies.TryGetValue(original, out object done))
                return done;

            object copy = _memberwiseClone.Invoke(original, null);
            if (!type.IsValueType)
                copies.Add(original, copy);

            if (type.IsArray)
            {
                if (!_isShared(type.GetElementType()))
                {
                    Array array = (Array)copy;
                    int[] index = new int[array.Rank];
                    foreach (int flat in Enumerable.Range(0, array.Length))
                    {
                        int rest = flat;
                        for (int d = array.Rank - 1; d >= 0; d--)
                        {
                            int length = array.GetLength(d);
                            index[d] = array.GetLowerBound(d) + rest % length;
                            rest /= length;
                        }
                        array.SetValue(_deepCopy(array.GetValue(index), copies), index);
                    }
                }
                return copy;
            }

            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (_isShared(field.FieldType))
                        continue;
                    field.SetValue(copy, _deepCopy(field.GetValue(original), copies));
                }
            }

            return copy;
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y) => ReferenceEquals(x, y);

            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}

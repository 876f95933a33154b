using System.Collections.Generic;

namespace LORRAVIA
{
    public static class ListExtension
    {
        /// <summary>
        /// Appends Capacity items and ignores items already there, e.g. a new List&lt;int&gt;(4)
        /// becomes 4 copies of value; Capacity is read once before the loop, so growth during
        /// the loop is ignored.
        /// </summary>
        public static List<T> InitializeUpToCapacity<T>(this List<T> list, T value)
        {
            for (int i = 0, capacity = list.Capacity; i < capacity; i++)
            {
                list.Add(value);
            }
            return list;
        }

        public static List<T> InitializeUpToCapacity<T>(this List<T> list)
        {
            for (int i = 0, capacity = list.Capacity; i < capacity; i++)
            {
                list.Add(default(T));
            }
            return list;
        }

        /// <summary>
        /// Overwrites existing items only; the list does not grow.
        /// </summary>
        public static List<T> SetElementsUpToCount<T>(this List<T> list, T value)
        {
            for (int i = 0; i < list.Count; i++)
            {
                list[i] = value;
            }
            return list;
        }

        /// <summary>
        /// Plain static helper, not an extension method; equal indices leave the list unchanged.
        /// </summary>
        public static void Swap<T>(IList<T> list, int indexA, int indexB)
        {
            T tmp = list[indexA];
            list[indexA] = list[indexB];
            list[indexB] = tmp;
        }
    }
}

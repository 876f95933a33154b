using System.Collections.Generic;

namespace LORRAVIA
{
    public static class ListExtension
    {
        /// <summary>
        /// Appends Capacity items and ignores items already there, e.g. a new List&lt;int&gt;(4)
        /// becomes 4 copies of value; Capacity may grow during the loop, since it is read again
        /// each pass.
        /// </summary>
        public static List<T> InitializeUpToCapacity<T>(this List<T> list, T value)
        {
            for (int i = 0; i < list.Capacity; i++)
            {
                list.Add(value);
            }
            return list;
        }

        public static List<T> InitializeUpToCapacity<T>(this List<T> list)
        {
            for (int i = 0; i < list.Capacity; i++)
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

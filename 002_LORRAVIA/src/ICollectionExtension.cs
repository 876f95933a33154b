/*
 * ValidIndex is true only if every index lies from 0 to Count - 1; null inputs give false, and no
 * indices give true.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public static class ICollectionExtension
    {
        public static bool ValidIndex<T>(this ICollection<T> array, params int[] indices) => array != null && indices != null && indices.All(index => index >= 0 && index < array.Count);
    }
}

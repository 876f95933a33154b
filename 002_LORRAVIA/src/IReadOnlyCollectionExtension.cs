/*
 * Same check for IReadOnlyCollection: every index must be from 0 to Count - 1, null inputs give
 * false, and no indices give true.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public static class IReadOnlyCollectionExtension
    {
        public static bool ValidReadOnlyCollectionIndex<T>(this IReadOnlyCollection<T> array, params int[] indices) => array != null && indices != null && indices.All(index => index >= 0 && index < array.Count);
    }
}

using System;
using System.Collections.Generic;

namespace DFN3D
{
    /// <summary>
    /// List lookups for the DFN view models' observable collections.
    /// </summary>
    public static class CollectionExtension
    {
        /// <summary>
        /// The index of the first item that matches, or -1 when none does.
        /// </summary>
        public static int FindIndex<T>(this IList<T> list, Predicate<T> match)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (match(list[i]))
                    return i;
            }
            return -1;
        }
    }
}

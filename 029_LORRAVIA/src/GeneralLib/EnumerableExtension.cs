using System;
using System.Collections.Generic;

namespace GeneralLib
{
    public static class EnumerableExtension
    {
        /// <summary>
        /// The first element that matches, or elseValue when none does.
        /// </summary>
        public static T FirstOrElse<T>(this IEnumerable<T> source, Func<T, bool> predicate, T elseValue)
        {
            foreach (T item in source)
            {
                if (predicate(item))
                {
                    return item;
                }
            }
            return elseValue;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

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

        /// <summary>
        /// Whether the predicate holds for all elements (All) or for at least one (Any).
        /// </summary>
        public static bool BoolCombine<T>(this IEnumerable<T> source, BooleanCombininatorType combineType, Func<T, bool> predicate)
        {
            return combineType == BooleanCombininatorType.All ? source.All(predicate) : source.Any(predicate);
        }

        /// <summary>
        /// The elements in order, each left out when it is nearly equal to one already taken.
        /// </summary>
        public static IEnumerable<T> DistinctAndNotNear<T>(this IEnumerable<T> source, INearEqualityComparer<T> comparer)
        {
            var taken = new List<T>();
            foreach (T item in source)
            {
                if (taken.Any(t => comparer.NearlyEquals(t, item)))
                {
                    continue;
                }
                taken.Add(item);
                yield return item;
            }
        }

        /// <summary>
        /// The elements in consecutive chunks of <paramref name="size"/> (the last one may be
        /// shorter); an empty source gives no chunk.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> source, int size)
        {
            if (size < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(size));
            }
            var chunk = new List<T>();
            foreach (T item in source)
            {
                chunk.Add(item);
                if (chunk.Count == size)
                {
                    yield return chunk;
                    chunk = new List<T>();
                }
            }
            if (chunk.Count > 0)
            {
                yield return chunk;
            }
        }

        /// <summary>
        /// Runs the action on every element, in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }
    }
}

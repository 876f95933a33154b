/*
 * Orders items so that each comes after the items it depends on, using a breadth-first topological
 * sort. Pairs are read as (dependency, dependent), and a null dependency marks a starting item.
 * Each dependent's dependencies are counted, and an item is released into the output once all of
 * its counted dependencies have been output.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.Dependencies
{
    public static class DependenciesSorter
    {
        /// <summary>
        /// Takes data with dependent items and sorts the data to remove dependencies
        /// </summary>
        /// <typeparam name="T">Any data type. Must support stable hashing</typeparam>
        /// <param name="itemsWithDependencies">An IEnumerable of value tuples for data in a readable parent/child relationship.</param>
        /// <returns>A sorted list of data with dependencies removed. </returns>
        public static IList<T> Sort<T>(IEnumerable<(T, T)> itemsWithDependencies)
        {
            var childToParents = new Dictionary<T, IList<T>>();
            var dependencies = new Dictionary<T, IList<T>>();
            var root = new HashSet<T>();

            // Only items that appear as a dependent are counted; an item seen only as a dependency
            // never appears in the result.
            var hashItems = new HashSet<T>(itemsWithDependencies.Select(i => i.Item2));

            foreach (var item in itemsWithDependencies)
            {
                // A null dependency marks Item2 as a starting item; for a non-nullable value type
                // T this test is always false.
                if (item.Item1 == null)
                {
                    root.Add(item.Item2);
                    continue;
                }

                if (!childToParents.TryGetValue(item.Item1, out var parents))
                {
                    childToParents[item.Item1] = parents = new List<T>();
                }

                parents.Add(item.Item2);

                if (!dependencies.TryGetValue(item.Item2, out var children))
                {
                    dependencies[item.Item2] = children = new List<T>();
                }

                children.Add(item.Item1);
            }

            var dependencyCounts = new Dictionary<T, int>();

            foreach (KeyValuePair<T, IList<T>> kv in dependencies)
            {
                // Dependencies that never appear as a dependent are left out of the count. An item
                // with counted dependencies is taken out of the start set even if a null pair put
                // it there.
                dependencyCounts[kv.Key] = kv.Value.Where(d => hashItems.Contains(d)).Count();

                if (kv.Value.All(d => !hashItems.Contains(d)))
                {
                    _ = root.Add(kv.Key);
                }
                else
                {
                    _ = root.Remove(kv.Key);
                }

            }

            List<T> sorted = new List<T>();

            Queue<T> q = new Queue<T>(root);

            while (q.Count > 0)
            {
                T item = q.Dequeue();

                sorted.Add(item);

                if (!childToParents.TryGetValue(item, out var parents))
                {
                    continue;
                }

                foreach (T parent in parents)
                {
                    // Items in a cycle never reach zero and are left out of the result. Example:
                    // for (null, A), (A, B), (B, C) the queue yields A, then B, then C.
                    if (--dependencyCounts[parent] <= 0)
                    {
                        q.Enqueue(parent);
                    }
                }
            }

            return sorted;
        }
    }
}

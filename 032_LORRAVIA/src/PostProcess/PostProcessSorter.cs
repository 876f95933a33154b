using LORRAVIA.Dependencies;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.PostProcess
{
    public static class PostProcessSorter
    {
        /// <summary>
        /// Given a list of <see cref="IPostProcessable"/> items, Sorts them so that they
        /// respect declared dependencies - meaning any post-processing dependencies are executed
        /// post-processed first (if any).
        /// </summary>
        /// <param name="items">The list of items to sort.</param>
        /// <param name="sorted">An output parameter holding the sorted list of items.</param>
        /// <returns>True if every item ended up in the sorted list.</returns>
        public static bool SortByDependencies(IEnumerable<IPostProcessable> items, out IList<IPostProcessable> sorted)
        {
            // Each edge points from a dependency to the item that needs it, so dependencies sort
            // first.
            var edges = new List<(IPostProcessable from, IPostProcessable to)>();
            foreach (var other in items)
            {
                // Does this item have any dependencies?
                if (other is IDependency dependency && dependency.Dependencies.Any())
                {
                    // Register edges
                    foreach (var item in dependency.Dependencies)
                    {
                        // A dependency that is not in items still becomes an edge endpoint and can
                        // end up in the sorted output.
                        edges.Add((item, other));
                    }
                }
                else
                {
                    // If not, register a dummy edge so that we do not lose track of it.
                    // Used only by the dependency sorter. Doesn't apply to the user side.
                    edges.Add((null, other));
                }
            }

            // Sort
            sorted = DependenciesSorter.Sort(edges);

            // If total count is different, handle situation where some
            // dependencies are referenced yet not included.
            return sorted.Count == items.Count();
        }
    }
}

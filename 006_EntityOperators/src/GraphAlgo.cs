/*
 * Groups nodes into connected components with a union-find. find_connected_components makes each
 * node its own parent, links roots for every edge that joins two components and counts what
 * remains. FindComponents buckets nodes by root, FindDisjoint returns those buckets, and
 * FindConnected returns the nodes sharing the start node's root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityOperators.Map;
namespace EntityOperators
{
    public static class GraphAlgo
    {
        /// <summary>
        /// Find lists of nodes forming non-communicating subgraphs.
        /// </summary>
        public static bool FindDisjoint<T>(IEnumerable<T> nodes, IEnumerable<(T, T)> edges, out List<List<T>> disjoint)
        {
            disjoint = null;

            KeyedList<T, T> clusters;
            Dictionary<T, T> node_to_parent;

            bool succeeded = FindComponents(nodes, edges, out node_to_parent, out clusters);

            if (!succeeded)
            {
                return false;
            }

            disjoint = clusters.Values.ToList();

            return disjoint.Count > 0;
        }
        public static bool FindComponents<T>(IEnumerable<T> nodes, IEnumerable<(T, T)> edges, out Dictionary<T, T> node_to_parent, out KeyedList<T, T> clusters)
        {
            clusters = null;

            // Duplicates are removed because ToDictionary throws on a repeated key. A null node
            // sequence stays null and is rejected downstream.
            T[] N = nodes?.Distinct()?.ToArray();

            node_to_parent = find_connected_components(N, edges, out int n_components);

            if (node_to_parent == null || n_components < 1)
            {
                return false;
            }

            clusters = new KeyedList<T, T>(n_components);

            foreach (var n in N)
            {
                // Adding each node under its root key gathers the nodes of one component under the
                // same key.
                clusters.Add(find_root(n, node_to_parent), n);
            }

            return true;
        }
        private static Dictionary<T, T> find_connected_components<T>(IEnumerable<T> nodes, IEnumerable<(T, T)> edges, out int n_components)
        {
            n_components = 0;

            // An empty edge sequence is accepted and leaves every node as its own component; only
            // a null one is refused.
            if (nodes == null || !nodes.Any() || edges == null)
            {
                return null;
            }

            Dictionary<T, T> node_to_parent = nodes.ToDictionary(node => node, node => node);
            Dictionary<T, int> rank = nodes.ToDictionary(node => node, node => 1);

            // nested union function
            bool union(T a, T b)
            {
                T ra = find_root(a, node_to_parent);
                T rb = find_root(b, node_to_parent);

                if (ra.Equals(rb))
                {
                    // no change
                    return false;
                }

                // rank holds the node count under each root. The root with the strictly smaller
                // count is linked beneath the other, and on a tie rb goes under ra. Example: edge
                // (a,b) with counts 1 and 1 puts b under a, giving a count of 2; edge (c,a) then
                // compares 1 with 2 and puts c under a, giving 3.
                var a_smaller_rank = rank[ra] < rank[rb];

                T parent;
                T child;

                if (a_smaller_rank)
                {
                    parent = ra;
                    child = rb;
                }
                else
                {
                    parent = rb;
                    child = ra;
                }


                node_to_parent[parent] = child;
                rank[child] += rank[parent];

                return true;
            }

            // The count starts at one per node and drops only when a union merges two roots.
            // Example: nodes 1 to 4 with edges (1,2), (2,3), (1,3) give 2.
            n_components = nodes.Count();

            foreach (var edge in edges)
            {
                bool change = union(edge.Item1, edge.Item2);

                if (change)
                {
                    n_components--;
                }
            }

            return node_to_parent;
        }

        private static T find_root<T>(T node, IDictionary<T, T> node_to_parent)
        {
            // path compression
            T root = node_to_parent[node];

            // Each step points the current node at its grandparent and moves there, stopping at a
            // node that is its own parent. Example: chain d→c→b→a returns a and leaves d pointing
            // at b. Edge endpoints must be among the nodes, or the lookup throws.
            while (!node.Equals(root))
            {
                T parent_root = node_to_parent[root];

                node_to_parent[node] = parent_root;

                node = parent_root;
                root = node_to_parent[node];
            }

            return node;
        }
        public static bool FindConnected<T>(T start, IEnumerable<T> nodes, IEnumerable<(T, T)> edges, out List<T> connected)
        {
            connected = null;

            T[] N = nodes?.Distinct()?.ToArray();

            var node_to_parent = find_connected_components(N, edges, out int n_components);

            // A start node that is not among the nodes gives false and a null list.
            if (node_to_parent == null || !node_to_parent.ContainsKey(start))
            {
                return false;
            }

            T root = find_root(start, node_to_parent);

            connected = new List<T>();

            foreach (var n in N)
            {
                if (find_root(n, node_to_parent).Equals(root))
                {
                    connected.Add(n);
                }
            }

            return connected.Count > 0;
        }

        /// <summary>
        /// The cycles the edges form, each as its vertex sequence ending with its first vertex
        /// again (an open chain of edges is given from one end to the other).
        /// </summary>
        public static List<List<int>> FindCycles(IEnumerable<(int, int)> edges) => MeshUtility.Edge.FindContours(edges, true);
    }
}

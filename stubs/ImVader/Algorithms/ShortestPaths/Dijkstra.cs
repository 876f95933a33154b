// Stand-in for Dijkstra (outside library not served by any registry): shortest paths from one
// vertex of a DirectedListGraph over the edge weights (not negative), found when it is built.
using System.Collections.Generic;

namespace ImVader.Algorithms.ShortestPaths
{
    public class Dijkstra<TV, TE> where TE : WeightedEdge
    {
        private readonly double[] _distance;
        private readonly TE[] _edgeTo;
        private readonly int _source;

        public Dijkstra(DirectedListGraph<TV, TE> graph, int source)
        {
            _source = source;
            int n = graph.VertexCount;
            _distance = new double[n];
            _edgeTo = new TE[n];
            var done = new bool[n];
            for (int i = 0; i < n; i++)
            {
                _distance[i] = double.PositiveInfinity;
            }
            _distance[source] = 0;

            // Smallest tentative distance first; an entry whose distance is out of date is skipped.
            var queue = new SortedSet<(double Distance, int Vertex)> { (0, source) };
            while (queue.Count > 0)
            {
                var (distance, vertex) = queue.Min;
                queue.Remove(queue.Min);
                if (done[vertex])
                {
                    continue;
                }
                done[vertex] = true;

                foreach (TE edge in graph.OutEdges(vertex))
                {
                    double through = distance + edge.Weight;
                    if (through < _distance[edge.To])
                    {
                        _distance[edge.To] = through;
                        _edgeTo[edge.To] = edge;
                        queue.Add((through, edge.To));
                    }
                }
            }
        }

        /// <summary>
        /// The edges of a shortest path from the source to target, in order; empty when target is
        /// the source or can't be reached.
        /// </summary>
        public IEnumerable<TE> PathTo(int target)
        {
            var path = new List<TE>();
            if (target < 0 || target >= _distance.Length || double.IsPositiveInfinity(_distance[target]))
            {
                return path;
            }
            for (TE edge = _edgeTo[target]; edge != null && target != _source; edge = _edgeTo[target])
            {
                path.Add(edge);
                target = edge.From;
            }
            path.Reverse();
            return path;
        }
    }
}

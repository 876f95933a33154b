// Stand-in for DirectedListGraph (outside library not served by any registry): a directed graph
// kept as adjacency lists. Vertices are numbered from 0, each with its data; edges are numbered
// from 0 in the order they are added.
using System;
using System.Collections.Generic;

namespace ImVader
{
    public class DirectedListGraph<TV, TE> where TE : WeightedEdge
    {
        private readonly List<TV> _vertexData = new List<TV>();
        private readonly List<List<int>> _outEdges = new List<List<int>>();
        private readonly List<TE> _edges = new List<TE>();

        /// <summary>
        /// A graph with the vertices 0 to vertexCount - 1 and no edges.
        /// </summary>
        public DirectedListGraph(int vertexCount)
        {
            for (int i = 0; i < vertexCount; i++)
            {
                _vertexData.Add(default(TV));
                _outEdges.Add(new List<int>());
            }
        }

        public int VertexCount => _vertexData.Count;

        /// <summary>
        /// Gives vertex id its data, adding the vertices up to id that don't exist yet.
        /// </summary>
        public void AddVertex(int id, TV data)
        {
            while (_vertexData.Count <= id)
            {
                _vertexData.Add(default(TV));
                _outEdges.Add(new List<int>());
            }
            _vertexData[id] = data;
        }

        /// <summary>
        /// Adds the edge and returns its id; both ends must be vertices of the graph.
        /// </summary>
        public int AddEdge(TE edge)
        {
            if (edge.From < 0 || edge.From >= VertexCount || edge.To < 0 || edge.To >= VertexCount)
            {
                throw new ArgumentOutOfRangeException(nameof(edge), "The edge's ends must be vertices of the graph.");
            }
            _edges.Add(edge);
            int id = _edges.Count - 1;
            _outEdges[edge.From].Add(id);
            return id;
        }

        public TE GetEdge(int id)
        {
            return _edges[id];
        }

        /// <summary>
        /// The edges leaving a vertex.
        /// </summary>
        internal IEnumerable<TE> OutEdges(int vertex)
        {
            foreach (int id in _outEdges[vertex])
            {
                yield return _edges[id];
            }
        }
    }
}

/*
 * Holds ExternalSplitNodeLight nodes keyed by their UID and resolves an id to a geometry node.
 * Lookup checks the graph first and falls back to the light nodes, so a graph node wins when both
 * hold the same id. An id found in neither gives null.
 */
using EntityOperators;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LORRAVIA
{
    public class IDNodeLightMap : KeyedCollection<string, ExternalSplitNodeLight>, IGraphGeometryNodeCollection
    {
        CAD3DGraph _graph;

        public IDNodeLightMap(CAD3DGraph graph) { _graph = graph; }
        public IDNodeLightMap(CAD3DGraph graph, IEqualityComparer<string> equalityComparer) : base(equalityComparer) { _graph = graph; }
        public IDNodeLightMap(CAD3DGraph graph, IEqualityComparer<string> equalityComparer, int dictionaryCreationThreshold) : base(equalityComparer, dictionaryCreationThreshold) { _graph = graph; }

        /// <summary>
        /// The key is the node's UID, so adding a second light node with the same UID throws.
        /// </summary>
        protected override string GetKeyForItem(ExternalSplitNodeLight item)
        {
            return item.UID;
        }

        public IGraphGeometryNode getGraphGeometryNodeFromID(string id)
        {
            //look for the id in the graph first, then in the node structure; null if in neither

            IGraphGeometryNode graph_node = null;
            if (_graph.hasNode(id))
            {
                graph_node = (IGraphGeometryNode)_graph.getNodeFromID(id);
            }
            else if (Contains(id))
            {
                graph_node = this[id];
            }

            return graph_node;
        }
    }
}

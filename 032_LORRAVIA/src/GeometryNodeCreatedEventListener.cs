/*
 * Keeps a list of node-creation handlers, ignoring null, and passes each batch of created nodes
 * with their graph to every handler in registration order; a handler registered twice is called
 * twice.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    public class GeometryNodeCreatedEventListener
    {
        public void RegisterHandler(INodeCreatedHandleable handler)
        {
            if (handler == null)
                return;
            _handlers.Add(handler);
        }

        public void OnGeometryNodesCreated(CAD3DGraph graph, IEnumerable<GeometryNode> nodes)
        {
            foreach (INodeCreatedHandleable handle in _handlers)
                handle.HandleNodesCreated(graph, nodes);
        }

        private IList<INodeCreatedHandleable> _handlers = new List<INodeCreatedHandleable>();
    }
}

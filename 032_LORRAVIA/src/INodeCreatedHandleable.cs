using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Enable a specialized changes to a project upon creation of any nodes
    /// other than the CAD project object.
    /// </summary>
    public interface INodeCreatedHandleable
    {
        /// <summary>
        /// React to the creation of the specified set of nodes.<br />
        /// The nodes were added to the specified graph.
        /// </summary>
        /// <param name="graph">Container of the newly created nodes.</param>
        /// <param name="nodes">The newly created nodes.</param>
        void HandleNodesCreated(CAD3DGraph graph, IEnumerable<GeometryNode> nodes);
    }
}

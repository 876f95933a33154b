using System.Collections.Generic;
namespace LORRAVIA
{
    /// <summary>
    /// Enable a specialized changes to a project upon deletion of any nodes<br />
    /// other than the CAD project object.
    /// </summary>
    public interface INodesDeletedHandleable
    {
        /// <summary>
        /// React to the deletion of the specified set of nodes.<br />
        /// The nodes were deleted from the specified graph.
        /// </summary>
        /// <param name="graph">Container of the deleted nodes.</param>
        /// <param name="nodes">The deleted nodes.</param>
        void HandleNodesDeleted(CAD3DGraph graph, IList<GeometryNode> nodes);
    }
}

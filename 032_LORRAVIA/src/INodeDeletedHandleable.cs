namespace LORRAVIA
{
    /// <summary>
    /// Enable a specialized changes to a project upon deletion of any nodes<br />
    /// other than the CAD project object.
    /// </summary>
    public interface INodeDeletedHandleable
    {
        /// <summary>
        /// React to the deletion of the specified node.<br />
        /// The node was deleted from the specified graph.
        /// </summary>
        /// <param name="graph">Container of the deleted node.</param>
        /// <param name="node">The deleted node.</param>
        void HandleNodeDeleted(CAD3DGraph graph, GeometryNode node);
    }
}

namespace LORRAVIA
{
    /// <summary>
    /// A view model that shows one node of a CAD model; its id and name are the node's.
    /// </summary>
    public abstract class NodeViewModel : LORRAVIAViewModel
    {
        protected NodeViewModel(CADNode node, StagedProjectViewContext stageContext)
            : base(node?.UID, node?.Name, stageContext)
        {
            Node = node;
        }

        /// <summary>
        /// The node shown.
        /// </summary>
        public CADNode Node { get; protected set; }

        /// <summary>
        /// The properties shown for the view model are the node's own.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            return (Node as IRFCProperty)?.buildTree(proj);
        }
    }
}

using System.Collections.Generic;
using LORRAVIA;

namespace GarveNix
{
    /// <summary>
    /// Deletes several nodes of the jointed block model as one undoable action.
    /// </summary>
    public class DeleteMultipleNodesAction : LORRAVIA.DeleteMultipleNodesAction
    {
        public DeleteMultipleNodesAction(IReadOnlyList<CAD3DNode> nodes, GarveNixModelGraph graph) : base(nodes, graph, true, false)
        {
            Affects["Results"] = getAnySubActionsAffectKey("Results");
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
namespace LORRAVIA
{
    /// <summary>
    /// Action to create and call a node to split surface of a volume
    /// </summary>
    public class SplitSurfaceAction : UndoableAction, IAsyncAction
    {
        CAD3DGraph _graph;
        System.Collections.Generic.IReadOnlyCollection<GeometryNode> _gns;
        /// <summary>
        /// Chooses faces, triangles or both; its name also forms the action title.
        /// </summary>
        SplitSurfaceOperationNode.SplitOption _op;

        /// <summary>
        /// Constructor for <see cref="SplitSurfaceAction"/> 
        /// </summary>
        /// <param name="graph"><see cref="CAD3DGraph"/></param>
        /// <param name="gns">The face/volume geometry to split</param>
        /// <param name="op">Option for splitting, either by faces, triangles, or both</param>
        public SplitSurfaceAction(CAD3DGraph graph, System.Collections.Generic.IReadOnlyCollection<GeometryNode> gns, SplitSurfaceOperationNode.SplitOption op) : base("Split " + op.ToString() + " Surface Action")
        {
            _graph = graph;
            _gns = gns;
            _op = op;
            graph.SetAffectsFlagsForCommonActions(this, gns);
        }

        /// <inheritdoc/>
        public RFCBackgroundWorker Worker { get; set; }

        /// <inheritdoc/>
        public override bool Do()
        {
            Log = ""; 

            bool retVal = false; 
            if (Operation == null) 
            { 
                // The first run splits in the background; later runs re-add the stored node.
                this.Operation = _graph.addSplitSurfaceOperationNode(_gns, _op, Worker); 
                retVal = Operation != null;
            } 
            else 
            { 
                // Unlike the other actions, the redo re-add is not routed through the GUI thread.
                retVal = _graph.addExistingNode(Operation); 
            
            } 
            if (retVal == true) 
            { 
                // Sources are hidden on the GUI thread; parents that are not GeometryNodes are
                // skipped.
                RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                {
                    foreach (GeometryNode gn in Operation.Parents.Select(gn => gn as GeometryNode))
                    {
                        if (gn != null)
                            gn.IsVisibleOverride = false;
                    }
                }
                , Worker);
            } 
            else 
            { 
                Log = "Failed to remesh geometries";
            } 
            return retVal; 
        }

        /// <inheritdoc/>
        public override bool Undo()
        {
            bool isValid = false;
            Log = "";
            // Sources are shown again only after removal succeeds.
            isValid = _graph.removeSubTreeFromGraph(Operation);
            if (!isValid)
            {
                Log = "Failed to remove " + Operation.Name;
            }
            else
            {
                foreach (GeometryNode gn in Operation.Parents.Select(gn => gn as GeometryNode))
                {
                    if (gn != null)
                        gn.IsVisibleOverride = true;
                }
            }

            return isValid;
        }

        /// <summary>
        /// The operation node added to the graph - Only valid after Do is called
        /// </summary>
        public SplitSurfaceOperationNode Operation { get; private set; }
    }
}

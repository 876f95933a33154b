/*
 * Merges selected geometries into one operation node as an undoable action that can carry a
 * background worker. The first Do passes the geometries and GeomArgs to the graph to build a
 * MergeOperationNode, and later Do calls re-add that node. A successful Do hides the operation's
 * parent geometries. Undo removes the node's subtree and makes the parents visible again only when
 * removal works.
 */
using static CM2Util.VolumeSkin;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
namespace LORRAVIA
{
    /// <summary>
    /// Action to called to merge selected entities together
    /// </summary>
    public class MergeGeomAction : UndoableAction, IAsyncAction, ICM2GeomProc
    {
        CAD3DGraph _graph;
        System.Collections.Generic.IReadOnlyCollection<GeometryNode> _gns;
        /// <summary>
        /// Constructor for <see cref="MergeGeomAction"/> 
        /// </summary>
        /// <param name="graph"><see cref="CAD3DGraph"/></param>
        /// <param name="gns">Geometries to merge</param>
        public MergeGeomAction(CAD3DGraph graph, System.Collections.Generic.IReadOnlyCollection<GeometryNode> gns) : base("Merge Geom")
        {
            _graph = graph;
            _gns = gns;
            // The Affects flags for these geometries come from the graph when the action is
            // created.
            graph.SetAffectsFlagsForCommonActions(this, gns);
        }

        /// <inheritdoc/>
        public GeomProcArgs GeomArgs { get; set; } = new GeomProcArgs(PartitionSettings.Quality.Low);

        /// <inheritdoc/>
        public override bool Do()
        {
            Log = ""; 
            // A null GeomArgs fails the action before any graph work, with an empty Log.
            if (this.GeomArgs == null)
                return false; 

            bool retVal = false; 
            
            if (Operation == null) 
            { 
                // GeomArgs here defaults to Low quality, whereas the create-volume and remesh
                // actions default to Default.
                this.Operation = _graph.addMergeOperationNode(_gns, this.GeomArgs, Worker); 
                retVal = Operation != null; 
            } 
            else 
            { 
                // Redo puts the earlier node back instead of merging again.
                retVal = LORRAVIA.RFCBackgroundWorker.RunOnGUIIfPossible(() => 
                _graph.addExistingNode(Operation), Worker); 
            } 
            if (retVal == true) 
            { 
                LORRAVIA.RFCBackgroundWorker.RunOnGUIIfPossible(() =>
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
                Log = "Failed to merge geometries"; 
            } 
            return retVal; 
        }

        /// <inheritdoc/>
        public override bool Undo()
        {
            bool isValid = false;
            Log = "";
            isValid = _graph.removeSubTreeFromGraph(Operation);
            // On failure the parents stay hidden and Log names the operation.
            if (!isValid)
            {
                Log = "Failed to remove " + Operation.Name;
            }
            else
            {
                // The as-cast turns parents that are not GeometryNode into null, which the check
                // skips.
                foreach (GeometryNode gn in Operation.Parents.Select(gn => gn as GeometryNode))
                {
                    if (gn != null)
                        gn.IsVisibleOverride = true;
                }
            }
            return isValid;
        }

        /// <inheritdoc/>
        public RFCBackgroundWorker Worker { get; set; }

        /// <summary>
        /// The operation node added to the graph - Only valid after Do is called
        /// </summary>
        public MergeOperationNode Operation { get; private set; }
    }
}

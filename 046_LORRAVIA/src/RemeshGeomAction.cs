/*
 * Remeshes selected geometries as an undoable action with an optional background worker. The first
 * Do has the graph build a RemeshOperationNode from the geometries and GeomArgs, and later Do
 * calls re-add that same node. A successful Do hides the operation's parent geometries and copies
 * any per-geometry failures from Operation.Log into Log. Undo removes the node's subtree and, on
 * success, shows the parents again.
 */
using static CM2Util.VolumeSkin;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
namespace LORRAVIA
{
    /// <summary>
    /// Action to called to remesh selected entities together by calling VOLUMESKINLIBRARY
    /// </summary>
    public class RemeshGeomAction : UndoableAction, IAsyncAction, ICM2GeomProc
    {
        CAD3DGraph _graph;
        System.Collections.Generic.IReadOnlyCollection<GeometryNode> _gns;
        /// <summary>
        /// Constructor for <see cref="RemeshGeomAction"/> 
        /// </summary>
        /// <param name="graph"><see cref="CAD3DGraph"/></param>
        /// <param name="gns">Geometries to remesh</param>
        public RemeshGeomAction(CAD3DGraph graph, System.Collections.Generic.IReadOnlyCollection<GeometryNode> gns) : base("Remesh Geom")
        {
            _graph = graph;
            _gns = gns;
            graph.SetAffectsFlagsForCommonActions(this, gns);
        }

        /// <inheritdoc/>
        public GeomProcArgs GeomArgs { get; set; } = new GeomProcArgs(PartitionSettings.Quality.Default);
        
        /// <inheritdoc/>
        public RFCBackgroundWorker Worker { get; set; }

        /// <inheritdoc/>
        public override bool Do()
        {
            Log = "";
            // With GeomArgs cleared the action returns false straight away and nothing is logged.
            if (this.GeomArgs == null)
                return false;

            bool retVal = false;

            if (Operation == null)
            {
                this.Operation = _graph.addRemeshOperationNode(_gns, this.GeomArgs, Worker);
                retVal = Operation != null;
            }
            else
            {
                // On redo the cached node is reinserted, so no new remesh is computed.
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
                        // A successful Do can still leave Log non-empty. If Operation.Log is "A",
                        // Log becomes the heading line, a blank line and "A", and the return value
                        // stays true.
                        if (!string.IsNullOrEmpty(Operation.Log))
                        {
                            Log = "The following geometries were not re-triangulated successfully:\n\n" + Operation.Log;
                        }
                    return;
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
            // A failed removal leaves the parents hidden and records the operation name in Log.
            isValid = _graph.removeSubTreeFromGraph(Operation);
            if (!isValid)
            {
                Log = "Failed to remove " + Operation.Name;
            }
            else
            {
                // Parents that are not GeometryNode give null through the as-cast and are skipped.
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
        public RemeshOperationNode Operation { get; private set; }
    }
}

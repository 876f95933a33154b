/*
 * Repairs selected geometries as an undoable action that can run with a background worker. The
 * first Do asks the graph for a GeometryRepairOperationNode built from the settings and entity
 * list and stores it in Operation. Redo re-adds that stored node through RunOnGUIIfPossible. After
 * a successful Do the operation's parent geometries are hidden, and Undo removes the node's
 * subtree and shows them again.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Action to repair geometries by re-triangulating surfaces that are non triangulated or have islands meshes, as well as make meshes watertight if possible
    /// </summary>
    public class GeometryRepairAsyncAction : UndoableAction, IAsyncAction
    {
        GeometrySettings _geometrySettings;
        CAD3DGraph _graph;
        IList<EntityToFix> _toFix;

        /// <summary>
        /// Unlike the remesh-and-repair-all action, this constructor sets no Affects flags.
        /// </summary>
        public GeometryRepairAsyncAction(GeometrySettings geometrySettings, CAD3DGraph graph, IList<EntityToFix> toFix) : base("Repair Geometry")
        {
            _geometrySettings = geometrySettings;
            _graph = graph;
            _toFix = toFix;
        }

        /// <inheritdoc/>
        public RFCBackgroundWorker Worker { get; set; }

        /// <inheritdoc/>
        public override bool Do()
        {
            bool isValid = false;
            Log = "";
            if (Operation == null)
            {
                Operation = _graph.addGeometryRepair(_geometrySettings, _toFix, Worker);
                isValid = Operation != null;
            }
            else
            {
                // A repeat Do adds back the node created earlier rather than repairing again.
                isValid = RFCBackgroundWorker.RunOnGUIIfPossible(() => _graph.addExistingNode(Operation), Worker);
            }
            if (isValid)
            {
                RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                    {
                        // Null results of the as-cast are skipped, so parents that are not
                        // geometry are left untouched.
                        foreach (GeometryNode gn in Operation.Parents.Select(gn => gn as GeometryNode))
                        {
                            if (gn != null)
                                gn.IsVisibleOverride = false;
                        }
                        return;
                    }
                , Worker);
            }
            else
            {
                Log = "Failed to repair geometry";
            }

            return isValid;
        }

        /// <inheritdoc/>
        public override bool Undo()
        {
            bool isValid = false;
            Log = "";
            isValid = _graph.removeSubTreeFromGraph(Operation);
            if (!isValid)
            {
                Log = "Failed to remove " + Operation.Name;
            }

            
            // Parents are made visible whether or not the subtree removal succeeded.
            foreach (GeometryNode gn in Operation.Parents.Select(gn => gn as GeometryNode))
            {
                if (gn != null)
                    gn.IsVisibleOverride = true;
            }
            

            return isValid;
        }

        /// <inheritdoc/>
        public GeometryRepairOperationNode Operation { get; private set; }
    }
}

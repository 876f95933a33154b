/*
 * Runs a remesh-and-repair pass over a list of entities as an undoable action that can carry a
 * background worker. The constructor resolves each EntityToFix ID to its graph node and sets the
 * Mesh and Results Affects flags when any of them has the excavation or geology role. On the first
 * call Do asks the graph for a GeometryRemeshAndRepairAllOperationNode, re-adds the same node on
 * redo, and hides its parent geometries. Undo removes the node's subtree and unhides the parents
 * when removal succeeds.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Action to repair geometries by re-triangulating surfaces that are non triangulated or have islands meshes, as well as make meshes watertight if possible
    /// </summary>
    public class GeometryRemeshAndRepairAllAsyncAction : UndoableAction, IAsyncAction
    {
        GeometrySettings _geometrySettings;
        CAD3DGraph _graph;
        IList<EntityToFix> _toFix;

        /// <inheritdoc/>
        public RFCBackgroundWorker Worker { get; set; }

        /// <summary>
        /// Constructor for <see cref="GeometryRemeshAndRepairAllAsyncAction"/> 
        /// </summary>
        /// <param name="geometrySettings">Settings to be used for this operation: CadGeomProc, Poison Ratio, Youngs Modulus and Density </param>
        /// <param name="graph"><see cref="CAD3DGraph"/></param>
        /// <param name="toFix">Geometries to Fix</param>
        public GeometryRemeshAndRepairAllAsyncAction(GeometrySettings geometrySettings, CAD3DGraph graph, IList<EntityToFix> toFix) : base("Remesh and Repair All")
        {
            _geometrySettings = geometrySettings;
            _graph = graph;
            _toFix = toFix;
            // Operation starts null so the first Do builds the node; it is kept afterwards for
            // redo and Undo.
            Operation = null;
            bool hasExcavationOrGeology = false;
            // Each ID must resolve to a GeometryNode for the cast and the Role read. The loop
            // stops at the first match: for roles [plain, geology, excavation] it ends on the
            // second entry with the flag true.
            foreach (GeometryNode gd in _toFix.Select(ent => (GeometryNode)_graph.getNodeFromID(ent.ID)))
            {
                if (gd.Role == CAD3DGraph.EXCAVATION_ROLE || gd.Role == CAD3DGraph.GEOLOGY_ROLE)
                {
                    hasExcavationOrGeology = true;
                    break;
                }
            }
            // hasExcavationOrGeology stays false for an empty selection.
            Affects.Add("Mesh", hasExcavationOrGeology);
            Affects.Add("Results", hasExcavationOrGeology);
        }

        /// <inheritdoc/>
        public override bool Do()
        {
            bool isValid = false;
            Log = "";
            if (Operation == null)
            {
                Operation = _graph.addGeometryRemeshAndRepairAll(_geometrySettings, _toFix, Worker);
                isValid = Operation != null;
            }
            else
            {
                // Redo reuses the stored node, so the repair itself is not run again.
                isValid = RFCBackgroundWorker.RunOnGUIIfPossible(() => _graph.addExistingNode(Operation), Worker);
            }
            if (isValid)
            {
                RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                {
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
            // Undo takes out the whole subtree under Operation; the parents are made visible again
            // below only if this succeeds.
            isValid = _graph.removeSubTreeFromGraph(Operation);
            if (!isValid)
            {
                Log = "Failed to remove " + this.Operation.Name;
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

        /// <inheritdoc/>
        public GeometryRemeshAndRepairAllOperationNode Operation { get; private set; }
    }
}

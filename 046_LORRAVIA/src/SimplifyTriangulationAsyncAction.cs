/*
 * Simplifies the triangulation of selected entities as an undoable action that can carry a
 * background worker. The constructor looks up each EntityToFix ID in the graph and turns on the
 * Mesh and Results Affects flags if any of them is an excavation or geology node. On the first
 * call Do builds a SimplifyTriangulationOperationNode through the graph, re-adds the stored node
 * on redo, and hides its parents. Undo removes the subtree and shows the parents again when
 * removal succeeds.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Action Class for Simplifying Triangulation of a volume.
    /// </summary>
    public class SimplifyTriangulationAsyncAction : UndoableAction, IAsyncAction
    {
        GeometrySettings _geometrySettings;
        CAD3DGraph _graph;
        IList<EntityToFix> _toFix;

        /// <inheritdoc/>
        public SimplifyTriangulationAsyncAction(GeometrySettings geometrySettings, CAD3DGraph graph, IList<EntityToFix> toFix)
            : base("Simplify Triangulation")
        {
            _geometrySettings = geometrySettings;
            _graph = graph;
            _toFix = toFix;
            Operation = null;
            bool hasExcavationOrGeology = false;
            // Each ID must map to a GeometryNode. The scan stops at the first excavation or
            // geology role, and an empty list leaves both flags false.
            foreach (GeometryNode gd in _toFix.Select(ent => (GeometryNode)_graph.getNodeFromID(ent.ID)))
            {
                if (gd.Role == CAD3DGraph.EXCAVATION_ROLE || gd.Role == CAD3DGraph.GEOLOGY_ROLE)
                {
                    hasExcavationOrGeology = true;
                    break;
                }
            }
            Affects.Add("Mesh", hasExcavationOrGeology);
            Affects.Add("Results", hasExcavationOrGeology);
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
                // The graph receives the settings, entity list and Worker. A null result marks
                // failure and leaves Operation null, so a later Do retries creation.
                Operation = _graph.addSimplifyTriangulation(_geometrySettings, _toFix, Worker);                
                isValid = Operation != null;
            }
            else
            {
                // Redo reinserts the stored node, so the simplification is not repeated.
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
                Log = "Failed to simplify triangulation";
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
            else
            {
                // Visibility is restored only after the removal succeeds.
                foreach (GeometryNode gn in Operation.Parents.Select(gn => gn as GeometryNode))
                {
                    if (gn != null)
                        gn.IsVisibleOverride = true;
                }
            }
            return isValid;
        }

        /// <inheritdoc/>
        public SimplifyTriangulationOperationNode Operation { get; private set; }
    }
}

/*
 * Undoable action that builds one discharge section operation over a set of selected faces and
 * attaches it to every distinct geometry node those faces belong to. On the first Do the operation
 * is built, attached and performed. Only if perform succeeds are the operation and its children
 * added to the model graph and the node kept; otherwise it is detached again. A redo adds the kept
 * node back, and Undo removes its subtree.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public class AddDischargeSectionOnBoundaryAction : UndoableAction
    {
        RS3Project _proj;
        IList<EntityPiece> _surfaces;
        DischargeSectionOnBoundaryOperationNode _newDSS;

        public AddDischargeSectionOnBoundaryAction(RS3Project p, List<EntityPiece> selected_surfaces) : base("Apply Discharge Section on Selection")
        {
            _proj = p;
            _surfaces = selected_surfaces;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            Log = "";
            if (_newDSS == null)
            {
                // Null pieces are skipped and each owning node is listed once, so a node with
                // three selected faces gets the operation attached once, not three times.
                List<GeometryNode> parentNodes = _surfaces.Where(n => n != null).Select(m => m.ViewIndependentNode).Distinct().ToList();
                DischargeSectionData newWaterProp = _proj.RS3ModelGraph.discharge_property;
                // The duration runs from the first project stage to the after-last marker; First
                // throws if the project has no stages.
                BoundaryApplicationDuration newApplyBound = new BoundaryApplicationDuration(_proj.Stages.First(), LORRAVIA.Stage.AFTER_LAST);
                DischargeSectionOnBoundaryOperationNode newOp = new DischargeSectionOnBoundaryOperationNode(Guid.NewGuid().ToString(), "<discharge section on selected faces>", parentNodes, _surfaces, newWaterProp, newApplyBound, _proj.RS3ModelGraph);
                foreach (var parent in parentNodes)
                {
                    parent.attachOperation(newOp);
                }
                bool success2 = newOp.perform();
                if (success2)
                {
                    _proj.RS3ModelGraph.addNode(newOp);
                    _proj.RS3ModelGraph.addNodes(newOp.Children);
                    // The node is stored only on success, so a failed first Do leaves _newDSS null
                    // and the next Do retries the full build.
                    _newDSS = newOp;
                }
                else
                {
                    // On failure the operation is detached from every parent, so no parent keeps a
                    // link to an operation that never entered the graph.
                    foreach (var parent in parentNodes)
                    {
                        parent.detachOperation(newOp);
                    }
                }
                return _newDSS != null;
            }
            else
            {
                bool success = _proj.RS3ModelGraph.addExistingNode(_newDSS);
                if (!success)
                {
                    Log = "Unable to add discharge section to selection";
                }
                return success;
            }
        }
        public override bool Undo()
        {
            Log = "";
            // Relies on an earlier successful Do, since _newDSS is null before that.
            bool success = _proj.RS3ModelGraph.removeSubTreeFromGraph(_newDSS);
            if (!success)
            {
                Log = "Failed to remove discharge section on selection";
            }
            return success;
        }
    }
}

/*
 * Undoable action that adds a discharge section operation under each given parent surface, using
 * the model graph's current discharge property, and hides those parents. The first Do creates the
 * operations through the graph and keeps them. Later Do calls, as on redo, add the same stored
 * nodes back instead of creating new ones. Undo removes each stored operation's subtree and shows
 * the parents again.
 */
using LORRAVIA;
using System.Collections.Generic;

namespace RS3
{
    public class AddDischargeSectionAction : UndoableAction
    {
        RS3Project _proj;
        List<GeometryNode> _parentSurfaces;
        DischargeSectionData _waterProperty;

        List<DischargeSectionOperationNode> _newWaterOperations;

        public AddDischargeSectionAction(RS3Project p,  List<GeometryNode> parents) : base("Apply Discharge Section Property")
        {
            _proj = p;
            _parentSurfaces = parents;
            // The property is read once here, so a redo reuses this same data even if the graph's
            // discharge property changes later.
            _waterProperty = _proj.RS3ModelGraph.discharge_property;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            bool added_successfully = true;
            string warning_message = "";
            // A null list marks the first run. After it, the list holds one entry per parent in
            // parent order, including null entries where the graph returned none.
            if (_newWaterOperations == null)
            {
                // If no operations yet created
                _newWaterOperations = new List<DischargeSectionOperationNode>();
                foreach (var parent in _parentSurfaces)
                {
                    DischargeSectionOperationNode op = _proj.RS3ModelGraph.addDischargeSection(parent, _waterProperty, out warning_message);
                    _newWaterOperations.Add(op);
                    // One failed parent makes the whole Do report failure, but operations already
                    // added stay in the graph. warning_message keeps only the text from the last
                    // call.
                    added_successfully &= (op != null);
                }
            }
            else
            {
                // If we are reusing operations (such as Undo/Redo action)
                foreach (var op in _newWaterOperations)
                {
                    // The compound assignment always evaluates its right side, so every stored
                    // operation still gets a re-add attempt after an earlier one fails.
                    added_successfully &= _proj.RS3ModelGraph.addExistingNode(op);
                }
                if (!added_successfully)
                {
                    warning_message = "Unable to add discharge section operation";
                }
            }

            // turn off the mesh so the artesian water surface is clearly visible
            if (added_successfully)
            {
                foreach (var parent in _parentSurfaces)
                {
                    // Parents are hidden only when every operation succeeded; Undo shows them
                    // again under the same all-or-nothing condition.
                    parent.IsVisibleOverride = false;
                }
            }

            Log = warning_message;
            return added_successfully;
        }

        public override bool Undo()
        {
            Log = "";
            bool removed_successfully = true;
            // Do must have run first, since the list stays null until then.
            foreach (var op in _newWaterOperations)
            {
                removed_successfully &= _proj.RS3ModelGraph.removeSubTreeFromGraph(op);
            }

            if (removed_successfully)
            {
                foreach (var parent in _parentSurfaces)
                {
                    parent.IsVisibleOverride = true;
                }
            }
            else
            {
                Log = "Failed to remove discharge section operation";
            }

            return removed_successfully;
        }
        /// <summary>
        /// Null until the first Do; after that it holds the same node objects that a redo adds
        /// back.
        /// </summary>
        public IReadOnlyList<DischargeSectionOperationNode> NewWaterOperations { get { return _newWaterOperations; } }
    }
}

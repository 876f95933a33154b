/*
 * Undoable action that registers a PWP interpolation surface property with the project and adds an
 * operation for it on the given faces, active from before the first stage to after the last. The
 * first Do builds the operation through the model graph and keeps it. A redo adds the same
 * property and node back. Undo removes the node's subtree and then the property.
 */
using System.Collections.Generic;
using LORRAVIA;

namespace RS3
{
    public class AddPWPInterpolationSurfaceAction : UndoableAction
    {
        RS3Project _proj;
        List<GeometryNode> _parentNodes;
        IList<EntityPiece> _faces;
        PWPInterpolationSurfaceData _pwpProperty;
        PWPInterpolationSurfaceOperationNode _pwpOperationNode;

        public AddPWPInterpolationSurfaceAction(RS3Project p, IEnumerable<GeometryNode> parentNodes, IList<EntityPiece> faces, PWPInterpolationSurfaceData water_property) : base("Add PWP Interpolation Surface")
        {
            _proj = p;
            // The parent sequence is copied into a new list, so later changes to the caller's
            // collection do not reach this action.
            _parentNodes = new List<GeometryNode>(parentNodes);
            _faces = faces;
            _pwpProperty = water_property;
            _pwpOperationNode = null;

            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
        }

        public override bool Do()
        {
            bool added_successfully = true;
            string warning_message = "";

            if (_pwpOperationNode == null)
            {
                // On the first run the property step's result is not checked; success rests only
                // on whether the graph returned a node.
                _proj.AddPropertyData(_pwpProperty);
                _pwpOperationNode = _proj.RS3ModelGraph.addPWPInterpolationSurface(_parentNodes, _faces, _pwpProperty, new BoundaryApplicationDuration(RS3Stage.BEFORE_FIRST, RS3Stage.AFTER_LAST));
                added_successfully = (_pwpOperationNode != null);
            }
            else
            {
                added_successfully = _proj.AddPropertyData(_pwpProperty);
                if (!added_successfully)
                {
                    warning_message = "Unable to add pwp interpolation surface property";
                }

                // The returned value is the node step's result. If only the property step failed,
                // its warning stays in Log while the method still returns true.
                added_successfully = _proj.RS3ModelGraph.addExistingNode(_pwpOperationNode);
                if (!added_successfully)
                {
                    warning_message = "Unable to add pwp interpolation surface operation";
                }
            }

            Log = warning_message;
            return added_successfully;
        }


        public override bool Undo()
        {
            Log = "";
            // Node removal comes before property removal, the reverse of Do's order. The return
            // value is the property step's result, and Log keeps whichever failure message was set
            // last.
            bool added_successfully = _proj.RS3ModelGraph.removeSubTreeFromGraph(_pwpOperationNode);
            if (!added_successfully)
            {
                Log = "Failed to remove " + _pwpOperationNode.Name;
            }

            added_successfully = _proj.RemovePropertyData(_pwpProperty);
            if (!added_successfully)
            {
                Log = "Failed to remove property data";
            }

            return added_successfully;
        }
    }
}

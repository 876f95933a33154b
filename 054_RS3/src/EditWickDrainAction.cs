/*
 * Undoable action that changes the wick drain properties and duration on a wick drain geometry. Do
 * and Undo run the same steps, with the new values or the saved ones. They apply the property to
 * the geometry for the stage range from installation to removal, and update the project property
 * data. They then set the property and duration on the parent WickDrainOperationNode, recompute
 * scale factors and send EditWickDrain to the geometry. Both always return true.
 */
using LORRAVIA;

namespace RS3
{
    public class EditWickDrainAction : UndoableAction
    {
        RS3Project _project;
        GeometryNode _parentNode;
        WickDrainAppProperties _newWickDrainProps, _oldWickDrainProps;
        BoundaryApplicationDuration _newDuration, _oldDuration;

        public EditWickDrainAction(RS3Project proj, GeometryNode parent, WickDrainAppProperties oldDC, WickDrainAppProperties newDC,
                                   BoundaryApplicationDuration oldDuration, BoundaryApplicationDuration newDuration) : base("Edit Load")
        {
            _project = proj;
            _parentNode = parent;
            // Both property sets are built as new objects from the arguments with the project, so
            // the action does not hold the caller's instances.
            _newWickDrainProps = new WickDrainAppProperties(newDC, proj);
            _oldWickDrainProps = new WickDrainAppProperties(oldDC, proj);

            _newDuration = newDuration;
            _oldDuration = oldDuration;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            // The geometry and its parent operation each receive the property; the geometry's copy
            // is set per stage over the duration's range.
            _parentNode.ApplyPropertyForStages(_newWickDrainProps, _newDuration.InstallationStage, _newDuration.RemovalStage);
            _project.UpdatePropertyData(_newWickDrainProps);

            // Get attached operation and set new property and duration
            WickDrainOperationNode opnode = _parentNode.ParentOperation as WickDrainOperationNode;
            opnode.AppliedProperty = _newWickDrainProps;
            opnode.Duration = _newDuration;

            // Compute scale factors after updating
            _project.RS3ModelGraph.computeScaleFactors();

            // Draw the new data on the screen
            var node = _parentNode as WickDrainGeometryNode;
            // The cast expects the parent to be a WickDrainGeometryNode; EditWickDrain is sent
            // last, after the data and scale factors are updated.
            node.Call("EditWickDrain", null);

            return true;
        }

        public override bool Undo()
        {
            // Undo mirrors Do step for step, using the saved properties and duration.
            _parentNode.ApplyPropertyForStages(_oldWickDrainProps, _oldDuration.InstallationStage, _oldDuration.RemovalStage);
            _project.UpdatePropertyData(_oldWickDrainProps);

            // Get attached operation and restore old property and duration
            WickDrainOperationNode opnode = _parentNode.ParentOperation as WickDrainOperationNode;
            opnode.AppliedProperty = _oldWickDrainProps;
            opnode.Duration = _oldDuration;

            // Compute scale factors after updating
            _project.RS3ModelGraph.computeScaleFactors();

            // Draw the restored data on the screen
            var node = _parentNode as WickDrainGeometryNode;
            node.Call("EditWickDrain", null);

            return true;
        }
    }
}

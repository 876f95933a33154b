/*
 * Replaces the groundwater interpolation property on one node at every stage as an undoable step,
 * and also updates the project's stored copy. Both Do and Undo always return true.
 */
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// This class defined the command corresponding to editing Groundwater surface
    /// </summary>
    public partial class EditPWPInterpolationSurfaceAction : UndoableAction
    {
        private RS3Project _proj;
        private PWPInterpolationSurfaceGeometryNode _waterNode;
        private PWPInterpolationSurfaceData _oldWaterProperty;
        private PWPInterpolationSurfaceData _newWaterProperty;

        public EditPWPInterpolationSurfaceAction(RS3Project p, PWPInterpolationSurfaceGeometryNode waterGN, PWPInterpolationSurfaceData oldWater, PWPInterpolationSurfaceData newWater) : base("Edit PWP Interpolation Surface")
        {
            _proj = p;
            _waterNode = waterGN;
            // The snapshot is a separate object built from oldWater, so later changes to the
            // passed object do not alter what Undo restores.
            _oldWaterProperty = new PWPInterpolationSurfaceData(oldWater);
            _oldWaterProperty.copyFrom(oldWater);
            _newWaterProperty = newWater;

            // Add affects target
            this.Affects.Add("Mesh", false);
            this.Affects.Add("Results", true);
        }

        public override bool Do()
        {
            // The new property object itself is applied, not a copy.
            _waterNode.ApplyPropertyForAllStages(_newWaterProperty);
            this._proj.UpdatePropertyData(_newWaterProperty);
            return true;
        }

        public override bool Undo()
        {
            _waterNode.ApplyPropertyForAllStages(_oldWaterProperty);
            this._proj.UpdatePropertyData(_oldWaterProperty);
            return true;
        }
    }
}

/*
 * Undoable edit that applies a new water surface property to one node for every stage and updates
 * the project's copy. Undo does the same with a copy of the old property taken at construction.
 */
using LORRAVIA;

namespace RS3
{
    public class EditWaterByLocationAction : UndoableAction
    {
        RS3Project _proj;
        WaterSurfaceGeometryNode _waterNode;
        WaterSurfaceData _oldWaterProperty;
        WaterSurfaceData _newWaterProperty;

        public EditWaterByLocationAction(RS3Project p, WaterSurfaceGeometryNode waterGN, WaterSurfaceData oldWater, WaterSurfaceData newWater) : base("Edit Water Surface")
        {
            _proj = p;
            _waterNode = waterGN;

            // Undo uses this separate object filled from oldWater, not oldWater itself, so later
            // edits to the caller's object do not change what Undo applies.
            _oldWaterProperty = new WaterSurfaceData(oldWater);
            _oldWaterProperty.copyFrom(oldWater);
            _newWaterProperty = newWater;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }

        public override bool Do()
        {
            _waterNode.ApplyPropertyForAllStages(_newWaterProperty);
            _proj.UpdatePropertyData(_newWaterProperty);
            // Always reports success; neither call's outcome is checked.
            return true;
        }
        public override bool Undo()
        {
            _waterNode.ApplyPropertyForAllStages(_oldWaterProperty);
            _proj.UpdatePropertyData(_oldWaterProperty);
            return true;
        }
    }
}

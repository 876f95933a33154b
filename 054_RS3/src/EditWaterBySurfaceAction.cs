/*
 * Swaps the water surface property on a water node and in the project. A separately built copy of
 * the old property is kept so Undo can reapply it. Do and Undo run the same two steps, with the
 * new and the old data.
 */
namespace RS3
{
    /// <summary>
    /// Pass on the relevant properties and clonse to manage the Undo and Redo
    /// </summary>
    public class EditWaterBySurfaceAction : LORRAVIA.UndoableAction
    {
        private RS3Project _proj;
        private LORRAVIA.WaterSurfaceGeometryNode _waterNode;
        private LORRAVIA.WaterSurfaceData _oldWaterProperty;
        private LORRAVIA.WaterSurfaceData _newWaterProperty;

        public EditWaterBySurfaceAction(RS3Project p, LORRAVIA.WaterSurfaceGeometryNode waterGN, LORRAVIA.WaterSurfaceData oldWater, LORRAVIA.WaterSurfaceData newWater) : base("Edit Water Surface")
        {

            _proj = p;
            _waterNode = waterGN;
            // The new property is held as the caller's own object, while the old one is a fresh
            // instance built here, so Undo does not apply oldWater itself.
            _oldWaterProperty = new LORRAVIA.WaterSurfaceData(oldWater);
            _oldWaterProperty.copyFrom(oldWater);
            _newWaterProperty = newWater;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
            Affects.Add(LORRAVIA.CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }

        public override bool Do()
        {
            _waterNode.ApplyPropertyForAllStages(_newWaterProperty);
            _proj.UpdatePropertyData(_newWaterProperty);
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

/*
 * Applies a batch of per-stage water choices to materials as one undoable step. The constructor
 * copies every material in the library before anything changes. Do writes each chosen water source
 * and groundwater method onto the listed materials. Undo copies each library material back from
 * the stored copy with the same ID, and both Do and Undo finish by refreshing the project's
 * property data.
 */
using JointBlock_Model;
using LORRAVIA;
using System.Collections.Generic;
using System.Linq;


namespace GarveNix
{
    public class StageWaterAction : UndoableAction
    {
        private GarveNixProject project;
        /// <summary>
        /// The caller's list is kept by reference, not copied, so later changes to it show up when
        /// Do runs.
        /// </summary>
        private List <StageWrapper> water_assignments;
        private List <MaterialData> saved_materials;

        public StageWaterAction(GarveNixProject proj, List <StageWrapper>water_assignments_) : base("Assign Hydraulic to Materials")
        {
            project = proj;
            water_assignments = water_assignments_;

            //Duplicate all Materials for undo/redo actions
            saved_materials = new List<MaterialData>();
            // The copies are taken at construction, so Undo returns materials to their state when
            // the action was created, however often it is redone.
            foreach (MaterialData material in project.MaterialsLibrary)
                saved_materials.Add(new MaterialData(material, proj));

            //This change does not invalidate the mesh, but it does invalidate the results
            Affects.Add("Mesh", false);
            // Unlike the delete actions, this one always marks results invalid.
            Affects.Add("Results", true);
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }
        public override bool Do()
        {
            bool retVal = true;
            foreach (StageWrapper stage_water_assignment in water_assignments)
            {
                foreach (MaterialWrapper material_water_assignment in stage_water_assignment.materials)
                {
                    // Phreatic is always replaced, and the branch below picks the method from the
                    // water type. A DefaultWater choice with UID 4 sets WaterGridID to 4 and the
                    // method to GRIDS. NoWater sets the method to NONE and keeps the old IDs. Any
                    // other type stores the UID in WaterSurfaceID and uses WATER_SURFACE.
                    material_water_assignment.material.Hydraulic.Phreatic = material_water_assignment.selected_water;
                    //Updates the GWSettings with the correct water source
                    if (material_water_assignment.selected_water.Type == PhreaticCondition.WaterType.DefaultWater)
                    {
                        material_water_assignment.material.WaterGridID = material_water_assignment.selected_water.UID;
                        material_water_assignment.material.groundwaterMethod = GroundwaterSettings.GroundwaterMethod.GRIDS;
                    }
                    else if (material_water_assignment.selected_water.Type == PhreaticCondition.WaterType.NoWater)
                    {
                        material_water_assignment.material.groundwaterMethod = GroundwaterSettings.GroundwaterMethod.NONE;
                    }
                    else
                    {
                        material_water_assignment.material.WaterSurfaceID = material_water_assignment.selected_water.UID;
                        material_water_assignment.material.groundwaterMethod = GroundwaterSettings.GroundwaterMethod.WATER_SURFACE;

                    }
                }
            }

            project.RefreshPropertyData();
            return retVal;
        }

        public override bool Undo()
        {
            Log = "";

            bool retVal = true;
            //Restore each material from its saved copy
            foreach (MaterialData material in project.MaterialsLibrary)
                foreach (MaterialData saved_material in saved_materials.Where(i => i.ID == material.ID))
                { 
                    material.copyFrom(saved_material);
                    break;
                }

            project.RefreshPropertyData();
            return retVal;
        }
    }
}

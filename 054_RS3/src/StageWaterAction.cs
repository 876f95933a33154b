/*
 * Undoable action that writes per-stage water assignments into the project's materials. The
 * constructor copies every material so Undo can copy each one back by ID. Do walks each stage
 * wrapper. For each material wrapper it sets or updates that material's factors for the stage when
 * checked, and clears or resets them when not checked. Both Do and Undo end by refreshing the
 * project's property data.
 */
using LORRAVIA;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public class StageWaterAction : UndoableAction
    {
        RS3Project project;
        List<StageWrapper> water_assignments;
        List<MaterialData> saved_materials;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="proj"></param>
        /// <param name="water_assignments_"></param>
        public StageWaterAction(RS3Project proj, List<StageWrapper> water_assignments_) : base("Stage Water")
        {
            project = proj;
            water_assignments = water_assignments_;
            saved_materials = new List<MaterialData>();

            // Save the material properties
            foreach (MaterialData mat in project.MaterialsLibrary)
            {
                // Copies are taken at construction, before Do changes anything, and are the only
                // state Undo restores from.
                saved_materials.Add(new MaterialData(mat, proj));
            }

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }

        /// <summary>
        /// performs the action
        /// </summary>
        /// <returns>succesfull</returns>
        public override bool Do()
        {
            bool okay = true;

            // Materials are matched to wrappers by ID in this list, so a wrapper whose ID has no
            // library entry changes nothing.
            List<MaterialData> material_library = project.MaterialsLibrary.Cast<MaterialData>().ToList();

            // iterate through each stage
            foreach (StageWrapper stageWrapper in water_assignments)
            {
                // iterate through the materials in the stage wrapper
                foreach (MaterialWrapper matWrapper in stageWrapper.materials)
                {
                    // find the MaterialData with this id
                    IEnumerable<MaterialData> relevantDatums = from i in material_library where i.ID == matWrapper.material.ID select i;

                    // iterate through the relevant MaterialDatums
                    foreach (MaterialData mat in relevantDatums)
                    {
                        // set the staged factors and make sure they are applied
                        bool applyStageFactors = true;
                        // A checked wrapper gets its stage factors built from the selected water;
                        // any other state falls to the clearing branch.
                        if (matWrapper.IsChecked == false)
                            applyStageFactors = false;

                        if (applyStageFactors)
                        {
                            // A stage not yet present is added, and an existing one is replaced,
                            // so a repeat Do leaves one entry per stage. For example, checking
                            // material A for stage 2 with water W gives stage 2 the factors built
                            // from W.
                            if (!mat.StageFactors.ProjectContainsStage(stageWrapper.stage))
                            {
                                mat.StageFactors.Add(stageWrapper.stage, new MaterialStageFactors(matWrapper.selected_water));
                            }
                            else
                            {
                                mat.StageFactors.Update(stageWrapper.stage, new MaterialStageFactors(matWrapper.selected_water));
                            }
                            // The flag is turned on whenever any stage is checked; the unchecked
                            // branch never turns it off.
                            mat.UseGWStageFactors = true;
                        }
                        else
                        {
                            if (mat.StageFactors.ProjectContainsStage(stageWrapper.stage))
                            {
                                // When unchecked, the stage entry is removed only if the material
                                // does not apply stage factors; otherwise the entry stays and just
                                // its phreatic condition is replaced by a new one.
                                if (!mat.ApplyStageFactors)
                                {
                                    mat.StageFactors.Remove(stageWrapper.stage);
                                }
                                else
                                {
                                    mat.StageFactors[stageWrapper.stage].PhreaticCondition = new PhreaticCondition();
                                }
                            }
                        }
                    }
                }
            }

            project.RefreshPropertyData();

            return okay;
        }

        /// <summary>
        /// undoes the action
        /// </summary>
        /// <returns>succesfull</returns>
        public override bool Undo()
        {
            Log = "";
            bool okay = true;

            // iterate through the material library
            foreach (MaterialData mat in project.MaterialsLibrary)
            {
                // find the relevant saved material data
                IEnumerable<MaterialData> relevantDatums = from i in saved_materials where i.ID == mat.ID select i;

                // Each live material takes the first saved copy with the same ID; a material added
                // after construction has no copy and is left as it is.
                foreach (MaterialData relevant in relevantDatums)
                {
                    // copy it over
                    mat.copyFrom(relevant);

                    // one match per MaterialData
                    break;
                }
            }
            
            // Refreshing after the copies makes the project pick up the restored factors, matching
            // what Do does after its changes.
            project.RefreshPropertyData();

            // Always reports success; Log is cleared and no step here sets it.
            return okay;
        }
    }
}

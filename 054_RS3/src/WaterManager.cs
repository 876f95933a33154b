using LORRAVIA;
using RS3;
using System.Collections.Generic;

namespace RS3
{
    public class WaterManager
    {
        public WaterManager()
        {
        }

        /// <summary>
        /// Helper method to clean up phreatic references when a geometry is removed.
        /// This reverts materials back their default phreatics surface.
        /// </summary>
        /// <param name="proj">project being mananged </param>
        /// <param name="node">geometry node about to be removed</param>
        public static void RemoveReferenceToWater(RS3Project proj, LORRAVIA.GeometryNode node)
        {
            // Every material is visited, and both the material's own water reference and each
            // staged phreatic condition that points at this node are cleared.
            foreach (MaterialData mp in proj.MaterialsLibrary)
            {
                mp.remove_reference_to_water(node.UID);

                // go through staged material values, and reset phreatics condition to "mp.Hydraulic.Phreatic"
                foreach (KeyValuePair<LORRAVIA.Stage, MaterialStageFactors> keyValuePair in mp.StageFactors.OrderedStageValues())
                {
                    MaterialStageFactors stagedMaterial = keyValuePair.Value;
                    if (stagedMaterial.PhreaticCondition.UID == node.UID)
                    {
                        // A stage that used the removed surface falls back to the material's
                        // default phreatic condition.
                        stagedMaterial.PhreaticCondition = mp.Hydraulic.Phreatic;
                    }
                }
            }
        }

        /// <summary>
        /// Helper to save material before applying a water surface
        /// </summary>
        /// <param name="proj">project being managed</param>
        /// <param name="materials">materials to be saved</param>
        /// <param name="node">geometry node to be applying water</param>
        public static void SaveMaterials(RS3Project proj, out List<MaterialData> materials, LORRAVIA.GeometryNode node)
        {
            // The copies are taken before the references are cleared, so RestoreMaterials can
            // bring the earlier water links back.
            materials = new List<MaterialData>();
            foreach (MaterialData mp in proj.MaterialsLibrary)
            {
                MaterialData m = new MaterialData(mp,proj);
                materials.Add(m);
            }

            RemoveReferenceToWater(proj, node);
        }

        /// <summary>
        /// Helper to restore saved materials
        /// </summary>
        /// <param name="proj">project being managed</param>
        /// <param name="materials">materials to be restored</param>
        public static void RestoreMaterials(RS3Project proj, List<MaterialData> materials)
        {
            foreach (var mat in materials)
            {
                // Each saved copy is written back over the project's material.
                proj.ChangePropertyData(mat);
            }
        }
    }
}

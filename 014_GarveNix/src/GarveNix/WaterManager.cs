using System.Collections.Generic;
using JointBlock_Model;
using LORRAVIA;

namespace GarveNix
{
    /// <summary>
    /// Keeps the materials' water in step when a water node is removed: the materials are saved
    /// first, the ones taking their water from the node go back to no water, and undo restores
    /// the saved materials.
    /// </summary>
    public class WaterManager
    {
        /// <summary>
        /// Sends every material whose water comes from the node back to no water.
        /// </summary>
        public static void RemoveReferenceToWater(GarveNixProject proj, GeometryNode node)
        {
            if (node == null)
                return;
            foreach (MaterialData mp in proj.MaterialsLibrary)
            {
                bool usesNode = mp.Hydraulic.Phreatic?.UID == node.UID || mp.WaterSurfaceID == node.UID || mp.WaterGridID == node.UID;
                if (!usesNode)
                    continue;
                mp.Hydraulic.Phreatic = new PhreaticCondition();
                mp.WaterSurfaceID = string.Empty;
                mp.WaterGridID = string.Empty;
                mp.groundwaterMethod = GroundwaterSettings.GroundwaterMethod.NONE;
            }
        }

        /// <summary>
        /// Saves copies of the materials, then removes the node's water from them.
        /// </summary>
        public static void SaveMaterials(GarveNixProject proj, out List<MaterialData> materials, GeometryNode node)
        {
            materials = new List<MaterialData>();
            foreach (MaterialData mp in proj.MaterialsLibrary)
            {
                materials.Add(new MaterialData(mp, proj));
            }

            RemoveReferenceToWater(proj, node);
        }

        /// <summary>
        /// Writes each saved copy back over the project's material.
        /// </summary>
        public static void RestoreMaterials(GarveNixProject proj, List<MaterialData> materials)
        {
            foreach (var mat in materials)
            {
                proj.ChangePropertyData(mat);
            }
        }
    }
}

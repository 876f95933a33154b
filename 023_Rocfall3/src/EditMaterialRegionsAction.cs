/*
 * Undoable replacement of the project's whole material layer list. Do puts in the new layers, Undo
 * the old, and each then rebuilds the material region node through the project.
 */
using System.Collections.Generic;
using LORRAVIA;

namespace Rocfall3
{
    public class EditMaterialRegionsAction : UndoableAction
    {


        private Rocfall3Project proj_;
        /// <summary>
        /// The constructor copies both lists, so later changes to the caller's lists do not reach
        /// the action. The layer objects themselves are shared, not cloned.
        /// </summary>
        private List<MaterialLayerData> oldLayers_ = new List<MaterialLayerData>();
        private List<MaterialLayerData> newLayers_ = new List<MaterialLayerData>();


        public EditMaterialRegionsAction(Rocfall3Project proj, IList<MaterialLayerData> oldLayers, IList<MaterialLayerData> newLayers)
            : base("Edit Material Regions")
        {
            proj_ = proj;
            oldLayers_.Clear();
            oldLayers_.AddRange(oldLayers);
            newLayers_.Clear();
            newLayers_.AddRange(newLayers);

            Affects.Add("Results", true);
            Affects.Add("Mesh", false);
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }

        public override bool Do()
        {
            bool success = true;
            proj_.MaterialLayers.Clear();
            proj_.MaterialLayers.AddRange(newLayers_);
            // The region node is rebuilt only after the list holds the complete new set.
            proj_.UpdateMaterialRegionNode();
            return success;
        }

        public override bool Undo()
        {
            bool success = true;
            proj_.MaterialLayers.Clear();
            proj_.MaterialLayers.AddRange(oldLayers_);
            proj_.UpdateMaterialRegionNode();
            return success;

        }
    }
}

/*
 * Undoable swap of the data on the graph's auto-assigned material region node. Do installs the new
 * data, Undo the old, and each forces the node to recompute.
 */
using LORRAVIA;
using System.Linq;

namespace Rocfall3
{
    public class EditAutoAssignedMaterialRegionAction : UndoableAction
    {
        AutoAssignedMaterialRegionData oldAAMRD_;
        AutoAssignedMaterialRegionData newAAMRD_;
        Rocfall3Project proj_;

        public EditAutoAssignedMaterialRegionAction(Rocfall3Project proj, AutoAssignedMaterialRegionData oldAAMRD,
            AutoAssignedMaterialRegionData newAAMRD) : base("Edit Auto Assigned Materials")
        {
            proj_ = proj;
            oldAAMRD_ = oldAAMRD;
            newAAMRD_ = newAAMRD;
            Affects.Add("Results", true);
            Affects.Add("Mesh", false);
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }

        public override bool Do()
        {
            bool success = true;
            // SingleOrDefault allows at most one such node in GeomGraph: more than one throws, and
            // none leaves aamrn null so the next line throws. The method only returns true, so
            // failures come out as exceptions.
            AutoAssignedMaterialRegionNode aamrn = (AutoAssignedMaterialRegionNode)proj_.GeomGraph.Nodes.SingleOrDefault(n => n is AutoAssignedMaterialRegionNode);
            aamrn.AssignedData = newAAMRD_;
            aamrn.ForceRecompute();
            return success;
        }

        public override bool Undo()
        {
            bool success = true;
            AutoAssignedMaterialRegionNode aamrn = (AutoAssignedMaterialRegionNode)proj_.GeomGraph.Nodes.SingleOrDefault(n => n is AutoAssignedMaterialRegionNode);
            aamrn.AssignedData = oldAAMRD_;
            aamrn.ForceRecompute();
            return success;
        }
    }

}

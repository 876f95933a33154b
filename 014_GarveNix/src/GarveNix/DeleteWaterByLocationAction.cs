/*
 * Deletes a water-by-location node as one undoable step. Do records the affected materials,
 * removes the node's subtree and drops the property data applied in the first stage. Undo re-adds
 * the node, then that property data, then writes the recorded materials back. Log is cleared on
 * each call and names the node when the graph edit fails.
 */
using JointBlock_Model;
using LORRAVIA;
using System.Collections.Generic;

namespace GarveNix
{
    public class DeleteWaterByLocationAction : UndoableAction

    {
        private GarveNixModelGraph _graph;
        private WaterSurfaceByLocationNode _node;
        private List<MaterialData> to_save;

        public DeleteWaterByLocationAction(GarveNixModelGraph graph, WaterSurfaceByLocationNode node) : base("Delete Water By Location " + node.Name)
        {
            _graph = graph;
            _node = node;

            //This change does not invalidate the mesh, but it does invalidate the results
            Affects.Add("Mesh", false);
            // Results are marked invalid only if this water was active in some stage when the
            // action was built.
            Affects.Add("Results", _graph.GarveNixProj.isWaterActiveInAnyStage(node));
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }

        public override bool Do()
        {
            WaterManager.SaveMaterials(_graph.GarveNixProj, out to_save, _node);

            Log = "";
            bool retVal = _graph.removeSubTreeFromGraph(_node);
            if (!retVal)
                Log = "Failed to remove " + _node.Name;

            // The property applied in the first stage is removed even when the graph removal
            // failed; retVal reports only the graph step.
            var PropertySetting = _node.AppliedProperties[_graph.StagedProject.Stages[0]];
            _graph.GarveNixProj.RemovePropertyData(PropertySetting as WaterSurfaceByLocationData);

            return retVal;
        }

        public override bool Undo()
        {
            Log = "";
            bool retVal = _graph.addExistingNode(_node);

            if (!retVal)
                Log = "Failed to add " + _node.Name;

            // Undo looks up the same first-stage property that Do removed and adds it back.
            var PropertySetting = _node.AppliedProperties[_graph.StagedProject.Stages[0]];
            _graph.GarveNixProj.AddPropertyData(PropertySetting as WaterSurfaceByLocationData);

            WaterManager.RestoreMaterials(_graph.GarveNixProj, to_save);

            return retVal;
        }
    }
}

/*
 * Undoable action that deletes a water-by-location node from the model graph. Do first saves
 * material state through WaterManager, then removes the node's subtree and the water property
 * applied at the first stage. Undo reinserts the same node, adds that property back and restores
 * the saved materials. Undo relies on a prior Do, since only Do fills to_save.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RS3
{
    public class DeleteWaterByLocationAction : LORRAVIA.UndoableAction
    {
        RS3ModelGraph _graph;
        LORRAVIA.WaterSurfaceByLocationNode _node;
        List<MaterialData> to_save;
        public DeleteWaterByLocationAction(RS3ModelGraph graph, LORRAVIA.WaterSurfaceByLocationNode node) : base("Delete Water By Location " + node.Name)
        {
            _graph = graph;
            _node = node;
            Affects.Add("Mesh", false);
            // Results are marked as affected only when this water node is active in at least one
            // stage.
            Affects.Add("Results", _graph.RS3Proj.isWaterActiveInAnyStage(node));
            Affects.Add(LORRAVIA.CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }
        public override bool Do()
        {
            // Materials are saved before the removal, while the node is still in the graph.
            WaterManager.SaveMaterials(_graph.RS3Proj, out to_save, _node);
            Log = "";
            bool success = _graph.removeSubTreeFromGraph(_node);
            if (!success)
            {
                Log = "Failed to remove " + _node.Name;
            }
            // The property is read from the node's first stage. It is removed whether or not the
            // graph removal succeeded.
            var wd = _node.AppliedProperties[_graph.StagedProject.Stages[0]];
            _graph.RS3Proj.RemovePropertyData(wd as LORRAVIA.WaterSurfaceByLocationData);
            return success;
        }
        public override bool Undo()
        {
            Log = "";
            bool success = _graph.addExistingNode(_node);
            if (!success)
            {
                Log = "Failed to add " + _node.Name;
            }
            var wd = _node.AppliedProperties[_graph.StagedProject.Stages[0]];
            _graph.RS3Proj.AddPropertyData(wd as LORRAVIA.WaterSurfaceByLocationData);
            WaterManager.RestoreMaterials(_graph.RS3Proj, to_save);
            return success;
        }
    }
}

/*
 * Node deletion that snapshots material data through WaterManager before deleting and restores it
 * after the base undo. Do saves the geometry node's materials: for an operation node that is its
 * first child, otherwise the node itself.
 */
using System.Collections.Generic;
using LORRAVIA;

namespace RS3
{
    public class DeletePWPWaterAction : DeleteNodeAction
    {
        RS3ModelGraph _rs3Graph;
        List<MaterialData> to_save;

        public DeletePWPWaterAction(RS3ModelGraph graph, CAD3DNode node) : base(graph, node)
        {
            _rs3Graph = graph;

            // The base flags are replaced, so results are marked as affected only when the node's
            // water is active in at least one stage.
            Affects.Clear();
            Affects.Add("Mesh", false);
            Affects.Add("Results", _rs3Graph.RS3Proj.isWaterActiveInAnyStage(node));
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }

        public override bool Do()
        {
            if (_node is OperationNode)
            {
                // Assumes an operation node has at least one child.
                WaterManager.SaveMaterials(_rs3Graph.RS3Proj, out to_save, _node.Children[0] as GeometryNode);
            }
            else
            {
                WaterManager.SaveMaterials(_rs3Graph.RS3Proj, out to_save, _node as GeometryNode);
            }
            return base.Do();
        }

        public override bool Undo()
        {
            bool okay = base.Undo();
            // Materials are restored only after the base undo puts the node back.
            WaterManager.RestoreMaterials(_rs3Graph.RS3Proj, to_save);
            return okay;
        }
    }
}

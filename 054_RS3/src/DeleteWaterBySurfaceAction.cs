/*
 * Undoable action that deletes a water surface operation node, and with it an enclosing
 * construction primitive that is left with no other children. Do saves materials for the node's
 * single geometry child, removes the node's subtree, may remove the parent primitive, and removes
 * the water property. Undo works in reverse order: first the primitive, then the node, then the
 * property and the saved materials.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace RS3
{
    public class DeleteWaterBySurfaceAction : LORRAVIA.UndoableAction
    {
        RS3ModelGraph _graph;
        LORRAVIA.WaterSurfaceOperationNode _node;
        LORRAVIA.PrimitiveGeomNode _newGeometry;
        List<MaterialData> to_save;
        public DeleteWaterBySurfaceAction(RS3ModelGraph graph, LORRAVIA.WaterSurfaceOperationNode node) : base("Delete Water Surface "+node.Name)
        {
            _graph = graph;
            _node = node;
            _newGeometry = null;
            Affects.Add("Mesh", false);
            Affects.Add("Results", _graph.RS3Proj.isWaterActiveInAnyStage(node));
            Affects.Add(LORRAVIA.CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }
        public override bool Do()
        {
            bool success = true;
            Log = "";
            // Materials are saved only when the node has exactly one child; otherwise to_save
            // keeps its earlier value, which Undo passes on to RestoreMaterials.
            if (_node != null && _node.Children != null && _node.Children.Count == 1)
            {
                WaterManager.SaveMaterials(_graph.RS3Proj, out to_save, _node.Children[0] as LORRAVIA.GeometryNode);
            }
            success = _graph.removeSubTreeFromGraph(_node);
            if (!success)
            {
                Log = "Failed to remove " + _node.Name;
            }
            // All these checks must hold before the parent is considered: the node's removal
            // succeeded, there is exactly one parent, it is a PrimitiveGeomNode in the
            // construction role, and the node marks its parent deletable.
            if (success && _node.Parents != null && _node.Parents.Any() && _node.Parents.Count == 1 && _node.Parents.First() != null  && _node.Parents.First() is LORRAVIA.PrimitiveGeomNode && _node.Parents.First().Role == LORRAVIA.CAD3DGraph.CONSTRUCTION_ROLE && _node.IsParentDeletable) //enclosing rectangle when node got created through slider means it's still there
            {
                _newGeometry = _node.Parents.First() as LORRAVIA.PrimitiveGeomNode;
                // A parent that still has other children is left in the graph.
                if (!_newGeometry.Children.Any())
                {
                    success = _graph.removeSubTreeFromGraph(_newGeometry);
                    if (!success)
                    {
                        Log = "Failed to remove " + _newGeometry.Name;
                    }
                }
            }
            _graph.RS3Proj.RemovePropertyData(_node.WaterProperty);
            return success;
        }

        public override bool Undo()
        {
            Log = "";
            // The parent primitive goes back before the water node, the reverse of the order in
            // which Do removed them.
            if (_newGeometry != null && !_graph.addExistingNode(_newGeometry))
            {
                Log = "Failed to add " + _node.Name;
            }
            bool success = _graph.addExistingNode(_node);
            if (!success)
            {
                Log = "Failed to add " + _node.Name;
            }
            // The property is added back whether or not the node was reinserted.
            _graph.RS3Proj.AddPropertyData(_node.WaterProperty);
            WaterManager.RestoreMaterials(_graph.RS3Proj, to_save);
            return success;
        }
    }

}

/*
 * Deletes a water surface by removing the operation node that owns the given geometry, and
 * possibly the construction geometry it was built from. Do records the affected materials, removes
 * the operation subtree, and may remove a lone construction parent that is left with no children.
 * It then drops the surface's water property. Undo re-adds the parent geometry, then the operation
 * node, then the property, and finally restores the recorded materials.
 */
using JointBlock_Model;
using LORRAVIA;
using System.Collections.Generic;
using System.Linq;

namespace GarveNix
{
    /// <summary>
    /// DeleteWaterAction for Water by Surface
    /// </summary>
    public class DeleteWaterBySurfaceAction : UndoableAction
    {
        private GarveNixModelGraph _graph;
        private WaterSurfaceOperationNode _node;
        private PrimitiveGeomNode _newGeometry;
        private List<MaterialData> to_save;

        public DeleteWaterBySurfaceAction(GarveNixModelGraph graph, WaterSurfaceGeometryNode node) : base("Delete Water Surface " + node.Name)
        {
            _graph = graph;
            // The action works on the owning operation, not the geometry passed in; the cast gives
            // null if the parent operation is of another type.
            _node = node.ParentOperation as WaterSurfaceOperationNode;
            _newGeometry = null;

            //This change does not invalidate the mesh, but it does invalidate the results
            Affects.Add("Mesh", false);
            Affects.Add("Results", _graph.GarveNixProj.isWaterActiveInAnyStage(node));
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }

        /// <summary>
        /// Removes the water surface from the model graph
        /// </summary>
        public override bool Do()
        {
            bool retVal = true;
            Log = "";

            // Materials are recorded only when the operation has exactly one child; otherwise
            // to_save keeps its previous value.
            if (_node != null && _node.Children != null && _node.Children.Count == 1)
            {
                WaterManager.SaveMaterials(_graph.GarveNixProj, out to_save, _node.Children[0] as GeometryNode);
            }

            retVal = _graph.removeSubTreeFromGraph(_node);
            if (!retVal)
                Log = "Failed to remove " + _node.Name;

            // The parent counts as a candidate only when the graph removal succeeded and it is the
            // single parent. It must also be a PrimitiveGeomNode in the construction role, and the
            // operation must mark its parent as deletable.
            if (retVal && _node.Parents != null && _node.Parents.Any() && _node.Parents.Count == 1 &&
                _node.Parents.First() != null && _node.Parents.First() is PrimitiveGeomNode &&
                _node.Parents.First().Role == CAD3DGraph.CONSTRUCTION_ROLE && _node.IsParentDeletable)
            {
                _newGeometry = _node.Parents.First() as PrimitiveGeomNode;
                // It is removed only if nothing else still hangs under it after the operation was
                // taken out.
                if (!_newGeometry.Children.Any())
                {
                    retVal = _graph.removeSubTreeFromGraph(_newGeometry);
                    if (!retVal)
                        Log = "Failed to remove " + _newGeometry.Name;
                }
            }

            _graph.GarveNixProj.RemovePropertyData(_node.WaterProperty);

            return retVal;
        }
        public override bool Undo()
        {
            Log = "";

            // The parent geometry is re-added before the operation node, the reverse of the
            // removal order in Do.
            if (_newGeometry != null)
            {
                if (!_graph.addExistingNode(_newGeometry))
                    Log = "Failed to add " + _newGeometry.Name;
            }

            bool retVal = _graph.addExistingNode(_node);
            if (!retVal)
                Log = "Failed to add " + _node.Name;

            _graph.GarveNixProj.AddPropertyData(_node.WaterProperty);

            WaterManager.RestoreMaterials(_graph.GarveNixProj, to_save);

            return retVal;
        }
    }
}

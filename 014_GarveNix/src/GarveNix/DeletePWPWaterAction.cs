/*
 * Deletes a water node as an undoable step while keeping material water assignments recoverable.
 * Do records the materials linked to the node's geometry before the base deletion runs. Undo lets
 * the base put the node back first and then writes that record back, so to_save carries state from
 * Do to Undo.
 */
using JointBlock_Model;
using LORRAVIA;
using System.Collections.Generic;

namespace GarveNix
{
    /// <summary>
    /// DeleteWaterAction for any water
    /// </summary>
    class DeletePWPWaterAction : DeleteNodeAction
    {
        private List<MaterialData> to_save;

        public DeletePWPWaterAction(GarveNixModelGraph graph, CAD3DNode node) : base(graph, node)
        {
            // The entries set by the base constructor are dropped, so only the three flags below
            // describe what this deletion invalidates.
            Affects.Clear();
            Affects.Add("Mesh", false);
            // Results are marked invalid only if this water was active in some stage when the
            // action was built.
            Affects.Add("Results", GarveNixGraph.GarveNixProj.isWaterActiveInAnyStage(node));
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }

        public override bool Do()
        {
            // For an operation node the materials are found through its first child geometry; any
            // other node is cast and used as the geometry itself.
            if (_node is OperationNode op)
                WaterManager.SaveMaterials(GarveNixGraph.GarveNixProj, out to_save, _node.Children[0] as GeometryNode);
            else
                WaterManager.SaveMaterials(GarveNixGraph.GarveNixProj, out to_save, _node as GeometryNode);

            return base.Do();
        }

        /// <summary>
        /// Undo any changes made in Do()..
        /// </summary>
        public override bool Undo()
        {
            bool oldVersion = base.Undo();

            WaterManager.RestoreMaterials(GarveNixGraph.GarveNixProj, to_save);

            return oldVersion;
        }
        public GarveNixModelGraph GarveNixGraph
        {
            get { return (GarveNixModelGraph)_graph; }
        }
    }
}

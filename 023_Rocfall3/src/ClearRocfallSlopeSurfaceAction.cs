/*
 * Undoable clear of the slope. It deletes the barrier nodes, the slope surface node and the
 * auto-assigned materials node from the Rocfall3 model graph through the shared multi-node delete,
 * with results and mesh marked as affected.
 */
using LORRAVIA;
using System.Linq;

namespace Rocfall3
{
    public partial class ClearRocfallSlopeSurfaceAction : LORRAVIA.DeleteMultipleNodesAction
    {
        public ClearRocfallSlopeSurfaceAction(Rocfall3Project p) : base(p.Rocfall3ModelGraph.GetBarrierNodes().Append<CAD3DNode>(p.Rocfall3ModelGraph.slopeSurfaceProvider.GetNode()).Append(p.Rocfall3ModelGraph.GetAutoAssignedMaterialsNode()).ToList(), p.Rocfall3ModelGraph, true, false)
        {
            Affects["Results"] = true;
            Affects["Mesh"] = true;

            Name = "Clear Slope Surface";

            Slope = p.Rocfall3ModelGraph.slopeSurfaceProvider.GetNode();

            // The terrain is the slope node's grandparent, above the slope operation node. Its
            // deletion lock is lifted here in the constructor, before Do runs.
            CAD3DNode terrainNode = Slope.Parents.FirstOrDefault()?.Parents.FirstOrDefault();
            if (terrainNode != null)
            {
                CAD3DGraph.SetIsNonDeletablePiece(terrainNode, false);
            }
        }
    }
}

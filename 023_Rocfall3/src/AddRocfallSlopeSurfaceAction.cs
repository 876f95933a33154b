/*
 * Undoable action that puts a slope operation node under a chosen terrain surface in the Rocfall3
 * model graph. The first Do creates the node through the model graph and keeps it in a list. Later
 * Do calls after an Undo put those same node objects back through GeomGraph.addExistingNode. On
 * success Do hides the terrain and copies matching textures onto the slope surfaces. Undo removes
 * the node subtrees, and only if every removal succeeds does it show the terrain again and lift
 * its deletion lock.
 */
using LORRAVIA;
using System.Collections.Generic;
using System.Linq;

namespace Rocfall3
{
    public class AddRocfallSlopeSurfaceAction : UndoableAction
    {
        private readonly Rocfall3Project _proj;
        private readonly GeometryNode _parentSurface;
        /// <summary>
        /// Null until the first Do; after that it holds the created nodes, so a redo reuses them
        /// instead of creating new ones.
        /// </summary>
        private List<RocfallSlopeOperationNode> _newSlopeSurfaceOperations;

        public AddRocfallSlopeSurfaceAction(Rocfall3Project p, GeometryNode parent) : base("Add Slope Surface")
        {
            _proj = p;
            _parentSurface = parent;
            _newSlopeSurfaceOperations = null;

            // The action is marked as affecting results and the material overlay but not the mesh.
            Affects.Add("Results", true);
            Affects.Add("Mesh", false);
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }

        /// <summary>
        /// Adds new operation node into the graph and assigns it as the slope operation
        /// </summary>
        /// <returns></returns>
        public override bool Do()
        {
            bool success = true;
            string errorMsg = "";

            if (_newSlopeSurfaceOperations == null)
            {
                _newSlopeSurfaceOperations = new List<RocfallSlopeOperationNode>();

                //create surface operation and assigns it as Slope Surface Node
                RocfallSlopeOperationNode newSlopeSurfaceOperation = _proj.Rocfall3ModelGraph.addRocfallSlopeOperationNode(_parentSurface, out errorMsg);
                // A null node from the graph makes the action fail, with errorMsg filled by the
                // graph call.
                success &= (newSlopeSurfaceOperation != null);
                _newSlopeSurfaceOperations.Add(newSlopeSurfaceOperation);
            }
            else
            {
                foreach (RocfallSlopeOperationNode node in _newSlopeSurfaceOperations)
                {
                    // Once any node fails, success stays false because it is combined with &=. The
                    // loop does not stop, so every remaining node is still tried.
                    success &= _proj.GeomGraph.addExistingNode(node);
                    if (!success)
                    {
                        errorMsg = "Unable to add slope surface operation";
                    }
                }
            }

            if (success)
            {
                // The terrain is hidden while the slope built from it is present; Undo sets it
                // visible again.
                _parentSurface.IsVisibleOverride = false;

                OnApplyTextureOnSlopeNode();
            }

            string nonDeletionMessage = "Cannot delete the Terrain node since it is a parent of the Slope node";
            // The terrain is locked against deletion even when creation failed. Undo clears
            // this lock, as ClearRocfallSlopeSurfaceAction does.
            CAD3DGraph.SetIsNonDeletablePiece(_parentSurface, true);
            CAD3DGraph.SetNonDeletableMessage(_parentSurface, nonDeletionMessage);

            // On the redo path errorMsg stays empty unless a node failed to be added.
            Log = errorMsg;

            return success;
        }



        public override bool Undo()
        {
            Log = "";
            bool success = true;

            // Every node is attempted even after a failure; Log keeps only the name of the last
            // node that failed.
            foreach (RocfallSlopeOperationNode node in _newSlopeSurfaceOperations)
            {
                bool nodeRemoved = _proj.GeomGraph.removeSubTreeFromGraph(node);
                success &= nodeRemoved;

                if (!nodeRemoved)
                {
                    Log = "Failed to remove " + node.Name;
                }
            }

            // Visibility and the deletion lock are restored only when all removals succeeded, so a
            // partial undo leaves the terrain hidden and locked.
            if (success)
            {
                _parentSurface.IsVisibleOverride = true;
                CAD3DGraph.SetIsNonDeletablePiece(_parentSurface, false);
                CAD3DGraph.SetNonDeletableMessage(_parentSurface, "");
            }

            return success;
        }

        /// <summary>
        /// Copies textures from each slope surface's first geometry parent onto that surface, and
        /// First() throws if a surface has none. The material_setting output is not used.
        /// </summary>
        private void OnApplyTextureOnSlopeNode()
        {
            string material_setting = "";

            // try to apply applicable textures from the terrain node to the slope node, if any
            foreach (RocfallSlopeOperationNode slopeOperationNode in _newSlopeSurfaceOperations)
            {
                foreach (CAD3DNode slopeSurface in slopeOperationNode.Children)
                {
                    GeometryNode parentGeometryNode = slopeOperationNode.getGeometryParentsOf(slopeSurface.UID).First() as GeometryNode;

                    LORRAVIA.TexturesApplyUtility.ApplyTextureFromParentIfApplicable(
                        _proj, slopeSurface as GeometryNode, parentGeometryNode, out material_setting,
                        true); // apply only for matched textures filenames
                }
            }
        }
    }
}

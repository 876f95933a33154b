/*
 * Wraps a collapse-small-volumes step on the CAD3DGraph as an undoable action. The first Do asks
 * the graph to build a CollapseSmallVolumesOperationNode from the selected volumes and caches it
 * in _newNode. Later Do calls re-add that same cached node, and Undo removes its subtree. Do hides
 * the node's parents and Undo shows them again through IsVisibleOverride.
 */
using System.Collections.Generic;
namespace LORRAVIA
{
    /// <summary>
    /// Action to collapse selected volumes together by merging common faces into triangles with 1D common edges
    /// </summary>
    public class CollapseSmallVolumesAction : UndoableAction
    {
        CAD3DGraph _graph;
        IList<GeometryNode> _toCollapse;
        /// <summary>
        /// Null until the graph first returns a node; a failed first Do leaves it null, so the next
        /// Do tries building again instead of re-adding.
        /// </summary>
        CollapseSmallVolumesOperationNode _newNode;

        ///<inheritdoc/>
        public override bool Do()
        {
            bool isValid = false;
            Log = "";
            if (_newNode == null)
            {
                _newNode = _graph.addCollapseSmallVolumes(_toCollapse);
                if (_newNode == null)
                {
                    Log = "Failed to collapse volumes.";
                }
                else
                {
                    isValid = true;
                }
            }
            else
            {
                isValid = _graph.addExistingNode(_newNode);
                if (!isValid)
                {
                    Log = "Failed to add " + _newNode.Name;
                }
            }
            if (isValid)
            {
                // Each parent is cast to GeometryNode, so every parent of the collapse node is
                // expected to be one; the parents are hidden once the node is in the graph.
                foreach (CAD3DNode child in NewNode.Parents)
                {
                    (child as GeometryNode).IsVisibleOverride = false;
                }
            }

            return isValid;
        }

        ///<inheritdoc/>
        public override bool Undo()
        {
            bool isValid = false;
            Log = "";
            isValid = _graph.removeSubTreeFromGraph(_newNode);
            if (!isValid)
            {
                Log = "Failed to remove " + _newNode.Name;
            }
            // Parent visibility is restored here, mirroring the hiding done in Do.
            foreach (CAD3DNode child in NewNode.Parents)
            {
                (child as GeometryNode).IsVisibleOverride = true;
            }

            return isValid;
        }

        /// <summary>
        /// Constructor for <see cref="CollapseSmallVolumesAction"/> 
        /// </summary>
        /// <param name="graph"><see cref="CAD3DGraph"/></param>
        /// <param name="toCollapse">Selected volumes to collapse</param>
        public CollapseSmallVolumesAction(CAD3DGraph graph, IList<GeometryNode> toCollapse) : base("Stitch Common Faces Actions")
        {
            _graph = graph;
            _toCollapse = toCollapse;
        }

        public CollapseSmallVolumesOperationNode NewNode
        {
            get => _newNode;
        }
    }
}

/*
 * Undoable action that replaces an existing TransformationNode with a new one, built from a new
 * transformation and parameters over the same parent nodes. Do removes the old node first. On the
 * first run it then builds the new node and replays the subgraph that hung below the old node onto
 * the new one; on redo it re-adds the stored new node. Undo removes the new node and restores the
 * old one.
 */
using System.Linq;
using Deswik.Duf;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class EditTransformGeomAction : UndoableAction
    {
        private CAD3DGraph _graph;
        private TransformationNode _oldNode;

        private devDept.Geometry.Transformation _newTransf;
        private TransformationParameters _newParams;

        private TransformationNode _newNode;

        public EditTransformGeomAction(CAD3DGraph graph, TransformationNode oldNode, devDept.Geometry.Transformation newTransf, TransformationParameters newParams)
            : base("Edit transformation of " + oldNode.Parents.Count + " objects")
        {
            _graph = graph;
            _oldNode = oldNode;
            _newNode = null;

            _newTransf = newTransf;
            _newParams = newParams;

            // Parents of the old node are the nodes being transformed, and the cast assumes each
            // one is a GeometryNode.
            var toTransform = oldNode.Parents.Cast<GeometryNode>().ToList();

            graph.SetAffectsFlagsForCommonActions(this, toTransform);
        }

        public override bool Do()
        {
            bool success = false;

            Log = "";

            // The old node must come out first; if that fails, nothing else is changed.
            success = _graph.removeSubTreeFromGraph(_oldNode);
            if (success)
            {
                if (_newNode == null)
                {
                    var toTransform = _oldNode.Parents.Cast<GeometryNode>().ToList();
                    _newNode = _graph.addTransformation(toTransform, _newTransf, _newParams);
                    if (_newNode == null)
                    {
                        success = false;
                        Log = "Failed to edit transformation";
                        // If building fails, the old node is put back so the graph returns to its
                        // earlier state.
                        _graph.addExistingNode(_oldNode);
                    }
                    else
                    {
                        success = true;

                        //redo reorg if needed
                        var oldForkNodes = _oldNode.Children;
                        // The first child of the old node is mapped to the first child of the new
                        // one. The old children are then topologically sorted and reapplied
                        // through the graph with that mapping. This step needs both nodes to have
                        // at least one child.
                        var newForkNodes = _newNode.Children;
                        var dict = new Dictionary<CAD3DNode, CAD3DNode>();
                        dict.Add(oldForkNodes[0], newForkNodes[0]);
                        IList<CAD3DNode> sorted;
                        CAD3DGraph.topoSort(oldForkNodes, true, true, out sorted);
                        _graph.reapplySubgraph(sorted, dict);
                    }
                }
                else
                {
                    // Redo reuses the node built earlier, and the subgraph is not reapplied again.
                    success = _graph.addExistingNode(_newNode);
                    if (!success)
                    {
                        Log = "Failed to redo transformation";
                    }
                }
            }
            else
            {
                Log = "Failed to undo existing transformation";
            }

            return success;
        }

        public override bool Undo()
        {
            bool success = false;

            Log = "";

            success = _graph.removeSubTreeFromGraph(_newNode);
            if (success)
            {
                success = _graph.addExistingNode(_oldNode);
                if (!success)
                {
                    Log = "Failed to revert to previous transformation";
                }
            }
            else
            {
                Log = "Failed to undo transformation";
            }
            return success;
        }

        public TransformationNode NewNode
        {
            get
            {
                return _newNode;
            }
        }
    }
}

/*
 * Undoable "Clean Geometry History" action that swaps the given geometry nodes' processing history
 * in the graph for primitives. The first Do loads those nodes' geometry from the project location
 * and performs the replacement, storing the removed nodes, the replacements and the operation
 * references it returns. Later Do calls redo from that stored state, and Undo puts it back. After
 * a successful Do or Undo, each affected node's visibility override is reset to whether it is a
 * model leaf.
 */
using LORRAVIA.IO;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class NonExternalGraphSimplificationAction : UndoableAction
    {
        public const string FAILURE_MESSAGE = "The project is in an unexpected state. Please close and re-open the project.";

        private readonly string _projectLocation;
        private readonly CAD3DGraph _graph;
        private readonly List<GeometryNode> _toRemove;
        private IEnumerable<CAD3DNode> _removedNodes;
        private Dictionary<GeometryNode, GeometryNode> _replacements;
        private Dictionary<OperationNode, HashSet<(int idx, GeometryNode removed, GeometryNode replacement)>> _referencesToRemovable;

        public NonExternalGraphSimplificationAction(List<GeometryNode> toRemove, CAD3DGraph graph, string projectLocation) : base("Clean Geometry History")
        {
            _projectLocation = projectLocation;
            _graph = graph;
            _toRemove = toRemove;
            _removedNodes = null;
            _replacements = null;
            _referencesToRemovable = null;
            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
        }

        public override bool Do()
        {
            bool success = false;
            // A null _removedNodes marks the first run; the replacement call fills it through its
            // out parameter, and that path always reports success.
            if (_removedNodes == null)
            {
                NodeGeometryDynamicLoadingFreeing.read(_projectLocation, _toRemove, true);
                _referencesToRemovable = _graph.replaceGeometryHistoryWithPrimitives(_toRemove, out _removedNodes, out _replacements);
                success = true;
            }
            else
            {
                success = _graph.redoReplaceGeometryHistoryWithPrimitives(_removedNodes, _replacements, _referencesToRemovable);
            }
            if (success)
            {
                // Replacement values can be null and are skipped.
                foreach (var gn in _replacements.Values)
                {
                    if (gn != null)
                    {
                        gn.IsVisibleOverride = _graph.IsModelLeaf(gn);
                    }
                }
            }
            else
            {
                Log = FAILURE_MESSAGE;
            }
            return success;
        }

        public override bool Undo()
        {
            // Depends on the state stored by the first Do, so Undo before any Do has nothing to
            // restore.
            var success = _graph.undoReplaceGeometryHistoryWithPrimitives(_removedNodes, _replacements, _referencesToRemovable);
            if (success)
            {
                foreach (var n in _removedNodes)
                {
                    GeometryNode gn = n as GeometryNode;
                    if(gn != null)
                    {
                        gn.IsVisibleOverride = _graph.IsModelLeaf(gn);
                    }
                }
            }
            else
            {
                Log = FAILURE_MESSAGE;
            }
            return success;
        }

    }
}

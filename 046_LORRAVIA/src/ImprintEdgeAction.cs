/*
 * Imprints a polyline as edges onto a volume as an undoable action. The first Do asks the graph
 * for an ImprintEdgeNode and hides the volume. For an external piece it also queues, in
 * PostActions, a delete action for the volume's property applicator children. Later Do calls
 * re-add the cached node, and Undo removes the node's subtree and shows the volume again.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Action to imprint edge on volume
    /// </summary>
    public class ImprintEdgeAction : UndoableAction
    {
        CAD3DGraph _graph;
        GeometryNode _volume;
        ImprintPolyline _polyline;
        ImprintEdgeNode _newNode;

        /// <summary>
        /// Constructor for <see cref="ImprintEdgeAction"/> 
        /// </summary>
        /// <param name="graph"><see cref="CAD3DGraph"/></param>
        /// <param name="volume">The volume imprint edge onto</param>
        /// <param name="polyline">Polyline imprint</param>
        public ImprintEdgeAction(CAD3DGraph graph, GeometryNode volume, ImprintPolyline polyline) : base("Edges imprinted on " + volume.Name)
        {
            _graph = graph;
            _volume = volume;
            _polyline = polyline;
            _newNode = null;
            // All three Affects flags follow whether the volume is an external piece.
            Affects.Add("External", CAD3DGraph.GetIsExternalPiece(volume));
            Affects.Add("Mesh", CAD3DGraph.GetIsExternalPiece(volume));
            Affects.Add("Results", CAD3DGraph.GetIsExternalPiece(volume));
        }

        /// <inheritdoc/>
        public override bool Do()
        {
            bool isValid = false;
            Log = "";
            if (_newNode == null)
            {
                _newNode = _graph.addEdgeImprinted(_volume, _polyline);
                if (_newNode == null)
                {
                    Log = "Failed to imprint edge " + _volume.Name;
                }
                else
                {
                    isValid = true;

                    // Collects the nodes to delete; it stays empty unless the volume is external.
                    HashSet<CAD3DNode> toCheck = new HashSet<CAD3DNode>();
                    // For an external volume, applicators are queued only when some other child
                    // exists: children [PA1, PA2, mesh] give {PA1, PA2}, while [PA1] alone gives
                    // an empty set.
                    if (CAD3DGraph.GetIsExternalPiece(_volume))
                    {
                        //PropertyApplicatorNode must be a partition of GeometryNode.

                        if (_volume.Children.Any(c => !(c is PropertyApplicatorNode)))
                        {
                            foreach (CAD3DNode pa in _volume.Children.Where(c => c is PropertyApplicatorNode))
                            {
                                toCheck.Add(pa);
                            }
                        }

                    }
                    // The delete action is built even for an empty set, and it is added only on
                    // the first successful Do, not on redo.
                    UndoableAction del = _graph.DeleteMultipleNodesAction(toCheck.ToList());
                    PostActions.Add(del);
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
                // The source volume is hidden on every successful Do, whether first run or redo.
                _volume.IsVisibleOverride = false;
            }
            return isValid;
        }

        /// <inheritdoc/>
        public override bool Undo()
        {
            Log = "";
            bool isValid = _graph.removeSubTreeFromGraph(_newNode);
            if (!isValid)
            {
                Log = "Failed to remove " + _newNode.Name;
            }
            // The volume is shown again even when removal fails.
            _volume.IsVisibleOverride = true;

            return isValid;
        }

        public ImprintEdgeNode Operation
        {
            get => _newNode;
        }
    }
}

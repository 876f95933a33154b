/*
 * Undoable action that imprints a list of points as vertices onto a geometry node by adding an
 * ImprintVertexNode to the graph. The first Do builds the node and, for external pieces, queues a
 * post-action that deletes property applicators; redo re-adds the stored node. Success hides the
 * source, and Undo removes the node and shows the source again.
 */
using System.Collections.Generic;
using Deswik.Duf;
using System.Linq;

namespace LORRAVIA 
{
    public class ImprintVertexAction : UndoableAction
    {
        private CAD3DGraph _graph;
        private GeometryNode _src;

        private IList<devDept.Geometry.Point3D> _pts;

        private ImprintVertexNode _newNode;

        public ImprintVertexAction(CAD3DGraph graph, GeometryNode src, IList<devDept.Geometry.Point3D> pts)
            : base((src != null ? "Vertex Imprinted on " + src.Name : "error"))
        {
            _graph = graph;
            _src = src;
            _pts = pts;

            _newNode = null;

            // All three affects flags take the same value: true only when the source is an
            // external piece.
            Affects.Add("External", CAD3DGraph.GetIsExternalPiece(src));
            Affects.Add("Mesh", CAD3DGraph.GetIsExternalPiece(src));
            Affects.Add("Results", CAD3DGraph.GetIsExternalPiece(src));
        }

        public override bool Do()
        {
            
            bool success = false;

            Log = ""; 
            if (_newNode == null)
            {
                _newNode = _graph.addVertexImprinted(_src, _pts, false);
                if (_newNode == null)
                {
                    Log = "Failed to imprint vertex " + _src.Name;
                }
                else
                {
                    success = true;
                    var nodesToDelete = new HashSet<CAD3DNode>();
                    if (CAD3DGraph.GetIsExternalPiece(_src))
                    {
                        
                        // Property applicators on an external source are removed only if the
                        // source also has a child of some other kind; otherwise the set stays
                        // empty.
                        if (_src.Children.Any(c => !(c is PropertyApplicatorNode)))
                        {
                            foreach (var property in _src.Children.Where(c => c is PropertyApplicatorNode))
                            {
                                nodesToDelete.Add(property);
                            }
                        }
                    }
                    // The delete action is queued in PostActions even when the set is empty, and
                    // only on the first run.
                    var deleteAction = _graph.DeleteMultipleNodesAction(nodesToDelete.ToList());
                    PostActions.Add(deleteAction);
                }
            }
            else
            {
                success = _graph.addExistingNode(_newNode);
                if (!success)
                {
                    Log = "Failed to add " + _newNode.Name;
                }
            }

            if (success)
            {
                _src.IsVisibleOverride = false;
            }

            return success;           
        }

        public override bool Undo()
        {
            Log = ""; 
            bool success = _graph.removeSubTreeFromGraph(_newNode);
            if (!success)
            {
                Log = "Failed to remove " + _newNode.Name;
            }

            // The source is unhidden whether or not removal succeeded.
            _src.IsVisibleOverride = true;

            return success;
        }

        public ImprintVertexNode Operation
        {
            get { return _newNode; }
        }
    }
}

/*
 * Undoable command that builds one component-creation operation node per selected geometry node
 * and keeps those nodes so redo re-inserts them. It takes the same two point/vector/count/spacing
 * sets and twoD flag as the copy action, but passes them to addCreateComponents. On the first Do,
 * one failing node stops the loop and removes every operation node built so far. On redo, nodes
 * are re-added with addExistingNode, and one failure removes all of them. Success hides each
 * operation's geometry parents. Undo removes the operations and, only if every removal worked,
 * shows those parents again.
 */
using devDept.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class CreateComponentsAction : UndoableAction
    {
        public CreateComponentsAction(CAD3DGraph graph, IList<GeometryNode> sel, Point3D firstPoint, Point3D secondPoint, Vector3D firstVector, Vector3D secondVector, int firstCopies, int secondCopies, double firstSpacing, double secondSpacing, bool twoD)
            : base("Copy " + sel.Count.ToString() + " Entities") {
            _graph = graph;
            _sel = sel;
            _firstPoint = firstPoint;
            _secondPoint = secondPoint;
            _firstVector = firstVector;
            _secondVector = secondVector;
            _firstCopies = firstCopies;
            _secondCopies = secondCopies;
            _firstSpacing = firstSpacing;
            _secondSpacing = secondSpacing;
            _twoD = twoD;
            graph.SetAffectsFlagsForCommonActions(this, sel);
        }

        public override bool Do() {
            bool retVal = false;
            Log = "";
            // _newNodes stays null until the first Do. Its presence is what separates first
            // execution from redo.
            if (_newNodes == null) {
                _newNodes = new List<CreateComponentsOperationNode>(_sel.Count);
                retVal = true;
                foreach (GeometryNode geom in _sel) {
                    // A null result marks failure for this source. The nodes already created for
                    // earlier sources are then removed so no partial result stays in the graph.
                    CreateComponentsOperationNode cn = _graph.addCreateComponents(geom, _graph, _twoD, _firstPoint, _secondPoint, _firstVector, _secondVector, _firstCopies, _secondCopies, _firstSpacing, _secondSpacing);
                    if (cn == null) {
                        retVal = false;
                        Log = "Failed to copy " + geom.Name;
                        foreach (var c in _newNodes) //If any of the copies fails, undo all copies
                            _graph.removeSubTreeFromGraph(c);
                        break;
                    }
                    _newNodes.Add(cn);
                }
            } else {
                // Redo reuses the node objects from the first run. Parameters are not re-read, so
                // the redone result matches the original.
                retVal = true;
                foreach (var copy in _newNodes) {
                    if (!_graph.addExistingNode(copy)) {
                        retVal = false;
                        Log = "Failed to copy " + copy.Name;
                        foreach (var c in _newNodes) {
                            _graph.removeSubTreeFromGraph(c);
                        }
                        break;
                    }
                }
            }

            // Only GeometryNode parents are hidden. Other parent kinds are filtered out by the
            // type test.
            if (retVal) {
                foreach (var newNode in _newNodes) {
                    if (newNode.Parents != null) {
                        foreach (var parent in newNode.Parents.Where(node => node is GeometryNode)
                                            .Select(node => node as GeometryNode)) {
                            parent.IsVisibleOverride = false;
                        }
                    }
                }
            }

            return retVal;
        }

        public override bool Undo() {
            bool retVal = true;
            Log = "";
            List<GeometryNode> parents = new List<GeometryNode>();
            // Parents are collected before each removal. With three nodes where the third fails,
            // nodes 0 and 1 are re-added and the parents stay hidden.
            for (int i = 0; i < _newNodes.Count; i++) {
                if (_newNodes[i].Parents != null) {
                    parents.AddRange(_newNodes[i].Parents.Where(node => node is GeometryNode)
                            .Select(node => node as GeometryNode));
                }
                if (!_graph.removeSubTreeFromGraph(_newNodes[i])) {
                    retVal = false;
                    Log = "Failed to remove " + _newNodes[i].Name;
                    //undo the undoing
                    for (int j = 0; j < i; j++)
                        _graph.addExistingNode(_newNodes[j]);
                    break;
                }
            }

            if (retVal) {
                foreach (var parent in parents) {
                    parent.IsVisibleOverride = true;
                }
            }

            return retVal;
        }

        #region Fields
        private CAD3DGraph _graph;
        private IList<GeometryNode> _sel;
        private Point3D _firstPoint;
        private Point3D _secondPoint;
        private Vector3D _firstVector;
        private Vector3D _secondVector;
        private int _firstCopies;
        private int _secondCopies;
        private double _firstSpacing;
        private double _secondSpacing;
        private bool _twoD;
        /// <summary>
        /// Holds one operation node per source in selection order. It is filled only on a fully
        /// successful first Do.
        /// </summary>
        private List<CreateComponentsOperationNode> _newNodes;
        #endregion Fields
    }
}

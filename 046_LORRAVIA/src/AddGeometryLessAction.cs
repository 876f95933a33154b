/*
 * Adds a node without geometry to a CAD3DGraph as an undoable step. The first Do creates the node,
 * a Do after Undo puts that same node back, and Undo removes its subtree.
 */
namespace LORRAVIA
{
    public class AddGeometryLessAction : UndoableAction{
        protected CAD3DGraph _graph;
        public AddGeometryLessAction(
            CAD3DGraph  g,
            string name) : base(name)
        {
            _graph = g;
            // Marks this action as not affecting the mesh or the results.
            Affects["Mesh"] = false;
            Affects["Results"] = false;
        }
        public override bool Do(){
            if (null == _graph)
                return false;
            if (null == NewNode)
                NewNode = _graph.addGeometryLess(Name);
            else
                return _graph.addExistingNode(NewNode);
            return NewNode != null;
        }
        public override bool Undo(){
            return _graph != null && _graph.removeSubTreeFromGraph(NewNode, null);
        }
        public GeometryLessNode NewNode{ get; private set; }
    }
}

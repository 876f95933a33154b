/*
 * Makes adding a study region node to a CAD3D graph an undoable action. Do inserts the node with
 * addExistingNode, and Undo removes it together with its subtree. If either graph call fails, the
 * method writes a message naming the node to Log and returns false.
 */
namespace RS3
{
    public class AddStudyRegionNodeAction<T> : LORRAVIA.UndoableAction where T : LORRAVIA.GeometryNode
    {
        private LORRAVIA.CAD3DGraph _Graph;
        private T _Node;

        public AddStudyRegionNodeAction(LORRAVIA.CAD3DGraph graph, T node) : base("Add " + node.Name)
        {
            _Graph = graph;
            _Node = node;
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public override bool Do() 
        {
            // Log is cleared first so that a message from an earlier failed attempt does not stay
            // after a success.
            base.Log = "";
            if (_Node == null)
                _Graph.addNode(_Node);
            else
            {
                if (!_Graph.addExistingNode(_Node))
                {
                    base.Log = "Failed to add " + _Node.Name;
                    return false;
                }
            }
            return true;
        }

        public override bool Undo()
        {
            if (_Node == null)
                return false;
            base.Log = "";
            if (!_Graph.removeSubTreeFromGraph(_Node))
            {
                base.Log = "Failed to remove " + _Node.Name;
                return false;
            }
            return true;
        }

    }
}

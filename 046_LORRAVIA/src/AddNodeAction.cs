/*
 * Adds one prepared geometry node to the graph as an undoable step. Do inserts it and always
 * returns true, and Undo removes its subtree and returns the graph's result.
 */
using LORRAVIA;

namespace LORRAVIA
{
   public class AddNodeAction : UndoableAction
   {
      private readonly CAD3DGraph _graph;
      private readonly GeometryNode _nodeToAdd;

      public AddNodeAction(string actionName, CAD3DGraph graph, GeometryNode nodeToAdd) : base(actionName)
      {
         _graph = graph;
         _nodeToAdd = nodeToAdd;

       Affects.Add("Results", false);
      }
      
      public override bool Do()
      {
         _graph.addNode(_nodeToAdd);
         return true;
      }

      public override bool Undo()
      {
         return _graph.removeSubTreeFromGraph(_nodeToAdd);
      }
   }
}

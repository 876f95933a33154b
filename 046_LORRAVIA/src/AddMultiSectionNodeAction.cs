/*
 * Builds a multi-section node, its operation node and the section nodes that operation produces,
 * all in the constructor, and adds them to the graph on each Do. The operation is performed at
 * construction time, so Do only inserts nodes that are already computed and never runs the
 * operation again. Undo removes the subtree under the multi-section node. The operation node comes
 * from the virtual InstantiateOperationNode, so a subclass can supply a different operation.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class AddMultiSectionNodeAction : UndoableAction
    {
        #region member variables
        protected CAD3DGraph _graph;
       private GeometryNode _multiSectionNode;
       private OperationNode _operationNode;

       /// <summary>
       /// Section nodes produced by the operation. This is null when perform failed, and then Do
       /// adds no section nodes.
       /// </summary>
       private IList<CAD3DNode> _lstChildrenSections;
           
       private MultiSectionData _multiSectionData;
       private IList<SingleSectionData> _lstChildrenSectionData;
        #endregion
        #region constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public AddMultiSectionNodeAction(CAD3DGraph graph, MultiSectionData multiSectionData, IList<SingleSectionData> children)
           : base("Add Multi Section Node")
        {
            _graph = graph;
           _multiSectionData = multiSectionData;
           _lstChildrenSectionData = children;

           CreateMultiSectionNodeAndChildren(multiSectionData, children, out _multiSectionNode, out _operationNode,
              out _lstChildrenSections);

           Affects.Add("Mesh", false);
           Affects.Add("Results", false);
        }
        #endregion

        #region methods

        public override bool Do()
        {
           // Nodes are added in the order parent, operation, children. Undo acts only on the
           // parent, through removeSubTreeFromGraph.
           if (_multiSectionNode != null)
            {
               _graph.addNode(_multiSectionNode);
            }

            if (_operationNode != null)
            {
               _graph.addNode(_operationNode);
            }

            if (_lstChildrenSections != null)
            {
               _graph.addNodes(_lstChildrenSections);
            }
            return true;
        }

        public override bool Undo()
        {
          _graph.removeSubTreeFromGraph(_multiSectionNode);
          return true;
        }

      /// <summary>
      /// Creates  a multi section node and its children
      /// </summary>
      private void CreateMultiSectionNodeAndChildren(MultiSectionData multiSectionData,
         IList<SingleSectionData> lstChildrenData,
         out GeometryNode multiSectionNode, out OperationNode operationNode,
         out IList<CAD3DNode> lstChildrenSections)
      {
         // Each construction gets a fresh GUID as the node id, so two actions built from the same
         // data yield distinct nodes.
         multiSectionNode = new MultiSectionNode(System.Guid.NewGuid().ToString(), multiSectionData.Name,
              multiSectionData, _graph);
          ((MultiSectionNode)multiSectionNode).Role = CAD3DGraph.SECTION_ROLE;

         operationNode = InstantiateOperationNode(multiSectionNode, lstChildrenData);
         // The operation is attached before perform is called. If perform fails, it is detached
         // again so the parent no longer holds it, but it is still returned through operationNode.
         multiSectionNode.attachOperation(operationNode);
         bool rv = operationNode.perform();
         if (rv == true)
         {
            // ToList copies the children at this point, so later changes to operationNode.Children
            // do not reach the stored list.
            lstChildrenSections = operationNode.Children.ToList();
         }
         else
         {
            lstChildrenSections = null;
            multiSectionNode.detachOperation(operationNode);
         }
      }

        /// <summary>
        /// Virtual hook for subclasses. The base version gives the operation a new GUID as its id
        /// and the name "&lt;multi-section&gt;".
        /// </summary>
        protected virtual MultiSectionOperationNode InstantiateOperationNode(GeometryNode parent, IList<SingleSectionData> children)
        {
            return new MultiSectionOperationNode(System.Guid.NewGuid().ToString(), "<multi-section>",
                parent, children, _graph);
        }

       #endregion
    }
}

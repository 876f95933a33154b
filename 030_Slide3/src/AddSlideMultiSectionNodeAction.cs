/*
 * Slide-specific variant of the multi-section add action: it passes the graph, section data and
 * children to the base action and overrides only which operation node is created.
 */
using System.Collections.Generic;
using LORRAVIA;

namespace Slide3
{
    public class AddSlideMultiSectionNodeAction : AddMultiSectionNodeAction
    {
        public AddSlideMultiSectionNodeAction(CAD3DGraph graph, MultiSectionData multiSectionData, IList<SingleSectionData> children) :
            base(graph, multiSectionData, children)
        {}

        protected override MultiSectionOperationNode InstantiateOperationNode(GeometryNode parent, IList<SingleSectionData> children)
        {
            // Each node gets a fresh GUID string as its id and the fixed name shown.
            return new SlideMultiSectionOperationNode(System.Guid.NewGuid().ToString(), "<multi-section>", parent, children, _graph);
        }
    }
}


/*
 * View model for a distributed load node; it adds only a typed accessor for the node and the
 * factory override that builds a DistributedLoadEntity from it.
 */
namespace LORRAVIA
{
    public class DistributedLoadNodeViewModel : BoundaryApplicationNodeViewModel
    {
        protected DistributedLoadNode _distributedLoadNode => (DistributedLoadNode)Node;

        public DistributedLoadNodeViewModel(DistributedLoadNode node, CAD2DViewContext context)
            : base(node, context)
        { }

        protected override BoundaryApplicationEntity constructApplicationEntity()
        {
            return new DistributedLoadEntity(_distributedLoadNode, CAD2DViewContext);
        }
    }
}

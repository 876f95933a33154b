
/*
 * View model for an induced load node, adding only a typed node accessor and the override that
 * builds the InducedLoadEntity drawn for it.
 */
namespace LORRAVIA
{
    public class InducedLoadNodeViewModel : BoundaryApplicationNodeViewModel
    {
        protected InducedLoadNode _inducedLoadNode => (InducedLoadNode)Node;

        public InducedLoadNodeViewModel(InducedLoadNode node, CAD2DViewContext context)
            : base(node, context)
        { }

        protected override BoundaryApplicationEntity constructApplicationEntity()
        {
            return new InducedLoadEntity(_inducedLoadNode, CAD2DViewContext);
        }
    }
}

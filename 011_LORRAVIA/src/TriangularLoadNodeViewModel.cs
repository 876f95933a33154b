
/*
 * View model for a triangular load node; besides a typed accessor for the node, it only overrides
 * the factory that builds the TriangularLoadEntity drawn for it.
 */
namespace LORRAVIA
{
    public class TriangularLoadNodeViewModel : BoundaryApplicationNodeViewModel
    {
        protected TriangularLoadNode _triangularLoadNode => (TriangularLoadNode)Node;

        public TriangularLoadNodeViewModel(TriangularLoadNode node, CAD2DViewContext context)
            : base(node, context)
        { }

        protected override BoundaryApplicationEntity constructApplicationEntity()
        {
            return new TriangularLoadEntity(_triangularLoadNode, CAD2DViewContext);
        }
    }
}

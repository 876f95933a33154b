
/*
 * View model for a line load node: a typed accessor for the node plus the override that builds its
 * LineLoadEntity from the node and view context.
 */
namespace LORRAVIA
{
    public class LineLoadNodeViewModel : BoundaryApplicationNodeViewModel
    {
        protected LineLoadNode _lineLoadNode => (LineLoadNode)Node;

        public LineLoadNodeViewModel(LineLoadNode node, CAD2DViewContext context) 
            : base(node, context)
        { }

        protected override BoundaryApplicationEntity constructApplicationEntity()
        {
            return new LineLoadEntity(_lineLoadNode, CAD2DViewContext);
        }
    }
}

/*
 * Adds nothing to Polyline2DNode; its type marks the preview nodes that CreateNodeToPreview makes.
 */
namespace LORRAVIA
{
    public class TempPolyline2DNode : Polyline2DNode
    {
        protected TempPolyline2DNode() : base() { }
        public TempPolyline2DNode(Polyline2D polyline, string name, IStagedProject stagedProject) : base(polyline, name, stagedProject){}
    }
}

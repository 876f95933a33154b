/*
 * Defines the external boundary as a polyline node type, along with its view and its drawable
 * entity. The view keys its display settings to ExternalNode and applies themed colours. It then
 * adds one ExternalEntity over the node's polyline.
 */
using LORRAVIA;

namespace LORRAVIA
{
	public class ExternalNode : Polyline2DNode
	{
        protected ExternalNode()
            : base()
        { }

        public ExternalNode(Polyline2D poly, string name, IStagedProject stagedProject)
            : base(poly, name, stagedProject)
        { }
    }

    public class ExternalNodeView : Polyline2DNodeView
    {
        public ExternalNodeView(ExternalNode node, CAD2DViewContext context)
            : base(node, context)
        {
            // Must be set before ConstructEntity, which passes entDisplaySettings to the new
            // entity.
            entDisplaySettings = new PolyDisplaySettings(typeof(ExternalNode));
            context.DisplaySettings.set_themed_colors(entDisplaySettings);
            ConstructEntity();
        }

        protected override void ConstructEntity()
        {
            ViewedEntities.Add(new ExternalEntity(PolylineNode.Polyline, PolylineNode, CAD2DViewContext, entDisplaySettings));
            // A change notification is forced explicitly after the add.
            ViewedEntities.ForceNotification();
        }
    }

    public class ExternalEntity : LORRAVIA2DPolylineEntity
    {
        public ExternalEntity(Polyline2D polyline, Polyline2DNode node, CAD2DViewContext context, EntityDisplaySettings entDisplaySettings) : base(polyline, node, context, entDisplaySettings)
        {
        }
    }
}

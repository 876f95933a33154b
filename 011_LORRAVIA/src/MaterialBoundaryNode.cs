/*
 * Defines the material boundary as a polyline node type, along with its view and its drawable
 * entity. The view builds display settings keyed by the node type and applies themed colours. It
 * then creates one entity over the node's polyline.
 */
using LORRAVIA;
using System.Windows;

namespace LORRAVIA
{
	public class MaterialBoundaryNode : Polyline2DNode
	{
        protected MaterialBoundaryNode()
            : base()
        { }

        public MaterialBoundaryNode(Polyline2D poly, string name, IStagedProject stagedProject)
            : base(poly, name, stagedProject)
        { }
    }

    public class MaterialBoundaryNodeView : Polyline2DNodeView
    {
        public MaterialBoundaryNodeView(MaterialBoundaryNode node, CAD2DViewContext context)
            : base(node, context)
        {
            // Created ahead of ConstructEntity, since the entity is built with these settings.
            entDisplaySettings = new PolyDisplaySettings(typeof(MaterialBoundaryNode));
            context.DisplaySettings.set_themed_colors(entDisplaySettings);
            ConstructEntity();
        }

        protected override void ConstructEntity()
        {
            ViewedEntities.Add(new MaterialBoundaryEntity(PolylineNode.Polyline, PolylineNode, CAD2DViewContext, entDisplaySettings));
            // Listeners on ViewedEntities are notified explicitly once the entity has been added.
            ViewedEntities.ForceNotification();
        }
    }

    public class MaterialBoundaryEntity : LORRAVIA2DPolylineEntity
    {
        public MaterialBoundaryEntity(Polyline2D polyline, Polyline2DNode node, CAD2DViewContext context, EntityDisplaySettings entDisplaySettings) : base(polyline, node, context, entDisplaySettings)
        {
        }
    }
}

/*
 * Defines the excavation boundary as a polyline node type, along with its view and its drawable
 * entity. The view creates display settings keyed by the node type and applies themed colours to
 * them. It then adds one entity over the node's polyline to its viewed entities.
 */
using LORRAVIA;

namespace LORRAVIA
{
	public class ExcavationBoundaryNode : Polyline2DNode
	{
        protected ExcavationBoundaryNode()
            : base()
        { }

        public ExcavationBoundaryNode(Polyline2D poly, string name, IStagedProject stagedProject)
            : base(poly, name, stagedProject)
        { }
    }

    public class ExcavationBoundaryNodeView : Polyline2DNodeView
    {
        public ExcavationBoundaryNodeView(ExcavationBoundaryNode node, CAD2DViewContext context)
            : base(node, context)
        {
            // The settings must exist before ConstructEntity runs, because the entity is built
            // with entDisplaySettings.
            entDisplaySettings = new PolyDisplaySettings(typeof(ExcavationBoundaryNode));
            context.DisplaySettings.set_themed_colors(entDisplaySettings);
            ConstructEntity();
        }

        protected override void ConstructEntity()
        {
            ViewedEntities.Add(new ExcavationBoundaryEntity(PolylineNode.Polyline, PolylineNode, CAD2DViewContext, entDisplaySettings));
            // The collection is told of the change explicitly after the add.
            ViewedEntities.ForceNotification();
        }
    }

    public class ExcavationBoundaryEntity : LORRAVIA2DPolylineEntity
    {
        public ExcavationBoundaryEntity(Polyline2D polyline, Polyline2DNode node, CAD2DViewContext context, EntityDisplaySettings entDisplaySettings) : base(polyline, node, context, entDisplaySettings)
        {
        }
    }
}

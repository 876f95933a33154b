/*
 * Node view that shows a polyline node as a TempPolylineEntity. The entity is built from the
 * node's polyline, the node and the CAD view context, and the view uses new PolyDisplaySettings.
 */
using System.Windows;
using System.Windows.Media.Media3D;

namespace LORRAVIA
{
    public class TempPolyline2DNodeView : Polyline2DNodeView
    {
        public TempPolyline2DNodeView(Polyline2DNode polylineNode, CAD2DViewContext viewContext) : base(polylineNode, viewContext)
        {
            this.entDisplaySettings = new PolyDisplaySettings(null);
        }

        protected override void ConstructEntity()
        {
            this.ViewedEntities.Add(new TempPolylineEntity(this.PolylineNode.Polyline, this.PolylineNode, this.CAD2DViewContext));
            this.ViewedEntities.ForceNotification();
        }
    }
}

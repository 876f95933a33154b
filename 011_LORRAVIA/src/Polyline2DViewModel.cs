/*
 * View model that wraps a Polyline2D in one viewed entity and raises ViewedGeometryChanged when
 * the polyline's geometry changes or when a selection change is announced.
 */
using LORRAVIA;
using System.Windows;

namespace LORRAVIA
{
    public class Polyline2DViewModel : LORRAVIA2DViewModel
    {
        public Polyline2D Polyline { get; private set; }

        public Polyline2DViewModel(Polyline2D polyline, CAD2DViewContext context = null, EntityDisplaySettings ds = null): base(context)
        {
            this.Polyline = polyline;
            this.Polyline.GeometryChanged += OnPolylineGeometryChanged;
                // Set before ConstructEntity, because the entity is built with these settings;
                // null is passed on as it is.
                this.entDisplaySettings = ds;
            this.ConstructEntity();
        }

        protected override void disconnectListeners()
        {
            base.disconnectListeners();
            // Removes the handler added in the constructor, so the polyline no longer calls back
            // into this view model.
            this.Polyline.GeometryChanged -= OnPolylineGeometryChanged;
        }

        public void NotifySelectionChanged()
        {
            this.ViewedGeometryChanged?.Invoke(this);
        }

        private void OnPolylineGeometryChanged(object sender)
        {
            this.ViewedGeometryChanged?.Invoke(this);
        }

        protected virtual void ConstructEntity()
        {
            this.ViewedEntities.Add(new LORRAVIA2DPolylineEntity(this.Polyline, this.ViewContext, this.entDisplaySettings));
            this.ViewedEntities.ForceNotification();
        }
    }
}

/*
 * Displays a slope limit non-projection surface node as a stipple-patterned mesh. The constructor
 * subscribes to extended property changes from both the node and its view options, seeds the
 * options from the node's pattern and line weight, and then builds the mesh. Each rebuild goes
 * through createCustomArea. It converts the node's entity to a mesh, picks the pattern from the
 * first applied SlopeLimitData, and installs the result as the viewed geometry. updateNode writes
 * the options back onto the node.
 */
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry; //Point3D is shared by both libraries, so will be taken from here. 
using System.Drawing;
using System.Linq;

namespace LORRAVIA
{
    public class SlopeLimitNonProjectionSurfaceNodeView : SlopeLimitGeneralNodeView
    {
        public SlopeLimitNonProjectionSurfaceNodeView( GeometryNode selected_geometry, CADProjectViewContext cadContext, ILabelFactory labelFactory )
            : base( selected_geometry, cadContext, labelFactory )
        {
            Node = selected_geometry;
            Node.PropertyChangedExtended += update_view_on_property_changed;

            // SLAViewOptions must be assigned before createCustomArea runs, because that method
            // returns early while it is null.
            SLAViewOptions = new SlopeLimitAreaViewOptions(
                cadContext
                , selected_geometry
                , slopeLimitNPSurfaceNode.Pattern
                , slopeLimitNPSurfaceNode.LineWeight
            );
            SLAViewOptions.PropertyChangedExtended += update_view_on_property_changed;
            createCustomArea();
            ConfigureTransparencyByRole();
        }

        SlopeLimitNonProjectionSurfaceNode slopeLimitNPSurfaceNode => Node as SlopeLimitNonProjectionSurfaceNode;

        protected override void updateNode()
        {
            slopeLimitNPSurfaceNode.Pattern = SLAViewOptions.Pattern;
            slopeLimitNPSurfaceNode.LineWeight = SLAViewOptions.LineWeight;
        }

        public override void detach()
        {
            base.detach();
            // Only the node subscription is removed here, because the base detach drops the stage
            // context and view option handlers.
            Node.PropertyChangedExtended -= update_view_on_property_changed;

        }

        protected override void createCustomArea()
        {
            if ( SLAViewOptions == null ) return;

            var mesh = Geometer.ConvertToMesh(slopeLimitNPSurfaceNode.Entity, default, false, true);

            // If conversion yields no mesh, the previously viewed geometry stays in place.
            if ( mesh == null )
                return;


            // Obtain the first slope limit data if it exists so that the pattern and values can be defaulted / set. 
            var slope_limit_data =
                slopeLimitNPSurfaceNode.AppliedProperties?.GetFirstOfType<SlopeLimitData>();

            // With no SlopeLimitData the pattern is left as it was; otherwise outside gives SOLID,
            // inside gives DASH and intersecting gives DASH_DOT.
            SetPattern( slope_limit_data );

            // The colour falls back to the mesh's own colour when no SlopeLimitData is applied.
            var stipple_entity = new StipplePatternEntity(
                mesh
                , SLAViewOptions.Pattern
                , SLAViewOptions.LineWeight
                , slope_limit_data?.Colour ?? mesh.Color.ToMediaColor()
            );
            newArea = stipple_entity;

            applyPropertyColour();

            geometry = stipple_entity;
            newArea = stipple_entity;
            setViewedGeometryEntity( newArea );

            // Just so it's easier to see in other views. 
            ViewedGeometry.Entity.Color = getTranslucentColor( ViewedGeometry.Entity.Color, -1, false );
        }
    }
}

using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry; //Point3D is shared by both libraries, so will be taken from here. 
using System.Drawing;
using System.Linq;

namespace LORRAVIA
{
    public class SlopeLimitAreaNodeView : SlopeLimitGeneralNodeView
    {

        public SlopeLimitAreaNodeView( GeometryNode selected_geometry, CADProjectViewContext cadContext, ILabelFactory labelFactory )
              : base( selected_geometry, cadContext, labelFactory )
        {
            // The cast yields null for any other node type, and the next line then throws.
            Node = selected_geometry as SlopeLimitAreaNode;
            Node.PropertyChangedExtended += update_view_on_property_changed;

            // Options start from the pattern and weight stored on the area node.
            SLAViewOptions = new SlopeLimitAreaViewOptions(
                cadContext
                , selected_geometry
                , slopeLimitAreaNode.Pattern
                , slopeLimitAreaNode.LineWeight
            );
            SLAViewOptions.PropertyChangedExtended += update_view_on_property_changed;
            createCustomArea();
            ConfigureTransparencyByRole();
        }

        // Need to reimplement detach in derriving classes otherwise the hooked up event listeners are not disconnected upon 'deletion'. 
        public override void detach()
        {
            base.detach();
            Node.PropertyChangedExtended -= update_view_on_property_changed;

        }

        SlopeLimitAreaNode slopeLimitAreaNode => Node as SlopeLimitAreaNode;

        protected override void updateNode()
        {
            slopeLimitAreaNode.Pattern = SLAViewOptions.Pattern;
            slopeLimitAreaNode.LineWeight = SLAViewOptions.LineWeight;
        }

        protected override void createCustomArea()
        {
            // Guards the call made before the options are assigned.
            if ( SLAViewOptions == null ) return;

            // Null is passed here where the other views pass default.
            var mesh = Geometer.ConvertToMesh(slopeLimitAreaNode.Entity, null, false, true);

            if ( mesh == null )
                return;


            // Obtain the first slope limit data if it exists so that the pattern and values can be defaulted / set. 
            var slope_limit_data =
                slopeLimitAreaNode.AppliedProperties?.GetFirstOfType<SlopeLimitData>();

            SetPattern( slope_limit_data );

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

using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry; //Point3D is shared by both libraries, so will be taken from here. 
using System.Drawing;
using System.Linq;

namespace LORRAVIA
{
    public class SlopeLimitEntityNodeView : SlopeLimitGeneralNodeView
    {

        public SlopeLimitEntityNodeView( GeometryNode selected_geometry, CADProjectViewContext cadContext, ILabelFactory labelFactory )
             : base( selected_geometry, cadContext, labelFactory )
        {
            Node = selected_geometry;
            Node.PropertyChangedExtended += update_view_on_property_changed;

            // Options start from the node's stored pattern and line weight.
            SLAViewOptions = new SlopeLimitAreaViewOptions(
                cadContext
                , selected_geometry
                , slopeLimitEntityNode.Pattern
                , slopeLimitEntityNode.LineWeight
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

        SlopeLimitEntityNode slopeLimitEntityNode => Node as SlopeLimitEntityNode;

        protected override void updateNode()
        {
            slopeLimitEntityNode.Pattern = SLAViewOptions.Pattern;
            slopeLimitEntityNode.LineWeight = SLAViewOptions.LineWeight;
        }

        protected override void createCustomArea()
        {
            // Guards the call made before the options exist.
            if ( SLAViewOptions == null ) return;

            var mesh = Geometer.ConvertToMesh(slopeLimitEntityNode.Entity, default, false, true);

            if ( mesh == null )
                return;


            // Obtain the first slope limit data if it exists so that the pattern and values can be defaulted / set. 
            var slope_limit_data =
                    slopeLimitEntityNode.AppliedProperties?.GetFirstOfType<SlopeLimitData>();

            // Limit type may override the stored pattern before the entity is built.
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

            // entities with line colours will not apply the fill colour
            ViewedGeometry.Entity.ColorMethod = colorMethodType.byEntity;
           
            // Just so it's easier to see in other views. 
            // run this after colour method was updated to byEntity
            ViewedGeometry.Entity.Color = getTranslucentColor( ViewedGeometry.Entity.Color, -1, false );
        }
    }
}

/*
 * Displays a slope limit Z-limit surface node as a stipple-patterned mesh built by extruding the
 * node's clean entity along Z. createCustomArea first flattens the entity to its top height. It
 * then passes a drop down to the property's min_z, together with its max_z, to ExtrudeAndCut. The
 * resulting mesh is patterned and coloured from the first applied SlopeLimitData. Event wiring,
 * and writing the pattern and line weight back through updateNode, follow the other slope limit
 * views.
 */
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry; //Point3D is shared by both libraries, so will be taken from here. 
using LORRAVIA.StageFactors;
using System.Drawing;
using System.Linq;

namespace LORRAVIA
{
    public class SlopeLimitZLimitSurfaceNodeView : SlopeLimitGeneralNodeView
    {
        public SlopeLimitZLimitSurfaceNodeView( GeometryNode selected_geometry, CADProjectViewContext cadContext, ILabelFactory labelFactory ) 
            : base( selected_geometry, cadContext, labelFactory )
        {
            Node = selected_geometry;
            Node.PropertyChangedExtended += update_view_on_property_changed;

            SLAViewOptions = new SlopeLimitAreaViewOptions(
                cadContext
                , selected_geometry
                , slopeLimitZSurfaceNode.Pattern
                , slopeLimitZSurfaceNode.LineWeight
            );
            SLAViewOptions.PropertyChangedExtended += update_view_on_property_changed;
            createCustomArea();
            ConfigureTransparencyByRole();
        }

        public override void detach()
        {
            base.detach();
            Node.PropertyChangedExtended -= update_view_on_property_changed;

        }

        SlopeLimitZLimitSurfaceNode slopeLimitZSurfaceNode => Node as SlopeLimitZLimitSurfaceNode;

        protected override void updateNode()
        {
            slopeLimitZSurfaceNode.Pattern = SLAViewOptions.Pattern;
            slopeLimitZSurfaceNode.LineWeight = SLAViewOptions.LineWeight;
        }

        protected override void createCustomArea()
        {
            if ( SLAViewOptions == null ) return;

            // The drop is measured from the entity's top before flattening; for example, min_z 10
            // with BoxMax.Z 25 gives -15 along AxisZ.
            var drop_amt = slopeLimitZSurfaceNode.current_property.min_z - slopeLimitZSurfaceNode.CleanEntity.BoxMax.Z;

            // Quick hack, to get extruded entity from mesh, we need to set it's Z value to be it's max z value. 
            var entity = slopeLimitZSurfaceNode.CleanEntity;

            // Setting every vertex to the top Z leaves a flat sheet at that height to be extruded.
            for ( int i = 0; i < entity.Vertices.Length; i++ )
                entity.Vertices[ i ].Z = slopeLimitZSurfaceNode.CleanEntity.BoxMax.Z;

            ExtrudeAndCutNode.ExtrudeAndCut(
                entity
                , Vector3D.AxisZ
                , drop_amt
                , slopeLimitZSurfaceNode.current_property.max_z
                , out Mesh mesh
                , out var _
                , false );

            // If extrusion produces no mesh, the previously viewed geometry is kept.
            if ( mesh == null )
            {
                return;
            }

            // Obtain the first slope limit data if it exists so that the pattern and values can be defaulted / set. 
            var first_slope_limit_data_if_exists = ( slopeLimitZSurfaceNode.AppliedProperties.GetFirstOfType<SlopeLimitData>() );

            SetPattern( first_slope_limit_data_if_exists );

            // The fill colour comes directly from the first SlopeLimitData, with no fallback to
            // the mesh colour.
            var stipple_entity = new StipplePatternEntity(
                mesh
                , SLAViewOptions.Pattern
                , SLAViewOptions.LineWeight
                , first_slope_limit_data_if_exists.Colour
            );
            newArea = stipple_entity;

            applyPropertyColour();

            geometry = stipple_entity;
            newArea = stipple_entity;
            setViewedGeometryEntity( newArea );
            // ColorMethod must be byEntity before the translucent colour below is applied, so that
            // the entity's own colour is the one drawn.
            ViewedGeometry.Entity.ColorMethod = colorMethodType.byEntity;

            // Just so it's easier to see in other views. 
            ViewedGeometry.Entity.Color = getTranslucentColor( ViewedGeometry.Entity.Color, -1, false );
        }
    }
}

using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry; //Point3D is shared by both libraries, so will be taken from here. 
using LORRAVIA.StageFactors;
using LORRAVIA.UserInterface;
using System.Drawing;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// This one to one view is not correct for Bezier curves and entities, so other solutions had to be made. 
    /// See SlopeLimitNonProjectionSurfaceNodeView, SlopeLimitZLimitSurfaceNode and SlopeLimitEntityNode adn the associated views as example. 
    /// </summary>
    public class SlopeLimitView : SlopeLimitGeneralNodeView
    {
        SlopeLimitGeometryNode _node; 

        /// <summary>
        /// The base constructor already set a viewed entity; it is replaced here by the surface
        /// built from the node.
        /// </summary>
        public SlopeLimitView( SlopeLimitGeometryNode node, CADProjectViewContext context, ILabelFactory labelFactory ) 
            : base( node, context, labelFactory )
        {
            _node = node;
            var clean_entity = SlopeLimitGeometryNode.construct_surface( node, false );
            setViewedGeometryEntity( clean_entity );

            node.PropertyChangedExtended += SlopeLimitNode_PropertyChangedExtended;
            // View options start from the pattern and weight stored on the node, so a new view
            // shows what was saved.
            SLAViewOptions = new SlopeLimitAreaViewOptions(context, _node, _node.Pattern, _node.LineWeight );
            SLAViewOptions.PropertyChangedExtended += update_view_on_property_changed;
            createCustomArea();
        }

        public override void detach()
        {
            base.detach();
            _node.PropertyChangedExtended -= SlopeLimitNode_PropertyChangedExtended;
        }

        /// <summary>
        /// Writes the options back so the node keeps the user's pattern and weight.
        /// </summary>
        protected override void updateNode()
        {
            _node.Pattern = SLAViewOptions.Pattern;
            _node.LineWeight = SLAViewOptions.LineWeight;
        }

        protected override void createCustomArea()
        {
            // Returns while still constructing, before SLAViewOptions has been assigned.
            if ( SLAViewOptions == null ) return;

            var mesh = Geometer.ConvertToMesh(_node.Entity, default, false, true);

            if ( mesh == null )
            {
                return;
            }

            // Every vertex is flattened to one height above the graph's bounding box. With
            // BoxMax.Z 50 the area sits at z 51, over all other geometry.
            var constant_z = _node.GeomGraph.BoxMax.Z+1;

            foreach ( var pt in mesh.Vertices ) pt.Z = constant_z;

            // Obtain the first slope limit data if it exists so that the pattern and values can be defaulted / set. 
            var first_slope_limit_data_if_exists = ( _node.AppliedProperties.GetFirstOfType<SlopeLimitData>() );

            SetPattern( first_slope_limit_data_if_exists );

            // The colour comes from the first SlopeLimitData, and its type decides the pattern
            // through SetPattern.
            var stipple_entity = new StipplePatternEntity(
                mesh
                , SLAViewOptions.Pattern
                , SLAViewOptions.LineWeight
                , first_slope_limit_data_if_exists?.Colour ?? mesh.Color.ToMediaColor()
            );
            newArea = stipple_entity;

            applyPropertyColour();

            geometry = stipple_entity;
            newArea = stipple_entity;
            setViewedGeometryEntity( newArea );

            // Just so it's easier to see in other views. 
            ViewedGeometry.Entity.Color = getTranslucentColor( ViewedGeometry.Entity.Color, -1, false );
        }

        /// <summary>
        /// Any change on the node rebuilds the whole area.
        /// </summary>
        protected void SlopeLimitNode_PropertyChangedExtended(
            object sender,
            PropertyChangedExtendedEventArgs args )
        {
            regen();
        }

        protected Entity SurfaceEntity => ViewedGeometry?.Entity;

        public void regen()
        {
            createCustomArea();
            updateViewedEntityVisibility();
        }
    }
}

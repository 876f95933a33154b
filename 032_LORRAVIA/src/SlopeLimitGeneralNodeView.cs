using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry; //Point3D is shared by both libraries, so will be taken from here. 
using LORRAVIA.StageFactors;
using System.ComponentModel;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Base view for slope-limit nodes. It draws each limit as a stippled, translucent mesh and
    /// rebuilds it when colour, line weight, pattern or applied properties change.
    /// </summary>
    public class SlopeLimitGeneralNodeView : GroupableNodeView
    {
        protected devDept.Eyeshot.Entities.Mesh geometry;

        /// <summary>
        /// The base shows a clone of the clean entity first, and derived constructors replace it
        /// with their own area. The clone keeps later vertex edits off the source geometry.
        /// </summary>
        public SlopeLimitGeneralNodeView( GeometryNode selected_geometry, CADProjectViewContext cadContext, ILabelFactory labelFactory ) 
            : base( selected_geometry, cadContext, cadContext, labelFactory ) 
        {
            // view geometry should be recreated if the original geometry is updated. 
            setViewedGeometryEntity( selected_geometry.CleanEntity?.Clone() as devDept.Eyeshot.Entities.Entity );
            createMaterialForGeometry();

            // Both handlers go on StageContext; detach must remove exactly these, or the view
            // stays alive after deletion.
            StageContext.PropertyChangedExtended += update_view_on_property_changed;
            StageContext.PropertyChangedExtended += ListenProjectViewContextChanged;
        }

        // Need to reimplement detach in derriving classes otherwise the hooked up event listeners are not disconnected upon 'deletion'. 
        public override void detach()
        {
            base.detach();
            StageContext.PropertyChangedExtended -= update_view_on_property_changed;
            StageContext.PropertyChangedExtended -= ListenProjectViewContextChanged;
            // SLAViewOptions is only set by derived constructors, so it can still be null when
            // detach runs.
            if ( SLAViewOptions != null )
            {
                SLAViewOptions.PropertyChangedExtended -= update_view_on_property_changed; 
            }
        }

        protected void ListenProjectViewContextChanged(
            object sender,
            PropertyChangedExtendedEventArgs e )
        {
            update_is_explicitly_visible( e );
        }

        public SlopeLimitAreaViewOptions SLAViewOptions { get; protected set; }

        protected void update_view_on_property_changed(
            object sender,
            PropertyChangedExtendedEventArgs e )
        {
            updateView( e );
        }

        /// <summary>
        /// Visible in every tab when ShowSlopeLimitsAllTabs is set, subject to explicit visibility.
        /// Otherwise always visible in a tab of the node's own role, and in another role only if
        /// the context allows that tab. A null CADContext hides it.
        /// </summary>
        public override bool IsVisibleInCurrentTab
        {
            get
            {
                if ( CADContext == null ) return false;

                var slopeLimitVisibilityInterface = CADContext as IHaveSlopeLimitVisibilityInfo;
                if ( slopeLimitVisibilityInterface != null && slopeLimitVisibilityInterface.ShowSlopeLimitsAllTabs ) 
                    return IsExplicitlyVisible;

                string current_role = CADContext.CADProject.GeomGraph.GeometryDisplayControl.RoleForCADInteraction;

                if ( !CAD3DGraph.RoleTypesAreTheSame( GeometryNode.Role, current_role ) )
                {
                    if ( slopeLimitVisibilityInterface == null ) return false;

                    return slopeLimitVisibilityInterface?.ShowSlopeLimitsInThisTab(current_role)??false;

                }
                return true;
            }
        }

        /// <summary>
        /// Only these four property names trigger a rebuild. The order matters: the area is rebuilt
        /// before transparency is set, and the node is synced before visibility is updated.
        /// </summary>
        protected void updateView( PropertyChangedEventArgs e )
        {
            switch ( e.PropertyName )
            {
                case "Colour":
                case "LineWeight":
                case "Pattern":
                case "AppliedProperties":

                    createCustomArea();
                    ConfigureTransparencyByRole();
                    updateNode();
                    updateViewedEntityVisibility();

                    break;
            }
        }
        // derriving classes need to indicate how 'model nodes/geometry' are 'grouped' and updated
        // e.g. SlopeLimitEntityNodeView and SlopeLimitGeometryNode are one to one
        // SlopeLimitZLimitSurfaceNodeView and SlopeLimitZLimitSurfaceNode are one to one
        // in contrast to SlopeLimitAreaNodeView and SlopeLimitAreaNode which are one to many. 
        protected virtual void updateNode()
        {
            // derriving classes update the geometry node associated with this view. 
        }

        protected virtual void createCustomArea()
        {
            // defer to the derriving class to decided how to 'construct' the geometry they have in ViewedGeometry
            // abstract, single entity creation. 
            // this is an abstract method that derrived classes need to implement to define how 'they' determine what geometry to view in this derriving view class. 
        }

        /// <summary>
        /// Limit type overrides the user's pattern: Outer is Solid, Inner Dashed, Both ThickThin3.
        /// A null sld or any other type keeps the current pattern.
        /// </summary>
        protected void SetPattern( SlopeLimitData sld )
        {
            // check for stippling for the updateView
            if ( sld != null )
            {
                switch ( sld.LimitType )
                {
                    case SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_OUTSIDE:
                        // Setting Pattern raises a change event when the value differs, which can
                        // call updateView again.
                        SLAViewOptions.Pattern = StipplePattern.SOLID;
                        break;
                    case SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INSIDE:
                        SLAViewOptions.Pattern = StipplePattern.DASH;
                        break;
                    case SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INTERSECTING:
                        SLAViewOptions.Pattern = StipplePattern.DASH_DOT;
                        break;
                }
            }
        }

        protected devDept.Eyeshot.Entities.Mesh newArea { get; set; }
    }
}

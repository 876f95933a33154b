/*
 * Displays a boundary condition applied to an edge as a view that owns a BCEdgeView entity and one
 * image label at each of that entity's glyph points. The constructor builds the entity through
 * getViewedGeometry, shares its options and glyph point list, and subscribes to the applied
 * property, the options, the project context, the geometry node and the graph; detach removes each
 * of those subscriptions. Labels are rebuilt in a fixed order: remove the old labels from the
 * viewport, build models from draw_pts, add them to the viewport, then recompute visibility.
 * Property, stage or view-mode changes only refresh the icon and visibility of the existing image
 * labels.
 */
using devDept.Geometry;
using CM2Util;
using devDept.Eyeshot.Translators;
using LORRAVIA.StageFactors;
using System.Collections.Generic;
using System;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Linq;
using System.Drawing;
using LORRAVIA.UserInterface;
using devDept.Eyeshot.Labels;
using System.Windows;
using System.ComponentModel;

namespace LORRAVIA
{
    public class ClosedEdgeView : BoundaryApplicationGeometryNodeView, IGenericViewOptionsProvider
    {
        protected BoundaryApplicationData property;
        protected CADProjectViewContext projectViewContext;
        protected List< Point3D > draw_pts;

        public ViewOptionsBase ViewOptionsAsBase
        {
            get
            {
                return ViewOptions;
            }
        }
        public ClosedEdgeViewOptions ViewOptions { get; set; }

        protected List< LabelModel > image_labels = new List< LabelModel >();
        protected List< LabelModel > labels       = new List< LabelModel >();

        public ClosedEdgeView( GeometryNode selected_geometry, CADProjectViewContext context, ILabelFactory labelFactory ): base( selected_geometry, context, context, labelFactory, null )
        {
            // This has to run first, because the next lines cast ViewedGeometry.Entity to IBCView
            // and read its options and glyph points.
            ForceNewViewedGeometry( getViewedGeometry( context, selected_geometry ) );

            var bc_view = ( IBCView )this.ViewedGeometry.Entity;
            ViewOptions = bc_view.view_options;
            this.ViewedGeometry.Entity.EntityData = this.ViewedGeometry;
            // This is the entity's own list, so after BCEdgeView refills it, the handler below
            // reads the new points without fetching them again.
            draw_pts = bc_view.glyph_points;
            bc_view.GlyphPointsChanged += BCView_GlyphPointsChanged;

            projectViewContext = context;
            // The applied property comes from the parent PropertyApplicatorNode, and
            // GeometryNode_PropertyChangedExtended replaces it when a property with a different ID
            // is applied.
            property = ( ( selected_geometry.ParentOperation as PropertyApplicatorNode ).AppliedProperty as BoundaryApplicationData );
            property.PropertyChanged += ListenPropertyChanged;
            ViewOptions.PropertyChanged += ViewOptions_PropertyChanged;
            projectViewContext.PropertyChanged += ProjectViewContext_PropertyChanged;
            this.GeometryNode.PropertyChangedExtended += this.GeometryNode_PropertyChangedExtended;
            this.GeometryNode.ParentOperation.GeomGraph.PropertyChangedExtended += ListenGraphChanged;

            applyPropertyColour();
            ConfigureTransparencyByRole();

            // This is the same remove, build, add, update order that BCView_GlyphPointsChanged
            // uses.
            removeLabelsFromViewportLayout();
            BuildLabelModels();
            BuildLabelsFromLabelModels();
            updateViewedEntityVisibility();
        }

        /// <summary>
        /// Every model takes its position and ID from one glyph point, so a new set of points means
        /// the whole label set is rebuilt.
        /// </summary>
        private void BCView_GlyphPointsChanged( object sender, EventArgs e )
        {
            removeLabelsFromViewportLayout();
            BuildLabelModels();
            BuildLabelsFromLabelModels();
            updateViewedEntityVisibility();
        }

        protected void ListenGraphChanged( object sender, PropertyChangedExtendedEventArgs e )
        {
            updateViewedEntityVisibility();
        }

        /// <summary>
        /// Undoes each constructor subscription and removes the labels from the viewport. Because
        /// draw_pts is the entity's own list, clearing it also empties the entity's glyph points.
        /// </summary>
        public override void detach()
        {
            if ( ViewedGeometry.Entity is IBCView bc_view )
            {
                bc_view.GlyphPointsChanged -= BCView_GlyphPointsChanged;
            }
            property.PropertyChanged -= ListenPropertyChanged;
            ViewOptions.PropertyChanged -= ViewOptions_PropertyChanged;
            projectViewContext.PropertyChanged -= ProjectViewContext_PropertyChanged;
            this.GeometryNode.PropertyChangedExtended -= GeometryNode_PropertyChangedExtended;

            foreach(LabelModel curr in labels)
            {
                LabelFactory.removeLabelFromViewportLayout(curr, CADContext.ViewportLayout);
            }
            this.GeometryNode.Labels.Clear();

            labels.Clear();
            image_labels.Clear();

            this.GeometryNode.ParentOperation.GeomGraph.PropertyChangedExtended -= ListenGraphChanged;

            draw_pts.Clear();
            base.detach();
        }

        /// <summary>
        /// Only edge-level applications produce an entity; any other level returns null. The
        /// options created here belong to the new BCEdgeView and are read back later through
        /// IBCView.view_options.
        /// </summary>
        protected Entity getViewedGeometry( CADProjectViewContext context, GeometryNode selected_geometry )
        {
            Entity ret = null;
            var view_options = new ClosedEdgeViewOptions( context, selected_geometry );

            if ( ( selected_geometry as BoundaryApplicationGeometryNode ).AppliedOn == EntityLevel.EDGE )
            {
                ret = new BCEdgeView( context, selected_geometry, view_options );
            }

            return ret;
        }

        protected void ViewOptions_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            updateViewedEntityVisibility();
        }

        protected void GeometryNode_PropertyChangedExtended( object sender, PropertyChangedExtendedEventArgs args )
        {
            if ( args.PropertyName == "AppliedProperties" )
            {
                // Returns early when the value is cleared or is not boundary data, and also when
                // the new property has the current ID, so the handler is not moved for the same
                // property.
                if ( args.NewValue == null || args.NewValue is BoundaryApplicationData == false ) return;

                var old_val = this.property;
                var new_val = args.NewValue as BoundaryApplicationData;

                if ( old_val.ID == new_val.ID ) return;

                // The constructor and this swap both subscribe through PropertyChanged.
                old_val.PropertyChanged -= ListenPropertyChanged;
                new_val.PropertyChanged += ListenPropertyChanged;

                this.property = new_val;
                // The "AppliedProperties" name routes to ListenPropertyChanged, which loads the
                // new property's icon onto the labels.
                updateView( args );
            }
        }

        /// <summary>
        /// Both calls receive every context change; updateView acts only on the view-layout,
        /// view-mode and stage names.
        /// </summary>
        protected void ProjectViewContext_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            updateView( e );
            update_is_explicitly_visible( e );
        }

        protected void updateView( PropertyChangedEventArgs e )
        {
            switch ( e.PropertyName )
            {
                // A new viewport layout needs the existing models added again. The models are
                // kept, so no rebuild from draw_pts takes place.
                case "ViewportLayout":
                    removeLabelsFromViewportLayout();
                    BuildLabelsFromLabelModels();
                    updateViewedEntityVisibility();
                    break;
                case "CurrentViewMode":
                case "CurrentStage":
                case "AppliedProperties":
                    // Mode and stage changes reuse the property path with placeholder arguments,
                    // which ListenPropertyChanged does not read.
                    ListenPropertyChanged( null, new PropertyChangedExtendedEventArgs( "type", false, false, null ) );
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Decodes the icon once and gives it to every image label. It then shows those labels only
        /// for a nodal property. Label positions and IDs stay as they were built.
        /// </summary>
        protected void ListenPropertyChanged( object sender, PropertyChangedEventArgs args )
        {
            Bitmap bmp = GetIconFromProp();

            image_labels.ForEach( s =>
            {
                LabelFactory.updateLabelImage( s, CADContext.ViewportLayout, bmp );
            } );

            image_labels.ForEach( s =>
            {
                LabelFactory.setLabelVisibility( this.property.is_nodal, s, CADContext.ViewportLayout );
            } );

            updateViewedEntityVisibility();
        }

        public override bool IsVisibleInCurrentTab
        {
            get
            {
                string current_tab_view = CADContext.CADProject.GeomGraph.GeometryDisplayControl.RoleForCADInteraction;
                // Visible when the node's role matches the tab used for CAD interaction, or
                // whenever that tab is the compute tab, whatever the role.
                return CAD3DGraph.RoleTypesAreTheSame( this.GeometryNode.Role, current_tab_view ) || current_tab_view == CAD3DGraph.COMPUTE_TAB;
            }
        }

        protected override void updateViewedEntityVisibility()
        {
            // The geometry needs both overall visibility and Show Geometry; labels follow overall
            // visibility, and image labels show only for nodal properties.
            updateViewedEntityVisibilityAll( IsVisible && ViewOptions.ShowSurface, true );
            updateViewedLabelVisibility( IsVisible );
            this.RaisePropertyChanged( "IsVisible" );
        }

        protected override void updateViewedLabelVisibility( bool b )
        {
            base.updateViewedLabelVisibility( b );

            if ( image_labels == null )
                return;

            foreach ( LabelModel label in image_labels )
            {
                // A non-nodal property keeps its image labels hidden even while the view itself is
                // shown.
                LabelFactory.setLabelVisibility( b && this.property.is_nodal, label, CADContext.ViewportLayout );
            }
        }

        /// <summary>
        /// Copies a WPF BitmapSource into a new GDI+ bitmap in premultiplied 32-bit ARGB.
        /// Int32Rect.Empty copies the whole source, and the buffer size is height times stride; for
        /// example, 16 rows of 16 pixels have a stride of 64 bytes and need 1024 bytes.
        /// </summary>
        public static Bitmap GetBitmap( System.Windows.Media.Imaging.BitmapSource source )
        {
            Bitmap bmp = new Bitmap( source.PixelWidth, source.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb );
            System.Drawing.Imaging.BitmapData data = bmp.LockBits(
              new System.Drawing.Rectangle( System.Drawing.Point.Empty, bmp.Size ),
              System.Drawing.Imaging.ImageLockMode.WriteOnly,
              System.Drawing.Imaging.PixelFormat.Format32bppPArgb );
            source.CopyPixels( Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride );
            bmp.UnlockBits( data );
            return bmp;
        }

        protected Bitmap GetIconFromProp()
        {
            string filePath = property.GetContextIndependentIconPath();

            // Only the first frame of the decoded icon file is used.
            return GetBitmap( RFCApp.CurrentRFCApp.getBitmapDecoder( filePath ).Frames.First() );
        }

        /// <summary>
        /// Takes each label off the viewport but keeps the models in labels, so a layout change can
        /// add them again.
        /// </summary>
        protected void removeLabelsFromViewportLayout()
        {
            foreach(LabelModel curr in labels)
            {
                LabelFactory.removeLabelFromViewportLayout(curr, CADContext.ViewportLayout);
            }
            this.GeometryNode.Labels.Clear();
        }

        /// <summary>
        /// Creates one image label model per glyph point, all sharing one ImageOnly made from the
        /// property's icon. Each ID joins the node UID, the point's text and "image", so two equal
        /// points give equal IDs. With no glyph points, both lists stay empty.
        /// </summary>
        protected void BuildLabelModels()
        {
            labels.Clear();
            image_labels.Clear();

            if ( draw_pts.Count > 0 )
            {
                ImageOnly imgLabel = null;
                var stage = this.StageContext.CurrentStage;
                var reference_value = property.getAllValuesAtStageAsString( stage );

                if ( property.has_text == false )
                    reference_value = "";

                Font textFont = new Font( "Arial", 8, System.Drawing.FontStyle.Bold );
                Color textColor = ThemeControl.GetViewportColor("ViewCubeRingText");
                Color backColor = ThemeControl.GetViewportColor("ViewCubeText");

                Bitmap icon = GetIconFromProp();

                // The shared image label sits at the origin, and each model carries its own target
                // point.
                imgLabel = new ImageOnly( new Point3D(), icon );
                imgLabel.Alignment = System.Drawing.ContentAlignment.MiddleCenter;

                var txtLabel = new TextLabelWithOffset( draw_pts[0], reference_value, textFont, textColor, backColor );
                txtLabel.is_nodal = property.is_nodal;
                txtLabel.Alignment = System.Drawing.ContentAlignment.MiddleCenter;

                foreach ( var pt in draw_pts )
                {
                    var image_model = new BCImageLabelModel( GeometryNode.UID + pt.ToString() + "image",
                                                 pt, imgLabel );
                    labels.Add( image_model );
                    image_labels.Add( image_model );
                }
            }
        }

        protected void BuildLabelsFromLabelModels()
        {
            // With no layout, nothing is added; a later ViewportLayout change adds the models
            // through updateView.
            if ( CADContext.ViewportLayout == null )
                return;

            labels.ForEach( s =>
            {
                LabelFactory.addLabelToViewportLayout( s, CADContext, this.StageContext );
            } );

            updateViewedEntityVisibility();
        }
    }
}

/*
 * Wraps a boundary-condition edge path as a renderable entity that also holds glyph positions
 * along its segments. EdgeView.setDrawPoints fills those positions at construction and again
 * whenever the options' SymbolCount changes, and GlyphPointsChanged is then raised so listeners
 * can rebuild anything placed at the old positions.
 */
using devDept.Eyeshot.Entities;
using LORRAVIA.StageFactors;
using System;
using System.Collections.Generic;
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Graphics;

namespace LORRAVIA
{
    public class BCEdgeView : MultiLinearPath, IBCView
    {
        public ClosedEdgeViewOptions view_options { get; private set; }

        /// <summary>
        /// Returns the draw_pts list itself, not a copy, so holders of this reference see later
        /// refills.
        /// </summary>
        public List< Point3D > glyph_points { get { return draw_pts; } }

        public event EventHandler GlyphPointsChanged;

        public List<Point3D> draw_pts = new List<Point3D>();

        public BCEdgeView(CADProjectViewContext projectViewContext, GeometryNode node, ClosedEdgeViewOptions view_options_)
            : base(node.CleanEntity as MultiLinearPath)
        {
            view_options = view_options_;
            setDrawPoints( view_options.SymbolCount );

            view_options.PropertyChangedExtended += ViewOptionsSymbolCountChanged;
        }

        private void ViewOptionsSymbolCountChanged( object sender, PropertyChangedExtendedEventArgs args )
        {
            // The handler compares the name as a string literal, so it has to match the name
            // raised by ClosedEdgeViewOptions.SymbolCount exactly; any other option change is
            // ignored here.
            if ( args.PropertyName == "SymbolCount" )
            {
                setDrawPoints( view_options.SymbolCount );
                GlyphPointsChanged?.Invoke( this, new EventArgs() );
            }
        }

        protected override void Render( RenderParams data )
        {
            // With Show Geometry off, only the path drawing is skipped; the glyph points are kept.
            if ( view_options.ShowSurface == false )
                return;

            base.Render(data);
        }

        private void setDrawPoints( int meanNumberOfGlyphsForEdges )
        {
            EdgeView.setDrawPoints( view_options.Node, this.Line_segments, meanNumberOfGlyphsForEdges, draw_pts );
        }
    }
}

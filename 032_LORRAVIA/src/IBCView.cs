using System.Collections.Generic;
using System;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// An interface for viewing parameters that can be applied to BC 
    /// </summary>
    public interface IBCView
    {        
        /// The glyph points
        List<Point3D> glyph_points { get; }
        /// <summary>
        /// Raised when the glyph points change, so views can redraw.
        /// </summary>
        event EventHandler GlyphPointsChanged;
        /// A class definition that stores viewing parameters 
        ClosedEdgeViewOptions view_options { get; }             
    }
}

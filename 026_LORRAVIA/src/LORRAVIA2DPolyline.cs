using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// A plain 2D polyline made from a list of points. It is an <see cref="Intersecting2DPolyline"/>,
    /// so the geometry rules can intersect their working copies of it (the intersections then show
    /// in Points). The vertex objects given are kept, not copied, so moving one of them moves the
    /// polyline.
    /// </summary>
    public class LORRAVIA2DPolyline : Intersecting2DPolyline
    {
        protected LORRAVIA2DPolyline()
        {
        }

        public LORRAVIA2DPolyline(bool isPolygon) : base(isPolygon)
        {
        }

        /// <summary>
        /// An open polyline through the points.
        /// </summary>
        public LORRAVIA2DPolyline(IList<LORRAVIA2DPoint> line) : this(line, false)
        {
        }

        /// <summary>
        /// A closing vertex at the end of a polygon's points (as in Points) is dropped, since the
        /// polygon closes itself.
        /// </summary>
        public LORRAVIA2DPolyline(IList<LORRAVIA2DPoint> line, bool isPolygon) : base(line, isPolygon)
        {
            if (isPolygon && line.Count > 1 && ReferenceEquals(line[0], line[line.Count - 1]))
            {
                BasePointsForDrawing.RemoveAt(line.Count - 1);
            }
        }

        /// <summary>
        /// A copy with copies of the vertices.
        /// </summary>
        public LORRAVIA2DPolyline(LORRAVIA2DPolyline other) : base(other)
        {
        }
    }
}

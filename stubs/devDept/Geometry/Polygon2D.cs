// Stand-in for devDept.Geometry.Polygon2D (outside library not served by any registry):
// a closed polygon in the plane with its bounding rectangle, point-in-polygon and crossing tests.
using System.Collections.Generic;
using System.Linq;

namespace devDept.Geometry
{
    public class Polygon2D
    {
        /// <summary>A polygon of <paramref name="count"/> points, to be filled in through <see cref="Points"/>.</summary>
        public Polygon2D(int count)
        {
            Points = new Point2D[count];
        }

        public Polygon2D(IList<Point2D> points)
        {
            Points = points.ToArray();
        }

        /// <summary>The corners in order; the first may be repeated at the end.</summary>
        public Point2D[] Points { get; }

        /// <summary>The lowest corner of the bounding rectangle (after <see cref="UpdateBoundingRect"/>).</summary>
        public Point2D Min { get; private set; }

        /// <summary>The highest corner of the bounding rectangle (after <see cref="UpdateBoundingRect"/>).</summary>
        public Point2D Max { get; private set; }

        /// <summary>The width and height of the bounding rectangle (after <see cref="UpdateBoundingRect"/>).</summary>
        public Size2D Size { get; private set; }

        public void UpdateBoundingRect()
        {
            Utility.ComputeBoundingRect(Points, out Point2D min, out Point2D max);
            Min = min;
            Max = max;
            Size = min == null ? new Size2D(0, 0) : new Size2D(min, max);
        }

        /// <summary>True when the point is inside the polygon (even-odd rule).</summary>
        public bool IsPointInside(Point2D point) => Utility.PointInPolygon(point, Points);

        /// <summary>True when the segment crosses or touches a side of the polygon.</summary>
        public bool Intersect(Segment2D segment)
        {
            foreach (Segment2D side in Sides())
            {
                if (Segment2D.Intersection(side, segment, out _, out _, 0) != segmentIntersectionType.NoIntersection)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Where <paramref name="other"/> lies against this polygon: Intersecting when their sides
        /// meet (within <paramref name="tolerance"/>), else Inside when its first point is inside
        /// this one, else Outside (also when this one lies wholly inside it).
        /// </summary>
        public polygonStatusType IsPolygonInside(Polygon2D other, double tolerance)
        {
            foreach (Segment2D side in Sides())
            {
                foreach (Segment2D otherSide in other.Sides())
                {
                    if (Segment2D.Intersection(side, otherSide, out _, out _, tolerance) != segmentIntersectionType.NoIntersection)
                    {
                        return polygonStatusType.Intersecting;
                    }
                }
            }
            return other.Points.Length > 0 && IsPointInside(other.Points[0]) ? polygonStatusType.Inside : polygonStatusType.Outside;
        }

        private IEnumerable<Segment2D> Sides()
        {
            for (int i = 0, n = Points.Length; i < n; i++)
            {
                Point2D a = Points[i], b = Points[(i + 1) % n];
                if (!a.Equals(b))
                {
                    yield return new Segment2D(a, b);
                }
            }
        }
    }
}

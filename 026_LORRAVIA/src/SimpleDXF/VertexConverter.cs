using System;
using System.Collections.Generic;

namespace SimpleDXF
{
    /// <summary>
    /// Turns polyline vertices into points, replacing each arc segment (a vertex with a bulge) by
    /// straight pieces.
    /// </summary>
    public static class VertexConverter
    {
        /// <summary>
        /// The points of the polyline in order. An arc gets precision pieces per full turn, at
        /// least one; for example a half circle with precision 48 gets 24. The closing segment of
        /// a closed polyline is followed too, but the first point is not repeated at the end.
        /// </summary>
        public static List<Vector2d> GetPolyVertexes(Polyline poly, int precision)
        {
            var points = new List<Vector2d>();
            int count = poly.Vertexes.Count;
            for (int i = 0; i < count; i++)
            {
                Vector2d start = poly.Vertexes[i];
                points.Add(start);

                bool hasNext = i + 1 < count || poly.IsClosed;
                double bulge = poly.Bulges[i];
                if (!hasNext || bulge == 0.0 || count < 2)
                {
                    continue;
                }

                Vector2d end = poly.Vertexes[(i + 1) % count];
                addArcPoints(points, start, end, bulge, precision);
            }
            return points;
        }

        /// <summary>
        /// Adds the inner points of the arc from start to end. The bulge is the tangent of a
        /// quarter of the included angle, positive for a counter-clockwise arc.
        /// </summary>
        private static void addArcPoints(List<Vector2d> points, Vector2d start, Vector2d end, double bulge, int precision)
        {
            double dx = end.X - start.X, dy = end.Y - start.Y;
            double chord = Math.Sqrt(dx * dx + dy * dy);
            if (chord == 0.0)
            {
                return;
            }

            double sweep = 4.0 * Math.Atan(bulge);
            double radius = chord / (2.0 * Math.Sin(Math.Abs(sweep) / 2.0));
            // The centre lies on the perpendicular bisector of the chord, on the left of the
            // direction of travel for a counter-clockwise arc.
            double sagittaToCentre = radius * Math.Cos(sweep / 2.0) * Math.Sign(bulge);
            double mx = (start.X + end.X) / 2.0, my = (start.Y + end.Y) / 2.0;
            double cx = mx - dy / chord * sagittaToCentre;
            double cy = my + dx / chord * sagittaToCentre;

            int pieces = Math.Max(1, (int)Math.Ceiling(Math.Max(1, precision) * Math.Abs(sweep) / (2.0 * Math.PI)));
            double startAngle = Math.Atan2(start.Y - cy, start.X - cx);
            for (int k = 1; k < pieces; k++)
            {
                double angle = startAngle + sweep * k / pieces;
                points.Add(new Vector2d(cx + radius * Math.Cos(angle), cy + radius * Math.Sin(angle)));
            }
        }
    }
}

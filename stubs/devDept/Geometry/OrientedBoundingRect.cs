// Stand-in for devDept.Geometry.OrientedBoundingRect (outside library not served by any registry):
// the smallest-area rectangle, at any angle, holding points seen from above (XY).
using System;
using System.Collections.Generic;
using System.Linq;

namespace devDept.Geometry
{
    public class OrientedBoundingRect
    {
        private readonly Vector2D _axisX;
        private readonly Vector2D _axisY;

        /// <summary>
        /// Fits the rectangle: one side lies along an edge of the points' convex hull (rotating
        /// calipers). Throws when there are no points.
        /// </summary>
        public OrientedBoundingRect(IList<Point2D> points)
        {
            if (points == null || points.Count == 0)
            {
                throw new ArgumentException("No points to bound.");
            }
            Point2D[] hull = UtilityEx.ConvexHull2D(points.Select(p => new Point2D(p.X, p.Y)).ToList(), false);
            double bestArea = double.MaxValue;
            _axisX = new Vector2D(1, 0);
            Point2D origin = hull[0];
            var size = new Size2D(0, 0);
            for (int i = 0; i < hull.Length; i++)
            {
                var u = new Vector2D(hull[i], hull[(i + 1) % hull.Length]);
                if (!u.Normalize())
                {
                    u = new Vector2D(1, 0);
                }
                var v = new Vector2D(-u.Y, u.X);
                double minU = double.MaxValue, maxU = double.MinValue, minV = double.MaxValue, maxV = double.MinValue;
                foreach (Point2D p in hull)
                {
                    double pu = p.X * u.X + p.Y * u.Y, pv = p.X * v.X + p.Y * v.Y;
                    minU = Math.Min(minU, pu); maxU = Math.Max(maxU, pu);
                    minV = Math.Min(minV, pv); maxV = Math.Max(maxV, pv);
                }
                double area = (maxU - minU) * (maxV - minV);
                if (area < bestArea)
                {
                    bestArea = area;
                    _axisX = u;
                    origin = new Point2D(minU * u.X + minV * v.X, minU * u.Y + minV * v.Y);
                    size = new Size2D(maxU - minU, maxV - minV);
                }
            }
            _axisY = new Vector2D(-_axisX.Y, _axisX.X);
            Size = size;
            Transformation = new Transformation(new Point3D(origin.X, origin.Y, 0),
                new Vector3D(_axisX.X, _axisX.Y, 0), new Vector3D(_axisY.X, _axisY.Y, 0), Vector3D.AxisZ);
        }

        /// <summary>The rectangle's side lengths along its first (X) and second (Y) axis.</summary>
        public Size2D Size { get; }

        /// <summary>Carries the rectangle's frame (its corner at the origin, its sides along X and Y) onto the world XY plane.</summary>
        public Transformation Transformation { get; }

        /// <summary>The rectangle's two sides as vectors: the first axis, then the second, each as long as its side.</summary>
        public Vector2D[] GetAxis() => new[] { _axisX * Size.X, _axisY * Size.Y };
    }
}

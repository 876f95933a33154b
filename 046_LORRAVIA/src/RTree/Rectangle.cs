using System;

namespace Dallatix.RTree
{
    /// <summary>
    /// Axis-aligned box of the R-tree in three dimensions. Each range is sorted on construction,
    /// so the corners may be given in either order; boundaries count as inside.
    /// </summary>
    public class Rectangle
    {
        internal const int DIMENSIONS = 3;

        internal readonly double[] min = new double[DIMENSIONS];
        internal readonly double[] max = new double[DIMENSIONS];

        /// <summary>
        /// Takes the X and Y of both corners first and the Z range last.
        /// </summary>
        public Rectangle(double x1, double y1, double x2, double y2, double z1, double z2)
            : this(new double[] { x1, y1, z1 }, new double[] { x2, y2, z2 })
        {
        }

        /// <summary>
        /// Corners given as coordinate arrays; a dimension an array does not give is 0, so two
        /// 2D corners make a flat box at Z = 0.
        /// </summary>
        public Rectangle(double[] corner1, double[] corner2)
        {
            for (int d = 0; d < DIMENSIONS; d++)
            {
                double a = d < corner1.Length ? corner1[d] : 0.0;
                double b = d < corner2.Length ? corner2[d] : 0.0;
                min[d] = Math.Min(a, b);
                max[d] = Math.Max(a, b);
            }
        }

        public double[] getMinimumArray() => (double[])min.Clone();

        public double[] getMaximumArray() => (double[])max.Clone();

        internal Rectangle copy() => new Rectangle(min, max);

        /// <summary>
        /// A copy grown on every side by the tolerance times the larger of 1 and the box's
        /// greatest coordinate, so boxes that only touch this one are found by a search with it.
        /// </summary>
        public Rectangle swell(double tolerance = 1e-6)
        {
            double scale = 1.0;
            for (int d = 0; d < DIMENSIONS; d++)
                scale = Math.Max(scale, Math.Max(Math.Abs(min[d]), Math.Abs(max[d])));
            double grow = tolerance * scale;
            var lo = new double[DIMENSIONS];
            var hi = new double[DIMENSIONS];
            for (int d = 0; d < DIMENSIONS; d++)
            {
                lo[d] = min[d] - grow;
                hi[d] = max[d] + grow;
            }
            return new Rectangle(lo, hi);
        }

        internal bool intersects(Rectangle r)
        {
            for (int d = 0; d < DIMENSIONS; d++)
            {
                if (max[d] < r.min[d] || min[d] > r.max[d])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True when r lies wholly inside this box.
        /// </summary>
        internal bool contains(Rectangle r)
        {
            for (int d = 0; d < DIMENSIONS; d++)
            {
                if (r.min[d] < min[d] || r.max[d] > max[d])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Euclidean distance from the point to the nearest point of the box; 0 inside.
        /// </summary>
        internal double distance(Point p)
        {
            double sum = 0.0;
            for (int d = 0; d < DIMENSIONS; d++)
            {
                double c = p.coordinates[d];
                double gap = c < min[d] ? min[d] - c : (c > max[d] ? c - max[d] : 0.0);
                sum += gap * gap;
            }
            return Math.Sqrt(sum);
        }

        internal double area()
        {
            double a = 1.0;
            for (int d = 0; d < DIMENSIONS; d++)
                a *= max[d] - min[d];
            return a;
        }

        internal double margin()
        {
            double m = 0.0;
            for (int d = 0; d < DIMENSIONS; d++)
                m += max[d] - min[d];
            return m;
        }

        internal double overlap(Rectangle r)
        {
            double a = 1.0;
            for (int d = 0; d < DIMENSIONS; d++)
            {
                double lo = Math.Max(min[d], r.min[d]);
                double hi = Math.Min(max[d], r.max[d]);
                if (hi <= lo)
                    return 0.0;
                a *= hi - lo;
            }
            return a;
        }

        /// <summary>
        /// Grows this box to hold r as well.
        /// </summary>
        internal void add(Rectangle r)
        {
            for (int d = 0; d < DIMENSIONS; d++)
            {
                if (r.min[d] < min[d]) min[d] = r.min[d];
                if (r.max[d] > max[d]) max[d] = r.max[d];
            }
        }

        internal static Rectangle union(Rectangle a, Rectangle b)
        {
            Rectangle u = a.copy();
            u.add(b);
            return u;
        }

        /// <summary>
        /// How much the volume grows when r is added.
        /// </summary>
        internal double enlargement(Rectangle r) => union(this, r).area() - area();
    }
}

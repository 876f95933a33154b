namespace Dallatix.RTree
{
    /// <summary>
    /// A query plane of the R-tree, a·x + b·y + c·z + d = 0.
    /// </summary>
    public class RTreePlane
    {
        internal readonly double[] normal;
        internal readonly double d;

        public RTreePlane(double a, double b, double c, double d)
        {
            normal = new double[] { a, b, c };
            this.d = d;
        }

        /// <summary>
        /// True when the plane passes through the box, touching included: the plane function
        /// takes its least and greatest values at opposite corners, so the box meets the plane
        /// when they are of other signs or one is zero.
        /// </summary>
        internal bool intersects(Rectangle r)
        {
            double low = d, high = d;
            for (int i = 0; i < Rectangle.DIMENSIONS; i++)
            {
                double a = normal[i] * r.min[i];
                double b = normal[i] * r.max[i];
                if (a < b)
                {
                    low += a;
                    high += b;
                }
                else
                {
                    low += b;
                    high += a;
                }
            }
            return low <= 0.0 && high >= 0.0;
        }
    }
}

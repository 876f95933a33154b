namespace Dallatix.RTree
{
    /// <summary>
    /// A query point of the R-tree, in three dimensions.
    /// </summary>
    public class Point
    {
        internal readonly double[] coordinates;

        public Point(double x, double y, double z)
        {
            coordinates = new double[] { x, y, z };
        }
    }
}

using devDept.Geometry;

namespace LORRAVIA
{
	/// <summary>
	/// Linear interpolation static methods
	/// </summary>
	public class CommonInterpolator
	{
		/// <summary>
		/// Interpolates the in tri.
		/// </summary>
		/// <param name="nodeVals">The node vals.</param>
		/// <param name="nodePts">The node PTS.</param>
		/// <param name="location">The location.</param>
		/// <returns>System.Double.</returns>
		public static double interpolateInTri(double[] nodeVals, Point3D[] nodePts, Point3D location)
		{
			Point2D[] tri = new Point2D[3];
			// The points are projected onto their own plane so the barycentric weights can be
			// worked out in 2D. A location off the plane is projected first, and the three nodes
			// must not lie on one line.
			Plane plane = new Plane(nodePts[0], nodePts[1], nodePts[2]);
			for (int i = 0; i < 3; i++)
			{
				tri[i] = plane.Project(nodePts[i]);
			}
			Point2D loc = plane.Project(location);
			double[] weights = new double[3];
			double denom = (tri[1].Y - tri[2].Y) * (tri[0].X - tri[2].X) + (tri[2].X - tri[1].X) * (tri[0].Y - tri[2].Y);
			weights[0] = ((tri[1].Y - tri[2].Y) * (loc.X - tri[2].X) + (tri[2].X - tri[1].X) * (loc.Y - tri[2].Y)) / denom;
			weights[1] = ((tri[2].Y - tri[0].Y) * (loc.X - tri[2].X) + (tri[0].X - tri[2].X) * (loc.Y - tri[2].Y)) / denom;
			// The weights sum to 1. At node 0 the weights are (1, 0, 0), so the result equals
			// nodeVals[0]. Points outside the triangle extrapolate linearly.
			weights[2] = 1 - weights[0] - weights[1];

			double ret = 0;
			for (int i = 0; i < 3; i++)
			{
				ret += weights[i] * nodeVals[i];
			}

			// NaN or out-of-range check
			if (!(double.MinValue < ret && ret < double.MaxValue))
				ret = double.MaxValue;

			// A NaN or infinite result, for example from a zero denominator, comes back as
			// double.MaxValue.
			return ret;
		}
	}
}

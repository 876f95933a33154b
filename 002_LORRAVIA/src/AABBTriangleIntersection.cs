using System;

namespace LORRAVIA
{
    /// <summary>
    /// Box-triangle overlap by the separating axis test. The box is centred at the origin, so the
    /// triangle vertices must already be relative to the box centre.
    /// </summary>
    public class AABBTriangleIntersection
    {
        public const int X_INDEX = 0;
        public const int Y_INDEX = 1;
        public const int Z_INDEX = 2;

        /// <summary>
        /// Checks if the triangle defined by v0, v1, and v2 overlaps the axis-aligned bounding box
        /// defined by the origin (center) and half_sizes.
        /// Based on: https://gdbooks.gitbooks.io/3dcollisions/content/Chapter4/aabb-triangle.html
        /// </summary>
        public static bool CheckOverlap(double[] v0, double[] v1, double[] v2, double[] half_sizes)
        {
            // A null argument, or one not exactly three long, gives false, the same answer as no
            // overlap.
            if (!vector_check(v0) || !vector_check(v1) || !vector_check(v2) || !vector_check(half_sizes))
            {
                return false;
            }

            // SAT test function for each axis.
            // Axis to test is defined by:
            // edge0 (X) crossproduct triaxis
            // edge0 (Y) crossproduct triaxis
            // edge0 (Z) crossproduct triaxis
            // aabbaxis (X, Y, Z) -- this is for if the overall AABB aligns with the triangle 
            // triangle normal

            // Calculate the edge of the triangle
            var edge = getEdge(v0, v1);

            // Test against X-axis for each edge case
            if (edgeTest(Y_INDEX, Z_INDEX, edge, v0, v2, half_sizes)
                || edgeTest(X_INDEX, Z_INDEX, edge, v0, v2, half_sizes)
                || edgeTest(X_INDEX, Y_INDEX, edge, v1, v2, half_sizes))
                return false;

            // Test against Y-axis for each edge case
            edge = getEdge(v1, v2);
            // On an edge's own axes both vertices of that edge project to one value, so each call
            // passes one edge vertex and the opposite vertex. Which edge vertex is passed does not
            // matter.
            if (edgeTest(Y_INDEX, Z_INDEX, edge, v0, v2, half_sizes, negate: true)
                || edgeTest(X_INDEX, Z_INDEX, edge, v0, v2, half_sizes, negate: true)
                || edgeTest(X_INDEX, Y_INDEX, edge, v0, v1, half_sizes, negate: true))
                return false;

            // Test against the Z-axis for each edge case
            edge = getEdge(v2, v0);
            if (edgeTest(Y_INDEX, Z_INDEX, edge, v0, v1, half_sizes)
                || edgeTest(X_INDEX, Z_INDEX, edge, v0, v1, half_sizes)
                || edgeTest(X_INDEX, Y_INDEX, edge, v1, v2, half_sizes))
                return false;

            // Test the AABB again each other axis
            // This is equiv to testing if the triangle varies along the x, y, and z
            if (axisTest(X_INDEX, v0, v1, v2, half_sizes)
                || axisTest(Y_INDEX, v0, v1, v2, half_sizes)
                || axisTest(Z_INDEX, v0, v1, v2, half_sizes))
                return false;

            // Test against the triangle normal by using a SAT test against the triangle plane
            edge = getEdge(v0, v1);
            var edge2 = getEdge(v1, v2);
            var normal = cross(edge, edge2);

            // A degenerate triangle has a zero normal. Both sums in planeTest are then 0 and it
            // reports overlap, so only the tests above decide.
            return planeTest(normal, v0, half_sizes);
        }

        /// <summary>
        /// Confirms that the given vector is not null and has exactly the given length.
        /// </summary>
        private static bool vector_check(double[] vector, int length=3)
        {
            return vector != null && vector.Length == length;
        }

        protected static double[] cross(double[] a, double[] b)
        {
            return  new double[]
            {
                a[Y_INDEX] * b[Z_INDEX] - a[Z_INDEX] * b[Y_INDEX],
                a[Z_INDEX] * b[X_INDEX] - a[X_INDEX] * b[Z_INDEX],
                a[X_INDEX] * b[Y_INDEX] - a[Y_INDEX] * b[X_INDEX]
            };
        }

        protected static double[] getEdge(double[] vertex_a, double[] vertex_b)
        {
            return new double[]
            {
                vertex_b[0] - vertex_a[0],
                vertex_b[1] - vertex_a[1],
                vertex_b[2] - vertex_a[2]
            };
        }

        /// <summary>
        /// True when the axis edge × unit axis separates the shapes: the projected triangle
        /// interval [p_0, p_1] misses the box interval [-r, r].
        /// </summary>
        protected static bool edgeTest(int index0, int index1, double[] edge, 
            double[] vertex_a, double[] vertex_b, double[] half_size, bool negate = false)
        {
            // Negating both projections mirrors the interval about zero. Since [-r, r] is
            // symmetric, the result does not depend on negate.
            double srcDimDiff = negate ?
                edge[index0] * vertex_a[index1] - edge[index1] * vertex_a[index0]
                : edge[index1] * vertex_a[index0] - edge[index0] * vertex_a[index1];
            double dstDimDiff = negate ?
                edge[index0] * vertex_b[index1] - edge[index1] * vertex_b[index0]
                : edge[index1] * vertex_b[index0] - edge[index0] * vertex_b[index1];

            bool lessThanP = srcDimDiff < dstDimDiff;
            var p_0 = (lessThanP ? srcDimDiff : dstDimDiff);
            var p_1 = (lessThanP ? dstDimDiff : srcDimDiff);
            // Box radius along the axis; half sizes must be non-negative. Example: edge (0,1,2),
            // indices Y and Z, half sizes (1,1,1): r = 2·1 + |1·1| = 3.
            var r = Math.Abs(edge[index1]) * half_size[index0] +
                    Math.Abs(edge[index0] * half_size[index1]);

            return p_0 > r || p_1 < -r;
        }

        /// <summary>
        /// True when the triangle's extent on one box axis lies wholly beyond ±half_size. Touching
        /// a face counts as overlap.
        /// </summary>
        protected static bool axisTest(int index,
            double[] v0, double[] v1, double[] v2, double[] half_size)
        {
            double minDim = v0[index];
            if (minDim > v1[index])
                minDim = v1[index];
            if (minDim > v2[index])
                minDim = v2[index];

            double maxDim = v0[index];
            if (maxDim < v1[index])
                maxDim = v1[index];
            if (maxDim < v2[index])
                maxDim = v2[index];

            return minDim > half_size[index] || maxDim < -half_size[index];
        }
        /// <summary>
        /// True when the box touches or straddles the plane through point with this normal. The
        /// first pass takes the box corner least along the normal; if even that corner is above the
        /// plane, the box misses it.
        /// </summary>
        protected static bool planeTest(double[] normal, double[] point, double[] half_size)
        {
            var vmin = new double[point.Length];
            var vmax = new double[point.Length];
            double v = 0;

            for (var i = 0; i < point.Length; i++)
            {
                var n = normal[i];
                var p = point[i];
                var h = half_size[i];

                vmin[i] = n > 0.0f ? -h - p : h - p;
                vmax[i] = n > 0.0f ? h - p : -h - p;

                v += vmin[i] * n;
            }

            if (v > 0.0)
                return false;

            v = 0;
            // The second pass takes the corner furthest along the normal. Overlap needs it on or
            // above the plane.
            for (var i = 0; i < point.Length; i++)
            {
                var n = normal[i];
                var p = point[i];
                var h = half_size[i];

                vmin[i] = n < 0.0f ? -h - p : h - p;
                vmax[i] = n < 0.0f ? -h - p : h - p;

                v += vmax[i] * n;
            }

            return v >= 0.0;
        }
        /// <summary>
        /// Lets a (T,T,T) tuple be passed where CheckOverlap expects a three-element array.
        /// </summary>
        public static T[] ConvertTripleToArray<T>((T,T,T) tri)
        {
            return new T[] { tri.Item1, tri.Item2, tri.Item3 };
        }
    }
}

/*
 * Maps global points into the natural coordinates of 6-node flat triangles, 4-node tetrahedra and
 * 10-node tetrahedra, evaluates their shape functions, and interpolates nodal values at a
 * location. For plates, SetLocalPlateElement6Geometry builds a rotation matrix and flat node
 * coordinates, and GlobalToPlateElement6Local feeds those to a Newton iteration whose result goes
 * to GetPlateElement6ShapeFunctions. For solid meshes, getSolidValAtLocation finds the element
 * holding the location, either from a hint or by a search. It gathers node positions and values
 * through getElementNodeValues, and InterpolateForTetMeshSolidElement then chooses the 10-node
 * shape-function path or linear barycentric interpolation over four nodes. double.MaxValue marks a
 * value that could not be found, and it also replaces results that are non-finite or at the double
 * limits.
 */
using System;
using System.Linq;
using Dallatix;

using LORRAVIA;
using devDept.Geometry;



namespace RS3
{
    /// <summary>
    /// Interpolator class to deal with interpolating values
    /// </summary>
    public static class Interpolator
    {
        /// <summary>
        /// Sets up local geometry stuff
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="localPoints2D"></param>
        /// <param name="Td"></param>
        public static void SetLocalPlateElement6Geometry(Point3D[] nodes, out Point2D[] localPoints2D, out double[,] Td)
        {
            // Every entry is expressed relative to node 0, so localPoints2D[0] always comes out as
            // (0,0).
            localPoints2D = new Point2D[6];
            Td = new double[3, 3];

            // Entry 0 is the zero vector, because it runs from node 0 to itself.
            Vector3D[] vectorCornerToNode = new Vector3D[6];
            for (int i = 0; i < 6; i++) // getting relative locations from corner node
            {
                vectorCornerToNode[i] = new Vector3D(nodes[0], nodes[i]);
            }

            // get basis vectors
            Vector3D xBasis = vectorCornerToNode[1] / vectorCornerToNode[1].Length;
            // The direction to node 2 is only provisional: it fixes the plane, and the final y
            // axis is rebuilt below.
            Vector3D yBasis = vectorCornerToNode[2] / vectorCornerToNode[2].Length;
            // x × y gives the plane normal. Recomputing y as z × x makes it exactly perpendicular
            // to x and of unit length even when edge 0–2 is not square to edge 0–1, so Td is a
            // pure rotation.
            Vector3D zBasis = Vector3D.Cross(xBasis, yBasis);
            zBasis.Normalize();
            yBasis = Vector3D.Cross(zBasis, xBasis);
            // The rows of Td are the local basis vectors, so Td · v gives the components of a
            // global vector v in the element frame. GlobalToPlateElement6Local relies on the same
            // Td to bring query points into this frame.
            Td[0, 0] = xBasis.X;
            Td[0, 1] = xBasis.Y;
            Td[0, 2] = xBasis.Z;
            Td[1, 0] = yBasis.X;
            Td[1, 1] = yBasis.Y;
            Td[1, 2] = yBasis.Z;
            Td[2, 0] = zBasis.X;
            Td[2, 1] = zBasis.Y;
            Td[2, 2] = zBasis.Z;

            for (int i = 0; i < 6; i++) // just gets the local flat coordinates
            {
                // The local Z component is dropped, so this treats the six nodes as lying in one
                // plane. For example, node 1 at (2,0,0) from node 0 lies along x and becomes
                // (2,0).
                Vector3D vectorCornerToNodeInLocalCoords = new Vector3D(Matrix.Multiply(Td, vectorCornerToNode[i].ToArray()));
                localPoints2D[i] = new Point3D(vectorCornerToNodeInLocalCoords.X, vectorCornerToNodeInLocalCoords.Y);
            }
        }

        /// <summary>
        /// Converts a global point into a local plate element 6 point on the plane of the element
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="localPoints2D"></param>
        /// <param name="Td"></param>
        /// <param name="globalPoint"></param>
        /// <returns></returns>
        public static Point3D GlobalToPlateElement6Local(Point3D[] nodes, Point2D[] localPoints2D, double[,] Td, Point3D globalPoint)
        {
            // The query point is taken relative to node 0 and rotated with the same Td as the
            // nodes, so it shares their frame. Its local Z, the distance off the plane, is ignored
            // from here on.
            Vector3D localNodeOffset = new Vector3D(nodes[0], globalPoint);
            Vector3D localPosition = new Vector3D(Matrix.Multiply(Td, localNodeOffset.ToArray()));
            // The columns are node positions shifted so that node 2 is the origin. Node 2 is the
            // corner where xi = eta = 0 (there N[2] = 1), so natural (0,0) maps to local (0,0).
            double[,] xe = new double[2, 6]; // local flat positions
            for (int i = 0; i < 6; i++)
            {
                xe[0, i] = (localPoints2D[i].X - localPoints2D[2].X);
                xe[1, i] = (localPoints2D[i].Y - localPoints2D[2].Y);
            }

            // The target point is shifted by node 2 as well, so it can be compared directly with
            // xe · N.
            double[] xLocal = new double[2] { localPosition.X - localPoints2D[2].X, localPosition.Y - localPoints2D[2].Y };
            double[,] dNdxi = new double[6, 2]; // partial derivatives

            // There are at most 15 Newton passes. No convergence flag is returned, so a point that
            // has not converged still yields the last iterate.
            double Tol = 1e-5;
            // The start guess (0,0) is corner node 2.
            Vector2D xi = new Vector2D(0, 0); // initial guess
            Point3D NewtonMethodPnt = new Point3D(xi.X, xi.Y, 0.0);
            for (int i = 0; i < 15; i++) // starts netwon method scheme
            {
                // copying into a,b,c vars for readability
                double a = xi.X;
                double b = xi.Y;

                // Column 0 holds dN/dxi for the six functions in GetPlateElement6ShapeFunctions.
                // The corner rows are built from the mid-side rows; for example, at a = b = 0, row
                // 5 is 4 and row 4 is 0, so row 2 = -1 - 2 - 0 = -3, which matches -3 + 4a + 4b.
                dNdxi[5, 0] = 4 - 8 * a - 4 * b;
                dNdxi[3, 0] = 4 * b;
                dNdxi[4, 0] = -4 * b;
                dNdxi[2, 0] = -1 - 0.5 * dNdxi[5, 0] - 0.5 * dNdxi[4, 0];
                dNdxi[0, 0] = 1 - 0.5 * dNdxi[5, 0] - 0.5 * dNdxi[3, 0];
                dNdxi[1, 0] = -0.5 * dNdxi[3, 0] - 0.5 * dNdxi[4, 0];

                // Column 1 holds dN/deta, built the same way. Row 1 works out to 4b - 1 and row 0
                // to 0, because N[0] does not depend on eta.
                dNdxi[5, 1] = -4 * a;
                dNdxi[3, 1] = 4 * a;
                dNdxi[4, 1] = 4 - 4 * a - 8 * b;
                dNdxi[2, 1] = -1 - 0.5 * dNdxi[5, 1] - 0.5 * dNdxi[4, 1];
                dNdxi[0, 1] = -0.5 * dNdxi[5, 1] - 0.5 * dNdxi[3, 1];
                dNdxi[1, 1] = 1 - 0.5 * dNdxi[3, 1] - 0.5 * dNdxi[4, 1];

                // NewtonMethodPnt mirrors xi from the previous pass, so N and dNdxi are evaluated
                // at the same iterate.
                double[] N = GetPlateElement6ShapeFunctions(NewtonMethodPnt);

                // xe · N is where the current iterate lands in the local plane, and xe · dNdxi is
                // the 2×2 Jacobian d(x,y)/d(xi,eta).
                double[] xe_dot_N = Matrix.Multiply(xe, N);
                double[,] xe_product_dndxi = Matrix.Multiply(xe, dNdxi);
                // calculate the inverse of [2x2]xe_product_dndxi
                double detOfInvertingxe_product_dndxi = xe_product_dndxi[0, 0] * xe_product_dndxi[1, 1] - xe_product_dndxi[1, 0] * xe_product_dndxi[0, 1];
                // A collinear or collapsed element gives a zero determinant. Double division then
                // yields infinities or NaN instead of throwing, and callers later turn a
                // non-finite interpolated value into double.MaxValue.
                double denominator = 1 / detOfInvertingxe_product_dndxi;
                double[,] invertedxe_product_dndxi = new double[2, 2];
                invertedxe_product_dndxi[0, 0] = denominator * xe_product_dndxi[1, 1];
                invertedxe_product_dndxi[0, 1] = -1 * denominator * xe_product_dndxi[0, 1];
                invertedxe_product_dndxi[1, 0] = -1 * denominator * xe_product_dndxi[1, 0];
                invertedxe_product_dndxi[1, 1] = denominator * xe_product_dndxi[0, 0];

                Vector2D xi_old = xi;

                // Newton step: Δξ = J⁻¹ · (target − x(ξ)).
                Vector2D xi_new = new Vector2D(invertedxe_product_dndxi[0, 0] * (xLocal[0] - xe_dot_N[0]) + invertedxe_product_dndxi[0, 1] * (xLocal[1] - xe_dot_N[1]),
                                               invertedxe_product_dndxi[1, 0] * (xLocal[0] - xe_dot_N[0]) + invertedxe_product_dndxi[1, 1] * (xLocal[1] - xe_dot_N[1]));

                xi = xi_old + xi_new;
                // The test compares only the lengths of successive iterates, not the step itself.
                // When it breaks, NewtonMethodPnt has not yet been updated, so it keeps the
                // iterate before the last step.
                if (Math.Abs(xi.Length - xi_old.Length) < Tol) // convergence
                    break;
                NewtonMethodPnt.X = xi.X;
                NewtonMethodPnt.Y = xi.Y;
                NewtonMethodPnt.Z = 0.0;
            }

            // Z is always 0 because the plate's natural coordinates are two-dimensional.
            return new Point3D(NewtonMethodPnt.X, NewtonMethodPnt.Y, 0);
        }

        /// <summary>
        /// Gets shape functions for a point in local coordinates
        /// </summary>
        /// <param name="localPoint"></param>
        /// <returns></returns>
        public static double[] GetPlateElement6ShapeFunctions(Point3D localPoint)
        {
            // Quadratic 6-node triangle: corners 0, 1 and 2 sit at (xi,eta) = (1,0), (0,1) and
            // (0,0), and mid-sides 3, 4 and 5 lie on edges 0–1, 1–2 and 2–0. Only X and Y of
            // localPoint are read. For example, at (0.5,0.5) zeta = 0, so N[3] = 1 and all the
            // others are 0.
            double[] N = new double[6];
            double xi = localPoint.X;
            double eta = localPoint.Y;
            double zeta = 1 - xi - eta;
            N[0] = xi * (2 * xi - 1);
            N[1] = eta * (2 * eta - 1);
            N[2] = zeta * (2 * zeta - 1);
            N[3] = 4 * xi * eta;
            N[4] = 4 * eta * zeta;
            N[5] = 4 * zeta * xi;
            return N;
        }

        /// <summary>
        /// Code adapted from the following link
        /// https://mathworld.wolfram.com/SimplexCoordinates.html
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="globalPoint"></param>
        /// <returns></returns>
        public static Point3D GlobalToSolidElement4Local(Point3D[] nodes, Point3D globalPoint)
        {
            // Requires at least four nodes; any beyond index 3 are ignored.
            int numNodes = 4;
            double[,] X = new double[3, numNodes];
            for (int i = 0; i < numNodes; i++) // this is the points array
            {
                Point3D node = nodes[i];
                X[0, i] = node.X;
                X[1, i] = node.Y;
                X[2, i] = node.Z;
            }
            // Translating by node 0 puts node 0 at the origin, so the later solve is linear with
            // no offset term.
            Point3D basis = nodes[0]; // translate everything basis is from here
            for (int i = 0; i < numNodes; i++)
            {
                X[0, i] -= basis.X;
                X[1, i] -= basis.Y;
                X[2, i] -= basis.Z;
            }
            // Multiplying X by this matrix turns column j into node(j+1) − node 0, which gives the
            // three edge vectors from node 0. The -1 row subtracts node 0's column, which after
            // the translation is already zero.
            double[,] S = new double[numNodes, 3]; // this is the hard coded reference simplex array
            S = new double[4, 3]
            {
                {-1,-1,-1 },
                { 1, 0, 0 },
                { 0, 1, 0 },
                { 0, 0, 1 },
            };
            // With edge matrix E, the natural coordinates solve E · ξ = x̄. For example,
            // globalPoint equal to node 1 gives (1,0,0).
            double[] x_bar = new double[3] { globalPoint.X - basis.X, globalPoint.Y - basis.Y, globalPoint.Z - basis.Z };

            Point3D result;
            double[,] temp, invertedMatrix;
            temp = Matrix.Multiply(X, S);
            // When Inverse3 reports the edge matrix cannot be inverted, as for a flat tetrahedron,
            // Point3D.MaxValue is returned as a marker instead of coordinates.
            bool invertible = Matrix.Inverse3(temp, out invertedMatrix);
            if (invertible)
                result = new Point3D(Matrix.Multiply(invertedMatrix, x_bar));
            else
                result = Point3D.MaxValue;
            return result;
        }

        /// <summary>
        /// Gets shape functions for a point in local coordinates
        /// 4 nodes
        /// </summary>
        /// <param name="localPoint"></param>
        /// <returns></returns>
        public static double[] GetSolidElement4ShapeFunctions(Point3D localPoint)
        {
            // The result pairs with GlobalToSolidElement4Local: the weights always sum to 1, node
            // 0 takes the remainder, and a negative weight means the point lies outside the
            // tetrahedron.
            double[] N = new double[4];
            double xi = localPoint.X;
            double eta = localPoint.Y;
            double zeta = localPoint.Z;
            N[0] = 1 - xi - eta - zeta;
            N[1] = xi;
            N[2] = eta;
            N[3] = zeta;
            return N;
        }

        /// <summary>
        /// returns the global point in xi, eta, zeta local coordinates via newton-raphson iterations
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="globalPoint"></param>
        /// <returns></returns>
        public static Point3D GlobalToSolidElement10Local(Point3D[] nodes, Point3D globalPoint)
        {
            // Requires at least ten nodes, in the order used by GetSolidElement10ShapeFunctions.
            int numNodes = 10;
            double[,] X = new double[3, numNodes];
            for (int i = 0; i < numNodes; i++) // this is the points array
            {
                Point3D node = nodes[i];
                X[0, i] = node.X;
                X[1, i] = node.Y;
                X[2, i] = node.Z;
            }
            Point3D basis = nodes[0]; // translate everything basis is from here
            for (int i = 0; i < numNodes; i++)
            {
                X[0, i] -= basis.X;
                X[1, i] -= basis.Y;
                X[2, i] -= basis.Z;
            }
            double[] N = new double[numNodes];
            double[,] dNdxi = new double[numNodes, 3];

            // create Newton-Raphson scheme with guess
            Vector3D dist = new Vector3D(basis, globalPoint);
            // (0.25,0.25,0.25) is the natural-coordinate centroid, a start that sits inside the
            // element whatever the target.
            Vector3D xi = new Vector3D(0.25, 0.25, 0.25); // initial guess
            Point3D NewtonMethodPnt = new Point3D(xi[0], xi[1], xi[2]);

            double Tol = 1e-5;
            for (int i = 0; i < 15; i++)
            {
                // The rows of dNdxi are the derivatives of those functions with respect to the
                // point's X, Y and Z (columns 0–2). Because the shape functions read X as their
                // "zeta", row 1 depends on a = X, and so on.
                N = GetSolidElement10ShapeFunctions(NewtonMethodPnt);
                double a = xi[0];
                double b = xi[1];
                double g = xi[2];
                dNdxi[0, 0] = -3 + 4 * (b + g + a); dNdxi[0, 1] = -3 + 4 * (a + b + g); dNdxi[0, 2] = -3 + 4 * (a + b + g);
                dNdxi[1, 0] = 4 * a - 1; dNdxi[1, 1] = 0; dNdxi[1, 2] = 0;
                dNdxi[2, 0] = 0; dNdxi[2, 1] = 4 * b - 1; dNdxi[2, 2] = 0;
                dNdxi[3, 0] = 0; dNdxi[3, 1] = 0; dNdxi[3, 2] = 4 * g - 1;
                dNdxi[4, 0] = 4 * (1 - 2 * a - b - g); dNdxi[4, 1] = -4 * a; dNdxi[4, 2] = -4 * a;
                dNdxi[5, 0] = 4 * b; dNdxi[5, 1] = 4 * a; dNdxi[5, 2] = 0;
                dNdxi[6, 0] = -4 * b; dNdxi[6, 1] = 4 * (1 - a - 2 * b - g); dNdxi[6, 2] = -4 * b;
                dNdxi[7, 0] = -4 * g; dNdxi[7, 1] = -4 * g; dNdxi[7, 2] = 4 * (1 - a - b - 2 * g);
                dNdxi[8, 0] = 4 * g; dNdxi[8, 1] = 0; dNdxi[8, 2] = 4 * a;
                dNdxi[9, 0] = 0; dNdxi[9, 1] = 4 * g; dNdxi[9, 2] = 4 * b;

                // x_old is the position of the current iterate relative to node 0, and dxdxi is
                // the 3×3 Jacobian.
                double[] x_old = Matrix.Multiply(X, N);
                double[,] dxdxi = Matrix.Multiply(X, dNdxi);
                double[,] J_inverse;
                // The success flag of Inverse3 is not checked here; only the size of the returned
                // array is examined next.
                Matrix.Inverse3(dxdxi, out J_inverse);
                // When the returned array does not hold exactly nine entries, only its top-left
                // 3×3 block is kept, so the Newton step multiplies by a 3×3 matrix.
                if (dxdxi.Length != J_inverse.Length)
                {
                    double[,] temp = new double[3, 3];
                    for (int m = 0; m < 3; m++)
                    {
                        for (int n = 0; n < 3; n++)
                        {
                            temp[m, n] = J_inverse[m, n];
                        }
                    }
                    J_inverse = temp;
                }

                Vector3D xi_old = new Vector3D(xi.X, xi.Y, xi.Z);
                // The residual uses dist, which is also relative to node 0, so it matches the
                // translated X.
                double[] delta_x = new double[3] { dist.X - x_old[0], dist.Y - x_old[1], dist.Z - x_old[2] };
                double[] product_inverted_N = Matrix.Multiply(J_inverse, delta_x);
                xi.X = xi_old.X + product_inverted_N[0];
                xi.Y = xi_old.Y + product_inverted_N[1];
                xi.Z = xi_old.Z + product_inverted_N[2];
                NewtonMethodPnt.X = xi[0];
                NewtonMethodPnt.Y = xi[1];
                NewtonMethodPnt.Z = xi[2];

                //convergence
                if (Math.Abs(xi.Length - xi_old.Length) < Tol)
                    break;

                // update xi if not yet converged (copy vector)
                xi_old = xi;
            }
            // NewtonMethodPnt is updated before the convergence test, so it holds the last
            // iterate. After 15 passes without convergence that iterate is returned unchanged.
            return NewtonMethodPnt;
        }

        /// <summary>
        /// Gets shape functions for a point in local coordinates
        /// 10 nodes
        /// </summary>
        /// <param name="localPoint"></param>
        /// <returns></returns>
        public static double[] GetSolidElement10ShapeFunctions(Point3D localPoint)
        {
            // The names are mapped in reverse, with xi reading Z and zeta reading X. Node 0 is the
            // natural origin, nodes 1, 2 and 3 lie at unit X, Y and Z, and mid-sides 4–9 sit on
            // edges 0–1, 1–2, 2–0, 0–3, 1–3 and 2–3. For example, at (0.5,0,0) N[4] = 1 and every
            // other entry is 0.
            double[] N = new double[10];
            double xi = localPoint.Z;
            double eta = localPoint.Y;
            double zeta = localPoint.X;
            double theta = 1 - zeta - eta - xi;
            N[0] = theta * (2 * theta - 1);
            N[1] = zeta * (2 * zeta - 1);
            N[2] = eta * (2 * eta - 1);
            N[3] = xi * (2 * xi - 1);
            N[4] = 4 * theta * zeta;
            N[5] = 4 * zeta * eta;
            N[6] = 4 * eta * theta;
            N[7] = 4 * theta * xi;
            N[8] = 4 * zeta * xi;
            N[9] = 4 * eta * xi;
            return N;
        }

        /// <summary>
        /// Linear barycentric interpolation in a 4-node tetrahedron, with node 3 as the origin.
        /// nodeVals and nodePts need at least four entries.
        /// </summary>
        public static double interpolateInTet(double [] nodeVals, Point3D[] nodePts, Point3D location)
        {
            // When all values are equal, that value is returned without touching the geometry,
            // even for a flat tetrahedron or a location outside it. NaN never compares equal, so
            // NaN input skips this shortcut.
            var singleValueTest = nodeVals[0];
            if (nodeVals.All(v => v == singleValueTest)) // all your values are the same, return that value
                return singleValueTest;

            double[] lambda = new double[4];

            // The columns are the edges from node 3 to nodes 0, 1 and 2. Inverting this matrix
            // turns the offset of location from node 3 into lambda0..lambda2.
            double[,] XTranslated = new double[3, 3];
            for (int col = 0; col < 3; col++)
            {
                XTranslated[0, col] = nodePts[col].X - nodePts[3].X;
                XTranslated[1, col] = nodePts[col].Y - nodePts[3].Y;
                XTranslated[2, col] = nodePts[col].Z - nodePts[3].Z;
            }

            double[,] invertedXTranslated;
            if (Matrix.Inverse3(XTranslated, out invertedXTranslated))
            {
                double sumFirstThreeLambdas = 0;
                for (int i = 0; i < 3; i++)
                {
                    lambda[i] = invertedXTranslated[i, 0] * (location.X - nodePts[3].X) +
                                invertedXTranslated[i, 1] * (location.Y - nodePts[3].Y) +
                                invertedXTranslated[i, 2] * (location.Z - nodePts[3].Z);
                    sumFirstThreeLambdas += lambda[i];
                }
                // For example, location = nodePts[3] gives lambda = (0,0,0,1), so the result is
                // nodeVals[3].
                lambda[3] = 1 - sumFirstThreeLambdas; // sum of baycentric coordinates is always one
            }
            else
            {
                // When the matrix cannot be inverted, the result falls back to the plain average
                // of the four values.
                for (int i = 0; i < 4; i++)
                {
                    lambda[i] = 1.0 / 4.0;
                }
            }

            double result = 0;
            for (int i = 0; i < 4; i++)
            {
                result += lambda[i] * nodeVals[i];
            }
            
            // Outside the tetrahedron some lambdas are negative, so the value is extrapolated.
            // Only results that are non-finite or at the double limits are replaced.
            if (!(double.MinValue < result && result < double.MaxValue))
            {
                result = double.MaxValue;
            }
            return result;
        }

        /// <summary>
        /// looks to see if any values in the vertices are the location. Then makes tetrahedrons out of the bigger tet (0-9) and punches in the stuff.
        /// </summary>
        /// <param name="location"></param>
        /// <param name="vertices"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static double interpolateTetSolid10Linear(Point3D location, Point3D[] vertices, double[] data)
        {
            // this is setup according to the diagram below
            // ID are 1 indexed
            //       3          =9
            //      * *         ** *
            //     *   *        *  *
            //   7*7   *5   id: 8*8  *6
            //   *       *          *   *
            //  0* * *4 * 2        4* * *5
            // 1           6      0 1      2
            int[][] vertexIds = new int[][] {
                new int[] { 0,4,6,7 },
                new int[] { 1,5,4,8 },
                new int[] { 2,6,5,9 },
                new int[] { 3,7,8,9 },
                new int[] {10,4,6,7 },
                new int[] {10,5,4,8 },
                new int[] {10,6,5,9 },
                new int[] {10,7,8,9 },
                new int[] {10,4,8,7 },
                new int[] {10,5,9,8 },
                new int[] {10,6,7,9 },
                new int[] {10,4,5,6 }
            };

            // Index 10 in the table stands for this centre point. Its position comes from all the
            // given vertices, while its value averages only the six mid-side values 4–9.
            Point3D barycenter = Geometer.pointSetAverage(vertices);
            double barycenterValue = (data[4] + data[5] + data[6] + data[7] + data[8] + data[9]) / 6;

            // double.MaxValue is returned when the location matches no node and no sub-tetrahedron
            // contains it.
            double ret = double.MaxValue;
            bool success = false;
            // A location within a tiny squared distance of a node takes that node's value
            // directly, so no containment test can miss a point sitting exactly on a node.
            for (int i = 0; i < vertices.Length; ++i)
            {
                if (Point3D.DistanceSquared(vertices[i], location) < 2.220446049250313e-16)
                { // location is actually vertex i so return vertex i's data
                    ret = data[i];
                    success = true;
                    break;
                }
            }

            Point3D[] pts = new Point3D[4];
            double[] vals = new double[4];
            // The twelve sub-tetrahedra are the four corner tetrahedra, each made of one corner
            // and its three adjacent mid-sides, and eight tetrahedra joining the centre to the
            // faces of the inner mid-side octahedron. The first one that accepts the location
            // wins, so the table order decides points on shared faces.
            for (int i = 0; i < 12 && !success; ++i) // make a bunch of tets, see if location is in any of them
            {
                for (int j = 0; j < 4; ++j)
                {
                    pts[j] = (vertexIds[i][j] == 10) ? barycenter : vertices[vertexIds[i][j]];
                    vals[j] = (vertexIds[i][j] == 10) ? barycenterValue : data[vertexIds[i][j]];
                }
                LORRAVIA.tetrahedron t = new LORRAVIA.tetrahedron(pts[0], pts[1], pts[2], pts[3]);
                if (t.inside(location, true))
                { // found it
                    ret = interpolateInTet(vals, pts, location);
                    success = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Interpolates with the shape functions of the 10 node solid element
        /// </summary>
        /// <param name="location"></param>
        /// <param name="vertices"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static double interpolateTetSolid10HighOrder(Point3D location, Point3D[] vertices, double[] data)
        {
            double ret;

            // This is the identity order, so data must already follow the node numbering of
            // GetSolidElement10ShapeFunctions.
            int[] vertexIndexes = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }; // changed to reflect solid elements
            Point3D[] pts = new Point3D[10];
            for (int i = 0; i < 10; ++i)
            {
                pts[i] = vertices[vertexIndexes[i]];
            }
            // The location is first mapped to natural coordinates by the Newton solve in
            // GlobalToSolidElement10Local, and the quadratic shape functions are then evaluated
            // there.
            double[] shapeFuncs = GetSolidElement10ShapeFunctions(GlobalToSolidElement10Local(pts, location));

            ret = 0;
            for (int i = 0; i < 10; ++i)
            {
                ret += shapeFuncs[i] * data[vertexIndexes[i]];
            }
            if (!(double.MinValue < ret && ret < double.MaxValue))
            {
                ret = double.MaxValue;
            }
            return ret;
        }

        #region Solid Interpolation
        /// <summary>
        /// Get node values for the given run (for all the nodes pertaining to the tet (4-10 nodes))
        /// </summary>
        /// <param name="elementID"></param>
        /// <param name="locations"></param>
        /// <param name="dataType"></param>
        /// <param name="values"></param>
        /// <param name="includeMidsideNodes"></param>
        /// <returns></returns>
        public static bool getElementNodeValues(int elementID, out Point3D[] locations, ulong dataType, out double[] values, bool includeMidsideNodes, 
            IMesh3D mesh, ResultsSolidsForStage results, ResultsSolidsForStage referenceResults, MaterialData material)
        {
            // find the nodes associated with this element at this stage
            var extantMeshNodes = mesh.GetElementAtStage(elementID - 1, results.OtherMaterialResults.CurrentStage);
            // elementID is 1-based while the mesh API takes 0-based indexes, hence the -1. Without
            // mid-side nodes only the first four, the corners, are read.
            int numNodes = includeMidsideNodes ? extantMeshNodes.Count : 4;
            locations = new Point3D[numNodes];
            
            for (int i = 0; i < numNodes; i++) // get locations for all the nodes in this element (4 or 10)
            {
                locations[i] = results.OtherMaterialResults.Cache.getMeshPoint((ulong)extantMeshNodes[i]);
            }

            values = new double[numNodes];
            // Without a material every node value is double.MaxValue, the same marker used for "no
            // value".
            if (material == null) // no values to calculate
            {
                for (int i = 0; i < numNodes; i++)
                {
                    values[i] = double.MaxValue;
                }
            } else
            {
                bool isExtraElasticMaterial = results.OtherMaterialResults.Cache.getIsExtraElasticMaterial(results.OtherMaterialResults.CurrentStage, elementID);  
                // The reference stage and SRF are null when no reference results are given;
                // otherwise they come from the reference results and are passed to every
                // getDataValue call.
                Stage referenceStage = referenceResults == null ? null : referenceResults.OtherMaterialResults.CurrentStage;
                SRFValue referenceSRF = referenceResults == null ? null : referenceResults.OtherMaterialResults.CurrentSRF;
                for (int i = 0; i < numNodes; i++)
                {
                    values[i] = results.getDataValue(elementID, (ulong)extantMeshNodes[i], dataType, material, isExtraElasticMaterial, referenceStage, referenceSRF);
                }
            }

            // Always reports true.
            return true;
        }

        /// <summary>
        /// Does the heavy linear interpolating for solid meshes. This method figures out if it's a 
        /// </summary>
        /// <param name="location">where you want your value interpolated</param>
        /// <param name="vertices">vertices you gotta interpolate things into</param>
        /// <param name="data">data for that vertex (total disps, shears, displacements, etc)</param>
        /// <param name="bMidSide">flag if it's a midside node</param>
        /// <returns>interpolated value</returns>
        public static double InterpolateForTetMeshSolidElement(Point3D location, Point3D[] vertices, double[] data, bool bMidSide)
        {
            // A true flag expects ten vertices and values; otherwise only the first four are used,
            // with linear interpolation.
            double result = double.MaxValue;
            if (bMidSide)
            {
                result = interpolateTetSolid10HighOrder(location, vertices, data);
            }
            else
            {
                Point3D[] points3D = new Point3D[4];
                double[] pointValues = new double[4];
                for (int i = 0; i < 4; i++)
                {
                    points3D[i] = vertices[i];
                    pointValues[i] = data[i];
                }

                result = interpolateInTet(pointValues, points3D, location);
            }
            return result;
        }

        /// <summary>
        /// Gets the value of a specific data interpolated on a solid element
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="results"></param>
        /// <param name="referenceResults"></param>
        /// <param name="dataType"></param>
        /// <param name="location"></param>
        /// <param name="elementHint"></param>
        /// <returns></returns>
        public static double getSolidValAtLocation(IMesh3D mesh, ResultsSolidsForStage results, ResultsSolidsForStage referenceResults, ulong dataType, Point3D location, ref int elementHint)
        {
            double result = double.MaxValue;

            // Find element
            int meshTetCount = mesh.Elements.Count;
            int elementID; // 1 indexed
            MaterialData material = null;
            // A positive hint is trusted as the containing 1-based element without any containment
            // check.
            if (0 < elementHint)
            {
                elementID = elementHint;
                string uidInGeometry = mesh.GetGeometryNodeUID(elementID - 1);
                material = ((GeometryNode)results.OtherMaterialResults.Cache.Project.RS3ModelGraph.getNodeFromID(uidInGeometry)).AppliedProperties[results.OtherMaterialResults.CurrentStage] as MaterialData;
            }
            else
            {
                // Elements connected to the location are tried first, which avoids the full scan
                // below in most cases.
                var cons = mesh.GetElementsConnectedToNode(location);
                elementID = -1;
                foreach (var con in cons) // see if you're looking at a hidden element that should be shown instead
                {
                    var aMesh = Geometer.getTetElementAsMeshEntity(mesh.Nodes, mesh.Elements, con); // 0 index
                    var containment = Geometer.InsideMesh(location, aMesh, -1); // -1 is pretty big when doing comparison asking to be inside mesh
                    // An interior hit with no material keeps searching. If no later candidate
                    // matches, elementID stays set, the full scan is skipped, and the result stays
                    // double.MaxValue.
                    if (containment == GeometricContainment.INTERIOR)
                    {
                        elementID = con + 1;
                        string uidInGeometry = mesh.GetGeometryNodeUID(con);
                        material = ((GeometryNode)results.OtherMaterialResults.Cache.Project.RS3ModelGraph.getNodeFromID(uidInGeometry)).AppliedProperties[results.OtherMaterialResults.CurrentStage] as MaterialData;
                        if (material == null)
                            continue;
                        break;
                    }
                    else if (containment == GeometricContainment.BOUNDARY)
                    {
                        elementID = con + 1;
                        string uidInGeometry = mesh.GetGeometryNodeUID(con);
                        material = ((GeometryNode)results.OtherMaterialResults.Cache.Project.RS3ModelGraph.getNodeFromID(uidInGeometry)).AppliedProperties[results.OtherMaterialResults.CurrentStage] as MaterialData;
                        break;
                    }
                }
                // The fallback scans every element in 1-based order, using the same interior and
                // boundary rules.
                if (elementID == -1)
                {
                    elementID = 1;
                    for (; elementID <= meshTetCount; ++elementID)
                    {
                        var aMesh = Geometer.getTetElementAsMeshEntity(mesh.Nodes, mesh.Elements, elementID - 1); // 0 index
                        GeometricContainment containment = Geometer.InsideMesh(location, aMesh, -1); // -1 is pretty big when doing comparison asking to be inside mesh
                        if (containment == GeometricContainment.INTERIOR)
                        {
                            string uidInGeometry = mesh.GetGeometryNodeUID(elementID - 1);
                            material = ((GeometryNode)results.OtherMaterialResults.Cache.Project.RS3ModelGraph.getNodeFromID(uidInGeometry)).AppliedProperties[results.OtherMaterialResults.CurrentStage] as MaterialData;
                            if (material == null)
                                continue;
                            break;
                        }
                        else if (containment == GeometricContainment.BOUNDARY)
                        {
                            string uidInGeometry = mesh.GetGeometryNodeUID(elementID - 1);
                            material = ((GeometryNode)results.OtherMaterialResults.Cache.Project.RS3ModelGraph.getNodeFromID(uidInGeometry)).AppliedProperties[results.OtherMaterialResults.CurrentStage] as MaterialData;
                            break;
                        }
                    }
                    // Running past the last element means nothing contained the location.
                    if (elementID == meshTetCount + 1)
                        elementID = -1;
                }
            }

            if (elementID != -1 && material != null) // found an element
            {
                Point3D[] points3D;
                double[] pointValues;
                // Mid-side nodes are requested, so the count returned by the mesh (10 or not)
                // chooses high-order or linear interpolation.
                getElementNodeValues(elementID, out points3D, dataType, out pointValues, true, mesh, results, referenceResults, material);
                result = InterpolateForTetMeshSolidElement(
                    location,
                    points3D,
                    pointValues,
                    points3D.Length == 10
                    );

                // Strength factor results are capped at 100.
                if (dataType == (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRENGTH_FACTOR)
                    result = Math.Min(result, 100.0);
            }

            // The hint is written back only when the caller gave none. It may receive -1, which
            // the next call treats as "no hint" and searches again.
            if (elementHint <= 0)
                elementHint = elementID;
            return result;
        }
        #endregion

    }
}

/*
 * Interpolates scalar nodal values at a point inside tetrahedral elements, with helpers for edges
 * and triangles. A 4-node tet uses barycentric weights from a single 3x3 inverse. A 10-node
 * quadratic tet is handled in one of two ways: Newton-Raphson maps the global point to local
 * coordinates and the quadratic shape functions weight the data, or the tet is split into 12
 * linear sub-tets. InterpolateForTetMeshSolidElement picks between the quadratic route and the
 * 4-node route. double.MaxValue, or Point3D.MaxValue for the mapping, signals that no usable value
 * was found.
 */
using LORRAVIA;
using devDept.Geometry;
using devDept.Graphics;
using System;

namespace Examine3
{
    public class Interpolator
    {
        //Solid elements
        //A tet with 4 vertices
        public static Point3D GlobalToSolidElement4Local(Point3D[] nodes, Point3D globalPoint)
        {
            int numOfPoints = 4;
            double[,] mat = new double[3, numOfPoints];
            Point3D originPt = nodes[0];
            double[,] ainv;
            double[,] dermat = new double[numOfPoints, 3];
            double[] pointerList;
            Point3D localPt;
            for (int i = 0; i < numOfPoints; i++)
            {
                Point3D currPt = nodes[i];
                mat[0, i] = currPt.X;
                mat[1, i] = currPt.Y;
                mat[2, i] = currPt.Z;
            }
            // Shifting every column by node 0 makes its column zero, so the mapping below works on
            // offsets from node 0.
            for (int i = 0; i < numOfPoints; i++)
            {
                mat[0, i] -= originPt.X;
                mat[1, i] -= originPt.Y;
                mat[2, i] -= originPt.Z;
            }
            // Each column holds the derivatives of the four linear shape functions for one local
            // axis, so mat*dermat is a 3x3 Jacobian whose columns are nodes[1]-nodes[0],
            // nodes[2]-nodes[0] and nodes[3]-nodes[0].
            dermat[0, 0] = -1; dermat[1, 0] = 1; dermat[2, 0] = 0; dermat[3, 0] = 0;
            dermat[0, 1] = -1; dermat[1, 1] = 0; dermat[2, 1] = 1; dermat[3, 1] = 0;
            dermat[0, 2] = -1; dermat[1, 2] = 0; dermat[2, 2] = 0; dermat[3, 2] = 1;
            pointerList = new double[] { globalPoint.X - originPt.X, globalPoint.Y - originPt.Y, globalPoint.Z - originPt.Z };
            // The linear map is exact, so a single inverse gives the local point; for the unit tet
            // the Jacobian is the identity and global (0.2,0.3,0.1) maps to local (0.2,0.3,0.1); a
            // flat tet has no inverse and yields Point3D.MaxValue.
            if (Matrix.Inverse3(Matrix.Multiply(mat, dermat), out ainv))
            {
                localPt = new Point3D(Matrix.Multiply(ainv, pointerList));
            }
            else
            {
                localPt = Point3D.MaxValue;
            }
            return localPt;
        }
        public static double[] GetSolidElement4ShapeFunctions(Point3D localPoint)
        {
            double[] shapeFunVal = new double[4];
            double x = localPoint.X;
            double y = localPoint.Y;
            double z = localPoint.Z;
            // These sum to 1 everywhere; at local (0.2,0.3,0.1) they are 0.4, 0.2, 0.3 and 0.1.
            shapeFunVal[0] = 1 - x - y - z;
            shapeFunVal[1] = x;
            shapeFunVal[2] = y;
            shapeFunVal[3] = z;
            return shapeFunVal;
        }
        //Solid Element with a 10 node tet
        public static Point3D GlobalToSolidElement10Local(Point3D[] nodes, Point3D globalPoint) //Reversed Newton-Raphson algorithm to find the local point From global point
        {
            // Nodes 0-3 are vertices; the shape functions place mid-side node 4 on edge 0-1, 5 on
            // 1-2, 6 on 0-2, 7 on 0-3, 8 on 1-3 and 9 on 2-3.
            int numOfPoints = 10;
            double[,] mat = new double[3, numOfPoints];
            Point3D originPt = nodes[0];
            double[] shapeFunctionVal = new double[numOfPoints];
            double[,] derMat = new double[numOfPoints, 3];
        
            for (int i = 0; i < numOfPoints; i++)
            {
                Point3D currPt = nodes[i];
                mat[0, i] = currPt.X;
                mat[1, i] = currPt.Y;
                mat[2, i] = currPt.Z;
            }
            for (int i = 0; i < numOfPoints; i++)
            {
                mat[0, i] -= originPt.X;
                mat[1, i] -= originPt.Y;
                mat[2, i] -= originPt.Z;
            }

            // The target is taken relative to node 0 so it can be compared with the shifted mat
            // columns.
            Vector3D leftMat = new Vector3D(originPt,globalPoint);
            // Newton starts at the element centroid in local coordinates.
            Vector3D localPoint = new Vector3D(0.25, 0.25, 0.25); 
            Point3D localPt = new Point3D(localPoint[0], localPoint[1], localPoint[2]);
            double err = 1.0e-5;

            // At most 15 steps are taken; if the loop ends without meeting the test, the last
            // estimate is still returned.
            for(int i = 0; i < 15; i++) // 15 iterations or convergence
            {
                shapeFunctionVal = GetSolidElement10ShapeFunctions(localPt);
                double x = localPoint[0], y = localPoint[1], z = localPoint[2];
                // Row i holds dN_i/dx, dN_i/dy and dN_i/dz of the quadratic shape functions at the
                // current estimate; for example, dN0/dx = -3 + 4(x+y+z).
                derMat[0, 0] = -3 + 4 * (y + z + x); derMat[1, 0] = 4 * x - 1;  derMat[2, 0] = 0;  derMat[3, 0] = 0;  derMat[4, 0] = 4 * (1 - 2 * x - y - z); derMat[5, 0] = 4 * y;  derMat[6, 0] = -4 * y;  derMat[7, 0] = -4 * z;  derMat[8, 0] = 4 * z; derMat[9, 0] = 0;
                derMat[0, 1] = -3 + 4 * (x + y + z); derMat[1, 1] = 0;  derMat[2, 1] = 4 * y - 1;  derMat[3, 1] = 0;  derMat[4, 1] = -4 * x; derMat[5, 1] = 4 * x;  derMat[6, 1] = 4 * (1 - x - 2 * y - z);  derMat[7, 1] = -4 * z;  derMat[8, 1] = 0;  derMat[9, 1] = 4 * z;
                derMat[0, 2] = -3 + 4 * (x + y + z); derMat[1, 2] = 0;  derMat[2, 2] = 0;  derMat[3, 2] = 4 * z - 1;  derMat[4, 2] = -4 * x; derMat[5, 2] = 0;  derMat[6, 2] = -4 * y;  derMat[7, 2] = 4 * (1 - x - y - 2 * z); derMat[8, 2] = 4 * x; derMat[9, 2] = 4 * y;
                // Current estimate mapped to a global offset from node 0.
                double[] pointerList = Matrix.Multiply(mat, shapeFunctionVal); 
                var jacobianMatrix = Matrix.Multiply(mat, derMat);
                // The success flag of Inverse3 is not read here.
                Matrix.Inverse3(jacobianMatrix, out double[,] inverseJac);
                // If the inverse does not have the Jacobian's nine entries, only its leading 3x3
                // block is kept so that the multiply below gets a 3x3 matrix.
                if (jacobianMatrix.Length != inverseJac.Length)
                {
                    double[,] matchJacobianMatrix = new double[3, 3];
                    for (int r = 0; r < 3; r++)
                    {
                        for (int c = 0; c < 3; c++)
                        {
                            matchJacobianMatrix[r, c] = inverseJac[r, c];
                        }
                    }
                    inverseJac = matchJacobianMatrix;
                }
                Vector3D previousLocalPointer = new Vector3D(localPoint.X, localPoint.Y, localPoint.Z);
                // Residual between the target offset and the offset of the current estimate.
                double[] localPointerHolder = { leftMat.X - pointerList[0], leftMat.Y - pointerList[1], leftMat.Z - pointerList[2] };
                var finalLocalMultiply = Matrix.Multiply(inverseJac, localPointerHolder);
                // Newton update: new local = old local + J^-1 * residual.
                localPoint.X = previousLocalPointer.X + finalLocalMultiply[0];
                localPoint.Y = previousLocalPointer.Y + finalLocalMultiply[1];
                localPoint.Z = previousLocalPointer.Z + finalLocalMultiply[2];
                localPt.X = localPoint[0]; localPt.Y = localPoint[1]; localPt.Z = localPoint[2];
                // Iteration stops once the length of the local vector changes by less than err
                // between steps.
                if (Math.Abs(localPoint.Length - previousLocalPointer.Length) < err)
                {
                    break;
                }
                previousLocalPointer = localPoint;
            }

            return localPt;
        }
        /// <summary>
        /// Vertex functions are 1 at their own vertex and 0 at the other nodes. At the centroid
        /// (0.25,0.25,0.25) each vertex value is -0.125 and each mid-side value is 0.25, so the ten
        /// sum to 1.
        /// </summary>
        public static double[] GetSolidElement10ShapeFunctions(Point3D localPoint) 
        {
            double[] shapeFunctionList = new double[10];
            double z = localPoint.Z;
            double y = localPoint.Y;
            double x = localPoint.X;
            double xyz = 1 - x - y - z;

            //actual shape coordinates
            shapeFunctionList[0] = xyz * ( 2 * xyz - 1);
            shapeFunctionList[1] = x * (2 * x - 1);
            shapeFunctionList[2] = y * (2 * y - 1);
            shapeFunctionList[3] = z * (2 * z - 1);
            shapeFunctionList[4] = 4 * xyz * x;
            shapeFunctionList[5] = 4 * x * y;
            shapeFunctionList[6] = 4 * y * xyz;
            shapeFunctionList[7] = 4 * xyz * z;
            shapeFunctionList[8] = 4 * x * z;
            shapeFunctionList[9] = 4 * y * z;


            return shapeFunctionList;
        }
        // Interpolate value along an edge
        public static double interpolateOnEdge(double[] nodeVals, Point3D[] nodePts, Point3D location)
        {
            // Linear interpolation that uses the straight-line distance from node1, so a point off
            // the edge still gets a value. Example: values 10 and 30 on a 4-unit edge give 15 at
            // distance 1.
            Point3D node1 = nodePts[0];
            double nodeVal1 = nodeVals[0];
            Point3D node2 = nodePts[1];
            double nodeVal2 = nodeVals[1];

            Vector3D nodeVect = new Vector3D(node1, node2);
            double result = double.MaxValue;
            // Edges shorter than the tolerance have no usable direction, so the two values are
            // averaged instead.
            if (nodeVect.Length > -1.490116119385E-08 && nodeVect.Length < 1.490116119385E-08)
            {
                result = (nodeVal1 + nodeVal2) / 2;
            }
            else
            {
                result = ((nodeVal2 - nodeVal1) / nodeVect.Length) * node1.DistanceTo(location) + nodeVal1;
            }
            return result;
        }
        // Interpolate value within a planar triangle - perform all the calcs in 2D
        public static double interpolateInTri(double[] nodeVals, Point3D[] nodePts, Point3D location)
        {
            // Project the 3 tet nodes and the location onto the tet plane
            Point2D[] tetNode2d = new Point2D[3];

            // Project the tetrahedron nodes and location onto the planar triangle
            Plane proj_plane = new Plane(nodePts[0], nodePts[1], nodePts[2]);
            // The three nodes and the location are projected into the plane's 2D coordinates so
            // that the barycentric formulas below work in 2D.
            for (int i = 0; i < 3; i++)
            {
                tetNode2d[i] = proj_plane.Project(nodePts[i]);
            }
            Point2D location2d = proj_plane.Project(location);

            // Calculate the mapping coords relative to the 3 tet nodes 
            double[] mappingCoords = new double[3];
            // den is twice the signed area of the projected triangle; collinear nodes make it
            // zero, and the resulting NaN or infinity is caught after the weighted sum.
            double den = ((tetNode2d[1].Y - tetNode2d[2].Y) * (tetNode2d[0].X - tetNode2d[2].X) +
                  (tetNode2d[2].X - tetNode2d[1].X) * (tetNode2d[0].Y - tetNode2d[2].Y));
            mappingCoords[0] = ((tetNode2d[1].Y - tetNode2d[2].Y) * (location2d.X - tetNode2d[2].X) +
                 (tetNode2d[2].X - tetNode2d[1].X) * (location2d.Y - tetNode2d[2].Y)) / den;
            mappingCoords[1] = ((tetNode2d[2].Y - tetNode2d[0].Y) * (location2d.X - tetNode2d[2].X) +
                  (tetNode2d[0].X - tetNode2d[2].X) * (location2d.Y - tetNode2d[2].Y)) / den;
            // The weights sum to 1, so the third follows from the other two; for weights 0.2, 0.3,
            // 0.5 and values 10, 20, 30 the result is 23.
            mappingCoords[2] = 1.0 - mappingCoords[0] - mappingCoords[1];

            // Calculate the weighted value within the tet
            double result = 0.0;
            for (int i = 0; i < 3; i++)
            {
                result += mappingCoords[i] * nodeVals[i];
            }

            // Check whether result is NaN
            if (!(double.MinValue < result && result < double.MaxValue))
            {
                // The range test is false for NaN, for either infinity and for double.MaxValue
                // itself, so all of these return double.MaxValue.
                result = double.MaxValue;
            }
            return result;
        }
        // Interpolate value within a tetrahedron
        public static double interpolateInTet(double[] nodeVals, Point3D[] nodePts, Point3D location)
        {
            double[] mappingCoords = new double[4];
            // Calculate the mapping coords relative to the 4 tet nodes 
            double[,] coordMat = new double[3, 3];
            // Columns are the edge vectors from node 3 to nodes 0, 1 and 2, so the inverse turns
            // (location - node3) into the first three barycentric weights.
            for (int i = 0; i < 3; i++)
            {
                coordMat[0, i] = nodePts[i].X - nodePts[3].X;
                coordMat[1, i] = nodePts[i].Y - nodePts[3].Y;
                coordMat[2, i] = nodePts[i].Z - nodePts[3].Z;
            }
            double[,] coordMatInv;
            if (devDept.Geometry.Matrix.Inverse3(coordMat, out coordMatInv))
            {
                double tempSum3 = 0.0;
                for (int i = 0; i < 3; i++)
                {
                    mappingCoords[i] =
                        (coordMatInv[i, 0] * (location.X - nodePts[3].X)) +
                        (coordMatInv[i, 1] * (location.Y - nodePts[3].Y)) +
                        (coordMatInv[i, 2] * (location.Z - nodePts[3].Z));
                    tempSum3 += mappingCoords[i];
                }
                // The fourth weight makes the total 1; a location exactly at node 0 gives weights
                // (1,0,0,0) and returns nodeVals[0].
                mappingCoords[3] = 1.0 - tempSum3;
            }
            else
            {
                // A degenerate tet falls back to equal weights, which is the plain average of the
                // four values.
                for (int i = 0; i < 4; i++)
                {
                    mappingCoords[i] = 1.0 / 4.0;
                }
            }

            // Calculate the weighted value within the tet
            double result = 0.0;
            for (int i = 0; i < 4; i++)
            {
                result += mappingCoords[i] * nodeVals[i];
            }

            // Check whether result is NaN
            if (!(double.MinValue < result && result < double.MaxValue))
            {
                // Overflow or NaN from the weights is reported as double.MaxValue.
                result = double.MaxValue;
            }
            return result;
        }
        //Data distributed at vertices and mid-side nodes, with vertices weighted to contribute 1/6 of value and mid-side to contribute 1/3 of value
        public static double interpolateTetSolid10Linear(Point3D location, Point3D[] vertices, double[] data)
        {
            // Return value at a location in a solid tetrahedral mesh 
            int[][] tetDivision = { new int[] { 0, 4, 6, 7 }, new int[] { 1, 5, 4, 8 }, new int[] { 2, 6, 5, 9 },
                new int[] { 3, 7, 8, 9 }, new int[] { 10, 4, 6, 7 }, new int[] { 10, 5, 4, 8 }, new int[] { 10, 6, 5, 9 },
                new int[] { 10, 7, 8, 9 }, new int[] { 10, 4, 8, 7 }, new int[] { 10, 5, 9, 8 }, new int[] { 10, 6, 7, 9 },
                new int[] { 10, 4, 5, 6} };
            // Index 10 in tetDivision stands for this centre point. The first four sub-tets are
            // the corner tets; the other eight join the centre to the inner triangles of the
            // faces, filling the central octahedron. When mid-side nodes sit at edge midpoints,
            // the average of all ten points equals the vertex centroid.
            Point3D mid_pt = LORRAVIA.Geometer.pointSetAverage(vertices);
            // The centre's value is the average of the six mid-side values.
            double mid_val = (data[4] + data[5] + data[6] + data[7] + data[8] + data[9]) / 6.0;
            double ret_val = double.MaxValue;
            bool solved = false;
            // A location within a tiny squared distance of any node takes that node's value
            // directly and skips the sub-tet search.
            for (int i = 0; i < vertices.Length; i++)
            {
                if (Point3D.DistanceSquared(vertices[i], location) < 2.220446049250313E-16)
                {
                    ret_val = data[i];
                    solved = true;
                    break;
                }
            }
            Point3D[] temp_pts = new Point3D[4];
            double[] temp_data = new double[4];
            // The first sub-tet whose inside test accepts the location is used; if none does,
            // ret_val stays double.MaxValue.
            for (int i = 0; i < 12 && !solved; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    temp_pts[j] = tetDivision[i][j] == 10 ? mid_pt : vertices[tetDivision[i][j]];
                    temp_data[j] = tetDivision[i][j] == 10 ? mid_val : data[tetDivision[i][j]];
                }
                tetrahedron temp_tet = new tetrahedron(temp_pts[0], temp_pts[1], temp_pts[2], temp_pts[3]);
                if (temp_tet.inside(location, true))
                {
                    ret_val = interpolateInTet(temp_data, temp_pts, location);
                    solved = true;
                    break;
                }
            }
            return ret_val;
        }
        //Data is distributed at vertices and mid-side nodes. Interpolation is done using a Reverse Newton-Raphson solution to convert global to local coordinates and then results are weighted according to the higher order equation.
        public static double interpolateTetSolid10HighOrder(Point3D location, Point3D[] vertices, double[] data)
        {
            // Return value at a location in a solid mesh split into 10 node quadratic tets 
            double ret_val;
            // An identity index map, so node i of the element is node i of the quadratic tet.
            int[] tetSubdivision = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            Point3D[] tetPts = new Point3D[10];
            for (int i = 0; i < 10; i++)
            {
                tetPts[i] = vertices[tetSubdivision[i]];
            }
            // The location is mapped to local coordinates by Newton-Raphson, and the quadratic
            // shape functions at that point become the weights.
            double[] shapeFunctions = GetSolidElement10ShapeFunctions(GlobalToSolidElement10Local(tetPts, location));
            // Calculate the weighted value within the tet
            ret_val = 0.0;
            for (int i = 0; i < 10; i++)
            {
                ret_val += shapeFunctions[i] * data[tetSubdivision[i]];
            }

            // Check whether result is NaN
            if (!(double.MinValue < ret_val && ret_val < double.MaxValue))
            {
                // NaN or overflow, for example from a singular Jacobian, is reported as
                // double.MaxValue.
                ret_val = double.MaxValue;
            }
            return ret_val;
        }
        public static double InterpolateForTetMeshSolidElement(Point3D location, Point3D[] vertices, double[] data, bool bMidSide)
        {
            double retVal = double.MaxValue;
            // bMidSide selects the 10-node quadratic route; otherwise only the first four entries
            // of vertices and data are used, as a linear tet.
            if (bMidSide)
            {
                retVal = interpolateTetSolid10HighOrder(location, vertices, data);
            }
            else
            {
                Point3D[] tetPts = new Point3D[4];
                double[] tetData = new double[4];
                for (int j = 0; j < 4; j++)
                {
                    tetPts[j] = vertices[j];
                    tetData[j] = data[j];
                }
                retVal = interpolateInTet(tetData, tetPts, location);
            }
            return retVal;
        }
    }
}

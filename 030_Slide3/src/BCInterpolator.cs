/*
 * Interpolates a scalar value at a 3D point from sample points that each carry a value. Initialize
 * copies the samples, rotates them about an in-plane axis when a plane fitted through them is
 * vertical, and triangulates them into triMesh. Interpolate_TINTriangulation applies the same
 * rotation to the query point and finds the first triangle that contains it within a tolerance. It
 * then blends the corner values with interpolateInTri or, for a point on an edge, with
 * interpolateOnEdge. The sample dictionary, the mesh, the rotation flag and the rotation are state
 * set by Initialize, so Initialize must run before any query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;


namespace Slide3
{
    public class BCInterpolator
    {
        /// <summary>
        /// Holds the triangulated samples and stays null if Initialize got fewer than three points.
        /// Interpolate looks up values by mesh vertex, so every vertex must equal one of the
        /// point_to_value keys.
        /// </summary>
        public Mesh triMesh;
        /// <summary>
        /// This is a private copy of the samples keyed by position; after a rotation the keys are
        /// the rotated positions.
        /// </summary>
        private Dictionary<Point3D, double> point_to_value;
        private bool isRotated;
        private devDept.Geometry.Rotation rotation;

        /// <summary>
        /// Leaves every field unset, and point_to_value stays null until Initialize runs, so a
        /// query before then throws.
        /// </summary>
        public BCInterpolator() 
        { 

        }

        public BCInterpolator(Dictionary<Point3D, double> input_point_to_value)
        {
            this.Initialize(input_point_to_value);
        }

        public void Initialize(Dictionary<Point3D, double> input_point_to_value)
        {
            // Each key is cloned so that the in-place TransformBy below moves only this object's
            // points and not the caller's.
            this.point_to_value = new Dictionary<Point3D, double>();
            foreach (KeyValuePair<Point3D, double> kvp in input_point_to_value)
            {
                this.point_to_value.Add(kvp.Key.Clone() as Point3D, kvp.Value);
            }

            // With fewer than three points no triangle can exist; the method returns with triMesh
            // as it was (null for a new instance), and Interpolate then returns false.
            if (this.point_to_value.Count() < 3)
                return;

            IList<Point3D> points = this.point_to_value.Keys.ToList();

            // really the only time we'd want rotation is when the points all lie on a plane
            // that isn't parallel to an XY plane... 
            // - fit a plane to the points
            this.isRotated = false;
            Vector3D normal = Utility.FitPlane(points).AxisZ;
            normal.Normalize();
            Vector3D myZ = new Vector3D(0, 0, 1);
            // - measure the angle between the plane normal and the Z axis
            // - if the plane is vertical, rotate the points about the axis perpendicular to both
            if (Math.Abs(Vector3D.Dot(myZ, normal)) < Math.Sqrt(2.220446049250313e-16))
            {
                // The test passes only when the normal is within about 1.49e-8 (the square root of
                // double machine epsilon) of perpendicular to Z, that is, when the fitted plane is
                // vertical; a plane tilted any further from vertical is triangulated unrotated.
                this.isRotated = true;

                // The axis is perpendicular to both Z and the normal, the pivot is the first
                // sample, and the angle is the one between Z and the normal, a right angle for an
                // exactly vertical plane.
                Vector3D axis = Vector3D.Cross(myZ, normal);
                Point3D pt = this.point_to_value.First().Key.Clone() as Point3D;
                double turnangle = Vector3D.AngleBetween(myZ, normal);

                this.rotation = new Rotation(turnangle, axis, pt);

                // The keys are copied to a list first because changing the dictionary while
                // enumerating it would throw. Each value is re-added under its rotated point, and
                // Add throws if two rotated points end up equal.
                List<Point3D> rotatedKeys = this.point_to_value.Keys.ToList();
                foreach (Point3D key in rotatedKeys)
                {
                    double val = point_to_value[key];
                    Point3D rotatedPt = key.Clone() as Point3D;
                    this.point_to_value.Remove(key);

                    rotatedPt.TransformBy(this.rotation);
                    this.point_to_value.Add(rotatedPt, val);
                }

                points = this.point_to_value.Keys.ToList();
            }

            // The mesh is built from the possibly rotated points; a null result leaves triMesh
            // null, which makes every later query return false.
            this.triMesh = UtilityEx.Triangulate(points, Mesh.natureType.Plain);
            if (this.triMesh != null)
            {
                this.triMesh.Regen(0.0);
            }
        }

        /// <summary>
        /// Returns true and the value at testPoint when a mesh triangle contains it, otherwise
        /// false with interpolatedValue left at Double.MaxValue. An epsilon of zero or less selects
        /// the default tolerance of about 1.49e-8, which every box, plane and edge test uses.
        /// </summary>
        public bool Interpolate_TINTriangulation(Point3D testPoint, out double interpolatedValue, double epsilon = -1.0)
        {
            bool success = false;

            interpolatedValue = Double.MaxValue;
            if (this.point_to_value.Count() < 3 || this.triMesh == null)
                return success;

            // The query point is cloned before rotating so the caller's point does not move; the
            // rotation puts it in the same frame as the stored keys and the mesh.
            Point3D testPt = testPoint.Clone() as Point3D;
            if (this.isRotated)
            {
                testPt.TransformBy(this.rotation);
            }

            double EPSILON = (0 < epsilon) ? epsilon : Math.Sqrt(2.220446049250313e-16);
            // NOTE the mesh is derived from a projection, so the entity boxMin and entityBoxMax are computed 
            // from the 2D projection!

            // bounding box precheck
            if ((this.triMesh.BoxMin.X - EPSILON <= testPt.X && testPt.X <= this.triMesh.BoxMax.X + EPSILON) &&
                (this.triMesh.BoxMin.Y - EPSILON <= testPt.Y && testPt.Y <= this.triMesh.BoxMax.Y + EPSILON) &&
                (this.triMesh.BoxMin.Z - EPSILON <= testPt.Z && testPt.Z <= this.triMesh.BoxMax.Z + EPSILON))
            {

                // Triangles are scanned in mesh order and the first one that accepts the point
                // wins, so a point on an edge shared by two triangles takes its value from the
                // earlier triangle.
                for (int i = 0; i < this.triMesh.Triangles.Length; i++)
                {
                    Point3D[] triPts = new Point3D[] { this.triMesh.Vertices[this.triMesh.Triangles[i].V1],
                                                       this.triMesh.Vertices[this.triMesh.Triangles[i].V2],
                                                       this.triMesh.Vertices[this.triMesh.Triangles[i].V3]};

                    // check the triangle bounding box first... because who knows how convex hull algorithms work?
                    Point3D triBoxMin = new Point3D(Math.Min(triPts[0].X, Math.Min(triPts[1].X, triPts[2].X)),
                                                    Math.Min(triPts[0].Y, Math.Min(triPts[1].Y, triPts[2].Y)),
                                                    Math.Min(triPts[0].Z, Math.Min(triPts[1].Z, triPts[2].Z)));
                    Point3D triBoxMax = new Point3D(Math.Max(triPts[0].X, Math.Max(triPts[1].X, triPts[2].X)),
                                                    Math.Max(triPts[0].Y, Math.Max(triPts[1].Y, triPts[2].Y)),
                                                    Math.Max(triPts[0].Z, Math.Max(triPts[1].Z, triPts[2].Z)));

                    // This cheap per-triangle box test skips the plane projection for triangles
                    // far from the point.
                    if ((triBoxMin.X - EPSILON <= testPt.X && testPt.X <= triBoxMax.X + EPSILON) &&
                        (triBoxMin.Y - EPSILON <= testPt.Y && testPt.Y <= triBoxMax.Y + EPSILON) &&
                        (triBoxMin.Z - EPSILON <= testPt.Z && testPt.Z <= triBoxMax.Z + EPSILON))
                    {

                        Plane triPlane = new Plane(triPts[0], triPts[1], triPts[2]);
                        Point2D xyPrimeTestPt = triPlane.Project(testPt);
                        // The point must lie within EPSILON of the triangle's plane; its
                        // projection onto that plane gives the 2D coordinates in which containment
                        // is tested.
                        if (triPlane.PointAt(xyPrimeTestPt).DistanceTo(testPt) < EPSILON)
                        {
                            Point2D[] xyPrimeTriPts = new Point2D[3];
                            xyPrimeTriPts[0] = triPlane.Project(triPts[0]);
                            xyPrimeTriPts[1] = triPlane.Project(triPts[1]);
                            xyPrimeTriPts[2] = triPlane.Project(triPts[2]);
                            if (Utility.PointInTriangle(xyPrimeTestPt.X, xyPrimeTestPt.Y,
                                xyPrimeTriPts[0].X, xyPrimeTriPts[0].Y,
                                xyPrimeTriPts[1].X, xyPrimeTriPts[1].Y,
                                xyPrimeTriPts[2].X, xyPrimeTriPts[2].Y))
                            {
                                // point is in triangle, interpolate
                                double[] vals = new double[] { point_to_value[triPts[0]], point_to_value[triPts[1]], point_to_value[triPts[2]] };
                                // Values are looked up by vertex, so a vertex that equals no key
                                // makes the lookup throw KeyNotFoundException.
                                Point3D[] pts = new Point3D[] { triPts[0], triPts[1], triPts[2] };
                                interpolatedValue = interpolateInTri(vals, pts, testPt);
                                success = true;
                                break;
                            }
                            else
                            {
                                // point might lie on an edge, check if its on any of the lines... 
                                for (int j = 0; j < 3; j++)
                                {
                                    // When PointInTriangle rejects the projected point, each edge
                                    // from j to (j+1)%3 (0-1, 1-2, 2-0) is tested with EPSILON, so
                                    // boundary points just outside the triangle still get a value.
                                    if (Utility.IsPointOnSegment(xyPrimeTestPt, xyPrimeTriPts[j], xyPrimeTriPts[(j + 1) % 3], EPSILON))
                                        {
                                            double[] vals = new double[] { point_to_value[triPts[j]], point_to_value[triPts[(j + 1) % 3]] };
                                            Point3D[] pts = new Point3D[] { triPts[j], triPts[(j + 1) % 3] };
                                            interpolatedValue = interpolateOnEdge(vals, pts, testPt);
                                            success = true;
                                            // This break leaves the edge loop; the triangle
                                            // loop is left just after it.
                                            break;
                                        }
                                }
                                // Carries the edge match out of the triangle loop.
                                if (success)
                                    break;
                            }
                        }
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// Does barycentric interpolation: the nodes and the location are projected onto the plane
        /// through the nodes, the first two weights come from the 2D coordinates divided by role
        /// (twice the signed area), and the third makes the weights sum to 1. For example,
        /// projected corners (0,0), (1,0) and (0,1) give role 1; location (0.25,0.25) then gives
        /// weights 0.5, 0.25 and 0.25, so values 10, 20 and 30 blend to 17.5.
        /// </summary>
        public static double interpolateInTri(double[] nodeVals, Point3D[] nodePts, Point3D location)
        {
            Point2D[] tri = new Point2D[3];
            Point2D loc;
            //more like project nodes to 2d triangle
            Plane myPlane = new Plane(nodePts[0], nodePts[1], nodePts[2]);
            for (int i = 0; i < 3; i++)
            {
                tri[i] = myPlane.Project(nodePts[i]);
            }
            //project loc to 2d. however many d it came in as.
            loc = myPlane.Project(location);

            double[] areaCoors = new double[3];
            double role;
            double retVal;
            role = (tri[1].Y - tri[2].Y) * (tri[0].X - tri[2].X) + (tri[2].X - tri[1].X) * (tri[0].Y - tri[2].Y);
            //Calculate a coordinate
            areaCoors[0] = ((tri[1].Y - tri[2].Y) * (loc.X - tri[2].X) + (tri[2].X - tri[1].X) * (loc.Y - tri[2].Y)) / role;
            //Calculate b coordinate
            areaCoors[1] = ((tri[2].Y - tri[0].Y) * (loc.X - tri[2].X) + (tri[0].X - tri[2].X) * (loc.Y - tri[2].Y)) / role;
            //Calculate c coordinate
            areaCoors[2] = 1 - areaCoors[0] - areaCoors[1];
            retVal = 0.0;
            for (int i = 0; i < 3; i++)
            {
                retVal = retVal + areaCoors[i] * nodeVals[i];
            }

            // A degenerate triangle makes role zero and the weights infinite or NaN. Such results
            // fail this range test and are returned as Double.MaxValue, the value the caller also
            // uses for no result.
            if (!(Double.MinValue < retVal && retVal < Double.MaxValue)) 
            {
                retVal = Double.MaxValue;
            }
            //return the combination
            return retVal;
        }


        /// <summary>
        /// Interpolates linearly from A toward B by the distance from A. For A=10, B=20, a length
        /// of 4 and a location 1 from A, the result is 10 + (10/4)*1 = 12.5. The distance is
        /// unsigned and the location is not projected onto the segment, so the caller's edge test
        /// must already place it there.
        /// </summary>
        public static double interpolateOnEdge(double[] nodeVals, Point3D[] nodePts, Point3D location)
        {
            Point3D ptA = nodePts[0];
            double valA = nodeVals[0];
            Point3D ptB = nodePts[1];
            double valB = nodeVals[1];

            Vector3D unitBA = new Vector3D(ptA, ptB);
            double returnVal = Double.MaxValue;
            // Endpoints closer than about 1.49e-8 are treated as one point and given the mean of
            // the two values, which avoids dividing by a near-zero length.
            if (unitBA.Length < 1.490116119385e-08 && unitBA.Length > -1.490116119385e-08)
            {
                returnVal = (valA + valB) / 2.0;
            }
            else
            {
                returnVal = ((valB - valA) / unitBA.Length) * ptA.DistanceTo(location) + valA;
            }

            return returnVal;
        }
    }
}

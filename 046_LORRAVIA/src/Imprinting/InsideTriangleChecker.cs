/*
 * Decides whether a second triangle lies within a first. It runs a bounding-box test, then checks
 * that each second-triangle vertex is within 1e-6 of the first triangle's plane, and then runs a
 * barycentric test on each of those vertices. InsideBoundingBoxChecker supplies box building and
 * box inclusion with a looser 1e-4 tolerance per axis.
 */
using devDept.Geometry;
using System;
using System.Linq;

namespace LORRAVIA.Imprinting
{
    public static class InsideTriangleChecker
    {
        /// <summary>
        /// Used both as the plane-distance tolerance and as the barycentric slack.
        /// </summary>
        private const double EPSILON = 1e-6;

        /// <summary>
        /// The t1 points form the containing triangle and the t2 points the triangle being tested.
        /// </summary>
        public static bool InsideTargetTriangle(Point3D t1Pt1, Point3D t1Pt2, Point3D t1Pt3,
                                                Point3D t2Pt1, Point3D t2Pt2, Point3D t2Pt3)
        {
            Point3D[] trianglePts = new Point3D[] { t1Pt1, t1Pt2, t1Pt3 };
            InsideBoundingBoxChecker.ObtainBoundingBoxFromVertices(trianglePts,
                                                                   out Point3D boundingMin,
                                                                   out Point3D boundingMax);

            // first compare the bounding box, this is a cheap test
            if (!InsideBoundingBoxChecker.VerticesInsideBoundingBox(trianglePts, boundingMin, boundingMax))
            {
                return false;
            }

            // then compare the first triangle's normal and all the vertices from the second triangle
            // this is costy
            if (!TrianglesCoplanar(t1Pt1, t1Pt2, t1Pt3, t2Pt1, t2Pt2, t2Pt3))
            {
                return false;
            }

            // finally test if the triangle is insde
            return PointInsideTriangle(t1Pt1, t1Pt2, t1Pt3, t2Pt1) &&
                   PointInsideTriangle(t1Pt1, t1Pt2, t1Pt3, t2Pt2) &&
                   PointInsideTriangle(t1Pt1, t1Pt2, t1Pt3, t2Pt3);
        }

        private static bool TrianglesCoplanar(Point3D t1pt1, Point3D t1pt2, Point3D t1pt3, 
                                              Point3D t2pt1, Point3D t2pt2, Point3D t2pt3)
        {
            // The normal is normalized, so the EPSILON test is a true distance from the
            // triangle's plane, independent of its area.
            Vector3D normal = Vector3D.Cross(t1pt2 - t1pt1, t1pt3 - t1pt1);
            normal.Normalize();
            // d makes the plane normal·x + d = 0; with normal (0,0,1) and t1pt1 at z = 2, d is -2,
            // and a point at z = 2.0000005 gives 5e-7, which passes.
            double d = -Vector3D.Dot(normal, t1pt1);

            return Math.Abs(Vector3D.Dot(normal, t2pt1) + d) < EPSILON && 
                   Math.Abs(Vector3D.Dot(normal, t2pt2) + d) < EPSILON && 
                   Math.Abs(Vector3D.Dot(normal, t2pt3) + d) < EPSILON;
        }

        private static bool PointInsideTriangle(Point3D tpt1, Point3D tpt2, Point3D tpt3, Point3D pt)
        {
            Vector3D v0 = new Vector3D(tpt2, tpt1);
            Vector3D v1 = new Vector3D(tpt3, tpt1);
            Vector3D v2 = new Vector3D(pt, tpt1);

            double dot00 = Vector3D.Dot(v0, v0);
            double dot01 = Vector3D.Dot(v0, v1);
            double dot11 = Vector3D.Dot(v1, v1);
            double dot20 = Vector3D.Dot(v2, v0);
            double dot21 = Vector3D.Dot(v2, v1);

            // denom is the Gram determinant of the two edge vectors; it is near zero when the
            // edges are parallel, so a degenerate triangle contains nothing.
            double denom = dot00 * dot11 - dot01 * dot01;
            if (Math.Abs(denom) < EPSILON)
                return false;

            // u and v are the coefficients of v2 in the basis v0, v1, solved from the dot products
            // by Cramer's rule.
            double u = (dot11 * dot20 - dot01 * dot21) / denom;
            double v = (dot00 * dot21 - dot01 * dot20) / denom;

            // Points on an edge or within EPSILON outside it count as inside.
            return u >= -EPSILON && v >= -EPSILON && (u + v) <= (1.0 + EPSILON);
        }
    }

    public static class InsideBoundingBoxChecker
    {
        /// <summary>
        /// Looser than the triangle tolerance, so boxes accept points up to 1e-4 beyond each face.
        /// </summary>
        private const double EPSILON = 0.0001;

        public static void ObtainBoundingBoxFromVertices(Point3D[] vertices,
                                                         out Point3D bboxMin,
                                                         out Point3D bboxMax)
        {
            if (vertices == null || vertices.Empty())
                throw new ArgumentException("Vertices cannot be null or empty");

            // Starting from the extreme values lets the first vertex overwrite every component.
            bboxMin = Point3D.MaxValue; 

            bboxMax = Point3D.MinValue;

            foreach (Point3D p in vertices)
            {
                bboxMin.X = Math.Min(bboxMin.X, p.X);
                bboxMin.Y = Math.Min(bboxMin.Y, p.Y);
                bboxMin.Z = Math.Min(bboxMin.Z, p.Z);

                bboxMax.X = Math.Max(bboxMax.X, p.X);
                bboxMax.Y = Math.Max(bboxMax.Y, p.Y);
                bboxMax.Z = Math.Max(bboxMax.Z, p.Z);
            }
        }

        public static bool VerticesInsideBoundingBox(Point3D[] vertices,
                                                     Point3D bboxMin,
                                                     Point3D bboxMax)
        {
            // An empty array passes, because All is true for no elements.
            return vertices.All(v => PointInsideBoundingBox(v, bboxMin, bboxMax));
        }

        public static bool PointInsideBoundingBox(Point3D pt,
                                                  Point3D bboxMin,
                                                  Point3D bboxMax)
        {
            return GreaterOrEqualBoundary(pt.X, bboxMin.X) && LessOrEqualBoundary(pt.X, bboxMax.X) &&
                   GreaterOrEqualBoundary(pt.Y, bboxMin.Y) && LessOrEqualBoundary(pt.Y, bboxMax.Y) &&
                   GreaterOrEqualBoundary(pt.Z, bboxMin.Z) && LessOrEqualBoundary(pt.Z, bboxMax.Z);
        }

        private static bool GreaterOrEqualBoundary(double val, double boundary)
        {
            // With boundary 1 and val 0.99995 the difference is 5e-5, within EPSILON, so the value
            // still counts as inside.
            return EqualBoundary(val, boundary) || val >= boundary;
        }

        private static bool LessOrEqualBoundary(double val, double boundary)
        {
            return EqualBoundary(val, boundary) || val <= boundary;
        }

        private static bool EqualBoundary(double val, double boundary) => Math.Abs(val - boundary) <= EPSILON;
    }
}

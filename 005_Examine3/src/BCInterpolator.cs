/*
 * Builds a triangulated mesh over points that carry scalar values, and answers value queries at
 * other points by finding the triangle or edge that holds them. Initialize copies the point/value
 * pairs, fits a plane, and if the points stand vertical rotates them before triangulating.
 * Interpolate_TINTriangulation applies the same rotation to the query point, then narrows the
 * triangles by padded bounding boxes, distance to plane, and an inside or on-edge test, and hands
 * the matching vertex values to Interpolator. point_to_value, isRotated and rotation are written
 * by Initialize and read by the query, so Initialize must run first. Dispose releases the mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Examine3
{
    public class BCInterpolator : IDisposable
    {
        /// <summary>
        /// Assigned only when Initialize receives at least three points and triangulation returns a
        /// mesh.
        /// </summary>
        public Mesh triMesh;
        /// <summary>
        /// When isRotated is true, the keys hold rotated positions, not the caller's.
        /// </summary>
        private Dictionary<Point3D, double> point_to_value;
        private bool isRotated;
        private Rotation rotation;
        private bool _objectDisposed;

        public BCInterpolator()
        {
        }

        public BCInterpolator(Dictionary<Point3D, double> input_point_to_value)
        {
            Initialize(input_point_to_value);
        }

        ~BCInterpolator()
        {
            Dispose(false);
        }

        public void Initialize(Dictionary<Point3D, double> input_point_to_value)
        {
            // A fresh dictionary is built on every call, and keys are cloned so the rotation below
            // moves copies rather than the caller's points.
            point_to_value = new Dictionary<Point3D, double>();
            foreach (KeyValuePair<Point3D, double> p2v in input_point_to_value)
                point_to_value.Add(p2v.Key.Clone() as Point3D, p2v.Value);

            // With fewer than three points the method returns before any rotation or
            // triangulation, and the query returns false because it checks Count.
            if (point_to_value.Count < 3)
                return;

            var pts = point_to_value.Keys.ToList();

            isRotated = false;
            Vector3D normal_ori = Utility.FitPlane(pts).AxisZ;
            normal_ori.Normalize();
            Vector3D normal_z = new Vector3D(0, 0, 1);
            // Rotation only happens when the fitted plane normal is within about sqrt(2^-52) of
            // perpendicular to Z, meaning the points stand vertical. Any tilt beyond that is
            // triangulated unrotated.
            if (Math.Abs(Vector3D.Dot(normal_z, normal_ori)) < Math.Sqrt(Math.Pow(2, -52)))
            {
                isRotated = true;
                Vector3D axis = Vector3D.Cross(normal_z, normal_ori);
                // The rotation pivots on the first key, so that point keeps its position.
                Point3D origin = point_to_value.First().Key.Clone() as Point3D;
                double angle = Vector3D.AngleBetween(normal_z, normal_ori);
                rotation = new Rotation(angle, axis, origin);
                // Iterating a list snapshot lets keys be removed and re-added mid-loop; Add throws
                // if two rotated points become equal keys.
                foreach (Point3D pt in point_to_value.Keys.ToList())
                {
                    double val = point_to_value[pt];
                    var cloned = pt.Clone() as Point3D;
                    point_to_value.Remove(pt);
                    cloned.TransformBy(rotation);
                    point_to_value.Add(cloned, val);
                }

                // The keys are re-read so triangulation works on rotated positions.
                pts = point_to_value.Keys.ToList();
            }

            triMesh = UtilityEx.Triangulate(pts, Mesh.natureType.Smooth);
            if (triMesh != null)
                triMesh.Regen(0);
        }

        public bool Interpolate_TINTriangulation(Point3D testPoint, out double interpolatedValue, double epsilon = -1)
        {
            bool result = false;
            // double.MaxValue stays as the output whenever the method returns false.
            interpolatedValue = double.MaxValue;

            if (point_to_value.Count() < 3 || triMesh == null)
                return result;

            Point3D pt = testPoint.Clone() as Point3D;
            // The query point must be in the same frame as the mesh vertices, or the box and plane
            // tests compare unrelated coordinates.
            if (isRotated)
                pt.TransformBy(rotation);

            // A non-positive epsilon falls back to sqrt(2^-52), about 1.5e-8, used as box
            // padding, distance-to-plane and distance-to-edge tolerance.
            var ep = 0 < epsilon ? epsilon : Math.Sqrt(Math.Pow(2, -52));
            // A point outside the whole mesh box, padded by ep, skips the triangle loop and
            // returns false.
            if (triMesh.BoxMin.X - ep <= pt.X && pt.X <= triMesh.BoxMax.X + ep &&
                triMesh.BoxMin.Y - ep <= pt.Y && pt.Y <= triMesh.BoxMax.Y + ep &&
                triMesh.BoxMin.Z - ep <= pt.Z && pt.Z <= triMesh.BoxMax.Z + ep)
            {
                for (int i = 0; i < triMesh.Triangles.Length; ++i)
                {
                    // These vertex positions double as dictionary keys below, so each must equal a
                    // key in point_to_value or the lookup throws KeyNotFoundException.
                    Point3D[] pts = new Point3D[] { triMesh.Vertices[triMesh.Triangles[i].V1], triMesh.Vertices[triMesh.Triangles[i].V2], triMesh.Vertices[triMesh.Triangles[i].V3] };

                    Point3D minBox = new Point3D(Math.Min(pts[0].X, Math.Min(pts[1].X, pts[2].X)), Math.Min(pts[0].Y, Math.Min(pts[1].Y, pts[2].Y)), Math.Min(pts[0].Z, Math.Min(pts[1].Z, pts[2].Z)));
                    Point3D maxBox = new Point3D(Math.Max(pts[0].X, Math.Max(pts[1].X, pts[2].X)), Math.Max(pts[0].Y, Math.Max(pts[1].Y, pts[2].Y)), Math.Max(pts[0].Z, Math.Max(pts[1].Z, pts[2].Z)));
                    // The per-triangle box is a cheap rejection before building a plane; padding
                    // by ep keeps points lying on a flat triangle's box face.
                    if (minBox.X - ep <= pt.X && pt.X <= maxBox.X + ep &&
                        minBox.Y - ep <= pt.Y && pt.Y <= maxBox.Y + ep &&
                        minBox.Z - ep <= pt.Z && pt.Z <= maxBox.Z + ep)
                    {
                        Plane pln = new Plane(pts[0], pts[1], pts[2]);
                        Point2D projPt = pln.Project(pt);

                        // Only points within ep of the triangle's plane go on to the 2D tests.
                        if (pln.PointAt(projPt).DistanceTo(pt) < ep)
                        {
                            Point2D[] projs = new Point2D[3];
                            projs[0] = pln.Project(pts[0]);
                            projs[1] = pln.Project(pts[1]);
                            projs[2] = pln.Project(pts[2]);

                            // The first triangle that contains the projected point wins and its
                            // three values are interpolated.
                            if (Utility.PointInTriangle(projPt.X, projPt.Y, projs[0].X, projs[0].Y, projs[1].X, projs[1].Y, projs[2].X, projs[2].Y))
                            {
                                double[] values = new double[] { point_to_value[pts[0]], point_to_value[pts[1]], point_to_value[pts[2]] };
                                Point3D[] pts2 = new Point3D[] { pts[0], pts[1], pts[2] };
                                interpolatedValue = Interpolator.interpolateInTri(values, pts2, pt);
                                result = true;
                                break;
                            }
                            else
                            {
                                // Edge e joins vertex e to vertex (e + 1) % 3, so e = 2 pairs
                                // vertex 2 with vertex 0.
                                for (int e = 0; e < 3; ++e)
                                {
                                    if (Utility.IsPointOnSegment(projPt, projs[e], projs[(e + 1) % 3], ep))
                                    {
                                        double[] values = new double[] { point_to_value[pts[e]], point_to_value[pts[(e + 1) % 3]] };
                                        Point3D[] pts2 = new Point3D[] { pts[e], pts[(e + 1) % 3] };
                                        interpolatedValue = Interpolator.interpolateOnEdge(values, pts2, pt);
                                        result = true;
                                        break;
                                    }
                                }
                                // The inner break only leaves the edge loop; this one stops the
                                // triangle scan.
                                if (result)
                                    break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// From the finalizer disposing is false, so only the flag is set; _objectDisposed makes
        /// repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_objectDisposed) return;
            if (disposing)
            {
                if (triMesh != null)
                    triMesh.Dispose();
            }
            _objectDisposed = true;
        }
    }
}

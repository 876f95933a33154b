/*
 * Represents a tetrahedron by its four corner points and answers point-containment and
 * plane-section queries. For containment, a triangle mesh is built from the corners on first use,
 * cached in the struct, and passed to Geometer.InsideMesh. For a plane section, the corners are
 * split by which side of the plane they lie on, and the crossing edges are intersected to give a
 * triangle, a quadrilateral or an empty list.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using Mesh = devDept.Eyeshot.Entities.Mesh;

namespace LORRAVIA
{
    public struct tetrahedron
    {
        /// <summary>
        /// All six vertex index pairs, each pair once, with the lower index first.
        /// </summary>
        public static readonly Tuple<int, int>[] edges = { Tuple.Create(0, 1), Tuple.Create(0, 2), Tuple.Create(0, 3), Tuple.Create(1, 2), Tuple.Create(1, 3), Tuple.Create(2, 3) };
        /// <summary>
        /// Each face leaves out exactly one vertex: face 0 leaves out 3, face 1 leaves out 1, face
        /// 2 leaves out 2, and face 3 leaves out 0.
        /// </summary>
        public static readonly IndexTriangle[] faces_v = { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3), new IndexTriangle(0, 3, 1), new IndexTriangle(1, 3, 2) };
        /// <summary>
        /// Holds exactly four corners, in constructor order; the indices in edges and faces_v refer
        /// to this order.
        /// </summary>
        Point3D[] v;
        /// <summary>
        /// Built lazily by getMesh. Because this is a struct, a mesh cached through a copy is not
        /// seen by the original.
        /// </summary>
        Mesh mesh;

        public tetrahedron (Point3D p0, Point3D p1, Point3D p2, Point3D p3)
        {
            v = new Point3D[4];
            v[0] = p0; v[1] = p1; v[2] = p2; v[3] = p3;
            mesh = null;
        }

        /// <summary>
        /// check if a point is inside the tetrahedron (exclude boundary)
        /// tests using Geometer.InsideMesh.
        /// </summary>
        public bool inside (Point3D p)
        {
            return inside (p, false);
        }

        public bool inside (Point3D p, bool includeBoundary)
        {
            bool b = false;
            // The same cached mesh is reused on every call.
            GeometricContainment r = Geometer.InsideMesh(p, getMesh(), -1d);
            if (includeBoundary)
            {
                b = r == GeometricContainment.BOUNDARY || r == GeometricContainment.INTERIOR;
            }
            else
            {
                b = r == GeometricContainment.INTERIOR;
            }

            return b;
        }

        public Point3D[] vertices ()
        {
            // Returns the internal array rather than a copy; changing its elements after getMesh
            // has run does not update the cached mesh.
            return v;
        }

        public Mesh getMesh ()
        {
            if (mesh == null)
            {
                mesh = new Mesh(4, 4, Mesh.natureType.Smooth);
                for (int j = 0; j < 4; j++)
                {
                    mesh.Vertices[j] = v[j];
                }
                for (int j = 0; j < 4; j++)
                    mesh.Triangles[j] = faces_v[j];
                mesh.Regen(0);
            }
            return mesh;
        }
        /// <summary>
        /// Intersect with plane. output the points in "some" order
        /// we assume the intersection is a convex polygon
        /// </summary>
        public List<Point3D>IntersectWithPlane(Plane plane)
        {
            List<Point3D> l = new List<Point3D>();
            List<Point3D> l2 = new List<Point3D>();
            List<Point3D> l_inv = new List<Point3D>();
            // A distance of exactly zero falls on the non-negative side. When all four corners
            // land on one side, the list stays empty.
            for (int i = 0; i < 4; i++)
            {
                if (plane.DistanceTo(v[i]) < 0)
                {
                    l2.Add(v[i]);
                }
                else
                {
                    l_inv.Add(v[i]);
                }
            }

            // Consecutive points share a corner, so the four points trace the quad's outline. For
            // example, with v0 and v1 negative, the points lie on edges 0-2, 1-2, 1-3 and 0-3.
            if (l2.Count == 2)//this should generate a rect
            {
                Point3D c;
                Geometer.linePlaneIntersection(l2[0], l_inv[0], plane, out c);
                l.Add(c);
                Geometer.linePlaneIntersection(l2[1], l_inv[0], plane, out c);
                l.Add(c);
                Geometer.linePlaneIntersection(l2[1], l_inv[1], plane, out c);
                l.Add(c);
                Geometer.linePlaneIntersection(l2[0], l_inv[1], plane, out c);
                l.Add(c);
            }
            else if (l2.Count == 1)//traingle
            {
                Point3D p;
                Geometer.linePlaneIntersection(l2[0], l_inv[0], plane, out p);
                l.Add(p);
                Geometer.linePlaneIntersection(l2[0], l_inv[1], plane, out p);
                l.Add(p);
                Geometer.linePlaneIntersection(l2[0], l_inv[2], plane, out p);
                l.Add(p);
            }
            else if (l2.Count == 3)//traingle
            {
                Point3D p;
                Geometer.linePlaneIntersection(l_inv[0], l2[0], plane, out p);
                l.Add(p);
                Geometer.linePlaneIntersection(l_inv[0], l2[1], plane, out p);
                l.Add(p);
                Geometer.linePlaneIntersection(l_inv[0], l2[2], plane, out p);
                l.Add(p);
            }

            return l;
        }

    }
}

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using EyeshotExtensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace EntityOperators {
    public static class Custom {
        #region Get Plane Methods
        /** \brief Not all entities have an explicitly defined plane.
             *  \details This function attempts to estimate an entity's plane by using the first triangle. Only supports solids and meshes.
             *  \param input
            */
        public static Plane GetPlane(this Entity input) {
            Plane retval = null;
            if (input is Solid) {
                retval = GetPlane(input as Solid);
            } else if (input is Mesh) {
                retval = GetPlane(input as Mesh);
            }
            return retval;
        }

        /** \brief Not all entities have an explicitly defined plane.
             *  \details This function attempts to estimate a plane by using the first triangle.
             *  \param solid
            */
        public static Plane GetPlane(Solid solid) {
            if (solid == null) {
                return null;
            }

            /* Local function */
            bool valid() {
                return solid.Portions != null && solid.Portions.Any(n => n.Triangles != null && n.Vertices != null);
            }

            // Solids without tessellation are regenerated once; if triangles or vertices are still
            // missing the result is null instead of a second attempt.
            if (!valid()) {
                solid.Regen(0);
            }
            if (!valid()) {
                return null;
            }

            foreach (var portion in solid.Portions) {
                var plane = GetPlaneFromOneTriangle(portion.Triangles, portion.Vertices);
                if (plane != null) {
                    return plane;
                }
            }

            return null;
        }

        /** \brief Not all entities have an explicitly defined plane.
             *  \details This function attempts to estimate a plane by using the first triangle.
             *  \param mesh
            */
        public static Plane GetPlane(Mesh mesh) {
            if (mesh == null) {
                return null;
            }

            // Unlike the solid overload, there is no recheck after regeneration; null data falls
            // through to GetPlaneFromOneTriangle, which returns null.
            if (mesh.Vertices == null || mesh.Triangles == null) {
                mesh.Regen(0);
            }

            return GetPlaneFromOneTriangle(mesh.Triangles, mesh.Vertices);
        }

        /** \brief Not all entities have an explicitly defined plane.
             *  \details This function attempts to estimate a plane by using the first triangle.
             *  \param mts fetch mesh triangle
             *  \param pts fetch points3d
            */
        public static Plane GetPlaneFromOneTriangle(IEnumerable<IndexTriangle> mts, IList<Point3D> pts) {
            if (mts == null || pts == null) {
                return null;
            }

            foreach (var mt in mts) {
                // Triangles with out of range indices or degenerate corners are skipped, so the
                // plane comes from the first usable triangle, not necessarily the first one.
                if (mt != null && pts.IsValidIndex(mt.V1, mt.V2, mt.V3)) {
                    Plane plane = VerifiedPlane(pts[mt.V1], pts[mt.V2], pts[mt.V3]);
                    if (plane != null && plane.IsValid()) {
                        return plane;
                    }
                }
            }
            return null;
        }

        /** \brief Returns a Plane, using the 3 points provided. Returns null if the points coincide or are co-linear.
             *  \param a Point 1
             *  \param b Point 2
             *  \param c Point 3
        */
        public static Plane VerifiedPlane(Point3D a, Point3D b, Point3D c) {
            if (!CustomVector.NormalizedVector(a, b, out Vector3D ab)) {  // Returns false, if a or b are Nulls, or a == b
                return null;
            }

            if (!CustomVector.NormalizedVector(b, c, out Vector3D bc)) {  // Returns false, if b or c are Nulls, or b == c
                return null;
            }

            if (Vector3D.AreParallel(ab, bc)) {   // a-b-c are co-linear, no plane can be made
                return null;
            }

            // The plane's axes come from edges a to b and b to c; its normal therefore follows the
            // triangle winding.
            return new Plane(a, ab, bc);
        }

        #endregion

        /// <summary>
        /// Copies the coordinates of b into a.
        /// </summary>
        /// <param name="a">Point to update.</param>
        /// <param name="b">Point to copy from.</param>
        public static void UpdateCoordinates(this Point3D a, Point3D b) {
            if (a != null && b != null) {
                a.X = b.X;
                a.Y = b.Y;
                a.Z = b.Z;
            }
        }

        #region Entity variants
        /// <summary>
        /// Generates a custom box shaped mesh entity, 
        /// using the specified bounding box data.
        /// </summary>        
        /// <param name="min_pt">A Point3D object specifying the minimal point.</param>
        /// <param name="max_pt">A Point3D object specifying the maximum point.</param>
        /// <returns>A box default box.</returns>
        public static Mesh CustomBox(Point3D min_pt, Point3D max_pt) {
            double x = 10, y = 10, z = 10;
            if (min_pt == null || max_pt == null) {
                return Mesh.CreateBox(x, y, z);
            }

            // Use min max coordinates to calculate box width, height, depth
            double tempX = Math.Abs(max_pt.X - min_pt.X);
            // Only a positive span replaces the default, so a flat or degenerate extent still
            // yields a box with visible thickness.
            if (tempX > 0) { x = tempX; }

            double tempZ = Math.Abs(max_pt.Z - min_pt.Z);
            if (tempZ > 0) { y = tempZ; }

            double tempY = Math.Abs(max_pt.Y - min_pt.Y);
            if (tempY > 0) { z = tempY; }

            // Width comes from the X span, and the Y and Z spans are passed in swapped slots
            // relative to their variable names; the earlier assignments cross-feed tempZ into y
            // and tempY into z, so the call receives X, Y-span, Z-span in order. Any axis whose
            // span is zero keeps the 10 unit default, e.g. min (0,0,0), max (4,0,2) gives a 4 x 10
            // x 2 box.
            Mesh box = Mesh.CreateBox(x, z, y);

            // The box is created at the origin,
            // so translate it to min_pt
            box.Translate(
                min_pt.X, // x
                min_pt.Y, // y
                min_pt.Z  // z
            );
            return box;
        }

        /// <summary>
        /// Retrieve mixed bounding box for all selected entities.
        /// </summary>
        /// <param name="ents"></param>
        /// <param name="pt_min"></param>
        /// <param name="pt_max"></param>
        public static void BoundingBoxOfEntities(IEnumerable<Entity> ents, ref Point3D pt_min, ref Point3D pt_max) {
            // When nothing qualifies, pt_min and pt_max are left exactly as the caller passed
            // them, so callers should seed or check them.
            if (ents == null || !ents.WhereInstanced().Any()) { return; }
            var boundVerts = new List<Point3D>();
            foreach (var ent in ents.WhereInstanced()) {
                // Both corners of every entity whose box updates are collected, and the overall
                // box is taken over those corners.
                if (ent.UpdateBoundingBoxSafe()) {
                    boundVerts.Add(ent.BoxMax);
                    boundVerts.Add(ent.BoxMin);
                }
            }

            if (boundVerts.Count > 0) {
                Utility.BoundingBox(boundVerts, out pt_min, out pt_max);
            }
        }

        /// <summary>
        /// Create a square planar mesh on the given plane, sized from the min/max extents.
        /// </summary>        
        /// <param name="min">Minimum point of the extents.</param>
        /// <param name="max">Maximum point of the extents.</param>
        /// <param name="plane">Plane the mesh lies on.</param>
        /// <param name="extend">Scale applied to the half diagonal of the extents.</param>
        /// <param name="align">Centre on the extents' centre projected to the plane, instead of the plane origin.</param>
        /// <param name="tol">Tolerance for coincident min and max.</param>
        /// <returns>The planar mesh, or null on invalid input.</returns>
        public static Mesh CreatePlanar(Point3D min, Point3D max, Plane plane, double extend, bool align, double tol = 0.000001) {
            if (plane == null || min == null || max == null || extend <= 0 || CustomVector.AreTheSame(max, min, tol)) {
                return null;
            }

            // Half the diagonal of the extents, scaled by extend, becomes the half width of the
            // square. For min (0,0,0), max (2,2,0) and extend 1, vct is (1,1,0), length about
            // 1.414, so each corner lies about 1.414 along both plane axes from the centre.
            Point3D ctr = (min + max) / 2;
            Vector3D vct = (max - ctr) * extend; // Using displacement to create planar box matrix.
            ctr = align ? Guide.ProjectedPoint3D(plane, ctr, false) : plane.Origin;

            List<Point3D> pts = new List<Point3D>() {
                ctr + ( plane.AxisX + plane.AxisY) * vct.Length,
                ctr + (-plane.AxisX + plane.AxisY) * vct.Length,
                ctr + (-plane.AxisX - plane.AxisY) * vct.Length,
                ctr + ( plane.AxisX - plane.AxisY) * vct.Length
            };
            // Repeating the first corner closes the path, which the Region built from it needs as
            // a closed contour.
            pts.Add(pts[0]);

            var planar = new devDept.Eyeshot.Entities.Region(new LinearPath(pts));
            planar.Regen(0);
            Mesh planarMesh = planar.ConvertToMesh(0.0001, Mesh.natureType.Smooth);
            planarMesh.ColorMethod = colorMethodType.byLayer;
            // Alpha 0 makes the per-entity colour fully transparent, though colour is taken by
            // layer anyway; the plane is kept in EntityData so callers can recover it from the
            // mesh.
            planarMesh.Color = Color.FromArgb(0, 0, 0, 0);
            planarMesh.EntityData = plane;
            return planarMesh;
        }

        public static LinearPath RemoveColinearPolylineEdges(this LinearPath input, double tol = 0.001) {
            if (input?.Vertices == null) {
                return null;
            }

            if (input.Vertices.Length < 2) {
                return input;
            }

            // First remove any consecutive duplicate vertices
            List<Point3D> pts = input.Vertices.ToList();
            int ct = pts.Count;
            List<int> indexer = new List<int>();
            for (int i = 0; i < pts.Count - 1; i++) {
                // The loop stops before the last index, so (i + 1) % ct never wraps; the first and
                // last vertices of a closed path are not compared here. Index i of each coincident
                // pair is recorded, so the earlier of two duplicates is the one dropped.
                if (CustomVector.AreTheSame(pts[i % ct], pts[(i + 1) % ct])) {
                    indexer.Add(i);
                }
            }

            // Removing from the highest index down keeps the lower recorded indices pointing at
            // the same points; ascending removal would shift them.
            indexer = indexer.OrderByDescending(v => v).ToList();
            for (int i = 0; i < indexer.Count; i++) {
                pts.RemoveAt(indexer[i]);

            }

            // Have to do this, or indexer just goes whacko
            indexer.Clear();

            // The count is re-read after duplicate removal because the collinear pass indexes the
            // shortened list.
            ct = pts.Count;
            if (ct > 2) {
                for (int i = 0; i < pts.Count - 2; i++) {
                    var a = i % ct;
                    var b = (i + 1) % ct;
                    var c = (i + 2) % ct;
                    var ab = Vector3D.Subtract(pts[b], pts[a]);
                    ab.Normalize();
                    var bc = Vector3D.Subtract(pts[c], pts[b]);
                    bc.Normalize();
                    // Triples are tested against the list as it stood before any removal, so with
                    // a run of four collinear points both middle points are marked and removed
                    // together. Normalizing a zero vector cannot happen here because consecutive
                    // duplicates were already removed.
                    if (Vector3D.AreParallel(ab, bc, tol)) {
                        indexer.Add(b);
                    }
                }

                indexer = indexer.OrderByDescending(v => v).ToList();
                for (int i = 0; i < indexer.Count; i++) {
                    pts.RemoveAt(indexer[i]);
                }
            }
            return new LinearPath(pts);
        }

        #endregion

        #region Linear Interpolation

        /// <summary>
        /// Maps a 2D point given relative to the first triangle
        /// to the corresponding point of the second triangle.
        /// </summary>
        /// <param name="input">2D Point to find.</param>
        /// <param name="pts0">First viewed triangle.</param>
        /// <param name="pts1">Secondly found triangle.</param>
        /// <returns></returns>
        public static Point2D LinearInterpolation(Point2D input, IList<Point2D> pts0, IList<Point2D> pts1) {
            if (pts0 == null || pts0.Count != 3
                || pts1 == null || pts1.Count != 3
                || input == null) {
                return null;
            }

            var vects = new List<Vector2D>();
            for (int a = 0; a < 3; a++) {
                int i = a;
                int j = (a + 1) % 3;
                vects.Add(new Vector2D(pts0[i], pts0[j]));
            }

            int I1 = -1;
            for (int a = 0; a < 3; a++) {
                int i = a;
                int j = (a + 1) % 3;
                // I1 picks the first vertex whose two outgoing edges are both non-zero; those two
                // edges form the basis of the 2x2 system.
                if (!vects[i].IsZero && !vects[j].IsZero) {
                    I1 = a;
                    break; // use this I1 to set up matrix
                }
            }

            if (I1 == -1) {
                return null; // error out
            }

            // The second triangle's edges are taken starting from the same vertex index I1, so the
            // vertices of both triangles must be listed in corresponding order.
            var vects1 = new List<Vector2D>();
            for (int i = 0; i < 2; i++) {
                int I2 = (i + I1) % 3;
                int I3 = (i + I1 + 1) % 3;
                var vec = new Vector2D(pts1[I2], pts1[I3]);
                if (!vec.IsZero) {
                    vects1.Add(vec);
                }
            }

            if (vects1.Count != 2) {
                return null;
            }

            var V1 = vects[I1];
            var V1x1 = vects[(I1 + 1) % 3];

            double a11 = V1.X;
            double a12 = V1x1.X;
            double b1 = input.X - pts0[I1].X;

            double a21 = V1.Y;
            double a22 = V1x1.Y;
            double b2 = input.Y - pts0[I1].Y;

            // Solves input - pts0[I1] = out1 * V1 + out2 * V1x1 for the edge coordinates; the same
            // coordinates are then applied to the matching edges of the second triangle. For pts0
            // (0,0),(1,0),(0,1) and input (0.25,0.5) with I1 = 0, the first edge is (1,0) and the
            // second is (-1,1), so out2 = 0.5 and out1 = 0.75. The solver's status is discarded,
            // so collinear edges are not rejected here.
            Utility.Solve2x2(a11, a12, a21, a22, b1, b2, out double out1, out double out2, out _);

            // use this to evaluate point in triangle2.
            return pts1[I1] + (out1 * vects1[0]) + (out2 * vects1[1]);
        }
        #endregion

        #region MinMax from Collection of Points

        /// <summary>
        /// Returns a trio of points relative to the selected input points:
        /// Min, Max, Centre.
        /// </summary>
        /// <param name="pts">Points to evaulate.</param>
        /// <param name="min">Lowest value point.</param>
        /// <param name="max">Highest value point.</param>
        /// <param name="centre">Mid-point between min and max.</param>
        public static void GetMinMaxCentrePoints(List<Point3D> pts, out Point3D min, out Point3D max, out Point3D centre) {
            min = null;
            max = null;
            centre = null;
            if (pts != null) {

                var xs = pts.Select(v => v.X);
                var ys = pts.Select(v => v.Y);
                var zs = pts.Select(v => v.Z);

                // An empty list makes Min throw; the exception is swallowed and min, max and
                // centre stay null. A null element also ends here with all three null.
                try {
                    double minx = xs.Min();
                    double maxx = xs.Max();
                    double miny = ys.Min();
                    double maxy = ys.Max();
                    double minz = zs.Min();
                    double maxz = zs.Max();

                    min = new Point3D(minx, miny, minz);
                    max = new Point3D(maxx, maxy, maxz);
                    centre = (min + max) / 2;

                } catch (Exception) {
                }
            }
        }


        #endregion

        #region Various Accessors

        /// <summary>
        /// Get mesh area.
        /// </summary>
        /// <param name="indices">Mesgh triangles.</param>
        /// <param name="pts">Vertices.</param>
        /// <returns></returns>
        public static double GetArea(IList<IndexTriangle> indices, IList<Point3D> pts) {
            if (indices == null || pts == null) {
                return 0;
            }

            // Null triangles are skipped, but indices are not range checked, so a triangle
            // pointing past pts throws.
            return indices.Where(index => index != null).Sum(index => get_area(index, pts));
        }

        /// <summary>
        /// Get mesh area.
        /// </summary>
        /// <param name="mt">Mesh triangle.</param>
        /// <param name="pts">Vertices.</param>
        /// <returns></returns>
        public static double GetArea(IndexTriangle mt, IList<Point3D> pts) {
            if (mt == null || pts == null) {
                return 0;
            }

            return get_area(mt, pts);
        }

        /// <summary>
        /// Area accessor.
        /// </summary>
        /// <param name="mt"></param>
        /// <param name="pts"></param>
        /// <returns></returns>
        private static double get_area(IndexTriangle mt, IList<Point3D> pts) {
            return Utility.TriangleArea(pts[mt.V1], pts[mt.V2], pts[mt.V3]);
        }


        #endregion
    }

}

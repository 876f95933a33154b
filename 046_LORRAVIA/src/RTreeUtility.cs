/*
 * Builds Dallatix RTree spatial indexes whose values are integer indices (of triangles, tetrahedra
 * or points) and queries them for point lookup, point-in-triangle coincidence and triangle
 * overlap. Every key is an axis-aligned box around the geometry, padded by a tolerance in x, y and
 * z. Queries therefore return loose candidates, which are then filtered by exact geometric tests
 * from MeshUtility. Because tree values are indices, every query must be given the same point and
 * triangle lists the tree was built from. Most methods return null on null input instead of
 * throwing, and the list forms of the coincidence and overlap checks run one element per parallel
 * task.
 */
using CM2Util;
using EntityOperators;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using Dallatix.RTree;
using RTree = Dallatix.RTree;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using EntityOperators.Map;
using System.Collections;

namespace LORRAVIA
{
    public static class RTreeUtility
    {
        /// <summary>
        /// Default box padding and default distance tolerance for point matching, in the same units
        /// as the point coordinates.
        /// </summary>
        public const double POINT_DISTANCE = 1e-06;
        private const string find_point_error_msg = "pt(s) not found";

        /// <summary>
        /// Returns a cube of half-width tol centred on pt, or null for a null point; e.g. pt
        /// (1,2,3) with tol 0.5 gives x 0.5..1.5, y 1.5..2.5, z 2.5..3.5. The Rectangle constructor
        /// takes the x and y bounds first and the z bounds last.
        /// </summary>
        public static RTree.Rectangle PointToRect(Point3D pt, double tol = POINT_DISTANCE)
        {
            RTree.Rectangle RectPt = null;

            if (pt != null)
                RectPt = new RTree.Rectangle(pt.X - tol, pt.Y - tol,
                                             pt.X + tol, pt.Y + tol,
                                             pt.Z - tol, pt.Z + tol);

            return RectPt;
        }

        /// <summary>
        /// Takes the bounding box of pts from Utility.BoundingBox and pads it by tol on every side;
        /// a null list gives null, and so do box corners that come back null.
        /// </summary>
        public static RTree.Rectangle PointsToRect(this IList<Point3D> pts, double tol = POINT_DISTANCE)
        {
            RTree.Rectangle RectPts = null;

            if (pts != null)
            {
                Point3D min = null;
                Point3D max = null;
                Utility.BoundingBox(pts, out min, out max);
                RectPts = BoxToRect(min, max, tol);
            }

            return RectPts;
        }

        /// <summary>
        /// Returns null if either corner is null.
        /// </summary>
        public static RTree.Rectangle BoxToRect(Point3D min, Point3D max, double tol = POINT_DISTANCE)
        {
            RTree.Rectangle RectPts = null;

            if (min != null && max != null)
                RectPts = new RTree.Rectangle(min.X - tol, min.Y - tol,
                                              max.X + tol, max.Y + tol,
                                              min.Z - tol, max.Z + tol);

            return RectPts;
        }

        /// <summary>
        /// The 2D points are lifted to z = 0 so the 3D builder can be reused; triangle indices are
        /// unchanged.
        /// </summary>
        public static RTree<int> BuildTree2D(IList<IndexTriangle> mts, IList<Point2D> pts)
        {
            if (mts == null || pts == null) return null;

            return BuildTree(mts, pts.Select((pt) => { return new Point3D(pt.X, pt.Y, 0.0); }).ToArray());
        }
        /// <summary>
        /// Indexes every triangle by passing ids 0..Count-1.
        /// </summary>
        public static RTree<int> BuildTree(IList<IndexTriangle> mts, IList<Point3D> pts)
        {
            return BuildTree(mts, mts == null ? null : Enumerable.Range(0, mts.Count), pts);
        }
        /// <summary>
        /// Each key is the padded bounding box of a triangle's three vertices, and each value is
        /// that triangle's index in mts, so query results index back into mts. Out-of-range ids,
        /// null triangles and triangles with a vertex index outside pts are skipped without error,
        /// so the tree can hold fewer entries than mtids.
        /// </summary>
        public static RTree<int> BuildTree(IList<IndexTriangle> mts, IEnumerable<int> mtids, IList<Point3D> pts)
        {
            if (mts == null || mtids == null || pts == null) return null;


            var tree = new RTree<int>();

            foreach (int mtid in mtids.Where((mtid) => { return mts.IsValidIndex(mtid); }))
            {
                IndexTriangle mt = mts[mtid];
                if (mt == null || !pts.IsValidIndex(mt.V1, mt.V2, mt.V3))
                    continue;

                // The POINT_DISTANCE padding gives even flat or collinear triangles a box with
                // nonzero extent on every axis.
                RTree.Rectangle search = PointsToRect(new Point3D[] { pts[mt.V1], pts[mt.V2], pts[mt.V3] }, POINT_DISTANCE);
                if (search != null)
                    tree.Add(search, mtid);
            }

            return tree;
        }
        /// <summary>
        /// Uses the same scheme for tetrahedra: the key is the padded box of the four corners taken
        /// from OPts, and the value is the tet's position in Tets. Tets with an out-of-range corner
        /// index are skipped.
        /// </summary>
        public static RTree<int> BuildTree(TetraMesh tm)
        {
            if (tm == null || tm.Tets == null || tm.OPts == null)
                return null;

            var tree = new RTree<int>();

            for(int i = 0; i<tm.Tets.Count;i++)
            {
                (int, int, int, int) tet = tm.Tets[i];

                if (!tm.OPts.IsValidReadOnlyCollectionIndex(tet.Item1, tet.Item2, tet.Item3, tet.Item4))
                    continue;

                RTree.Rectangle search = PointsToRect(new Point3D[] { tm.OPts[tet.Item1], tm.OPts[tet.Item2], tm.OPts[tet.Item3], tm.OPts[tet.Item4] }, POINT_DISTANCE);
                if (search != null)
                    tree.Add(search, i);
            }

            return tree;
        }
        /// <summary>
        /// A null mesh gives null; otherwise the mesh triangles are indexed against the mesh
        /// vertices.
        /// </summary>
        public static RTree<int> BuildTree(Mesh mesh)
        {
            RTree<int> tree = null;
            if (mesh != null)
                tree = BuildTree(mesh.Triangles, mesh.Vertices);
            return tree;
        }

        /// <summary>
        /// This form discards the distinct list, yet the tree values still index that list rather
        /// than pts.
        /// </summary>
        public static RTree<int> BuildTree(IList<Point3D> pts, bool unique = false, double tol = POINT_DISTANCE)
        {
            IList<Point3D> distinct;
            return BuildTree(pts, out distinct, unique, tol);
        }
        /// <summary>
        /// Each key is a cube of half-width tol, and each value is the point's position in
        /// distinct, not in pts. Null or empty input gives a null tree and a null distinct list.
        /// Null points are skipped, which shifts the values: pts [A, null, B] gives distinct [A,
        /// B], and B is stored with value 1.
        /// </summary>
        public static RTree<int> BuildTree(IList<Point3D> pts, out IList<Point3D> distinct, bool unique = false, double tol = POINT_DISTANCE)
        {
            RTree<int> tree = null;
            distinct = null;

            if (pts != null && pts.Count > 0)
            {
                // When unique is set, the input is first reduced by Utility.GetUniqueVertices, and
                // each remaining point is then also checked against the points already inserted.
                IList<Point3D> to = unique ? Utility.GetUniqueVertices(pts) : pts;

                tree = new RTree<int>();
                distinct = new List<Point3D>();

                for (int i = 0; i < to.Count; i++)
                {
                    Point3D pt = to[i];

                    RTree.Rectangle rect_pt = PointToRect(pt, tol);
                    // The tree is queried while it is being filled, so a point within tol of an
                    // earlier one is dropped.
                    if (rect_pt != null && (!unique || FindPoint(tree, pt, distinct, true, false, tol) == -1))
                    {
                        // Adding to the tree before appending to the list keeps each value equal
                        // to the point's position in distinct.
                        tree.Add(rect_pt, distinct.Count);
                        distinct.Add(pt);
                    }
                }
            }
            return tree;
        }

        /// <summary>
        /// Returns the padded box of one triangle. It throws for a null triangle or for null or
        /// empty points, but returns null when a vertex index is out of range or a vertex is null.
        /// </summary>
        public static RTree.Rectangle GetRTreeRectangle(IndexTriangle triangle, IList<Point3D> points, double eps = POINT_DISTANCE)
        {
            if (triangle == null || points == null || points.Count == 0)
            {
                throw new ArgumentNullException("Input cannot be null or zero.");
            }
            else if (!points.IsValidIndex(triangle.V1, triangle.V2, triangle.V3) ||
                     points[triangle.V1] == null ||
                     points[triangle.V2] == null ||
                     points[triangle.V3] == null)
            {
                return null;
            }

            return PointsToRect(new Point3D[] { points[triangle.V1], points[triangle.V2], points[triangle.V3] }, eps);
        }
        /// <summary>
        /// Returns the index in pts of a point within tol of pt, or -1 if there is none or an
        /// argument is null. The tree's values must index pts. The candidate search box is always
        /// padded by POINT_DISTANCE whatever tol is; tol only applies to the distance test.
        /// </summary>
        public static int FindPoint(RTree<int> tree, Point3D pt, IList<Point3D> pts, bool stop_when_found = true, bool assert_when_not_found = false, double tol = POINT_DISTANCE)
        {
            int index = -1;
            if (tree != null && pt != null && pts != null)
            {
                RTree.Rectangle pt_to_rect = PointToRect(pt);
                if (pt_to_rect != null)
                {
                    List<int> found = tree.Intersects(pt_to_rect);

                    double min_dist = double.MaxValue;
                    // With stop_when_found false, every candidate is scanned and the closest one
                    // under tol wins. With it true, the first match in Intersects order is
                    // returned even if a closer one follows.
                    foreach(int idx in found)
                    {
                        double dist = pt.AbsDist(pts[idx]);
                        // The comparison is strict, so a point exactly tol away is not a match.
                        if(dist < tol)
                        {
                            if (min_dist > dist)
                            {
                                min_dist = dist;
                                index = idx;
                            }

                            if (stop_when_found)
                                break;
                        }
                    }
                }
            }

            return index;
        }
        /// <summary>
        /// Builds a deduplicated tree over pts, always with POINT_DISTANCE rather than tol, and
        /// looks up each input point. The returned indices refer to that deduplicated list, which
        /// can be shorter than pts, so they are not positions in pts.
        /// </summary>
        public static List<int> FindPoints(IList<Point3D> input, IList<Point3D> pts, bool stop_when_found = true, bool assert_when_not_found = false, double tol = POINT_DISTANCE)
        {
            List<int> found_indices = null;
            if (input != null && pts != null)
            {
                RTree<int> tree = BuildTree(pts, out var distinct, true, POINT_DISTANCE);

                found_indices = FindPoints(tree, input, distinct, stop_when_found, assert_when_not_found, tol);
            }
            return found_indices;
        }
        /// <summary>
        /// Returns one entry per input point, in input order, with -1 where nothing matched or the
        /// input point is null. pts must be the list the tree's values index.
        /// </summary>
        public static List<int> FindPoints(RTree<int> tree, IList<Point3D> input, IList<Point3D> pts, bool stop_when_found = true, bool assert_when_not_found = false, double tol = POINT_DISTANCE)
        {
            List<int> found_indices = null;
            if (tree != null && input != null && pts != null)
            {
                bool assert = false;
                found_indices = new List<int>();
                foreach (Point3D pt in input)
                {
                    int idx = FindPoint(tree, pt, pts, stop_when_found, assert_when_not_found, tol);
                    assert |= idx == -1;

                    found_indices.Add(idx);
                }
            }
            return found_indices;
        }

        /// <summary>
        /// The first three projected points form the triangle, and every later point must lie in or
        /// on it. Fewer than four points or a null plane gives false.
        /// </summary>
        public static bool ArePointsInTriangle(IList<Point3D> pts, Plane plane, double tol = POINT_DISTANCE, int rounding_off_digits = 6, bool strictly_inside = false, bool in_plane_check = true)
        {
            if (pts == null || pts.Count < 4 || plane == null)
                return false;

            // The plane-distance test ignores null points; any non-null point at distance tol or
            // more from the plane rejects the whole set.
            if (in_plane_check)
            {
                // Points need to be in plane
                if (!pts.Where((pt) => { return pt != null; }).All((pt) => { return Math.Abs(pt.DistanceTo(plane)) < tol; }))
                    return false;
            }

            // Points are projected into the plane's 2D frame. A null projection is dropped, which
            // moves the later points into the earlier slots, including the three triangle slots.
            var flatten_pts = new List<Point2D>();
            foreach (Point3D pt in pts)
            {
                var rounding = plane.Project(pt);
                if (rounding != null)
                {
                    // Rounding clears floating-point noise before the 2D test; with 6 digits,
                    // 0.1234567 becomes 0.123457.
                    double x = Math.Round(rounding.X, rounding_off_digits);
                    double y = Math.Round(rounding.Y, rounding_off_digits);
                    rounding = new Point2D(x, y);
                    flatten_pts.Add(rounding);
                }
            }

            // The count is checked again because projections can be dropped.
            if (flatten_pts.Count < 4)
                return false;

            var converted_set = new Point2D[] { flatten_pts[0], flatten_pts[1], flatten_pts[2] };
            // With strictly_inside set, a point on an edge or vertex passes
            // IsPointInsideOrOnTriangle but still fails, because its coincidence type is not
            // INSIDE.
            return flatten_pts.Skip(3).All((pt) =>
            {
                return MeshUtility.IsPointInsideOrOnTriangle(pt, converted_set, out var coincide, tol) && (!strictly_inside || coincide == MeshUtility.CoincidenceType.INSIDE);
            });
        }
        /// <summary>
        /// Finds triangles that lie in a plane with pt and contain it, using the tree only to
        /// gather candidates. Tree values must index mt_indices, and their vertex indices must
        /// index mt_pts. Returns null when there are no candidates, and otherwise a set that may be
        /// empty.
        /// </summary>
        public static HashSet<int> CoincidentMTsAtPoint(Point3D pt, RTree<int> tree, IList<Point3D> mt_pts, IList<IndexTriangle> mt_indices, bool stop_when_found = true, double tol = POINT_DISTANCE, int roundoff_digits = 6, bool strictly_inside = false, HashSet<int> indices_excluded = null)
        {
            HashSet<int> assoc_set = null;
            if (pt != null && tree != null && mt_indices != null && mt_pts != null)
            {
                // The query box is padded by tol, so candidates are triangles whose padded boxes
                // come within about tol of pt on each axis.
                RTree.Rectangle search = RTreeUtility.PointToRect(pt, tol);
                var min_triangles = tree.Intersects(search);

                if (min_triangles == null)
                    return assoc_set;

                if (min_triangles.Count == 0)
                    return assoc_set;

                assoc_set = new HashSet<int>();
                foreach (int mtid in min_triangles)
                {
                    if (indices_excluded != null && indices_excluded.Contains(mtid))
                        continue;

                    IndexTriangle mt = mt_indices[mtid];
                    // The tested point goes fourth, because ArePointsInTriangle takes the first
                    // three points as the triangle; the plane is built from the same three
                    // vertices.
                    var pts_to_check = new Point3D[] { mt_pts[mt.V1], mt_pts[mt.V2], mt_pts[mt.V3], pt };
                    Plane plane = new Plane(mt_pts[mt.V1], mt_pts[mt.V2], mt_pts[mt.V3]);

                    // in_plane_check is left at its default of true, so pt must also lie within
                    // tol of the triangle's plane.
                    if (ArePointsInTriangle(pts_to_check, plane, tol, roundoff_digits, strictly_inside))
                    {
                        if (mtid != -1)
                            assoc_set.Add(mtid);
                        if (stop_when_found)
                            break;
                    }
                }
            }
            return assoc_set;
        }
        /// <summary>
        /// Returns one result per input point, in input order, and null when pts is null. Each
        /// wrapper's Index is filled by a parallel call to the single-point form, and each task
        /// writes only its own wrapper. The tree, the lists and the exclusion set are read
        /// concurrently and must not be changed during the call.
        /// </summary>
        public static List<PointToCoincidentMTidx> CoincidentMTsAtPoint(IList<Point3D> pts, RTree<int> tree, IList<Point3D> mpts, IList<IndexTriangle> mts,
                                                                        bool stop_when_found = true, double tol = POINT_DISTANCE, int roundoff_digits = 6, bool strictly_inside = false, HashSet<int> indices_excluded = null)
        {
            List<PointToCoincidentMTidx> ptidx_assoc = null;
            if (pts != null)
            {
                ptidx_assoc = new List<PointToCoincidentMTidx>();
                foreach (Point3D pt in pts)
                {
                    ptidx_assoc.Add(new PointToCoincidentMTidx(pt));
                }

                Parallel.ForEach(ptidx_assoc, (one_point) =>
                {
                    one_point.Index = CoincidentMTsAtPoint(one_point.Data, tree, mpts, mts, stop_when_found, tol, roundoff_digits, strictly_inside, indices_excluded);
                });
            }
            return ptidx_assoc;
        }

        /// <summary>
        /// Candidates are triangles whose boxes meet the padded box of test_pts, and each is kept
        /// only if MeshUtility.AreOverlappingTriangles reports an overlap within search_size.
        /// Returns null when the query itself returns null; with stop_when_found the set holds at
        /// most one id.
        /// </summary>
        public static HashSet<int> OverlappingMTsAtMT(IList<Point3D> test_pts, RTree<int> tree, IList<Point3D> pts, IList<IndexTriangle> mts, double search_size, bool stop_when_found = true, double tol = POINT_DISTANCE, HashSet<int> indices_excluded = null)
        {
            HashSet<int> assoc_set = null;
            if (test_pts != null && tree != null && pts != null && mts != null)
            {
                List<int> min_triangles = tree.Intersects(PointsToRect(test_pts, tol));

                if (min_triangles == null)
                    return null;

                assoc_set = new HashSet<int>();
                foreach (int mtid in min_triangles)
                {
                    if (indices_excluded != null && indices_excluded.Contains(mtid))
                        continue;

                    IndexTriangle mt = mts[mtid];

                    if (MeshUtility.AreOverlappingTriangles(MeshUtility.Vert.GetPoints(mt, pts, false), test_pts, search_size, null, null, tol))
                    {
                        assoc_set.Add(mtid);
                        if (stop_when_found)
                            break;
                    }
                }
            }
            return assoc_set;
        }

        /// <summary>
        /// Classifies pt against the mesh in the order vertex, then edge, then face. With update_pt
        /// set, pt is moved in place onto the matching vertex, edge point or face projection.
        /// </summary>
        public static CoincidentGeometryType CheckCoincidentGeometryType(Point3D pt, RTree<int> tree, IList<Point3D> pts, IList<IndexTriangle> mts, bool update_pt, double tol = POINT_DISTANCE)
        {
            // Passing false for stop_when_found collects every triangle that contains pt. The
            // result can be null, in which case assoc is null too.
            var idx = CoincidentMTsAtPoint(pt, tree, pts, mts, false, tol);
            var assoc = idx?.Select((mtid) => { return mts[mtid]; })?.ToArray();

            // The vertex and edge tests only see the triangles found above.
            if (MeshUtility.IsFaceVertex(pt, pts, assoc, out var vtidx, tol))
            {
                if (update_pt)
                    pt.UpdateCoordinates(pts[vtidx]);
                return CoincidentGeometryType.ON_VERTEX;
            }

            var on_edge = MeshUtility.IsOnFaceEdge(pt, pts, assoc, out (int, int) edge, out Point3D edge_pt, tol);
            if (on_edge)
            {
                if (update_pt)
                    pt.UpdateCoordinates(edge_pt);
                return CoincidentGeometryType.ON_EDGE;
            }

            // The face test is given the whole triangle list mts, not only the triangles found
            // through the tree.
            if (MeshUtility.IsOnFace(pt, pts, mts, out var index, out Point3D proj, tol))
            {
                if (update_pt)
                    pt.UpdateCoordinates(proj);
                return CoincidentGeometryType.ON_FACE;
            }

            return CoincidentGeometryType.NONE;
        }

        /// <summary>
        /// For each triangle in a, finds the b triangles that overlap it, with results in a's
        /// order. A null argument gives null.
        /// </summary>
        public static List<MTidxToCoincidentMTidx> OverlappingMTs(IList<Point3D> a_pts, IList<IndexTriangle> a_mts, RTree<int> b_tree, IList<Point3D> b_pts, IList<IndexTriangle> b_mts, double search_size, bool stop_when_found = true, double tol = POINT_DISTANCE, HashSet<int> indices_excluded = null)
        {
            List<MTidxToCoincidentMTidx> mtidx_assoc = null;
            if (a_pts == null || a_mts == null || b_tree == null || b_pts == null || b_mts == null)
                return mtidx_assoc;

            mtidx_assoc = new List<MTidxToCoincidentMTidx>();
            for (int mtid = 0; mtid < a_mts.Count; mtid++)
            {
                mtidx_assoc.Add(new MTidxToCoincidentMTidx(mtid));
            }

            // Each wrapper's Data is a triangle index into a_mts. Tasks share the b tree, the
            // lists and the exclusion set for reading only, and each task writes only its own
            // wrapper's Index.
            Parallel.ForEach(mtidx_assoc, (mt) =>
            {
                List<Point3D> test_pts = MeshUtility.Vert.GetPoints(a_mts[mt.Data], a_pts, false);
                // Overlaps are collected with the given stop flag, tolerance and exclusions.
                mt.Index = OverlappingMTsAtMT(test_pts, b_tree, b_pts, b_mts, search_size, stop_when_found, tol, indices_excluded);
            });
            return mtidx_assoc;
        }
    }
}

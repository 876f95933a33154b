/*
 * Builds triangle meshes by extruding curves and surface meshes. A contour's points are paired
 * with displaced copies and stitched quad by quad into a wall by triangulate and the extrusionWall
 * overloads, and conditionTriangles can optionally remesh the result. ExtrudeSurface adds a moved
 * copy of the surface and the surface itself. ExtrudeSurfaceAndCut instead projects the boundary
 * onto a plane, fills it with a planar cap and adds the original surface. In both, concatMTsAndPts
 * tags each triangle with a component id in a buffer kept parallel to the triangle list, the mesh
 * is welded, the ids are regrouped into cmp2mtid, and the highest id group orients the whole mesh
 * against the extrusion direction.
 */
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using System.Collections.Generic;
using System.Linq;
using static EntityOperators.CustomVector;
using static EntityOperators.Guide;
using static EntityOperators.IndexExtension;
using static EntityOperators.MeshUtility;
using static EntityOperators.MeshUtility.Edge;
using static EntityOperators.MeshUtility.Tri;

namespace LORRAVIA
{
    /// <summary>
    /// Static helpers only; no state is kept between calls.
    /// </summary>
    public class LORRAVIAExtrude
    {
        /// <summary>
        /// Builds two triangles per segment between a row of n_vids points starting at total_offset
        /// and a matching row contour_offset indices later. A cyclic contour repeats its first
        /// point at its end, so the n_vids - 1 segments already include the closing one and no
        /// wrap-around quad is added; closed only raises the minimum to three segments. Example:
        /// n_vids 4, contour_offset 4, total_offset 0 gives quads (0,1,5,4), (1,2,6,5), (2,3,7,6),
        /// six triangles.
        /// </summary>
        protected static List<IndexTriangle> triangulate(int n_vids, bool closed, int contour_offset, int total_offset)
        {
            // triangulate an already sorted non cyclic/cyclic contour (no duplicates)
            int n_segs = n_vids - 1;
            // Too few segments returns null, not an empty list, e.g. a cyclic contour of 3 points
            // has only 2 segments.
            if((closed && n_segs < 3) || (!closed && n_segs < 1))
                return null;

            List<IndexTriangle> mts = new List<IndexTriangle>();
            // mts are created considering up orientation, then a flip normal sets the orientation
            for (int i = total_offset; i < n_segs + total_offset; ++i)
            {
                int a = i;
                int b = i + 1;
                int c = i + 1 + contour_offset;
                int d = i + contour_offset;
                IndexTriangle tmt_1, tmt_2;
                // A quad is kept only if both of its triangles exist, so triangles are always
                // added in pairs.
                Triangulate(a, b, c, d, out tmt_1, out tmt_2);
                if (tmt_1 != null && tmt_2 != null)
                {
                    mts.Add(tmt_1);
                    mts.Add(tmt_2);
                }
            }
            return mts;
        }

        /// <summary>
        /// Sweeps the curve's linearized vertices once along dir and welds the wall; no caps are
        /// added. Fails on null inputs, a zero dir or fewer than two vertices.
        /// </summary>
        public static bool ExtrudePolyline(ICurve input, Vector3D dir, double tolerance, out Mesh m, bool remesh = true)
        {
            m = null;
            if (input == null || dir == null || dir.IsZero)
                return false;
            LinearPath tmp = input.ToLinearPath(); // no offset by default 1 mm
            if(tmp?.Vertices == null || tmp.Vertices.Length < 2)
                return false;

            // create wall mesh
            extrusionWall(new List<List<Point3D>>()
            { tmp.Vertices.ToList() }, dir, out List<IndexTriangle> wall_mts, out List<Point3D> wall_pts, remesh);
            m = wall_pts.CleanMesh(wall_mts, true); // welding wall pts
            return m != null;
        }

        /// <summary>
        /// Builds a solid from the wall swept along the surface's boundary contours, a copy of the
        /// surface moved by dir, and the surface itself. On success cmp2mtid groups final triangle
        /// indices by part: 0 wall, 1 moved copy, 2 original surface, following the order of the
        /// three concat calls.
        /// </summary>
        public static bool ExtrudeSurface(Mesh input, Vector3D dir, out Mesh m, out KeyedHashset<int, int> cmp2mtid, bool remesh = true)
        {
            if(input == null || dir == null)
            {
                m = null;
                cmp2mtid = null;
                return false;
            }

            // find the list (of contours) of list (of vertex indeces)
            List<List<int>> c2vids = input.FindContours(false);
            List<List<Point3D>> c2pts = ContourPoints(c2vids, input.Vertices);
            // ContourPoints skips contours it cannot read, so a shorter result means a boundary is
            // missing and the extrusion is abandoned.
            if(c2pts == null || c2pts.Count != c2vids.Count)
            {
                m = null;
                cmp2mtid = null;
                return false;
            }
            
            // create wall mesh
            extrusionWall(c2pts, dir, out List<IndexTriangle> wall_mts, out List<Point3D> wall_pts, remesh);
            if(wall_mts == null || wall_mts.Count == 0 || wall_pts == null || wall_pts.Count == 0)
            {
                m = null;
                cmp2mtid = null;
                return false;
            }
            List<IndexTriangle> mts = new List<IndexTriangle>();
            List<Point3D> pts = new List<Point3D>();
            // wall region -> 0: cmp_offset_w, cmp+: 0(wall) and cmp: 1+(wall)
            int cmp = 0;
            List<int> cmp2mtid_buffer = new List<int>();
            // Each call shifts the added triangles by the points already present and records its
            // id once per added triangle. Example: a wall of 40 points and an input of 10 vertices
            // place the moved copy at offset 40 and the original at offset 50.
            concatMTsAndPts(mts, pts, wall_mts, wall_pts, cmp2mtid_buffer, ref cmp);
            concatMTsAndPts(mts, pts, input.Triangles, 
                input.Vertices.Select(pt => pt.Clone() as Point3D + dir), 
                cmp2mtid_buffer, ref cmp); // bottom surface triangles
            concatMTsAndPts(mts, pts, input.Triangles, input.Vertices, 
                cmp2mtid_buffer, ref cmp); // top surface triangles

            // merge points, remove duplicated
            if (!CleanMesh(pts, mts, out pts, out mts, out int[] oldPts2newPts_buffer, out Dictionary<int, int> oldTris2newTris, true))
            {
                cmp2mtid = null;
                m = null;
                return false;
            }
            // clean mt -> cmp linkage
            cmp2mtid = new KeyedHashset<int, int>();
            // For each cleaned triangle i, the value stored under key i in oldTris2newTris is used
            // as a position in cmp2mtid_buffer, and i is grouped under the id found there;
            // triangles without an entry or with an out-of-range position stay ungrouped.
            for(var i = 0;i < mts.Count;++i)
            {
                if(oldTris2newTris.TryGetValue(i, out int oldtri_index) 
                    && cmp2mtid_buffer.IsValidIndex(oldtri_index))
                    cmp2mtid.Add(cmp2mtid_buffer[oldtri_index], i);
            }
            // correct orientation based on cmp offset - assume 0 is wall
            if (!ensureConsistentOrientation(mts, pts, dir, cmp2mtid, cmp2mtid.Keys.Max()))
            {
                m = null;
                return false;
            }

            // create mesh and done
            m = new Mesh(pts, mts);
            return true;
        }

        /// <summary>
        /// Like ExtrudeSurface, but each boundary point is swept to its own projection on the plane
        /// through origin with normal edir, and the walls are closed by a planar cap built from the
        /// projected contours. The parts are cap with walls (id 0) and the original surface (id 1);
        /// true is returned only if the final mesh is closed, though m is set either way.
        /// </summary>
        public static bool ExtrudeSurfaceAndCut(Mesh surf, Point3D origin, Vector3D edir, 
            out Mesh m, out KeyedHashset<int, int> cmp2mtid, bool remesh = true)
        {
            if(surf == null || origin == null || edir == null)
            {
                m = null;
                cmp2mtid = null;
                return false;
            }

            // find the list (of contours - open normally) of list (of vertex indeces)
            List<List<int>> c2vids = surf.FindContours(false);
            List<List<Point3D>> c2pts = ContourPoints(c2vids, surf.Vertices);
            if(c2pts == null || c2pts.Count != c2vids.Count)
            {
                m = null;
                cmp2mtid = null;
                return false;
            }

            // normalize edir
            Vector3D vdir = edir.Clone() as Vector3D;
            vdir.Normalize();

            Plane plane = new Plane(origin, vdir);
            // find fixed contour
            int outer_contour = FindOuterContourOnPlane(c2pts, plane);
            if (outer_contour == -1)
            {
                m = null;
                cmp2mtid = null;
                return false;
            }

            // move contours on plane
            List<List<Point3D>> flat_c2pts = new List<List<Point3D>>();
            foreach (List<Point3D> c_pts in c2pts)
            {
                if (c_pts != null && c_pts.Count > 0)
                {
                    // Points whose projection is null are dropped, shortening that flat contour;
                    // the direction step below then skips the contour because its counts differ,
                    // which fails the call.
                    List<Point3D> flat_c_pts = c_pts.Select(cpt => ProjectedPoint3D(plane, cpt, false))
                        .Where(cpt => cpt != null).ToList();
                    flat_c2pts.Add(flat_c_pts);
                }
            }
            // Null or empty contours are not added, so a mismatch means some contour could not be
            // flattened.
            if(flat_c2pts.Count != c2pts.Count)
            {
                m = null;
                cmp2mtid = null;
                return false;
            }

            // extract arrays
            List<Point3D> oper = flat_c2pts[outer_contour];
            var regions = flat_c2pts.Where((contour, contour_index) => contour_index != outer_contour)
                .Select(contour => contour as IList<Point3D>).ToList();
            // fill flat contours
            Mesh operm;
            try
            {
                // Any exception while filling the cap is treated as failure.
                operm = Mesh.CreatePlanar(oper, regions, Mesh.natureType.Smooth);
            }
            catch
            {
                operm = null;
            }
            if(operm == null)
            {
                m = null;
                cmp2mtid = null;
                return false;
            }

            // measure extrusion directions
            List<List<Vector3D>> c2dirs = new List<List<Vector3D>>();
            for(int i = 0;i < c2pts.Count;++i)
            {
                List<Point3D> c_pts = c2pts[i];
                List<Point3D> flat_c_pts = flat_c2pts[i];
                if (c_pts != null && flat_c_pts != null && c_pts.Count == flat_c_pts.Count)
                {
                    List<Vector3D> c_dirs = new List<Vector3D>();
                    for (int j = 0; j < c_pts.Count; ++j)
                    {
                        // Each point gets its own direction, from the original point to its
                        // flattened point, so the wall ends exactly on the cap's contour points.
                        Vector3D tedir = Vector3D.Subtract(flat_c_pts[j], c_pts[j]);
                        if (tedir != null)
                            c_dirs.Add(tedir);
                    }
                    c2dirs.Add(c_dirs);
                }
            }
            // One direction list is needed per flattened contour.
            if (flat_c2pts.Count != c2dirs.Count)
            {
                m = null;
                cmp2mtid = null;
                return false;
            }

            // extrusion wall
            extrusionWall(c2pts, c2dirs, out List<IndexTriangle> wall_mts, out List<Point3D> wall_pts, false);
            if (wall_mts == null || wall_mts.Count == 0 || wall_pts == null || wall_pts.Count == 0)
            {
                m = null;
                cmp2mtid = null;
                return false;
            }

            // wall + cap + (fixed) surface
            Mesh wall_m = new Mesh(wall_pts, wall_mts);
            Misc.Concat(new Mesh[] { operm, wall_m }, out List<IndexTriangle> cap_bounded_mts, out List<Point3D> cap_bounded_pts);
            if (remesh && !conditionTriangles(cap_bounded_mts, cap_bounded_pts, out cap_bounded_mts, out cap_bounded_pts))
            {
                m = null;
                cmp2mtid = null;
                return false;
            }

            List<IndexTriangle> mts = new List<IndexTriangle>();
            List<Point3D> pts = new List<Point3D>();
            // wall region -> 0: cmp_offset_w, cmp+: 0(wall) and cmp: 1+(wall)
            int cmp = 0;
            List<int> cmp2mtid_buffer = new List<int>();
            // Id 0 is cap with walls and id 1 the original surface, so the orientation step takes
            // the surface as reference.
            concatMTsAndPts(mts, pts, cap_bounded_mts, cap_bounded_pts, cmp2mtid_buffer, ref cmp);
            concatMTsAndPts(mts, pts, surf.Triangles, surf.Vertices, cmp2mtid_buffer, ref cmp);

            // merge points, remove duplicated
            if (!CleanMesh(pts, mts, out pts, out mts, out int[] oldPts2newPts_buffer, out Dictionary<int, int> oldTris2newTris, true))
            {
                cmp2mtid = null;
                m = null;
                return false;
            }

            // clean mt -> cmp linkage
            cmp2mtid = new KeyedHashset<int, int>();
            for (var i = 0; i < mts.Count; ++i)
            {
                if (oldTris2newTris.TryGetValue(i, out int oldtri_index)
                    && cmp2mtid_buffer.IsValidIndex(oldtri_index))
                    cmp2mtid.Add(cmp2mtid_buffer[oldtri_index], i);
            }
            // correct orientation based on cmp offset - assume 0 is wall
            if (!ensureConsistentOrientation(mts, pts, -1 * edir, cmp2mtid, cmp2mtid.Keys.Max()))
            {
                m = null;
                return false;
            }

            // create mesh and done
            m = new Mesh(pts, mts);
            // m is kept even when the mesh is not closed; only the return value reports it.
            return mts.IsClosed();
        }

        /// <summary>
        /// Fixes the winding of the whole mesh from one reference triangle of group cmp: the first
        /// in that group whose normal has a dot product of at most -0.001 with edir. If none
        /// qualifies, the group is flipped and searched once more; a second miss returns false.
        /// Example: edir (0,0,5) and a group with normal (0,0,1) give dot 5, so the group is
        /// flipped to (0,0,-1), dot -5, and a reference is found.
        /// </summary>
        protected static bool ensureConsistentOrientation(IList<IndexTriangle> mts, IList<Point3D> pts, Vector3D edir,
            KeyedHashset<int, int> cmp2mtid, int cmp)
        {
            if (mts == null || pts == null || edir == null || edir.IsZero || cmp2mtid == null
                || !cmp2mtid.TryGetValue(cmp, out HashSet<int> mtids))
                return false;

            int start = -1;
            // Shares start with the caller; start stays -1 until a triangle qualifies, so a rerun
            // after the flip starts clean.
            bool find_ref_mtid()
            {
                foreach (int mtid in mtids)
                {
                    if (mts.IsValidIndex(mtid))
                    {
                        Vector3D normal = mts[mtid].GetNormal(pts);
                        if (normal != null && !normal.IsZero && Vector3D.Dot(normal, edir) <= -0.001)
                        {
                            start = mtid;
                            break;
                        }
                    }
                }
                return start != -1;
            }
            
            if (!find_ref_mtid())
            {
                mts.SubSet(mtids).FlipNormal();
                if (!find_ref_mtid())
                    return false;
            }
            
            // The rest of the mesh takes its orientation from the chosen reference triangle.
            mts.OrientTriangles(start);

            return true;
        }

        /// <summary>
        /// Maps each contour's vertex indices to points. A contour with an index outside pts or
        /// yielding no points is skipped, so the result can be shorter than c2vids; callers compare
        /// the counts.
        /// </summary>
        public static List<List<Point3D>> ContourPoints(List<List<int>> c2vids, IList<Point3D> pts)
        {
            if(pts == null || c2vids == null)
                return null;
            List<List<Point3D>> c2pts = new List<List<Point3D>>();
            foreach (List<int> vids in c2vids)
            {
                if(pts.IsValidIndex(vids?.ToArray()))
                {
                    List<Point3D> vpts = pts.SubSet(vids);
                    if (vpts != null && vpts.Count > 0)
                        c2pts.Add(vpts);
                }
            }
            return c2pts;
        }

        /// <summary>
        /// Returns the contour whose plane projection has the largest bounding-rectangle diagonal,
        /// or -1 for an empty list or when every diagonal is zero. Only a strictly larger diagonal
        /// replaces the current pick, so ties keep the earlier contour. Example: rectangles 4 by 3
        /// and 2 by 2 give diagonals 5 and about 2.83, so the first wins.
        /// </summary>
        public static int FindOuterContourOnPlane(List<List<Point3D>> c2pts, Plane plane)
        {
            if (c2pts == null || plane == null) 
                return -1;
            int oc = -1;
            double max_dim = 0;
            for (int i = 0; i < c2pts.Count; ++i)
            {
                // flatten contour
                Utility.ComputeBoundingRect(c2pts[i].Select(pt => plane.Project(pt)).ToList(), out Point2D bottom_left, out Point2D top_right);
                if (bottom_left != null && top_right != null)
                {
                    double flat_dim = CustomVector.AbsDist(bottom_left, top_right);
                    if (flat_dim > max_dim)
                    {
                        oc = i;
                        max_dim = flat_dim;
                    }
                }
            }
            return oc;
        }

        /// <summary>
        /// Sweeps every contour by the same vector by building one copy of dir per point for the
        /// per-point overload.
        /// </summary>
        protected static void extrusionWall(List<List<Point3D>> c2pts, Vector3D dir, out List<IndexTriangle> wall_mts,
            out List<Point3D> wall_pts, bool remesh = true)
        {
            wall_mts = null;
            wall_pts = null;
            if (c2pts == null || dir == null)
                return;

            // construct c2dirs
            List<List<Vector3D>> c2dirs = c2pts.Where(contour => contour != null)
                .Select(contour => contour.Select(pt => dir).ToList()).ToList();

            extrusionWall(c2pts, c2dirs, out wall_mts, out wall_pts, remesh);
        }

        /// <summary>
        /// Sweeps each contour by its own per-point directions and appends the results into one
        /// wall; c2dirs needs an entry for every index of c2pts. A contour whose sweep fails is
        /// skipped without failing the call.
        /// </summary>
        protected static void extrusionWall(List<List<Point3D>> c2pts, List<List<Vector3D>> c2dirs,
            out List<IndexTriangle> wall_mts, out List<Point3D> wall_pts, bool remesh = true)
        {
            wall_mts = new List<IndexTriangle>();
            wall_pts = new List<Point3D>();
            for (int i = 0; i < c2pts.Count; ++i)
            {
                if (extrusionWall(c2pts[i], c2dirs[i], out var c_mts, out var c_pts, 0.001, remesh))
                {
                    // Example: after a first contour of 10 wall points, the second contour's point
                    // 0 becomes index 10.
                    int offset = wall_pts.Count;
                    wall_mts.AddRange(c_mts.Select(mt => new IndexTriangle(mt.V1 + offset, mt.V2 + offset, mt.V3 + offset)));
                    wall_pts.AddRange(c_pts);
                }
            }
        }

        /// <summary>
        /// Sweeps one contour: wall_pts holds the n original points followed by the n moved points,
        /// so point i pairs with point i + n, the offset given to triangulate. The contour is
        /// cyclic when its first and last points lie within min_length. Example: a closed square
        /// given as 5 points gives 10 wall points, 4 segments and 8 triangles.
        /// </summary>
        protected static bool extrusionWall(List<Point3D> pts, List<Vector3D> dirs, out List<IndexTriangle> wall_mts,
            out List<Point3D> wall_pts, double min_length = 0.001, bool remesh = true)
        {
            wall_mts = null;
            wall_pts = null;
            if (pts == null || dirs == null)
                return false;
            if (pts.Any(pt => pt == null))
                return false;
            if (pts.Count != dirs.Count)
                return false;
            // Counts segments at least min_length long; if none is, all points effectively
            // coincide and the contour is rejected.
            int degenerate_condition = 0;
            for (int i = 0; i < pts.Count - 1; ++i)
            {
                Point3D pt1 = pts[i], pt2 = pts[i + 1];
                if (!(CustomVector.AbsDist(pt1, pt2) < min_length))
                    degenerate_condition += 1;
            }
            if (degenerate_condition == 0)
                return false;

            // extrude 2 -> bot/top sides
            wall_pts = pts.ToList();
            wall_pts.AddRange(Enumerable.Range(0, pts.Count).Select(i => pts[i] + dirs[i]));
            bool cyclic_contour = AreTheSame(pts[0], pts[pts.Count - 1], min_length);
            wall_mts = triangulate(pts.Count, cyclic_contour, pts.Count, 0);
            // With remesh set, the welded, remeshed triangles and points replace the raw strip,
            // and a failed remesh fails the contour.
            if (remesh && !conditionTriangles(wall_mts, wall_pts, out wall_mts, out wall_pts))
                return false;
            return wall_mts != null && wall_mts.Count > 0 && wall_pts != null && wall_pts.Count > 0;
        }

        /// <summary>
        /// Welds points, takes the mesh's contour edges as hard constraints and the edges
        /// PatchEdges finds at the settings' patch angle tolerance as soft constraints, remeshes
        /// with both, then welds the output again. A failure before the final weld leaves both
        /// outputs null.
        /// </summary>
        protected static bool conditionTriangles(IList<IndexTriangle> imts, IList<Point3D> ipts,
            out List<IndexTriangle> omts, out List<Point3D> opts)
        {
            omts = null;
            opts = null;
            // remove duplicated vertices
            if (!ipts.CleanMesh(imts, out List<Point3D> tpts, out List<IndexTriangle> tmts, true))
                return false;
            // identify contour edges
            if (!tmts.GetContourEdges(out HashSet<(int, int)> hc))
                return false;
            // identify edges to be preserved
            RemeshSettings options = new RemeshSettings(null) { AutoEdgeConstraints = false };
            if (!Remesh.PatchEdges(tmts, tpts, options.PatchAngleTol, out HashSet<(int, int)> sc, hc))
                return false;
            // remesh
            Remesh remesher = new Remesh(tmts, tpts, options)
            {
                HardEdgeConstraints = hc,
                SoftEdgeConstraints = sc
            };
            if (!remesher.Run())
                return false;
            // merge points again (including boundary ones as they are not necessarily optimized/on boundary)
            return remesher.OPts.ToArray().CleanMesh(remesher.OMTs.ToArray(), out opts, out omts, true);
        }

        /// <summary>
        /// Appends add_mts and add_pts, shifting each triangle's indices by the previous point
        /// count, and adds one cmp entry to buffer per appended triangle so buffer stays aligned
        /// with mts. Null triangles are skipped but every point is appended. cmp rises even when no
        /// triangle is added, so ids follow call order; with any null argument nothing changes, cmp
        /// included.
        /// </summary>
        protected static void concatMTsAndPts(List<IndexTriangle> mts, List<Point3D> pts,
            IEnumerable<IndexTriangle> add_mts, IEnumerable<Point3D> add_pts, List<int> buffer, ref int cmp)
        {
            if (mts == null || pts == null || add_mts == null || add_pts == null || buffer == null)
                return;
            int id = cmp;
            int offset = pts.Count;
            var add_mts_selection = add_mts.Where(mt => mt != null);
            // add and increment
            // Concats all the Arrays offsetting the indices
            mts.AddRange(add_mts_selection.Select(
                mt => new IndexTriangle(mt.V1 + offset, mt.V2 + offset, mt.V3 + offset)));
            pts.AddRange(add_pts);
            // id holds cmp from before the increment below.
            buffer.AddRange(add_mts_selection.Select(mt => id));
            cmp += 1;
        }
    }
}

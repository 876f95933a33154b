/*
 * Smooths a triangle mesh with native Laplacian smoothing, either over the whole mesh or only in a
 * band around sharp or non-manifold edges. Both Smooth overloads drop unused vertices and scale
 * the remaining points into a unit frame with Normalized. They then run the native smoother on the
 * serialized mesh, read the vertices back and undo the scaling before rebuilding the mesh with
 * CleanMesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using EntityOperators;
using IGL_Interop;
using Map = EntityOperators.Map;

namespace IGLUtil
{
    public class Laplacian
    {
        public static bool Smooth(Mesh m, double rate, int interations, out Mesh processed)
        {
            processed = null;
            // Both steps must succeed. Filtering yields the triangles used with the compacted
            // point list, and normalizing replaces _pts with the scaled copy while keeping centre
            // and scalar for undoing it.
            if (!EntityOperators.Filter.FilterOutUnusedVertices(m?.Triangles, m?.Vertices, out List<IndexTriangle> mts, out List<Point3D> _pts, out int[] _vi_map) || !Normalized(_pts, out _pts, out Point3D centre, out double scalar))
                return false;

            var igl_interop = new LaplacianSmoothingInterop();
            igl_interop.SetMesh(_pts.Serialize(), mts.Serialize());
            igl_interop.Smooth(rate, interations);

            // GetVerts writes three coordinates per vertex into this buffer, so it is sized from
            // the point count, and the loop rebuilds one point from each x, y, z triple.
            var verts = new double[_pts.Count * 3];
            igl_interop.GetVerts(verts);
            _pts.Clear();
            for (int i = 0; i < verts.Length; i += 3)
            {
                _pts.Add(new Point3D(verts[i], verts[i + 1], verts[i + 2]));
            };

            // Each smoothed point is scaled back by scalar and shifted by centre, then paired with
            // the filtered triangles, which index this compacted point list.
            processed = _pts.Select(pt => pt * scalar + centre).ToArray().CleanMesh(mts);
            return processed != null;
        }

        /// <summary>
        /// Laplcian smooth each part of mesh 
        /// apply a feature preserve approach 
        /// If only smooth on feature point it would create not smooth edges. 
        /// If we smooth all point it would over smooth feature region and make it look blury
        /// Find sharp angle edges, and find 2 radius sub mesh region around those edges
        /// </summary>
        public static bool Smooth(Mesh m, double angle, double rate, int interations, out Mesh processed)
        {
            processed = null;
            var mts = m?.Triangles;
            var pts = m?.Vertices;
            if (mts == null || pts == null)
                return false;

            var normals = mts.Select(mt => MeshUtility.Tri.GetNormal(mt, pts)).ToArray();
            var e2mt = MeshUtility.Edge.EdgeToMTMap(mts);
            var feature_pt_is = new HashSet<int>();
            // The edge map's values are triangle indices, so feature_pt_is collects triangles, not
            // vertices. Edges with one triangle are skipped, edges shared by more than two mark
            // all of their triangles, and edges with exactly two mark both when their normals
            // differ by more than angle.
            foreach (var e_pair in e2mt.Values)
            {
                if (e_pair.Count < 2)
                    continue;

                if (e_pair.Count != 2)
                {
                    foreach (var i in e_pair)
                        feature_pt_is.Add(i);

                    continue;
                }

                var n1 = normals[e_pair.First()];
                var n2 = normals[e_pair.Last()];
                if (n1 != null && n2 != null && angle < Vector3D.AngleBetween(n1, n2))
                {
                    foreach (var i in e_pair)
                        feature_pt_is.Add(i);
                }
            }

            var v2mt = MeshUtility.Vert.VertToMTMap(mts);
            if (v2mt == null)
                return false;

            // The smoothing region is the triangle subset FindConnectedByDepth picks from those
            // seed triangles with depth 2, so neighbouring triangles are smoothed along with the
            // feature ones.
            var sub_mts = mts.SubSet(MeshUtility.Tri.FindConnectedByDepth(feature_pt_is, 2, mts, v2mt));
            if (!EntityOperators.Filter.FilterOutUnusedVertices(sub_mts, pts, out sub_mts, out List<Point3D> _pts, out var _vi_map) || !Normalized(_pts, out _pts, out Point3D centre, out double scalar))
                return false;

            // _vi_map[i] is the compacted index of original vertex i, and entries outside _pts are
            // dropped. The inversion keeps a set per compacted index, so each smoothed point can
            // be written back to every original vertex that maps to it.
            var vi_map = new Map.KeyedHashset<int, int>();
            for (int i = 0; i < _vi_map.Length; i++)
            {
                var vi = _vi_map[i];
                if (_pts.IsValidIndex(vi))
                    vi_map.Add(vi, i);
            }

            var igl_interop = new LaplacianSmoothingInterop();
            igl_interop.SetMesh(_pts.Serialize(), sub_mts.Serialize());

            igl_interop.Smooth(rate, interations);

            var verts = new double[_pts.Count * 3];
            igl_interop.GetVerts(verts);
            _pts.Clear();
            for (int i = 0; i < verts.Length; i += 3)
            {
                var smoothed_pt = new Point3D(verts[i], verts[i + 1], verts[i + 2]);
                _pts.Add(smoothed_pt * scalar + centre);
            };

            // first remap some verts
            for (int i = 0; i < _pts.Count; i++)
            {
                // Smoothed points overwrite entries of pts, the collection read from m.Vertices.
                // Vertices outside the region keep their old positions, and the original triangles
                // still index all of them.
                if (vi_map.TryGetValue(i, out var vis))
                    foreach (var vi in vis)
                        if (pts.IsValidIndex(vi))
                            pts[vi] = _pts[i];
            }

            // the other verts are not remapped
            // then clean the mesh
            processed = pts.CleanMesh(mts);
            return processed != null;
        }

        public static bool Normalized(IList<Point3D> ipts, out List<Point3D> opts, out Point3D centre, out double scalar)
        {
            opts = null;
            centre = null;
            scalar = double.NaN;
            if (ipts == null || !ipts.Any())
                return false;

            Utility.BoundingBox(ipts, out Point3D min, out Point3D max);
            if (min == null || max == null)
                return false;

            // finding a offset and scale so it fits in the unit sphere
            var c = (min + max) / 2.0;
            // Example: if min is (0,0,0) and max is (2,2,2), c is (1,1,1). Each point is shifted
            // by -c and divided by f, the AbsDist from min to c, and callers restore it with pt *
            // scalar + centre. An f under 1e-06, as with coincident points, fails.
            var f = CustomVector.AbsDist(min, c);
            if (f < 1e-06)
                return false;

            var inv_f = 1.0 / f;
            opts = ipts.Select(pt => (pt - c) * inv_f).ToList();
            if (double.IsNaN(scalar = f) || (centre = c) == null)
                return false;

            return true;
        }
    }
}

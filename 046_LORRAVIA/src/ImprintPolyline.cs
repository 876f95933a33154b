/*
 * Records a polyline onto a mesh along geodesics and then imprints it. EdgeImprinted replaces each
 * triangle the path crosses with a planar triangulation of its split contour, and MeshComponents
 * groups the imprinted triangles into regions separated by the path. RecordVertices is the entry
 * point: it maps input points to mesh vertex indices, feeds them through the inherited
 * RecordVertex, and finishes with ResetVertices. That override keeps the edge maps and the
 * complete path that the imprint methods read afterwards.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    using KeyedHashsetOfIntInt = EntityOperators.Map.KeyedHashset<int, int>;
    public class ImprintPolyline : GeodesicPolyline
    {

        #region constructor

        public ImprintPolyline(GeometryNode node) : base(node, null)
        {
            config();
        }

        public ImprintPolyline(IList<IndexTriangle> ts, IList<Point3D> vs) : base(ts, vs, null)
        {
            config();
        }

        /// <summary>
        /// Path points come from mesh vertices rather than a plane, and no guide is used.
        /// </summary>
        private void config()
        {
            PlanarPolyline = false;
            if (PolylineGuide != null) PolylineGuide.GuideEnabled = false;
        }

        #endregion

        /// <summary>
        /// Reads the inherited edge maps built while recording, so it is meant to be called after
        /// RecordVertices.
        /// </summary>
        public Mesh EdgeImprinted()
        {
            if (Ts == null || Vs == null || _vv2mtid == null || _vv2pt == null) return null;
            _vv2mtid.UpdateTable();
            _vv2pt.UpdateTable();
            var projpts = Vs.ToList();
            var imp_ts = Ts.ToList();
            List<int> remove_index = new List<int>();
            // Each triangle crossed by the path is handled once, together with all of its edges
            // that the path crosses.
            foreach (var mtid in _vv2mtid.ReverseKeys)
            {
                var edges = _vv2mtid.Reverse[mtid];
                if (edges.Any())
                {
                    var tri = Ts[mtid];
                    List<Point3D> contour = GeodesicUtility.UpdateContour(edges, _vv2pt, Ts, Vs, mtid);
                    // A contour of four points or fewer leaves the triangle unsplit and in place.
                    if (contour.Count > 4)
                    {
                        Point3D[] pts;
                        IndexTriangle[] mts;
                        new DelaunayPlanar(contour).Triangulate(out pts, out mts);
                        // New points are appended after the existing ones, so local triangle
                        // indices are shifted by the current count. With 100 points, local index 2
                        // becomes 102.
                        int offset = projpts.Count;

                        var base_vector = new Vector3D(Vs[tri.V1],Vs[tri.V2],Vs[tri.V3]);
                        foreach (IndexTriangle t in mts)
                        {
                            var vector = new Vector3D(pts[t.V1], pts[t.V2], pts[t.V3]);
                            // A new triangle whose vector opposes the original triangle's vector
                            // is flipped by swapping V1 and V3, so the patch keeps the mesh's
                            // orientation.
                            if (MeshUtility.OppositeVector3Ds(base_vector, vector, CLOSE_POLYLINE_DISTANCE_THRESHOLD))
                            {
                                int temp = t.V1;
                                t.V1 = t.V3;
                                t.V3 = temp;
                            }
                            t.V1 += offset;
                            t.V2 += offset;
                            t.V3 += offset;
                        }
                        projpts.AddRange(pts);
                        imp_ts.AddRange(mts);
                        remove_index.Add(mtid);
                    }
                }
            }
            // Triangles are removed from the highest index down, so each removal does not shift
            // indices still waiting to be removed. For 3 and 7, 7 is removed first.
            foreach (int i in remove_index.OrderByDescending(v => v))
            {
                imp_ts.RemoveAt(i);
            }
            return MeshUtility.CleanMesh(projpts, imp_ts, true);
        }

        public bool MeshComponents(out Mesh imprinted, out KeyedHashsetOfIntInt cmp2mtid)
        {
            cmp2mtid = null;
            imprinted = EdgeImprinted();
            // The path needs at least two points to separate anything.
            int size = _complete_path.Count;
            if (imprinted == null || size < 2) return false;
            HashSet<(int, int)> non_neighs = new HashSet<(int, int)>();

            // Path points are matched to the imprinted mesh's vertices within the threshold.
            // Unmatched points are dropped, so the points on either side of a gap become
            // neighbours.
            var v2pts = RTreeUtility.FindPoints(_complete_path, imprinted.Vertices, true,
                false, CLOSE_POLYLINE_DISTANCE_THRESHOLD);
            var v2mtid_at_path = v2pts?.Where(i => i != -1).ToList(); 

            if (v2mtid_at_path != null)
            {
                for (int i = 0; i < v2mtid_at_path.Count - 1; i++)
                {
                    // Consecutive path vertices give the blocked edges. For vertices 4, 9, 12
                    // these are (4,9) and (9,12), so regions cannot connect across the path.
                    var key = MeshUtility.Edge.Ordered(v2mtid_at_path[i], v2mtid_at_path[i + 1]);
                    if (!MeshUtility.IsInvalid(key)) non_neighs.Add(key);

                }
            }

            MeshUtility.Tri.FindDisjoint(imprinted.Triangles, out var disjoint, blocked_edges: non_neighs);

            if (disjoint == null) return false;
            cmp2mtid = new KeyedHashsetOfIntInt();
            foreach (var d in disjoint)
            {
                if (d == null) continue;
                // Components are keyed 0, 1, 2 and so on in discovery order. Each holds a set of
                // triangle indices from the imprinted mesh.
                cmp2mtid.Add(cmp2mtid.Count, new HashSet<int>(d));
            }
            return cmp2mtid != null;
        }

        /// <summary>
        /// Unlike the base version, this keeps _vv2mtid, _vv2pt and _complete_path, because
        /// EdgeImprinted and MeshComponents need them after RecordVertices finishes.
        /// </summary>
        public override bool ResetVertices(double length, bool explicit_reset = false)
        {
            bool ui_manipulation = length < CLOSE_POLYLINE_DISTANCE_THRESHOLD;
            if (length < CLOSE_POLYLINE_DISTANCE_THRESHOLD)
                Custom.UpdateCoordinates(Vertices.Last(), Vertices.First());

            bool close = ui_manipulation || explicit_reset;

            if (close)
            {
                bool closed = close_and_update_polyline(ref Vertices);
                // have more than 2 vertices, or exactly 2 while closing polyline (first == last)
                if ((Vertices.Count > 2 && closed != false) ||
                    (Vertices.Count > 1 && !closed))
                    RaisePropertyChanged(CREATE_NODE);

                clear_guide();
                Vertices.Clear();

                _previous_index = -1;
                _current_index = -1;
                initial_index = -1;

                RaisePropertyChanged(DONE);
            }
            return close;
        }

        public void RecordVertices(ICurve path, bool close_poly = false, double tol = 1e-6)
        {
            // The curve is converted to a linear path and its vertices are recorded. A null
            // conversion makes the list overload return at once.
            RecordVertices(path.ToLinearPath(close_poly)?.Vertices, close_poly, tol);
        }
        public void RecordVertices(IList<Point3D> pts, bool request_to_close_polyline = false, double tol = 1e-6)
        {
            if (Vs == null || pts == null)  return;
            // Points with no mesh vertex within tol are dropped.
            List<int> pt_indices = RTreeUtility.FindPoints(pts, Vs, true, false, tol)?.Where(pt_index => pt_index != -1).ToList();

            if (pt_indices != null && pt_indices.Count > 0)
            {
                // Closing appends the first index again when the ends differ, so [3, 8, 5] becomes
                // [3, 8, 5, 3].
                if (request_to_close_polyline &&  pt_indices.First() != pt_indices.Last())
                    pt_indices.Add(pt_indices.First());
                foreach (int vid in pt_indices)
                {
                    RecordVertex(vid);
                }
  
                // double.MaxValue is never below the close threshold, so the reset happens only
                // through explicit_reset.
                ResetVertices(double.MaxValue, explicit_reset: true);
            }
        }

        
    }
}

/*
 * Flattens a triangle mesh into a planar uv domain and maps points, paths and meshes between the
 * 3D source and the flattened destination. Assigning Input, done by the constructor and by
 * ApplySeam, clones the mesh, drops unreferenced vertices, orients triangles, builds a source
 * R-tree and sums the area. If no triangle is degenerate it then runs the native parameterizer.
 * That fills _dst_pts index-aligned with _compacted_src_pts and sets the destination tree,
 * bounding box and scalar. The result counts as valid only when the flattened mesh has no
 * self-intersections. Both point lists share the triangle list _compacted_src_mts, so a face index
 * names the same face in either domain.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Dallatix.RTree;
using System;
using System.Collections.Generic;
using System.Linq;

using Deswik.Entities.Cad;
using Deswik.Duf;
using Deswik.Entities;
using Deswik.Entities.Cad;
using Deswik.Serialization;
using EntityOperators;
using EntityOperators.Map;
using Geometry_Backend_Interop;
using GeodesicSearchInterop;

namespace LORRAVIA
{
    public class ParameterizedMesh
    {
        public enum ConversionDirection
        {
            SRC_TO_DST_DOMAIN,
            DST_TO_SRC_DOMAIN,
        }

        private Mesh _input = null;
        public const string SEAM_FAILURE_MESSAGE = "The Primary Path is not valid for this surface.\n";
        private double _area = 0.0;
        /// <summary>
        /// Ratio of a uv edge length to its 3D edge length, rounded to six digits; stays 1.0 until
        /// parameterize reaches its scalar step.
        /// </summary>
        private double _scalar = 1.0;
        private List<IndexTriangle> _compacted_src_mts = null;
        private List<Point3D> _compacted_src_pts = null;
        /// <summary>
        /// uv positions indexed like _compacted_src_pts; an entry can remain null when no face
        /// assigned it a uv.
        /// </summary>
        private List<Point3D> _dst_pts = new List<Point3D>();
        /// <summary>
        /// Per-vertex face sets, built by VertToMTMap after parameterization and consumed only by
        /// the self-intersection check.
        /// </summary>
        private KeyedHashset<int, int> _vertex_to_coincident_indices = null;
        private RTree<int> _src_tree = null;
        private RTree<int> _dst_tree = null;
        private Point3D _min_point = null;
        private Point3D _max_point = null;
        private bool _is_parameterized = false;
        public ParameterizedMesh(Mesh input)
        {
            Input = input;
        }

        public Mesh Input
        {
            get => _input;
            private set
            {
                if (value != null)
                {
                    // Works on a clone of the given mesh rather than on the caller's instance.
                    _input = (Mesh)value.Clone();
                    _compacted_src_mts = _input.Triangles.ToList();
                    _compacted_src_pts = _input.Vertices.ToList();

                    // Both lists are replaced by the filter's compacted outputs, so no vertex is
                    // left unreferenced; the old-to-new index map is discarded.
                    EntityOperators.Filter.FilterOutUnusedVertices((IList<IndexTriangle>)_input.Triangles,
                        (IList<Point3D>)_input.Vertices, out _compacted_src_mts,
                        out _compacted_src_pts, out var idx_map);
                }

                // A null value leaves _input and both lists as they were, and the steps below run
                // again on them.
                if (_compacted_src_mts != null && _compacted_src_pts != null)
                {
                    EntityOperators.MeshUtility.OrientTriangles(_compacted_src_mts);
                    _src_tree = RTreeUtility.BuildTree(_compacted_src_mts, _compacted_src_pts);
                    _area = 0.0;

                    var has_zero_area_triangles = false;
                    if (_compacted_src_pts != null && _compacted_src_mts != null)
                    {
                        foreach (var mt in _compacted_src_mts)
                        {
                            var mt_area = Utility.TriangleArea(_compacted_src_pts[mt.V1],
                                _compacted_src_pts[mt.V2], _compacted_src_pts[mt.V3]);

                            // Any triangle under 1e-06 in area blocks parameterization, but every
                            // triangle's area is still added to _area.
                            if (mt_area < 1e-06)
                                has_zero_area_triangles = true;

                            _area += mt_area;
                        }
                    }

                    // Clears destination points and tree so uv data from an earlier Input does not
                    // survive a failed one; _min_point, _max_point and _scalar are not reset.
                    if (has_zero_area_triangles)
                    {
                        _is_parameterized = false;
                        _dst_pts.Clear();
                        _dst_tree = null;
                        return;
                    }

                    _is_parameterized = parameterize();
                }
            }
        }

        /// <summary>
        /// Cuts the imprinted mesh open along the seam so it can be flattened. Seam vertices are
        /// matched to imprinted vertices, and faces on one side are relinked to duplicate vertices
        /// appended after the originals. The cut mesh then becomes the new Input. The method
        /// returns imprinted-vertex indices of the seam when parameterization succeeds, and
        /// otherwise null with SEAM_FAILURE_MESSAGE in errMsg. A null seam or mesh returns null
        /// with an empty message.
        /// </summary>
        public List<int> ApplySeam(LinearPath seam, Mesh imprinted, out string errMsg)
        {
            errMsg = string.Empty;

            if (seam == null || imprinted == null)
                return null;

            // The imprinted surface points
            var imprinted_pts = imprinted.Vertices;
            var count = imprinted_pts.Length;
            var imprinted_tree = RTreeUtility.BuildTree(imprinted_pts, false, 1e-06);

            // Determining which of the imprinted mesh vertices are on what the user chose as their seam
            var seam_idxs = new HashSet<int>();
            foreach (var seam_pt in seam.Vertices)
            {
                var match_idx = RTreeUtility.FindPoint(imprinted_tree, seam_pt, imprinted_pts,
                    true, false, 1e-06);

                // The HashSet drops repeated matches; a -1 from a failed match is stored here but
                // later filtered by IsValidIndex.
                seam_idxs.Add(match_idx);
            }

            // Using geodesics to split the mesh into two based on the seam
            EntityOperators.GeodesicUtility.FacesOnEitherSideOfPath(imprinted, seam_idxs, out var left_side_seam_faces,
                out var right_side_faces);

            var recombined_pts = imprinted_pts.ToList();

            if (left_side_seam_faces != null && right_side_faces != null)
            {
                // Making copies of the vertices along the seam to double
                // This way the parameterization can flatten the mesh
                var doubled_pts_kv = new Dictionary<int, int>();
                foreach (var seam_idx in seam_idxs)
                {
                    if (!doubled_pts_kv.ContainsKey(seam_idx) &&
                        imprinted.Vertices.IsValidIndex(seam_idx))
                    {
                        // Duplicates are numbered after the existing vertices in insertion order,
                        // e.g. with 100 vertices and seam vertices 7 and 12, they become 100 and
                        // 101.
                        var new_idx = doubled_pts_kv.Keys.Count + count;
                        doubled_pts_kv.Add(seam_idx, new_idx);
                    }
                }

                // index them with their new vertex index
                foreach (var idx in left_side_seam_faces)
                {
                    // IndexTriangle is a reference type, as the null assignment further down
                    // shows, so setting V1 to V3 rewrites the triangle inside imprinted itself.
                    var face = imprinted.Triangles[idx];
                    var verts = EntityOperators.MeshUtility.Vert.ToVerts(face, false);
                    for (int i = 0; i < verts.Count; ++i)
                    {
                        int kv;
                        if (doubled_pts_kv.TryGetValue(verts[i], out kv))
                            verts[i] = kv;
                    }
                    face.V1 = verts[0];
                    face.V2 = verts[1];
                    face.V3 = verts[2];
                }

                // Correlating the doubled index and double point
                var doubled_pts = doubled_pts_kv
                    .Select(kv => imprinted.Vertices[kv.Key]);

                // New vertices for the doubled vertices in the exact same order as their indices
                recombined_pts.AddRange(doubled_pts);
            }

            List<int> seam_vert_idx = null;
            // Reassigning Input reruns compaction, orientation, area checks and parameterization
            // on the cut mesh.
            Input = new Mesh(recombined_pts, imprinted.Triangles);
            if (IsParameterized)
            {
                // imprinted_tree was built before the duplicates were added, so the returned
                // indices refer to the original seam vertices, not their copies.
                seam_vert_idx = RTreeUtility.FindPoints(imprinted_tree, seam.Vertices, imprinted.Vertices,
                    true, false, 1e-06).ToList();
            }
            else
            {
                errMsg = SEAM_FAILURE_MESSAGE;
            }

            return seam_vert_idx;
        }

        public double Area => _area;
        public double Scalar => _scalar;
        public List<Point3D> SrcPoints => _compacted_src_pts;
        public List<Point3D> DstPoints => _dst_pts;
        public RTree<int> SrcTree => _src_tree;

        public RTree<int> DstTree => _dst_tree;
        public Point3D MinPoint => _min_point;
        public Point3D MaxPoint => _max_point;
        public bool IsParameterized => _is_parameterized;
        /// <summary>
        /// Returns true only when the native parameterizer yields one face per source face and the
        /// flattened mesh has no self-intersections.
        /// </summary>
        private bool parameterize()
        {
            var out_val = false;
            var uvs_list = new List<Point3D>();
            var new_mesh_faces = new List<IndexTriangle>();
            if (_compacted_src_mts != null && _compacted_src_pts != null)
            {

                // Converting the data to types readable by the C++ layer
                var pts = _compacted_src_pts.Serialize();
                var faces = _compacted_src_mts.Serialize();

                // The parameterization procedure will fill these containers with the resulting data
                var uvs_out = new List<double>();
                var new_mesh_faces_out = new List<Tuple<int, int>>();

                var parameterizer = new MeshParameterizer(pts, faces);
                try
                {
                    // An exception is swallowed, leaving the output lists empty or partial; the
                    // face-count check below then decides whether anything is used.
                    parameterizer.Parameterize(uvs_out, new_mesh_faces_out);
                }
                catch
                {

                }

                ///////////////////////////////////////////////////////////////
                ///// INTERPRETING OUTPUT FROM THE PARAMAETERIZER
                ///////////////////////////////////////////////////////////////
                // Generating uvs out of the flat list of doubles
                for (int i = 0; i < uvs_out.Count; i += 2)
                    uvs_list.Add(new Point3D(uvs_out.ElementAt(i), uvs_out.ElementAt(i + 1), 0.0));

                // The parameterizer returns a flattened list of index pairs, three per face;
                // the second item of each pair is the uv index
                for (int j = 0; j < new_mesh_faces_out.Count; j += 3)
                {
                    var index_out_x = new_mesh_faces_out.ElementAt(j);
                    var index_out_y = new_mesh_faces_out.ElementAt(j + 1);
                    var index_out_z = new_mesh_faces_out.ElementAt(j + 2);

                    // Only Item2, the uv index, is kept; Item1 of each pair is ignored.
                    new_mesh_faces.Add(new IndexTriangle(index_out_x.Item2,
                        index_out_y.Item2, index_out_z.Item2));
                }

                // If the faces do not match in count, something went wrong.
                if (new_mesh_faces.Count == _compacted_src_mts.Count)
                {
                    // Every entry starts null so that the first face reaching a vertex fixes its
                    // uv, and later faces sharing that vertex leave it unchanged.
                    _dst_pts = _compacted_src_pts.Select(pt => (Point3D)null).ToList();

                    for (int mt_idx = 0; mt_idx < _compacted_src_mts.Count; ++mt_idx)
                    {
                        int[] src_vert_idxs = new[]
                        {
                            _compacted_src_mts[mt_idx].V1,
                            _compacted_src_mts[mt_idx].V2,
                            _compacted_src_mts[mt_idx].V3
                        };
                        int[] dst_uv_idxs = new[]
                        {
                            new_mesh_faces[mt_idx].V1, new_mesh_faces[mt_idx].V2, new_mesh_faces[mt_idx].V3
                        };

                        for (int i = 0; i < 3; ++i)
                        {
                            int src_vert_idx = src_vert_idxs[i];
                            int dst_uv_idx = dst_uv_idxs[i];

                            if (src_vert_idx != -1 && _dst_pts[src_vert_idx] == null)
                            {
                                var pt = uvs_list[dst_uv_idx];
                                if (pt != null)
                                {
                                    _dst_pts[src_vert_idx] = (Point3D) pt.Clone();
                                }
                            }
                        }
                    }

                    Utility.BoundingBox(_dst_pts, out _min_point, out _max_point);
                    // The destination tree reuses the source triangle list over uv positions,
                    // keeping face indices aligned across domains.
                    _dst_tree = RTreeUtility.BuildTree(_compacted_src_mts, _dst_pts);
                    _vertex_to_coincident_indices = EntityOperators.MeshUtility.Vert.VertToMTMap(_compacted_src_mts, 0);

                    // break only leaves the inner edge loop, so each face with a usable edge
                    // overwrites _scalar and the last such face decides it; e.g. a uv edge of 0.5
                    // over a 3D edge of 2 gives 0.25.
                    foreach (var mt in _compacted_src_mts)
                    {
                        var ids = new int[] { mt.V1, mt.V2, mt.V3, mt.V1 };

                        for (int i = 0; i < 3; ++i)
                        {
                            if (ids[i] != -1 && ids[i + 1] != -1)
                            {
                                var pt_1 = _compacted_src_pts[ids[i]];
                                var uv_1 = _dst_pts[ids[i]];
                                var pt_2 = _compacted_src_pts[ids[i + 1]];
                                var uv_2 = _dst_pts[ids[i + 1]];

                                var uv_dst_magnitude = uv_1.AbsDist(uv_2);
                                var pt_magnitude = pt_1.AbsDist(pt_2);
                                if (pt_magnitude > 0.0 && uv_dst_magnitude > 0.0)
                                {
                                    _scalar = Math.Round(uv_dst_magnitude / pt_magnitude, 6);
                                    break;
                                }
                            }
                        }
                    }

                    // A self-intersecting flattening is treated as a failed parameterization.
                    out_val = !find_selfintersection_on_parameterized_mesh();
                }
            }
            return out_val;
        }

        /// <summary>
        /// Maps a point between corresponding triangles of two domains: each triangle is projected
        /// onto its own plane, the input is interpolated from the 2D source triangle to the 2D
        /// target triangle, and the result is lifted back to 3D on the target plane. It returns
        /// null for null arguments or when any vertex index is out of range for either list.
        /// </summary>
        public static Point3D PointInterpolation(Point3D input, IndexTriangle face,
            List<Point3D> input_domain, List<Point3D> output_domain)
        {
            Point3D out_val = null;
            if (face != null && input_domain != null && output_domain != null && input != null)
            {
                var vert_idx = EntityOperators.MeshUtility.Vert.ToVerts(face, false);
                var pts_a = new List<Point3D>();
                var pts_b = new List<Point3D>();

                foreach (var idx in vert_idx)
                {
                    if (idx >= 0 && idx < input_domain.Count && idx < output_domain.Count)
                    {
                        pts_a.Add(input_domain[idx]);
                        pts_b.Add(output_domain[idx]);
                    }
                }

                if (pts_a.Count == 3 && pts_b.Count == 3)
                {
                    var plane_a = new Plane(pts_a[0], pts_a[1], pts_a[2]);
                    var projected_pts_a = new List<Point2D>();
                    foreach (var pt in pts_a)
                        projected_pts_a.Add(plane_a.Project(pt));

                    // The input is projected onto plane A, so an offset off the triangle's plane
                    // is dropped before interpolation.
                    var projected_input = plane_a.Project(input);

                    var plane_b = new Plane(pts_b[0], pts_b[1], pts_b[2]);
                    var projected_pts_b = new List<Point2D>();
                    foreach (var pt in pts_b)
                        projected_pts_b.Add(plane_b.Project(pt));

                    var new_uv = EntityOperators.Custom.LinearInterpolation(projected_input,
                        (IList<Point2D>)projected_pts_a, (IList<Point2D>)projected_pts_b);
                    if (new_uv != null)
                        out_val = plane_b.PointAt(new_uv);
                }
            }
            return out_val;
        }

        /// <summary>
        /// An out-of-range index leaves mt null, which makes the overload below return null.
        /// </summary>
        public static Point3D PointInterpolation(Point3D input, List<IndexTriangle> faces,
            int index, List<Point3D> input_domain, List<Point3D> output_domain)
        {
            IndexTriangle mt = null;
            if (input != null && faces != null && index >= 0 && index < faces.Count)
                mt = faces[index];

            return PointInterpolation(input, mt, input_domain, output_domain);
        }

        /// <summary>
        /// Finds faces of input_domain touching the point within 1e-06 and interpolates through the
        /// first one; a point lying on no face yields null.
        /// </summary>
        private Point3D convert_pt(Point3D input_pt, RTree<int> input_tree,
            List<Point3D> input_domain, List<Point3D> output_domain)
        {
            Point3D out_val = null;

            if (input_pt != null && input_tree != null && _compacted_src_mts != null &&
                input_domain != null && output_domain != null)
            {
                var match_indices = RTreeUtility.CoincidentMTsAtPoint(input_pt, input_tree, input_domain,
                    _compacted_src_mts, true, 1e-06, 6);

                // Fetch the src_mt that the point exists in
                if (match_indices != null && match_indices.Any())
                {
                    out_val = PointInterpolation(input_pt, _compacted_src_mts[match_indices.First()],
                        input_domain, output_domain);
                }
            }
            return out_val;
        }

        /// <summary>
        /// Any value other than SRC_TO_DST_DOMAIN converts from the destination domain back to the
        /// source.
        /// </summary>
        public Point3D ConvertPoint(Point3D input_pt, ConversionDirection conversion)
        {
            if (conversion == ConversionDirection.SRC_TO_DST_DOMAIN)
                return convert_pt(input_pt, _src_tree, _compacted_src_pts, _dst_pts);
            return convert_pt(input_pt, _dst_tree, _dst_pts, _compacted_src_pts);
        }

        /// <summary>
        /// Offsets a uv vertex by delta_pt, maps the result back to 3D, and divides the length of
        /// delta_pt by that point's distance from the vertex's source position. The first vertex
        /// whose offset lands on a face decides; 1.0 is returned if none does. Example: a delta of
        /// length 0.1 mapping to a point 0.4 away gives 0.25.
        /// </summary>
        public double GetScalar(Point3D delta_pt)
        {
            var out_val = 1.0;
            if (_dst_pts != null && delta_pt != null)
            {
                var pt_magnitude = delta_pt.DistanceTo(Point3D.Origin);

                for (int i = 0; i < _dst_pts.Count; ++i)
                {
                    var src_pt = _compacted_src_pts[i];
                    var query_pt = _dst_pts[i] + delta_pt;
                    var answer_pt = convert_pt(query_pt, _dst_tree, _dst_pts, _compacted_src_pts);

                    if (answer_pt != null)
                    {
                        out_val = pt_magnitude / answer_pt.AbsDist(src_pt);
                        break;
                    }
                }
            }
            return out_val;
        }

        /// <summary>
        /// Checks the _dsts_pts (parameterized mesh) for self intersections.
        /// Returns true when self-intersections are found and false otherwise.
        /// </summary>
        /// <param name="tol"></param>
        /// <param name="roundoff_digits"></param>
        /// <returns></returns>
        private bool find_selfintersection_on_parameterized_mesh(double tol = 1e-06, int roundoff_digits = 6)
        {
            var out_val = false;

            if (_compacted_src_mts != null && _dst_pts != null && _dst_tree != null &&
                _vertex_to_coincident_indices != null)
            {
                for (int i = 0; i < _dst_pts.Count; ++i)
                {
                    var pt_to_find = _dst_pts[i];
                    HashSet<int> coincident_face_idxs = null;
                    // Vertices without an entry in the face map are not tested.
                    if (_vertex_to_coincident_indices.TryGetValue(i, out coincident_face_idxs))
                    {
                        var coincident_faces = RTreeUtility.CoincidentMTsAtPoint(pt_to_find, _dst_tree,
                            _dst_pts, _compacted_src_mts, false, tol, roundoff_digits,
                            true, coincident_face_idxs);

                        // Any face reported for a uv vertex, given that vertex's own face set, is
                        // counted as an overlap in the flattened mesh.
                        if (coincident_faces != null && coincident_faces.Any())
                        {
                            out_val = true;
                            break;
                        }
                    }
                }
            }

            return out_val;
        }

        /// <summary>
        /// Inserts p0 and p1 into the faces they lie on, using a 0.1 tolerance, and passes the
        /// result to the native geodesic solver. It then reads the path back as x, y, z triples,
        /// reversed. It returns null for null arguments, a failed insertion, or an endpoint that
        /// cannot be located in the new mesh.
        /// </summary>
        protected List<Point3D> geodesic_path_on_mesh(Point3D p0, Point3D p1,
            RTree<int> rtree, List<IndexTriangle> mts, List<Point3D> pts)
        {
            List<Point3D> out_val = null;

            if (p0 != null && p1 != null && rtree != null && mts != null && pts != null)
            {
                // Make a mesh to use, then search the path geodesically
                var mesh = MeshUtility.InsertVertices(RTreeUtility.CoincidentMTsAtPoint(
                    new[]
                    {
                        p0, p1
                    }, rtree, pts, mts, false, 0.1, 6, false), pts, mts);

                if (mesh != null)
                {
                    var mesh_tree = RTreeUtility.BuildTree(
                        mesh.Vertices.ToList(), false, 1e-06);

                    var pts_s = mesh.Vertices.Serialize();
                    var fcs_s = mesh.Triangles.Serialize();

                    var geodesicMesh = new GeodesicSearchInterop.GeodesicMesh(pts_s, fcs_s);
                    geodesicMesh.setMesh();

                    var p0_idx = RTreeUtility.FindPoint(mesh_tree, p0,
                        mesh.Vertices.ToList(), true, false, 1e-06);

                    var p1_idx = RTreeUtility.FindPoint(mesh_tree, p1,
                        mesh.Vertices.ToList(), true, false, 1e-06);

                    if (p0_idx != -1 && p1_idx != -1)
                    {
                        // The vertex indices are passed as unsigned values, which is why both were
                        // first checked against -1.
                        geodesicMesh.runGeodesic((uint)p0_idx, (uint)p1_idx);

                        out_val = new List<Point3D>();
                        var gpath = new List<Tuple<Tuple<int, int>, List<int>>>();
                        var path_doubles = new List<double>();
                        geodesicMesh.copyOutput(path_doubles,
                            gpath);

                        // path_doubles holds consecutive x, y, z values, three per path point.
                        for (int i = 0; i < path_doubles.Count; i += 3)
                        {
                            var pt = new Point3D(path_doubles.ElementAt(i), path_doubles.ElementAt(i + 1),
                                path_doubles.ElementAt(i + 2));
                            out_val.Add(pt);
                        }
                        out_val.Reverse();
                    }
                }
            }
            return out_val;
        }

        /// <summary>
        /// The endpoints must be given in uv coordinates, since the search runs over the
        /// destination tree and points.
        /// </summary>
        public List<Point3D> GeodesicPathOnParameterized(Point3D p0, Point3D p1)
        {
            return geodesic_path_on_mesh(p0, p1, _dst_tree, _compacted_src_mts, _dst_pts);
        }

        /// <summary>
        /// The endpoints are given in 3D, and the search runs over the compacted source mesh.
        /// </summary>
        public List<Point3D> GeodesicPathOnSource(Point3D p0, Point3D p1)
        {
            return geodesic_path_on_mesh(p0, p1, _src_tree, _compacted_src_mts, _compacted_src_pts);
        }

        /// <summary>
        /// Builds a mesh from cloned uv points over the source faces, then lets GetMesh place and
        /// scale it relative to the source.
        /// </summary>
        public Mesh UnfoldMesh()
        {
            Mesh output = null;
            if (_dst_pts != null && _compacted_src_pts != null)
            {
                var pts_uv = _dst_pts.Select(pt => (Point3D)pt.Clone()).ToList();
                output = GetMesh(pts_uv, _compacted_src_mts, _compacted_src_pts,
                    _compacted_src_mts, out var indicators);
            }
            return output;
        }

        /// <summary>
        /// Cleans the uv mesh and returns null if cleaning fails. When a vertex map comes back, the
        /// mesh is moved so its XY centre matches the xyz centre, then scaled in XY by the square
        /// root of the area ratio and flattened in Z. indicators is always returned null.
        /// </summary>
        public static Mesh GetMesh(List<Point3D> pt_uv, List<IndexTriangle> f_uv, List<Point3D> pt_xyz,
            List<IndexTriangle> f_xyz, out List<Line> indicators)
        {
            indicators = null;
            if (!EntityOperators.MeshUtility.CleanMesh(pt_uv, f_uv, out var new_pts, out var new_mts,
                out var vert_idx_map, true))
            {
                return null;
            }

            var new_mesh = new Mesh(new_pts, new_mts);
            if (vert_idx_map != null)
            {
                EntityOperators.Custom.GetMinMaxCentrePoints(new_pts, out var min_pt, out var max_pt,
                    out var center_pt);

                EntityOperators.Custom.GetMinMaxCentrePoints(pt_xyz, out var min_pt_old, out var max_pt_old,
                    out var center_pt_old);

                var area_xyz = EntityOperators.Custom.GetArea(f_xyz, pt_xyz);
                var area_uv = EntityOperators.Custom.GetArea(new_mts, new_pts);
                var m_scalar = area_uv < 1E-06 ? 1D : (area_xyz / area_uv);
                // Example: an xyz area of 400 over a uv area of 4 gives 100, so the scale is 10; a
                // ratio below 1 becomes 1, so the mesh is never shrunk.
                m_scalar = m_scalar >= 1 ? Math.Sqrt(m_scalar) : 1;

                // delta_z is min Z minus max Z, e.g. 10 - 15 = -5, so the target level min_z +
                // delta_z is 5, below the source's lowest point.
                var delta_z = (min_pt_old.Z - max_pt_old.Z) / 1;
                new_mesh.Translate(new Vector3D(
                    center_pt_old.X - center_pt.X,
                    center_pt_old.Y - center_pt.Y,
                    min_pt_old.Z + delta_z));

                // A Z factor of 0 collapses every vertex onto the plane at the Z of the scaling
                // centre.
                new_mesh.Scale(new Point3D(
                    center_pt_old.X,
                    center_pt_old.Y,
                    min_pt_old.Z + delta_z),
                    m_scalar, m_scalar, 0);
            }

            return new_mesh;
        }
    }
}

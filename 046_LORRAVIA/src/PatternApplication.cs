/*
 * Turns a set of face pieces or a single mesh into one open surface, lays a point pattern on it
 * through SurfacePattern, and records which piece or triangle each pattern point lies in. With
 * pieces, the Pieces setter calls set_faces, which merges the meshes of every piece's node, keeps
 * the result only when it forms exactly one open part, and registers each piece triangle in the
 * _hack R-tree. With a mesh, the constructor registers the mesh's own triangles with a null piece
 * instead. ConfigurePrimary and ConfigureSecondary set the cut paths, and CreatePattern fills
 * Pattern, whose setter maps the points to pieces through the R-tree. Without a SurfacePattern,
 * the result members give null, 0 or false.
 */
using EntityOperators;
using Dallatix.RTree;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class PatternApplication
    {
        /// <summary>
        /// Multi-line guidance for a surface that cannot be flattened, made public and constant so
        /// callers can display it.
        /// </summary>
        public const string PARAMETERIZE_FAILURE_MESSAGE = "The provided surface may not be parameterized due to its curvature or defects\n" +
            "Please try:\n" +
            "1. repairing the surface before using it in the model\n" +
            "2. adding a Primary Path to define a seam that will cut through the surface\n" +
            "3. OR selecting a surface patch that can be unfolded\n";

        private devDept.Eyeshot.Entities.Mesh _surface;
        private devDept.Eyeshot.Entities.PointCloud _pattern;
        private List<EntityPiece> _pieces;

        private SurfacePattern _surface_pattern;

        /// <summary>
        /// Groups the FACE pieces by their ViewIndependentNode; set_faces builds it and Nodes
        /// exposes its keys.
        /// </summary>
        private Dictionary<GeometryNode, List<EntityPiece>> _node_to_faces_map;
        /// <summary>
        /// For each node whose sub-entity has a mesh, holds that mesh's triangle list and vertex
        /// list, so node-local triangle indices stored in _hack can be turned back into points.
        /// </summary>
        private Dictionary<GeometryNode, Tuple<IList<devDept.Geometry.IndexTriangle>, IList<devDept.Geometry.Point3D>>> _node_to_mesh_map;

        #region hack for point-to-piece mapping
        /// <summary>
        /// Spatial index of triangle bounding boxes. Each value pairs either a piece with a
        /// triangle index local to that piece's node mesh, or a null piece with an index into
        /// Surface.Triangles. Each of the two mapping methods uses only one of these kinds.
        /// </summary>
        private RTree<Tuple<EntityPiece, int>> _hack = new RTree<Tuple<EntityPiece, int>>();
        #endregion

        /// <summary>
        /// Keeps only FACE-level pieces, and assigning Pieces runs set_faces, which may build
        /// Surface. A null or empty list assigns nothing, so Pieces, Surface and Nodes stay null.
        /// </summary>
        public PatternApplication(List<EntityPiece> pieces)
        {
            if (pieces != null && pieces.Any())
                Pieces = pieces.Where(piece =>
                {
                    return piece.EntityLevel == EntityLevel.FACE;
                }).ToList();
        }

        /// <summary>
        /// Uses the given mesh directly as Surface. The mesh must not be null, because its vertices
        /// and triangles are read right away.
        /// </summary>
        public PatternApplication(devDept.Eyeshot.Entities.Mesh surface)
        {
            Surface = surface;

            #region initialize the hack
            var vertices = Surface.Vertices;

            // Adds each triangle's axis-aligned bounding box to the R-tree with a null piece and
            // its index i into Surface.Triangles, the form that getSingleMapping reads.
            for (int i = 0; i < Surface.Triangles.Length; i++)
            {
                var tri = Surface.Triangles[i];
                var temp_min = new devDept.Geometry.Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
                var temp_max = new devDept.Geometry.Point3D(double.MinValue, double.MinValue, double.MinValue);
                devDept.Geometry.Utility.BoundingBox(new devDept.Geometry.Point3D[] { vertices[tri.V1], vertices[tri.V2], vertices[tri.V3] }, out temp_min, out temp_max);
                var rect = RTreeUtility.BoxToRect(temp_min, temp_max);
                _hack.Add(rect, new Tuple<EntityPiece, int>(null, i));
            }
            #endregion
        }

        #region results
        public double Area
        {
            get { return _surface_pattern != null ? _surface_pattern.Area : 0; }
        }

        /// <summary>
        /// Fits input as the primary path through SurfacePattern, then builds a seam from the
        /// fitted path, whatever the first step reported. Messages from both steps are joined with
        /// a newline, so message A and seam message B become A, a newline, then B; if only one step
        /// reports, its message is returned alone.
        /// </summary>
        public devDept.Eyeshot.Entities.LinearPath ConfigurePrimary(devDept.Eyeshot.Entities.LinearPath input, out string errmsg)
        {
            errmsg = string.Empty;

            devDept.Eyeshot.Entities.LinearPath output = null;

            if (_surface_pattern != null)
            {
                output = _surface_pattern.RunGeodesicAndSetPrimaryPath(input, out errmsg);

                _surface_pattern.GenerateSeam(output, out string seam_errmsg);
                if (!string.IsNullOrEmpty(seam_errmsg))
                {
                    if (string.IsNullOrEmpty(errmsg))
                        errmsg = seam_errmsg;
                    else
                    {
                        errmsg += Environment.NewLine + seam_errmsg;
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Works like ConfigurePrimary for the secondary path, but with no seam step; it returns
        /// null with an empty message when no SurfacePattern exists.
        /// </summary>
        public devDept.Eyeshot.Entities.LinearPath ConfigureSecondary(devDept.Eyeshot.Entities.LinearPath input, out string errmsg)
        {
            errmsg = string.Empty;

            devDept.Eyeshot.Entities.LinearPath output = null;

            if (_surface_pattern != null)
            {
                output = _surface_pattern.RunGeodesicAndSetSecondaryPath(input, out errmsg);
            }

            return output;
        }

        /// <summary>
        /// Pattern is always reassigned, set to null when there is no SurfacePattern or spec is
        /// null, and each assignment reruns the point-to-piece mapping.
        /// </summary>
        public void CreatePattern(PatternSpecification spec)
        {
            devDept.Eyeshot.Entities.PointCloud output = null;

            if (_surface_pattern != null && spec != null)
            {
                _surface_pattern.GetPattern(spec, out output, 6);
            }

            Pattern = output;
        }
        #endregion

        /// <summary>
        /// Each assignment rebuilds the node maps and the merged surface through set_faces.
        /// </summary>
        public List<EntityPiece> Pieces
        {
            get { return _pieces; }
            private set
            {
                _pieces = value;
                set_faces();
            }
        }

        public List<GeometryNode> Nodes
        {
            get
            {
                return _node_to_faces_map == null ? null : _node_to_faces_map.Keys.ToList();
            }
        }

        public devDept.Eyeshot.Entities.Mesh Surface
        {
            get { return _surface; }
            // Only a non-null mesh rebuilds BoundingCurves and creates a new SurfacePattern.
            private set
            {
                _surface = value;
                if (_surface != null)
                {
                    BoundingCurves = Geometer.getBoundingCurves(_surface);
                    _surface_pattern = new SurfacePattern(_surface);
                }
            }
        }

        public bool IsParameterized
        {
            get { return _surface_pattern != null && _surface_pattern.IsParameterized; }
        }

        public List<devDept.Eyeshot.Entities.ICurve> BoundingCurves { get; private set; }



        public devDept.Eyeshot.Entities.PointCloud Pattern
        {
            get { return _pattern; }
            // Each assignment reruns map_point_to_entity_piece; with a null cloud or no piece
            // data, PointIndexToPieceIndex keeps its previous contents.
            private set
            {
                _pattern = value;
                map_point_to_entity_piece();
            }
        }

        public devDept.Eyeshot.Entities.Mesh GetParameterized()
        {
            devDept.Eyeshot.Entities.Mesh pts = null;
            if (_surface_pattern != null)
                pts = _surface_pattern.UnfoldMesh();
            return pts;
        }

        /// <summary>
        /// The key is the pattern vertex index. The value is an index into Pieces when filled by
        /// map_point_to_entity_piece, or into Surface.Triangles when filled by getSingleMapping. A
        /// point that lies in no triangle has no key.
        /// </summary>
        public Dictionary<int, int> PointIndexToPieceIndex { get; private set; }

        #region private methods
        private void set_faces()
        {
            // Clears the surface first, so it stays null unless the merged mesh turns out to be
            // exactly one open part.
            Surface = null;

            if (_pieces != null)
            {
                _node_to_faces_map = new Dictionary<GeometryNode, List<EntityPiece>>(_pieces.Count);
                foreach (var p in _pieces)
                {
                    var node = p.ViewIndependentNode;
                    if (node != null)
                    {
                        List<EntityPiece> node_pieces = null;
                        // Creates a node's list the first time the node is seen, so pieces that
                        // share a node collect in one list in input order.
                        if (!_node_to_faces_map.TryGetValue(node, out node_pieces))
                        {
                            node_pieces = new List<EntityPiece>();
                            _node_to_faces_map.Add(node, node_pieces);
                        }

                        node_pieces?.Add(p);
                    }
                }
            }
            else
            {
                return;
            }

            var pn_pts = new List<devDept.Geometry.Point3D>();
            var pn_tgs = new List<devDept.Geometry.IndexTriangle>();

            _node_to_mesh_map = new Dictionary<GeometryNode, Tuple<IList<devDept.Geometry.IndexTriangle>, IList<devDept.Geometry.Point3D>>>(_node_to_faces_map.Keys.Count);

            // Running vertex offset for the merged mesh: each node's triangles are renumbered by
            // the number of vertices already appended. For example, if node A has 4 vertices, node
            // B's triangle (0,1,2) becomes (4,5,6).
            int shift = 0;
            foreach (var n in _node_to_faces_map.Keys)
            {
                if (n != null)
                {
                    var sub = n.Sub;
                    if (sub != null)
                    {
                        var extr_tgs = sub.Mesh?.Ts;
                        var extr_pts = sub.Mesh?.Vs;
                        var extr_mtFace = sub.MTtoFace;

                        if (extr_tgs != null && extr_pts != null && extr_mtFace != null)
                        {
                            _node_to_mesh_map.Add(n, new Tuple<IList<devDept.Geometry.IndexTriangle>, IList<devDept.Geometry.Point3D>>(extr_tgs, extr_pts));
                            foreach (var p in _node_to_faces_map[n])
                            {
                                // Reverse gives the node-mesh triangle indices that belong to this
                                // piece's face; an index of -1 means no triangle, and it is
                                // skipped.
                                var mtFaceIdxs = extr_mtFace.Reverse[p.RefID];
                                foreach (var mTidx in mtFaceIdxs)
                                {
                                    devDept.Geometry.IndexTriangle extr_tg = null;
                                    if (mTidx != -1)
                                    {
                                        extr_tg = extr_tgs[mTidx];
                                    }

                                    if (extr_tg != null)
                                    {
                                        pn_tgs.Add(new devDept.Geometry.IndexTriangle(extr_tg.V1 + shift, extr_tg.V2 + shift, extr_tg.V3 + shift));
                                    }

                                    #region hack
                                    // Stores the unshifted node-local index mTidx with the piece,
                                    // because map_point_to_entity_piece looks it up in that node's
                                    // own triangle list, not in the merged one.
                                    if (extr_tg != null)
                                    {
                                        var temp_min = new devDept.Geometry.Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
                                        var temp_max = new devDept.Geometry.Point3D(double.MinValue, double.MinValue, double.MinValue);
                                        devDept.Geometry.Utility.BoundingBox(new devDept.Geometry.Point3D[] { extr_pts[extr_tg.V1], extr_pts[extr_tg.V2], extr_pts[extr_tg.V3] }, out temp_min, out temp_max);
                                        var rect = RTreeUtility.BoxToRect(temp_min, temp_max);
                                        _hack.Add(rect, new Tuple<EntityPiece, int>(p, mTidx));
                                    }
                                    #endregion
                                }
                            }

                            // Appends all of the node's vertices, even those no selected piece
                            // uses, because the shifted triangle indices refer to the node's full
                            // vertex list.
                            pn_pts.AddRange(extr_pts);
                            shift += extr_pts.Count;
                        }
                    }
                }
            }

            // Accepts the merged, cleaned mesh only if it splits into exactly one connected part
            // that is not closed; several parts or a closed shell leave Surface null. Accepting it
            // builds a new SurfacePattern, and Pattern is set to null for the new surface.
            var disjoint = EntityOperators.MeshUtility.Tri.FindDisjoint(EntityOperators.MeshUtility.CleanMesh(pn_pts, pn_tgs));
            if (disjoint != null && disjoint.Count == 1 && !(disjoint.First().IsClosed))
            {
                Surface = disjoint.First();
                Pattern = null;
            }
        }

        /// <summary>
        /// Maps pattern points to triangle indices of Surface using the index entries without a
        /// piece; entries with a piece hold node-local indices and are skipped. The first
        /// triangle that contains a point wins. The result also replaces PointIndexToPieceIndex.
        /// </summary>
        public Dictionary<int, int> getSingleMapping(double tol = 1e-6)
        {
            if (_hack != null)
            {
                if (Pattern?.Vertices != null)
                {
                    PointIndexToPieceIndex = new Dictionary<int, int>(Pattern.Vertices.Length);
                    for (int i = 0; i < Pattern.Vertices.Length; i++)
                    {
                        var pt = Pattern.Vertices[i];
                        var rect_pt = RTreeUtility.PointToRect(pt, tol);
                        if (rect_pt != null)
                        {
                            var tgs_hit = _hack.Intersects(rect_pt);
                            if (tgs_hit != null && tgs_hit.Count > 0)
                            {
                                foreach (var tg_hit in tgs_hit)
                                {
                                    if (tg_hit.Item1 != null)
                                        continue;
                                    #region retrieve the triangle
                                    // Surface must be set here: index entries with a null piece
                                    // come only from the mesh constructor, which sets Surface.
                                    var extr_tgs = Surface.Triangles;
                                    var extr_pts = Surface.Vertices;
                                    var mTidx = tg_hit.Item2;
                                    var mT = extr_tgs[mTidx];
                                    #endregion

                                    var f_pts = new devDept.Geometry.Point3D[] { extr_pts[mT.V1], extr_pts[mT.V2], extr_pts[mT.V3], pt };
                                    var plane = new devDept.Geometry.Plane(extr_pts[mT.V1], extr_pts[mT.V2], extr_pts[mT.V3]);
                                    if (RTreeUtility.ArePointsInTriangle(f_pts, plane, tol, 6, false, true))
                                    {
                                        #region store
                                        // The loop stops at the first containing triangle either
                                        // way, so a point on a shared edge maps to whichever
                                        // triangle the R-tree lists first.
                                        if (PointIndexToPieceIndex.ContainsKey(i))
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            PointIndexToPieceIndex.Add(i, mTidx);
                                        }
                                        break;
                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return PointIndexToPieceIndex;
        }

        /// <summary>
        /// For each pattern vertex, queries _hack with a small box built from the point and tol,
        /// and skips entries without a piece. It looks up each candidate's node-local triangle in
        /// _node_to_mesh_map and tests whether the point truly lies inside. The stored value is the
        /// piece's position in Pieces. A vertex inside no triangle gets no entry, so the map can
        /// have fewer keys than the pattern has points.
        /// </summary>
        private void map_point_to_entity_piece(double tol = 1e-6)
        {
            if (_hack != null)
            {
                if (Pattern?.Vertices != null && Pieces != null && _node_to_mesh_map != null)
                {
                    PointIndexToPieceIndex = new Dictionary<int, int>(Pattern.Vertices.Length);
                    for (int i = 0; i < Pattern.Vertices.Length; i++)
                    {
                        var pt = Pattern.Vertices[i];
                        var rect_pt = RTreeUtility.PointToRect(pt, tol);
                        if (rect_pt != null)
                        {
                            var tgs_hit = _hack.Intersects(rect_pt);
                            if (tgs_hit != null && tgs_hit.Count > 0)
                            {
                                foreach (var tg_hit in tgs_hit)
                                {
                                    if (tg_hit != null)
                                    {
                                        #region retrieve the sub-entity
                                        var piece = tg_hit.Item1;
                                        if (piece != null)
                                        {
                                            var node = piece?.ViewIndependentNode;
                                            if (node != null && _node_to_mesh_map.TryGetValue(node, out var entry_tgs_pts))
                                            {
                                                if (entry_tgs_pts != null)
                                                {
                                                    var extr_tgs = entry_tgs_pts.Item1;
                                                    var extr_pts = entry_tgs_pts.Item2;
                                                    var mTidx = tg_hit.Item2;
                                                    // Checks that the stored index lies within the
                                                    // node's triangle list before reading it.
                                                    if (0 <= mTidx && mTidx < extr_tgs.Count)
                                                    {
                                                        var mT = extr_tgs[mTidx];

                                                        #region check that the point is actually in the triangle
                                                        var f_pts = new devDept.Geometry.Point3D[] { extr_pts[mT.V1], extr_pts[mT.V2], extr_pts[mT.V3], pt };
                                                        var plane = new devDept.Geometry.Plane(extr_pts[mT.V1], extr_pts[mT.V2], extr_pts[mT.V3]);
                                                        if (RTreeUtility.ArePointsInTriangle(f_pts, plane, tol, 6, false, true))
                                                        {
                                                            int piece_index = Pieces.IndexOf(tg_hit.Item1);


                                                            #region store
                                                            if (PointIndexToPieceIndex.ContainsKey(i))
                                                            {
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                PointIndexToPieceIndex.Add(i, piece_index);
                                                            }
                                                            break;
                                                            #endregion
                                                        }
                                                        #endregion
                                                    }
                                                }
                                            }
                                        }
                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only when every pattern vertex has a mapping, that is, when the key count equals
        /// the vertex count; false while either one is missing.
        /// </summary>
        private bool verify_pts()
        {
            bool output = false;
            if (PointIndexToPieceIndex != null && Pattern != null)
            {
                output = PointIndexToPieceIndex.Keys.Count == Pattern.Vertices.Length;
            }
            return output;
        }
        #endregion
    }
}

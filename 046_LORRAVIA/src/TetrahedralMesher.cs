using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;

using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;

using ELEMENTINDEX = System.Int32;
using NODEINDEX = System.Int32;
using FACEINDEX = System.Int32;
using EDGEINDEX = System.Int32;
using REGIONINDEX = System.Int32;
using EntityOperators;

namespace LORRAVIA
{
    public abstract class TetrahedralMesher : Mesher3D
    {
        protected abstract bool DoMesh(out string errmsg, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null);
        protected List<Entity> geometry = new List<Entity>();
        protected List<Mesh> volumes = new List<Mesh>();
        protected TetrahedralMesher(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, List<GeometryNode> geometry_nodes, MeshSettings mesh_settings, MeshPreProcessingOptions preprocessing)
            : base(proj, staged_proj, cad_geometry_graph, mesh_settings, geometry_nodes) { }
        protected TetrahedralMesher(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, MeshSettings mesh_settings)
            : base(proj, staged_proj, cad_geometry_graph, mesh_settings, null) { }

        public override bool HasMidSideNodes => _mesh_settings.ElementType == MeshSettings.ElementShape.TET10;
        public override bool IsGraded => _mesh_settings.MeshGradation == MeshSettings.Gradation.GRADED;
        public override int NumCornersPerElement => 4;
        public override int NumCornersPerFace => 3;
        public override int NumNodesPerElement => HasMidSideNodes ? 10 : 4;
        public override int NumFacesPerElement => 4;
        public override int NumTrianglesPerElement => 4;

        #region Meshing
        protected override bool PreMesh(out string errmsg, RFCBackgroundWorker bw = null)
        {
            errmsg = "";
            return true;
        }
        //
        protected override bool PostMesh(out string errmsg, RFCBackgroundWorker bw = null)
        {
            construct_convenient_accessors();
            //
            errmsg = "";
            return true;
        }
        //
        protected void compactMesh(IList<List<int>> faces, IList<Point3D> vertices,
            out IList<Point3D> pts, out IList<IndexTriangle> tri)
        {
            var NN = faces.Count();
            pts = new List<Point3D>(Convert.ToInt32(NN * 1.2));
            tri = new List<IndexTriangle>(NN);
            Dictionary<int, int> vid = new Dictionary<int, int>(Convert.ToInt32(NN * 1.2));
            //
            foreach (var fi in faces)
            {
                //create a smaller set of verted (remove extra vertex coordinate allocation from the original mesh)
                for (int i = 0; i < fi.Count; i++)
                {
                    int _index = fi[i];
                    var pi = (vertices[_index].Clone() as Point3D);
                    //
                    if (!vid.ContainsKey(_index))
                    {
                        vid.Add(_index, pts.Count());
                        pts.Add(pi);
                    }
                }
                //
                int v1 = vid[fi[0]];
                int v2 = vid[fi[1]];
                int v3 = vid[fi[2]];
                var ti = new IndexTriangle(v1, v2, v3);
                tri.Add(ti);
            }
        }
        //
        #endregion
        #region Geometry functions
        //
        public override double EstimateEdgeLen(Entity ent)
        {
            double el_len = ent.BoxSize.Min;
            //
            if (!_elements.Any() || !Geometer.IsVolume(ent))
            { return el_len; }
            //
            var solid_ent = Geometer.ConvertToSolid(ent);
            int n_el = 0;
            //
            double cummulative_len = 0.0;
            foreach (var el in _elements)
            {
                var pts = Nodes;
                //
                Point3D[] pt = new Point3D[4];
                //
                if (el.Count >= 4) { pt[0] = pts[el[0]]; pt[1] = pts[el[1]]; pt[2] = pts[el[2]]; pt[3] = pts[el[3]]; }
                else { return el_len; }
                //
                Utility.ComputeBoundingBox(pt, out Point3D ptmin, out Point3D ptmax);
                //
                var bOverlap = Utility.DoOverlap(solid_ent.BoxMin, solid_ent.BoxMax, ptmin, ptmax);
                var center_pt = (pt[0] + pt[1] + pt[2] + pt[3]) / 4.0;
                if (bOverlap && solid_ent.IsPointInside(center_pt))
                {
                    Utility.BoundingBox(pt, out Point3D ptmin2, out Point3D ptmax2);
                    Size3D bb2 = new Size3D(ptmin2, ptmax2);
                    cummulative_len += bb2.Diagonal;
                    n_el++;
                }
            }
            //
            if (n_el < 1 || cummulative_len <= 0)
                return el_len;
            else
                return Math.Min(cummulative_len / n_el, el_len);
        }

        //
        #endregion
        //
        public override IEnumerable<NODEINDEX> GetElementCorners(ELEMENTINDEX eIdx)
        {
            var element = Elements[eIdx];
            yield return element[0];
            yield return element[1];
            yield return element[2];
            yield return element[3];
        }
        //
        public override Point3D GetElementCentre(ELEMENTINDEX eIdx)
        {
            // Only the four corners are averaged, so midside nodes never shift the centre.
            double x0 = 0, y0 = 0, z0 = 0;
            int ni = 0;
            foreach (var nid in GetElementCorners(eIdx))
            {
                var node = _nodes[nid];
                x0 += node.X; y0 += node.Y; z0 += node.Z;
                ni++;
            }
            return new Point3D(x0 / ni, y0 / ni, z0 / ni);
        }
        //
        public override IReadOnlyList<IReadOnlyList<NODEINDEX>> GetEdgesInFace(List<List<NODEINDEX>> face)
        {
            HashSet<IReadOnlyList<NODEINDEX>> _edges = new HashSet<IReadOnlyList<NODEINDEX>>(new Mesher3D.IntOrderEqualityComparer());
            foreach (var tri in face)
            {
                foreach (var e in GetEdgesInFace(tri))
                {
                    _edges.Add(e);
                }
            }
            return _edges.ToList().AsReadOnly();
        }
        //
        public override IReadOnlyList<IReadOnlyList<NODEINDEX>> GetEdgesInFace(List<NODEINDEX> f)
        {
            var _tri_edges = new HashSet<List<NODEINDEX>>(new Mesher3D.IntOrderEqualityComparer());
            int i = -1;
            int j = -1;
            int k = -1;
            //
            if (HasMidSideNodes)
            {
                i = f[3];
                j = f[4];
                k = f[5];
            }
            //
            NODEINDEX ni = f[0];
            NODEINDEX nj = f[1];
            NODEINDEX nk = f[2];
            // 
            var e1 = ni < nj ? new Tuple<int, int, int>(ni, nj, i) : new Tuple<int, int, int>(nj, ni, i);
            var e2 = nj < nk ? new Tuple<int, int, int>(nj, nk, j) : new Tuple<int, int, int>(nk, nj, j);
            var e3 = nk < ni ? new Tuple<int, int, int>(nk, ni, k) : new Tuple<int, int, int>(ni, nk, k);
            // sorted edge ni_nj
            _tri_edges.Add(new List<NODEINDEX>() { e1.Item1, e1.Item2, e1.Item3 });
            // sorted edge nj_nk
            _tri_edges.Add(new List<NODEINDEX>() { e2.Item1, e2.Item2, e2.Item3 });
            // sorted edge nk_ni
            _tri_edges.Add(new List<NODEINDEX>() { e3.Item1, e3.Item2, e3.Item3 });
            //
            return _tri_edges.ToList().AsReadOnly();
        }
        //
        public override IReadOnlyList<IReadOnlyList<NODEINDEX>> GetBoundingEdgesInFace(List<List<NODEINDEX>> face)
        {
            return getBoundingEdgesAndAdjFaces(face).Select(b => b.Key).ToList().AsReadOnly();
        }
        //
        private IReadOnlyList<Tuple<IReadOnlyList<NODEINDEX>, List<NODEINDEX>>> getBoundingEdgesAndAdjFaceInFace(List<List<NODEINDEX>> face)
        {
            return getBoundingEdgesAndAdjFaces(face).Select(b => new Tuple<IReadOnlyList<NODEINDEX>, List<NODEINDEX>>(b.Key, b.Value.Item2)).ToList().AsReadOnly();
        }
        //
        private Dictionary<IReadOnlyList<NODEINDEX>, Tuple<int, List<NODEINDEX>>> getBoundingEdgesAndAdjFaces(List<List<NODEINDEX>> face)
        {
            Dictionary<IReadOnlyList<NODEINDEX>, Tuple<int, List<NODEINDEX>>> _edges =
                new Dictionary<IReadOnlyList<NODEINDEX>, Tuple<int, List<NODEINDEX>>>(face.Count() * 3, new Mesher3D.IntOrderEqualityComparer());
            foreach (var tri in face)
            {
                foreach (var e in GetEdgesInFace(tri))
                {
                    if (_edges.ContainsKey(e))
                        _edges[e] = new Tuple<int, List<NODEINDEX>>(_edges[e].Item1 + 1, null);
                    else
                        _edges.Add(e, new Tuple<int, List<NODEINDEX>>(1, tri));
                }
            }
            return _edges.Where(b => b.Value.Item1 == 1).ToDictionary(k => k.Key, k => k.Value);
        }
        //
        public override IReadOnlyList<IReadOnlyList<NODEINDEX>> GetEdgesInElement(ELEMENTINDEX eIdx, NODEINDEX nid = -1)
        {
            if (eIdx < 0 || eIdx >= Elements.Count()) return null;
            // These are the local node numbers for the six edges: two corners and the midside node
            // slot of each, for the 10-node tetrahedron.
            var edgeCorners = new Tuple<int, int, int>[]
            {
                Tuple.Create(0, 1, 4),
                Tuple.Create(1, 2, 5),
                Tuple.Create(0, 2, 6),
                Tuple.Create(0, 3, 7),
                Tuple.Create(1, 3, 8),
                Tuple.Create(2, 3, 9),
            };
            List<List<NODEINDEX>> edges = new List<List<NODEINDEX>>(edgeCorners.Count());
            var element = Elements[eIdx];
            foreach (var corners in edgeCorners)
            {
                var ni = element[corners.Item1];
                var nj = element[corners.Item2];
                var n1 = HasMidSideNodes ? element[corners.Item3] : -1;
                var sorted_corners = ni < nj ? new Tuple<int, int, int>(ni, nj, n1) :
                                           new Tuple<int, int, int>(nj, ni, n1);

                // With nid given, only edges touching that node are kept. With the default of -1,
                // all six are kept.
                if (nid < 0 || ni == nid || nj == nid)
                    if (HasMidSideNodes)
                        edges.Add(new List<NODEINDEX>() { sorted_corners.Item1, sorted_corners.Item2, sorted_corners.Item3 });
                    else
                        edges.Add(new List<NODEINDEX>() { sorted_corners.Item1, sorted_corners.Item2 });
            }
            return edges.AsReadOnly();
        }
        //
        public override IReadOnlyList<IReadOnlyList<NODEINDEX>> GetFacesInElement(ELEMENTINDEX eIdx, NODEINDEX nid = -1)
        {
            if (eIdx < 0 || eIdx >= Elements.Count()) return null;
            //
            var faceCorners = new Tuple<int, int, int, int, int, int>[]
            {
                Tuple.Create(0, 1, 2, 4, 5, 6),
                Tuple.Create(0, 2, 3, 6, 9, 7),
                Tuple.Create(0, 1, 3, 4, 8, 7),
                Tuple.Create(1, 2, 3, 5, 9, 8),
            };
            List<List<NODEINDEX>> faces = new List<List<NODEINDEX>>(faceCorners.Count());
            var element = Elements[eIdx];
            foreach (var corners in faceCorners)
            {
                var _f0 = element[corners.Item1];
                var _f1 = element[corners.Item2];
                var _f2 = element[corners.Item3];
                var _f3 = HasMidSideNodes ? element[corners.Item4] : -1;
                var _f4 = HasMidSideNodes ? element[corners.Item5] : -1;
                var _f5 = HasMidSideNodes ? element[corners.Item6] : -1;

                if (nid < 0 || _f0 == nid || _f1 == nid || _f2 == nid)
                {
                    //
                    if (HasMidSideNodes)
                        faces.Add(new List<NODEINDEX>() { _f0, _f1, _f2, _f3, _f4, _f5 });
                    else
                        faces.Add(new List<NODEINDEX>() { _f0, _f1, _f2 });
                }
            }
            return faces.AsReadOnly();
        }
        //
        public override bool IsMeshNode(NODEINDEX nIdx)
        {
            return Nodes != null && Nodes.Any() && nIdx < Nodes.Count();
        }
        //
        public override bool IsInsideElement(ELEMENTINDEX eIdx, Point3D p)
        {
            var el = Elements[eIdx];
            var i0 = (_nodes[el[0]].Clone() as Point3D);
            var i1 = (_nodes[el[1]].Clone() as Point3D);
            var i2 = (_nodes[el[2]].Clone() as Point3D);
            var i3 = (_nodes[el[3]].Clone() as Point3D);

            // Tolerance is one millionth of the element box diagonal. A flat, near-coplanar
            // tetrahedron is never treated as containing the point.
            var tet = new tetrahedron(i0, i1, i2, i3);
            //
            var el_ent = tet.getMesh();
            el_ent.Regen(0);
            var ptol = 0.000001 * el_ent.BoxSize.Diagonal;
            //
            if (Geometer.IsCoplanar(new List<Point3D>() { i0, i1, i2, i3 }, ptol, null))
                return false;

            return tet.inside(p, true);
        }
        //
        public override Mesh GetMeshEntityForFElement(ELEMENTINDEX elementIndex)
        {
            if (elementIndex < 0 || Elements.Count() <= elementIndex) return null;
            //
            return Geometer.getTetElementAsMeshEntity(Nodes, Elements, elementIndex);
        }
        //
        public override IReadOnlyList<Tuple<NODEINDEX, NODEINDEX, NODEINDEX>> GetElementTriangulation(ELEMENTINDEX eIdx)
        {
            // The four corner triangles are listed. Midside nodes take no part in them.
            var element = Elements[eIdx];
            List<Tuple<NODEINDEX, NODEINDEX, NODEINDEX>> triangulation = new List<Tuple<NODEINDEX, NODEINDEX, NODEINDEX>>(NumTrianglesPerElement)
            {
                new Tuple<NODEINDEX, NODEINDEX, NODEINDEX>(element[0],element[1],element[2]),
                new Tuple<NODEINDEX, NODEINDEX, NODEINDEX>(element[0],element[2],element[3]),
                new Tuple<NODEINDEX, NODEINDEX, NODEINDEX>(element[0],element[3],element[1]),
                new Tuple<NODEINDEX, NODEINDEX, NODEINDEX>(element[1],element[2],element[3]),
            };
            return triangulation;
        }
        //
        protected override void construct_edge_maps()
        {
            // The maps are built once. They are rebuilt only if one of them is still empty.
            if (_eID_to_edges.Any() && _edge_to_faces.Any())
            { return; }
            //
            _eID_to_edges.Clear();
            _edge_to_faces.Clear();
            _eID_to_edges = new Dictionary<(string, int), List<List<NODEINDEX>>>(_fID_to_faces.Count * 3);
            _edge_to_faces = new Dictionary<List<NODEINDEX>, List<List<NODEINDEX>>>(_fID_to_faces.Count * 3, new Mesher3D.IntOrderEqualityComparer());
            foreach (var fId_faces in _fID_to_faces)
            {
                string gid = fId_faces.Key.Item1;
                int fid = fId_faces.Key.Item2;
                var faces = fId_faces.Value;
                //
                var geom = _cad_graph.getNodeFromID(gid);
                //
                if (!CAD3DGraph.IsGeometryRole(geom.Role) && !(geom is IAdditionalMeshConstraint))
                { continue; }
                //
                if (!(geom is GeometryNode))
                { continue; }
                var geom_node = geom as GeometryNode;
                //
                if (!geom_node.Sub.FaceToEdgesMap.ContainsKey(fid))
                { continue; }
                //
                var edge_map = geom_node.Sub.EdgeVertsToEdgeID.ForwardDictionary as IReadOnlyDictionary<(int, int), int>;
                //
                var verts = geom_node.Sub.Mesh.Vs;
                //
                var edgDAndAdjFaces = getBoundingEdgesAndAdjFaceInFace(faces);
                //
                var _nids = new HashSet<NODEINDEX>(
                    edgDAndAdjFaces.SelectMany(s => s.Item1.ToList().GetRange(0, 2))
                    );
                //
                foreach (var edi in geom_node.Sub.FaceToEdgesMap[fid])
                {
                    int u1 = edi.Item1; int u2 = edi.Item2;
                    var invalid_edge = EntityOperators.MeshUtility.InvalidV2;
                    var e1 = (u1, u2);
                    var e2 = (u2, u1);
                    // The CAD edge may be registered under either vertex order, so both orders are
                    // tried before the edge is given up.
                    if (!edge_map.ContainsKey(e1) && !edge_map.ContainsKey(e2))
                    { continue; }
                    //
                    invalid_edge = edge_map.ContainsKey(e1) ? e1 : e2;
                    //
                    EDGEINDEX eid = edge_map[invalid_edge];
                    //
                    (string, int) key = (gid, eid);
                    // A CAD edge shared by two CAD faces is ordered and mapped only from the first face
                    // that reaches it; the adjacent triangles of every face are still recorded.
                    bool already_mapped = _eID_to_edges.ContainsKey(key);
                    //
                    Point3D p1 = (verts[u1].Clone() as Point3D);
                    Point3D p2 = (verts[u2].Clone() as Point3D);
                    //
                    var n1 = getNearestNodeID(p1, _nids);
                    var n2 = getNearestNodeID(p2, _nids);
                    //
                    //--to find edges containing only two corners and subtending a line (assumes end nodes are corners)
                    HashSet<List<NODEINDEX>> unordered_edges = new HashSet<List<NODEINDEX>>(new Mesher3D.IntOrderEqualityComparer());
                    //
                    foreach (var _f in edgDAndAdjFaces)
                    {
                        //
                        var ed = _f.Item1;
                        var tri = _f.Item2;
                        //
                        var e_ni = ed[0]; var e_nj = ed[1];
                        if (isOnEdge(n1, n2, e_ni, e_nj))
                        {//only got those edges containing surface boundary
                            var ni = ed[0]; var nj = ed[1]; var nk = ed[2];
                            List<NODEINDEX> ed_edge = nk >= 0 ? ed.ToList() : new List<NODEINDEX>() { ni, nj };
                            // 
                            unordered_edges.Add(ed_edge);
                            //
                            if (_edge_to_faces.ContainsKey(ed_edge))
                                _edge_to_faces[ed_edge].Add(tri.ToList());
                            else
                                _edge_to_faces.Add(ed_edge, new List<List<NODEINDEX>>(1) { tri.ToList() });
                            //
                            var rev_edg = nk >= 0 ? new List<NODEINDEX>() { nj, ni, nk } : new List<NODEINDEX>() { nj, ni };
                            if (_edge_to_faces.ContainsKey(rev_edg))
                                _edge_to_faces[rev_edg].Add(tri.ToList());
                            else
                                _edge_to_faces.Add(rev_edg, new List<List<NODEINDEX>>(1) { tri.ToList() });
                        }
                    }
                    //
                    if (already_mapped || !unordered_edges.Any())
                    { continue; }
                    //
                    if (!orderEdges(unordered_edges, n1, n2, out List<List<int>> ordered_edges))
                        continue;
                    //
                    var _u1 = ordered_edges.First()[0];
                    var _u2 = ordered_edges.Last()[1];

                    construct_vertex_map(_u1, _u2, gid, u1, u2);
                    _eID_to_edges.Add(key, ordered_edges);
                }
            }
        }

        /// <summary>
        /// When _nids is null, every mesh node is searched. The result is -1 only when the set is
        /// empty.
        /// </summary>
        private int getNearestNodeID(Point3D p, HashSet<NODEINDEX> _nids = null)
        {
            int _n = -1;
            var d = double.MaxValue;
            IEnumerable<NODEINDEX> nIDs = _nids != null ? _nids : Enumerable.Range(0, Nodes.Count());
            foreach (var n in nIDs)
            {
                var nd = Point3D.DistanceSquared(p, Nodes[n]);
                if (nd < d)
                {
                    d = nd;
                    _n = n;
                }
            }
            return _n;
        }
        //
        private EDGEINDEX getNearestEdgeID(int i_start, int j_end,
            List<List<int>> edges)
        {
            Vector3D v1 = new Vector3D(Nodes[i_start], Nodes[j_end]);
            //
            int min_e = -1;
            double min_ang = double.MaxValue;
            for (int i = 0; i < edges.Count(); i++)
            {
                var ed = edges[i];
                //
                var op_ni = ed[0] == i_start ? ed[1] : ed[0];
                //
                Vector3D v2 = new Vector3D(Nodes[i_start], Nodes[op_ni]);
                //
                double ang = Vector3D.AngleBetween(v1, v2);
                if (ang < min_ang)
                {
                    min_ang = ang;
                    min_e = i;
                }
            }
            //
            return min_e;
        }
        //
        private bool isOnEdge(int i1, int i2, int j1, int j2)
        {
            var E1 = Nodes[i1];
            var E2 = Nodes[i2];
            var P1 = Nodes[j1];
            var P2 = Nodes[j2];
            //
            var L = E1.DistanceTo(E2);
            var tol_sq = 0.001 * L * 0.001 * L;
            //
            var edge = new Segment3D(E1, E2);
            var _t1 = edge.Project(P1);
            var _t2 = edge.Project(P2);
            //
            if (0 <= _t1 && _t1 <= 1 && 0 <= _t2 && _t2 <= 1)
            {
                var p1 = edge.PointAt(_t1);
                var p2 = edge.PointAt(_t2);
                //
                if (Point3D.DistanceSquared(P1, p1) < tol_sq && Point3D.DistanceSquared(P2, p2) < tol_sq)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The boundary edges found on one CAD edge are chained into a path from i_start toward
        /// j_end. Each output entry is oriented along the walk as from-node, to-node, plus the
        /// midside node when there is one.
        /// </summary>
        private bool orderEdges(HashSet<List<NODEINDEX>> unordered, int i_start, int j_end, out List<List<NODEINDEX>> ordered)
        {
            ordered = new List<List<NODEINDEX>>();
            //
            Dictionary<int, List<List<NODEINDEX>>> graphEdges = new Dictionary<int, List<List<NODEINDEX>>>();
            foreach (var oe in unordered)
            {
                // Degenerate edges whose two corners are the same node would create self-loops in
                // the walk, so they are skipped.
                if (oe[0] == oe[1])
                { continue; }
                //
                if (!graphEdges.ContainsKey(oe[0]))
                {
                    graphEdges.Add(oe[0], new List<List<NODEINDEX>>());
                }
                if (!graphEdges.ContainsKey(oe[1]))
                {
                    graphEdges.Add(oe[1], new List<List<NODEINDEX>>());
                }
                //
                graphEdges[oe[0]].Add(oe);
                graphEdges[oe[1]].Add(oe);
            }
            //
            if (!graphEdges.ContainsKey(i_start) || !graphEdges[i_start].Any())
            {
                var s = (Nodes[i_start].Clone() as Point3D);
                var _graph_nods = new HashSet<NODEINDEX>(graphEdges.Keys);
                i_start = getNearestNodeID(s, _nids: _graph_nods);
            }
            //
            if (!graphEdges.ContainsKey(j_end) || !graphEdges[j_end].Any())
            {
                var j = (Nodes[j_end].Clone() as Point3D);
                var _graph_nods = new HashSet<NODEINDEX>(graphEdges.Keys);
                j_end = getNearestNodeID(j, _nids: _graph_nods);
            }
            //
            if (graphEdges[i_start].Count() > 1)
            {
                var ig = graphEdges[i_start];
                var im = getNearestEdgeID(i_start, j_end, ig);
                if (im < 0)
                    return false;
                //
                graphEdges[i_start] = new List<List<NODEINDEX>>() { ig[im] };
            }
            //
            if (graphEdges[j_end].Count() > 1)
            {
                var jg = graphEdges[j_end];
                var jm = getNearestEdgeID(j_end, i_start, jg);
                if (jm < 0)
                    return false;
                //
                graphEdges[j_end] = new List<List<NODEINDEX>>() { jg[jm] };
            }
            //
            var _n0 = i_start;
            var _n1 = _n0;
            //
            int i = 0;
            // This caps the walk at one step more than the node count, so a chain that never
            // reaches j_end still ends.
            int max_count = graphEdges.Count() + 1;
            do
            {
                // Inside the chain a node has two edges. The walk takes the one that does not
                // contain the node it just came from, which stops it stepping back.
                var next_edge_args = graphEdges[_n1].Count() == 1 ? graphEdges[_n1].First() :
                                        graphEdges[_n1].First().Contains(_n0) ? graphEdges[_n1].Last() : graphEdges[_n1].First();
                //
                if (next_edge_args.Count() >= 2)
                {
                    // The stored edge is sorted by node index. It is flipped here when needed so
                    // that its first node is the current node.
                    var next_edges = next_edge_args[0] != _n1 ?
                                        new List<NODEINDEX>() { next_edge_args[1], next_edge_args[0] } :
                                        new List<NODEINDEX>() { next_edge_args[0], next_edge_args[1], };
                    //                    
                    if (next_edge_args.Count() > 2)
                        next_edges.Add(next_edge_args[2]);
                    //
                    ordered.Add(next_edges);
                    //
                    _n0 = ordered.Last()[0];
                    _n1 = ordered.Last()[1];
                    //
                    i++;
                }
            } while (i < max_count && _n1 != j_end);
            //
            return _n1 == j_end;
        }

        /// <summary>
        /// The first node mapped to a CAD vertex stays. Later edges that meet at the same vertex
        /// never overwrite it.
        /// </summary>
        private bool construct_vertex_map(NODEINDEX n1, NODEINDEX n2, string gid, int v1, int v2)
        {
            REGIONINDEX rid1 = v1;
            REGIONINDEX rid2 = v2;
            var key1 = (gid, rid1);
            var key2 = (gid, rid2);
            if (!_vID_to_nodeID.ContainsKey(key1))
            {
                _vID_to_nodeID.Add(key1, n1);
            }
            if (!_vID_to_nodeID.ContainsKey(key2))
            {
                _vID_to_nodeID.Add(key2, n2);
            }
            return true;
        }
        //
        public override IList<NODEINDEX> ReverseFaceNodeOrder(IReadOnlyList<NODEINDEX> _nIDs)
        {
            List<NODEINDEX> r = new List<NODEINDEX>(_nIDs.ToList());
            //
            if (_nIDs.Count() < 3 || (HasMidSideNodes && _nIDs.Count() < 6)) return r;
            //
            return ReverseFace(_nIDs);
        }
        //
        protected override void getElementSize(int idx, out double min, out double max)
        {
            var el = Elements[idx];
            double min_v = -1;
            double max_v = -1;
            //
            for (int p = 0; p < NumCornersPerElement; p++)
            {
                Point3D pt = new Point3D();
                List<Point3D> pp = new List<Point3D>();

                for (int i = 0; i < NumCornersPerElement; i++)
                {
                    if (p == i)
                    { pt = Nodes[el[p]]; }
                    else
                    { pp.Add(Nodes[el[i]]); }
                }
                var tri_plane = Utility.FitPlane(pp);
                var uv = tri_plane.Project(pt);
                var p2 = tri_plane.PointAt(uv);
                var dist = Point3D.DistanceSquared(pt, p2);

                min_v = min_v < 0 ? dist : Math.Min(min_v, dist);
                max_v = max_v < 0 ? dist : Math.Max(max_v, dist);
            }
            //
            min = min_v;
            max = max_v;
        }
        //
        protected override void getLocalElementSize(int eIdx, out double min, out double max)
        {
            getElementSize(eIdx, out min, out max);
            // Each neighbour only widens the range; the element's own values come first so that an
            // element with no neighbours still returns its own size.
            foreach (var i in GetElementsConnectedToElement(eIdx))
            {
                getElementSize(i, out double a, out double b);
                min = Math.Min(a, min);
                max = Math.Max(b, max);
            }
        }
        //
        public bool OrderFaceNodesAlignedWithNormal(List<int> face, Vector3D normal, out List<int> corrected)
        {
            corrected = null;

            // The normal is checked against the winding of the first three nodes only, which are
            // the corners for both 3- and 6-node faces.
            if (face == null || face.Count < 3 || normal == null || normal.IsZero || Nodes == null || !Nodes.IsValidReadOnlyCollectionIndex(face))
            {
                return false;
            }

            if (!Geometer.GetNormal(Nodes[face[0]], Nodes[face[1]], Nodes[face[2]], out var actualNormal, true))
            {
                return false;
            }

            // A zero dot product, meaning the given normal lies in the face plane, counts as
            // aligned and leaves the face unchanged.
            bool correctOrder = Vector3D.Dot(normal, actualNormal) >= 0;
            corrected = correctOrder ? face : ReverseFace(face);
            // This returns false when ReverseFace cannot handle the face length. Only 3- and
            // 6-node faces are reversed.
            return corrected != null;
        }
        //
        public static List<int> ReverseFace(IReadOnlyList<int> face)
        {
            if (face == null)
                return null;
            int N = face.Count;
            if (N == 3)
            {
                return new List<NODEINDEX>(3) { face[2], face[1], face[0] };
            }
            else if (N == 6)
            {
                return new List<NODEINDEX>(6) { face[2], face[1], face[0], face[4], face[3], face[5] };
            }
            return null;
        }

        protected IEnumerable<Mesh> getInstancedVolumes() =>
           volumes.WhereInstanced();

    }
}

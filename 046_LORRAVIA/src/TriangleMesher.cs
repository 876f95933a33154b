/*
 * Turns sets of planar boundary curves into a triangle mesh, then splits that mesh into the
 * regions the curves enclose. Mesh drives the run: IntersectCurves splits self-crossing curves,
 * breaks curves at crossings within a set and snaps near-coincident vertices through
 * ICurveConnectivity; GetMeshableGeometry turns the result into shared points and index lists; the
 * VolumeMesh mesher triangulates them; the nodes and triangles read back become TriangleMesh
 * through GetSurfaceMesh. PostMesh wraps TriangleMesh in MeshConnectivity, finds the mesh edges
 * lying along each snapped curve segment and flood-fills the triangles between those edges into
 * PolygonalRegions. The snapped curves in _curves_x are the state shared between meshing and
 * region splitting, so PostMesh has work only after IntersectCurves has filled them. Edge and
 * triangle index tuples are compared regardless of vertex order through the two combinatorial
 * comparers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Mesh3DInterop;
using Dallatix.RTree;


namespace LORRAVIA {



    /// <summary>
    /// Holds one input curve collection per instance; each call to Mesh reruns the whole pipeline
    /// over the same _curves and replaces TriangleMesh.
    /// </summary>
    public class TriangleMesher {

        private MeshConnectivity _mx;
        /// <summary>
        /// Input: each inner list is one curve set, and GetMeshableGeometry treats the first curve
        /// of a set as its outer loop and the rest as interior lines.
        /// </summary>
        private IList<IList<ICurve>> _curves = new List<IList<ICurve>>();
        /// <summary>
        /// Curves after splitting, intersection and snapping; written by IntersectCurves through
        /// its out parameter and read by GetMeshableGeometry and PostMesh.
        /// </summary>
        private IList<IList<ICurve>> _curves_x = new List<IList<ICurve>>();
        /// <summary>
        /// Node coordinates read back from the mesher; every element entry indexes into this list.
        /// </summary>
        private List<Point3D> _nodes = new List<Point3D>();
        /// <summary>
        /// One index list per triangle: three corners, or three corners followed by the mid-side
        /// nodes of edges 0-1, 1-2 and 2-0, where -1 marks a mid-side node that was not found.
        /// </summary>
        private List<List<int>> _elements = new List<List<int>>();
        private Dictionary<int, string> _eID_to_uID = new Dictionary<int, string>();
        private Dictionary<string, HashSet<int>> _uID_to_eID = new Dictionary<string, HashSet<int>>();

        /// <summary>
        /// The curve list is kept by reference, not copied. midside switches elements from 3 to 6
        /// nodes and is passed on to the mesher; graded is only stored in IsGraded.
        /// </summary>
        public TriangleMesher(IList<IList<ICurve>> curves, bool midside, bool graded) {
            _curves = curves;
            HasMidSideNodes = midside;
            IsGraded = graded;
            TriangleMesh = new Mesh();
            TestMesh = new Mesh();
            PolygonalRegions = new List<Mesh>();
        }

        public bool HasMidSideNodes { get; private set; }
        public bool IsGraded { get; private set; }

        /// <summary>
        /// The corner count stays 3 with or without mid-side nodes, which are extra nodes on the
        /// edges.
        /// </summary>
        public int NumCornersPerElement { get => 3; }
        /// <summary>
        /// Three corners plus one mid-side node per edge when HasMidSideNodes is set.
        /// </summary>
        public int NumNodesPerElement {
            get {
                if (HasMidSideNodes)
                    return 6;
                return 3;
            }
        }

        // resulting mesh TRIANGLE ONLY
        public Mesh TriangleMesh { get; private set; }

        // for testing/debugging
        public Mesh TestMesh { get; private set; }
        /// <summary>
        /// Filled by PostMesh with one mesh per region of triangles enclosed by curve edges.
        /// </summary>
        public List<Mesh> PolygonalRegions { get; private set; }
        /// <summary>
        /// Exposes the snapped curves so they can be compared with the resulting mesh.
        /// </summary>
        public IList<IList<ICurve>> TestCurves => _curves_x;

        /// <summary>
        /// Returns true with an empty errmsg when the mesh was built; on false, errmsg says which
        /// stage failed. The stages must run in this order: curves are snapped before indexing so
        /// shared vertices get one index, and PostMesh needs both TriangleMesh and _curves_x from
        /// the earlier stages.
        /// </summary>
        public bool Mesh(out string errmsg) {
            // Only the outer list is tested, so a list holding empty curve sets gets past this
            // check.
            if (!_curves.Any()) {
                errmsg = "Mesh operation not correctly used.";
                return false;
            }

            // intersect and then snap curves 
            if (!IntersectCurves(_curves, out _curves_x, out errmsg)) {
                // errmsg already holds the exception message caught in IntersectCurves; the stage
                // description is appended to it.
                errmsg += " Problem intersecting curves.";
                return false;
            }

            // prepare curves for meshing
            List<Point3D> pts;
            List<List<List<int>>> facets;
            List<int> contours;
            int[] tID;
            if (!GetMeshableGeometry(_curves_x, out pts, out facets, out contours, out tID)) {
                errmsg = "Problem connecting curves for meshing.";
                return false;
            }
            
            // Flattened to x, y, z triples, so two points give six doubles; the count passed with
            // it below is this array's length, three per point.
            var vertices = pts.SelectMany(p => p.ToArray()).ToArray();
            // All index lists are concatenated without separators and contours carries the layout.
            // For a set whose outer loop has 5 indices and whose interior curve gives 3 segments,
            // contours holds 4, 5, 2, 2, 2 and faces gets 11 indices.
            var faces = facets.SelectMany(p => p.SelectMany(q => q)).ToArray();

            // perform meshing operation (C++)
            var mesher = new VolumeMesh(0);
            string err_msg;
            // tID holds one id per curve set, numbered 1, 2, 3 in set order, as built in
            // GetMeshableGeometry.
            if (!mesher.set_geometry(vertices, vertices.Count(), faces, facets.Count, contours.ToArray(), contours.Count(), null,
                0, tID, tID.Count(), out err_msg)) {
                errmsg = "Unexpected problem passing geometry to mesher: " + err_msg;
                return false;
            }

            // err_msg is passed by ref, so any text set_geometry left in it carries on into this
            // call.
            if (!mesher.Mesh2D(HasMidSideNodes, ref err_msg)) {
                errmsg = "Problems meshing.\n\n" + err_msg;
                return false;
            }



            // load mesh data
            _nodes.Clear();
            _elements.Clear();
            _uID_to_eID.Clear();
            _eID_to_uID.Clear();

            var numNodes = mesher.number_nodes;
            var numTri = mesher.number_bdy_faces;
            // Each triangle record is numCorners + 3 ints and the material id is read at offset
            // numCorners, right after the nodes. With 3 nodes a record is 6 ints and triangle i
            // starts at 6 * i; with 6 nodes it is 9 ints.
            var numCorners  = HasMidSideNodes ? 6 : 3;             // triangle corners, plus mid-side nodes if requested
            var numElements = numCorners + 3;                       // last is material id
            
            double[] nodes = new double[numNodes * 3];              // z will be zero
            int[] tri = new int[numTri * numElements];                // [(n1, n2, n3, material_id) (n1...)...]

            // The buffers are sized above from number_nodes and number_bdy_faces, since these
            // calls write into caller-supplied arrays.
            mesher.get_nodes(nodes);
            mesher.get_bdy_faces(tri);

            _nodes = new List<Point3D>(numNodes);
            // Node k takes doubles 3k, 3k + 1 and 3k + 2; node 2, for example, reads indices 6 to
            // 8.
            for (var j = 0; j < numNodes * 3; j += 3) {
                _nodes.Add(new Point3D(nodes[j], nodes[j + 1], nodes[j + 2]));
            }

            _elements = new List<List<int>>(numTri);
            _eID_to_uID = new Dictionary<int, string>(_elements.Count());
            _uID_to_eID = new Dictionary<string, HashSet<int>>(_curves.Count());
            // Keyed by the element's position in _elements, which becomes its index once it is
            // added below.
            var elementMaterialMap = new Dictionary<int, int>();

            for (var i = 0; i < numTri; i++) {
                // Record i starts at i * numElements, and its first numCorners ints are used
                // directly as indices into _nodes.
                List<int> connectivity = new List<int>(numCorners);
                for (var j = 0; j < numCorners; j++) {
                    // mesher to 0-based
                    connectivity.Add(tri[i * numElements + j]);

                }

                // calculate mid-side nodes from corner nodes (TGE returns incorrect values)
                if (HasMidSideNodes) {
                    // The mid-side slots are rebuilt from geometry: each node after the corners is
                    // tested against the three corner pairs, and a node collinear with corners 0
                    // and 1 goes to slot 3, with 1 and 2 to slot 4, with 2 and 0 to slot 5. With
                    // corners (0,0), (2,0) and (0,2), the node at (1,0) lands in slot 3. When
                    // several nodes match one pair, the last one tested wins.
                    Point3D p0 = _nodes[connectivity[0]];
                    Point3D p1 = _nodes[connectivity[1]];
                    Point3D p2 = _nodes[connectivity[2]];

                    // sometimes these cannot be found in the nodes so they remain -1
                    // if the nodes get remapped then this gets forgotten but the value remains -1
                    int node3 = -1;
                    int node4 = -1;
                    int node5 = -1;

                    for (var j = 3; j < connectivity.Count; j++) {
                        Point3D p3 = _nodes[connectivity[j]];
                        if (Segment3D.AreCollinear(new Segment3D(p0, p3), new Segment3D(p3, p1))) {
                            node3 = connectivity[j];
                        }
                        if (Segment3D.AreCollinear(new Segment3D(p1, p3), new Segment3D(p3, p2))) {
                            node4 = connectivity[j];
                        }
                        if (Segment3D.AreCollinear(new Segment3D(p2, p3), new Segment3D(p3, p0))) {
                            node5 = connectivity[j];
                        }
                    }
                    // Slots are written in fixed edge order, so the stored order no longer depends
                    // on the order the mesher returned the mid-side nodes in.
                    connectivity[3] = node3;
                    connectivity[4] = node4;
                    connectivity[5] = node5;
                }

                // Read from the record position right after this element's node entries.
                int material_id = tri[i * numElements + numCorners];
                elementMaterialMap[_elements.Count()] = material_id;
                _elements.Add(connectivity);
            }
            // end load mesh data

            // convert triangular surface into a mesh and update vertices
            TriangleMesh = GetSurfaceMesh(_elements, _nodes, out var pts_, out var tri_);

            // PostMesh operation (failure here should not impact the mesh generation)
            PostMesh(out errmsg);

            errmsg = "";
            return true;
        }

        protected bool PreMesh(out string errmsg, RFCBackgroundWorker bw = null) {
            errmsg = "";
            return true;
        }

        /// <summary>
        /// Splits TriangleMesh into regions bounded by the snapped curves. Returns false without
        /// work when there are no snapped curves or no mesh, otherwise true. TestMesh receives
        /// every triangle touching a curve edge, and PolygonalRegions receives one mesh per
        /// flood-filled region.
        /// </summary>
        protected bool PostMesh(out string errmsg, RFCBackgroundWorker bw = null) {
            errmsg = "";
            if (!_curves_x.Any() || TriangleMesh == null)
                return false;

            // Rebuilt on every call, so the connectivity matches the current TriangleMesh.
            _mx = new MeshConnectivity(TriangleMesh);

            // test
            var tris = new HashSet<Tuple<int, int, int>>(new Tuple3CombinatorialEqualityComparer<int>());
            foreach (var k in _mx.Triangles) {
                tris.Add(k);
            }

            // edges_men collects mesh edges lying along curve segments, tris_men the triangles on
            // either side of those edges.
            var tris_men = new HashSet<Tuple<int, int, int>>(new Tuple3CombinatorialEqualityComparer<int>());
            var edges_men = new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>());

            foreach (var crv in _curves_x) {
                foreach (var c in crv) {
                    Point3D[] v = (c as Entity).Vertices;
                    var i = 0;

                    // Walks each curve's vertex list in consecutive pairs with i = j - 1, one
                    // straight segment at a time.
                    for (var j = 1; j < v.Count(); j++) {
                        Point3D vi = (v[i].Clone() as Point3D);
                        Point3D vj = (v[j].Clone() as Point3D);

                        // Fresh points carry only X, Y and Z into the connectivity lookups.
                        Point3D pi = new Point3D(vi.X, vi.Y, vi.Z);
                        Point3D pj = new Point3D(vj.X, vj.Y, vj.Z);

                        List<Tuple<int, int>> e;
                        // The return value is not checked: edges found before a dead end or a
                        // branch are already in e and still count as boundary edges.
                        _mx.FindEdgesSpanSegment(pi, pj, out e);

                        foreach (var v_e in e) {
                            edges_men.Add(v_e);
                            foreach (var t in _mx.Edge2Tri(v_e)) {
                                tris_men.Add(t);
                            }
                        }

                        i += 1;
                    }
                }
            }

            var indices = new List<IndexTriangle>();
            foreach (var t in tris_men) {
                indices.Add(new IndexTriangle(t.Item1, t.Item2, t.Item3));
            }

            // Debug mesh sharing the _mx vertex array; its triangles index that array directly.
            TestMesh = new Mesh(_mx.Vertices.ToArray(), indices);

            // test polygons
            var i_men = 0;
            var n_tris = tris.Count;
            var polys = new List<List<Tuple<int, int, int>>>();

            // Exit expensive and iffy while loop if we've looked at every triangle
            do {
                // Any unassigned triangle serves as seed. With 10 triangles split by a curve into
                // groups of 4 and 6, the first pass takes the seed's group, say the 4, the second
                // takes the other 6, and polys ends with 2 regions.
                var t = tris.First();
                var rgn = new HashSet<Tuple<int, int, int>>(new Tuple3CombinatorialEqualityComparer<int>());

                GetRegion(t, edges_men, ref rgn);

                if (rgn.Any()) {
                    polys.Add(rgn.ToList());
                    // Except uses the order-free comparer so triangles match in any vertex order,
                    // and the rebuilt set keeps that comparer for the next pass.
                    tris = new HashSet<Tuple<int, int, int>>(tris.Except(rgn, new Tuple3CombinatorialEqualityComparer<int>()),
                        new Tuple3CombinatorialEqualityComparer<int>());
                }

                i_men += 1;

            } while (tris.Any() && i_men < n_tris);

            // convert 
            foreach (var pytch in polys) {
                // Each region mesh gets the whole _mx vertex list, so its IndexTriangles need no
                // renumbering.
                IList<IndexTriangle> atris = new List<IndexTriangle>();
                foreach (var v in pytch) {
                    atris.Add(new IndexTriangle(v.Item1, v.Item2, v.Item3));
                }
                var msh = new Mesh(_mx.Vertices.ToArray(), atris);
                msh.Weld();
                msh.FixNormals();
                msh.UpdateBoundingBox(null);

                PolygonalRegions.Add(msh);
            }

            return true;
        }

        /// <summary>
        /// Flood fill using an explicit stack. It crosses to every neighbour except one across a
        /// boundary edge. The stack can grow to the number of triangles in a region.
        /// </summary>
        private void GetRegion(Tuple<int, int, int> t, HashSet<Tuple<int, int>> bdyedges, ref HashSet<Tuple<int, int, int>> r) {
            if (t == null)
                return;

            r.Add(t);
            var pending = new Stack<Tuple<int, int, int>>();
            pending.Push(t);

            while (pending.Any()) {
                var cur = pending.Pop();
                var tadj1 = _mx.Tri2AdjT(cur);
                // Triangles across a boundary edge of cur are removed from its neighbours, so the
                // fill stops at curve edges while still crossing cur's other edges.
                if (HasBdyEdge(cur, bdyedges)) {
                    var t_adj1 = GetBdyTri(cur, bdyedges);
                    tadj1 = tadj1.Except(t_adj1, new Tuple3CombinatorialEqualityComparer<int>()).ToList();
                }

                foreach (var adjt in tadj1) {
                    // r doubles as the visited set: Add returns false for a triangle already
                    // reached, so none is pushed twice and the loop ends once the region is
                    // exhausted.
                    if (r.Add(adjt))
                        pending.Push(adjt);
                }
            }
        }

        /// <summary>
        /// Builds t's three edges; bdyedges is edges_men with the order-free comparer, so a built
        /// (4,7) matches a stored (7,4).
        /// </summary>
        private bool HasBdyEdge(Tuple<int, int, int> t, HashSet<Tuple<int, int>> bdyedges) {
            var e1 = Tuple.Create<int, int>(t.Item1, t.Item2);
            var e2 = Tuple.Create<int, int>(t.Item1, t.Item3);
            var e3 = Tuple.Create<int, int>(t.Item2, t.Item3);

            // return true if any of the edges are in the bdyedge list
            return (bdyedges.Contains(e1) || bdyedges.Contains(e2) || bdyedges.Contains(e3));
        }

        /// <summary>
        /// Returns the triangles on the far side of each of t's boundary edges, never t itself.
        /// </summary>
        private IList<Tuple<int, int, int>> GetBdyTri(Tuple<int, int, int> t, HashSet<Tuple<int, int>> bdyedges) {
            // normally you will only return one tri from the function, but if you are
            // in a sliver region there may be multiple edges that are bounded...
            //
            // .                        or this
            //      \   /                  |
            //       \ /                   *
            //        *                    |\
            //       /                     | |
            //      *              -->     \|
            //      \                       *
            //       \                       \
            //        *                       \
            //         \                       *
            //          \                      |
            //           \                     |

            var e1 = Tuple.Create<int, int>(t.Item1, t.Item2);
            var e2 = Tuple.Create<int, int>(t.Item1, t.Item3);
            var e3 = Tuple.Create<int, int>(t.Item2, t.Item3);

            HashSet<Tuple<int, int, int>> bdytri = new HashSet<Tuple<int, int, int>>(new Tuple3CombinatorialEqualityComparer<int>());
            List<Tuple<int, int>> v = new List<Tuple<int, int>>();
            v.Add(e1);
            v.Add(e2);
            v.Add(e3);

            foreach (var e in v) {
                if (bdyedges.Contains(e)) {
                    // Edge2Tri gives every triangle on e: t and its neighbour for an inner edge,
                    // only t on the outer border of the mesh, which then yields nothing here.
                    var edgetris = _mx.Edge2Tri(e);
                    List<Tuple<int, int, int>> ttt = new List<Tuple<int, int, int>>();
                    ttt.Add(t);

                    // ttt holds only t so that Except can drop t in any vertex order.
                    foreach (var t_out in edgetris.Except(ttt, new Tuple3CombinatorialEqualityComparer<int>())) {
                        bdytri.Add(t_out);
                    }
                }
            }

            return bdytri.ToList();
        }

        /// <summary>
        /// Renumbers nodes compactly in first-use order and builds one triangle per face from its
        /// first three entries. Faces [7, 2, 9] and [2, 9, 4] give points v7, v2, v9, v4 as 0 to 3
        /// and triangles (0, 1, 2) and (1, 2, 3). Mid-side nodes are added to pts, but no triangle
        /// refers to them. The 1.2 factor only sets initial capacities.
        /// </summary>
        private Mesh GetSurfaceMesh(IList<List<int>> faces, IList<Point3D> vertices, out IList<Point3D> pts, out IList<IndexTriangle> tri) {
            var num_elements = faces.Count();
            pts = new List<Point3D>(Convert.ToInt32(num_elements * 1.2));
            tri = new List<IndexTriangle>(num_elements);

            var old_new_map = new Dictionary<int, int>(Convert.ToInt32(num_elements * 1.2));
            foreach (var i_ent in faces) {
                // Every node of a face, mid-side nodes included, is added. A -1 mid-side index
                // is skipped.
                for (var i_node = 0; i_node < i_ent.Count; i_node++) {
                    var old_nid = i_ent[i_node];
                    if (old_nid < 0)
                        continue;
                    var node = (vertices[old_nid].Clone() as Point3D);

                    // A node shared by several faces keeps the index of its first appearance.
                    if (!(old_new_map.ContainsKey(old_nid))) {
                        old_new_map.Add(old_nid, pts.Count());
                        pts.Add(node);
                    }
                }

                var tri_v1 = old_new_map[i_ent[0]];
                var tri_v2 = old_new_map[i_ent[1]];
                var tri_v3 = old_new_map[i_ent[2]];

                tri.Add(new IndexTriangle(tri_v1, tri_v2, tri_v3));
            }

            // return msh
            var msh = new Mesh(pts, tri);
            msh.UpdateBoundingBox(null);
            return msh;
        }

        /// <summary>
        /// Three passes, each feeding the next: split self-crossing curves into pieces, rebuild
        /// each curve through its crossings with the other curves of the same set, then snap
        /// near-coincident vertices across all sets. Curves in different sets are not intersected
        /// with each other. Any exception ends the run with false and its message in err_msg, and
        /// x_curve_set is then the empty list created on entry.
        /// </summary>
        private bool IntersectCurves(IList<IList<ICurve>> curve_set, out IList<IList<ICurve>> x_curve_set, out string err_msg) {
            x_curve_set = new List<IList<ICurve>>(curve_set.Count());
            err_msg = "";

            // de-self-intersect the curves and regenerate
            try {
                var c_set1 = new List<IList<ICurve>>();
                foreach (var c_set in curve_set) {
                    var c = new List<ICurve>();
                    foreach (var c_i in c_set) {
                        List<ICurve> c_out;
                        // A curve whose decomposition fails, or that has no vertices, is dropped
                        // from its set.
                        if (DecomposeSelfIntersectingCurves(c_i, out c_out)) {
                            c.AddRange(c_out);
                        }
                    }
                    c_set1.Add(c);
                }

                // intersect the curves and regenerate

                var c_set2 = new List<IList<ICurve>>(c_set1.Count());
                foreach (var curves in c_set1) {
                    var c = new List<ICurve>();
                    for (var i = 0; i < curves.Count(); i++) {
                        var hs = new HashSet<Point3D>();
                        for (var j = 0; j < curves.Count(); j++) {
                            if (i != j) {
                                // Each ordered pair is computed, so (i, j) and (j, i) both run;
                                // only curve i's crossing points are gathered here.
                                var xsc = Curve.Intersection(curves[i], curves[j]);
                                if (xsc.Any()) {
                                    foreach (var k in xsc)
                                        hs.Add(k);
                                }
                            }
                        }

                        if (hs.Any()) {
                            // can't figure this out, so do a projection method

                            // first, project all the intersections onto
                            // the curve being looked at
                            // also include the vertices in this operation

                            var nurbs = curves[i].GetNurbsForm();
                            // SortedList doesn't allow duplicate keys
                            var sorted = new SortedDictionary<double, Point3D>();
                            // Own vertices and crossing points are ordered together by their
                            // parameter on the NURBS form: vertices at parameters 0, 0.5 and 1
                            // with a crossing at 0.25 give the order v0, crossing, v0.5, v1. Two
                            // points with the same parameter keep only the last one written, and a
                            // point that fails to project is left out.
                            var combined_hs = new List<Point3D>((curves[i] as Entity).Vertices);
                            combined_hs.AddRange(hs);
                            double t = 0.0; // param on the nurbs curve
                            foreach (var h_j in combined_hs) {
                                if (nurbs.Project(h_j, out t)) {
                                    sorted[t] = new Point3D(h_j.X, h_j.Y, h_j.Z);
                                }
                            }

                            var ptss = sorted.Values.ToList();

                            // Closed inputs get their first point repeated at the end so the
                            // rebuilt LinearPath closes again.
                            if (nurbs.IsClosed || (curves[i] as Entity).Vertices.First() == (curves[i] as Entity).Vertices.Last())
                                ptss.Add((ptss.First().Clone() as Point3D));

                            var x = new LinearPath(ptss);

                            // Regenerated like every other curve before its Vertices are read
                            // later on.
                            RegenCurve(x);
                            c.Add(x);
                        }
                        else {
                            // Curves that cross nothing in their set pass through unchanged.
                            c.Add(curves[i]);
                        }
                    }
                    c_set2.Add(c);
                }

                // snap them together
                var c_mx = new ICurveConnectivity(c_set2);
                x_curve_set = c_mx.CurvesSnapped.ToList();


            }
            catch (Exception e) {
                err_msg = e.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false with an empty list when c has no vertices or an exception occurs,
        /// otherwise true with either c itself or its individual pieces. A piece is marked when it
        /// crosses another piece away from both pieces' endpoints; pieces meeting only at shared
        /// ends, like consecutive polyline segments, stay unmarked.
        /// </summary>
        private bool DecomposeSelfIntersectingCurves(ICurve c, out List<ICurve> cs) {
            cs = new List<ICurve>();
            if (!(c as Entity).Vertices.Any())
                return false;
            try {
                RegenCurve((c as Entity));
                // The endpoint tolerance is a millionth of the shortest piece: a shortest piece of
                // length 2 gives 2e-6.
                var cTol = MinEdgeLength(c) * 1e-6;

                ICurve[] cCrvs = c.GetIndividualCurves();
                ISet<int> idx = new HashSet<int>();
                cs = new List<ICurve>(cCrvs.Count());
                for (var i = 0; i < cCrvs.Count(); i++) {
                    for (var j = 0; j < cCrvs.Count(); j++) {
                        if (i != j) {
                            Point3D[] xsc = (Point3D[])Curve.Intersection(cCrvs[i], cCrvs[j]);
                            if (xsc != null && xsc.Any()) {
                                // remove strict matches
                                var xscs = xsc.ToList();
                                // Find returns the first point near that endpoint, or null, and
                                // Remove drops only that one occurrence, while Remove(null)
                                // changes nothing. A shared endpoint is thus not counted as a
                                // crossing.
                                xscs.Remove(xscs.Find(p => p.DistanceTo(cCrvs[i].StartPoint) < cTol));
                                xscs.Remove(xscs.Find(p => p.DistanceTo(cCrvs[i].EndPoint) < cTol));
                                xscs.Remove(xscs.Find(p => p.DistanceTo(cCrvs[j].StartPoint) < cTol));
                                xscs.Remove(xscs.Find(p => p.DistanceTo(cCrvs[j].EndPoint) < cTol));

                                // One crossing is enough to mark piece i, so the inner loop stops
                                // at the first.
                                if (xscs.Any()) {
                                    idx.Add(i);
                                    break;
                                }
                            }
                        }
                    }
                }

                var cs_temp = new List<ICurve>();

                // od is sorted descending so od.Last() is the smallest marked index not yet
                // reached. With five pieces and marks 1 and 3: piece 0 waits in c_temp, at 1 it is
                // flushed and 1 added, piece 2 waits, at 3 it is flushed and 3 added, then piece 4
                // is added directly. Traced case by case, every piece ends in cs_temp in its
                // original order.
                if (idx.Any()) {
                    var od = idx.ToList();
                    od.Sort();
                    od.Reverse();

                    List<ICurve> c_temp = new List<ICurve>();
                    for (var i = 0; i < cCrvs.Count(); i++) {
                        // Once all marked indices have been used, od is empty and the remaining
                        // pieces are kept as they are.
                        if (!od.Any())
                            cs_temp.Add(cCrvs[i]);
                        else if (i < od.Last())
                            c_temp.Add(cCrvs[i]);
                        else if (i == od.Last()) {
                            cs_temp.AddRange(c_temp);
                            c_temp.Clear();

                            cs_temp.Add(cCrvs[od.Last()]);
                            od.Remove(od.Last());
                        }
                    }
                }

                // With no marked piece cs_temp stays empty and the curve is kept whole.
                if (cs_temp.Any()) {
                    cs.AddRange(cs_temp);
                }
                else {
                    cs.Add(c);
                }
            }
            catch (Exception f) {
                cs = new List<ICurve>();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts curve sets into one shared point list and per-set index lists for the mesher.
        /// The first curve of each set becomes one index list through all its vertices; every other
        /// curve becomes two-index segments, one per consecutive vertex pair. Points equal as
        /// dictionary keys share one index across all sets, which is why snapping runs first. The
        /// shown code always returns true.
        /// </summary>
        private bool GetMeshableGeometry(IList<IList<ICurve>> curve_set, out List<Point3D> pts, out List<List<List<int>>> facets, out List<int> contours, out int[] tID) {
            pts = new List<Point3D>();
            facets = new List<List<List<int>>>();
            contours = new List<int>();

            // map all of the points to an index lookup dictionary
            // start at 0 b/c we're feeding stuff into the cpp library
            Dictionary<Point3D, int> pt_map = new Dictionary<Point3D, int>();
            // ti numbers the sets from 1, so three sets give tID 1, 2, 3.
            var ti = new List<int>(curve_set.Count);
            foreach (var curves in curve_set) {
                // store the contour line
                var n_contours = contours.Count;
                // Placeholder holding the curve count; at the end of this set it is overwritten
                // with the number of index lists actually made, since zero-length segments are
                // dropped.
                contours.Add(curves.Count());

                var cs = new List<List<int>>();
                foreach (var U in curves) {
                    RegenCurve(U as Entity);

                    // == on the interface type compares references, so only the first curve object
                    // of the set takes this branch.
                    if (U == curves.First()) {
                        // for outside curve, must be countered clock-wise
                        var indices = new List<int>();
                        foreach (var pt in (U as Entity).Vertices) {
                            if (!pt_map.ContainsKey(pt)) {
                                // The key and the stored point are separate clones of the vertex.
                                pt_map[pt.Clone() as Point3D] = pts.Count;
                                pts.Add(pt.Clone() as Point3D);
                            }
                            var col = pt_map[pt];
                            // Consecutive repeats collapse: vertices a, a, b, c, a give indices 0,
                            // 1, 2, 0, keeping the closing repeat since it does not follow another
                            // a.
                            if (!indices.Any() || col != indices.Last())
                                indices.Add(col);
                        }

                        cs.Add(indices);
                        // The loop's index count goes to contours right after the set's count
                        // slot.
                        contours.Add(indices.Count);
                    }
                    else {
                        // for interior, must be clock-wise, full stop.
                        // also each segment has to fit together
                        var vertices = new List<Point3D>((U as Entity).Vertices);
                        var i = 0;

                        for (var j = 1; j < vertices.Count(); j++) {
                            Point3D vi = vertices[i];
                            Point3D vj = vertices[j];

                            if (!pt_map.ContainsKey(vi)) {
                                pt_map[vi.Clone() as Point3D] = pts.Count;
                                pts.Add(vi.Clone() as Point3D);
                            }

                            if (!pt_map.ContainsKey(vj)) {
                                pt_map[vj.Clone() as Point3D] = pts.Count;
                                pts.Add(vj.Clone() as Point3D);
                            }

                            var segment = new List<int>();
                            segment.Add(pt_map[vi]);
                            segment.Add(pt_map[vj]);

                            // A segment whose two ends got the same index, such as from a repeated
                            // vertex, is dropped and gets no contours entry.
                            if (segment.First() != segment.Last()) {
                                cs.Add(segment);
                                contours.Add(segment.Count);
                            }

                            i += 1;
                        }
                    }

                }


                facets.Add(cs);
                ti.Add(ti.Count + 1);
                contours[n_contours] = cs.Count;
            }
            tID = ti.ToArray();
            return true;
        }

        /// <summary>
        /// Does nothing when Vertices already exist. For curves the tolerance is a hundredth of the
        /// shortest piece, so a polyline whose shortest segment is 0.5 regenerates with 0.005.
        /// </summary>
        private void RegenCurve(Entity c) {
            // you're supposed to regen the curve, 
            // polylines can be used to map lists of pts, but not
            // arcs and other geometry, it seems

            if (c.Vertices != null)
                return;

            if (c is ICurve) {
                var cTol = MinEdgeLength(c as ICurve) / 100.0;
                c.Regen(cTol);
            }
            // this one is for regular Entities, not ICurve
            else {
                // Made relative only when the bounding box has to be computed here: a diagonal of
                // 50 gives 0.1. If BoxSize was already set, 0.002 is used as it stands.
                var ctol = 0.002; 
                if (c.BoxSize == null) {
                    c.UpdateBoundingBox(null);
                    ctol = ctol * c.BoxSize.Diagonal;
                }

                c.Regen(ctol);
            }
        }

        /// <summary>
        /// Shortest of the whole curve and each individual piece: pieces of length 3, 1 and 2 give
        /// 1.
        /// </summary>
        private double MinEdgeLength(ICurve curve) {
            var l_min = curve.Length();

            foreach (var c_i in curve.GetIndividualCurves()) {
                l_min = (l_min < c_i.Length()) ? l_min : c_i.Length();
            }

            return l_min;
        }

        /// <summary>
        /// Makes triangles equal when they hold the same three indices in any order. The hash is
        /// the plain sum of the item hashes, which ignores order and so agrees with Equals; as
        /// ints, (1, 2, 3) and (3, 1, 2) both hash to 6.
        /// </summary>
        private class Tuple3CombinatorialEqualityComparer<T> : EqualityComparer<Tuple<T, T, T>> {
            public override bool Equals(Tuple<T, T, T> c1, Tuple<T, T, T> c2) {
                // A null on either side is never equal, even when both are null.
                if (c1 == null || c2 == null)
                    return false;

                // compare every ordering of the three items
                if (c1.Item1.Equals(c2.Item1) && c1.Item2.Equals(c2.Item2) && c1.Item3.Equals(c2.Item3))
                    return true;

                if (c1.Item1.Equals(c2.Item1) && c1.Item2.Equals(c2.Item3) && c1.Item3.Equals(c2.Item2))
                    return true;

                if (c1.Item1.Equals(c2.Item2) && c1.Item2.Equals(c2.Item1) && c1.Item3.Equals(c2.Item3))
                    return true;

                if (c1.Item1.Equals(c2.Item2) && c1.Item2.Equals(c2.Item3) && c1.Item3.Equals(c2.Item1))
                    return true;

                if (c1.Item1.Equals(c2.Item3) && c1.Item2.Equals(c2.Item1) && c1.Item3.Equals(c2.Item2))
                    return true;

                if (c1.Item1.Equals(c2.Item3) && c1.Item2.Equals(c2.Item2) && c1.Item3.Equals(c2.Item1))
                    return true;

                return false;
            }

            public override int GetHashCode(Tuple<T, T, T> c) {
                int hash = 0;
                return (hash + c.Item1.GetHashCode() + c.Item2.GetHashCode() + c.Item3.GetHashCode());
            }
        }

        /// <summary>
        /// Order-free equality for edges: (4, 7) equals (7, 4), and as ints both hash to 11.
        /// </summary>
        private class Tuple2CombinatorialEqualityComparer<T> : EqualityComparer<Tuple<T, T>> {
            public override bool Equals(Tuple<T, T> c1, Tuple<T, T> c2) {
                if (c1 == null || c2 == null)
                    return false;

                // compare both orderings of the two items
                if (c1.Item1.Equals(c2.Item1) && c1.Item2.Equals(c2.Item2))
                    return true;

                if (c1.Item1.Equals(c2.Item2) && c1.Item2.Equals(c2.Item1))
                    return true;

                return false;
            }

            public override int GetHashCode(Tuple<T, T> c) {
                int hash = 0;
                return (hash + c.Item1.GetHashCode() + c.Item2.GetHashCode());
            }
        }


        /// <summary>
        /// Index tables over a triangle mesh, built once in the constructor: deduplicated vertices,
        /// order-free edges and triangles, and lookups from vertex to edges, edge to triangles and
        /// triangle to edges. PostMesh reads Triangles, Vertices, Edge2Tri and Tri2AdjT and walks
        /// curve segments with FindEdgesSpanSegment, which resolves points through HasVertex.
        /// Indices in these tables refer to _vertices, not to the mesh's own vertex array.
        /// </summary>
        private class MeshConnectivity {
            //
            // this class lets us do stuff with Tri/Qua mesh data from Eyeshot
            //
            private Mesh _m;           
            /// <summary>
            /// True shortest edge length once Initialize takes the square root; HasVertex derives
            /// its snap tolerance from it.
            /// </summary>
            private double _shortest_edge_len;
            /// <summary>
            /// Built lazily on the first HasVertex lookup that misses an exact key; Clear resets it
            /// to null.
            /// </summary>
            private RTree<Point3D> _vTree;

            private List<Point3D> _vertices; // vertex coords
            private HashSet<Tuple<int, int>> _edges; // 2 connectivity for edge
            private HashSet<Tuple<int, int, int>> _triangles; // 3 connectiviy for tri element

            private Dictionary<Point3D, int> _vertex_to_idx; // point -> vertex index
            private Dictionary<int, HashSet<Tuple<int, int>>> _vidx_to_edges; // vertex index -> edge, supports multiple edges per vertex
            private Dictionary<Tuple<int, int>, HashSet<Tuple<int, int, int>>> _edges_to_adjT; // edge to adjacent tri, supports multiple
            private Dictionary<Tuple<int, int, int>, HashSet<Tuple<int, int>>> _tri_to_edges; // tri -> exactly three constituent edges


            public Mesh Msh => _m;
            public IReadOnlyList<Point3D> Vertices => _vertices; // vertex coords
            public HashSet<Tuple<int, int>> Edges => _edges; // 2 vertex connectivity matrix
            public HashSet<Tuple<int, int, int>> Triangles => _triangles; // 3 vertex connectivity matrix

            public MeshConnectivity(Mesh m) : this() {
                _m = m;
                Initialize(_m);
            }

            /// <summary>
            /// Walks from p1's vertex toward p2's vertex one mesh edge at a time, taking only edges
            /// collinear with the p1-p2 segment whose two ends project inside its 0 to 1 parameter
            /// range. Returns true when the walk reaches p2; false when either point has no vertex,
            /// both resolve to the same point, a step finds no edge or more than one, or the step
            /// cap runs out. With vertices (0,0), (1,0), (2,0), p1 = (0,0) and p2 = (2,0), two
            /// steps return the edges (0,0)-(1,0) and (1,0)-(2,0).
            /// </summary>
            public bool FindEdgesSpanSegment(Point3D p1, Point3D p2, out List<Tuple<int, int>> edges) {
                edges = new List<Tuple<int, int>>();

                // FIRST create a set of vertices, and exit out quickly if they dont exist
                Point3D pp1; 
                Point3D pp2;
                if (!HasVertex(p1, out pp1) || !HasVertex(p2, out pp2))
                    return false;

                if (pp1 == pp2)
                    return false;

                // set up potential for iff while loop
                var i_men = 0;
                // Step cap: a walk never needs more steps than there are edges.
                var n_max = _edges.Count();
                // Walked edges, order-free, so the edge just used is not taken back from the next
                // vertex.
                var e_men = new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>());

                var seg = new Segment3D(pp1, pp2);
                var start = _vertex_to_idx[pp1];
                var end = _vertex_to_idx[pp2];
                var current = start;

                var adj = current;

                do {
                    // start with finding the outgoing edges from the current vertex
                    var esp = new List<Tuple<int, int>>();
                    foreach (var e_i in _vidx_to_edges[current]) {
                        // GetJ gives -1 for an edge that does not touch current, and such edges
                        // are skipped.
                        adj = GetJ(e_i, current);

                        if (adj >= 0) {
                            // determine if the edges lies on the segment between p1 and p2
                            // do the vertices of this edge lie on the segment
                            Point3D v1 = (_vertices[current].Clone() as Point3D);
                            Point3D v2 = (_vertices[adj].Clone() as Point3D);
                            Segment3D e_seg = new Segment3D(v1, v2);

                            if (Segment3D.AreCollinear(seg, e_seg)) {
                                // project e_seg onto seg
                                var p_s1 = seg.Project(v1);
                                var p_s2 = seg.Project(v2);

                                // compare the params to determine which direction
                                // does not have to be exact since v1 is the adjacent vertex
                                // found from the previous iteration
                                
                                if (0.0 <= p_s1 && p_s1 <= 1.0 && 0.0 <= p_s2 && p_s2 <= 1.0) {
                                    if (!e_men.Contains(e_i))
                                        esp.Add(Tuple.Create<int, int>(current, adj));
                                }
                            }
                        }
                    }
                    // if we did not find an edge, then return (since presumably there are no other 
                    // potential connections)
                    if (!esp.Any()) {
                        return false;
                    }

                    // stop if there are multiple ways to continue along the edge in our way to the end
                    if (esp.Count() > 1) {
                        return false;
                    }

                    // supplement data with the one edge found
                    edges.Add(esp.First());
                    e_men.Add(esp.First());

                    // take the param (unclocked)
                    adj = GetJ(esp.First(), current);
                    current = adj;
                    i_men += 1;

                } while (adj != end && i_men < n_max);

                // if we found the end then return true
                // otherwise we missed it

                if (_vertices[adj] != pp2)
                    return false;
 
                return true;
                
            }

            /// <summary>
            /// The lookup is order-free; an edge absent from the mesh throws KeyNotFoundException.
            /// </summary>
            public List<Tuple<int, int, int>> Edge2Tri(Tuple<int, int> e) {
                return _edges_to_adjT[e].ToList();
            }

            /// <summary>
            /// Union of the triangles on tri's three edges minus tri itself: up to three neighbours
            /// inside the mesh, fewer at its border.
            /// </summary>
            public List<Tuple<int, int, int>> Tri2AdjT(Tuple<int, int, int> tri) {
                HashSet<Tuple<int, int, int>> adj_tris = new HashSet<Tuple<int, int, int>>(new Tuple3CombinatorialEqualityComparer<int>());
                foreach (var e in _tri_to_edges[tri]) {
                    foreach (var adj_tri in _edges_to_adjT[e]) {
                        adj_tris.Add(adj_tri);
                    }
                }
                adj_tris.Remove(tri);
                return adj_tris.ToList();
            }

            /// <summary>
            /// Every tuple-keyed set and dictionary gets its order-free comparer here, before
            /// Initialize fills them.
            /// </summary>
            private MeshConnectivity() {
                _vertices = new List<Point3D>();
                _edges = new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>());
                _triangles = new HashSet<Tuple<int, int, int>>(new Tuple3CombinatorialEqualityComparer<int>());

                _vertex_to_idx = new Dictionary<Point3D, int>();
                _vidx_to_edges = new Dictionary<int, HashSet<Tuple<int, int>>>();
                _edges_to_adjT = new Dictionary<Tuple<int, int>, HashSet<Tuple<int, int, int>>>(new Tuple2CombinatorialEqualityComparer<int>());
                _tri_to_edges = new Dictionary<Tuple<int, int, int>, HashSet<Tuple<int, int>>>(new Tuple3CombinatorialEqualityComparer<int>());
            }

            /// <summary>
            /// Clears first so a rebuild starts empty. Triangle corners are translated through
            /// _vertex_to_idx, so duplicate points in the mesh collapse to one index.
            /// </summary>
            private bool Initialize(Mesh m) {
                Clear();

                foreach (IndexTriangle index in m.Triangles) {
                    // why can't I clone this point
                    // well this is just for add, can't clone here...must clone once
                    foreach (var p in m.Vertices) {
                        // Only the first triangle's pass adds vertices; later passes find every
                        // point already keyed. Without duplicates, _vertices keeps the mesh's
                        // vertex order and its indices match.
                        if (!_vertex_to_idx.ContainsKey(p)) {
                            _vertex_to_idx[p] = _vertices.Count();
                            _vertices.Add(p.Clone() as Point3D);
                        }
                    }

                    var p1 = m.Vertices[index.V1];
                    var p2 = m.Vertices[index.V2];
                    var p3 = m.Vertices[index.V3];

                    var pt1 = _vertex_to_idx[p1];
                    var pt2 = _vertex_to_idx[p2];
                    var pt3 = _vertex_to_idx[p3];

                    // Edges follow the triangle's rim as (1,2), (2,3), (3,1); the set keeps one
                    // entry per vertex pair whichever way round it was met.
                    var e1 = Tuple.Create<int, int>(pt1, pt2);
                    var e2 = Tuple.Create<int, int>(pt2, pt3);
                    var e3 = Tuple.Create<int, int>(pt3, pt1);

                    // THESE ARE SET UNION INSERTS
                    // Maintains only unique edges
                    _edges.Add(e1);
                    _edges.Add(e2);
                    _edges.Add(e3);

                    // begin setting up lookup table
                    if (!_vidx_to_edges.ContainsKey(pt1)) {
                        _vidx_to_edges.Add(pt1, new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>()));
                    }
                    if (!_vidx_to_edges.ContainsKey(pt2)) {
                        _vidx_to_edges.Add(pt2, new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>()));
                    }
                    if (!_vidx_to_edges.ContainsKey(pt3)) {
                        _vidx_to_edges.Add(pt3, new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>()));
                    }

                    // Each corner is linked to the two edges meeting at it.
                    _vidx_to_edges[pt1].Add(e1);
                    _vidx_to_edges[pt1].Add(e3);
                    _vidx_to_edges[pt2].Add(e1);
                    _vidx_to_edges[pt2].Add(e2);
                    _vidx_to_edges[pt3].Add(e2);
                    _vidx_to_edges[pt3].Add(e3);

                    var t = Tuple.Create<int, int, int>(pt1, pt2, pt3);
                    _triangles.Add(t);

                    if (!_edges_to_adjT.ContainsKey(e1)) {
                        _edges_to_adjT.Add(e1, new HashSet<Tuple<int, int, int>>(new Tuple3CombinatorialEqualityComparer<int>()));
                    }
                    if (!_edges_to_adjT.ContainsKey(e2)) {
                        _edges_to_adjT.Add(e2, new HashSet<Tuple<int, int, int>>(new Tuple3CombinatorialEqualityComparer<int>()));
                    }
                    if (!_edges_to_adjT.ContainsKey(e3)) {
                        _edges_to_adjT.Add(e3, new HashSet<Tuple<int, int, int>>(new Tuple3CombinatorialEqualityComparer<int>()));
                    }
                    // An inner edge ends up with its two triangles, a border edge with one.
                    _edges_to_adjT[e1].Add(t);
                    _edges_to_adjT[e2].Add(t);
                    _edges_to_adjT[e3].Add(t);

                    if (!_tri_to_edges.ContainsKey(t)) {
                        _tri_to_edges.Add(t, new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>()));
                    }
                    _tri_to_edges[t].Add(e1);
                    _tri_to_edges[t].Add(e2);
                    _tri_to_edges[t].Add(e3);

                }

                // find short length
                _shortest_edge_len = double.MaxValue;
                // Squared lengths are compared and one square root taken at the end: a smallest
                // squared length of 0.25 gives 0.5. Without edges it ends as the square root of
                // double.MaxValue.
                foreach (var e in _edges) {
                    var d_2 = Point3D.DistanceSquared(_vertices[e.Item1], _vertices[e.Item2]);
                    if (d_2 < _shortest_edge_len)
                        _shortest_edge_len = d_2;
                }

                _shortest_edge_len = Math.Sqrt(_shortest_edge_len);

                return true;
            }

            private void Clear() {
                _shortest_edge_len = double.MaxValue;
                _vTree = null;
                _vertices.Clear();
                _edges.Clear();
                _triangles.Clear();
                _vertex_to_idx.Clear();
                _vidx_to_edges.Clear();
                _edges_to_adjT.Clear();
                _tri_to_edges.Clear();
            }

            /// <summary>
            /// Other end of e seen from vertex i: for (3, 8), i = 3 gives 8, i = 8 gives 3, i = 5
            /// gives -1.
            /// </summary>
            private int GetJ(Tuple<int, int> e, int i) {
                if (e.Item1 != i) {
                    if (e.Item2 == i)
                        return e.Item1;
                    else {
                        return -1;
                    }
                }
                return e.Item2;
            }

            /// <summary>
            /// An exact key match returns true with q a coordinate copy of pt. Otherwise the
            /// nearest stored vertex within the search radius is taken, and it counts only when its
            /// squared distance to pt is above zero and below s_tol, a thousandth of the shortest
            /// edge. With a shortest edge of 1, s_tol is 0.001, the boxes have half-width 0.001 and
            /// the search radius is 0.004.
            /// </summary>
            private bool HasVertex(Point3D pt, out Point3D q) {
                // pull out all of the exact matches, up to 2, and mark snappable points
                q = new Point3D(pt.X, pt.Y, pt.Z);
                if (_vertex_to_idx.ContainsKey(pt)) {
                    return true;
                }

                q = null;
                var s_tol = _shortest_edge_len / 1e3;
                if (_vTree == null) {
                    _vTree = new RTree<Point3D>();

                    // The tree is filled once from all vertices, each inside a cube of half-width
                    // s_tol around it.
                    foreach (var p in _vertices) {

                        if (!_vTree.hasItem(p)) {
                            var rct = new Dallatix.RTree.Rectangle(p.X - s_tol, p.Y - s_tol, p.X + s_tol, p.Y + s_tol, p.Z - s_tol, p.Z + s_tol);
                            _vTree.Add(rct, (p.Clone() as Point3D));
                        }
                    }
                }

                var two_tol = 2.0 * s_tol;
                var tmp = new Dallatix.RTree.Point(pt.X, pt.Y, pt.Z);

                var near = _vTree.Nearest(tmp, 2.0 * two_tol);

                var d_min = double.MaxValue;
                foreach (var c in near) {
                    if (c != null) {
                        var d_2 = Point3D.DistanceSquared(pt, c);
                        if (d_2 < d_min) {
                            q = c; // store the searching point not the pt in the tree
                            d_min = d_2;
                        }
                    }
                }

                if (q != null && d_min > 0.0 && d_min < s_tol)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Snaps the vertices of curve sets onto one another and indexes the result as vertices and
        /// edges. All the work happens in Initialize, called from the constructors;
        /// SnapVertex2Vertex and IntersectEdge2Edge query the tables it leaves. Sets and curves are
        /// processed in order, so vertices met earlier become the points later ones snap to.
        /// </summary>
        private class ICurveConnectivity {
            // input
            private IList<IList<ICurve>> _curves;

            // output
            private IList<IList<ICurve>> _curves_snapped;

            // local
            private double _shortest_edge_len;
            /// <summary>
            /// Holds the kept vertices after Initialize; Clear sets it to null before it is
            /// rebuilt.
            /// </summary>
            private RTree<Point3D> _vTree;
            /// <summary>
            /// Set to null by Clear, then built lazily by IntersectEdge2Edge on its first call.
            /// </summary>
            private RTree<Tuple<int, int>> _eTree;

            private List<Point3D> _vertices; // contiguous vertex coords
            private HashSet<Tuple<int, int>> _edges; // 2 connectivity for edge

            private Dictionary<Point3D, int> _vertex_to_idx; // points -> vertex index
            private Dictionary<int, HashSet<Tuple<int, int>>> _vidx_to_edges; // vertex index -> edge, supports multiple edges per vertex

            public IList<IList<ICurve>> Curves => _curves;
            public IList<IList<ICurve>> CurvesSnapped => _curves_snapped;
            public IReadOnlyList<Point3D> Vertices => _vertices; // vertex coords
            public HashSet<Tuple<int, int>> Edges => _edges; // 2 vertex connectivity matrix

            /// <summary>
            /// A single curve list is treated as one curve set.
            /// </summary>
            public ICurveConnectivity(IList<ICurve> c) : this() {
                _curves = new List<IList<ICurve>>() { c };
                Initialize(_curves);
            }
            public ICurveConnectivity(IList<IList<ICurve>> c) : this() {
                _curves = c;
                Initialize(_curves);
            }

            /// <summary>
            /// Returns false for a point that is already an exact vertex, with q a coordinate copy.
            /// Otherwise returns true, with q the nearest kept point, when that point's squared
            /// distance is above zero and below s_tol. The query radius is four times s_tol, so a
            /// shortest edge of 1 gives 0.004.
            /// </summary>
            public bool SnapVertex2Vertex(Point3D pt, out Point3D q) {
                // pull out all of the exact matches, up to 2, and mark snappable points
                q = new Point3D(pt.X, pt.Y, pt.Z);
                if (_vertex_to_idx.ContainsKey(pt)) {
                    return false;
                }

                q = null;
                var s_tol = _shortest_edge_len / 1e3;
                var two_tol = 2.0 * s_tol;
                var tmp = new Dallatix.RTree.Point(pt.X, pt.Y, pt.Z);

                var near = _vTree.Nearest(tmp, 2.0 * two_tol);
                var d_min = double.MaxValue;
                foreach (var c in near) {
                    if (c != null) {
                        var d_2 = Point3D.DistanceSquared(pt, c);
                        if (d_2 < d_min) {
                            q = c; // store the searching point not the pt in the tree
                            d_min = d_2;
                        }
                    }
                }

                if (q != null && d_min > 0.0 && d_min < s_tol)
                    return true;
                else
                    return false;
            }

            /// <summary>
            /// Returns false at once if either end is already a vertex. Otherwise gathers the
            /// points where the line pa-pb crosses nearby stored edges and returns true when there
            /// are any. The query reaches half the segment length plus s_tol from its midpoint, so
            /// a segment from (0,0) to (4,0) searches 2 + s_tol around (2,0).
            /// </summary>
            public bool IntersectEdge2Edge(Point3D pa_, Point3D pb_, out List<Point3D> q) {
                q = new List<Point3D>();
                var pa = new Point3D(pa_.X, pa_.Y, pa_.Z);
                var pb = new Point3D(pb_.X, pb_.Y, pb_.Z);

                if (_vertex_to_idx.ContainsKey(pa) || _vertex_to_idx.ContainsKey(pb)) {
                    return false;
                }

                var s_tol = _shortest_edge_len / 1e3;
                // build the edge-tree, taking 
                if (_eTree == null) {
                    _eTree = new RTree<Tuple<int, int>>();
                    foreach (var e in _edges) {
                        if (!_eTree.hasItem(e)) {
                            var v1 = (_vertices[e.Item1].Clone() as Point3D);
                            var v2 = (_vertices[e.Item2].Clone() as Point3D);
                            var v = new Vector3D(v1, v2);
                            v.Normalize();

                            // Each edge's box is stretched by s_tol past both ends along the edge
                            // direction, so crossings at the very ends of an edge are still found.
                            var vv1 = v1 - s_tol * v;
                            var vv2 = v2 + s_tol * v;

                            var rct = new Dallatix.RTree.Rectangle(vv1.X, vv1.Y, vv2.X, vv2.Y, vv1.Z, vv2.Z);
                            _eTree.Add(rct, e);
                        }
                    }
                }

                // build search radius
                var d = pa.DistanceTo(pb) / 2.0 + s_tol;
                var mid = (pa + pb) / 2.0;

                // pre-select entities by running search
                // then run detailed segment analysis to determine whether the segments
                // come close enough to be relevant
                var tmp = new Dallatix.RTree.Point(mid.X, mid.Y, mid.Z);
                var near = _eTree.Nearest(tmp, d);

                // for each near edge, look for exact intersection points
                // extend the edge to account for floating point arithmetic issues
                var xsc_pts = new HashSet<Point3D>();
                var l1 = new Line(pa, pb);

                foreach (var e2 in near) {
                    if (e2 != null) {
                        // find intersections for this new line
                        var pv1 = (_vertices[e2.Item1].Clone() as Point3D);
                        var pv2 = (_vertices[e2.Item2].Clone() as Point3D);
                        var l2 = new Line(pv1, pv2);

                        var xsc = Curve.Intersection(l1, l2);
                        if (xsc.Any()) {
                            foreach (var pt in xsc) {
                                xsc_pts.Add(pt);
                            }
                        }

                    }
                }

                q = xsc_pts.ToList();
                return q.Any();
            }

            /// <summary>
            /// _shortest_edge_len stays -1 until Initialize computes it.
            /// </summary>
            private ICurveConnectivity() {
                _shortest_edge_len = -1.0;
                _vTree = new RTree<Point3D>();
                _eTree = new RTree<Tuple<int, int>>();

                _vertices = new List<Point3D>();
                _edges = new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>());
                _vertex_to_idx = new Dictionary<Point3D, int>();
                _vidx_to_edges = new Dictionary<int, HashSet<Tuple<int, int>>>();
            }

            /// <summary>
            /// Four steps in order: shortest segment length, snapping, vertex indexing, edges.
            /// Snapping must come before indexing, since indices are taken from the snapped
            /// coordinates.
            /// </summary>
            private bool Initialize(IList<IList<ICurve>> curve_sets) {
                Clear();

                // find the shortest edge using the original nodes
                // start with HashMap general search if necessary, case by case
                _shortest_edge_len = double.MaxValue;
                // Squared lengths of consecutive vertex pairs over every curve, with one square
                // root at the end.
                foreach (var cs in curve_sets) {
                    foreach (var c in cs) {
                        var pts = (c as Entity).Vertices;
                        var i_s = 0;
                        for (var i = 1; i < pts.Count(); i++) {
                            var vi = pts[i_s];
                            var vj = pts[i];
                            var d_2 = Point3D.DistanceSquared(vi, vj);
                            if (d_2 < _shortest_edge_len)
                                _shortest_edge_len = d_2;

                            i_s += 1;
                        }
                    }
                }

                _shortest_edge_len = Math.Sqrt(_shortest_edge_len);

                // snap new nodes to close ones
                var s_tol = _shortest_edge_len / 1e3;
                _curves_snapped = new List<IList<ICurve>>(curve_sets.Count());
                _vTree = new RTree<Point3D>();
                foreach (var cs in curve_sets) {
                    var c_set = new List<ICurve>();
                    foreach (var c in cs) {
                        var vertices = (c as Entity).Vertices;
                        for (var i = 0; i < vertices.Count(); i++) {
                            // this whole thing is a bit absurd, but these vertex pts must have an ID field
                            // that the underlying geometry calcs ignore
                            var p = vertices[i];
                            var pt = new Point3D(p.X, p.Y, p.Z);
                            Point3D q = null;

                            var d_min = double.MaxValue;
                            // With a shortest segment of 1, s_tol is 0.001 and search_dist is
                            // about 0.0316. A vertex snaps when its squared distance to a kept
                            // point is above zero and below 0.001, that is, when it is closer than
                            // about 0.0316; exact duplicates at distance zero are not replaced.
                            var search_dist = Math.Sqrt(s_tol);
                            var tmp = new Dallatix.RTree.Point(pt.X, pt.Y, pt.Z);

                            // don't allow a vertex to be snapped to itself
                            var nei = _vTree.Nearest(tmp, 2.0 * search_dist);
                            foreach (var c_i in nei) {
                                if (c_i != null) {
                                    var d_2 = Point3D.DistanceSquared(pt, c_i);
                                    if (d_2 < d_min) {
                                        q = c_i;
                                        d_min = d_2;
                                    }
                                }
                            }

                            // A snapped vertex takes a copy of the kept point and is not added
                            // itself; a vertex left in place goes into the tree inside a cube of
                            // half-width s_tol, so later vertices can snap to it.
                            if (q != null && d_min > 0.0 && d_min < s_tol) {
                                vertices[i] = (q.Clone() as Point3D);
                            }
                            else {
                                if (!_vTree.hasItem(pt)) {
                                    var rct = new Dallatix.RTree.Rectangle(pt.X - s_tol, pt.Y - s_tol, pt.X + s_tol, pt.Y + s_tol, pt.Z - s_tol, pt.Z + s_tol);
                                    _vTree.Add(rct, (pt.Clone() as Point3D));
                                }
                            }
                        }

                        c_set.Add(c);
                    }

                    _curves_snapped.Add(c_set);
                }

                // at this point we should have a nice aray of snapped nodes
                // compare in the edges!

                foreach (var cs in _curves_snapped) {
                    foreach (var c in cs) {
                        var pts = (c as Entity).Vertices;
                        foreach (var pt in pts) {
                            // strip out the id before referencing an existing resource
                            var p = new Point3D(pt.X, pt.Y, pt.Z);

                            // Fresh coordinate copies serve as keys, so equal coordinates share
                            // one index.
                            if (!_vertex_to_idx.ContainsKey(p)) {
                                _vertex_to_idx[p] = _vertices.Count();
                                _vertices.Add(p);
                            }
                        }

                        var n_pts = pts.Count();
                        var i_s = 0;

                        // determine edge nodes
                        for (var i = 1; i < n_pts; i++) {
                            var v1 = pts[i_s];
                            var v2 = pts[i];

                            var pv1 = new Point3D(v1.X, v1.Y, v1.Z);
                            var pv2 = new Point3D(v2.X, v2.Y, v2.Z);

                            var pv1_i = _vertex_to_idx[pv1];
                            var pv2_i = _vertex_to_idx[pv2];

                            var e1 = Tuple.Create<int, int>(pv1_i, pv2_i);

                            _edges.Add(e1);

                            if (!_vidx_to_edges.ContainsKey(pv1_i)) {
                                _vidx_to_edges.Add(pv1_i, new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>()));
                            }
                            if (!_vidx_to_edges.ContainsKey(pv2_i)) {
                                _vidx_to_edges.Add(pv2_i, new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>()));
                            }
                            _vidx_to_edges[pv1_i].Add(e1);
                            _vidx_to_edges[pv2_i].Add(e1);

                            i_s += 1;
                        }

                    }
                }

                return true;
            }

            /// <summary>
            /// The trees are dropped here; Initialize rebuilds _vTree, and IntersectEdge2Edge
            /// rebuilds _eTree on its first call.
            /// </summary>
            private void Clear() {
                _vTree = null;
                _eTree = null;
                _vertices.Clear();
                _edges.Clear();
                _vertex_to_idx.Clear();
                _vidx_to_edges.Clear();
            }
        }
    }
}

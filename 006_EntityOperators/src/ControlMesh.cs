/*
 * Holds a triangle mesh as index triangles plus vertices and builds edge adjacency maps from them,
 * so faces, edges and vertices can be queried for their neighbours. The constructors copy or adopt
 * the lists and then call BuildAdjancency, which fills the edge-to-face, vertex-to-edge and
 * edge-id maps that PatchEdges and every query read; those maps reflect the triangles as they were
 * when built. PatchEdges uses the maps and per-triangle normals to pick the edges where the
 * surface bends or is irregular, and MeshPatches splits the triangles along those edges into
 * separate meshes. A static helper links the faces of an Eyeshot solid or mesh to its triangles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityOperators.Map;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace EntityOperators
{    
    public class ControlMesh
    {
        /// <summary>
        /// Default tolerance in degrees for treating two triangle normals as parallel; PatchEdges
        /// converts its angle argument to radians itself.
        /// </summary>
        public const double COPLANAR_ANGLE_DEG_TOL = 0.01;
        /// <summary>
        /// The same tolerance in radians, 0.01 * pi / 180, about 1.745e-4.
        /// </summary>
        public const double COPLANAR_ANGLE_RAD_TOL = 0.01 * Math.PI / 180.0;

        /// <summary>
        /// A null mesh passes null lists on to the other constructor.
        /// </summary>
        public ControlMesh(Mesh m, bool clone = true) 
            : this(m?.Triangles, m?.Vertices, clone)
        {}

        public ControlMesh(IList<IndexTriangle> ts, IList<Point3D> vs, bool clone = true)
        {
            // With clone false the lists are shared with the caller, so Translate moves the
            // caller's points and later edits to the triangles leave the adjacency maps stale.
            Ts = clone ? MeshUtility.Tri.CloneIndexTriangles(ts) : ts; 
            Vs = clone ? MeshUtility.Vert.CloneVertices(vs) : vs;
            // The maps must exist before PatchEdges or any Query method runs.
            BuildAdjancency();
        }

        /// <summary>
        /// Builds a new Mesh from fresh copies of every vertex and triangle, so edits to the result
        /// don't touch Ts or Vs; null when either list is missing.
        /// </summary>
        public Mesh Input
        {
            get
            {
                if (Ts == null || Vs == null)
                    return null;
                var m = new Mesh(
                    Vs.Select((v) => new Point3D(v.X, v.Y, v.Z)).ToArray(),
                    Ts.Select((t) => new IndexTriangle(t.V1, t.V2, t.V3)).ToArray()
                );
                m.UpdateBoundingBox(null);
                return m;
            }
        }

        public IList<IndexTriangle> Ts { get; private set; }
        public IList<Point3D> Vs { get; private set; }

        /// <summary>
        /// Moves each vertex yielded by WhereInstanced in place; only positions change, not
        /// indices, so the adjacency maps stay valid.
        /// </summary>
        public void Translate(Vector3D offset)
        {
            if (Vs == null || offset == null)
                return;

            foreach (var v in Vs.WhereInstanced())
            {
                v.X += offset.X;
                v.Y += offset.Y;
                v.Z += offset.Z;
            }
        }

        /// <summary>
        /// Groups the triangles into sets split by the edges from PatchEdges, with angle in
        /// degrees, and turns each set into its own Mesh.
        /// </summary>
        public List<Mesh> MeshPatches(double angle = COPLANAR_ANGLE_DEG_TOL)
        {
            var edges = PatchEdges(angle);
            if (edges == null)
                return null;

            // A failed grouping makes the whole call return null rather than a partial list.
            if (!MeshUtility.Tri.FindDisjoint(Ts.ToList(), out var groups, edges: edges, min_tor: 2))
                return null;

            var meshes = new List<Mesh>();
            foreach (var g in groups)
            {
                // Each group still indexes into the full vertex list, so it is reduced to the
                // vertices it uses; groups for which filtering or cleaning returns false are left
                // out, so there can be fewer meshes than groups.
                if (Filter.FilterOutUnusedVertices(g, Vs, out var fts, out var fvs, out _))
                {
                    if (MeshUtility.CleanMesh(fvs, fts, out fvs, out fts, sort: true))
                    {
                        // Cloning gives each patch its own Point3D objects.
                        var m = new Mesh(fvs.Select((pt) => pt.Clone() as Point3D).ToArray(), fts);
                        meshes.Add(m);
                    }
                }
            }

            return meshes;
        }

        /// <summary>
        /// Returns, as vertex-index pairs, edges whose two triangle normals differ by more than
        /// angle degrees, plus, per flag, edges with degenerate triangles and edges with other than
        /// two triangles. Null for missing or empty input.
        /// </summary>
        public HashSet<(int, int)> PatchEdges(double angle = COPLANAR_ANGLE_DEG_TOL,
            bool include_degen_tri_edges = true, bool include_non_manifold_edges = true)
        {
            if (Ts == null || Ts.Count == 0 || Vs == null || Vs.Count == 0)
                return null;

            // A triangle whose vector comes out zero keeps a null normal, which later marks its
            // edges as degenerate.
            var normals = new Vector3D[Ts.Count];
            for (int i = 0; i < Ts.Count; i++)
            {
                var t = Ts[i];
                var v1 = Vs[t.V1];
                var v2 = Vs[t.V2];
                var v3 = Vs[t.V3];

                var v = new Vector3D(v1, v2, v3);
                if (!v.IsZero)
                {
                    v.Normalize();
                    normals[i] = v;
                }                
            }

            // Example: the default 0.01 degrees becomes about 1.745e-4 radians for AreParallel.
            var tol_angle_rad = angle * Math.PI / 180.0;
            var edges = new HashSet<(int, int)>();
            foreach (var kvp in _e2id.ForwardDictionary)
            {
                var ekey = kvp.Key;
                if (MeshUtility.IsInvalid(ekey))
                    continue;

                // The edge is found again by its id to get its triangle list; no list means it has
                // no recorded triangles.
                var fids = QueryAdjF(ElementType.EDGE, kvp.Value);
                if (fids == null)
                {
                    if (include_degen_tri_edges)
                        edges.Add(ekey);
                    continue;
                }

                // A border edge has one triangle and a non-manifold edge three or more; both
                // become boundaries when include_non_manifold_edges is set.
                if (fids.Count != 2)
                {
                    if (include_non_manifold_edges)
                        edges.Add(ekey);
                    continue;
                }

                var n1 = normals[fids.First()];
                var n2 = normals[fids.Last()];
                if (n1 == null || n2 == null)
                {
                    if (include_degen_tri_edges)
                        edges.Add(ekey);
                    continue;
                }

                // Example: the two triangles of a flat square have parallel normals, so their
                // shared diagonal is not added; two faces meeting at 90 degrees exceed the
                // tolerance and their edge is added.
                if (!Vector3D.AreParallel(n1, n2, tol_angle_rad))
                {
                    edges.Add(ekey);
                }
            }

            return edges;
        }

        /// <summary>
        /// Rebuilds all three maps from the current Ts and Vs and does nothing when either is null.
        /// Ts.Count * 3 / 2 is the edge count of a closed mesh where every edge borders two
        /// triangles, e.g. 12 triangles give 18.
        /// </summary>
        public void BuildAdjancency()
        {
            if (Ts == null || Vs == null)
                return;

            _e2fmap = MeshUtility.Edge.EdgeToMTList(Ts, null, Ts.Count * 3 / 2);
            _v2emap = MeshUtility.Edge.VertToEdgeList(_e2fmap.Keys, Vs.Count);
            // Edge ids are numbered from the keys of the edge-to-face map; the EDGE ids taken by
            // QueryAdjF and QueryAdjV mean this numbering.
            _e2id = MeshUtility.ObjectIdxMap(_e2fmap.Keys);
        }

        public IReadOnlyDictionary<(int v1, int v2), List<int>> E2FMap => _e2fmap;

        public IReadOnlyDictionary<int, List<(int v1, int v2)>> V2EMap => _v2emap;

        /// <summary>
        /// For a vertex or face, gathers the faces of every adjacent edge into a set so each face
        /// appears once; a face's result includes the face itself. For an edge id, returns the
        /// stored list itself, so changing it changes the map.
        /// </summary>
        public IList<int> QueryAdjF(ElementType t, int id)
        {
            if (id < 0)
                return null;

            switch (t)
            {
                case ElementType.VERTEX:
                case ElementType.FACE:
                {
                    var es = QueryAdjE(t, id);
                    if (es == null)
                        return null;

                    var fids = new HashSet<int>();
                    foreach (var e in es)
                    {
                        var fids_curr = QueryAdjF(e);
                        if (fids_curr != null)
                        {
                            foreach (var fid in fids_curr)
                                fids.Add(fid);
                        }
                    }

                    return fids.ToArray();
                }

                case ElementType.EDGE:
                {
                    if (_e2id.Reverse.TryGetValue(id, out var e))
                    {
                        _e2fmap.TryGetValue(e, out var fids);
                        return fids;
                    }
                    break;
                }
            }

            return null;
        }

        /// <summary>
        /// The pair is looked up exactly as given, without reordering its vertices.
        /// </summary>
        public IList<int> QueryAdjF((int, int) edge)
        {
            return MeshUtility.IsInvalid(edge) || !_e2fmap.TryGetValue(edge, out var fs)
                ? null
                : fs;
        }

        /// <summary>
        /// For a face returns its three edges, for a vertex its stored edge list; edge ids give
        /// null, and edge neighbours come from the pair overload.
        /// </summary>
        public IEnumerable<(int v1, int v2)> QueryAdjE(ElementType t, int id)
        {
            if (id < 0)
                return null;

            switch (t)
            {
                case ElementType.FACE:
                {
                    if (Ts.IsValidIndex(id))
                    {                        
                        return MeshUtility.Edge.ToEdges(Ts[id]);
                    }

                    break;
                }

                case ElementType.VERTEX:
                {
                    _v2emap.TryGetValue(id, out var es);
                    return es;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the edges touching either endpoint; when both endpoints have lists they are
        /// merged through a set so an edge listed under both appears once, otherwise the single
        /// stored list is returned as is.
        /// </summary>
        public IList<(int, int)> QueryAdjE((int, int) e)
        {
            if (MeshUtility.IsInvalid(e))
                return null;

            _v2emap.TryGetValue(e.Item1, out var es1);
            _v2emap.TryGetValue(e.Item2, out var es2);
            if (es2 != null)
            {
                if (es1 != null)
                {
                    var hs = new HashSet<(int, int)>(es1);
                    foreach (var e2 in es2)
                        hs.Add(e2);
                    return hs.ToArray();
                }

                return es2;
            }

            return es1;
        }

        /// <summary>
        /// A face gives its three vertex indices in triangle order and an edge id its two
        /// endpoints; vertex ids give null.
        /// </summary>
        public int[] QueryAdjV(ElementType t, int id)
        {
            if (id < 0)
                return null;

            switch (t)
            {
                case ElementType.FACE:
                {
                    if (Ts != null && id < Ts.Count)
                    {
                        var f = Ts[id];
                        return new[] { f.V1, f.V2, f.V3 };
                    }

                    break;
                }

                case ElementType.EDGE:
                {
                    if (_e2id.Reverse.TryGetValue(id, out var e))
                        return new[] { e.Item1, e.Item2 };

                    break;
                }
            }

            return null;
        }

        /// <summary>
        /// Links each face, keyed as (portion index, triangle index within that portion), to an
        /// index into the flat triangle list mts whose points are in pts. A Mesh is one portion 0
        /// mapped one to one; other entity types leave all outputs null.
        /// </summary>
        public static void CreateIFaceToMeshMapping(Entity input,
            out List<IndexTriangle> mts,
            out List<Point3D> pts,
            out MtoN<(int, int), int> map)
        {
            mts = null;
            pts = null;
            map = null;
            if (input == null)
                return;

            if (input is Solid)
            {
                var solid = input as Solid;
                MeshUtility.SolidTrianglesAndPoints(solid, out mts, out pts, out var inds, G0: true);
                if (mts == null || pts == null)
                    return;

                // First step: index the flat triangles by vertex key, keeping the first index when
                // two triangles share a key.
                var tri_vert_to_id = new Dictionary<(int, int, int), int>();
                for (int i = 0; i < mts.Count; i++)
                {
                    var t = mts[i];
                    if (t == null)
                        continue;

                    var key = MeshUtility.Tri.MTtoKey(t);
                    if (!tri_vert_to_id.ContainsKey(key))
                    {
                        tri_vert_to_id.Add(key, i);
                    }
                }


                // Second step: inds lists point ids for all portion vertices laid end to end, so
                // vertex j of portion i sits at ptind + j; e.g. portions with 4 and 3 vertices put
                // portion 1, vertex 2 at index 6.
                var portion_vert_to_ptid = new Dictionary<(int, int), int>();
                int ptind = 0;
                for (int i = 0; i < solid.Portions.Count; i++)
                {
                    var portion = solid.Portions[i];
                    for (int j = 0; j < portion.Vertices.Length; j++)
                    {
                        var ind = ptind + j;
                        if (!inds.IsValidIndex(ind))
                            continue;

                        var ptid = inds[ind];
                        if (!pts.IsValidIndex(ptid))
                            continue;

                        var key = (i, j);
                        if (!portion_vert_to_ptid.ContainsKey(key))
                        {
                            portion_vert_to_ptid.Add(key, ptid);
                        }
                    }
                    ptind += portion.Vertices.Length;
                }

                // Third step: turn each portion triangle's local vertex indices into point ids and
                // find the flat triangle with those points; triangles with an unmapped vertex or
                // no match are left out.
                map = new MtoN<(int, int), int>();
                for (int i = 0; i < solid.Portions.Count; i++)
                {
                    var po = solid.Portions[i];
                    for (int j = 0; j < po.Triangles.Length; j++)
                    {
                        var t = po.Triangles[j];
                        if (t == null)
                            continue;

                        if (!portion_vert_to_ptid.TryGetValue((i, t.V1), out var v1))
                            continue;

                        if (!portion_vert_to_ptid.TryGetValue((i, t.V2), out var v2))
                            continue;

                        if (!portion_vert_to_ptid.TryGetValue((i, t.V3), out var v3))
                            continue;

                        var ntri = MeshUtility.Tri.Ordered(v1, v2, v3);
                        if (!tri_vert_to_id.TryGetValue(ntri, out var mid))
                            continue;

                        map.Add((i, j), mid);
                    }
                }

                map.UpdateTable();
                return;
            }

            if (input is Mesh)
            {
                var mesh = input as Mesh;
                // ToList makes new lists, but their Point3D and IndexTriangle objects are still
                // the mesh's own.
                pts = mesh.Vertices.ToList();
                mts = mesh.Triangles.ToList();

                map = new MtoN<(int, int), int>();
                for (int i = 0; i < mts.Count; i++)
                {
                    map.Add((0, i), i);
                }
                map.UpdateTable();
                return;
            }
        }

        #region FIELDS
        /// <summary>
        /// Edge, as a vertex pair, to the indices of the triangles that use it.
        /// </summary>
        KeyedList<(int v1, int v2), int> _e2fmap;
        /// <summary>
        /// Vertex index to the edges that touch it.
        /// </summary>
        KeyedList<int, (int v1, int v2)> _v2emap;
        /// <summary>
        /// Numbers each edge so it can be passed as an integer id; Reverse maps an id back to its
        /// vertex pair.
        /// </summary>
        Oneto1<(int, int), int> _e2id;
        #endregion
    }
}

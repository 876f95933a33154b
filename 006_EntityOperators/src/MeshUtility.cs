using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;

namespace EntityOperators
{
    /// <summary>
    /// Triangle mesh helpers over index triangles and point lists: invalid markers, cleaning and
    /// welding, orientation, connectivity (triangles, edges, vertices, tetrahedra, domains),
    /// contours and point-on-mesh tests. Edges are (lower, higher) vertex pairs and triangle keys
    /// are ascending vertex triples, so the same edge or face matches whatever its winding.
    /// </summary>
    public static class MeshUtility
    {
        #region Invalid markers

        /// <summary>
        /// Index marking a missing vertex, triangle or tetrahedron.
        /// </summary>
        public const int InvalidV = -1;

        public static readonly (int, int) InvalidV2 = (InvalidV, InvalidV);

        public static readonly (int, int, int) InvalidV3 = (InvalidV, InvalidV, InvalidV);

        public static readonly (int, int, int, int) InvalidV4 = (InvalidV, InvalidV, InvalidV, InvalidV);

        /// <summary>
        /// (uid, index) pair that names nothing.
        /// </summary>
        public static readonly (string, int) InvalidUIDx = (null, InvalidV);

        public static bool IsInvalid(this int v) => v < 0;

        public static bool IsInvalid(this (int, int) e) => e.Item1 < 0 || e.Item2 < 0;

        public static bool IsInvalid(this (int, int, int) t) => t.Item1 < 0 || t.Item2 < 0 || t.Item3 < 0;

        public static bool IsInvalid(this (int, int, int, int) t) => t.Item1 < 0 || t.Item2 < 0 || t.Item3 < 0 || t.Item4 < 0;

        /// <summary>
        /// Only the index decides; a valid id may carry a null uid.
        /// </summary>
        public static bool IsInvalid(this (string, int) id) => id.Item2 < 0;

        /// <summary>
        /// A null point or one with a NaN or infinite coordinate.
        /// </summary>
        public static bool IsInvalid(this Point3D pt) => pt == null || !pt.IsValid();

        #endregion

        #region Triangles

        public static class Tri
        {
            /// <summary>
            /// The vertex triple in ascending order, or InvalidV3 when an index is negative or
            /// repeated.
            /// </summary>
            public static (int, int, int) Ordered(int v1, int v2, int v3)
            {
                if (v1 < 0 || v2 < 0 || v3 < 0 || v1 == v2 || v2 == v3 || v1 == v3)
                    return InvalidV3;
                if (v1 > v2) Utility.Swap(ref v1, ref v2);
                if (v2 > v3) Utility.Swap(ref v2, ref v3);
                if (v1 > v2) Utility.Swap(ref v1, ref v2);
                return (v1, v2, v3);
            }

            public static (int, int, int) Ordered(IndexTriangle mt)
            {
                return mt == null ? InvalidV3 : Ordered(mt.V1, mt.V2, mt.V3);
            }

            /// <summary>
            /// Winding-free key of a triangle; the same as Ordered.
            /// </summary>
            public static (int, int, int) MTtoKey(IndexTriangle mt)
            {
                return Ordered(mt);
            }

            public static List<IndexTriangle> CloneIndexTriangles(IEnumerable<IndexTriangle> mts)
            {
                return mts?.Select(mt => mt == null ? null : new IndexTriangle(mt.V1, mt.V2, mt.V3)).ToList();
            }

            /// <summary>
            /// Drops triangles whose vertex set was already seen (in either winding) and invalid
            /// ones; the first of each set is kept.
            /// </summary>
            public static List<IndexTriangle> UniqueIndexTriangles(IEnumerable<IndexTriangle> mts)
            {
                if (mts == null)
                    return null;
                var seen = new HashSet<(int, int, int)>();
                var output = new List<IndexTriangle>();
                foreach (var mt in mts)
                {
                    var key = Ordered(mt);
                    if (key.IsInvalid() || !seen.Add(key))
                        continue;
                    output.Add(mt);
                }
                return output;
            }

            /// <summary>
            /// Unit normal following the winding V1, V2, V3; null for a degenerate or unreachable
            /// triangle.
            /// </summary>
            public static Vector3D GetNormal(IndexTriangle mt, IList<Point3D> pts)
            {
                return mt == null ? null : GetNormal(mt.V1, mt.V2, mt.V3, pts);
            }

            public static Vector3D GetNormal(int v1, int v2, int v3, IList<Point3D> pts)
            {
                if (pts == null || !pts.IsValidIndex(v1, v2, v3) || pts[v1] == null || pts[v2] == null || pts[v3] == null)
                    return null;
                var n = new Vector3D(pts[v1], pts[v2], pts[v3]);
                if (n.IsZero || !n.Normalize())
                    return null;
                return n;
            }

            /// <summary>
            /// Area-weighted average normal of all triangles, as a unit vector; null when the
            /// triangles cancel out or none is usable.
            /// </summary>
            public static Vector3D GetNormal(IList<IndexTriangle> mts, IList<Point3D> pts)
            {
                if (mts == null || pts == null)
                    return null;
                var sum = new Vector3D(0, 0, 0);
                foreach (var mt in mts)
                {
                    if (mt == null || !pts.IsValidIndex(mt.V1, mt.V2, mt.V3))
                        continue;
                    // The unnormalised cross product is twice the area, so larger triangles weigh
                    // more.
                    sum = sum + new Vector3D(pts[mt.V1], pts[mt.V2], pts[mt.V3]);
                }
                if (sum.IsZero || !sum.Normalize())
                    return null;
                return sum;
            }

            /// <summary>
            /// Centroid of the triangle; null when an index is out of range.
            /// </summary>
            public static Point3D GetCentre(IndexTriangle mt, IList<Point3D> pts)
            {
                if (mt == null || pts == null || !pts.IsValidIndex(mt.V1, mt.V2, mt.V3))
                    return null;
                var a = pts[mt.V1];
                var b = pts[mt.V2];
                var c = pts[mt.V3];
                if (a == null || b == null || c == null)
                    return null;
                return new Point3D((a.X + b.X + c.X) / 3.0, (a.Y + b.Y + c.Y) / 3.0, (a.Z + b.Z + c.Z) / 3.0);
            }

            /// <summary>
            /// Total area; triangles pointing outside pts are skipped.
            /// </summary>
            public static bool GetArea(IList<IndexTriangle> mts, IList<Point3D> pts, out double area)
            {
                area = 0;
                if (mts == null || pts == null)
                    return false;
                foreach (var mt in mts)
                {
                    if (mt == null || !pts.IsValidIndex(mt.V1, mt.V2, mt.V3))
                        continue;
                    area += Utility.TriangleArea(pts[mt.V1], pts[mt.V2], pts[mt.V3]);
                }
                return true;
            }

            /// <summary>
            /// Splits the triangles into edge-connected groups of triangles; see the overload
            /// giving index groups for the arguments.
            /// </summary>
            public static bool FindDisjoint(List<IndexTriangle> mts, out List<List<IndexTriangle>> groups,
                IEnumerable<int> mtids = null, IEnumerable<(int, int)> edges = null, int min_tor = int.MaxValue)
            {
                groups = null;
                if (!FindDisjoint(mts, out List<List<int>> ids, mtids, edges, min_tor))
                    return false;
                groups = ids.Select(g => g.Select(id => mts[id]).ToList()).ToList();
                return true;
            }

            /// <summary>
            /// Splits the triangles into edge-connected groups of triangle indices. Only the
            /// triangles in mtids take part (all when null). Two triangles are connected through a
            /// shared edge unless the edge is blocked or is shared by more than adj_max
            /// triangles (2 keeps non-manifold edges as cuts).
            /// </summary>
            public static bool FindDisjoint(IList<IndexTriangle> tris, out List<List<int>> triLists,
                IEnumerable<int> mtids = null, IEnumerable<(int, int)> blocked_edges = null, int adj_max = int.MaxValue)
            {
                triLists = null;
                if (tris == null)
                    return false;

                var nodes = (mtids ?? Enumerable.Range(0, tris.Count))
                    .Where(id => tris.IsValidIndex(id) && tris[id] != null).Distinct().ToList();
                var blocked = new HashSet<(int, int)>(
                    (blocked_edges ?? Enumerable.Empty<(int, int)>()).Select(e => Edge.Ordered(e.Item1, e.Item2, false)));
                var e2mt = Edge.EdgeToMTMap(tris, nodes, 0);

                var visited = new HashSet<int>();
                triLists = new List<List<int>>();
                foreach (var seed in nodes)
                {
                    if (!visited.Add(seed))
                        continue;
                    var group = new List<int>();
                    var queue = new Queue<int>();
                    queue.Enqueue(seed);
                    while (queue.Count > 0)
                    {
                        var id = queue.Dequeue();
                        group.Add(id);
                        foreach (var e in Edge.ToEdges(tris[id], true))
                        {
                            if (e.IsInvalid() || blocked.Contains(e) || !e2mt.TryGetValue(e, out var adj) || adj.Count > adj_max)
                                continue;
                            foreach (var n in adj)
                                if (visited.Add(n))
                                    queue.Enqueue(n);
                        }
                    }
                    triLists.Add(group);
                }
                return true;
            }

            /// <summary>
            /// Splits a mesh into its edge-connected parts, each with only the vertices it uses;
            /// null for a null mesh.
            /// </summary>
            public static List<Mesh> FindDisjoint(Mesh m)
            {
                if (m?.Triangles == null || m.Vertices == null)
                    return null;
                if (!FindDisjoint(m.Triangles, out List<List<int>> groups))
                    return null;
                var output = new List<Mesh>();
                foreach (var g in groups)
                {
                    if (Filter.FilterOutUnusedVertices(m.Triangles.SubSet(g), m.Vertices, out var omts, out var opts, out _))
                        output.Add(new Mesh(opts, omts, m.MeshNature));
                }
                return output;
            }

            /// <summary>
            /// Skin of a triangle soup: triangles whose vertex set occurs exactly once. Faces that
            /// appear twice (shared by two closed parts) are dropped with all their copies.
            /// </summary>
            public static bool FindSkin(IList<IndexTriangle> mts, out List<IndexTriangle> skin)
            {
                skin = null;
                if (!FindSkin(mts, out HashSet<int> ids))
                    return false;
                skin = ids.OrderBy(id => id).Select(id => mts[id]).ToList();
                return true;
            }

            /// <summary>
            /// As above, giving the positions of the skin triangles.
            /// </summary>
            public static bool FindSkin(IEnumerable<IndexTriangle> mts, out HashSet<int> skin_ids)
            {
                skin_ids = null;
                if (mts == null)
                    return false;
                var list = mts as IList<IndexTriangle> ?? mts.ToList();
                var counts = new Dictionary<(int, int, int), int>();
                foreach (var mt in list)
                {
                    var key = Ordered(mt);
                    if (key.IsInvalid())
                        continue;
                    counts.TryGetValue(key, out int c);
                    counts[key] = c + 1;
                }
                skin_ids = new HashSet<int>(Enumerable.Range(0, list.Count)
                    .Where(id => counts.TryGetValue(Ordered(list[id]), out int c) && c == 1));
                return true;
            }

            /// <summary>
            /// Skin of a set of tetrahedra: the faces that belong to exactly one of them, wound
            /// as seen from outside a positively oriented tetrahedron. tri2tets maps every face
            /// (ascending key when ordered, else as wound) to the vertex opposite it in each of its
            /// tetrahedra.
            /// </summary>
            public static List<IndexTriangle> FindSkin(IEnumerable<(int, int, int, int)> tets,
                out KeyedHashset<(int, int, int), int> tri2tets, bool ordered = true)
            {
                tri2tets = null;
                return findSkin(tets, ref tri2tets, ordered);
            }

            /// <summary>
            /// As above, adding the faces to the given map (created when null), so several calls
            /// can share one map; the skin is that of this call's tetrahedra.
            /// </summary>
            public static List<IndexTriangle> FindSkin(IList<(int, int, int, int)> tets,
                ref KeyedHashset<(int, int, int), int> tri2tets, bool ordered = true)
            {
                return findSkin(tets, ref tri2tets, ordered);
            }

            static List<IndexTriangle> findSkin(IEnumerable<(int, int, int, int)> tets,
                ref KeyedHashset<(int, int, int), int> tri2tets, bool ordered)
            {
                if (tets == null)
                    return null;
                if (tri2tets == null)
                    tri2tets = new KeyedHashset<(int, int, int), int>();

                var faces = new List<((int, int, int) key, (int, int, int) wound)>();
                var counts = new Dictionary<(int, int, int), int>();
                foreach (var tet in tets)
                {
                    if (tet.IsInvalid())
                        continue;
                    foreach (var f in Tet.Faces(tet))
                    {
                        var key = Ordered(f.Item1, f.Item2, f.Item3);
                        if (key.IsInvalid())
                            continue;
                        // The face's three vertices taken from the four leave the opposite one.
                        tri2tets.Add(ordered ? key : f, tet.Item1 + tet.Item2 + tet.Item3 + tet.Item4 - f.Item1 - f.Item2 - f.Item3);
                        counts.TryGetValue(key, out int c);
                        counts[key] = c + 1;
                        faces.Add((key, f));
                    }
                }
                return faces.Where(f => counts[f.key] == 1)
                    .Select(f => new IndexTriangle(f.wound.Item1, f.wound.Item2, f.wound.Item3)).ToList();
            }

            /// <summary>
            /// Adjacency of the triangles in nodes (all when null): connections maps each edge to
            /// the node triangles on it, and edges lists every pair of node triangles sharing an
            /// edge. The given containers are reused when not null.
            /// </summary>
            public static bool TriangleConnections(IList<IndexTriangle> mts,
                ref KeyedList<(int, int), int> connections, ref IList<(int, int)> edges, IList<int> nodes = null)
            {
                if (mts == null)
                    return false;
                if (connections == null)
                    connections = new KeyedList<(int, int), int>();
                if (edges == null)
                    edges = new List<(int, int)>();

                foreach (var id in (nodes ?? Enumerable.Range(0, mts.Count).ToList()).Distinct())
                {
                    if (!mts.IsValidIndex(id) || mts[id] == null)
                        continue;
                    foreach (var e in Edge.ToEdges(mts[id], true))
                        if (!e.IsInvalid())
                            connections.Add(e, id);
                }
                foreach (var kv in connections)
                {
                    var ids = kv.Value.Distinct().ToList();
                    for (int i = 0; i < ids.Count; i++)
                        for (int j = i + 1; j < ids.Count; j++)
                            edges.Add((ids[i], ids[j]));
                }
                return true;
            }

            public static bool TriangleConnections(IEnumerable<IndexTriangle> mts,
                out KeyedList<(int, int), int> connections, out IList<(int, int)> edges, IList<int> nodes = null)
            {
                connections = null;
                edges = null;
                return TriangleConnections(mts?.ToList(), ref connections, ref edges, nodes);
            }

            /// <summary>
            /// The triangles in mtids grown depth times by every triangle sharing a vertex with
            /// the set; excluded triangles are never added. v2mt is built when not given.
            /// </summary>
            public static List<int> FindConnectedByDepth(IEnumerable<int> mtids, int depth, IList<IndexTriangle> mts,
                KeyedHashset<int, int> v2mt = null, IEnumerable<int> excluded = null)
            {
                if (mtids == null || mts == null)
                    return null;
                if (v2mt == null)
                    v2mt = Vert.VertToMTMap(mts);
                if (v2mt == null)
                    return null;

                var skip = new HashSet<int>(excluded ?? Enumerable.Empty<int>());
                var found = new HashSet<int>(mtids.Where(id => mts.IsValidIndex(id)));
                var front = found.ToList();
                for (int d = 0; d < depth && front.Count > 0; d++)
                {
                    var next = new List<int>();
                    foreach (var id in front)
                    {
                        var mt = mts[id];
                        if (mt == null)
                            continue;
                        foreach (var v in new[] { mt.V1, mt.V2, mt.V3 })
                        {
                            if (!v2mt.TryGetValue(v, out var adj))
                                continue;
                            foreach (var n in adj)
                                if (!skip.Contains(n) && found.Add(n))
                                    next.Add(n);
                        }
                    }
                    front = next;
                }
                return found.ToList();
            }

            /// <summary>
            /// Maps each face (ascending key) of the listed tetrahedra to their indices.
            /// </summary>
            public static KeyedHashset<(int, int, int), int> TriToTidMap(IReadOnlyList<(int, int, int, int)> tets, IEnumerable<int> tetids)
            {
                if (tets == null || tetids == null)
                    return null;
                var map = new KeyedHashset<(int, int, int), int>();
                foreach (var tid in tetids)
                {
                    if (tid < 0 || tid >= tets.Count || tets[tid].IsInvalid())
                        continue;
                    var t = tets[tid];
                    if (!Tet.ToTris(t.Item1, t.Item2, t.Item3, t.Item4, out (int, int, int)[] tris))
                        continue;
                    foreach (var tri in tris)
                        map.Add(tri, tid);
                }
                return map;
            }

            /// <summary>
            /// Splits every triangle into four through its edge midpoints; an edge shared by two
            /// triangles gets one midpoint. The original points keep their indices, so vertexMap
            /// is the identity over them.
            /// </summary>
            public static bool UpSample(IList<IndexTriangle> mts, IList<Point3D> pts,
                ref List<IndexTriangle> new_tris, ref List<Point3D> new_pts, ref int[] vertexMap)
            {
                if (mts == null || pts == null)
                    return false;
                new_pts = pts.Select(pt => pt == null ? null : (Point3D)pt.Clone()).ToList();
                new_tris = new List<IndexTriangle>();
                vertexMap = Enumerable.Range(0, pts.Count).ToArray();

                var mids = new Dictionary<(int, int), int>();
                var points = new_pts;
                int mid(int a, int b)
                {
                    var e = Edge.Ordered(a, b, false);
                    if (!mids.TryGetValue(e, out int m))
                    {
                        m = points.Count;
                        points.Add((pts[a] + pts[b]) / 2);
                        mids.Add(e, m);
                    }
                    return m;
                }

                foreach (var mt in mts)
                {
                    if (mt == null || Ordered(mt).IsInvalid() || !pts.IsValidIndex(mt.V1, mt.V2, mt.V3))
                        continue;
                    int a = mt.V1, b = mt.V2, c = mt.V3;
                    int ab = mid(a, b), bc = mid(b, c), ca = mid(c, a);
                    new_tris.Add(new IndexTriangle(a, ab, ca));
                    new_tris.Add(new IndexTriangle(ab, b, bc));
                    new_tris.Add(new IndexTriangle(ca, bc, c));
                    new_tris.Add(new IndexTriangle(ab, bc, ca));
                }
                return new_tris.Count > 0;
            }
        }

        #endregion

        #region Edges

        public static class Edge
        {
            /// <summary>
            /// The pair as (lower, higher). With check, a negative index or a degenerate pair
            /// gives InvalidV2.
            /// </summary>
            public static (int, int) Ordered(int v1, int v2, bool check = true)
            {
                if (check && !IsEdgeValid(v1, v2, true))
                    return InvalidV2;
                return v1 <= v2 ? (v1, v2) : (v2, v1);
            }

            /// <summary>
            /// Both indices must be non-negative; with exceptEndPoints the two end points must
            /// also differ.
            /// </summary>
            public static bool IsEdgeValid(int v1, int v2, bool exceptEndPoints = false)
            {
                return v1 >= 0 && v2 >= 0 && (!exceptEndPoints || v1 != v2);
            }

            /// <summary>
            /// The three sides V1-V2, V2-V3, V3-V1, each as (lower, higher) when ordered.
            /// </summary>
            public static List<(int, int)> ToEdges(IndexTriangle mt, bool ordered = true)
            {
                if (mt == null)
                    return null;
                var es = new List<(int, int)> { (mt.V1, mt.V2), (mt.V2, mt.V3), (mt.V3, mt.V1) };
                return ordered ? es.Select(e => Ordered(e.Item1, e.Item2)).ToList() : es;
            }

            /// <summary>
            /// The consecutive pairs of a vertex path; an open path of n vertices gives n - 1
            /// edges.
            /// </summary>
            public static List<(int, int)> ToEdges(IEnumerable<int> path, bool ordered = true)
            {
                if (path == null)
                    return null;
                var vs = path.ToList();
                var es = new List<(int, int)>();
                for (int i = 0; i + 1 < vs.Count; i++)
                    es.Add(ordered ? Ordered(vs[i], vs[i + 1]) : (vs[i], vs[i + 1]));
                return es;
            }

            /// <summary>
            /// Every distinct edge of the triangles, as (lower, higher).
            /// </summary>
            public static HashSet<(int, int)> UniqueEdges(IList<IndexTriangle> mts, int n = 0)
            {
                if (mts == null)
                    return null;
                var es = new HashSet<(int, int)>();
                foreach (var mt in mts)
                {
                    if (mt == null)
                        continue;
                    foreach (var e in ToEdges(mt, true))
                        if (!e.IsInvalid())
                            es.Add(e);
                }
                return es;
            }

            /// <summary>
            /// The distinct valid edges, as (lower, higher), so (1, 2) and (2, 1) count once.
            /// </summary>
            public static HashSet<(int, int)> UniqueEdges(IEnumerable<(int, int)> es)
            {
                if (es == null)
                    return null;
                return new HashSet<(int, int)>(es.Select(e => Ordered(e.Item1, e.Item2)).Where(e => !e.IsInvalid()));
            }

            /// <summary>
            /// Maps each edge to the triangles (indices into mts) that use it; only the triangles
            /// in mtids when given.
            /// </summary>
            public static KeyedHashset<(int, int), int> EdgeToMTMap(IList<IndexTriangle> mts, IEnumerable<int> mtids = null, int n = 0)
            {
                if (mts == null)
                    return null;
                var map = new KeyedHashset<(int, int), int>(n);
                foreach (var id in mtids ?? Enumerable.Range(0, mts.Count))
                {
                    if (!mts.IsValidIndex(id) || mts[id] == null)
                        continue;
                    foreach (var e in ToEdges(mts[id], true))
                        if (!e.IsInvalid())
                            map.Add(e, id);
                }
                return map;
            }

            public static KeyedHashset<(int, int), int> EdgeToMTMap(Mesh m)
            {
                return EdgeToMTMap(m?.Triangles, null, 0);
            }

            /// <summary>
            /// As EdgeToMTMap, keeping the triangles of each edge in a list in index order.
            /// </summary>
            public static KeyedList<(int, int), int> EdgeToMTList(IList<IndexTriangle> mts, IEnumerable<int> mtids = null, int n = 0)
            {
                if (mts == null)
                    return null;
                var map = new KeyedList<(int, int), int>(n);
                foreach (var id in mtids ?? Enumerable.Range(0, mts.Count))
                {
                    if (!mts.IsValidIndex(id) || mts[id] == null)
                        continue;
                    foreach (var e in ToEdges(mts[id], true))
                        if (!e.IsInvalid() && !(map.TryGetValue(e, out var l) && l.Contains(id)))
                            map.Add(e, id);
                }
                return map;
            }

            /// <summary>
            /// Maps each vertex to the edges that end at it.
            /// </summary>
            public static KeyedList<int, (int, int)> VertToEdgeList(IEnumerable<(int, int)> edges, int n = 0)
            {
                if (edges == null)
                    return null;
                var map = new KeyedList<int, (int, int)>(n);
                foreach (var e in edges.Where(e => !e.IsInvalid()))
                {
                    map.Add(e.Item1, e);
                    if (e.Item2 != e.Item1)
                        map.Add(e.Item2, e);
                }
                return map;
            }

            /// <summary>
            /// Contour (boundary) edges: the edges used by exactly one triangle.
            /// </summary>
            public static bool GetContourEdges(IList<IndexTriangle> mts, out HashSet<(int, int)> ces)
            {
                return GetContourEdges(EdgeToMTMap(mts), out ces);
            }

            /// <summary>
            /// As above, into the given set (created when null, otherwise cleared first).
            /// </summary>
            public static bool GetContourEdges(IEnumerable<IndexTriangle> mts, ref HashSet<(int, int)> ces)
            {
                if (!GetContourEdges(mts?.ToList(), out HashSet<(int, int)> found))
                    return false;
                if (ces == null)
                    ces = new HashSet<(int, int)>();
                ces.Clear();
                ces.UnionWith(found);
                return true;
            }

            public static bool GetContourEdges(KeyedHashset<(int, int), int> e2mt, out HashSet<(int, int)> ces)
            {
                ces = null;
                if (e2mt == null)
                    return false;
                ces = new HashSet<(int, int)>(e2mt.Where(kv => kv.Value != null && kv.Value.Count == 1).Select(kv => kv.Key));
                return true;
            }

            /// <summary>
            /// Edges shared by more than two triangles; with include_boundary also the edges used
            /// by only one.
            /// </summary>
            public static bool FindNonManifoldEdges(IList<IndexTriangle> mts, out HashSet<(int, int)> nm_edges, bool include_boundary = false)
            {
                return FindNonManifoldEdges(mts, out nm_edges, out _, include_boundary);
            }

            public static bool FindNonManifoldEdges(IList<IndexTriangle> mts, out HashSet<(int, int)> nm_edges,
                out KeyedHashset<(int, int), int> edge2tri, bool include_boundary = false)
            {
                edge2tri = EdgeToMTMap(mts);
                return FindNonManifoldEdges(mts, edge2tri, out nm_edges, include_boundary);
            }

            /// <summary>
            /// As above from a ready edge-to-triangle map (built from mts when null).
            /// </summary>
            public static bool FindNonManifoldEdges(IList<IndexTriangle> mts, KeyedHashset<(int, int), int> e2fs,
                out HashSet<(int, int)> nm_edges, bool include_boundary = false)
            {
                nm_edges = null;
                if (e2fs == null)
                    e2fs = EdgeToMTMap(mts);
                if (e2fs == null)
                    return false;
                nm_edges = new HashSet<(int, int)>(e2fs
                    .Where(kv => kv.Value != null && (kv.Value.Count > 2 || (include_boundary && kv.Value.Count == 1)))
                    .Select(kv => kv.Key));
                return true;
            }

            public static bool HasNonManifoldEdges(Mesh m, bool include_boundary = false)
            {
                return m?.Triangles != null
                    && FindNonManifoldEdges(m.Triangles, out HashSet<(int, int)> nm_edges, include_boundary)
                    && nm_edges.Count > 0;
            }

            /// <summary>
            /// Chains edges into vertex paths. A closed loop ends with its first vertex again when
            /// close is set; an open chain runs from one end to the other. Vertices where more than
            /// two edges meet split the chains.
            /// </summary>
            public static List<List<int>> FindContours(IEnumerable<(int, int)> edges, bool close = true)
            {
                if (edges == null)
                    return null;
                var es = UniqueEdges(edges);
                var v2e = VertToEdgeList(es);
                var used = new HashSet<(int, int)>();
                var contours = new List<List<int>>();

                List<int> walk(int start, (int, int) first)
                {
                    var path = new List<int> { start };
                    var e = first;
                    var v = start;
                    while (true)
                    {
                        used.Add(e);
                        v = e.Item1 == v ? e.Item2 : e.Item1;
                        path.Add(v);
                        if (v == start || v2e[v].Count != 2)
                            break;
                        var next = v2e[v].Where(n => !used.Contains(n)).ToList();
                        if (next.Count == 0)
                            break;
                        e = next[0];
                    }
                    return path;
                }

                // Open chains first, started from their ends (and branch points).
                foreach (var kv in v2e.Where(kv => kv.Value.Count != 2).OrderBy(kv => kv.Key))
                    foreach (var e in kv.Value)
                        if (!used.Contains(e))
                            contours.Add(walk(kv.Key, e));

                // What is left forms closed loops.
                foreach (var e in es.OrderBy(e => e))
                {
                    if (used.Contains(e))
                        continue;
                    var loop = walk(e.Item1, e);
                    if (!close && loop.Count > 1 && loop[0] == loop[loop.Count - 1])
                        loop.RemoveAt(loop.Count - 1);
                    contours.Add(loop);
                }
                return contours;
            }

            /// <summary>
            /// Boundary loops of a triangle set (its contour edges chained); a closed surface has
            /// none.
            /// </summary>
            public static List<List<int>> FindContours(IList<IndexTriangle> mts, bool close = true)
            {
                return GetContourEdges(mts, out HashSet<(int, int)> ces) ? FindContours(ces, close) : null;
            }

            public static List<List<int>> FindContours(Mesh m, bool close = true)
            {
                return FindContours(m?.Triangles, close);
            }

            /// <summary>
            /// Groups edges that are connected through shared vertices.
            /// </summary>
            public static List<List<(int, int)>> FindDisjoint(IEnumerable<(int, int)> edges)
            {
                if (edges == null)
                    return null;
                var es = UniqueEdges(edges).ToList();
                var v2e = VertToEdgeList(es);
                var visited = new HashSet<(int, int)>();
                var groups = new List<List<(int, int)>>();
                foreach (var seed in es)
                {
                    if (!visited.Add(seed))
                        continue;
                    var group = new List<(int, int)>();
                    var queue = new Queue<(int, int)>();
                    queue.Enqueue(seed);
                    while (queue.Count > 0)
                    {
                        var e = queue.Dequeue();
                        group.Add(e);
                        foreach (var n in v2e[e.Item1].Concat(v2e[e.Item2]))
                            if (visited.Add(n))
                                queue.Enqueue(n);
                    }
                    groups.Add(group);
                }
                return groups;
            }

            /// <summary>
            /// Length of every distinct edge of the triangles.
            /// </summary>
            public static List<double> EdgeLength(IList<IndexTriangle> mts, IList<Point3D> pts)
            {
                return EdgeLength(UniqueEdges(mts, 0), pts);
            }

            /// <summary>
            /// Length of each edge in the given order; an edge outside pts gives NaN.
            /// </summary>
            public static List<double> EdgeLength(IEnumerable<(int, int)> edges, IList<Point3D> pts)
            {
                if (edges == null || pts == null)
                    return null;
                return edges.Select(e => pts.IsValidIndex(e.Item1, e.Item2) ? pts[e.Item1].DistanceTo(pts[e.Item2]) : double.NaN).ToList();
            }

            /// <summary>
            /// Mean length of the distinct edges ending at vertex vid; NaN when no triangle uses it.
            /// </summary>
            public static double AverageEdgeLength(int vid, IList<IndexTriangle> mts, IList<Point3D> pts, IDictionary<int, HashSet<int>> v2mt = null)
            {
                if (mts == null || pts == null || !pts.IsValidIndex(vid))
                    return double.NaN;
                if (v2mt == null)
                    v2mt = Vert.VertToMTMap(mts);
                if (v2mt == null || !v2mt.TryGetValue(vid, out var adj) || adj.Count == 0)
                    return double.NaN;
                var es = UniqueEdges(mts.SubSet(adj), 0).Where(e => e.Item1 == vid || e.Item2 == vid);
                var ls = EdgeLength(es, pts).Where(l => !double.IsNaN(l)).ToList();
                return ls.Count == 0 ? double.NaN : ls.Average();
            }
        }

        #endregion

        #region Vertices

        public static class Vert
        {
            /// <summary>
            /// The three vertex indices, ascending when ordered.
            /// </summary>
            public static List<int> ToVerts(IndexTriangle mt, bool ordered = false)
            {
                if (mt == null)
                    return null;
                var vs = new List<int> { mt.V1, mt.V2, mt.V3 };
                if (ordered)
                    vs.Sort();
                return vs;
            }

            /// <summary>
            /// Maps each vertex to the triangles that use it.
            /// </summary>
            public static KeyedHashset<int, int> VertToMTMap(IList<IndexTriangle> mts, int n = 0)
            {
                if (mts == null)
                    return null;
                var map = new KeyedHashset<int, int>(n);
                for (int i = 0; i < mts.Count; i++)
                {
                    var mt = mts[i];
                    if (mt == null)
                        continue;
                    map.Add(mt.V1, i);
                    map.Add(mt.V2, i);
                    map.Add(mt.V3, i);
                }
                return map;
            }

            /// <summary>
            /// The triangle's three points (copies when clone); null when an index is out of range.
            /// </summary>
            public static List<Point3D> GetPoints(IndexTriangle mt, IList<Point3D> pts, bool clone = false)
            {
                if (mt == null || pts == null || !pts.IsValidIndex(mt.V1, mt.V2, mt.V3))
                    return null;
                var output = new List<Point3D> { pts[mt.V1], pts[mt.V2], pts[mt.V3] };
                return clone ? output.Select(pt => (Point3D)pt?.Clone()).ToList() : output;
            }

            public static List<Point3D> CloneVertices(IEnumerable<Point3D> pts)
            {
                return pts?.Select(pt => pt == null ? null : new Point3D(pt.X, pt.Y, pt.Z)).ToList();
            }

            /// <summary>
            /// Vertices whose triangles form more than one edge-connected fan around them; with
            /// include_boundary also vertices on a boundary edge. The given set is reused when not
            /// null.
            /// </summary>
            public static bool FindNonManifoldVertices(IList<IndexTriangle> mts, ref HashSet<int> nm_verts, bool include_boundary = false)
            {
                var v2mt = VertToMTMap(mts);
                if (v2mt == null)
                    return false;
                if (nm_verts == null)
                    nm_verts = new HashSet<int>();

                Edge.GetContourEdges(mts, out HashSet<(int, int)> ces);
                foreach (var kv in v2mt)
                {
                    var v = kv.Key;
                    var fan = kv.Value.ToList();
                    // Triangles around v are joined when they share an edge through v.
                    var e2t = new KeyedHashset<(int, int), int>();
                    foreach (var t in fan)
                        foreach (var e in Edge.ToEdges(mts[t], true).Where(e => e.Item1 == v || e.Item2 == v))
                            e2t.Add(e, t);
                    var visited = new HashSet<int>();
                    int parts = 0;
                    foreach (var seed in fan)
                    {
                        if (!visited.Add(seed))
                            continue;
                        parts++;
                        var queue = new Queue<int>();
                        queue.Enqueue(seed);
                        while (queue.Count > 0)
                        {
                            var t = queue.Dequeue();
                            foreach (var e in Edge.ToEdges(mts[t], true).Where(e => e.Item1 == v || e.Item2 == v))
                                foreach (var n in e2t[e])
                                    if (visited.Add(n))
                                        queue.Enqueue(n);
                        }
                    }
                    if (parts > 1 || (include_boundary && ces != null && ces.Any(e => e.Item1 == v || e.Item2 == v)))
                        nm_verts.Add(v);
                }
                return true;
            }
        }

        #endregion

        #region Tetrahedra

        public static class Tet
        {
            /// <summary>
            /// The four faces of (a, b, c, d), wound outward when the tetrahedron is positively
            /// oriented (d on the normal side of a, b, c).
            /// </summary>
            internal static (int, int, int)[] Faces((int, int, int, int) tet)
            {
                var (a, b, c, d) = tet;
                return new[] { (b, c, d), (a, b, d), (a, d, c), (a, c, b) };
            }

            /// <summary>
            /// The four faces as ascending keys; false for a tetrahedron with a negative or
            /// repeated index, or one pointing outside pts when pts is given.
            /// </summary>
            public static bool ToTris(int v1, int v2, int v3, int v4, out (int, int, int)[] tris, IList<Point3D> pts = null)
            {
                tris = null;
                var tet = (v1, v2, v3, v4);
                if (tet.IsInvalid() || new[] { v1, v2, v3, v4 }.Distinct().Count() != 4)
                    return false;
                if (pts != null && !pts.IsValidIndex(v1, v2, v3, v4))
                    return false;
                tris = Faces(tet).Select(f => Tri.Ordered(f.Item1, f.Item2, f.Item3)).ToArray();
                return true;
            }

            public static bool ToTris(int v1, int v2, int v3, int v4, ref (int, int, int)[] tris, IEnumerable<Point3D> pts)
            {
                if (!ToTris(v1, v2, v3, v4, out (int, int, int)[] found, pts?.ToList()))
                    return false;
                tris = found;
                return true;
            }

            /// <summary>
            /// Volume of the tetrahedron; NaN when an index is invalid or out of range.
            /// </summary>
            public static double GetVolume((int, int, int, int) tet, IList<Point3D> pts)
            {
                if (tet.IsInvalid() || pts == null || !pts.IsValidIndex(tet.Item1, tet.Item2, tet.Item3, tet.Item4))
                    return double.NaN;
                return GetVolume(pts[tet.Item1], pts[tet.Item2], pts[tet.Item3], pts[tet.Item4]);
            }

            public static double GetVolume(Point3D a, Point3D b, Point3D c, Point3D d)
            {
                if (a == null || b == null || c == null || d == null)
                    return double.NaN;
                var ab = new Vector3D(a, b);
                var ac = new Vector3D(a, c);
                var ad = new Vector3D(a, d);
                return Math.Abs(Vector3D.Dot(Vector3D.Cross(ab, ac), ad)) / 6.0;
            }

            /// <summary>
            /// Groups the tetrahedra (positions in tets; only those in tetids when given) that
            /// are connected through shared faces. A blocked face, or one shared by more than
            /// adj_max tetrahedra, does not connect.
            /// </summary>
            public static bool FindDisjoint(IList<(int, int, int, int)> tets, out List<List<int>> groups,
                IEnumerable<int> tetids = null, IEnumerable<(int, int, int)> blocked_tris = null, int adj_max = int.MaxValue)
            {
                groups = null;
                if (tets == null)
                    return false;
                var nodes = (tetids ?? Enumerable.Range(0, tets.Count)).Where(id => id >= 0 && id < tets.Count && !tets[id].IsInvalid()).Distinct().ToList();
                var blocked = new HashSet<(int, int, int)>(
                    (blocked_tris ?? Enumerable.Empty<(int, int, int)>()).Select(t => Tri.Ordered(t.Item1, t.Item2, t.Item3)));
                var f2t = new KeyedHashset<(int, int, int), int>();
                foreach (var id in nodes)
                {
                    var t = tets[id];
                    if (ToTris(t.Item1, t.Item2, t.Item3, t.Item4, out (int, int, int)[] fs))
                        foreach (var f in fs)
                            f2t.Add(f, id);
                }

                var visited = new HashSet<int>();
                groups = new List<List<int>>();
                foreach (var seed in nodes)
                {
                    if (!visited.Add(seed))
                        continue;
                    var group = new List<int>();
                    var queue = new Queue<int>();
                    queue.Enqueue(seed);
                    while (queue.Count > 0)
                    {
                        var id = queue.Dequeue();
                        group.Add(id);
                        var t = tets[id];
                        if (!ToTris(t.Item1, t.Item2, t.Item3, t.Item4, out (int, int, int)[] fs))
                            continue;
                        foreach (var f in fs)
                        {
                            if (blocked.Contains(f) || !f2t.TryGetValue(f, out var adj) || adj.Count > adj_max)
                                continue;
                            foreach (var n in adj)
                                if (visited.Add(n))
                                    queue.Enqueue(n);
                        }
                    }
                    groups.Add(group);
                }
                return true;
            }

            public static bool FindDisjoint(IEnumerable<(int, int, int, int)> tets, ref List<List<int>> groups,
                IEnumerable<int> tetids = null, IEnumerable<(int, int, int)> blocked_tris = null, int adj_max = int.MaxValue)
            {
                if (!FindDisjoint(tets?.ToList(), out List<List<int>> found, tetids, blocked_tris, adj_max))
                    return false;
                groups = found;
                return true;
            }

            /// <summary>
            /// As above, giving the tetrahedra themselves.
            /// </summary>
            public static bool FindDisjoint(IEnumerable<(int, int, int, int)> tets, ref List<List<(int, int, int, int)>> groups,
                IEnumerable<int> tetids = null, IEnumerable<(int, int, int)> blocked_tris = null, int adj_max = int.MaxValue)
            {
                var list = tets?.ToList();
                if (!FindDisjoint(list, out List<List<int>> found, tetids, blocked_tris, adj_max))
                    return false;
                groups = found.Select(g => g.Select(id => list[id]).ToList()).ToList();
                return true;
            }
        }

        #endregion

        #region Domains

        public static class Dom
        {
            /// <summary>
            /// Domains sharing a face are neighbours. With permit_isolated a domain with no
            /// neighbour is kept with an empty set; otherwise it is left out.
            /// </summary>
            public static KeyedHashset<int, int> DomToDomMap(KeyedHashset<(int, int, int), int> tri2doms, bool permit_isolated = false, int n = 0)
            {
                if (tri2doms == null)
                    return null;
                var d2d = new KeyedHashset<int, int>(n);
                foreach (var ds in tri2doms.Values.Where(ds => ds != null))
                {
                    foreach (var d in ds)
                    {
                        foreach (var o in ds.Where(o => o != d))
                            d2d.Add(d, o);
                        if (permit_isolated && !d2d.ContainsKey(d))
                            d2d.Add(d, new HashSet<int>());
                    }
                }
                return d2d;
            }

            /// <summary>
            /// Groups the domains connected through d2d.
            /// </summary>
            public static bool FindDisjoint(IEnumerable<int> doms, KeyedHashset<int, int> d2d, ref List<List<int>> groups)
            {
                if (doms == null || d2d == null)
                    return false;
                var visited = new HashSet<int>();
                groups = new List<List<int>>();
                foreach (var seed in doms)
                {
                    if (!visited.Add(seed))
                        continue;
                    var group = new List<int>();
                    var queue = new Queue<int>();
                    queue.Enqueue(seed);
                    while (queue.Count > 0)
                    {
                        var d = queue.Dequeue();
                        group.Add(d);
                        if (d2d.TryGetValue(d, out var ns))
                            foreach (var o in ns)
                                if (visited.Add(o))
                                    queue.Enqueue(o);
                    }
                    groups.Add(group);
                }
                return true;
            }

            /// <summary>
            /// Summed tetrahedron volume per domain; tetrahedra with a NaN volume are left out.
            /// </summary>
            public static Dictionary<int, double> DomainToVolume(KeyedList<int, (int, int, int, int)> d2tets, IList<Point3D> pts, bool abs = true)
            {
                if (d2tets == null || pts == null)
                    return null;
                var d2v = new Dictionary<int, double>();
                foreach (var kv in d2tets)
                {
                    var v = (kv.Value ?? new List<(int, int, int, int)>())
                        .Select(t => Tet.GetVolume(t, pts)).Where(x => !double.IsNaN(x)).Sum();
                    d2v[kv.Key] = abs ? Math.Abs(v) : v;
                }
                return d2v;
            }
        }

        #endregion

        #region Topology checks and orientation

        /// <summary>
        /// Closed: there are triangles and every edge is used by exactly two of them.
        /// </summary>
        public static bool IsClosed(this IList<IndexTriangle> mts)
        {
            var e2mt = Edge.EdgeToMTMap(mts);
            return e2mt != null && e2mt.Count > 0 && e2mt.Values.All(ts => ts.Count == 2);
        }

        public enum OrientMeshMethod
        {
            /// <summary>Every connected part follows its first triangle.</summary>
            FirstTriangle,
            /// <summary>Every connected part follows the winding most of its triangles have;
            /// the others are reversed.</summary>
            ReverseNormals_Outside,
        }

        /// <summary>
        /// Makes the winding consistent across manifold edges: the part holding baseIndex follows
        /// that triangle, the other parts their first triangle. False when there is nothing to
        /// orient or baseIndex is out of range.
        /// </summary>
        public static bool OrientTriangles(this IList<IndexTriangle> mts, int baseIndex = 0)
        {
            if (mts == null || !mts.IsValidIndex(baseIndex) || mts[baseIndex] == null)
                return false;
            foreach (var part in orientationParts(mts, baseIndex))
                foreach (var id in part.Where(p => p.flip).Select(p => p.id))
                    mts[id].FlipNormal();
            return true;
        }

        public static bool OrientTriangles(this IList<IndexTriangle> mts, OrientMeshMethod method)
        {
            if (method == OrientMeshMethod.FirstTriangle)
                return OrientTriangles(mts, 0);
            if (mts == null || mts.Count == 0)
                return false;
            foreach (var part in orientationParts(mts, 0))
            {
                // Flipping the minority leaves the fewest triangles reversed.
                bool flip_flagged = part.Count(p => p.flip) * 2 <= part.Count;
                foreach (var p in part.Where(p => p.flip == flip_flagged))
                    mts[p.id].FlipNormal();
            }
            return true;
        }

        /// <summary>
        /// True when two triangles on a shared edge run it the same way (inconsistent winding).
        /// With manifold_only, edges with more than two triangles are not checked.
        /// </summary>
        public static bool AnyFlip(this IList<IndexTriangle> mts, bool manifold_only = true)
        {
            var e2mt = Edge.EdgeToMTMap(mts);
            if (e2mt == null)
                return false;
            foreach (var kv in e2mt)
            {
                if (kv.Value.Count < 2 || (manifold_only && kv.Value.Count > 2))
                    continue;
                var dirs = kv.Value.Select(id => runs(mts[id], kv.Key.Item1, kv.Key.Item2)).ToList();
                if (dirs.Count(d => d) > 1 || dirs.Count(d => !d) > 1)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// As above, listing (in triangle order) the triangles whose winding disagrees with the
        /// orientation spread from baseIndex (from the first triangle in parts not reached from it).
        /// </summary>
        public static bool AnyFlip(IList<IndexTriangle> mts, out List<IndexTriangle> flipped, int baseIndex = 0, bool manifold_only = true)
        {
            flipped = null;
            if (mts == null || mts.Count == 0)
                return false;
            if (!mts.IsValidIndex(baseIndex))
                baseIndex = 0;
            flipped = orientationParts(mts, baseIndex, manifold_only).SelectMany(part => part.Where(p => p.flip).Select(p => p.id)).OrderBy(id => id).Select(id => mts[id]).ToList();
            return flipped.Count > 0;
        }

        /// <summary>
        /// Whether the triangle runs the edge from a to b.
        /// </summary>
        static bool runs(IndexTriangle mt, int a, int b)
        {
            return (mt.V1 == a && mt.V2 == b) || (mt.V2 == a && mt.V3 == b) || (mt.V3 == a && mt.V1 == b);
        }

        /// <summary>
        /// Walks each edge-connected part breadth first and marks the triangles that must be
        /// reversed to agree with the part's start triangle.
        /// </summary>
        static List<List<(int id, bool flip)>> orientationParts(IList<IndexTriangle> mts, int baseIndex, bool manifold_only = true)
        {
            var e2mt = Edge.EdgeToMTMap(mts);
            var flip = new Dictionary<int, bool>();
            var parts = new List<List<(int id, bool flip)>>();
            var seeds = new[] { baseIndex }.Concat(Enumerable.Range(0, mts.Count));
            foreach (var seed in seeds)
            {
                if (!mts.IsValidIndex(seed) || mts[seed] == null || flip.ContainsKey(seed))
                    continue;
                var part = new List<(int id, bool flip)>();
                flip[seed] = false;
                var queue = new Queue<int>();
                queue.Enqueue(seed);
                while (queue.Count > 0)
                {
                    var id = queue.Dequeue();
                    part.Add((id, flip[id]));
                    var mt = mts[id];
                    foreach (var (a, b) in new[] { (mt.V1, mt.V2), (mt.V2, mt.V3), (mt.V3, mt.V1) })
                    {
                        var e = Edge.Ordered(a, b);
                        if (e.IsInvalid() || !e2mt.TryGetValue(e, out var adj) || (manifold_only && adj.Count != 2))
                            continue;
                        // As it will be wound, this triangle runs a to b (or b to a when flipped);
                        // a consistent neighbour runs the other way.
                        bool this_runs_ab = !flip[id];
                        foreach (var n in adj.Where(n => n != id && !flip.ContainsKey(n)))
                        {
                            bool n_runs_ab = runs(mts[n], a, b);
                            flip[n] = n_runs_ab == this_runs_ab;
                            queue.Enqueue(n);
                        }
                    }
                }
                parts.Add(part);
            }
            return parts;
        }

        /// <summary>
        /// Reverses the winding of one triangle.
        /// </summary>
        public static void FlipNormal(IndexTriangle mt)
        {
            mt?.FlipNormal();
        }

        public static void FlipNormal(this IList<IndexTriangle> mts)
        {
            if (mts == null)
                return;
            foreach (var mt in mts)
                mt?.FlipNormal();
        }

        /// <summary>
        /// Orients the triangles consistently and, for a closed mesh whose enclosed volume is
        /// above tol, so that the normals point outward. False for an empty mesh.
        /// </summary>
        public static bool FixNormal(this Mesh m, double tol = 0)
        {
            if (m?.Triangles == null || m.Vertices == null || m.Triangles.Length == 0)
                return false;
            if (!OrientTriangles(m.Triangles, 0))
                return false;
            if (IsClosed(m.Triangles))
            {
                double volume = signedVolume(m.Triangles, m.Vertices);
                if (Math.Abs(volume) > tol && volume < 0)
                    FlipNormal(m.Triangles);
            }
            return true;
        }

        /// <summary>
        /// Signed enclosed volume (divergence theorem); positive when the normals point outward.
        /// </summary>
        static double signedVolume(IList<IndexTriangle> mts, IList<Point3D> pts)
        {
            double v = 0;
            foreach (var mt in mts)
            {
                if (mt == null || !pts.IsValidIndex(mt.V1, mt.V2, mt.V3))
                    continue;
                Vector3D a = pts[mt.V1], b = pts[mt.V2], c = pts[mt.V3];
                v += Vector3D.Dot(a, Vector3D.Cross(b, c)) / 6.0;
            }
            return v;
        }

        #endregion

        #region Cleaning

        /// <summary>
        /// Welds points with the same coordinates, drops unused points and triangles that are
        /// null, out of range or degenerate after welding; with sort, repeated triangles (the
        /// same vertex set in any winding) are dropped too, keeping the first. v2v maps an input
        /// point to its output point (-1 when dropped) and f2f an input triangle to its output
        /// triangle. Succeeds when a triangle is left.
        /// </summary>
        public static bool CleanMesh(IList<Point3D> ipts, IList<IndexTriangle> imts,
            out List<Point3D> opts, out List<IndexTriangle> omts, out int[] v2v, out Dictionary<int, int> f2f, bool sort = false)
        {
            opts = null;
            omts = null;
            v2v = null;
            f2f = null;
            if (ipts == null || imts == null)
                return false;

            // Weld: every point goes to the first point with its coordinates.
            var weld = new int[ipts.Count];
            var first = new Dictionary<(double, double, double), int>();
            for (int i = 0; i < ipts.Count; i++)
            {
                var pt = ipts[i];
                if (pt == null)
                {
                    weld[i] = -1;
                    continue;
                }
                // Adding 0.0 turns -0.0 into 0.0 so both weld.
                var key = (pt.X + 0.0, pt.Y + 0.0, pt.Z + 0.0);
                if (!first.TryGetValue(key, out int w))
                    first.Add(key, w = i);
                weld[i] = w;
            }

            // Keep the triangles that stay proper after welding.
            var kept = new List<(int old, int a, int b, int c)>();
            var seen = new HashSet<(int, int, int)>();
            for (int i = 0; i < imts.Count; i++)
            {
                var mt = imts[i];
                if (mt == null || !ipts.IsValidIndex(mt.V1, mt.V2, mt.V3))
                    continue;
                int a = weld[mt.V1], b = weld[mt.V2], c = weld[mt.V3];
                var key = Tri.Ordered(a, b, c);
                if (key.IsInvalid() || (sort && !seen.Add(key)))
                    continue;
                kept.Add((i, a, b, c));
            }

            // Renumber the used points densely in their input order.
            var used = new bool[ipts.Count];
            foreach (var t in kept)
                used[t.a] = used[t.b] = used[t.c] = true;
            var renumber = new int[ipts.Count];
            opts = new List<Point3D>();
            for (int i = 0; i < ipts.Count; i++)
            {
                renumber[i] = used[i] ? opts.Count : -1;
                if (used[i])
                    opts.Add(ipts[i]);
            }
            v2v = weld.Select(w => w < 0 ? -1 : renumber[w]).ToArray();

            omts = new List<IndexTriangle>(kept.Count);
            f2f = new Dictionary<int, int>(kept.Count);
            foreach (var t in kept)
            {
                f2f.Add(t.old, omts.Count);
                omts.Add(new IndexTriangle(renumber[t.a], renumber[t.b], renumber[t.c]));
            }
            return omts.Count > 0;
        }

        public static bool CleanMesh(IList<Point3D> ipts, IList<IndexTriangle> imts,
            out List<Point3D> opts, out List<IndexTriangle> omts, out int[] v2v, bool sort = false)
        {
            return CleanMesh(ipts, imts, out opts, out omts, out v2v, out _, sort);
        }

        public static bool CleanMesh(this IList<Point3D> ipts, IList<IndexTriangle> imts,
            out List<Point3D> opts, out List<IndexTriangle> omts, bool sort = false)
        {
            return CleanMesh(ipts, imts, out opts, out omts, out _, out _, sort);
        }

        /// <summary>
        /// As above, writing the result over the given lists (which may be the inputs).
        /// </summary>
        public static bool CleanMesh(IEnumerable<Point3D> ipts, IList<IndexTriangle> imts,
            ref List<Point3D> opts, ref List<IndexTriangle> omts, bool sort = false)
        {
            int[] v2v = null;
            return CleanMesh(ipts, imts, ref opts, ref omts, ref v2v, sort);
        }

        public static bool CleanMesh(IEnumerable<Point3D> ipts, IList<IndexTriangle> imts,
            ref List<Point3D> opts, ref List<IndexTriangle> omts, ref int[] v2v, bool sort = false)
        {
            if (!CleanMesh(ipts?.ToList(), imts, out List<Point3D> cpts, out List<IndexTriangle> cmts, out int[] map, out _, sort))
                return false;
            opts = cpts;
            omts = cmts;
            v2v = map;
            return true;
        }

        /// <summary>
        /// The cleaned mesh, or null when nothing is left.
        /// </summary>
        public static Mesh CleanMesh(this IList<Point3D> pts, IList<IndexTriangle> mts, bool sort = false)
        {
            return CleanMesh(pts, mts, out List<Point3D> opts, out List<IndexTriangle> omts, out _, out _, sort)
                ? new Mesh(opts, omts)
                : null;
        }

        public static Mesh CleanMesh(Mesh m, bool sort = false)
        {
            if (m == null || !CleanMesh(m.Vertices, m.Triangles, out List<Point3D> opts, out List<IndexTriangle> omts, out _, out _, sort))
                return null;
            return new Mesh(opts, omts, m.MeshNature);
        }

        #endregion

        #region Entity conversions

        /// <summary>
        /// Regenerates the entity, swallowing failures of the tessellation; false when it failed.
        /// </summary>
        public static bool EntityRegen(this Entity e, double tol = 0)
        {
            if (e == null)
                return false;
            try
            {
                e.Regen(tol);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static Solid ConvertFromMesh(Mesh m)
        {
            return m?.ConvertToSolid();
        }

        /// <summary>
        /// All portions of the solid as one mesh; with weld, coincident portion vertices are
        /// merged.
        /// </summary>
        public static Mesh ConvertFromSolid(Solid s, bool weld = false)
        {
            if (s == null)
                return null;
            if (!SolidTrianglesAndPoints(s, out var mts, out var pts, out _, weld))
                return null;
            return new Mesh(pts, mts);
        }

        /// <summary>
        /// Gathers the portions of a solid into one triangle and point list. inds gives each
        /// portion vertex, counted across the portions in order, its index in pts; with G0
        /// coincident vertices share one point.
        /// </summary>
        public static bool SolidTrianglesAndPoints(Solid solid, out List<IndexTriangle> mts, out List<Point3D> pts, out List<int> inds, bool G0 = false)
        {
            mts = null;
            pts = null;
            inds = null;
            if (solid?.Portions == null)
                return false;
            if (!solid.Portions.Any(p => p?.Vertices != null && p.Triangles != null))
                EntityRegen(solid, 0);

            mts = new List<IndexTriangle>();
            pts = new List<Point3D>();
            inds = new List<int>();
            var first = new Dictionary<(double, double, double), int>();
            foreach (var portion in solid.Portions)
            {
                if (portion?.Vertices == null || portion.Triangles == null)
                    continue;
                var local = new int[portion.Vertices.Length];
                for (int i = 0; i < portion.Vertices.Length; i++)
                {
                    var pt = portion.Vertices[i];
                    var key = (pt.X + 0.0, pt.Y + 0.0, pt.Z + 0.0);
                    if (!G0 || !first.TryGetValue(key, out int id))
                    {
                        id = pts.Count;
                        pts.Add(pt);
                        if (G0)
                            first.Add(key, id);
                    }
                    local[i] = id;
                    inds.Add(id);
                }
                foreach (var t in portion.Triangles)
                {
                    if (t == null || !local.IsValidIndex(t.V1, t.V2, t.V3))
                        continue;
                    mts.Add(new IndexTriangle(local[t.V1], local[t.V2], local[t.V3]));
                }
            }
            return mts.Count > 0;
        }

        /// <summary>
        /// The meshes joined into one (their points appended, not welded); null when none.
        /// </summary>
        public static Mesh CombineMesh(this IEnumerable<Mesh> ms)
        {
            var valid = ms?.Where(m => m?.Vertices != null && m.Triangles != null).ToList();
            if (valid == null || valid.Count == 0)
                return null;
            var pts = new List<Point3D>();
            var mts = new List<IndexTriangle>();
            foreach (var m in valid)
            {
                int offset = pts.Count;
                pts.AddRange(m.Vertices);
                mts.AddRange(m.Triangles.Where(t => t != null).Select(t => new IndexTriangle(t.V1 + offset, t.V2 + offset, t.V3 + offset)));
            }
            return new Mesh(pts, mts);
        }

        /// <summary>
        /// A flat face filling the outline minus the holes, its triangles facing normal (the
        /// plane normal when null).
        /// </summary>
        public static Mesh TriangulatePlanar(Plane plane, IList<Point3D> outer, IList<IList<Point3D>> inners = null,
            Vector3D normal = null, Mesh.natureType? nature = null)
        {
            if (outer == null || outer.Count < 3)
                return null;
            var m = Mesh.CreatePlanar(outer, inners, nature ?? Mesh.natureType.Plain);
            var up = normal ?? plane?.AxisZ;
            if (m?.Triangles != null && up != null)
            {
                var n = Tri.GetNormal(m.Triangles, m.Vertices);
                if (n != null && Vector3D.Dot(n, up) < 0)
                    FlipNormal(m.Triangles);
            }
            return m;
        }

        /// <summary>
        /// Splits the quad a, b, c, d along a-c; both triangles are null when an index repeats
        /// or is negative.
        /// </summary>
        public static void Triangulate(int a, int b, int c, int d, out IndexTriangle t1, out IndexTriangle t2)
        {
            t1 = null;
            t2 = null;
            if (Tri.Ordered(a, b, c).IsInvalid() || Tri.Ordered(a, c, d).IsInvalid())
                return;
            t1 = new IndexTriangle(a, b, c);
            t2 = new IndexTriangle(a, c, d);
        }

        /// <summary>
        /// Numbers the distinct objects in their order.
        /// </summary>
        public static Oneto1<T, int> ObjectIdxMap<T>(IEnumerable<T> objs)
        {
            if (objs == null)
                return null;
            var map = new Oneto1<T, int>();
            int i = 0;
            foreach (var o in objs)
                if (map.Add(o, i))
                    i++;
            return map;
        }

        /// <summary>
        /// Convex hull of the points as a closed, outward-facing mesh; false (instead of an
        /// exception) for fewer than four points or points that are all on one plane.
        /// </summary>
        public static bool ConvexHullSafe(IEnumerable<Point3D> pts, out Mesh hull)
        {
            hull = null;
            try
            {
                var ps = pts?.Where(pt => pt != null && pt.IsValid()).Distinct().ToList();
                if (ps == null || ps.Count < 4)
                    return false;
                Utility.BoundingBox(ps, out Point3D min, out Point3D max);
                double eps = 1e-10 * Math.Max(1.0, min.DistanceTo(max));

                // Start from a tetrahedron of four points that are not on one plane.
                int i0 = 0;
                int i1 = Enumerable.Range(0, ps.Count).OrderByDescending(i => ps[i].DistanceTo(ps[i0])).First();
                int i2 = Enumerable.Range(0, ps.Count).OrderByDescending(i => new Vector3D(ps[i0], ps[i1], ps[i]).Length).First();
                var n012 = new Vector3D(ps[i0], ps[i1], ps[i2]);
                if (n012.Length <= eps)
                    return false;
                int i3 = Enumerable.Range(0, ps.Count).OrderByDescending(i => Math.Abs(Vector3D.Dot(n012, new Vector3D(ps[i0], ps[i])))).First();
                if (Math.Abs(Vector3D.Dot(n012, new Vector3D(ps[i0], ps[i3]))) / n012.Length <= eps)
                    return false;

                var faces = new List<(int a, int b, int c)>();
                void addFace(int a, int b, int c, Point3D inside)
                {
                    var n = new Vector3D(ps[a], ps[b], ps[c]);
                    faces.Add(Vector3D.Dot(n, new Vector3D(ps[a], inside)) > 0 ? (a, c, b) : (a, b, c));
                }
                var centre = (ps[i0] + ps[i1] + ps[i2] + ps[i3]) / 4;
                addFace(i0, i1, i2, centre);
                addFace(i0, i1, i3, centre);
                addFace(i0, i2, i3, centre);
                addFace(i1, i2, i3, centre);

                bool sees((int a, int b, int c) f, Point3D p)
                {
                    var n = new Vector3D(ps[f.a], ps[f.b], ps[f.c]);
                    return Vector3D.Dot(n, new Vector3D(ps[f.a], p)) > eps * n.Length;
                }

                for (int i = 0; i < ps.Count; i++)
                {
                    if (i == i0 || i == i1 || i == i2 || i == i3)
                        continue;
                    var visible = faces.Where(f => sees(f, ps[i])).ToList();
                    if (visible.Count == 0)
                        continue;
                    // The horizon is made of the visible faces' edges not shared with another
                    // visible face; each is joined to the new point keeping its direction.
                    var directed = new HashSet<(int, int)>();
                    foreach (var f in visible)
                    {
                        directed.Add((f.a, f.b));
                        directed.Add((f.b, f.c));
                        directed.Add((f.c, f.a));
                    }
                    faces.RemoveAll(f => visible.Contains(f));
                    foreach (var (a, b) in directed.Where(e => !directed.Contains((e.Item2, e.Item1))).ToList())
                        faces.Add((a, b, i));
                }

                var mts = faces.Select(f => new IndexTriangle(f.a, f.b, f.c)).ToList();
                if (!CleanMesh(ps, mts, out List<Point3D> opts, out List<IndexTriangle> omts, true))
                    return false;
                hull = new Mesh(opts, omts);
                return true;
            }
            catch (Exception)
            {
                hull = null;
                return false;
            }
        }

        #endregion

        #region Points on triangles

        public enum CoincidenceType
        {
            OUTSIDE,
            INSIDE,
            ON_EDGE,
            ON_VERTEX,
        }

        /// <summary>
        /// Whether the 2D point lies in the triangle, its boundary included.
        /// </summary>
        public static bool IsPointInsideTriangle(Point2D pt, IList<Point2D> tri, double tol = 0)
        {
            return IsPointInsideOrOnTriangle(pt, tri, out _, tol);
        }

        /// <summary>
        /// Classifies the 2D point against the triangle: on a vertex or on an edge within tol,
        /// strictly inside, or outside.
        /// </summary>
        public static bool IsPointInsideOrOnTriangle(Point2D pt, IList<Point2D> tri, out CoincidenceType coincide, double tol = 1e-6)
        {
            coincide = CoincidenceType.OUTSIDE;
            if (pt == null || tri == null || tri.Count < 3 || tri.Take(3).Any(p => p == null))
                return false;
            if (tri.Take(3).Any(p => p.DistanceTo(pt) <= tol))
            {
                coincide = CoincidenceType.ON_VERTEX;
                return true;
            }
            for (int i = 0; i < 3; i++)
            {
                if (Utility.IsPointOnSegment(pt, tri[i], tri[(i + 1) % 3], tol))
                {
                    coincide = CoincidenceType.ON_EDGE;
                    return true;
                }
            }
            if (Utility.PointInTriangle(pt.X, pt.Y, tri[0].X, tri[0].Y, tri[1].X, tri[1].Y, tri[2].X, tri[2].Y))
            {
                coincide = CoincidenceType.INSIDE;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Whether pt is within tol of a vertex of the triangles; vidx is that vertex.
        /// </summary>
        public static bool IsFaceVertex(Point3D pt, IList<Point3D> pts, IList<IndexTriangle> mts, out int vidx, double tol = 1e-6)
        {
            vidx = InvalidV;
            if (pt == null || pts == null || mts == null)
                return false;
            foreach (var mt in mts.Where(mt => mt != null && pts.IsValidIndex(mt.V1, mt.V2, mt.V3)))
            {
                foreach (var v in new[] { mt.V1, mt.V2, mt.V3 })
                {
                    if (pts[v].DistanceTo(pt) <= tol)
                    {
                        vidx = v;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Whether pt is within tol of an edge of the triangles (vertices excluded); edge is that
        /// edge and edge_pt the closest point on it.
        /// </summary>
        public static bool IsOnFaceEdge(Point3D pt, IList<Point3D> pts, IList<IndexTriangle> mts, out (int, int) edge, out Point3D edge_pt, double tol = 1e-6)
        {
            edge = InvalidV2;
            edge_pt = null;
            if (pt == null || pts == null || mts == null)
                return false;
            foreach (var mt in mts.Where(mt => mt != null && pts.IsValidIndex(mt.V1, mt.V2, mt.V3)))
            {
                foreach (var e in Edge.ToEdges(mt, true).Where(e => !e.IsInvalid()))
                {
                    var seg = new Segment3D(pts[e.Item1], pts[e.Item2]);
                    var proj = pt.ProjectTo(seg);
                    if (proj.DistanceTo(pt) <= tol && proj.DistanceTo(seg.P0) > tol && proj.DistanceTo(seg.P1) > tol
                        && seg.Project(pt) >= 0 && seg.Project(pt) <= 1)
                    {
                        edge = e;
                        edge_pt = proj;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Whether pt is within tol of the inside of a triangle; index is the triangle and proj
        /// the point projected onto it.
        /// </summary>
        public static bool IsOnFace(Point3D pt, IList<Point3D> pts, IList<IndexTriangle> mts, out int index, out Point3D proj, double tol = 1e-6)
        {
            index = InvalidV;
            proj = null;
            if (pt == null || pts == null || mts == null)
                return false;
            for (int i = 0; i < mts.Count; i++)
            {
                var mt = mts[i];
                if (mt == null || !pts.IsValidIndex(mt.V1, mt.V2, mt.V3))
                    continue;
                var n = Tri.GetNormal(mt, pts);
                if (n == null)
                    continue;
                var plane = new Plane(pts[mt.V1], pts[mt.V2], pts[mt.V3]);
                double d = Vector3D.Dot(n, new Vector3D(pts[mt.V1], pt));
                if (Math.Abs(d) > tol)
                    continue;
                var p2 = plane.Project(pt);
                var tri = new[] { plane.Project(pts[mt.V1]), plane.Project(pts[mt.V2]), plane.Project(pts[mt.V3]) };
                if (IsPointInsideOrOnTriangle(p2, tri, out _, tol))
                {
                    index = i;
                    proj = pt - n * d;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Mesh-array form: triIdx is a triangle having a vertex within tol of pt.
        /// </summary>
        public static bool IsFaceVertex(Point3D pt, Point3D[] pts, IndexTriangle[] mts, ref int triIdx, double tol = 1e-6)
        {
            if (!IsFaceVertex(pt, pts, mts, out int vidx, tol))
                return false;
            triIdx = Array.FindIndex(mts, mt => mt != null && (mt.V1 == vidx || mt.V2 == vidx || mt.V3 == vidx));
            return triIdx >= 0;
        }

        /// <summary>
        /// Mesh-array form: vertIdx is the lower end of the edge pt lies on, edgePt the point on
        /// the edge.
        /// </summary>
        public static bool IsOnFaceEdge(Point3D pt, Point3D[] pts, IndexTriangle[] mts, ref int vertIdx, ref Point3D edgePt, double tol = 1e-6)
        {
            if (!IsOnFaceEdge(pt, pts, mts, out (int, int) edge, out Point3D found, tol))
                return false;
            vertIdx = edge.Item1;
            edgePt = found;
            return true;
        }

        public static bool IsOnFace(Point3D pt, Point3D[] pts, IndexTriangle[] mts, ref int faceIndex, ref Point3D proj, double tol = 1e-6)
        {
            if (!IsOnFace(pt, pts, mts, out int index, out Point3D found, tol))
                return false;
            faceIndex = index;
            proj = found;
            return true;
        }

        /// <summary>
        /// Whether two triangles overlap: b lies within search_size of a's plane (given or made
        /// from a) and the two, seen on that plane, share some area beyond tol.
        /// </summary>
        public static bool AreOverlappingTriangles(IList<Point3D> a, IList<Point3D> b, double search_size,
            Plane a_plane = null, Plane b_plane = null, double tol = 1e-6)
        {
            if (a == null || b == null || a.Count < 3 || b.Count < 3 || a.Take(3).Concat(b.Take(3)).Any(p => p == null))
                return false;
            var pa = a_plane ?? Custom.VerifiedPlane(a[0], a[1], a[2]);
            var pb = b_plane ?? Custom.VerifiedPlane(b[0], b[1], b[2]);
            if (pa == null || pb == null)
                return false;
            if (b.Take(3).Any(p => Math.Abs(pa.DistanceTo(p)) > search_size))
                return false;
            var a2 = a.Take(3).Select(p => pa.Project(p)).ToArray();
            var b2 = b.Take(3).Select(p => pa.Project(p)).ToArray();
            // Overlap of the two 2D triangles: a vertex strictly inside the other, or crossing
            // edges.
            bool inside(Point2D p, Point2D[] t) => IsPointInsideOrOnTriangle(p, t, out var c, tol) && c == CoincidenceType.INSIDE;
            if (a2.Any(p => inside(p, b2)) || b2.Any(p => inside(p, a2)))
                return true;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    if (segmentsCross(a2[i], a2[(i + 1) % 3], b2[j], b2[(j + 1) % 3], tol))
                        return true;
            // Identical triangles have no vertex strictly inside nor crossing edges.
            return a2.All(p => b2.Any(q => p.DistanceTo(q) <= tol));
        }

        static bool segmentsCross(Point2D p, Point2D q, Point2D r, Point2D s, double tol)
        {
            double cross(Point2D o, Point2D x, Point2D y) => (x.X - o.X) * (y.Y - o.Y) - (x.Y - o.Y) * (y.X - o.X);
            double d1 = cross(r, s, p), d2 = cross(r, s, q), d3 = cross(p, q, r), d4 = cross(p, q, s);
            return ((d1 > tol && d2 < -tol) || (d1 < -tol && d2 > tol)) && ((d3 > tol && d4 < -tol) || (d3 < -tol && d4 > tol));
        }

        /// <summary>
        /// Whether the two vectors face against each other: their directions make an angle above
        /// 90 degrees by more than tol (in cosine).
        /// </summary>
        public static bool OppositeVector3Ds(Vector3D a, Vector3D b, double tol = 1e-6)
        {
            if (a == null || b == null || a.IsZero || b.IsZero)
                return false;
            var ua = new Vector3D(a);
            var ub = new Vector3D(b);
            ua.Normalize();
            ub.Normalize();
            return Vector3D.Dot(ua, ub) < -tol;
        }

        /// <summary>
        /// Inserts the points into the mesh: a point within snap_tol of a vertex snaps to it, one
        /// on an edge splits the triangles on that edge, one inside a triangle splits it in three.
        /// The candidate triangles of each point come from v2mtids; points without any are left
        /// out. epsilon is the smallest area a new triangle may have when degenerate triangles are
        /// removed.
        /// </summary>
        public static Mesh InsertVertices(IList<PointToCoincidentMTidx> v2mtids, IList<Point3D> pts, IList<IndexTriangle> mts,
            double epsilon = 1e-6, double snap_tol = 1e-3, bool remove_degenerate = true, bool remove_unused = true)
        {
            if (v2mtids == null || pts == null || mts == null)
                return null;
            var ps = pts.ToList();
            var ts = mts.Where(t => t != null).Select(t => new IndexTriangle(t.V1, t.V2, t.V3)).ToList();
            // Triangles replaced by a split are set to null, so indices stay stable; the parts of
            // a split triangle are remembered to relocate later points.
            var children = new Dictionary<int, List<int>>();
            IEnumerable<int> leaves(int id)
            {
                if (!children.TryGetValue(id, out var cs))
                    return new[] { id };
                return cs.SelectMany(leaves);
            }
            void split(int id, IEnumerable<IndexTriangle> parts)
            {
                var cs = new List<int>();
                foreach (var p in parts)
                {
                    cs.Add(ts.Count);
                    ts.Add(p);
                }
                ts[id] = null;
                children[id] = cs;
            }

            foreach (var v2mt in v2mtids.Where(v => v?.Data != null && v.Index != null && v.Index.Count > 0))
            {
                var pt = v2mt.Data;
                var candidates = v2mt.Index.Where(id => id >= 0 && id < mts.Count).SelectMany(leaves).Distinct().Where(id => ts[id] != null).ToList();
                if (candidates.Count == 0)
                    continue;
                var cts = candidates.Select(id => ts[id]).ToList();
                if (IsFaceVertex(pt, ps, cts, out _, snap_tol))
                    continue;
                if (IsOnFaceEdge(pt, ps, cts, out (int, int) edge, out Point3D on_edge, snap_tol))
                {
                    int nv = ps.Count;
                    ps.Add(on_edge);
                    foreach (var id in candidates.Where(id => Edge.ToEdges(ts[id], true).Contains(edge)).ToList())
                    {
                        var t = ts[id];
                        // Rotate so the split edge is V1-V2, keeping the winding.
                        var (a, b, c) = runs(t, edge.Item1, edge.Item2) || runs(t, edge.Item2, edge.Item1)
                            ? rotateTo(t, edge) : (t.V1, t.V2, t.V3);
                        split(id, new[] { new IndexTriangle(a, nv, c), new IndexTriangle(nv, b, c) });
                    }
                    continue;
                }
                if (IsOnFace(pt, ps, cts, out int local, out Point3D on_face, snap_tol))
                {
                    int id = candidates[local];
                    var t = ts[id];
                    int nv = ps.Count;
                    ps.Add(on_face);
                    split(id, new[] { new IndexTriangle(t.V1, t.V2, nv), new IndexTriangle(t.V2, t.V3, nv), new IndexTriangle(t.V3, t.V1, nv) });
                }
            }

            var omts = ts.Where(t => t != null).ToList();
            if (remove_degenerate)
                omts = omts.Where(t => !Tri.Ordered(t).IsInvalid() && Utility.TriangleArea(ps[t.V1], ps[t.V2], ps[t.V3]) > epsilon).ToList();
            if (remove_unused)
            {
                if (!Filter.FilterOutUnusedVertices(omts, ps, out var fmts, out var fpts, out _))
                    return null;
                return new Mesh(fpts, fmts);
            }
            return new Mesh(ps, omts);
        }

        /// <summary>
        /// The triangle's vertices rotated so that the given edge comes first as (V1, V2).
        /// </summary>
        static (int, int, int) rotateTo(IndexTriangle t, (int, int) edge)
        {
            var vs = new[] { t.V1, t.V2, t.V3 };
            for (int i = 0; i < 3; i++)
            {
                int a = vs[i], b = vs[(i + 1) % 3];
                if ((a == edge.Item1 && b == edge.Item2) || (a == edge.Item2 && b == edge.Item1))
                    return (a, b, vs[(i + 2) % 3]);
            }
            return (t.V1, t.V2, t.V3);
        }

        #endregion

        #region Extension forms

        public static List<Mesh> FindDisjoint(this Mesh m)
        {
            return Tri.FindDisjoint(m);
        }

        public static bool FindDisjoint(this IList<IndexTriangle> tris, out List<List<int>> triLists,
            IEnumerable<int> mtids = null, IEnumerable<(int, int)> blocked_edges = null, int adj_max = int.MaxValue)
        {
            return Tri.FindDisjoint(tris, out triLists, mtids, blocked_edges, adj_max);
        }

        public static KeyedHashset<int, int> VertToMTMap(this Mesh m)
        {
            return Vert.VertToMTMap(m?.Triangles, m?.Vertices?.Length ?? 0);
        }

        public static HashSet<(int, int)> UniqueEdges(this IList<IndexTriangle> mts)
        {
            return Edge.UniqueEdges(mts, 0);
        }

        /// <summary>
        /// Maps each vertex to the edges ending at it.
        /// </summary>
        public static KeyedHashset<int, (int, int)> VertToEdgeMap(this IEnumerable<(int, int)> edges)
        {
            if (edges == null)
                return null;
            var map = new KeyedHashset<int, (int, int)>();
            foreach (var e in edges.Where(e => !e.IsInvalid()))
            {
                map.Add(e.Item1, e);
                map.Add(e.Item2, e);
            }
            return map;
        }

        public static List<double> EdgeLength(this IEnumerable<(int, int)> edges, IList<Point3D> pts)
        {
            return Edge.EdgeLength(edges, pts);
        }

        public static bool GetContourEdges(this IList<IndexTriangle> mts, out HashSet<(int, int)> ces)
        {
            return Edge.GetContourEdges(mts, out ces);
        }

        public static List<(int, int)> ToEdges(this IndexTriangle mt, bool ordered = true)
        {
            return Edge.ToEdges(mt, ordered);
        }

        public static List<(int, int)> ToEdges(this IEnumerable<int> path, bool ordered = true)
        {
            return Edge.ToEdges(path, ordered);
        }

        public static (int, int, int) Ordered(this IndexTriangle mt)
        {
            return Tri.Ordered(mt);
        }

        public static List<Point3D> GetPoints(this IndexTriangle mt, IList<Point3D> pts)
        {
            return Vert.GetPoints(mt, pts, false);
        }

        public static Vector3D GetNormal(this IndexTriangle mt, IList<Point3D> pts)
        {
            return Tri.GetNormal(mt, pts);
        }

        public static Point3D GeometricalCentroid(this IndexTriangle mt, IList<Point3D> pts)
        {
            return Tri.GetCentre(mt, pts);
        }

        /// <summary>
        /// The triangle's outline V1, V2, V3 (and V1 again when closed).
        /// </summary>
        public static LinearPath ToLinearPath(this IndexTriangle mt, IList<Point3D> pts, bool closed = true)
        {
            var corners = Vert.GetPoints(mt, pts, true);
            if (corners == null)
                return null;
            if (closed)
                corners.Add((Point3D)corners[0].Clone());
            return new LinearPath(corners);
        }

        /// <summary>
        /// Parameters (lengths along the closed outline from V1) of the three corners, matching
        /// the parameters of ToLinearPath.
        /// </summary>
        public static List<double> Parameterize(this IndexTriangle mt, IList<Point3D> pts)
        {
            var corners = Vert.GetPoints(mt, pts, false);
            if (corners == null)
                return null;
            double ab = corners[0].DistanceTo(corners[1]);
            double bc = corners[1].DistanceTo(corners[2]);
            return new List<double> { 0.0, ab, ab + bc };
        }

        #endregion
    }
}

/*
 * Groups the domains of a tetrahedral mesh and extracts a boundary surface for each domain. The
 * static helpers turn a map from triangles to domains into the pairs of domains that touch. They
 * weight each pair by the area of the triangles the two domains share. They then either grow one
 * region per pivot domain breadth-first, or merge member clusters pair by pair from the largest
 * contact down. The nested Info class wraps a TetraMesh: UpdateDomains splits each domain into
 * connected pieces that share one UID set, and FindBoundaries builds a cleaned, normal-fixed skin
 * per domain into D2Bs and fills VVVToDom, which has the shape the static helpers take.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using IndexTriangle = devDept.Geometry.IndexTriangle;
using Point3D = devDept.Geometry.Point3D;
using BD = CM2Util.Boundary;

namespace CM2Util
{
    /// <summary>
    /// Holds static clustering helpers keyed by domain ID, and the nested Info that derives domain
    /// data from a tetrahedral mesh.
    /// </summary>
    public class Domain
    {
        // static utilities

        public static KeyedHashset<(int, int), (int, int, int)> Contact2Tri(KeyedHashset<(int, int, int), int> vvv2d)
        {
            // Inverts the triangle-to-domains map into a map from an ordered domain pair to its
            // triangles, keeping only triangles that lie between exactly two domains; returns null
            // for null input. For example, triangle (4,7,9) owned by domains {3,1} is filed under
            // the pair Edge.Ordered(3,1).
            if (vvv2d == null)
                return null;

            var dd2vvv = new KeyedHashset<(int, int), (int, int, int)>();

            foreach (var kv in vvv2d)
            {
                var (v1, v2, v3) = kv.Key;

                var ds = kv.Value;

                // Triangles owned by one domain (outer skin) or by three or more are not two-sided
                // contacts, so they are dropped.
                if (MeshUtility.IsInvalid((v1, v2, v3)) || ds == null || ds.Count != 2)
                    continue;

                // Ordering the pair makes (3,1) and (1,3) one key, so every triangle of the same
                // contact collects in one entry.
                var dd = MeshUtility.Edge.Ordered(ds.First(), ds.Last());

                if (MeshUtility.IsInvalid(dd))
                    continue;

                dd2vvv.Add(dd, (v1, v2, v3));
            }

            return dd2vvv;
        }

        /// <summary>
        /// Sums, per domain pair, the areas of its contact triangles taken from pts. Triangles with
        /// an out-of-range index or a negative area are skipped. A pair whose triangles are all
        /// skipped still gets an entry of 0.
        /// </summary>
        public static Dictionary<(int, int), double> Contact2Area(KeyedHashset<(int, int), (int, int, int)> dd2vvvs, IList<Point3D> pts, bool sorted = false)
        {
            if (dd2vvvs == null)
                return null;

            Dictionary<(int, int), double> dd2area = new Dictionary<(int, int), double>();

            foreach (var kv in dd2vvvs)
            {
                var dd = kv.Key;
                var vvvs = kv.Value;

                if (MeshUtility.IsInvalid(dd) || vvvs == null || vvvs.Count == 0)
                    continue;

                double area = 0;

                foreach (var (v1, v2, v3) in vvvs)
                {
                    if (!pts.IsValidIndex(v1, v2, v3))
                        continue;

                    double _area = Utility.TriangleArea(pts[v1], pts[v2], pts[v3]);

                    if (_area < 0)
                        continue;

                    area += _area;
                }

                dd2area.Add(dd, area);
            }

            // With sorted set, the dictionary is rebuilt by inserting pairs from largest to
            // smallest area; Cluster passes true and then walks the entries in enumeration order.
            if(sorted)
                dd2area = dd2area.OrderByDescending(kv => kv.Value).ToDictionary(kv => kv.Key, kv => kv.Value);

            return dd2area;
        }

        /// <summary>
        /// Grows one region per pivot over the domain adjacency graph, round-robin: each turn a
        /// pivot expands one domain from its own queue, and every neighbour not yet claimed joins
        /// that pivot. Returns null if pivots is null, total is below 1, the adjacency map is null,
        /// or any domain in it has no neighbours. Duplicate pivots make Dictionary.Add throw.
        /// </summary>
        public static KeyedHashset<int, int> ClusterByDomainPivots(IEnumerable<int> pivots, int total, KeyedHashset<(int, int, int), int> vvv2d)
        {
            if (pivots == null || total < 1)
                return null;

            var d2ds = MeshUtility.Dom.DomToDomMap(vvv2d);

            if (d2ds == null)
                return null;

            foreach (var ds in d2ds.Values)
            {
                if (ds == null || ds.Count < 1)
                    return null;
            }

            Dictionary<int, UniqueQueue<int>> pivot2qmember = new Dictionary<int, UniqueQueue<int>>();

            foreach (var pivot in pivots)
                pivot2qmember.Add(pivot, new UniqueQueue<int>(pivot));

            var pqueue = new Queue<int>(pivots);

            // visited is shared by all pivots, so a domain goes to the first pivot that reaches it
            // and is never enqueued twice.
            var visited = new HashSet<int>(pivots);

            // Stops once total domains are claimed or every pivot has run dry; pivots start in
            // visited, so total counts them too. Example: chain 0-1-2-3-4-5 with pivots 0 and 5
            // and total 6: pivot 0 claims 1, pivot 5 claims 4, pivot 0 claims 2, pivot 5 claims 3,
            // and visited reaches 6.
            while (visited.Count != total && pqueue.Count > 0)
            {
                var pivot = pqueue.Dequeue();

                // A pivot whose queue is empty is not put back, so it drops out of the rotation.
                if (!pivot2qmember.TryGetValue(pivot, out var member) || member == null || member.Count == 0)
                    continue;

                var current = member.Dequeue();

                if (!d2ds.TryGetValue(current, out var neighbour) || neighbour == null)
                    continue;

                foreach (var n in neighbour)
                {
                    if (visited == null || !visited.Contains(n))
                    {
                        member.Enqueue(n);

                        visited.Add(n);
                    }
                }

                // Sending the pivot to the back hands the turn to the next pivot, so the regions
                // grow at the same pace.
                pqueue.Enqueue(pivot);
            }

            var out_clusters = new KeyedHashset<int, int>();

            foreach (var kv in pivot2qmember)
            {
                var q = kv.Value;

                if (q == null)
                    continue;

                // Each pivot's cluster is read from its queue's Visited collection rather than
                // from what is still waiting in the queue.
                out_clusters.Add(kv.Key, q.Visited);
            }

            return out_clusters;
        }

        /// <summary>
        /// This method clusters domains based on how mucha area they share between one another.
        /// </summary>
        public static bool Cluster(
            HashSet<int> pivots,
            KeyedHashset<(int, int, int), int> vvv2ds,
            IList<Point3D> pts,
            out HashSet<Cluster> cs,
            HashSet<int> excluded = null, // will not be absorbed into others
            Misc.UpdateProgressCallBack pcb = null)
        {
            // Builds clusters of domains from their shared contact areas and returns them in cs.
            // When no two domains touch, each pivot becomes its own member. Otherwise each domain
            // seen in a contact pair gets one Member, and the clusters of the two members are
            // merged unless either domain is excluded. Returns false on null pts, a null
            // intermediate map, an abort through pcb, or an empty result.
            cs = null;

            Benchmark bm = new Benchmark();

            if (pts == null)
                return false;

            bm.Start("create dd2vvv");

            KeyedHashset<(int, int), (int, int, int)> dd2vvvs = Contact2Tri(vvv2ds);

            // Progress is reported at 10 and 20 for the two preparation steps; any abort returns
            // false with cs still null.
            if (dd2vvvs == null || Misc.Abort(pcb, 10))
                return false;

            bm.Start("create dd2area");

            Dictionary<(int, int), double> dd2areaA = Contact2Area(dd2vvvs, pts, true);

            if (dd2areaA == null || Misc.Abort(pcb, 20))
                return false;

            Dictionary<int, Member> mbs = new Dictionary<int, Member>();

            // With contacts present, only domains appearing in some pair become members, so a
            // pivot with no contact is not in cs.
            bool b_distinct = dd2areaA.Count > 0;

            if (!b_distinct)
            {
                foreach (var p in pivots)
                    mbs.Add(p, new Member(p, true));
            }
            else
            {
                int count = 0;

                foreach (var kv in dd2areaA)
                {
                    // Abort is checked once per pair, with progress truncated by integer division.
                    if (Misc.Abort(pcb, 100 * count++ / dd2areaA.Count, "Clustering"))
                        return false;

                    var (d1, d2) = kv.Key;

                    if (!mbs.TryGetValue(d1, out var m1))
                    {
                        m1 = new Member(d1, is_pivot(d1));

                        mbs.Add(d1, m1);
                    }

                    if (!mbs.TryGetValue(d2, out var m2))
                    {
                        m2 = new Member(d2, is_pivot(d2));

                        mbs.Add(d2, m2);
                    }

                    // Pairs arrive from largest shared area to smallest, so Merge sees the
                    // strongest contacts first. An excluded domain still gets a Member, but its
                    // cluster is never merged here.
                    if (!not_mergeable(d1) && !not_mergeable(d2))
                        CM2Util.Cluster.Merge(m1?.Cluster, m2?.Cluster);
                }
            }

            // Clusters are collected through their members; the HashSet keeps one entry when
            // several members share a Cluster instance.
            cs = new HashSet<Cluster>(mbs.Values.Select(m => m.Cluster));

            // if we are to exclude certain domains from cluster, add them to the their own set.

            bool not_mergeable(int did) => excluded != null && excluded.Contains(did);

            // Excluded domains are also flagged as pivots when their Member is created.
            bool is_pivot(int did) => pivots.Contains(did) || not_mergeable(did);

            if (cs != null && cs.Count > 0)
                return !Misc.Abort(pcb, 100);

            return false;
        }

        /// <summary>
        /// Returns false when any input is null. Otherwise it gathers the IDs of all members
        /// reachable from ms, maps each member to the clusters in cs that hold it, and puts a
        /// member found in more than one cluster into delinquents.
        /// </summary>
        private static bool validate_clusters(
            HashSet<int> pivots,
            KeyedHashset<(int, int, int), int> vvv2ds,
            Dictionary<int, Member> ms,
            HashSet<Cluster> cs)
        {
            if (pivots == null || ms == null || vvv2ds == null || cs == null)
                return false;

            // Counts the distinct domain IDs that appear anywhere in the triangle map.
            int ds_count = vvv2ds.Values.SelectMany(ds => ds).Distinct().Count();

            // all domains should be represented

            HashSet<int> all_uids = new HashSet<int>();

            foreach (var kv in ms)
            {
                var c = kv.Value?.Cluster;

                if (c == null)
                    continue;

                foreach (var m in c)
                {
                    if (m == null)
                        continue;

                    all_uids.Add(m.ID);
                }
            }

            // clusters should belong to one and only one cluster

            KeyedHashset<Member, Cluster> m2cs = new KeyedHashset<Member, Cluster>();

            foreach (var c in cs)
            {
                if (c == null)
                    continue;

                foreach (var m in c)
                {
                    if (m == null)
                        continue;

                    m2cs.Add(m, c);
                }
            }

            HashSet<Member> delinquents = new HashSet<Member>();

            foreach (var kv in m2cs)
            {
                if (kv.Key == null || kv.Value == null)
                    continue;

                if (kv.Value.Count == 1)
                    continue;

                delinquents.Add(kv.Key);
            }

            var c_ids = cs.Select(c => c.ID);

            var unres_pivot_ids = c_ids.Intersect(pivots);

            return true;
        }

        /// <summary>
        /// Wraps one TetraMesh and caches data derived from it. Instances come only from Create,
        /// which returns null for a null mesh.
        /// </summary>
        public class Info
        {
            public TetraMesh TetraMesher
            {
                get;
                private set;
            }
            public List<Point3D> Pts
            {
                get
                {
                    // The points are copied into a list on first read and kept, so later changes
                    // to TetraMesher.OPts are not seen. While OPts is null nothing is cached, and
                    // each read asks again.
                    if (_pts == null)
                        _pts = TetraMesher?.OPts?.ToList();

                    return _pts;
                }
            }
            private List<Point3D> _pts;
            public KeyedList<int, (int, int, int, int)> DomToTets
            {
                get
                {
                    if (_d2ts == null)
                        _d2ts = TetraMesher?.Dom2Tets;

                    return _d2ts;
                }
            }
            private KeyedList<int, (int, int, int, int)> _d2ts;
            public KeyedHashset<int, string> Dom2UIDs { get; protected set; }
            /// <summary>
            /// Dictionary of tetrahedron to their corresponding quality.
            /// </summary>
            public Dictionary<(int, int, int, int), double> Tet2Q
            {
                get
                {
                    if (_t2q == null)
                        _t2q = TetraMesher?.Tet2Q;

                    return _t2q;
                }
            }
            private Dictionary<(int, int, int, int), double> _t2q;
            /// <summary>
            /// Key: vertices in index of triangle (v1, v2, v3)
            /// Value: Domains to which the triangle belongs.
            /// </summary>
            public KeyedHashset<(int, int, int), int> VVVToDom
            {
                get;
                private set;
            }
            /// <summary>
            /// FindBoundaries adds to this map without clearing it, and Dictionary.Add throws on a
            /// domain key already present.
            /// </summary>
            public Dictionary<int, Boundary> D2Bs { get; } = new Dictionary<int, Boundary>();
            public KeyedHashset<(int, int, int), int> VVVToOVs
            {
                get;
                private set;
            }
            private Info(TetraMesh tm)
            {
                TetraMesher = tm;
            }

            public static Info Create(TetraMesh tm)
            {
                if (tm == null)
                    return null;

                return new Info(tm);
            }

            /// <summary>
            /// Takes an dom2uids mapping and  updates the Dom2UIDs, TetraMesher.TetID2CorrectedDom properties.
            /// </summary>
            /// <param name="tetid2uids"></param>
            /// <param name="pcb"></param>
            /// <returns></returns>
            public bool UpdateDomains(KeyedHashset<int, string> tetid2uids, Misc.UpdateProgressCallBack pcb = null)
            {
                // Splits every domain of the mesh into new domains. Its tetrahedra are grouped by
                // the UIDs tetid2uids gives them, and each group is split again into connected
                // pieces by MeshUtility.Tet.FindDisjoint. Each piece gets the next number from 0
                // upward, written per tetrahedron into TetraMesher.TetID2CorrectedDom and with its
                // UIDs into Dom2UIDs. Returns true only if at least one new domain was made.
                var dom2tetids = TetraMesher?.Dom2TetIDs;

                if (tetid2uids == null ||
                    dom2tetids == null ||
                    TetraMesher.Tets == null ||
                    Misc.Abort(pcb))
                    return false;

                (int, int, int, int)[] tets = TetraMesher.Tets.ToArray();

                // Both outputs are replaced before the loop, so a false return from FindDisjoint
                // leaves them holding only the pieces done so far.
                TetraMesher.TetID2CorrectedDom = new List<(int, int)>();

                this.Dom2UIDs = new KeyedHashset<int, string>();

                // Tetrahedra with no entry in tetid2uids are collected under this one-element set,
                // so they still form domains of their own.
                var badguy = new HashSet<string>(1) { "" };

                int new_dom = 0;

                List<List<int>> groupss = null;

                foreach (var kv in dom2tetids.Where(kv => kv.Value != null))
                {
                    // Example: domain 3 holds tets 10, 11 and 12; 10 and 11 carry {"a"} and 12 has
                    // no entry. If 10 and 11 do not touch, they become domains 0 and 1 with {"a"},
                    // and 12 becomes domain 2.
                    var updates = new MKHashSet<string, int>();

                    foreach (var d in kv.Value)
                    {
                        if (!tetid2uids.TryGetValue(d, out var uids))
                            updates.Add(badguy, d);
                        else
                            updates.Add(uids, d);
                    }

                    foreach (var kv1 in updates)
                    {
                        var vvv = kv1.Value.ToArray();

                        // groupss holds indices into vvv, and vvv.SubSet(groups) maps them back to
                        // tetrahedron IDs; groupss is passed by ref and reused for every UID
                        // group.
                        if (!MeshUtility.Tet.FindDisjoint(tets.SubSet(vvv), ref groupss, null))
                            return false;

                        foreach (var groups in groupss)
                        {
                            TetraMesher.TetID2CorrectedDom.AddRange(vvv.SubSet(groups).Select(tetid => (tetid, new_dom)));

                            // The counter advances once per connected piece, so new domain numbers
                            // are dense and unique across all original domains.
                            Dom2UIDs.Add(new_dom++, kv1.Key);
                        }
                    }
                }

                return new_dom > 0;
            }
            /// <summary>
            /// Takes previously calculated Dom2Tets property, finds all boundary triangles and creates a Boundary per domain
            /// </summary>
            /// <param name="pcb"></param>
            public bool FindBoundaries(Messenger msg = null, Misc.UpdateProgressCallBack pcb = null)
            {
                // For each domain, extracts its skin triangles, drops patches touching contour
                // edges, fixes normals, and packages the result as a Boundary in D2Bs; VVVToDom
                // and VVVToOVs are rebuilt from scratch. Returns false on missing input, an abort,
                // a failed cleanup or any flipped triangle, and true only if at least one boundary
                // was made.
                if (Pts == null || Pts.Count == 0 || DomToTets == null || DomToTets.Count == 0 || D2Bs == null)
                    return false;

                if (Misc.Abort(pcb, 0, "Fast clean-up on volume pieces..."))
                    return false;

                // Tri2Colr maps ordered triangles to the IDs that become the skin's colours below.
                var vvv2ods = TetraMesher.Tri2Colr;

                if (vvv2ods == null)
                    return false;

                VVVToDom = new KeyedHashset<(int, int, int), int>();
                VVVToOVs = new KeyedHashset<(int, int, int), int>();

                int count = 0;

                foreach (var kv in DomToTets)
                {
                    // Progress is the share of domains processed, truncated by integer division.
                    if (Misc.Abort(pcb, count++ * 100 / DomToTets.Count))
                        return false;

                    var did = kv.Key;

                    var tetids = kv.Value;

                    if (tetids == null || tetids.Count == 0)
                        continue;

                    var skin = MeshUtility.Tri.FindSkin(tetids, out var vvv2ds, true);

                    // Fewer than four triangles cannot enclose a volume (one tetrahedron already
                    // has four faces), so such domains are skipped.
                    if (skin == null || skin.Count < 4 || vvv2ds == null || vvv2ds.Count == 0)
                        continue;

                    if (!removeTrianglePatchAdjacentToNonManifoldEdges(skin, out skin))
                        return false;

                    VVVToOVs.Concat(vvv2ds);

                    CM2Util.Volume.FixNormals(skin, out skin, Pts, vvv2ds, out var centroid, true);

                    // One flipped triangle fails the whole call, leaving D2Bs with the domains
                    // finished so far.
                    if (MeshUtility.AnyFlip(skin, true))
                        return false;

                    KeyedList<int, IndexTriangle> ovid2tets = new KeyedList<int, IndexTriangle>(); // outer-volume tets

                    Dictionary<IndexTriangle, int> tet2oid = new Dictionary<IndexTriangle, int>();

                    KeyedHashset<int, int> tet2ovids = new KeyedHashset<int, int>();

                    for (int index = 0; index < skin.Count; index++)
                    {
                        var skinTet = skin[index];

                        // Ordering the vertices gives one key per triangle regardless of winding;
                        // that form is used for the Tri2Colr and vvv2ds lookups.
                        var vvv = MeshUtility.Tri.Ordered(skinTet.V1, skinTet.V2, skinTet.V3);

                        if (MeshUtility.IsInvalid(vvv))
                            continue;

                        VVVToDom.Add(vvv, did);

                        // Triangles without colour data are filed under -1, so every skin triangle
                        // has at least one entry in both colour maps.
                        if (!vvv2ods.TryGetValue(vvv, out var od_ids) || od_ids == null) // shouldn't end up with null one but anyway
                        {
                            ovid2tets.Add(-1, skinTet);

                            // tet2ovids is keyed by the triangle's position in skin, while
                            // ovid2tets is keyed by colour.
                            tet2ovids.Add(index, -1);
                        }
                        else
                        {
                            foreach (var ovid in od_ids)
                            {
                                ovid2tets.Add(ovid, skinTet);

                                tet2ovids.Add(index, ovid);
                            }
                        }

                        // handling inner boundaries (if any)

                        if (vvv2ds.TryGetValue(vvv, out var dids) && !tet2oid.ContainsKey(skinTet) && dids != null && dids.Count == 1)
                            tet2oid.Add(skinTet, dids.First());
                    }

                    // tetra packaging

                    if (!Filter.FilterOutUnusedVertices(skin, Pts, out skin, out var vs, out var map))
                        continue;

                    // Skins whose vertex filtering fails are skipped; the boundary mesh is built
                    // on the filtered vertices vs.
                    var boundary = BD.Create(kv.Key, ColouredMesh.Create(skin, vs, tet2ovids, double.NaN), ovid2tets, tet2oid);

                    // BD.Create may return null, and such a domain gets no entry.
                    if(boundary != null)
                        D2Bs.Add(kv.Key, boundary);
                }

                if (D2Bs == null)
                    return false;

                return D2Bs.Count > 0;
            }
            /// <summary>
            /// Removes non manifold edges
            /// </summary>
            /// <param name="imts">input skins</param>
            /// <param name="omts">output skins</param>
            /// <returns>clean skin meshes</returns>
            protected bool removeTrianglePatchAdjacentToNonManifoldEdges(List<IndexTriangle> imts, out List<IndexTriangle> omts)
            {
                // Finds the edges GetContourEdges reports, splits the triangles into disjoint
                // groups, and drops every whole group containing a triangle on such an edge.
                // Returns the input unchanged when there are none, and false when nothing is left
                // or a helper fails.
                omts = null;

                var edge2mt = MeshUtility.Edge.EdgeToMTMap(imts);

                if (!MeshUtility.Edge.GetContourEdges(edge2mt, out var cedgess))
                    return false;

                if (cedgess.Count == 0)
                {
                    omts = imts;

                    return true;
                }

                if (!MeshUtility.Tri.FindDisjoint(imts, out List<List<int>> groups, null, null, 2))
                    return false;

                Dictionary<int, int> mt2g = new Dictionary<int, int>();

                for (int i = 0; i < groups.Count; i++)
                {
                    var g = groups[i];

                    if (g == null)
                        continue;

                    foreach (var mt in g)
                    {
                        // A triangle listed in several groups keeps the index of the first group.
                        if (!mt2g.ContainsKey(mt))
                            mt2g.Add(mt, i);
                    }
                }

                var ms = new List<int>();

                foreach (var edge in cedgess)
                {
                    if (edge2mt.TryGetValue(edge, out var _ms))
                        ms.AddRange(_ms);
                }

                var ms1 = new List<int>();

                foreach (var m in ms.Distinct())
                {
                    if (mt2g.TryGetValue(m, out var ind) && groups.IsValidIndex(ind))
                    {
                        var group = groups[ind];

                        if (group != null)
                            ms1.AddRange(group);
                    }
                }

                // ms1 may list a triangle more than once; Except removes repeats while taking the
                // kept indices.
                omts = imts.SubSet(Enumerable.Range(0, imts.Count).Except(ms1));

                return omts.Count > 0;
            }

            /// <summary>
            /// Rebuilt on every read, keeping only boundaries that have a mesh.
            /// </summary>
            public Dictionary<int, ColouredMesh> D2ColouredMesh => D2Bs?.Where(kv => kv.Value?.Mesh != null).ToDictionary(kv => kv.Key, kv => kv.Value.Mesh);
            /// <summary>
            /// Key: Domain ID
            /// Value: Volume per domain
            /// </summary>
            public Dictionary<int, double> D2Vol
            {
                get
                {
                    // Computed from DomToTets and Pts on first read and cached; later changes to
                    // those are not reflected.
                    if (_d2vol == null)
                        _d2vol = MeshUtility.Dom.DomainToVolume(DomToTets, Pts, true);

                    return _d2vol;
                }
            }
            private Dictionary<int, double> _d2vol;

            public double Volume(HashSet<int> ds)
            {
                return Volume(this, ds);
            }

            /// <summary>
            /// Sums the cached volumes of the domains in ds, ignoring IDs absent from D2Vol;
            /// returns 0 for a null or empty set or when no volumes are available. Example: ds
            /// {1,2,9} with D2Vol {1: 2.0, 2: 3.5} gives 5.5.
            /// </summary>
            public static double Volume(Info di, HashSet<int> ds)
            {
                if (ds == null || ds.Count == 0)
                    return 0;

                var d2d = di?.D2Vol;

                if (d2d == null || d2d.Count == 0)
                    return 0;

                double vol = 0;

                foreach (var d in ds)
                {
                    if (!d2d.TryGetValue(d, out var v))
                        continue;

                    vol += v;
                }

                return vol;
            }
        }

        public class X
        {

        }
    }
}

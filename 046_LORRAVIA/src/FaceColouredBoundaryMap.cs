using System;
using System.Collections.Generic;
using System.Linq;
using CM2Util;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using T = System.ValueTuple<int, int, int>;
using UID = System.ValueTuple<string, int>;

namespace LORRAVIA
{
    /// <summary>
    /// Coloured boundary map in which each colour is a face of an entity; triangles that belong to no face get one virtual colour per entity.
    /// </summary>
    public class FaceColouredBoundaryMap : ColouredBoundaryMap
    {
        #region KeyValuePairs

        /// <summary>
        /// Caches built lazily by the properties below; once set they are never rebuilt, so later
        /// changes to the nodes are not seen.
        /// </summary>
        protected Dictionary<int, UID> _colr2fid;
        protected Dictionary<int, IGraphGeometryNode> _colr2ign;
        protected Dictionary<UID, int> _fid2colr;
        protected Dictionary<string, SubEntityList> _uid2sub;

        /// <summary>
        /// Key is the UID of an entity; value is a 2-tuple with colour ID, and an array of triangle IDs whose triangles belong to no face.
        /// </summary>
        protected Dictionary<string, Tuple<int, int[]>> _uid_to_virtual_colour_and_mtids = new Dictionary<string, Tuple<int, int[]>>();

        #endregion

        #region Constructors

        /// <param name="esn_igns">Existence nodes in priority order.</param>
        /// <param name="priority">UIDs of existence nodes in priority order.</param>
        protected FaceColouredBoundaryMap(IEnumerable<IGraphGeometryNode> esn_igns, IEnumerable<string> priority = null) :
                base(esn_igns, priority)
        {}
        /// <param name="esn_igns">Existence nodes in priority order, which can include inactive nodes.</param>
        /// <param name="spl_igns">Splitters.</param>
        /// <param name="priority">UIDs of existence nodes in priority order.</param>
        protected FaceColouredBoundaryMap(IEnumerable<IGraphGeometryNode> esn_igns, IEnumerable<IGraphGeometryNode> spl_igns, IEnumerable<string> priority = null) :
                base(esn_igns, spl_igns, priority)
        {}
        /// <param name="esn_igns">Existence nodes in priority order.</param>
        /// <param name="priority">UIDs of existence nodes in priority order.</param>
        public static FaceColouredBoundaryMap Create(IEnumerable<IGraphGeometryNode> esn_igns, IEnumerable<string> priority = null)
        {
            // Returns null rather than an empty map when there are no existence nodes.
            return esn_igns == null || !esn_igns.Any() ? null : new FaceColouredBoundaryMap(esn_igns, priority);
        }
        /// <param name="esn_igns">Existence nodes in priority order.</param>
        /// <param name="spl_igns">Splitters.</param>
        /// <param name="priority">UIDs of existence nodes in priority order.</param>
        public static FaceColouredBoundaryMap Create(IEnumerable<IGraphGeometryNode> esn_igns, IEnumerable<IGraphGeometryNode> spl_igns, IEnumerable<string> priority = null)
        {
            // Both existence nodes and splitters must be non-empty, otherwise null is returned.
            return esn_igns == null || !esn_igns.Any() || spl_igns == null || !spl_igns.Any() ? null : new FaceColouredBoundaryMap(esn_igns, spl_igns, priority);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Concatenated colouring in the union colour system for the entire map.
        /// Creates pseudo-mesh by concetenating meshes for re-meshing coloured internal boundary map.
        /// </summary>
        /// <param name="cmts">List of concatenated triangles: v1, v2, v3.</param>
        /// <param name="cpts">List of concatenated points.</param>
        /// <param name="idx2colr">Maps concatenated mesh triangle ID to colour ID.</param>
        /// <returns>True if non-empty concatenation(s).</returns>
        public override bool Concat(out List<IndexTriangle> cmts, out List<Point3D> cpts, out KeyedHashset<int, int> idx2colr)
        {
            cmts = null;
            cpts = null;
            idx2colr = null;
            // Reading FID2Colr builds Colr2FID first, which also fills the virtual colour table
            // used further down.
            if (FID2Colr == null || UID2Sub == null) return false;
            cmts = new List<IndexTriangle>();
            cpts = new List<Point3D>();
            idx2colr = new KeyedHashset<int, int>();
            foreach (KeyValuePair<string, SubEntityList> kv in UID2Sub)
            {
                SubEntityList sub = kv.Value;
                // Each entity's vertex indices are shifted by the number of points already added.
                // For example, if the first entity has 100 points, the second entity's vertex 0
                // becomes 100.
                int pt_offset = cpts.Count;
                // Regular faces.            
                foreach (IGrouping<int, int> gg in sub.MTtoFace.Reverse)
                {   //    face    mtids
                    // Faces whose colour is missing from FID2Colr are skipped, so their triangles
                    // are left out of the concatenation.
                    List<IndexTriangle> mts = sub.Mesh.Ts.SubSet(gg);
                    if (mts == null) continue;
                    UID uid = new UID(kv.Key, gg.Key);
                    if (FID2Colr.TryGetValue(uid, out int colr))
                    {
                        // The colour keys are positions in cmts, so the offset must be read before
                        // AddRange.
                        int offset = cmts.Count;
                        cmts.AddRange(mts.Select(mt => new IndexTriangle(mt.V1 + pt_offset, mt.V2 + pt_offset, mt.V3 + pt_offset)));
                        for (int i = 0; i < mts.Count; i++) idx2colr.Add(i + offset, colr);
                    }
                }
                // Virtual faces.
                if (_uid_to_virtual_colour_and_mtids.TryGetValue(kv.Key, out Tuple<int, int[]> vtup))
                {
                    if (vtup?.Item2 != null)
                    {
                        int offset = cmts.Count;
                        List<IndexTriangle> vmts = sub.Mesh.Ts.SubSet(vtup.Item2);
                        if (vmts != null && vmts.Count > 0)
                        {
                            cmts.AddRange(vmts.Select(mt => new IndexTriangle(mt.V1 + pt_offset, mt.V2 + pt_offset, mt.V3 + pt_offset)));
                            for (int i = 0; i < vmts.Count; i++) idx2colr.Add(i + offset, vtup.Item1);
                        }
                    }
                }
                // Add Points.
                cpts.AddRange(sub.Mesh.Vs.Select(pt => new Point3D(pt.X, pt.Y, pt.Z)));
            }
            // This succeeds only if every concatenated triangle got a colour.
            return cmts.Count > 0 && cpts.Count > 0 && idx2colr.Keys.Count == cmts.Count;
        }        

        //Pathological mts are removed from idx2colr.
        public bool CleanConcat(out List<IndexTriangle> cmts, out List<Point3D> cpts, out KeyedHashset<int, int> idx2colr, out KeyedHashset<UID, T> fid2tri)
        {
            fid2tri = null;
            return CleanConcat(out cmts, out cpts, out idx2colr) && FID2Tri(cmts, idx2colr, out fid2tri);
        }

        /// <summary>
        /// Groups ordered, valid triangles by face UID. Triangles whose index is out of range or
        /// that have no colour are skipped.
        /// </summary>
        public bool FID2Tri(IList<IndexTriangle> mts, KeyedHashset<int, int> idx2colr, out KeyedHashset<UID, T> fid2tri)
        {
            fid2tri = null;
            if (mts == null || idx2colr == null || Colr2FID == null) return false;
            fid2tri = new KeyedHashset<UID, T>();
            foreach (KeyValuePair<int, HashSet<int>> kv in idx2colr)
            {
                if (!mts.IsValidIndex(kv.Key)) continue;
                HashSet<int> colrs = kv.Value;
                if (colrs == null || colrs.Count == 0) continue;
                IndexTriangle mt = mts[kv.Key];
                // Vertex order is normalised, so the same triangle seen with different windings is
                // stored once.
                T tri = MeshUtility.Tri.Ordered(mt.V1, mt.V2, mt.V3);
                if (MeshUtility.IsInvalid(tri)) continue;
                foreach (int colr in colrs)
                {
                    // Colours with no face entry, or an invalid UID, are dropped.
                    if (Colr2FID.TryGetValue(colr, out UID fid) && !MeshUtility.IsInvalid(fid)) fid2tri.Add(fid, tri);
                }
            }
            return fid2tri != null && fid2tri.Count > 0;
        }

        /// <summary>
        /// Given a triangle mesh with colouring, it creates a "fid->fids" dictionary using idx2colr; this represents the
        /// fids that each fid is adjacent to.
        /// </summary>
        /// <param name="mts">Mesh triangles.</param>
        /// <param name="idx2colr">Maps mesh triangle index to colour; typically produced from Concatenate(...).</param>
        /// <param name="included_keys">UIDs that can be considered as independent variables; none means "any".</param>
        /// <param name="included_values">UIDs that can be considered as dependent variables; none means "any".</param>
        /// <param name="include_self">True if the dependent variables include the independent variable.</param>
        /// <returns>True if non empty map.</returns>
        public bool FID2FIDs(IList<IndexTriangle> mts, KeyedHashset<int, int> idx2colr, out KeyedHashset<UID, UID> fid2fids, bool include_self = false, HashSet<UID> included_keys = null, HashSet<UID> included_values = null)
        {
            // Faces are adjacent when one triangle carries colours of both, which happens after
            // merging or remeshing keeps several colours on a shared triangle.
            fid2fids = null;
            if (mts == null || idx2colr == null || Colr2FID == null) return false;
            fid2fids = new KeyedHashset<UID, UID>();
            foreach (KeyValuePair<int, HashSet<int>> kv in idx2colr)
            {
                if (!mts.IsValidIndex(kv.Key)) continue;
                HashSet<int> colrs = kv.Value;
                if (colrs == null || colrs.Count == 0) continue;
                IndexTriangle mt = mts[kv.Key];
                if (MeshUtility.IsInvalid(MeshUtility.Tri.Ordered(mt.V1, mt.V2, mt.V3))) continue;
                HashSet<UID> tri_fids = new HashSet<UID>();
                foreach (int colr in colrs)
                {
                    if (Colr2FID.TryGetValue(colr, out UID fid) && !MeshUtility.IsInvalid(fid)) tri_fids.Add(fid);
                }
                foreach (UID indep in tri_fids)
                {
                    if (included_keys != null && !included_keys.Contains(indep)) continue;
                    foreach (UID dep in tri_fids)
                    {
                        if (included_values != null && !included_values.Contains(dep)) continue;
                        // The pairs are symmetric whenever the key and value filters allow both
                        // directions.
                        if (include_self || !indep.Equals(dep)) fid2fids.Add(indep, dep);
                    }
                }
            }
            return fid2fids != null && fid2fids.Count > 0;
        }

        /// <summary>
        /// Reduces face UIDs to their entity UID and merges the triangle sets of all faces in each
        /// entity.
        /// </summary>
        public static bool UID2Tri(IEnumerable<KeyValuePair<UID, HashSet<T>>> fid2tri, out KeyedHashset<string, T> uid2tri)
        {
            uid2tri = null;
            if (fid2tri == null) return false;
            uid2tri = new KeyedHashset<string, T>();
            foreach (KeyValuePair<UID, HashSet<T>> kv in fid2tri.Where(kv => !string.IsNullOrEmpty(kv.Key.Item1) && kv.Value != null))
            {
                uid2tri.Add(kv.Key.Item1, kv.Value);
            }
            // This is always true once fid2tri is non-null, even if nothing was added.
            return uid2tri != null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Maps colour ID to entity UID, and entity sub-mesh triangle ID.
        /// </summary>
        public IReadOnlyDictionary<int, UID> Colr2FID
        {
            // Colours are handed out in node priority order: each face of a node in turn, then at
            // most one virtual colour for that node. For example, a node with 3 faces and leftover
            // triangles takes colours 0, 1, 2 and 3, with 3 as its virtual colour.
            get
            {
                if (_colr2fid != null) return _colr2fid;
                IReadOnlyList<IGraphGeometryNode> ordered = OrderedIGNs;
                if (ordered == null) return null;
                _colr2fid = new Dictionary<int, UID>();
                int colr = 0;
                foreach (IGraphGeometryNode ign in ordered)
                {
                    //If there are regular faces, add them first.
                    MtoN<int, int> mton = ign?.Sub?.MTtoFace;
                    // A node without MTtoFace gets no colours at all, not even a virtual one.
                    if (mton != null)
                    {
                        List<int> mtids = new List<int>();
                        foreach (IGrouping<int, int> gg in mton.Reverse)
                        {
                            mtids.AddRange(gg);
                            _colr2fid.Add(colr++, new UID(ign.UID, gg.Key));
                        }
                        //Then check for virtual faces below.
                        IEnumerable<int> virtual_mtids = Enumerable.Range(0, ign.Sub.Mesh.Ts.Count).Except(mtids); //Enumerable.Except dedups as well.
                        if (virtual_mtids.Any())
                        {
                            // A virtual colour uses face ID -1.
                            _colr2fid.Add(colr++, new UID(ign.UID, -1));
                            // Add throws if two ordered nodes share a UID that has leftover
                            // triangles.
                            _uid_to_virtual_colour_and_mtids.Add(ign.UID, new Tuple<int, int[]>(colr - 1, virtual_mtids.ToArray()));
                        }
                    }
                }
                return _colr2fid;
            }
        }

        /// <summary>
        /// Maps colour ID to the graph node of the entity that owns the colour.
        /// </summary>
        public override IReadOnlyDictionary<int, IGraphGeometryNode> Colr2IGN
        {
            get
            {
                if (_colr2ign != null) return _colr2ign;
                // Colours whose UID has no node in UID2IGN are left out.
                if (Colr2FID == null || UID2IGN == null) return null;
                _colr2ign = new Dictionary<int, IGraphGeometryNode>();
                foreach (KeyValuePair<int, UID> kv in Colr2FID)
                {
                    if (kv.Value.Item1 != null && UID2IGN.TryGetValue(kv.Value.Item1, out IGraphGeometryNode ign))
                    {
                        _colr2ign.Add(kv.Key, ign);
                    }
                }
                return _colr2ign;
            }
        }

        /// <summary>
        /// Entities are unique in FID2Colr.
        /// </summary>
        public IReadOnlyDictionary<UID, int> FID2Colr
        {
            get
            {
                if (_fid2colr != null) return _fid2colr;
                if (Colr2FID == null) return null;
                _fid2colr = new Dictionary<UID, int>();
                // Only the first, lowest colour is kept for each UID.
                foreach (KeyValuePair<int, UID> kv in Colr2FID.Where(kv => kv.Value.Item1 != null))
                {
                    if (!_fid2colr.ContainsKey(kv.Value)) _fid2colr.Add(kv.Value, kv.Key);
                }
                return _fid2colr;
            }
        }

        /// <summary>
        /// Returns an object that allows an entity's colouring (in this map) to be examined.
        /// </summary>
        /// <param name="gn">Graph node of object to be coloured.</param>
        /// <param name="cm">Object with access to an entity's colouring in this map.</param>
        /// <returns>True if non-null.</returns>
        public bool GetColouredMesh(GeometryNode gn, out ColouredMesh cm)
        {
            cm = null;
            SubEntityList sub = gn?.Sub;
            if (sub?.Mesh?.Ts == null || sub.Mesh.Vs == null) return false;
            // The colouring check must pass before a ColouredMesh is created.
            if (!GetIdx2Colr(gn, out KeyedHashset<int, int> idx2colr)) return false;
            cm = ColouredMesh.Create(sub.Mesh.Ts, sub.Mesh.Vs, idx2colr, gn.Volume);
            return cm != null;
        }

        /// <summary>
        /// Get a dictionary mapping a triangle ID in a subentity's mesh to a colour ID.
        /// </summary>
        /// <param name="ign">Graph node.</param>
        /// <param name="idx2colr">If true, the colouring has at least one colour and it is a one-to-many map that is onto and one-to-one.</param>
        /// <returns>Trues if idx2colr is non-empty and passes test.</returns>
        public bool GetIdx2Colr(IGraphGeometryNode ign, out KeyedHashset<int, int> idx2colr)
        {
            idx2colr = null;
            IReadOnlyDictionary<UID, int> fid2colr = FID2Colr;
            if (fid2colr == null) return false;
            SubEntityList sub = ign?.Sub;
            if (sub?.Mesh?.Ts == null) return false;
            MtoN<int, int> mton = sub.MTtoFace;
            // A null UID would make the face keys meaningless, so it fails here.
            if (mton == null || ign.UID == null) return false;
            idx2colr = new KeyedHashset<int, int>();
            List<int> mtids = new List<int>();
            foreach (IGrouping<int, int> gg in mton.Reverse)
            {
                if (gg == null || !gg.Any()) continue;
                if (fid2colr.TryGetValue(new UID(ign.UID, gg.Key), out int colr))
                {
                    foreach (int mtid in gg) idx2colr.Add(mtid, colr);
                    mtids.AddRange(gg);
                }            
            }
            //Any unasssigned?
            IEnumerable<int> virtual_mtids = Enumerable.Range(0, sub.Mesh.Ts.Count).Except(mtids); //Enumerable.Except dedups as well.
            if (virtual_mtids.Any())
            {
                // Leftover triangles get the entity's virtual colour from Colr2FID, or -1 if it has none.
                int vcolr = fid2colr.TryGetValue(new UID(ign.UID, -1), out int vc) ? vc : -1;
                foreach (int mtid in virtual_mtids) idx2colr.Add(mtid, vcolr);
            }
            // This is false if a triangle index in MTtoFace is out of range, because the key count
            // then differs from the triangle count.
            return idx2colr.Keys.Count == sub.Mesh.Ts.Count;
        }

        public IReadOnlyDictionary<string, SubEntityList> UID2Sub
        {
            get
            {
                if (_uid2sub != null) return _uid2sub;
                if (IGNs == null) return null;
                _uid2sub = new Dictionary<string, SubEntityList>();
                foreach (IGraphGeometryNode ign in IGNs)
                {
                    SubEntityList sub = ign?.Sub;
                    if (sub?.Mesh?.Ts == null || sub.Mesh.Vs == null || sub.MTtoFace == null) continue;
                    // Only the first node with a given UID is kept.
                    if (!_uid2sub.ContainsKey(ign.UID)) _uid2sub.Add(ign.UID, ign.Sub);
                }
                return _uid2sub;
            }
        }

        /// <summary>
        /// If true, ign2igns has at least one enty with at least one neighbour IGN in each colour connection
        /// </summary>
        /// <param name="adjacency">Connectivity sensitivity.</param>
        public override bool Connected(Boundary.Adjacency adjacency, out KeyedHashset<IGraphGeometryNode, IGraphGeometryNode> ign2igns)
        {
            ign2igns = null;
            // The base gives colour-to-colour connections; they are lifted here to node-to-node
            // pairs.
            if (!Connected(adjacency, out KeyedHashset<int, int> a)) return false;
            ign2igns = new KeyedHashset<IGraphGeometryNode, IGraphGeometryNode>();
            foreach (KeyValuePair<int, HashSet<int>> kv in a.Where(kv => kv.Value != null && kv.Value.Count > 0))
            {
                List<IGraphGeometryNode> igns = new List<IGraphGeometryNode>();
                if (Colr2IGN.TryGetValue(kv.Key, out IGraphGeometryNode x) && x != null)
                {
                    igns.Add(x);
                    foreach (int colr in kv.Value)
                    {
                        if (Colr2IGN.TryGetValue(colr, out IGraphGeometryNode y) && y != null)
                        {
                            igns.Add(y);
                        }
                    }
                    foreach (IGraphGeometryNode i in igns)
                    {
                        foreach (IGraphGeometryNode j in igns)
                        {
                            // All nodes in one connection group are linked to each other both
                            // ways. Self pairs are skipped, but repeated nodes are still linked.
                            if (i != j) ign2igns.Add(i, j);
                        }
                    }
                }
            }
            return ign2igns != null && ign2igns.Count > 0;
        }
        #endregion

    }
}

/*
 * Abstract base that collects graph geometry nodes by UID and derives lazily cached views of them
 * for boundary work. The constructors register extruded-shape and support-path nodes in _uid2ign
 * through get_uids, keeping the first node seen for each UID. On first access, the properties
 * build node lists, node-to-mesh maps, closed volumes and inside-volume checks from that
 * dictionary. Subclasses supply Concat, which joins the meshes into one indexed triangle set with
 * a colour per triangle. CleanConcat repairs and reorders that output, and the colour overload of
 * Connected uses it to find which colours touch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CM2Util;
using static CM2Util.Boolean;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using GEO = devDept.Geometry;
using IGLUtil;

namespace LORRAVIA
{
    public abstract class BoundaryMap
    {
        /// <summary>
        /// Caches for the properties below. Each is filled on the first access that succeeds and is
        /// never reset, so nodes added to _uid2ign later do not appear in them.
        /// </summary>
        protected List<IGraphGeometryNode> _esns = null;
        protected List<IGraphGeometryNode> _spls = null;
        protected List<IGraphGeometryNode> _igns = null;
        protected Dictionary<IGraphGeometryNode, Mesh> _ign2mesh = null;
        protected List<Mesh> _meshes = null;
        protected HashSet<IGraphGeometryNode> _volume_igns = null;
        protected KeyedList<IGraphGeometryNode, IsInsideVolumeCheck> _volumeIGN2FWNs = null;

        #region Public Properties
        /// Extround Shape Node Unique ID set
        public HashSet<string> ESNUID { get; protected set; }
        /// Support Path Line Unique ID set
        public HashSet<string> SplUID { get; protected set; }
        /// Unique ID to IGN (IGraphNode)
        public IReadOnlyDictionary<string, IGraphGeometryNode> UID2IGN => _uid2ign;

        /// ESN = Extruded Shape Node // Rock Core
        public List<IGraphGeometryNode> ESNs
        {
            get
            {
                // Returns null, without caching, while ESNUID or the dictionary is missing. UIDs
                // with no node, or with a null node, are dropped.
                if (_esns != null)
                    return _esns;

                if (ESNUID == null || UID2IGN == null)
                    return null;

                _esns = new List<IGraphGeometryNode>();

                foreach (string uid in ESNUID)
                {
                    IGraphGeometryNode ign;
                    if (UID2IGN.TryGetValue(uid, out ign))
                    {
                        if (ign != null)
                            _esns.Add(ign);
                    }
                }

                return _esns;
            }
        }
        /// SPL = Support Path Line
        public List<IGraphGeometryNode> Spls
        {
            get
            {
                // Follows the same pattern over SplUID. SplUID is set only by the constructor
                // taking spl_igns, so with the other constructor this returns null.
                if (_spls != null)
                    return _spls;

                if (SplUID == null || UID2IGN == null)
                    return null;

                _spls = new List<IGraphGeometryNode>();

                foreach (string uid in SplUID)
                {
                    IGraphGeometryNode ign;
                    if (UID2IGN.TryGetValue(uid, out ign))
                    {
                        if (ign != null)
                            _spls.Add(ign);
                    }
                }

                return _spls;
            }
        }
        /// IGN = IGraphNode
        public IReadOnlyList<IGraphGeometryNode> IGNs
        {
            get
            {
                if (_igns != null)
                    return _igns;

                if (UID2IGN == null)
                    return null;

                // Snapshot of every registered node, ESN and SPL alike, in dictionary order.
                _igns = UID2IGN.Values.ToList();

                return _igns;
            }
        }
        /// Ordered IGN @ Priority + WO
        public IReadOnlyList<IGraphGeometryNode> OrderedIGNs
        {
            get
            {
                // Not cached: this is rebuilt on each access. If no Priority UID is registered, it
                // falls back to IGNs.
                if (Priority == null || UID2IGN == null)
                    return IGNs;

                var igns = new List<IGraphGeometryNode>();
                foreach (string uid in Priority)
                {
                    IGraphGeometryNode ign;
                    if (UID2IGN.TryGetValue(uid, out ign))
                        igns.Add(ign);
                }

                if (!igns.Any())
                    return IGNs;

                // Priority nodes come first in the set's enumeration order, followed by every
                // other node in dictionary order.
                igns.AddRange(UID2IGN.Where(kv => !Priority.Contains(kv.Key)).Select(kv => kv.Value));

                return igns;
            }
        }
        /// Unique ID Set with Priority/\High //(TopDown)
        public HashSet<string> Priority { get; protected set; }
        /// Using to [create] GraphGeometryNode triangles, [create] PartialOR constraint surfaces
        public IReadOnlyDictionary<IGraphGeometryNode, Mesh> IGN2Mesh
        {
            get
            {
                if (_ign2mesh != null)
                    return _ign2mesh;

                if (IGNs == null)
                    return null;

                _ign2mesh = new Dictionary<IGraphGeometryNode, Mesh>();
                foreach (IGraphGeometryNode ign in IGNs)
                {
                    if (!_ign2mesh.ContainsKey(ign))
                    {
                        // Nodes lacking a Sub, Mesh or Input are left out, so the map can hold
                        // fewer entries than IGNs.
                        Mesh mesh = ign?.Sub?.Mesh?.Input;

                        if (mesh != null)
                        {
                            _ign2mesh.Add(ign, mesh);
                        }
                    }
                }

                return _ign2mesh;
            }
        }
        /// Using to [create] GraphGeometryNode triangles, [create] PartialOR constraint surfaces
        public IReadOnlyList<Mesh> Meshes
        {
            get
            {
                if (_meshes != null)
                    return _meshes;

                if (IGN2Mesh == null)
                    return null;

                // Follows IGN2Mesh enumeration; a mesh object shared by two nodes appears twice.
                _meshes = IGN2Mesh.Values.ToList();
                return _meshes;
            }
        }
        /// Closed Surface IGN.
        /// will use in QC and finding the FWN.
        public HashSet<IGraphGeometryNode> VolumeIGNs
        {
            get
            {
                if (_volume_igns != null)
                    return _volume_igns;

                if (IGN2Mesh == null)
                    return null;

                _volume_igns = new HashSet<IGraphGeometryNode>();

                foreach (var kv in IGN2Mesh.Where(kv => kv.Key != null && kv.Value != null))
                {
                    // A node counts as a volume only when MeshUtility.IsClosed accepts its
                    // triangles; open surfaces are excluded.
                    if (MeshUtility.IsClosed(kv.Value.Triangles))
                    {
                        _volume_igns.Add(kv.Key);
                    }
                }

                return _volume_igns;
            }
        }
        /// Will use to find the IGN near.
        public KeyedList<IGraphGeometryNode, IsInsideVolumeCheck> VolumeIGN2FWNs
        {
            get
            {
                if (_volumeIGN2FWNs != null)
                    return _volumeIGN2FWNs;

                if (VolumeIGNs == null || UID2IGN == null)
                    return null;

                // Builds one (mesh, UID) pair per volume node and asks UID2WN for winding-number
                // checks keyed by UID, with unknown topology. If this fails, null is returned and
                // the work is retried on the next access.
                if (!(VolumeIGNs
                        .Where(ign => IGN2Mesh.ContainsKey(ign))
                        .Select(ign => new Tuple<Mesh, string>(IGN2Mesh[ign], ign.UID))
                        .UID2WN<IsInsideVolumeCheck>(out var map, IGLUtil.WindingNumberBase.Topology.Unknown)))
                    return null;

                _volumeIGN2FWNs = new KeyedList<IGraphGeometryNode, IsInsideVolumeCheck>();
                foreach (var kv in map)
                {
                    IGraphGeometryNode ign;
                    // Maps results back to nodes by UID and keeps only IsInsideVolumeCheck
                    // entries.
                    if (UID2IGN.TryGetValue(kv.Key, out ign))
                    {
                        _volumeIGN2FWNs.AddRange(ign, kv.Value.OfType<IsInsideVolumeCheck>());
                    }
                }

                return _volumeIGN2FWNs;
            }
        }
        #endregion

        #region Constructors
        protected BoundaryMap(IEnumerable<IGraphGeometryNode> esn_igns, IEnumerable<string> priority = null)
        {
            ESNUID = get_uids(esn_igns);

            // An empty priority list is stored as null, which makes OrderedIGNs fall back to IGNs.
            Priority = priority == null || !priority.Any() ?
                       null : new HashSet<string>(priority);
        }

        protected BoundaryMap(IEnumerable<IGraphGeometryNode> esn_igns, IEnumerable<IGraphGeometryNode> spl_igns,
                              IEnumerable<string> priority = null) : this(esn_igns, priority)
        {
            // The chained constructor registers ESN nodes first, so a UID shared with an SPL node
            // stays with the ESN node and is absent from SplUID.
            SplUID = get_uids(spl_igns);
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Initialised inline so that it exists before the constructors call get_uids.
        /// </summary>
        protected Dictionary<string, IGraphGeometryNode> _uid2ign = new Dictionary<string, IGraphGeometryNode>();
        protected HashSet<string> get_uids(IEnumerable<IGraphGeometryNode> igns)
        {
            if (igns == null || _uid2ign == null)
                return null;

            var uids = new HashSet<string>();
            foreach (var ign in igns)
            {
                string uid = ign.UID;
                // Skips null or empty UIDs and UIDs already registered. The first node per UID
                // therefore wins, and the returned set holds only UIDs this call added.
                if (string.IsNullOrEmpty(uid) || _uid2ign.ContainsKey(uid))
                    continue;

                _uid2ign.Add(uid, ign);
                uids.Add(uid);
            }

            return uids;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns null for a null node, a missing map, or a node without a mesh.
        /// </summary>
        public Mesh GetMesh(IGraphGeometryNode ign)
        {
            if (ign == null || IGN2Mesh == null)
                return null;

            Mesh mesh;
            if (!IGN2Mesh.TryGetValue(ign, out mesh))
                return null;

            return mesh;
        }

        /// <summary>
        /// The final check in CleanConcat expects idx2colr to end up with one key per triangle in
        /// cmts.
        /// </summary>
        public abstract bool Concat(out List<IndexTriangle> cmts, out List<GEO.Point3D> cpts,
                           out KeyedHashset<int, int> idx2colr);

        public virtual bool CleanConcat(out List<IndexTriangle> cmts, out List<GEO.Point3D> cpts,
                                        out KeyedHashset<int, int> idx2colr)
        {
            if (!Concat(out cmts, out cpts, out idx2colr))
                return false;

            // A failed repair fails the whole call; on success all three outputs are replaced by
            // the repaired ones.
            if (!CM2Util.Repair.BasicCleanUp(cmts, out cmts, cpts, out cpts,
                                             idx2colr, out idx2colr))
                return false;

            int[] sort = null;
            // Groups triangles by colour. The permutation returned in sort is not used, and the
            // reordered idx2colr then passes through IdxToColour.
            CM2Util.Intersect.OrderTrianglesByColour(cmts, out cmts,
                                                    idx2colr, out idx2colr, out sort);

            idx2colr = CM2Util.Misc.IdxToColour(idx2colr);

            // Succeeds only with a non-empty result that has exactly as many idx2colr keys as
            // triangles.
            return cmts.Count > 0 && cpts.Count > 0 && idx2colr.Keys.Count == cmts.Count;
        }

        public abstract bool Connected(Boundary.Adjacency adjacency, out KeyedHashset<IGraphGeometryNode, IGraphGeometryNode> ign2igns);

        /// <summary>
        /// Colour-level connectivity: builds the cleaned triangle set, then asks Boundary which
        /// colours touch by shared face, edge or vertex.
        /// </summary>
        public bool Connected(Boundary.Adjacency adjacency, out KeyedHashset<int, int> colr2colrs)
        {
            colr2colrs = null;

            List<IndexTriangle> cmts;
            List<GEO.Point3D> cpts;
            KeyedHashset<int, int> idx2colr;
            if (!CleanConcat(out cmts, out cpts, out idx2colr))
                return false;

            switch (adjacency)
            {
                case Boundary.Adjacency.ByFace:
                    return Boundary.ConnectedByFace(cmts, idx2colr, out colr2colrs);
                case Boundary.Adjacency.ByEdge:
                    return Boundary.ConnectedByEdge(cmts, idx2colr, out colr2colrs);
                case Boundary.Adjacency.ByVertex:
                    return Boundary.ConnectedByVert(cmts, idx2colr, out colr2colrs);
                default:
                    break;
            }

            // Reached only for an adjacency value without a case. There colr2colrs is still null,
            // so the result is false.
            return colr2colrs != null && colr2colrs.Count > 0;
        }
        #endregion
    }
}

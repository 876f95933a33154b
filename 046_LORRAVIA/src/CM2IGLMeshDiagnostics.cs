using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Geometry;

using CM2Util;
using EntityOperators;
using EntityOperators.Map;
using IGLUtil;

namespace LORRAVIA
{
    // Functions for use with IGLMesh
    public class CM2IGLMeshDiagnostics
    {
        #region Properties 

        // A tetramesh for checking
        protected TetraMesh _tm;

        // A face colured boundary map
        protected FaceColouredBoundaryMap _map;

        // Mapping of triangles to face uids
        protected KeyedHashset<(int, int, int), (string, int)> _tri2fid;

        protected Dictionary<Tuple<IGraphGeometryNode, int>, bool> _igntetid2res = null;

        #endregion Properties 

        #region Constructors

        // Protects constructor from intitialisation apart from `Create` below
        protected CM2IGLMeshDiagnostics(TetraMesh tm, FaceColouredBoundaryMap map, KeyedHashset<(int, int, int), (string, int)> tri2fid)
        {
            _tm = tm;
            _map = map;
            _tri2fid = tri2fid;
            _igntetid2res = new Dictionary<Tuple<IGraphGeometryNode, int>, bool>();
        }

        // Checks arguments before constructing class
        public static CM2IGLMeshDiagnostics Create(TetraMesh tm, FaceColouredBoundaryMap map, KeyedHashset<(int, int, int), (string, int)> tri2fid)
        {
            // Any missing input yields null instead of an instance, so callers must check the
            // result.
            if (tm == null || map == null || tri2fid == null)
                return null;
            return new CM2IGLMeshDiagnostics(tm, map, tri2fid);
        }
        #endregion Constructors

        #region interface functions 

        // Update external identifiers by splitting tombstoned elements
        public bool UpdateElementUIDMapping(IEnumerable<GeometryNode> lgns, out Dictionary<int, string> tetid2uid, out string msg, Misc.UpdateProgressCallBack pcb = null)
        {
            tetid2uid = null;
            msg = "";

            // Get the mapping
            if (!mapElementsToUID(out var uid2eids, pcb) || Misc.Abort(pcb))
                return false;

            // Those that have been mapped
            var mapped_uids = uid2eids.Where(kv => kv.Value != null && kv.Value.Any()).Select(kv=> kv.Key);

            // Check those that have not been mapped i.e. need to be resolved 
            var near_degenerate_gns = _map.VolumeIGNs.Select(ign => ign?.UID).WhereInstanced().Except(mapped_uids).Distinct().Where(uid => _map.UID2IGN.ContainsKey(uid)).Select(uid => _map.UID2IGN[uid]).OfType<GeometryNode>().ToList();
            if (near_degenerate_gns.Any())
            {
                // Handle tombstoned pieces by splitting the mapping
                if (!mapElementsToUID(near_degenerate_gns, out tetid2uid, out msg, pcb))
                    return false;
            
                // Check that the splitting worked
                var updated_uids = new HashSet<string>(tetid2uid.Values);
                var missing_gns = near_degenerate_gns.Where(gn => !updated_uids.Contains(gn.UID));
                if (missing_gns.Any())
                {
                    msg = errOnGeometriesPiecesMsg(missing_gns);
                    return false;
                }

                // Invert mapping so uid2tetids
                var degenerateuid2tetids = new KeyedHashset<string, int>();
                foreach (var kv in tetid2uid) 
                    degenerateuid2tetids.Add(kv.Value, kv.Key);

                // Update the dom2tetids by using different domains for pieces
                var dom2tetids = _tm.Dom2TetIDs;
                // The split pass needs the domain table to allocate new domain ids above the
                // existing ones.
                if (dom2tetids == null)
                {
                    msg += "Problem mapping tetrahedrons to the volumes";
                    return false;
                }

                // Create new domains from the dom2tetids
                int whole_domain = dom2tetids.Keys.Max() + 1;

                _tm.TetID2CorrectedDom = new List<(int, int)>();
                foreach (var kv in degenerateuid2tetids)
                {
                    foreach (int tetid in kv.Value)
                    {
                        _tm.TetID2CorrectedDom.Add((tetid, whole_domain));
                    }
                    // Each near-degenerate uid gets its own domain, so the counter advances once
                    // per uid rather than once per tet.
                    whole_domain++;
                }
            }
            else
                tetid2uid = new Dictionary<int, string>();


            // Add the mapped elements
            foreach (var kv in uid2eids) foreach (var tetid in kv.Value) if (!tetid2uid.ContainsKey(tetid))
                        tetid2uid.Add(tetid, kv.Key);

            // Elements still not meshed to with either method
            var orphan_tetids = Enumerable.Range(0, _tm.Tets.Count).Except(tetid2uid.Keys);
            if (orphan_tetids.Any())
            {
                // See if can map the remaining elements with a clustering search: every layer
                // A triangle cannot be in more than 2 tetrahedrons

                // What are the associated triangles
                var unmapped_tri2tetids = new KeyedHashset<(int, int, int), int>();

                // Create the skin of these tetrahedrons
                (int, int, int)[] orphan_tetid_skin = null;
                foreach (int tetid in orphan_tetids.Where(tetid => _tm.Tets.IsValidReadOnlyCollectionIndex(tetid)))
                {
                    // Get geom
                    var tet = _tm.Tets[tetid];
                    if (!EntityOperators.MeshUtility.Tet.ToTris(tet.Item1, tet.Item2, tet.Item3, tet.Item4, ref orphan_tetid_skin, null))
                        return false;

                    // Add the skin
                    foreach (var tri in orphan_tetid_skin) unmapped_tri2tetids.Add(tri, tetid);
                }

                // Get the triangles with only 1 tetrahedrons 
                var with_unmapped_tetids = new HashSet<int>();
                (int, int, int)[] tris = null;
                // Only already-mapped tets are scanned, so the second entry added for a shared
                // triangle always links an orphan to a mapped neighbour. Since a triangle bounds
                // at most two tets, each key ends with at most two ids.
                foreach (int tetid in Enumerable.Range(0, _tm.Tets.Count).Except(orphan_tetids))
                {
                    // Get geom
                    var tet = _tm.Tets[tetid];
                    if (!EntityOperators.MeshUtility.Tet.ToTris(tet.Item1, tet.Item2, tet.Item3, tet.Item4, ref tris, null))
                        return false;

                    // See if any of these are part of what we want to detect/add 
                    foreach (var tri in tris) if (unmapped_tri2tetids.ContainsKey(tri))
                        {
                            unmapped_tri2tetids.Add(tri, tetid);
                            with_unmapped_tetids.Add(tetid);
                        }
                }

                // Run a cluster search to detected the overlaps residing in the mapped tetrahedrons
                if (!CM2Util.Domain.Cluster(with_unmapped_tetids, unmapped_tri2tetids, _tm.OPts.ToArray(), out var clusters))
                    return false;

                // For each cluster
                var tetid2dom = _tm.TetID2Dom;
                if (_tm.TetID2CorrectedDom == null)
                    _tm.TetID2CorrectedDom = new List<(int, int)>();

                foreach (var cluster in clusters)
                {
                    // A cluster whose pivot is unmapped or out of the domain table stops the whole
                    // update rather than leaving members unassigned.
                    if (cluster.Pivot == null || !tetid2uid.TryGetValue(cluster.Pivot.ID, out var uid) || !tetid2dom.IsValidIndex(cluster.Pivot.ID))
                        return false;

                    // Record the domain of the cluster and associated tets
                    int cluster_dom = tetid2dom[cluster.Pivot.ID];
                    foreach (var member in cluster)
                    {
                        // The membership check keeps tets that are already mapped, including the
                        // pivot, from being relabelled or given a corrected domain twice.
                        if (!tetid2uid.ContainsKey(member.ID))
                        {
                            tetid2uid.Add(member.ID, uid);
                            // A clustered orphan is placed in its pivot's existing domain, not in
                            // a new one.
                            _tm.TetID2CorrectedDom.Add((member.ID, cluster_dom));
                        }
                    }
                }

                // At this point in the algorithm all tets should be mapped
                if (Enumerable.Range(0, _tm.Tets.Count).Except(tetid2uid.Keys).Any())
                    return false;
            }
            
            // Verify the domain volumes are sufficiently similar
            return VerifyDomainVolume(_tm, _map, tetid2uid, out msg);
        }
        #endregion interface functions 

        #region fileio helper functions 

        // Calculates the mapping of mesh element ids to geometries and dependents 
        // As this assumes perfect meshes, it is a simplified algorithm involving volumes
        protected bool mapElementsToUID(out KeyedHashset<string, int> uid2eids, Misc.UpdateProgressCallBack pcb = null)
        {
            uid2eids = null;
            if (Misc.Abort(pcb, 0, "Map elements to geometries"))
                return false;

            // Grab the mesh
            var tet2doms = _tm?.Dom2TetIDs;
            if (tet2doms == null) return false;

            // Guard against a lack of the information required in the quality mesh data
            var tri2colrs = _tm.Tri2Colr;
            if (tri2colrs == null) return false;

            var tetid2q = _tm.TetID2Q;
            if (tetid2q == null) return false;

            // Create the array of tetrahedrons
            var tets = _tm.Tets.ToArray();
            if (tets == null)
                return false;

            // Get the volumes
            var doms2V = EntityOperators.MeshUtility.Dom.DomainToVolume(_tm.Dom2Tets, _tm.OPts.ToArray(), true);
            if (doms2V == null)
                return false;

            // A little trick to reduce the number of checks O(r) (in the range of finite element meshes) instead of O(tets)
            // Don't count holes or voids
            var valid_dom2tet = tet2doms.Where(kv => kv.Value != null && kv.Value.Count > 0);
            // Only non-empty domains are counted so the progress percentage reaches close to 100
            // over the domains actually processed.
            int importance_total = valid_dom2tet.Count();

            // Guess and check what geometry each domain corresponds to
            uid2eids = new KeyedHashset<string, int>();
            bool result = true;

            int importance = 0;
            foreach (var kv in valid_dom2tet)
            {
                // Update progress
                if (Misc.Abort(pcb, (int)(importance++ * 100.0 / importance_total)))
                    return false;

                // Convert to tets and quality 
                if (!GetTetAndQuality(kv.Value, tets, tetid2q, out var container_tetqs) || !doms2V.TryGetValue(kv.Key, out double container_vol))
                    continue;

                // Use closeness to serve as an estimate for the most likely
                string container_ID = getContainerUIDofTets(container_tetqs, tri2colrs, container_vol);

                // For the domain in the loop, these are the elements
                if (container_ID == null)
                    result = false;
                else
                    uid2eids.AddRange(container_ID, kv.Value);
            }

            // The return value does not reflect result, so callers cannot tell from it whether
            // every domain was assigned.
            return true;
        }

        // Calculates the mapping of mesh element ids to geometries and dependents 
        // Uses a robust winding number algorithm
        protected bool mapElementsToUID(List<GeometryNode> gns, out Dictionary<int, string> tetid2uid, out string msg, Misc.UpdateProgressCallBack pcb = null)
        {
            tetid2uid = null;
            msg = "";
            if (Misc.Abort(pcb, 0, "Updating mapping of elements to geometries"))
                return false;

            // Grab the mesh
            var tri2tetids = _tm?.Tri2TetIDs;
            if (gns == null || tri2tetids == null || _tm.Tets == null || _map.VolumeIGN2FWNs == null)
            {
                msg = "Error processing the mesh";
                return false;
            }

            // Get the points
            var pts = _tm.Tets.Select(tet => _tm.GetTetCentre(tet)).ToArray();

            // For each geometry node, guess which element belongs in which using IGL
            if (pts.Any(pt=>pt == null) || !pts.CreateQueryData(out var qdigl))
            {
                msg = "Error processing the mesh";
                return false;
            }

            // Check each geometry
            tetid2uid = new Dictionary<int, string>();
            for (int i = 0; i < gns.Count; i++)
            {
                var gn = gns[i];
                if (Misc.Abort(pcb, (int)(i* 100.0 / gns.Count)))
                    return false;

                // A single null node or one without winding-number data aborts the whole pass, not
                // just that geometry.
                if (gn == null || !_map.VolumeIGN2FWNs.TryGetValue(gn, out var fwns)) return false;

                // Also keep track of the mapping of geometry nodes to tetids 
                foreach (var fwn in fwns)
                {
                    // Run and get 
                    if (fwn.Run(qdigl) && fwn.QueryPointsOf(IGLUtil.WindingNumberBase.Side.Inside, out var TETIDs))
                    {
                        // The first geometry in the list order to contain a centre wins; later
                        // overlapping geometries do not overwrite it.
                        foreach (var tetid in TETIDs) if (!tetid2uid.ContainsKey(tetid))
                            {
                                tetid2uid.Add(tetid, gn.UID);
                            }
                    }
                }
            }
            return true;
        }


        // Get the uid of the container geometry
        protected string getContainerUIDofTets(List<Tuple<(int, int, int, int), double>> tetqs, KeyedHashset<(int, int, int), int> tri2colrs, double vol)
        {
            if (tetqs == null || tri2colrs == null || _map?.Colr2Mesh == null || _map.Colr2IGN == null || _map.VolumeIGN2FWNs == null || _tm == null)
                return null;

            // Assume perfect exported geometries but not necessarily boolean 
            var tetids = tetqs.OrderByDescending(tetq => tetq.Item2).Select(tetq => tetq.Item1);

            // Get the skin and from that we can validate and map to the face information
            var skin = EntityOperators.MeshUtility.Tri.FindSkin(tetids,
                                                            out var ordered_tri2TetIDs,
                                                            true);

            // If the skin lacks topology then it presents difficulty in reconstructing
            // Error threshold
            if (skin == null || skin.Count < 4 || ordered_tri2TetIDs == null || ordered_tri2TetIDs.Count == 0)
                return null;

            // Initial guess is to to use the colouring system we have established 
            foreach (var tri in skin.Select(mt => EntityOperators.MeshUtility.Tri.Ordered(mt))
                                    .Where(tri => !tri.IsInvalid()))
            {
                // Grab the tri2geomcolours
                if (tri2colrs.TryGetValue(tri, out var colrs) && 
                    ordered_tri2TetIDs.TryGetValue(tri, out var tetids_skin) && 
                    tetids_skin != null && tetids_skin.Count == 1)
                {
                    // Grab the corresponding geometry node with its a non singular point
                    foreach (int colr in colrs)
                    {
                        // Check the geometries all have the same area (hopefully single surface geometries)
                        if (!(_map.Colr2IGN.TryGetValue(colr, out var igngn) && igngn != null && igngn.UID != null && _map.VolumeIGN2FWNs.TryGetValue(igngn, out var fwns)))
                            continue;

                        // Check the geometry has the same volume
                        if (!compareVolume(vol, igngn as GeometryNode))
                            continue;

                        // Check a point
                        var centre = this._tm.GetTetCentre((tri.Item1, tri.Item2, tri.Item3, tetids_skin.First()));

                        // Get the geometry 
                        if (fwns.Any(fwn => fwn.IsAnyPoint(IGLUtil.WindingNumberBase.Side.Inside, centre)))
                            return igngn.UID;
                    }
                }
            }

            // One or more points should be contained within the parent geometry
            foreach (var tet in tetids)
            {
                // Grab a point within the tet
                var centre = this._tm.GetTetCentre(tet);

                // Check the geometry
                foreach (var igngn in _map.VolumeIGNs)
                {
                    // compareVolume returns false for null, so the cast being null is handled
                    // before the later null checks.
                    if (compareVolume(vol, igngn as GeometryNode) && 
                        _map.VolumeIGN2FWNs.TryGetValue(igngn, out var fwns) && igngn != null && igngn.UID != null)
                    {
                        if (fwns.Any(fwn => fwn.IsAnyPoint(IGLUtil.WindingNumberBase.Side.Inside, centre)))
                            return igngn.UID;
                    }
                }
            }

            // Error 
            return null;
        }


        // Converts the id of serialised tetrahedrons to actual tetrahedrons
        public static bool GetTetAndQuality(IEnumerable<int> tetids, IList<(int, int, int, int)> tets, IList<double> tetid2q, out List<Tuple<(int, int, int, int), double>> tetqs)
        {
            tetqs = null;
            if (tetids == null || tets == null || tetid2q == null) 
                return false;

            tetqs = new List<Tuple<(int, int, int, int), double>>();
            foreach (var tetid in tetids)
            {
                // Ids out of range of either list are dropped instead of failing, so the result
                // may hold fewer entries than requested.
                if (tets.IsValidIndex(tetid) && tetid2q.IsValidIndex(tetid))
                {
                    var tet = tets[tetid];
                    double q = tetid2q[tetid];
                    tetqs.Add(new Tuple<(int, int, int, int), double>(tet, q));
                }
            }

            // An empty result counts as failure, so a domain whose ids are all invalid is skipped
            // by the caller.
            return tetqs.Count > 0;
        }


        // Verifies the tetrahedrons in this domain have a volume approximately close to the parent geometry
        // Two dependent geometries forming perfect conformance to parents surfaces can be merged together
        // This function does not handle mesh imperfection due to the anticipation that it increases workflow difficulty 
        // But some kind of post-processing tool that cleans up the mesh afterwards
        // i.e. any union of two identical volumes pieces can be merged together with a geometric boolean operation
        // And any near degenerate geometries can also be collapsed 
        public static bool VerifyDomainVolume(TetraMesh tm, FaceColouredBoundaryMap map, Dictionary<int, string> tetid2uid, out string msg, double tol = 0.01)
        {
            msg = "";

            // Check arguments
            if (tm == null || map?.VolumeIGNs == null || tetid2uid == null || !map.VolumeIGNs.Any()) return false;

            // Get the volumes for the identifiers
            Dictionary<string, double> uid2vol = new Dictionary<string, double>();
            foreach (var kv in tetid2uid)
            {
                // Get the volume of tets correspond to the container ids and add it to the total volume of the uid
                if (!tm.Tets.IsValidReadOnlyCollectionIndex(kv.Key) || !tm.OPts.IsValidReadOnlyCollectionIndex(tm.Tets[kv.Key].Item1, tm.Tets[kv.Key].Item2, tm.Tets[kv.Key].Item3, tm.Tets[kv.Key].Item4)) continue;
                double vol = MeshUtility.Tet.GetVolume(tm.OPts[tm.Tets[kv.Key].Item1],
                                                       tm.OPts[tm.Tets[kv.Key].Item2], 
                                                       tm.OPts[tm.Tets[kv.Key].Item3], 
                                                       tm.OPts[tm.Tets[kv.Key].Item4]);
                // NaN volumes from degenerate tets are left out, so one bad element cannot turn
                // the whole sum into NaN.
                if (!double.IsNaN(vol))
                {
                    if (!uid2vol.TryGetValue(kv.Value, out var tvol))
                        uid2vol.Add(kv.Value, tvol = vol);
                    else
                        uid2vol[kv.Value] = tvol + vol;
                }
            }

            // Check
            List<GeometryNode> problematicSoldis = new List<GeometryNode>();
            // Geometries with no UID cannot be looked up in the volume table and are neither
            // checked nor reported.
            foreach (GeometryNode igngn in map.VolumeIGNs.OfType<GeometryNode>().Where(gn=>!string.IsNullOrEmpty(gn?.UID)))
            {
                // Grab the volume
                if (!uid2vol.TryGetValue(igngn.UID, out double total) || !compareVolume(total, igngn, tol))
                    problematicSoldis.Add(igngn);
            }

            bool res = !problematicSoldis.Any();
            if (!res)
                msg = errOnGeometriesPiecesMsg(problematicSoldis);

            return res;
        }


        // Check that the volumes are comparable
        protected static bool compareVolume(double total, GeometryNode gn, double tol = 0.01)
        {
            // Grab the volume
            if (gn == null) return false;
            double igngn_vol = gn.Volume;
            if (Double.IsNaN(igngn_vol))
                return false;

            // Compare
            if (Math.Abs(total - igngn_vol) / (total > igngn_vol ? total : igngn_vol) < tol)
                return true;

            // Geometries should be comparable
            return false;
        }


        protected static string errOnGeometriesPiecesMsg(IEnumerable<IGraphGeometryNode> igns)
        {
            string msg = "The following pieces of geometries are not successfully meshed to:\n";
            if (igns == null)
                return msg + "\nError getting information from the geometries";
            // Only named geometries are listed; unnamed ones still cause failure but do not appear
            // in the message.
            msg += string.Join("\n", igns.Where(ign => !string.IsNullOrEmpty(ign?.Name)).Select(ign => ign.Name).ToArray());
            msg += $"\n\nSuggestions:\n\n1. Identify whether the indicated geometries are near degenerate in" +
                   $" volume and consider collapsing these geometries.\n2. Ensure that the allowed element size is small enough to mesh to small geometries/solids";
            return msg;
        }
        #endregion fileio helper functions 

    }
}

/*
 * Divides the graph's external geometry leaves by its active volume leaves and turns the pieces
 * into new derived child nodes that carry a role and per-stage materials. perform gathers both
 * node sets on the GUI thread where it can, runs a GeometryDivider, and then, back on the GUI
 * thread, builds the children from the divider's pivot meshes. It then connects them and this
 * operation to the inputs' parent nodes. The static extension class builds per-domain
 * SourceGeomInfo maps by choosing, for each divided domain, the node that piece comes from. It
 * also merges stage-indexed material lists so that stages marked as derived get their material
 * from a second list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using devDept.Geometry;
using devDept.Eyeshot.Translators;

using devDept.Eyeshot.Entities;

using EntityOperators;
using CM2Util;
using RFCCollections;
using Dallatix;
namespace LORRAVIA
{
    public class DivideAllOperationNode : ExternalProcessingOperationNode
    {
        /// <summary>
        /// Passed straight to the divider's run as the inactive external set; the external leaves
        /// themselves are still collected in full.
        /// </summary>
        protected IEnumerable<IGraphGeometryNode> _inactiveExps;
        /// <summary>
        /// Volume leaves whose UID appears here are dropped from the splitter list in getSpls.
        /// </summary>
        protected IEnumerable<IGraphGeometryNode> _inactiveSpls;
        public DivideAllOperationNode(string uid, string name, IEnumerable<IGraphGeometryNode> inactv_exps, IEnumerable<IGraphGeometryNode> inactv_spls,
            CAD3DGraph g, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) : base(uid, name, g, gpa, bw)
        {
            // nameof is resolved at compile time, so subclasses also get this class name unless
            // they overwrite it.
            NodeType = nameof(DivideAllOperationNode);
            this.FileLabel = NodeType;

            _inactiveExps = inactv_exps;
            _inactiveSpls = inactv_spls;
        }
        /// <summary>
        /// The steps must run in this order: collect inputs, validate, divide, then attach
        /// children. Any failure before the last step sets an error or cancelled state and returns
        /// false without touching the graph.
        /// </summary>
        public override bool perform()
        {
            IEnumerable<IGraphGeometryNode> exps = null;
            IEnumerable<IGraphGeometryNode> spls = null;
            
            if (!RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(() => { return this.getGeoms(out exps, out spls); }), _bw))
            {
                setState(ExitState.Error);
                return false;
            }

            if (!isModelValidForProcessing(exps))
            {
                setState(ExitState.Error);
                return false;
            }

            _bw?.ReportProgress(5);

            GeometryDivider exd;
            // exd is always assigned by run, even on failure, so its Log can be reported below.
            if (!run(exps, spls, out exd))
            {
                // A failed run during cancellation is reported as Cancelled rather than as an
                // error with the divider log.
                if (_bw.IsCancelled())
                {
                    setState(ExitState.Cancelled);
                }
                else
                {
                    setMsgAndState(exd.Log, ExitState.Error);
                }
                return false;
            }

            return RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(() => 
            {
                bool res = false;
                List<GeometryNode> newns;
                // All graph edits happen inside this GUI callback so that node creation and
                // connection are not split across threads.
                if (updateChildren(exd, GeomGraph.StagedProject.Stages, out newns, GeomProcArgs.ProgressUpdateCallBack(_bw)))
                {
                    // The list of nodes passed on as the second set is the new nodes plus this
                    // operation node itself.
                    var newns_ = newns.Select(newn => (CAD3DNode)newn).Concat(EntityOperators.IEnumerableExtension.GetEnumerable(this as CAD3DNode));
                    // The parents come from both the external leaves and the splitters, made
                    // distinct so that a node shared by both is connected once. The result also
                    // requires GenerateFid2Uidx to succeed on the divider's colour-to-FID map.
                    res = OperationNodeExtension.ConnectNodesToOperation(this,
                        getParentNodes(exps.Concat(spls)).OfType<GeometryNode>().Distinct(),
                        newns,
                        newns_,
                        GeomGraph.addNodesWritable, GeomGraph,
                        true) && GenerateFid2Uidx(exd.ColouredBoundaryMap?.Colr2FID);
                }

                // The graph is flagged as externally divided whether or not the connection
                // succeeded.
                GeomGraph.SetIsExternalDivided();

                if (!res) { setState(ExitState.Error); }
                return res;
            }), _bw);
        }

        /// <summary>
        /// spls is set first because &amp;&amp; skips getSpls when getExps fails, and an out
        /// parameter must be assigned on every path.
        /// </summary>
        protected virtual bool getGeoms(out IEnumerable<IGraphGeometryNode> exps, out IEnumerable<IGraphGeometryNode> spls)
        {
            spls = null;
            return getExps(out exps) && getSpls(out spls);
        }
        protected virtual bool getExps(out IEnumerable<IGraphGeometryNode> igns)
        {
            // An empty leaf set counts as failure, so dividing never runs without external
            // geometry.
            igns = GeomGraph?.getExternalGeometryLeaves();
            return igns != null && igns.Any();
        }
        protected virtual bool getSpls(out IEnumerable<IGraphGeometryNode> igns)
        {
            // Only leaves with a mesh that are neither external pieces nor strata surfaces can act
            // as splitters.
            igns = GeomGraph?.getVolumeLeaves()?.Where(gn => gn?.Sub?.Mesh != null && !CAD3DGraph.GetIsExternalPiece(gn) && !(gn is IStrataSurface));
            if (igns == null) { return false; }
            if (_inactiveSpls != null && _inactiveSpls.Any())
            {
                // The inactive UIDs go into a hash set so that each candidate is checked in
                // constant time. When this filter applies, candidates with a null UID are dropped
                // too.
                HashSet<string> inactv_ids = new HashSet<string>(_inactiveSpls.Where(spl => spl?.UID != null).Select(spl => spl.UID));
                igns = igns.Where(gn => gn != null && gn.UID != null && !inactv_ids.Contains(gn.UID));
            }
            return orderSpls(igns, out igns);
        }
        /// <summary>
        /// Uses the same filter as getSpls but also excludes construction-role nodes. Inactive
        /// splitters are not considered.
        /// </summary>
        public static bool AnySplitter(CAD3DGraph g)
        {
            var vol_leaves = g?.getVolumeLeaves()?.Where(gn => gn?.Sub?.Mesh != null && !CAD3DGraph.GetIsExternalPiece(gn) && !(gn is IStrataSurface)
                && !CAD3DGraph.CONSTRUCTION_ROLE.Equals(gn.Role));
            return vol_leaves != null && vol_leaves.Any();
        }
        /// <summary>
        /// Sorts splitters into a fixed priority: open divide surfaces, closed excavations, closed
        /// geology bodies, open geology or borehole surfaces, then open excavation surfaces. A node
        /// matching none of these groups is left out.
        /// </summary>
        protected virtual bool orderSpls(IEnumerable<IGraphGeometryNode> igns, out IEnumerable<IGraphGeometryNode> ordered)
        {
            ordered = null;
            if (igns == null || !igns.Any()) { return false; }
            // Whether a node is closed is judged from its mesh triangles. Every later group is a
            // filter over these two lazy sequences.
            var unclosed = igns.Where(gn => !EntityOperators.MeshUtility.IsClosed(gn.Sub.Mesh.Ts));
            var closed = igns.Except(unclosed);
            var dsurfs = unclosed.Where(gn => gn is ISurfaceForDivide && !CAD3DGraph.CONSTRUCTION_ROLE.Equals(gn.Role));
            var surfs = unclosed.Where(gn => gn.Role == CAD3DGraph.EXCAVATION_ROLE);
            var gls = unclosed.Where(gn => gn.Role == CAD3DGraph.GEOLOGY_ROLE || gn.Role == CAD3DGraph.GEOLOGY_ROLE_PREDIVIDED
              || gn.Role == CAD3DGraph.BOREHOLE_SURFACE_ROLE);
            var subs = closed.Where(gn => gn.Role == CAD3DGraph.EXCAVATION_ROLE);
            var glbs = closed.Where(gn => gn.Role == CAD3DGraph.GEOLOGY_ROLE || gn.Role == CAD3DGraph.GEOLOGY_ROLE_PREDIVIDED);

            // Distinct keeps the first occurrence, so an open divide surface with the excavation
            // role stays in the first group rather than the last. ToList makes the result
            // concrete, so later enumeration does not recompute IsClosed.
            ordered = dsurfs.Concat(subs).Concat(glbs).Concat(gls).Concat(surfs).Distinct().ToList();
            return ordered.Any();
        }
        protected virtual bool run(IEnumerable<IGraphGeometryNode> exps, IEnumerable<IGraphGeometryNode> spls, out GeometryDivider exd)
        {
            // When there is exactly one external geometry, the volume delta tolerance is loosened
            // to 0.5. With two or more, or none, it is 0.001.
            exd = new GeometryDivider(_gpa, _bw) { VolumeDeltaTolerance = (exps != null && exps.Count() == 1) ? 0.5 : 0.001 };
            return exd.Run(exps, spls, null, _inactiveExps, collapseVolumeParams());
        }
        /// <summary>
        /// Returns a single collapse step that uses the volume-threshold pivot rule, with the
        /// tolerance from the processing args or 1.0 when there are none.
        /// </summary>
        protected virtual Tuple<VolumeCollapsingMethods.GetPivotDelegate, Object>[] collapseVolumeParams()
        {
            return new Tuple<VolumeCollapsingMethods.GetPivotDelegate, Object>[]{
                    new Tuple<VolumeCollapsingMethods.GetPivotDelegate, Object>(VolumeCollapsingMethods.PivotsByVolumeThreshold, _gpa == null ? 1.0 : _gpa.VolumeCollapseTolerance)
                };
        }
        /// <summary>
        /// Builds one DerivedGeometryNode for each (source UID, pivot domain) pair that has both a
        /// source entry and a regenerated mesh, then appends updated persistent surfaces. It
        /// succeeds only if at least one node was made.
        /// </summary>
        protected virtual bool updateChildren(GeometryDivider exd, IEnumerable<Stage> stages, out List<GeometryNode> newns, CM2Util.Misc.UpdateProgressCallBack pcb = null)
        {
            newns = null;
            if (exd == null || stages == null) { return false; }
            if (exd.Domain2Source == null || exd.Domain2Source.Count == 0 || exd.Pivot2Mesh == null || exd.Domain2Cluster == null) { return false; }
            // p2v is indexed by the same pivot ids as Pivot2Mesh and supplies each new node's
            // conformal component data.
            var p2v = Boundary.X.ConformalMeshComponents(exd.Pivot2Mesh);
            if (p2v == null) { return false; }
            var UID2srcdomid = exd.SrcUIDToDomainID;
            if (UID2srcdomid == null) { return false; }

            Dictionary<Stage, int> s2id = new Dictionary<Stage, int>();
            // Stages are numbered 0, 1, 2 ... in enumeration order; three stages give ids 0 to 2.
            // Add throws if the same stage appears twice.
            foreach(var stage in stages) { s2id.Add(stage, s2id.Keys.Count); }

            // This map is rebuilt on every call and maps each new node's UID to the source info it
            // was derived from.
            UIDToSourceGeometry = new Dictionary<string, SourceGeomInfo>();
            newns = new List<GeometryNode>();
            foreach (KeyValuePair<string, HashSet<int>> uid_doms in UID2srcdomid)
                foreach (var pivot in uid_doms.Value)
                {
                    SourceGeomInfo sign;
                    if (!exd.Domain2Source.TryGetValue(pivot, out sign)) { continue; }
                    IGraphGeometryNode src = sign.IGN;
                    ColouredMesh regenerated;
                    if (src == null || !exd.Pivot2Mesh.TryGetValue(pivot, out regenerated)) { continue; }
                    HashSet<int> cluster;
                    // A pivot without a cluster gets NaN for its volume instead of being skipped.
                    double volume = exd.Domain2Cluster.TryGetValue(pivot, out cluster) ? CM2Util.Domain.Info.Volume(exd.DomainInfo, cluster) : double.NaN;
                    
                    string nn_name = getNameForNewNode(src);
                    // Each piece gets a fresh GUID and a numbered name based on its source. It
                    // also copies the source's role.
                    DerivedGeometryNode nn = new DerivedGeometryNode(Guid.NewGuid().ToString(), NameUtility.GetNumberedName(nn_name), null, regenerated,
                        null, GeomGraph, true, false, p2v[pivot], createUserDefinedEdges(regenerated)) { Role = src.Role };
                    nn.UpdateVolume(volume);
                    UIDToSourceGeometry[nn.UID] = sign;
                    determineMaterialFromSource(nn, sign, s2id);
                    newns.Add(nn);
                }

            // The as-cast turns a non-GeometryNode result into null, and OfType then removes those
            // nulls.
            var user_edges = exd.PersistentSurfaces?.Select(kv => kv.Key.CreateUpdate(kv.Value, kv.Key) as GeometryNode)?.OfType<GeometryNode>();
            if(user_edges != null) { newns.AddRange(user_edges); }

            return newns.Count > 0;
        }
        /// <summary>
        /// Fills the new node's stage materials by preferring the source node's own non-derived
        /// materials. The stages the source marks as derived are filled from the SourceGeomInfo's
        /// Materials list.
        /// </summary>
        protected virtual void determineMaterialFromSource(GeometryNode gn, SourceGeomInfo src, Dictionary<Stage, int> s2id)
        {
            if (gn == null || s2id == null) { return; }
            var src_p = src?.IGN?.Materials;
            // With no source material list, the graph's External properties are applied instead.
            if (src_p == null) { gn.ApplyProperties(GeomGraph?.External); return; }
            // Without a second list there is nothing to derive from, so the source list is applied
            // as it is.
            if (src.Materials == null) { gn.ApplyProperties(src_p); return; }

            // find all the stage indicies with properties
            SortedDictionary<int, Tuple<Stage, PropertyData>> main = new SortedDictionary<int, Tuple<Stage, PropertyData>>();
            HashSet<int> derivable;
            DivideAllOperationNodeExtension.LabelDerivable(s2id, src_p, out derivable);
            DivideAllOperationNodeExtension.CombineS2P(s2id, main, src_p);
            // The order matters: CombineS2P runs first and neither method overwrites an existing
            // id, so the source's own entry wins over a derived one for the same stage.
            DivideAllOperationNodeExtension.DeriveMaterial(s2id, main, src.Materials, derivable);
            
            // apply all the material properties found in the src nodes identified and for each stage
            foreach (KeyValuePair<int, Tuple<Stage, PropertyData>> kv in main)
            {
                Tuple<Stage, PropertyData> s_pd = kv.Value;
                // A stage whose source value was null is kept in main by CombineS2P so that it
                // blocks derivation, and is skipped here.
                if (s_pd?.Item1 == null) { continue; }
                if (s_pd?.Item2 == null) { continue; }
                gn.ApplyProperty(s_pd.Item1, s_pd.Item2); 
            }
        }
    }
    public static class DivideAllOperationNodeExtension
    {
        /// <summary>
        /// For each domain boundary set, finds the node it comes from by trying three colour sets
        /// in turn. If that node uses derived material, the method also finds the first
        /// non-persistent node from map.ESNs whose mesh contains the boundary.
        /// </summary>
        public static bool FindSource(ColouredBoundaryMap map, CM2Util.Domain.Info di, out Dictionary<int, SourceGeomInfo> d2src, CM2Util.Misc.UpdateProgressCallBack pcb = null)
        {
            d2src = null;
            // Misc.Abort accepts a null pcb and then never aborts.
            if (Misc.Abort(pcb, 0, "Assigning material properties to volume pieces...")) { return false; }
            if (map?.ESNs == null || map.ESNColrs == null || map.SplColrs == null || map.Colr2IGN == null || map.IGN2Mesh == null
                || di?.D2Bs == null) { return false; }

            d2src = new Dictionary<int, SourceGeomInfo>();
            int diCount = 0;
            foreach (var d2bs in di.D2Bs)
            {
                var bs = d2bs.Value;
                if (bs == null) { continue; }
                // Progress is the share of entries already seen: on the 3rd of 4 entries, 2*100/4
                // = 50.
                if (pcb != null) { pcb(diCount++ * 100 / di.D2Bs.Count, null); }

                IGraphGeometryNode src = null; // what assigned it
                PropertyData asgn = null;
                IReadOnlyList<KeyValuePair<Stage, PropertyData>> asgns = null; // what it made after divider stage
                
                var colr2mt = bs.Colr2GlobalMTs;
                if(colr2mt != null)
                {
                    if (src == null) { 
                        // The first try uses the boundary's colours that are not in map.ESNColrs.
                        // Each later try runs only if the one before found nothing.
                        var external_colrs = colr2mt.Keys.Except(map.ESNColrs);
                        map.FindSource(di, d2bs.Key, external_colrs, out src, pcb);
                    }
                    if (src == null) {
                        // The second try uses map.SplColrs colours that are absent from this
                        // boundary.
                        var external_divided_colrs = map.SplColrs.Except(colr2mt.Keys);
                        map.FindSource(di, d2bs.Key, external_divided_colrs, out src, pcb);
                    }
                    if (src == null) {
                        // The last try uses the boundary's colours that are not in map.SplColrs.
                        var nonexternal_colrs = colr2mt.Keys.Except(map.SplColrs);
                        map.FindSource(di, d2bs.Key, nonexternal_colrs, out src, pcb);
                    }

                    if (CAD3DGraph.UsesDerivedMaterial(src) && map.ESNs != null) {
                        foreach (var esn in map.ESNs.Where(ign => ign != null && !(ign is IPersistentSurface)))
                            if (map.IGN2Mesh.TryGetValue(esn, out var esn_m) && esn_m != null)
                            {
                                var ts = bs.Mesh.Triangles;
                                var vs = bs.Mesh.Vertices;
                                // The interior point test uses a tolerance of .1. The first
                                // matching node's materials become the derived assignments and the
                                // search stops.
                                if (Boundary.InteriorPointCheck(ts, vs, bs.Mesh, esn_m, .1, pcb))
                                {
                                    asgns = esn.Materials;
                                    break;
                                }
                            }
                    }
                }
                // When no colour matches, the domain falls back to the first entry of map.ESNs.
                if(src == null && map.ESNs.Count > 0) { src = map.ESNs.First(); }

                // The entry is keyed by the boundary set's ID, and Add throws if two sets share an
                // ID. The single assignment passed here is always null.
                if (src != null) { d2src.Add(bs.ID, new SourceGeomInfo(src, asgn, asgns)); }
            }

            return d2src.Count > 0;
        }
        /// <summary>
        /// Picks each domain's source from its UID list when the domain info carries one, and
        /// otherwise falls back to FindSource. At each step the smallest-volume candidate wins.
        /// </summary>
        public static bool ChooseMaterialAssignment(ColouredBoundaryMap map, CM2Util.Domain.Info di, out Dictionary<int, SourceGeomInfo> d2src, CM2Util.Misc.UpdateProgressCallBack pcb = null)
        {
            d2src = null;
            if (di?.D2Bs == null || map?.ESNs == null || map.ESNColrs == null || map.Colr2IGN == null || map.IGN2Mesh == null
                || map.VolumeIGNs == null) { return false; }

            if (di.Dom2UIDs == null || !di.Dom2UIDs.Any()) { return FindSource(map, di, out d2src, pcb); }
            // Ranks volume nodes by ascending volume and skips NaN volumes. For example, volumes
            // A=5, B=2 and C=9 give B rank 0, A rank 1 and C rank 2.
            var uid2rank = map.VolumeIGNs.Where(ign => ign is GeometryNode).Select(ign => new Tuple<string, double>(ign.UID, (ign as GeometryNode).Volume)).Where(uid_vol => !double.IsNaN(uid_vol.Item2))
                  .OrderBy(uid_vol => uid_vol.Item2).Select((uid_vol, index) => new KeyValuePair<string, int>(uid_vol.Item1, index)).ToDictionary(kv => kv.Key, kv => kv.Value);

            d2src = new Dictionary<int, SourceGeomInfo>();
            int diCount = 0;
            foreach (var d2UIDs in di.Dom2UIDs)
            {
                if (pcb != null) { pcb(diCount++ * 100 / di.Dom2UIDs.Count, null); }
                if (d2UIDs.Value == null) { continue; }
                var UIDs = d2UIDs.Value;
                if (!UIDs.Any()) { continue; }
                IGraphGeometryNode src = null; // what assigned it
                IReadOnlyList<KeyValuePair<Stage, PropertyData>> asgns = null; // what it made after divider stage

                if (src == null && map.SplUID != null)
                {
                    // Nodes found in map.SplUID are tried first. If the chosen one uses derived
                    // material, the materials come from the smallest-ranked node found in
                    // map.ESNUID.
                    aec(UIDs.Intersect(map.SplUID), out src, uid2rank, map);
                    if (CAD3DGraph.UsesDerivedMaterial(src))
                    {
                        asgns = aec(UIDs.Intersect(map.ESNUID), out var g, uid2rank, map) == false || g == null ? null : g.Materials;
                    }
                }
                if (src == null) { aec(UIDs.Intersect(map.ESNUID), out src, uid2rank, map); }
                // When neither UID set yields a match, the first volume node is used.
                if (src == null) { src = map.VolumeIGNs.First(); }
                if (src != null) { d2src.Add(d2UIDs.Key, new SourceGeomInfo(src, null, asgns)); }
            }
            
            return d2src.Count > 0;
        }
        /// <summary>
        /// Scans the source's stage list for runs of derived materials. Each run's stage ids, from
        /// the first derived stage up to the stage before the next non-derived entry, go into
        /// derivable.
        /// </summary>
        public static bool LabelDerivable(Dictionary<Stage, int> s2id, IReadOnlyList<KeyValuePair<Stage, PropertyData>> src, out HashSet<int> derivable)
        {
            derivable = null;
            if (s2id == null || src == null) { return false; }

            derivable = new HashSet<int>();
            int start = int.MaxValue;
            FindState state = FindState.ToStart;
            foreach (KeyValuePair<Stage, PropertyData> kv in src)
            {
                Stage stage = kv.Key;
                if (stage == null) { continue; }
                MaterialProperty mp = kv.Value as MaterialProperty;
                // Non-material properties are ignored. A null value counts as non-derived and ends
                // a run.
                if (kv.Value != null && mp == null) { continue; }
                int id;
                if (!s2id.TryGetValue(stage, out id)) { continue; }
                switch (state)
                {
                    case FindState.ToStart:
                        if (mp == null || !mp.isDerivedMaterial) { continue; }
                        start = id;
                        state = FindState.ToEnd;
                        break;
                    case FindState.ToEnd:
                        if (mp == null || !mp.isDerivedMaterial)
                        {
                            // The range assumes src lists stages in ascending id order. If id is
                            // not above start, this loop adds nothing.
                            for (int j = start; j < id; j++) { derivable.Add(j); }
                            start = id;
                            state = FindState.ToStart;
                        }
                        break;
                }
            }
            if (state == FindState.ToEnd)
            {
                // A run still open at the end covers every stage up to the highest id. For
                // example, with ids 0 to 4 as normal, derived, derived, normal, derived, derivable
                // is {1,2,4}.
                for (int d_last = s2id.Values.Max(), j = start; j <= d_last; j++) { derivable.Add(j); }
            }
            return true;
        }
        /// <summary>
        /// Adds the source's non-derived entries to main by stage id, and keeps the first entry
        /// when an id repeats. It returns true only if something was added.
        /// </summary>
        public static bool CombineS2P(Dictionary<Stage, int> s2id, SortedDictionary<int, Tuple<Stage, PropertyData>> main, IReadOnlyList<KeyValuePair<Stage, PropertyData>> src)
        {
            if (main == null || src == null || s2id == null) { return false; }
            int m_count = main.Keys.Count;
            foreach (KeyValuePair<Stage, PropertyData> kv in src)
            {
                Stage stage = kv.Key;
                if (stage == null) { continue; }
                MaterialProperty mp = kv.Value as MaterialProperty;
                if (kv.Value != null && mp == null) { continue; }
                if (mp != null && mp.isDerivedMaterial) { continue; }
                int id;
                // A null-valued entry is added with a null property, which reserves that stage id.
                if (s2id.TryGetValue(stage, out id) && !main.ContainsKey(id)) { main.Add(id, new Tuple<Stage, PropertyData>(stage, mp)); }
            }

            return main.Keys.Count > m_count;
        }
        /// <summary>
        /// Fills only ids that are marked derivable and not yet in main, using non-derived entries
        /// from the second list. It returns true if it added any.
        /// </summary>
        public static bool DeriveMaterial(Dictionary<Stage, int> s2id, SortedDictionary<int, Tuple<Stage, PropertyData>> main,
            IEnumerable<KeyValuePair<Stage, PropertyData>> src, HashSet<int> derivable)
        {
            if (s2id == null || main == null || src == null || derivable == null) { return false; }
            int m_count = main.Keys.Count;
            foreach (KeyValuePair<Stage, PropertyData> kv in src)
            {
                Stage stage = kv.Key;
                if (stage == null) { continue; }
                MaterialProperty mp = kv.Value as MaterialProperty;
                if (kv.Value != null && mp == null) { continue; }
                if (mp != null && mp.isDerivedMaterial) { continue; }
                int id;
                if (!s2id.TryGetValue(stage, out id)) { continue; }
                if (!derivable.Contains(id)) { continue; }
                if (!main.ContainsKey(id)) { main.Add(id, new Tuple<Stage, PropertyData>(stage, mp)); }
            }

            return main.Keys.Count > m_count;
        }

        /// <summary>
        /// Among the given UIDs that have both a rank and a node in UID2IGN, picks the one with the
        /// lowest rank, which is the smallest volume. On a tie the first one seen is kept.
        /// </summary>
        private static bool aec(IEnumerable<string> uids, out IGraphGeometryNode ign, Dictionary<string, int> uid2rank, ColouredBoundaryMap map)
        {
            ign = null;
            if (uids == null || !uids.Any()) { return false; }
            int rk = int.MaxValue;
            foreach (string uid in uids)
            {
                int uid_rk;
                IGraphGeometryNode uid_ign;
                if (uid2rank.TryGetValue(uid, out uid_rk) && map.UID2IGN.TryGetValue(uid, out uid_ign) && rk > uid_rk)
                {
                    ign = uid_ign;
                    rk = uid_rk;
                }
            }
            return rk != int.MaxValue && ign != null;
        }
        /// <summary>
        /// These are the two scan states of LabelDerivable: looking for the start of a derived run,
        /// or for its end.
        /// </summary>
        private enum FindState { ToStart, ToEnd }
    }
}

/*
 * Grows the external geometry with the input mesh of an Extension node. perform reads the graph's
 * external shell and the extension mesh, and can first trim the extension against that shell. It
 * then gathers the external leaves on the GUI thread and divides them with the extension as the
 * splitter. Back on the GUI thread, it turns each resulting domain into a DerivedGeometryNode that
 * replaces the leaves and the extension in the graph. The divider calls find_source_geometry to
 * pick the node that each domain takes its name, role and materials from.
 */
using devDept.Eyeshot.Entities;
using EntityOperators;
using EntityOperators.Map;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class ExternalExtensionNode : FidMappedOperationNode, IExternalModifier, ITaggable
    {
        public GeometryNode _extension;
        private GeomProcArgs _gpa;
        private RFCBackgroundWorker _bw;

        public ExternalExtensionNode(string uid, string name, GeometryNode extension, bool trim, CAD3DGraph graph, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        : this (uid, name, extension, graph, gpa, bw) { CanTrimExtension = trim; }
        /// <summary>
        /// Decides whether perform trims the extension against the external shell first; it stays
        /// true unless the overload taking trim sets it.
        /// </summary>
        public readonly bool CanTrimExtension = true;

        public ExternalExtensionNode(string uid, string name, GeometryNode extension, CAD3DGraph graph, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) : base(uid, name, graph)
        {
            // Appends to the NodeType value set by the base constructor instead of replacing it.
            NodeType += nameof(ExternalExtensionNode);
            Extension = extension;
            FileLabel = nameof(ExternalExtensionNode);
            _gpa = gpa;
            _bw = bw;
        }

        public override bool perform()
        {
            var shell = GeomGraph?.ExternalShell;
            if (shell == null) { return false; }

            // Only the extension's input mesh is used; a break anywhere in the chain makes perform
            // fail.
            var ext = Extension?.Sub?.Mesh?.Input;
            if (ext == null) { return false; }

            // When trimming is on, ext is replaced by the trimmed mesh, and a failed trim aborts
            // the whole operation.
            if (CanTrimExtension && !trim_extension(shell, ext, out ext, GeomProcArgs.ProgressUpdateCallBack(_bw))) { return false; }

            var uid = Guid.NewGuid().ToString();
            IDNodeLightMap nlm = null;
            IList<GeometryNode> lgns = null;
            // The light node map and the external leaves are read on the GUI thread when possible;
            // with no leaf there is nothing to divide.
            if (!RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(
                () =>
                {
                    nlm = new IDNodeLightMap(GeomGraph);
                    lgns = GeomGraph.getExternalGeometryLeaves()?.ToArray();
                    return lgns != null && lgns.Count > 0;
                }), _bw)) { return false; }

            // Wraps the extension mesh as a light split node under a new UID, carrying the
            // extension's UID, name, role and staged property values.
            var nesn = new ExternalSplitNodeLight(nlm, uid, Extension.UID, Extension.Name, ext, Extension.Role, Extension.AppliedProperties.OrderedStageValues().ToArray(), null, null, true, false);

            // ROI detection is off; a single leaf gets a volume tolerance of 0.5, more leaves get
            // 0.001.
            var gd = new GeometryDivider(_gpa, _bw) { DetermineROI = false, VolumeDeltaTolerance = lgns != null && lgns.Count == 1 ? 0.5 : 0.001 };
            // The pivot threshold is a tenth of the extension volume, capped at 1: a volume of 4
            // gives 0.4, while 25 gives 2.5, which is clamped to 1.
            double mv = Extension.Volume * 0.1;
            if (!gd.Run(lgns, nesn.GetEnumerable(), find_source_geometry, null, new Tuple<VolumeCollapsingMethods.GetPivotDelegate, object>(VolumeCollapsingMethods.PivotsByVolumeThreshold, mv < 1 ? mv : 1))) { return false; }

            return RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(() => 
            {
                // Splits the pivot meshes into conformal components, which are indexed by domain
                // ID further down.
                var rois = CM2Util.Boundary.X.ConformalMeshComponents(gd.Pivot2Mesh);
                if (rois == null) { return false; }

                var s2ds = gd.SrcUIDToDomainID;
                // Every divider output must exist before the old children are cleared, so
                // clearChildren only runs when a full result is present.
                if (gd.DomainInfo == null || gd.Domain2Source == null || gd.Pivot2Mesh == null || gd.Domain2Cluster == null || s2ds == null) { return false; }
                clearChildren();

                var dgns = new List<GeometryNode>();
                // A domain becomes a node only when it has a source entry with a node and also a
                // pivot mesh.
                foreach (var ds in s2ds.Values)
                {
                    foreach (var d in ds)
                    {
                        if (gd.Domain2Source.TryGetValue(d, out var sgi))
                        {
                            var ign = sgi.IGN;
                            if (ign != null && gd.Pivot2Mesh.TryGetValue(d, out var m))
                            {
                                var ms = ign.Materials;
                                // The volume comes from the domain's cluster; a domain without a
                                // cluster gets NaN.
                                var v = gd.Domain2Cluster.TryGetValue(d, out var dc) ? CM2Util.Domain.Info.Volume(gd.DomainInfo, dc) : double.NaN;
                                var name = string.IsNullOrEmpty(ign.Name) ? "Extended Piece" : ign.Name;
                                var dgn = new DerivedGeometryNode(Guid.NewGuid().ToString(), name, null, m, null, GeomGraph, true, false, rois[d], null);
                                dgn.UpdateVolume(v);
                                // The source node's materials are used when present; otherwise the
                                // extension's staged property values are applied.
                                dgn.ApplyProperties(ms == null ? Extension.AppliedProperties.OrderedStageValues() : ms);
                                dgn.Role = ign.Role;
                                dgns.Add(dgn);
                            }
                        }
                    }
                }
                // Persistent surfaces reported by the divider are re-created as updated nodes and
                // added beside the derived pieces.
                var psns = gd.PersistentSurfaces?.Select(kv => kv.Key.CreateUpdate(kv.Value, kv.Key) as GeometryNode)?.OfType<GeometryNode>();
                if (psns != null) { dgns.AddRange(psns); }

                var newns = dgns.Select(newn => newn as CAD3DNode).Concat(this.GetEnumerable());
                // The external leaves and the extension are passed as the inputs and the derived
                // nodes as the results. Then the face-ID map is built from the divider's colour
                // map, and failure at either step returns false.
                return this.ConnectNodesToOperation((lgns.Concat(Extension.GetEnumerable())), dgns, newns, GeomGraph.addNodesWritable, GeomGraph, true) &&
                GenerateFid2Uidx(gd.ColouredBoundaryMap?.Colr2FID);
            }), _bw);
        }

        public GeometryNode Extension { get => _extension; private set => _extension = value; }

        /// <summary>
        /// Concatenates the shell and the extension into one coloured triangle set, with the shell
        /// marked by colour 0. MergeAndTrim then cuts them against each other. The triangles that
        /// clr2ix does not list under any shell colour are kept and cleaned into a new mesh.
        /// </summary>
        bool trim_extension(Mesh shell, Mesh extension, out Mesh trimmed, CM2Util.Misc.UpdateProgressCallBack pcb = null)
        {
            trimmed = null;
            if (shell == null || extension == null) { return false; }
            CM2Util.Misc.Concat(new[] { shell, extension }, out var mts, out var pts, out var ix2clr, 0, 0);
            var ext = new CM2Util.Shell { Mesh = shell, Colrs = new HashSet<int> { 0 } };
            KeyedHashset<int, int> clr2ix = null;
            if (!CM2Util.VolumeSkin.MergeAndTrim(ext, mts, out mts, pts, out pts, ix2clr, out clr2ix, _gpa?.ISet, false, _gpa?.Msg, null, pcb)) { return false; }
            var rmn = Enumerable.Range(0, mts.Count);
            foreach (var c in ext.Colrs) { if (clr2ix.TryGetValue(c, out var ix) && ix != null) { rmn = rmn.Except(ix); } }
            var rmnts = mts.SubSet(rmn)?.ToList();
            // If every triangle belonged to the shell, nothing remains and the trim fails.
            if (rmnts == null || rmnts.Count == 0) { return false; }

            // trimmed is assigned only after the clean-up succeeds, and it is built from the
            // compacted points and triangles.
            return CM2Util.Repair.BasicCleanUp(rmnts, out mts, pts, out pts, null, out var vmap, _gpa?.Msg, false, true, true) &&
                (trimmed = new Mesh(pts, mts)) != null;
        }

        /// <summary>
        /// Maps each domain boundary's ID to its source node. When a boundary has coloured
        /// triangles, the colour map searches for a source and falls back to Extension. A boundary
        /// with no colour data takes the first ESN. Property data and material lists are always
        /// passed as null.
        /// </summary>
        bool find_source_geometry(ColouredBoundaryMap map, CM2Util.Domain.Info di, out Dictionary<int, SourceGeomInfo> d2src, CM2Util.Misc.UpdateProgressCallBack pcb = null)
        {
            d2src = null;
            if (CM2Util.Misc.Abort(pcb, 0, "Assigning material properties to volume pieces...")) { return false; }
            if (map?.ESNs == null || map.ESNColrs == null || map.SplColrs == null || map.Colr2IGN == null || di?.D2Bs == null) { return false; }
            d2src = new Dictionary<int, SourceGeomInfo>();
            int ptc = 0;
            foreach (var kv in di.D2Bs)
            {
                var b = kv.Value;
                if (b == null) { continue; }
                // Progress is a percentage of the domains walked, so the third of 12 reports 200 /
                // 12 = 16.
                pcb?.Invoke(ptc++ * 100 / di.D2Bs.Count);
                IGraphGeometryNode srcign = null;
                PropertyData scrp = null;
                IReadOnlyList<KeyValuePair<Stage, PropertyData>> srcmts = null;
                var c2gmts = b.Colr2GlobalMTs;
                if (c2gmts != null)
                {
                    map.FindSource(di, kv.Key, c2gmts.Keys, out srcign, pcb);
                    if (srcign == null) { srcign = Extension; }
                }
                if (srcign == null && map.ESNs.Any()) { srcign = map.ESNs.First(); }
                if (srcign != null) { d2src.Add(b.ID, new SourceGeomInfo(srcign, scrp, srcmts)); }
            }
            // Succeeds only when at least one domain got a source.
            return d2src.Count > 0;
        }
    }
}

/*
 * Drives an external remeshing engine over a coloured triangle mesh and maps the result back onto
 * the input's colours. A run follows a fixed order: init loads triangles and points into the
 * engine, face, edge and vertex constraints are set, then the edge-length limits and metrics, and
 * only after that does the engine run. Constraints come either from the public fields or, when the
 * matching Auto setting is on, from patch and colour boundaries. After a run, GetMesh reads the
 * new mesh out of the engine. GetColr2Idx and the edge-map helpers translate engine colours back
 * into input colours and edges.
 */
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CM2Util
{
    public class Remesh : CM2Base
    {
        /// <summary>
        /// Triangle ids that keep their shape. Ids outside IMTs are dropped before use.
        /// </summary>
        public IEnumerable<int> FaceConstraints;
        /// <summary>
        /// Vertex-id pairs. They are deduplicated through UniqueEdges and passed to the engine as
        /// soft edges.
        /// </summary>
        public IEnumerable<(int, int)> SoftEdgeConstraints;
        public IEnumerable<(int, int)> HardEdgeConstraints;
        /// <summary>
        /// Point ids to keep. Only ids valid in IPts reach the engine.
        /// </summary>
        public IEnumerable<int> VertConstraints;
        /// <summary>
        /// Per-point values. Only the first IPts.Count entries are passed to the engine.
        /// </summary>
        public IEnumerable<double> Metrics;

        /// <summary>
        /// Engine cached by the Remesher property, so every step of one run configures the same
        /// instance.
        /// </summary>
        CM2Interop.CM2RemeshCLI _rmr;

        /// <summary>
        /// Returns null when any argument is null. Otherwise it builds a new instance; GetSubset
        /// calls it so a derived class can produce its own type.
        /// </summary>
        public virtual Remesh Create(IEnumerable<IndexTriangle> mts,
            IEnumerable<Point3D> pts, RemeshSettings rset) =>
           mts == null || pts == null || rset == null ? null
            : new Remesh(mts, pts, rset);

        /// <summary>
        /// Lower bound found by DetermineAutoMinMax; it stays NaN until auto resolution has run.
        /// </summary>
        protected double _minhLowerBound = double.NaN;

        public Remesh(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts,
            RemeshSettings rset) : base(mts, pts) => Settings = rset;

        public Remesh(ColouredMesh cm, RemeshSettings rset) : base(cm) => Settings = rset;

        /// <summary>
        /// Clears every constraint input and the pathology list, so settings from an earlier mesh
        /// do not carry over to the continued one.
        /// </summary>
        public override void ContinueFrom(CM2Base other)
        {
            base.ContinueFrom(other);
            FaceConstraints = null;
            Pathologies = null;
            HardEdgeConstraints = null;
            SoftEdgeConstraints = null;
            VertConstraints = null;
            Metrics = null;
        }

        /// <summary>
        /// Builds a Remesh over the triangles in mtids and carries each constraint set across.
        /// Triangle ids are remapped through i2o and vertex ids through v2v. Any id or pair with an
        /// index outside the map is dropped.
        /// </summary>
        public Remesh GetSubset(Remesh rm, IEnumerable<int> mtids)
        {
            if(rm == null || mtids == null) return null;

            var suby = rm.IMTs.SubSet(mtids, out int[] i2o);
            // The subset keeps only the vertices its triangles use, so vertex-based constraints
            // need v2v to be renumbered.
            if (!Filter.FilterOutUnusedVertices(suby, rm.IPts, out var submts, out var subpts, out var v2v))
                return null;
            var colr2idx = Misc.SubSet(rm.Idx2Colr, mtids, true);
            var subpathologies = rm.Pathologies == null ? null : rm.Pathologies.Where(
                    pf => i2o.IsValidIndex(pf)).Select(pf=>i2o[pf]).ToArray();
            var subfc = rm.FaceConstraints == null ? null : rm.FaceConstraints.Where(
                    f => i2o.IsValidIndex(f)).Select(f => i2o[f]).ToArray();
            var hecs = rm.HardEdgeConstraints == null ? null : rm.HardEdgeConstraints.Where(
                    e => v2v.IsValidIndex(new int[] { e.Item1, e.Item2 })).Select(
                        e => (v2v[e.Item1], v2v[e.Item2]));
            var secs = rm.SoftEdgeConstraints == null ? null : rm.SoftEdgeConstraints.Where(
                    e => v2v.IsValidIndex(new int[] { e.Item1, e.Item2 })).Select(
                        e=>(v2v[e.Item1], v2v[e.Item2]));
            var vcs = rm.VertConstraints == null ? null : rm.VertConstraints.Where(
                    v => v2v.IsValidIndex(v)).Select(
                        v=>v2v[v]);
            var vids = new List<int>();
            // Gathers the original vertex ids that the subset triangles use. Metrics are then
            // picked at those ids in ascending order, for example vertices {7,2,7,4} select
            // Metrics[2], Metrics[4], Metrics[7].
            foreach(var mt in suby.Where(mt=>mt!=null))
            { vids.Add(mt.V1); vids.Add(mt.V2); vids.Add(mt.V3); }
            var subm = rm.Metrics == null ? null : rm.Metrics.ToArray().SubSet(vids.Distinct().OrderBy(vid=>vid));

            var m = Create(submts, subpts, rm.Settings);
            m.Idx2Colr = colr2idx;
            m.Pathologies = subpathologies;
            m.FaceConstraints = subfc;
            m.HardEdgeConstraints = hecs;
            m.SoftEdgeConstraints = secs;
            m.VertConstraints = vcs;
            m.Metrics = subm;
            return m;
        }

        /// <summary>
        /// Uses the cached engine, so the map reflects the most recent run.
        /// </summary>
        public KeyedHashset<(int, int), (int, int)> GetEdgeMap(out string msg) =>
            GetEdgeMap(Remesher, out msg);

        // ==========================================================
        // run
        public override bool Run(Messenger msg = null) =>
            run(msg);

        /// <summary>
        /// Returns true either when no triangulation is needed or when the engine produced both an
        /// output mesh and points. It returns false on failed setup, a failed engine call, warning
        /// code -10 or a failed retry.
        /// </summary>
        protected virtual bool run(Messenger msg = null)
        {
            var rmr = init(msg);//zeroing error
            if (rmr == null) return false;
            // Collects the target triangles: near-degenerate ones and pathological ones, depending
            // on the settings. Later steps use them to choose which faces and edges stay fixed.
            target_mtids(out var mtids);

            #region

            #region constraints
            // no constraint is possible when full remeshing is specified
            if (!applyFaceConstraints(mtids))
            {
                // With no face constraints to apply, the input is copied to the output unchanged
                // and the colour map is rebuilt from Idx2Colr.
                msg?.Update("No triangulation is required from the geometry\n");
                _omts = IMTs.ToList(); _opts = IPts.ToList();
                Colr2Idx = Misc.ColourToIdx(Idx2Colr);
                return true;
            }
            // Each step writes its own inputs into the engine. The first failing step stops the
            // run before RunSafe.
            if (!applyEdgeConstraints(mtids) || !applyVertConstraint() || !applyMinMax(mtids, msg)) return false;
            #endregion

            #region optionals

            rmr.Set(CM2Interop.CM2RemeshCLI.Settings.ESFR_PRESERVE_BIT, true);
            rmr.Set(CM2Interop.CM2RemeshCLI.Settings.ESFR_PATCH_DEGREES, Settings.PatchAngleTol);
            #endregion

            #endregion rmr:good
            #region remesh
            if (!rmr.RunSafe())
            {
                msg?.Update("Error re-triangulating");
                return false;
            }
            ECode = rmr.GetError();
            WCode = rmr.GetWarning();
            msg?.Update(ECode != 0 ? CM2Interop.CM2RemeshCLI.ErrMsg(ECode) + "\n" : "");
            msg?.Update(WCode != 0 ? CM2Interop.CM2RemeshCLI.WarMsg(WCode) + "\n" : "");
            // On this warning the engine's cancel state is cleared so the next run can start, and
            // the result is discarded.
            if (WCode == -10)
            {
                rmr.ClearCancel();
                return false;
            }
            // check_error may run the engine a second time. Its result decides whether the run
            // carries on to read the mesh.
            if (!check_error(out var retval, msg))
                return retval;
            #endregion

            // The output is read only after any retry, so it reflects the last engine pass.
            GetMesh(rmr, out _omts, out _opts);

            Colr2Idx = GetColr2Idx(Idx2Colr, rmr, out string cmsg);
            msg?.Update(cmsg);

            return _opts != null && _omts != null;
        }

        /// <summary>
        /// Validates the input and converts it into the engine's flat cell and point lists. Reset
        /// drops every constraint and setting left from a previous run before the new mesh is
        /// loaded. Returns null on failure.
        /// </summary>
        protected CM2Interop.CM2RemeshCLI init(Messenger msg = null)
        {
            if (!Misc.CommonChecks(IMTs, IPts, Settings, msg, out var m2cs, out var p2cs))
                return null;

            var rmr = Remesher;
            if (rmr == null) return null;
            #region meshdef
            rmr.Reset();//clean all
            rmr.Set(CM2Interop.CM2RemeshCLI.MeshDef.IN_SCELL, m2cs);
            rmr.Set(CM2Interop.CM2RemeshCLI.MeshDef.IN_PTLIST, p2cs);
            #endregion

            return rmr;
        }

        /// <summary>
        /// Assigns retry's result to retval and returns that same value. run therefore continues on
        /// true and returns retval on false.
        /// </summary>
        protected virtual bool check_error(out bool retval, Messenger msg = null) =>
            retval = retry(msg);

        /// <summary>
        /// Returns true when no retry applies. With Retry on and error code -108, it runs the
        /// engine again with the preserve bit cleared, and returns false if that pass fails or hits
        /// warning -10.
        /// </summary>
        protected virtual bool retry(Messenger msg = null)
        {
            var rmr = Remesher;
            if (rmr == null || Settings == null) return false;

            if (Settings.Retry)
            {
                var code = ECode;
                if (code == -108)
                {
                    msg?.Update("Retry: Merging vertices within relative tolerance\n");
                    rmr.Set(CM2Interop.CM2RemeshCLI.Settings.ESFR_PRESERVE_BIT, false);
                    // Progress is reset before the second RunSafe so it starts from zero.
                    rmr.ResetProrgess();
                    if (!rmr.RunSafe())
                    {
                        msg?.Update("Error re-triangulating");
                        return false;
                    }
                    ECode = rmr.GetError();
                    WCode = rmr.GetWarning();
                    msg?.Update(ECode != 0 ? CM2Interop.CM2RemeshCLI.ErrMsg(ECode) + "\n" : "");
                    msg?.Update(WCode != 0 ? CM2Interop.CM2RemeshCLI.WarMsg(WCode) + "\n" : "");
                    if (WCode == -10)
                    {
                        rmr.ClearCancel();
                        return false;
                    }
                }

            }
            return true;
        }

        // ==========================================================
        // mtids
        protected virtual bool target_mtids(out List<int> mtids)
        {
            mtids = new List<int>();
            // The && stops at the first step that fails, so pathologies are not added when the
            // near-degenerate search fails.
            return include_neardegen(mtids) && include_pathology(mtids);
        }

        protected virtual bool include_neardegen(List<int> mtids)
        {
            if (mtids == null || Settings == null) return false;
            // With degenerate remeshing off, no ids are added and this step still counts as
            // success.
            if (!Settings.RemeshDegenerate) return true;

            // Fixed tolerances: a length tolerance of 0.01, an aspect tolerance of 35, and an area
            // tolerance of -1.
            var near_degen = NearDegenerateTriangleFinder.Get(IMTs, IPts, len_tol: 0.01,
            asp_tol: 35, abs_area_tol: -1);
            if (near_degen != null)
                mtids.AddRange(near_degen);
            return near_degen != null;
        }

        protected virtual bool include_pathology(List<int> mtids)
        {
            // A null Pathologies list fails this step even when pathological remeshing is off.
            if (Pathologies == null || Settings == null) return false;
            if (Settings.RemeshPathological)
                mtids.AddRange(Pathologies);
            return true;
        }

        // ==========================================================
        // constraints
        protected virtual bool applyFaceConstraints(IEnumerable<int> mtids = null)
        {
            var rmr = Remesher;
            if (!Misc.CommonChecks(rmr, Settings)) return false;
            if (Settings.FullRemesh) return true;

            // apply facet constraints
            List<uint> fcs = null;
            if (Settings.AutoFaceConstraints)
            {
                if (!DetermineAutoFaceConstraints(mtids, out fcs))
                    return false;
            }
            else
                fcs = effective_face_constraints();

            // A null list is passed through when FaceConstraints is null.
            rmr.Set(CM2Interop.CM2RemeshCLI.MeshDef.IN_FCID, fcs);// sets Face_Constraint_Index
            return true;
        }

        protected virtual List<uint> effective_face_constraints()
        {
            return FaceConstraints == null || IMTs == null ? null : FaceConstraints.Where(
                f => IMTs.IsValidIndex(f)).Select(f => (uint)f).ToList();
        }

        /// <summary>
        /// Grows mtids outward by DepthOfNeighbour rings and marks every other triangle as fixed.
        /// With 10 triangles and {2} grown to {1,2,3}, fcs holds the other 7 ids. It fails when all
        /// triangles or none would be fixed.
        /// </summary>
        public virtual bool DetermineAutoFaceConstraints(IEnumerable<int> mtids, out List<uint> fcs)
        {
            fcs = null;
            if (mtids == null ||
                IMTs == null || Settings == null) return false;
            mtids = MeshUtility.Tri.FindConnectedByDepth(mtids, Settings.DepthOfNeighbour, IMTs, null, null);
            fcs = Enumerable.Range(0, IMTs.Count).Except(
                mtids).Select(mtid => (uint)mtid).ToList();
            return fcs != null && fcs.Count > 0 && fcs.Count < IMTs.Count;
        }

        /// <summary>
        /// True only when the distinct valid ids cover every triangle. Duplicates and out-of-range
        /// ids do not count.
        /// </summary>
        public bool AllFacesConstrained =>
            IMTs != null && FaceConstraints != null &&
            FaceConstraints.Any() &&
            FaceConstraints.Where(f => IMTs.IsValidIndex(f)).Distinct().Count() == IMTs.Count;

        /// <summary>
        /// In auto mode the soft edges and the exclusion set come from patch boundaries and hard
        /// edges stay null. Otherwise the soft and hard lists come from the fields. All three lists
        /// are always written, so a null clears that input for this run.
        /// </summary>
        protected virtual bool applyEdgeConstraints(IEnumerable<int> mtids = null)
        {
            var rmr = Remesher;
            if(!Misc.CommonChecks(rmr, Settings)) return false;

            List<uint> ses = null, hes = null, exs = null;

            // apply edge constraints
            if (Settings.AutoEdgeConstraints)
            {
                if (!DetermineAutoEdgeConstraints(out ses, out exs, mtids)) return false;
            }
            else
            {
                ses = effective_soft_edge_constraints();
                hes = effective_hard_edge_constraints();
            }

            rmr.Set(CM2Interop.CM2RemeshCLI.MeshDef.IN_SE, ses);// sets Soft_Edge_Index
            rmr.Set(CM2Interop.CM2RemeshCLI.MeshDef.IN_HE, hes);// sets Hard_Edge_Index
            rmr.Set(CM2Interop.CM2RemeshCLI.MeshDef.IN_EXS, exs);// sets Exclude_Set

            return true;
        }

        /// <summary>
        /// Finds patch boundary edges at PatchAngleTol degrees. Unless StrictEdgeConstraints is
        /// set, it also removes the edges of the given triangles, so those edges stay free to
        /// change; the removed edges are returned as exc_vids.
        /// </summary>
        public virtual bool DetermineAutoEdgeConstraints(out List<uint> inc_vids, out List<uint> exc_vids,
            IEnumerable<int> exc_es_from_mtids = null)
        {
            inc_vids = null;
            exc_vids = null;
            if (Settings == null) return false;

            HashSet<(int, int)> exc_es = null;
            if (!Settings.StrictEdgeConstraints)//-> mto!=mts
                exc_es = MeshUtility.Edge.UniqueEdges(IMTs.SubSet(exc_es_from_mtids), 0);

            return SerializedPatchEdges(IMTs, IPts, Settings.PatchAngleTol, out inc_vids,
                out exc_vids, exc_es);
        }

        /// <summary>
        /// Returns the patch edges and the exclusions as flat vertex-id lists. Each edge becomes
        /// two consecutive entries, the form that ColrToEdge reads back. Success depends only on
        /// the included list.
        /// </summary>
        public static bool SerializedPatchEdges(IList<IndexTriangle> mts, IList<Point3D> pts,
            double deg, out List<uint> inc_vids, out List<uint> exc_vids,
            IEnumerable<(int, int)> exclude = null)
        {
            inc_vids = null;
            exc_vids = null;

            if (!PatchEdges(mts, pts, deg, out var pes, exclude)) return false;

            int[] _inc_vids = pes.Serialize();// serialised incl edges
            inc_vids = _inc_vids?.Select(vid => (uint)vid).ToList();
            int[] _exc_vids = exclude.Serialize();
            exc_vids = _exc_vids?.Select(vid => (uint)vid).ToList();
            return inc_vids != null;
        }

        public static bool PatchEdges(IList<IndexTriangle> mts,
            IList<Point3D> pts, double deg, 
            out HashSet<(int, int)> pes, IEnumerable<(int, int)> exclude = null)
        {
            pes = null;
            if (mts == null || pts == null) return false;
            var cm = new ControlMesh(mts, pts, false);
            return PatchEdges(cm, deg, out pes, exclude);
        }

        public static bool PatchEdges(ControlMesh cm, double deg,
            out HashSet<(int, int)> pes, IEnumerable<(int, int)> exclude = null)
        {
            // Edges in exclude are removed from the boundary set, and invalid pairs in exclude are
            // skipped.
            pes = cm == null ? null : cm.PatchEdges(deg);
            if(pes == null) return false;
            if (exclude != null)
                foreach (var e in exclude)
                    if(!e.IsInvalid())
                        pes.Remove(e);
            return true;
        }

        /// <summary>
        /// Collects the contour edges of each colour group whose key is at least 0, then removes
        /// excluded edges. A colour boundary edge shared by two groups is stored once, because pes
        /// is a set.
        /// </summary>
        public static bool PatchEdges(IList<IndexTriangle> mts,
            KeyedHashset<int, int> colr2idx, out HashSet<(int, int)> pes,
            IEnumerable<(int, int)> exclude = null)
        {
            pes = null;
            if (mts == null || colr2idx == null) return false;

            pes = new HashSet<(int, int)>();
            // The same ces set is passed by ref for every colour group, and only its valid edges
            // are copied into pes.
            HashSet<(int, int)> ces = default;
            var lst_idx = colr2idx.Where(
                    kv => kv.Value != null && kv.Key >= 0);
            foreach (var idx in lst_idx)
                if (MeshUtility.Edge.GetContourEdges(mts.SubSet(idx.Value), ref ces))
                    foreach (var ce in ces.Where(ce => !ce.IsInvalid()))
                        pes.Add(ce);

            if (exclude != null)
                foreach (var exc in exclude.Where(exc=>!exc.IsInvalid()))
                    pes.Remove(exc);

            return pes != null;
        }

        /// <summary>
        /// Deduplicates the pairs with UniqueEdges, then flattens them into a vertex-id list for
        /// the engine.
        /// </summary>
        protected virtual List<uint> effective_soft_edge_constraints()
        {
            if (SoftEdgeConstraints == null) return null;
            var vids = MeshUtility.Edge.UniqueEdges(SoftEdgeConstraints).Serialize();
            return vids?.Select(v => (uint)v).ToList();
        }
        protected virtual List<uint> effective_hard_edge_constraints()
        {
            if (HardEdgeConstraints == null) return null;
            var vids = MeshUtility.Edge.UniqueEdges(HardEdgeConstraints).Serialize();
            return vids?.Select(v => (uint)v).ToList();
        }


        /// <summary>
        /// Same pattern as the face and edge steps: auto or manual vertex ids are chosen, then
        /// written even when null.
        /// </summary>
        protected virtual bool applyVertConstraint()
        {
            var rmr = Remesher;
            if (!Misc.CommonChecks(rmr, Settings)) return false;

            List<uint> vids = null;
            if (Settings.AutoVertConstraints)
            {
                if(!DetermineAutoVertConstraint(out vids)) return false;
            }
            else vids = effective_vert_constraints();

            rmr.Set(CM2Interop.CM2RemeshCLI.MeshDef.IN_CLID, vids);//sets Constraint_Loopset_Index
            return true;
        }

        /// <summary>
        /// Uses the endpoints of every colour boundary edge, each vertex once. Edges (1,2) and
        /// (2,5) give {1,2,5}. Colour groups come from inverting Idx2Colr.
        /// </summary>
        public virtual bool DetermineAutoVertConstraint(out List<uint> vids)
        {
            vids = null;
            if (!PatchEdges(IMTs, Idx2Colr?.InverseMap(), out var pes)) return false;
            vids = pes.SelectMany(
                ce => new uint[] { (uint)ce.Item1, (uint)ce.Item2 }).Distinct().ToList();
            return vids != null;
        }
        protected virtual List<uint> effective_vert_constraints()
        {
            if (VertConstraints == null || IPts == null) return null;
            var pvs = VertConstraints.Where(v => IPts.IsValidIndex(v));
            return pvs?.Select(v => (uint)v).ToList();
        }

        // ==========================================================
        // minmax
        protected virtual bool applyMinMax(IList<int> mtids = null, Messenger msg = null)
        {
            var rmr = Remesher;
            if (!Misc.CommonChecks(rmr, Settings)) return false;

            var min_h = Settings.MinH;
            var max_h = Settings.MaxH;
            if (Settings.AutoResolution &&
                !DetermineAutoMinMax(out min_h, out max_h, mtids, msg)) 
                return false;
            msg?.Update("MinL = " + min_h + " MaxL = " + max_h + "\n");
            rmr.Set(CM2Interop.CM2RemeshCLI.Settings.MIN_LENGTH_D, min_h);
            rmr.Set(CM2Interop.CM2RemeshCLI.Settings.MAX_LENGTH_D, max_h);
            // whether to override the isotropic Metrics defaults.
            rmr.Set(CM2Interop.CM2RemeshCLI.MeshDef.IN_METRIC, effective_metrics());
            return true;
        }
        /// <summary>
        /// Measures minimum lengths on the target triangles when not doing a full remesh and some
        /// targets exist; otherwise it measures the whole mesh. The bound scales with
        /// RelativeResolution over IPts, and the maximum length is left unlimited.
        /// </summary>
        public virtual bool DetermineAutoMinMax(out double min_h, out double max_h,
            IList<int> mtids = null, Messenger msg = null)
        {
            min_h = double.NaN; max_h = double.NaN;
            if (Settings == null) return false;
            var mts = !Settings.FullRemesh &&
                mtids != null && mtids.Count > 0 ?
                IMTs.SubSet(mtids) : IMTs;
            _minhLowerBound =
                RemeshSettings.GetSize(IPts, Settings.RelativeResolution);
            min_h = Metric.GetRemeshSize(Metric.LengthType.Min,
                mts, IPts, _minhLowerBound, msg);
            max_h = double.MaxValue;
            return true;
        }
        protected virtual List<double> effective_metrics() =>
            Metrics == null || IPts == null ? null : Metrics.Take(IPts.Count).ToList();

        public RemeshSettings Settings { get; protected set; }

        /// <summary>
        /// Created on first access: the engine from Settings when it has one, otherwise a new
        /// engine. The result is then cached in _rmr.
        /// </summary>
        public CM2Interop.CM2RemeshCLI Remesher =>
            _rmr ?? (_rmr = Settings?.Remesher != null ?
                Settings.Remesher : new CM2Interop.CM2RemeshCLI());

        /// <summary>
        /// Maps each input colour to the output faces that carry it. Input face 0 with colour 5 and
        /// engine colour 2 makes engine colour 2 map to 5; output face 7 with engine colour 2 then
        /// lands in res[5]. It returns null when the input key count and the engine's per-face list
        /// differ in length.
        /// </summary>
        public static KeyedHashset<int, int> GetColr2Idx(KeyedHashset<int, int> idx2colr,
            CM2Interop.CM2RemeshCLI rmr, out string msg)
        {
            msg = "";
            if (idx2colr == null || rmr == null)
            {
                msg += "null idx2colr or rmr\n";
                return null;
            }

            var cs = new List<uint>();
            rmr.Get(CM2Interop.CM2RemeshCLI.MeshDef.OUT_R2MC, cs);//original colour for each face

            if (idx2colr.Keys.Count != cs.Count)
            {
                msg += "idx2colr.Keys.Count != fcs_in.Count\n";
                return null;
            }

            // step 1: map in-b-out colours: 
            var colr2colr = new KeyedHashset<uint, int>();

            // iterate IN colours (Red)
            foreach (var in_idx2colr in idx2colr)//<int, HashSet<int>>
            {
                // get index and original colour
                var in_idx = in_idx2colr.Key;
                var in_rcs = in_idx2colr.Value;
                // Faces with no colours, or with an index outside the engine list, add no mapping.
                if (in_rcs == null || !cs.IsValidIndex(in_idx)) continue;
                var in_ocs = cs[in_idx];

                // map original to red colours
                foreach (var in_rc in in_rcs) colr2colr.Add(in_ocs, in_rc);
            }

            #region cs_out: iterate (Rainbow colour)
            var cs_out = new List<uint>();
            rmr.Get(CM2Interop.CM2RemeshCLI.MeshDef.OUT_RMC, cs_out);//original colour for each face

            var res = new KeyedHashset<int, int>();
            for (int oi = 0; oi < cs_out.Count; oi++)
            {
                var ocs = cs_out[oi];
                // face not belongs to contigous patches before remeshing
                if (!colr2colr.TryGetValue(ocs, out var oas))
                    colr2colr.TryGetValue(uint.MaxValue, out oas);
                if (oas == null) res.Add(-1, oi);
                else foreach (var oa in oas)
                        res.Add(oa, oi);
            }
            #endregion

            return res;
        }

        /// <summary>
        /// Pairs each input soft edge with the engine colour assigned to it.
        /// </summary>
        public static KeyedHashset<int, (int, int)> Colr2EdgeIn(
            CM2Interop.CM2RemeshCLI rmr)
        {
            if (rmr == null) return null;

            #region common
            var m2rc = new List<uint>();
            rmr.Get(CM2Interop.CM2RemeshCLI.MeshDef.OUT_E2RC, m2rc);//original colour for each input edge

            var nes = new List<uint>();
            rmr.Get(CM2Interop.CM2RemeshCLI.MeshDef.IN_SE, nes);
            #endregion

            return ColrToEdge(m2rc.Select(colr=>(int)colr).ToArray(), nes.Select(e=>(int)e).ToArray());
        }

        /// <summary>
        /// Same pairing for the output soft edges, using the engine's output edge colours.
        /// </summary>
        public static KeyedHashset<int, (int, int)> Colr2EdgeOut(
            CM2Interop.CM2RemeshCLI rmr)
        {
            if (rmr == null) return null;

            var m2rc = new List<uint>();
            rmr.Get(CM2Interop.CM2RemeshCLI.MeshDef.OUT_RE2C, m2rc);//original colour for each output edge

            var nes = new List<uint>();
            rmr.Get(CM2Interop.CM2RemeshCLI.MeshDef.OUT_SE, nes);

            return ColrToEdge(m2rc.Select(colr=>(int)colr).ToArray(), 
                nes.Select(e=>(int)e).ToArray());
        }

        /// <summary>
        /// Needs exactly one colour per vertex pair. Colours {0,1} with ses {4,1,2,3} give colour 0
        /// the edge 4–1 and colour 1 the edge 2–3, each in ordered form. Invalid edges are skipped.
        /// </summary>
        public static KeyedHashset<int, (int, int)> ColrToEdge(
            IList<int> colrs, IList<int> ses)
        {
            if (colrs == null || ses == null || colrs.Count != ses.Count / 2)
                return null;

            var res = new KeyedHashset<int, (int, int)>();
            for (int c = 0, s = 0; c < colrs.Count && s < ses.Count; c++)
            {
                var e = MeshUtility.Edge.Ordered(ses[s++], ses[s++]);
                if (!e.IsInvalid()) res.Add(colrs[c], e);
            }
            return res;
        }

        /// <summary>
        /// Maps each input soft edge to the output soft edges that share its engine colour. Input
        /// edges whose colour has no output edges are left out.
        /// </summary>
        public static KeyedHashset<(int, int), (int, int)> GetEdgeMap(
            CM2Interop.CM2RemeshCLI rmr, out string msg)
        {
            msg = "";
            var res = Colr2EdgeOut(rmr);
            if (res == null) return null;

            #region common
            var m2rc = new List<uint>();
            rmr.Get(CM2Interop.CM2RemeshCLI.MeshDef.OUT_E2RC, m2rc);//original colour for each input edge

            var nes = new List<uint>();
            rmr.Get(CM2Interop.CM2RemeshCLI.MeshDef.IN_SE, nes);

            if (m2rc == null || nes == null || m2rc.Count != nes.Count / 2) return null;
            #endregion

            var re_ses = new KeyedHashset<(int, int), (int, int)>();
            // s advances twice per pass, so c walks colours while s walks vertex pairs in step.
            for (int c = 0, s = 0; c < m2rc.Count && s < nes.Count; c++)
            {
                var e = MeshUtility.Edge.Ordered((int)nes[s++], (int)nes[s++]);
                if (!e.IsInvalid())
                {
                    var key = (int)m2rc[c];
                    if (res.TryGetValue(key, out var _vs))
                        re_ses.Add(e, _vs);
                }
            }

            return re_ses;
        }

        /// <summary>
        /// Reads the result back from the engine's cell and point lists. Points come as x,y,z
        /// triples, and triangles whose vertex ids fall outside the point list are dropped.
        /// </summary>
        public static void GetMesh(CM2Interop.CM2RemeshCLI rmr,
            out List<IndexTriangle> mts, out List<Point3D> pts)
        {
            mts = null; pts = null;
            if (rmr == null) return;

            var m2c = new List<uint>();
            rmr.Get(CM2Interop.CM2RemeshCLI.MeshDef.IN_SCELL, m2c);

            var p2c = new List<double>();
            rmr.Get(CM2Interop.CM2RemeshCLI.MeshDef.IN_PTLIST, p2c);

            pts = new List<Point3D>();
            for (int i = 0; i < p2c.Count; i += 3)
                pts.Add(new Point3D(p2c[i], p2c[i + 1], p2c[i + 2]));

            mts = new List<IndexTriangle>();
            for (int i = 0; i < m2c.Count; i += 3)
            {
                var v1 = (int)m2c[i + 0];
                var v2 = (int)m2c[i + 1];
                var v3 = (int)m2c[i + 2];
                if (pts.IsValidIndex(v1, v2, v3))
                    mts.Add(new IndexTriangle(v1, v2, v3));
            }
        }

        public class X
        {
        }
    }
}

/*
 * Wraps a surface remesher. The plain retriangulation path centres the input points, runs the
 * mesher, moves the output back and then cleans up the result. RemeshX splits the input into
 * disjoint triangle patches and remeshes each patch with its own colour map. A patch whose run
 * fails keeps its input, and the pieces are then merged and cleaned up, which records vertex and
 * face maps. RemeshColouredX and PatchAngleLimitBreaker choose automatic edge constraints in other
 * ways: the first adds edges between colour patches and keeps them to lower the minimum size,
 * while the second includes angle-based patch edges and excludes every other edge. CM2RemeshStats
 * reads counts and settings back from the mesher object.
 */
using CM2Interop;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CM2Util
{
    public static class RemeshExtension
    {
        /// <summary>
        /// A null rmr gives false, because the inner call returns false for null. The &amp;&amp;
        /// also skips the cleanup when retriangulation fails, so the outputs then stay null. On
        /// success the output triangles and points are copied to arrays, cleaned up, and the colour
        /// map comes back in colr2idx.
        /// </summary>
        public static bool Retriangulate(
            this Remesh rmr,
            out List<IndexTriangle> omts,
            out List<Point3D> opts,
            out KeyedHashset<int, int> colr2idx,
            Misc.UpdateProgressCallBack pcb = null,
            Messenger msg = null)
        {
            // Out parameters must be assigned before returning, even when the call below fails.
            omts = null;
            opts = null;
            colr2idx = null;

            return rmr.Retriangulate() 
                && Repair.BasicCleanUp(rmr.OMTs?.ToArray(), out omts, rmr.OPts?.ToArray(), out opts, rmr.Idx2Colr, out colr2idx, msg, true, true, true);
        }
        public static bool Retriangulate(
            this Remesh rmr,
            Misc.UpdateProgressCallBack pcb = null,
            Messenger msg = null)
        {
            if (rmr == null) return false;

            // Shifts the input points by their bounding-box centre with sign -1 before meshing,
            // and shifts the output points back with sign +1. The mesher then sees coordinates
            // near the origin, while the result keeps its original placement.
            var c = Misc.GetBoundingBoxCentre(rmr.IPts);
            rmr.TranslateIPts(c, -1);
            if (!rmr.Run(msg)) return false;
            rmr.TranslateOPts(c, 1);

            // Even after a successful run, returns false when the progress callback reports an
            // abort at this point.
            return !Misc.Abort(pcb, -1, "Cleaning up...");
        }
    }
    public class RemeshX : Remesh
    {
        /// <summary>
        /// Vertex and face index maps from the final BasicCleanUp in Run. They stay unchanged when
        /// Run returns before that call.
        /// </summary>
        public int[] CleanUpV2V;
        public Dictionary<int, int> CleanUpF2F;
        public RemeshX(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, RemeshSettings rset) : base(mts, pts, rset) { }

        public override Remesh Create(
            IEnumerable<IndexTriangle> mts,
            IEnumerable<Point3D> pts,
            RemeshSettings rset)
        {
            return new RemeshX(mts, pts, rset);
        }
        public override bool Run(Messenger msg = null)
        {
            List<List<int>> dcis; 
            // Groups the triangle indices of IMTs into disjoint connected sets. Only the out list
            // is used, and getting no sets means there is nothing to mesh.
            _ = MeshUtility.Tri.FindDisjoint(IMTs, out dcis);
            if (dcis == null || dcis.Count == 0) return false;
            
            // With one patch, meshes in place and cleans _omts and _opts. The colour map comes
            // from the inverse of Colr2Idx and is written back to Colr2Idx.
            if (dcis.Count == 1) 
                return run(msg) &&
                    Repair.BasicCleanUp(
                        _omts, out _omts,
                        _opts, out _opts,
                        Colr2Idx?.InverseMap(0), out Colr2Idx,
                        out CleanUpV2V, out CleanUpF2F, msg);

            var cmss = new List<Tuple<IList<IndexTriangle>, IList<Point3D>, KeyedHashset<int,int>>>();
            msg?.Update("Number of disjoint patches: " + dcis.Count + "\n");
            // Each non-empty patch becomes a sub-remesher. A missing colour map is filled with a
            // default one sized to the patch. A patch is skipped when its triangle count and
            // colour count disagree.
            foreach (var dci in dcis)
                if (dci == null || dci.Count == 0) continue;
                else if (GetSubset(this, dci) is RemeshX tmpr &&
                    (tmpr.Idx2Colr ?? (tmpr.Idx2Colr = Misc.IdxToColour(dci.Count))) != null &&
                        tmpr.IMTs.Count == tmpr.Idx2Colr.Count)
                {
                    // A failed run keeps the patch's input triangles, points and colours, so the
                    // merged mesh still covers that patch. After a successful run the colours come
                    // from the sub-result's Colr2Idx. Failing that, the old Idx2Colr is used when
                    // the output has the same triangle count. Otherwise the patch is left out: for
                    // example, 40 input triangles remeshed to 55 with no Colr2Idx give 55 ≠ 40, so
                    // the patch is dropped.
                    if (!tmpr.run(msg))
                        cmss.Add(new(tmpr.IMTs.ToArray(), tmpr.IPts.ToArray(), tmpr.Idx2Colr));
                    else if ((tmpr.Colr2Idx != null ? tmpr.Idx2Colr = Misc.IdxToColour(tmpr.Colr2Idx)
                        : tmpr.OMTs.Count == tmpr.Idx2Colr.Count ? tmpr.Idx2Colr :
                        null) != null)
                        cmss.Add(new(tmpr.OMTs.ToArray(), tmpr.OPts.ToArray(), tmpr.Idx2Colr));
                }
            
            // Joins the collected patches into one mesh and colour list. A single BasicCleanUp
            // then sets Colr2Idx and the vertex and face maps.
            Misc.Concat(cmss, out _omts, out _opts, out var clrs);
            return Repair.BasicCleanUp(
                _omts, out _omts,
                _opts, out _opts,
                clrs, out Colr2Idx,
                out CleanUpV2V, out CleanUpF2F, msg);
        }
    }
    public class RemeshColouredX : RemeshX
    {
        /// <summary>
        /// Patch-boundary edges that the last DetermineAutoEdgeConstraints call found from the
        /// colour map. DetermineAutoMinMax uses their lengths, so it sees them only when it is
        /// called afterwards.
        /// </summary>
        protected IEnumerable<(int ida, int idb)> edgesForSizing;
        public RemeshColouredX(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, RemeshSettings rset) : base(mts, pts, rset) { }
        public override Remesh Create(
            IEnumerable<IndexTriangle> mts, 
            IEnumerable<Point3D> pts, 
            RemeshSettings rset)
        {
            return new RemeshColouredX(mts, pts, rset);
        }
        /// <summary>
        /// In auto mode no soft edges are set, and the exclusion list comes from
        /// DetermineAutoEdgeConstraints. In manual mode the soft and hard edges come from the
        /// effective constraint lists, and nothing is excluded. All three lists are passed to the
        /// mesher even when they are null.
        /// </summary>
        protected override bool applyEdgeConstraints(IEnumerable<int> mtids = null)
        {
            var rmr = Remesher;
            if (!Misc.CommonChecks(rmr, Settings)) return false;

            List<uint> incse = null, incve = null, excve = null;
            if (Settings.AutoEdgeConstraints)
            {
                if (!DetermineAutoEdgeConstraints(out incve, out excve, mtids)) return false;
            }                
            else
            {
                incse = effective_soft_edge_constraints();
                incve = effective_hard_edge_constraints();
            }

            rmr.Set(CM2RemeshCLI.MeshDef.SK_ON_EDGES, incse);
            rmr.Set(CM2RemeshCLI.MeshDef.INC_EDGES, incve);
            rmr.Set(CM2RemeshCLI.MeshDef.EXC_EDGES, excve);

            return true;
        }
        public override bool DetermineAutoEdgeConstraints(out List<uint> inc_vids, out List<uint> exc_vids, IEnumerable<int> exc_es_from_mtids = null)
        {
            inc_vids = null;
            exc_vids = null;
            if (!determineAutoEdgeConstraints(out var sec, exc_es_from_mtids: exc_es_from_mtids)) return false;
            // Second edge source: edges between differently coloured triangle groups, found by
            // grouping triangles through the inverse of Idx2Colr.
            if (!PatchEdges(IMTs, Idx2Colr?.InverseMap(0), out var pes)) return false;

            // Merges angle-based and colour-boundary edges and drops duplicates; for example,
            // {(1,2),(2,3)} and {(2,3),(4,5)} give three edges. The vertex ids are then cast to
            // uint for the mesher, and exc_vids stays null.
            inc_vids = sec.Concat(pes).Distinct().Serialize()?.Select(vid => (uint)vid).ToList();
            edgesForSizing = pes;
            return inc_vids != null;
        }
        protected virtual bool determineAutoEdgeConstraints(out HashSet<(int, int)> pes, IEnumerable<int> exc_es_from_mtids = null)
        {
            pes = null;
            if (Settings == null) return false;
            HashSet<(int, int)> exes = null;
            // Unless strict mode is on, the edges of the triangles listed in exc_es_from_mtids go
            // to PatchEdges as exclusions. Strict mode passes no exclusions.
            if (!Settings.StrictEdgeConstraints)
                exes = MeshUtility.Edge.UniqueEdges(IndexExtension.SubSet(IMTs, exc_es_from_mtids), 0);
            return PatchEdges(IMTs, IPts, Settings.PatchAngleTol, out pes, exes);
        }
        public override bool DetermineAutoMinMax(out double min_h, out double max_h, IList<int> mtids = null, Messenger msg = null)
        {
            // Keeps the base result but lowers min_h to the shortest patch-boundary edge, then
            // raises it to at least 0.1. For example, a base value of 2.0 with a shortest edge of
            // 0.5 gives 0.5, while a shortest edge of 0.03 gives 0.03 and then 0.1. These
            // adjustments run even when the base call failed.
            var b = base.DetermineAutoMinMax(out min_h, out max_h, mtids, msg);
            var dts = MeshUtility.Edge.EdgeLength(edgesForSizing, IPts);
            if (dts != null && dts.Any())
            {
                var lb = dts.Min();
                min_h = lb < min_h ? lb : min_h;
            }
            min_h = Math.Max(0.1, min_h);
            return b;
        }
    }
    public class PatchAngleLimitBreaker : RemeshX
    {
        public PatchAngleLimitBreaker(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, RemeshSettings rset) : base(mts, pts, rset) { }
        public override Remesh Create(
            IEnumerable<IndexTriangle> mts,
            IEnumerable<Point3D> pts,
            RemeshSettings rset)
        {
            return new PatchAngleLimitBreaker(mts, pts, rset);
        }
        /// <summary>
        /// Builds a control mesh and splits its edges into two groups. Angle-based patch edges
        /// become included constraints, and every other edge in the edge-to-face map becomes
        /// excluded. Success depends only on the included list being produced.
        /// </summary>
        public override bool DetermineAutoEdgeConstraints(out List<uint> inc_vids, out List<uint> exc_vids, IEnumerable<int> exc_es_from_mtids = null)
        {
            inc_vids = null;
            exc_vids = null;
            if (Settings == null) return false;

            HashSet<(int, int)> exes = null;
            if (!Settings.StrictEdgeConstraints)
                exes = MeshUtility.Edge.UniqueEdges(IndexExtension.SubSet(IMTs, exc_es_from_mtids), 0);

            var cm = new ControlMesh(IMTs, IPts);
            if (!PatchEdges(cm, Settings.PatchAngleTol, out var pes, exes)) return false;
            var es = cm.E2FMap?.Keys.Except(pes);

            inc_vids = pes.Serialize()?.Select(vid => (uint)vid).ToList();
            exc_vids = es.Serialize()?.Select(vid => (uint)vid).ToList();
            return inc_vids != null;
        }
    }
    /// <summary>
    /// Plain snapshot of a CM2 remesher's mesh sizes and settings, filled by GetProps.
    /// </summary>
    public class CM2RemeshStats
    {
        /// <summary>
        /// Counts come from flat lists: face lists hold three indices per face, edge lists hold two
        /// per edge, and the vertex list holds three coordinates per vertex. Face and edge
        /// constraint lists are counted entry by entry.
        /// </summary>
        public int N_Fs;
        public int N_H_Fs;
        public int N_FCs_In;
        public int N_FCs_Out;
        public int N_H_Es;
        public int N_Sk_Es_In;
        public int N_Sk_Es_Out;
        public int N_Sk_ECs_In;
        public int N_Sk_ECs_Out;
        public int N_Ex_Es;
        public int N_Vs;
        public int N_H_Vs;
        public int N_Ex_Vs;

        public double Angle;
        public double Min_H;
        public double Max_H;
        public double Target_H;
        public double Max_Grad_1D;
        public double Max_Grad_2D;
        public double Max_Chordal_Err;
        public double Fix_Tol;
        public double Optim_Tol;
        public double Strain_Tol;
        public double Shape_Qual_W;
        public double L_Upper_Bound;

        public bool Remesh;
        public bool Init_Cleanup;
        public bool Init_Notch_Closing;
        public bool Closed_Manifold;
        public bool Force_Even;
        public bool Node_Smoothing;
        public bool Node_Inserting;
        public bool Node_Removing;
        public bool Shell_Remeshing;
        public bool Final_Optim;

        public int Node_Limit;
        public int Optim_Level;

        /// <summary>
        /// Returns null for a null remesher. One integer list is reused for every index query, so
        /// each count reflects what that Get call leaves in it; for example, 12 ids under MT_IDXS
        /// give 4 faces. Vertices use a separate list of doubles, and the settings are read by ref
        /// straight into the fields.
        /// </summary>
        public static CM2RemeshStats GetProps(CM2RemeshCLI rmr) {

            if (rmr == null) return null;

            var props = new CM2RemeshStats();
            var bs = new List<uint>();
            var ds = new List<double>();

            rmr.Get(CM2RemeshCLI.MeshDef.MT_IDXS, bs); props.N_Fs = bs.Count / 3;
            rmr.Get(CM2RemeshCLI.MeshDef.INC_MT_IDXS, bs); props.N_H_Fs = bs.Count / 3;
            rmr.Get(CM2RemeshCLI.MeshDef.SK_INC_FCS, bs); props.N_FCs_In = bs.Count;
            rmr.Get(CM2RemeshCLI.MeshDef.SK_EXC_FCS, bs); props.N_FCs_Out = bs.Count;
            rmr.Get(CM2RemeshCLI.MeshDef.INC_EDGES, bs); props.N_H_Es = bs.Count / 2;
            rmr.Get(CM2RemeshCLI.MeshDef.SK_ON_EDGES, bs); props.N_Sk_Es_In = bs.Count / 2;
            rmr.Get(CM2RemeshCLI.MeshDef.SK_OFF_EDGES, bs); props.N_Sk_Es_Out = bs.Count / 2;
            rmr.Get(CM2RemeshCLI.MeshDef.EXC_EDGES, bs); props.N_Ex_Es = bs.Count / 2;
            rmr.Get(CM2RemeshCLI.MeshDef.SK_ON_EDGE_CONS, bs); props.N_Sk_ECs_In = bs.Count;
            rmr.Get(CM2RemeshCLI.MeshDef.SK_OFF_EDGE_CONS, bs); props.N_Sk_ECs_Out = bs.Count;
            rmr.Get(CM2RemeshCLI.MeshDef.VERTS, ds); props.N_Vs = ds.Count / 3;
            rmr.Get(CM2RemeshCLI.MeshDef.INC_VERTS, bs); props.N_H_Vs = bs.Count;
            rmr.Get(CM2RemeshCLI.MeshDef.EXC_VERTS, bs); props.N_Ex_Vs = bs.Count;
            rmr.Get(CM2RemeshCLI.Settings.ANGLE, ref props.Angle);
            rmr.Get(CM2RemeshCLI.Settings.MIN, ref props.Min_H);
            rmr.Get(CM2RemeshCLI.Settings.MAX, ref props.Max_H);
            rmr.Get(CM2RemeshCLI.Settings.TRGT, ref props.Target_H);
            rmr.Get(CM2RemeshCLI.Settings.MAX_GDT_1D, ref props.Max_Grad_1D);
            rmr.Get(CM2RemeshCLI.Settings.MAX_GDT_2D, ref props.Max_Grad_2D);
            rmr.Get(CM2RemeshCLI.Settings.MAX_CHRD_ERR, ref props.Max_Chordal_Err);
            rmr.Get(CM2RemeshCLI.Settings.FIX_TOL, ref props.Fix_Tol);
            rmr.Get(CM2RemeshCLI.Settings.OPTIM_TOL, ref props.Optim_Tol);
            rmr.Get(CM2RemeshCLI.Settings.STRAIN_TOL, ref props.Strain_Tol);
            rmr.Get(CM2RemeshCLI.Settings.SHAPE_W, ref props.Shape_Qual_W);
            rmr.Get(CM2RemeshCLI.Settings.LU_B, ref props.L_Upper_Bound);
            rmr.Get(CM2RemeshCLI.Settings.REMESH, ref props.Remesh);
            rmr.Get(CM2RemeshCLI.Settings.INIT_CLEAN, ref props.Init_Cleanup);
            rmr.Get(CM2RemeshCLI.Settings.INIT_NCHL_S, ref props.Init_Notch_Closing);
            rmr.Get(CM2RemeshCLI.Settings.CLSD_CNDT, ref props.Closed_Manifold);
            rmr.Get(CM2RemeshCLI.Settings.FORCE_EVEN, ref props.Force_Even);
            rmr.Get(CM2RemeshCLI.Settings.N_SMTH, ref props.Node_Smoothing);
            rmr.Get(CM2RemeshCLI.Settings.N_RMV, ref props.Node_Removing);
            rmr.Get(CM2RemeshCLI.Settings.N_INST, ref props.Node_Inserting);
            rmr.Get(CM2RemeshCLI.Settings.S_RM, ref props.Shell_Remeshing);
            rmr.Get(CM2RemeshCLI.Settings.F_OPTM, ref props.Final_Optim);
            rmr.Get(CM2RemeshCLI.Settings.N_LIM, ref props.Node_Limit);
            rmr.Get(CM2RemeshCLI.Settings.OPTIM_LEVEL, ref props.Optim_Level);

            return props;
        }
    }
}

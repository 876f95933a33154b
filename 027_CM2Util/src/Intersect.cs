/*
 * Resolves self-intersections in a triangle mesh and keeps per-triangle colour sets in step with
 * the triangles the backend returns. It offers two backends: the CM2 intersector behind
 * CM2IntersectCLI, and an exact merge through ExactMesh and BooleanOp. For CM2, init loads the
 * intersector, run repeats passes and rebuilds the colour map after each pass, and GetMesh reads
 * the result back. The unresolved triangles are then either discarded or reported, and the
 * triangles can optionally be regrouped by colour. RunHybrid runs CM2 first, sends only the
 * triangles it flags through the exact merge, and joins that result with the untouched triangles
 * before a final cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
//
using IG = devDept.Geometry;
using Eyeshot = devDept.Eyeshot;
//
using EntityOperators;
using EntityOperators.Map;
using CM2Interop;
using BoolIGL_Interop;

namespace CM2Util
{
    public class Intersect
    {
        /// <summary>
        /// Builds a colour-to-output-index map, where o2i[nt] is the input triangle that output
        /// triangle nt came from, and every colour of that input triangle is given to nt. Example:
        /// idx2colr {5:{2}} and o2i [5,5,3] give {2:{0,1}}. Output triangles whose source has no
        /// entry get no colour. Null input returns null with a message.
        /// </summary>
        public static KeyedHashset<int, int> GetColr2Idx(KeyedHashset<int, int> idx2colr, List<int> o2i, out string msg)
        {
            msg = "";
            if (idx2colr == null || o2i == null)
            {
                msg += "null idx2colr or o2i\n";
                return null;
            }

            KeyedHashset<int, int> colr2idx = new KeyedHashset<int, int>();
            for (int nt = 0; nt < o2i.Count; nt++)
            {
                int i = o2i[nt];
                if (idx2colr.TryGetValue(i, out var idxs) && idxs != null)
                {
                    foreach (var nc in idxs)
                    {
                        colr2idx.Add(nc, nt);
                    }
                }
            }
            return colr2idx;
        }

        /// <summary>
        /// Same mapping as the list overload, but the output-to-input list is read from the
        /// intersector's IDX_OpSurf2Ipln after a pass, so it reflects the latest run.
        /// </summary>
        public static KeyedHashset<int, int> GetColr2Idx(KeyedHashset<int, int> idx2colr, CM2IntersectCLI itr, out string msg)
        {
            msg = "";
            if (idx2colr == null || itr == null)
            {
                msg += "null idx2colr or itr\n";
                return null;
            }

            List<uint> pfc_o2i = new List<uint>();
            itr.Get(CM2IntersectCLI.MeshDef.IDX_OpSurf2Ipln, pfc_o2i);
            KeyedHashset<int, int> colr2idx_out = new KeyedHashset<int, int>();
            for (int nt = 0; nt < pfc_o2i.Count; nt++)
            {
                int i = (int)pfc_o2i[nt];
                if (idx2colr.TryGetValue(i, out var idxs) && idxs != null)
                {
                    foreach (var nc in idxs)
                    {
                        colr2idx_out.Add(nc, nt);
                    }
                }
            }

            return colr2idx_out;
        }

        /// <summary>
        /// Returns null when the common checks fail. Otherwise it returns an intersector loaded
        /// with the faces and coordinates those checks serialized, plus a tolerance derived from
        /// the settings and the mesh.
        /// </summary>
        private static CM2IntersectCLI init(IList<IG.IndexTriangle> mts, IList<IG.Point3D> pts, IntersectSettings settings, Messenger msg)
        {
            msg?.Update("__Resolve Intersections__" + "\n");
            if (!Misc.CommonChecks(mts, pts, settings, msg, out var fs, out var vs))
            {
                return null;
            }

            double tol = Metric.GetIntersectTolerance(settings, mts, pts, 0.001, msg);
            msg?.Update("Tolerance: " + tol.ToString() +"\n");

            CM2IntersectCLI itr = settings.Intersector;
            // Reuses the intersector held by the settings, resetting it so that nothing from an
            // earlier job is carried into this one.
            itr?.Reset();
            if (itr == null)
            {
                itr = new CM2IntersectCLI();
            }
            itr.Set(CM2IntersectCLI.MeshDef.OpSrfPlyFaces, fs);
            itr.Set(CM2IntersectCLI.MeshDef.OpSrfPlyCoors, vs);
            itr.Set(CM2IntersectCLI.Settings.DBL_intersection_tol, tol);

            return itr;
        }

        /// <summary>
        /// Repeats intersector passes until none leave unresolved intersections, DiscardUnresolved
        /// is set, or MaxIterations passes have run. Example: MaxIterations 3 runs trials 1–3, and
        /// after the third trial becomes 4 and the loop ends. It returns false on a run failure, an
        /// error or a cancel, and otherwise returns true only if the final mesh has faces and
        /// coordinates. remainder reports whether the last pass left intersections.
        /// </summary>
        private static bool run(CM2IntersectCLI itr, IntersectSettings settings, KeyedHashset<int, int> idx2colr, 
                                out KeyedHashset<int, int> colr2idx, out bool remainder, out int ecode, out int wcode, Messenger msg)
        {
            Misc.DefaultOutput(out colr2idx, out ecode, out wcode);
            remainder = false;
            if (itr == null || settings == null)
            {
                return false;
            }

            int trial = 1;
            while (true)
            {
                msg?.Update("Iteration: " + trial.ToString() + " out of " + settings.MaxIterations.ToString() + "\n");

                if (!itr.RunSafe())
                {
                    msg?.Update("Error intersecting");
                    return false;
                }

                ecode = itr.GetError();
                wcode = itr.GetWarning();
                msg?.Update(ecode != 0 ? CM2IntersectCLI.ErrMsg(ecode) + "\n" : "");
                msg?.Update(wcode != 0 ? CM2IntersectCLI.WarMsg(wcode) + "\n" : "");

                // The cancel flag is cleared before bailing out so that a reused intersector does
                // not start its next job already cancelled.
                if (wcode == (int)CM2IntersectCLI.WarningCode.CANCEL_TRIGGERED || ecode != 0)
                {
                    itr.ClearCancel();
                    return false;
                }

                colr2idx = GetColr2Idx(idx2colr, itr, out var errorstr);
                if (!String.IsNullOrEmpty(errorstr))
                {
                    msg?.Update(errorstr);
                }

                // remainder keeps the value from the last pass even when the loop stops because of
                // the iteration limit, so callers can tell that the result still intersects.
                remainder = wcode == (int)CM2IntersectCLI.WarningCode.UNRESOLVED_INTERSECTION_PRESENTS;
                if (remainder)
                {
                    itr.Get(CM2IntersectCLI.MeshDef.PLCxt_rem_pts_cnt, out int rem_pts_cnt);
                    msg?.Update("Number of unresolved intersections: " + rem_pts_cnt.ToString() + "\n");
                }

                trial++;
                if (!remainder || settings.DiscardUnresolved || trial > settings.MaxIterations)
                {
                    break;
                }

                // The colours just mapped onto this pass's output become the input map for the
                // next pass, because the next IDX_OpSurf2Ipln is read against the mesh this pass
                // produced.
                idx2colr = Misc.IdxToColour(colr2idx);
            }
            itr.Get(CM2IntersectCLI.MeshDef.OpSrfPlyFaces_cnt, out int tri_cnt);
            itr.Get(CM2IntersectCLI.MeshDef.OpSrfPlyCoors_cnt, out int pts_cnt);
            return tri_cnt > 0 && pts_cnt > 0;
        }

        /// <summary>
        /// Full CM2 pipeline of init, run, GetMesh, then the handling of leftovers. When
        /// intersections remain, the flagged triangles are either removed (DiscardUnresolved) or
        /// their indices are returned in pat_fs. When order_by_colr is set, the triangles are
        /// regrouped and pat_fs is translated through o2n so that it still points at the same
        /// triangles.
        /// </summary>
        public static bool Run(IList<IG.IndexTriangle> imts, out List<IG.IndexTriangle> omts, IList<IG.Point3D> ipts, out List<IG.Point3D> opts, KeyedHashset<int, int> idx2colr, out KeyedHashset<int, int> colr2idx,
                               IntersectSettings settings, out IList<int> pat_fs, out int ecode, out int wcode, Messenger msg, bool order_by_colr = false)
        {
            pat_fs = null;
            Misc.DefaultOutput(out omts, out opts, out colr2idx, out ecode, out wcode);

            CM2IntersectCLI itr = init(imts, ipts, settings, msg);
            if (itr == null)
            {
                return false;
            }

            if (!run(itr, settings, idx2colr, out colr2idx, out bool remainder, out ecode, out wcode, msg))
            {
                return false;
            }

            GetMesh(itr, out omts, out opts);
            List<uint> pat_fsU = new List<uint>();
            if (remainder)
            {
                if (settings.DiscardUnresolved)
                {
                    DiscardUnresolved(omts, out omts, colr2idx, out colr2idx, itr, msg);
                }
                else
                {
                    itr.Get(CM2IntersectCLI.MeshDef.UnresIntrct_Presnts_Ixs, pat_fsU);
                }
            }

            if (order_by_colr)
            {
                if (!OrderTrianglesByColour(omts, out omts, colr2idx, out colr2idx, out var o2n))
                {
                    return false;
                }
                if (pat_fsU.Count > 0)
                {
                    // o2n maps each pre-ordering triangle index to its new position. pat_fs stays
                    // null if nothing was flagged.
                    pat_fs = pat_fsU.Select(pf => o2n[(int)pf]).ToArray();  
                }
            }
            else
            {
                pat_fs = pat_fsU.Select(pf => (int)pf).ToArray();
            }
            return opts != null && opts.Count > 0 && omts != null && omts.Count > 0;
        }

        /// <summary>
        /// Exact path: flattens the mesh to index and coordinate arrays and wraps them as one
        /// ExactMesh. It passes that mesh through BooleanOp.Merge and reads faces, vertices and
        /// per-face colours back into the same lists. scs is used by the colour-tracking overload
        /// as the output-to-input triangle list.
        /// </summary>
        public static bool RunIGL(IList<IG.IndexTriangle> imts, out List<IG.IndexTriangle> omts, IList<IG.Point3D> ipts, out List<IG.Point3D> opts, out List<int> scs, Messenger msg)
        {
            opts = null; omts = null; scs = null;

            msg?.Update("__IGL Intersect__" + "\n");
            if (imts == null || ipts == null)
            {
                msg?.Update("Data Error: null imts or ipts\n");
                return false;
            }

            msg?.Update("Triangles: " + imts.Count.ToString() + " Vertices: " + ipts.Count.ToString() + "\n");
            List<int>   sts = imts.Serialize()?.ToList();
            List<double> svs = ipts.Serialize()?.ToList();
            if (sts == null || svs == null)
            {
                msg?.Update("Data Error: null sts or svs\n");
                return false;
            }

            scs = new List<int>();
            ExactMesh meshA = new ExactMesh(svs.ToArray(), svs.Count, sts.ToArray(), sts.Count);
            ExactMesh out_mesh = BooleanOp.Merge(new List<ExactMesh> { meshA });
            out_mesh.GetFaces(sts);
            out_mesh.GetVertices(svs);
            out_mesh.GetColours(scs);

            opts = new List<IG.Point3D>();
            // Coordinates come back flat as x,y,z triples, so every three values make one point.
            for (int nt = 0; nt < svs.Count; nt += 3)
            {
                opts.Add(new IG.Point3D(svs[nt], svs[nt + 1], svs[nt + 2]));
            }

            omts = new List<IG.IndexTriangle>();
            for (int nt = 0; nt < sts.Count; nt += 3)
            {
                int V1 = sts[nt];
                int V2 = sts[nt + 1];
                int V3 = sts[nt + 2];
                // Faces that reference a vertex outside opts are skipped rather than added, so
                // omts can hold fewer triangles than sts.Count / 3.
                if (opts.IsValidIndex(V1, V2, V3))//points to existing vertex
                {
                    omts.Add(new IG.IndexTriangle(V1, V2, V3));
                }
            }

            return omts != null && omts.Count > 0 && opts != null && opts.Count > 0;
        }


        /// <summary>
        /// Exact path with colour tracking: maps the colours through scs, optionally regroups the
        /// triangles by colour, then runs BasicCleanUp. With require_some_intersection, success
        /// also needs the triangle count to differ from the input count, so 100 triangles in and
        /// 100 out returns false.
        /// </summary>
        public static bool RunIGL(IList<IG.IndexTriangle> imts, out List<IG.IndexTriangle> omts, IList<IG.Point3D> ipts, out List<IG.Point3D> opts, 
                                  KeyedHashset<int, int> idx2colr, out KeyedHashset<int, int> colr2idx, 
                                  Messenger msg, bool order_by_colr = false, bool require_some_intersection = false)        
        {
            colr2idx = null;
            if (!RunIGL(imts, out omts, ipts, out opts, out var scs, msg))
            {
                return false;
            }
            colr2idx = GetColr2Idx(idx2colr, scs, out var msg_str);

            if (!String.IsNullOrEmpty(msg_str))
            {
                msg?.Update(msg_str);
            }

            if ( order_by_colr && !OrderTrianglesByColour(omts, out omts, colr2idx, out colr2idx, out var _))
            {
                return false;
            }

            // Rebuilds the index-to-colour map from the possibly reordered colr2idx so that
            // cleanup sees the current indices. Reassigning the parameter leaves the caller's map
            // untouched.
            idx2colr = Misc.IdxToColour(colr2idx);
            if(!Repair.BasicCleanUp(omts, out omts, opts, out opts, idx2colr, out colr2idx, msg, false, true, true))//Discard Self-Intersections, Unused Vertices
            {
              return false;
            }

            return omts != null && omts.Count > 0 && opts != null && opts.Count > 0 && (!require_some_intersection || !(imts.Count == omts.Count));
        }


        /// <summary>
        /// Runs CM2 first, then re-runs only the triangles CM2 flags as intersecting through the
        /// exact path and merges the two results. pcb is polled between the heavy steps, and an
        /// abort returns false.
        /// </summary>
        public static bool RunHybrid(IList<IG.IndexTriangle> imts, out List<IG.IndexTriangle> omts, IList<IG.Point3D> ipts, out List<IG.Point3D> opts, KeyedHashset<int, int> idx2colr, out KeyedHashset<int, int> colr2idx, 
                                     IntersectSettings settings, out int ecode, out int wcode, Messenger msg, bool order_by_colr = false, Misc.UpdateProgressCallBack pcb = null)
        {
            Misc.DefaultOutput(out omts, out opts, out colr2idx, out ecode, out wcode);
            CM2IntersectCLI itr = init(imts, ipts, settings, msg);
            if (itr == null)
            {
                return false;
            }

            if(!run(itr, settings, idx2colr, out colr2idx, out bool remainder, out ecode, out wcode, msg))
            {
                return false;
            }

            GetMesh(itr, out omts, out opts);
            List<uint> pat_fs = new List<uint>();
            if (remainder)
            {
                itr.Get(CM2IntersectCLI.MeshDef.Intrsct_Tris_Ixs, pat_fs);
            }
            
            // If nothing was flagged, the CM2 output only needs cleanup and optional ordering.
            if (pat_fs == null || pat_fs.Count == 0)
            {
                return Repair.BasicCleanUp(omts, out omts, opts, out opts, colr2idx?.InverseMap(), out colr2idx) && 
                      (!order_by_colr || OrderTrianglesByColour(omts, out omts, colr2idx, out colr2idx, out var _));
            }

            // idx is a lazy query. Each later use, the subsets and the Except, re-evaluates it
            // over pat_fs.
            var idx = pat_fs.Select(f => (int)f);
            KeyedHashset<int, int> i2c_o = Misc.IdxToColour(colr2idx);

            // idx holds indices into the intersector's output mesh, so triangles, vertices and
            // colours below are all taken from that output.
            KeyedHashset<int, int> c2i_s = Misc.SubSet(i2c_o, idx, true);
            if (c2i_s == null)
            {
                return false;
            }

            // The flagged triangles still index the full opts, and FilterOutUnusedVertices
            // compacts them to their own vertex list so that the exact merge only receives that
            // region.
            List<IG.IndexTriangle> mini_mts = omts.SubSet(idx)?.ToList();
            Filter.FilterOutUnusedVertices(mini_mts, opts, out List<IG.IndexTriangle> i_mts, out List<IG.Point3D> i_pts, out var _);
            if (i_mts == null || i_mts.Count == 0 || i_pts == null || i_pts.Count == 0)
            {
                return false;
            }
            if(Misc.Abort(pcb))//Abort
            {
                return false;
            }

            // Ordering by colour is on here, so the colour map returned for the merged region
            // lines up with omtsI.
            if (!RunIGL(i_mts, out var omtsI, i_pts, out var optsI, c2i_s, out var c2i_out, msg, true, false))
            {
                return false;
            }
            if (Misc.Abort(pcb))//Abort
            {
                return false;
            }

            // The complement of idx: triangles CM2 did not flag, which are kept as CM2 produced
            // them and still reference opts.
            var idxP = Enumerable.Range(0, omts.Count).Except(idx);

            List<IG.IndexTriangle> imtsP = omts.SubSet(idxP)?.ToList();
            if (imtsP == null)
            {
                return false;
            }

            KeyedHashset<int, int> c2i_sP = Misc.SubSet(i2c_o, idxP, true);
            if(c2i_sP == null)
            {
                return false;
            }

            KeyedHashset<int, int> idx2colrG = Misc.IdxToColour(c2i_out);
            if (idx2colrG == null)
            {
                return false;
            }
            // Both parts are passed to Concat with an index-to-colour map: the untouched triangles
            // with the full opts, and the re-intersected ones with their own vertices. The joined
            // colour map then goes through BasicCleanUp in its index-to-colour slot.
            Misc.Concat(new List<Tuple<IList<IG.IndexTriangle>, IList<IG.Point3D>, KeyedHashset<int, int>>>
            {
                new Tuple<IList<IG.IndexTriangle>, IList<IG.Point3D>, KeyedHashset<int, int>>(imtsP, opts, c2i_sP),
                new Tuple<IList<IG.IndexTriangle>, IList<IG.Point3D>, KeyedHashset<int, int>>(omtsI, optsI, idx2colrG)
            }.ToArray(), out var mts_joint, out var pts_joint, out KeyedHashset<int, int> c2i_joint);


            if (!Repair.BasicCleanUp(mts_joint, out omts, pts_joint, out opts, c2i_joint, out colr2idx, msg))
            {
                return false;
            }

            if (order_by_colr && !OrderTrianglesByColour(omts, out omts, colr2idx, out colr2idx, out var _))
            {
                return false;
            }
            return omts != null && omts.Count > 0 && opts != null && opts.Count > 0;
        }


        /// <summary>
        /// Reads the intersector's flat output and rebuilds points from x,y,z triples and triangles
        /// from index triples. Triangles whose indices fall outside the point list are dropped. A
        /// null intersector leaves both outputs null.
        /// </summary>
        public static void GetMesh(CM2IntersectCLI itr, out List<IG.IndexTriangle> mts, out List<IG.Point3D> pts)
        {
            mts = null; pts = null;
            if (itr == null)
            {
                return;
            }

            List<uint> mts_serial = new List<uint>();
            itr.Get(CM2IntersectCLI.MeshDef.OpSrfPlyFaces, mts_serial);
            List<double> pts_serial = new List<double>();
            itr.Get(CM2IntersectCLI.MeshDef.OpSrfPlyCoors, pts_serial);

            pts = new List<IG.Point3D>();
            for (int nt = 0; nt < pts_serial.Count; nt += 3)
            {
                pts.Add(new IG.Point3D(pts_serial[nt], pts_serial[nt + 1], pts_serial[nt + 2]));
            }

            mts = new List<IG.IndexTriangle>();
            for (int nt = 0; nt < mts_serial.Count; nt += 3)
            {
                int V1 = ((int)mts_serial[nt]);
                int V2 = ((int)mts_serial[nt + 1]);
                int V3 = ((int)mts_serial[nt + 2]);
                if (pts.IsValidIndex(V1, V2, V3))//points to existing vertex
                {
                    mts.Add(new IG.IndexTriangle(V1, V2, V3));
                }
            }
        }

        /// <summary>
        /// Regroups the triangles so that colours appear in ascending key order and each colour's
        /// triangles are contiguous. A triangle is given the next free slot the first time it is
        /// met, and any later colour that also holds it records the same new index. o2n maps old to
        /// new, and -1 means never placed.
        /// </summary>
        public static bool OrderTrianglesByColour(IList<IG.IndexTriangle> imts, out List<IG.IndexTriangle> omts, KeyedHashset<int, int> c2id_in, out KeyedHashset<int, int> c2id_out, out int[] o2n)
        {
            omts = null; c2id_out = null;
            o2n = null;
            if (imts == null || c2id_in == null)
            {
                return false;
            }
            
            var nidx = 0;
            // Every slot starts at -1, and since -1 is never a valid index, the check below can
            // tell "not yet placed".
            o2n = imts.Select(mt => - 1).ToArray();//original to new idx
            omts = imts.Select(mt=> new IG.IndexTriangle()).ToList();
            c2id_out = new KeyedHashset<int, int>();

            foreach (KeyValuePair<int, HashSet<int>> kv in c2id_in.OrderBy(kv => kv.Key))
            {
                HashSet<int> idxs = kv.Value;
                if (idxs != null)
                {
                    foreach (int idx in idxs)
                    {
                        if (imts.IsValidIndex(idx))
                        {
                            int new_idx = o2n[idx];
                            if (!imts.IsValidIndex(new_idx))
                            {
                                new_idx = nidx++;
                                o2n[idx] = new_idx;
                                var mt = imts[idx];
                                omts[new_idx].V1 = mt.V1;
                                omts[new_idx].V2 = mt.V2;
                                omts[new_idx].V3 = mt.V3;
                            }
                            //assume c2id out is empty
                            c2id_out.Add(kv.Key, new_idx);
                        }
                    }
                }
            }
            // Succeeds only if every input triangle was placed and every colour key carried over.
            // Example: with 4 triangles where one has no colour, nidx ends at 3 and the result is
            // false, leaving a default triangle in the last slot.
            return imts.Count == nidx && c2id_in.Count == c2id_out.Count;
        }

        /// <summary>
        /// Drops the triangles the intersector lists as unresolved and keeps the rest in their
        /// original order. Colour sets follow the kept triangles through a subset of the
        /// index-to-colour map. If nothing is listed, it returns early with both outputs null.
        /// </summary>
        public static void DiscardUnresolved(IList<IG.IndexTriangle> imts, out List<IG.IndexTriangle> omts, KeyedHashset<int, int> c2id_in, out KeyedHashset<int, int> c2id_out, CM2IntersectCLI itr, Messenger msg)
        {
            omts = null; c2id_out = null;
            if (imts == null || itr == null )
            {
                return;
            }

            List<uint> pat_fs = new List<uint>();
            itr.Get(CM2IntersectCLI.MeshDef.UnresIntrct_Presnts_Ixs, pat_fs);
            if (pat_fs.Count == 0)
            {
                return;
            }
            var reslv_inxs = Enumerable.Range(0,imts.Count).Except(pat_fs.Select(f => (int)f));
            omts = imts.SubSet(reslv_inxs);
            c2id_out = c2id_in == null ? null : Misc.ColourToIdx(Misc.SubSet(Misc.IdxToColour(c2id_in), reslv_inxs, true));

            msg?.Update("Discard unresolved... Number of Triangles changed from: " + imts.Count.ToString() + " => " + omts.Count.ToString() + "\n");
        }

        /// <summary>
        /// Quick test for self-intersection. Without settings it runs a single-iteration pass, and
        /// it asks the intersector to record which triangles intersect. It returns true and fills
        /// mtids when at least one triangle is reported. A null colour map is passed, so no colours
        /// are tracked.
        /// </summary>
        public static bool IsAnyTriangleIntersecting(IList<IG.IndexTriangle> mts, IList<IG.Point3D> pts, out List<int> mtids, IntersectSettings settings = null, Messenger msg = null)
        {
            mtids = null;
            if (mts == null || mts.Count == 0 || pts == null || pts.Count == 0)
            {
                return false;
            }

            IntersectSettings set = settings == null ? new IntersectSettings(IntersectSettings.Mode.Once) : settings; //Single iteration for performance

            CM2IntersectCLI itr = init(mts, pts, set, msg);
            if (itr == null)
            {
                return false;
            }
            itr.Set(CM2IntersectCLI.Settings.BOL_set_to_get_intersecting_tris, true);

            if (!run(itr, set, null, out var _, out bool _, out int ecode, out int wcode, msg))
            {
                return false;
            }

            List<uint> mtids_out = new List<uint>();
            itr.Get(CM2IntersectCLI.MeshDef.Intrsct_Tris_Ixs, mtids_out);
            mtids = mtids_out.Select(mtid => (int)mtid).ToList();

            return mtids.Count > 0;
        }
    }
}

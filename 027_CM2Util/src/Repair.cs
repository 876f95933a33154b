/*
 * Repairs a coloured triangle surface by alternating remeshing and intersection resolution until
 * no intersecting triangles remain, then cleans the result. Run loops over a Remesh pass, a
 * regrouping of triangles by colour and an Intersect pass, feeding each pass's pathological
 * triangles into the next remesh. It keeps a snapshot of the best pass, measured by the share of
 * non-pathological triangles. The colour maps are flipped at each hand-off because the remesher
 * and Intersect take index-to-colour maps but return colour-to-index maps. The static CleanUp runs
 * a similar bounded loop, and BasicCleanUp deduplicates, drops unused vertices, orients triangles
 * and carries colours across the renumbering.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Geometry;

using EntityOperators;
using EntityOperators.Map;


namespace CM2Util
{
    public class Repair : CM2Base
    {
        /// <summary>
        /// Progress callback checked by Misc.Abort between stages; an abort makes Run return false.
        /// </summary>
        protected Misc.UpdateProgressCallBack _pcb;

        public Repair(
            IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts,
            KeyedHashset<int, int> idx2colr, VolumeSkin.PartitionSettings pset,
            IList<int> bad_tris = null,
            Misc.UpdateProgressCallBack pcb = null)
            : base(mts, pts)
        {
            Idx2Colr = idx2colr;
            PSet = pset;
            BadTris = bad_tris;
            _pcb = pcb;
        }

        /// <summary>
        /// Returns false on missing settings or input, on an aborted progress check, or when any
        /// stage fails. Results reach _omts, _opts and Colr2Idx only through the final
        /// BasicCleanUp.
        /// </summary>
        public override bool Run(Messenger msg = null)
        {
            if (PSet == null) return false;

            msg?.Update("Conditioning geometry...\n");

            if (IMTs == null || IPts == null)
            {
                msg?.Update("null imts or ipts\n");
                return false;
            }

            // REALLOC
            List<IndexTriangle> imts = IMTs.ToList();
            // Working copies, so the input sequences are not modified; imts and ipts are replaced
            // by each pass's outputs.
            List<Point3D> ipts = IPts.ToList();

            KeyedHashset<int, int> idx2colr = Idx2Colr;
            IList<int> pathologies = BadTris;

            // beta is the best share of non-pathological triangles seen so far. retries counts
            // passes that failed to beat it and is not reset when a later pass improves, so three
            // such passes in total end the loop.
            double beta = 0.0;
            int retries = 0, retry_threshold = 3, loop = 0;
            // Snapshot of the best pass, used after the loop in place of the last pass.
            List<IndexTriangle> imts_whold = null;
            List<Point3D> ipts_whold = null;
            KeyedHashset<int, int> idx2colr_whold = null;

            int btot = 0;
            string eor = "";
            do
            {
                if (Misc.Abort(_pcb, -1, "Improving triangulation " +
                    (string.IsNullOrEmpty(eor) ? "" : eor))) return false;

                loop++;

                // Each pass remeshes the previous pass's output together with the last known
                // pathological triangles; on the first pass these are the BadTris given to the
                // constructor.
                Remesh remesher = getRemesher(imts, ipts, PSet.RSet, idx2colr, pathologies);

                if (remesher == null || !remesher.Run(msg)) return false;

                IndexTriangle[] rmts = remesher.OMTs?.ToArray();

                // Reorders the remeshed triangles into colour groups and returns the matching
                // colour-to-index map, which is flipped to index-to-colour for the intersection
                // step.
                if (!Intersect.OrderTrianglesByColour(rmts,
                    out imts, remesher.Colr2Idx, out KeyedHashset<int, int> colr2idx, out _))
                    return false;

                idx2colr = Misc.IdxToColour(colr2idx);

                if (Misc.Abort(_pcb, -1, "Resolving intersections")) return false;

                Point3D[] rpts = remesher.OPts?.ToArray();
                
                // Replaces imts and ipts with the resolved mesh and reports the triangles still
                // pathological and btot, whose value decides whether another pass is needed.
                if (!Intersect.Run(imts, out imts, rpts, out ipts, idx2colr, out colr2idx, PSet.ISet,
                    out pathologies, out int ntr, out btot, msg, true))
                    return false;

                idx2colr = Misc.IdxToColour(colr2idx);
                
                // With DiscardUnresolved a single pass is enough; no snapshot is taken, so the
                // last pass's result is cleaned.
                if (PSet.ISet.DiscardUnresolved) break;

                if (pathologies != null)
                {
                    // For example, 1000 triangles with 50 still pathological give 0.95; a pass is
                    // kept only if it beats the best share held so far.
                    double dbeta = (double)(imts.Count - pathologies.Count) / (double)imts.Count;

                    if (dbeta <= beta)
                    {
                        retries++;
                    }
                    else
                    {
                        // Copies are taken because imts and ipts are reassigned by the next pass.
                        imts_whold = imts.ToList();
                        ipts_whold = ipts.ToList();
                        idx2colr_whold = idx2colr?.KeyValuePairClone();

                        if (pathologies.Count > 0)
                        {
                            // The progress text shown at the next abort check reports the
                            // remaining count, with a longer-wait note from the third pass on.
                            eor = "for resolving the remaining " + pathologies.Count +
                                " intersections.";

                            eor += (loop > 2) ? " This may take a while..." : "";
                        }
                    }

                    // beta only follows a pass that improved on it, so the next pass is
                    // compared with the held best.
                    if (dbeta > beta) beta = dbeta;
                }

                // Ends the loop even while intersections remain; the held snapshot is then used.
                if (retries >= retry_threshold)
                {
                    msg?.Update("Exceed the maximum number of retries\n" +
                        "Continue without resolving remaining intersections\n");
                    break;
                }

            } while (btot != 0); // bigger remeshes are needed

            // FALLBACK if some intersections remain unresolved
            imts = imts_whold ?? imts;
            ipts = ipts_whold ?? ipts;
            idx2colr = idx2colr_whold ?? idx2colr;

            // The final cleanup orients, deduplicates and stores a colour-to-index map in
            // Colr2Idx.
            return BasicCleanUp(imts, out _omts, ipts, out _opts,
                idx2colr, out Colr2Idx, msg, true, true, true);
        }

        /// <summary>
        /// Overridable factory for the remesher used by Run; this version builds a RemeshX from
        /// PSet.RSet.
        /// </summary>
        protected virtual Remesh getRemesher(
            IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, RemeshSettings rset,
            KeyedHashset<int, int> idx2colr = null, IList<int> bad_tris = null)
        {
            return new RemeshX(mts, pts, PSet.RSet)
            {
                Idx2Colr = idx2colr,
                Pathologies = bad_tris
            };
        }

        public VolumeSkin.PartitionSettings PSet { get; protected set; }

        public IList<int> BadTris { get; protected set; }



        /// <summary>
        /// Runs a basic cleanup with an index-to-colour result, one hybrid intersection pass, then
        /// up to five remesh and intersection rounds; it fails if intersections remain after the
        /// fifth.
        /// </summary>
        public static bool CleanUp(IList<IndexTriangle> imts, out List<IndexTriangle> omts,
            IList<Point3D> ipts, out List<Point3D> opts, KeyedHashset<int, int> idx2colr, out KeyedHashset<int, int> colr2idx,
            VolumeSkin.PartitionSettings pset, Misc.UpdateProgressCallBack pcb = null)
        {
            opts = null;
            omts = null;
            colr2idx = null;

            if (pset == null) return false;

            Messenger msg = pset.Msg;

            msg?.Update("Clean Up...\n");

            if (imts == null || ipts == null)
            {
                msg?.Update("null imts or ipts\n");
                return false;
            }

            // inverse_mapping is false here, so the returned map is index-to-colour and can be
            // reused directly as idx2colr.
            if (!BasicCleanUp(imts, out List<IndexTriangle> ointm, ipts, out List<Point3D> pntm,
                idx2colr, out idx2colr, msg, true, true, false))
                return false;

            if (!Intersect.RunHybrid(ointm, out ointm, pntm, out pntm,
                idx2colr, out colr2idx, pset.ISet, out int pcnt, out int tcnt,
                msg, false, pcb)) return false;

            IList<int> pathologies = null;
            int n = 0;
            // Pathologies start null and afterwards carry the triangles left by the previous
            // Intersect.Run into the next remesh.
            do
            {
                idx2colr = Misc.IdxToColour(colr2idx);
                var remesher = new Remesh(ointm, pntm, pset.RSet)
                {
                    Idx2Colr = idx2colr,
                    Pathologies = pathologies
                };
                if (!remesher.Run(msg)) return false;

                idx2colr = Misc.IdxToColour(remesher.Colr2Idx);

                var rmts = remesher.OMTs?.ToArray();
                var rpts = remesher.OPts?.ToArray();

                if (!Intersect.Run(rmts, out ointm, rpts, out pntm, idx2colr, out colr2idx,
                    pset.ISet, out pathologies, out pcnt, out tcnt, msg, false)) return false;

                n++;

            } while (tcnt != 0 && n < 5); // bigger remeshes are needed

            // Unlike Run, there is no fallback: leftover intersections fail the whole cleanup.
            if (tcnt != 0) return false;

            idx2colr = Misc.IdxToColour(colr2idx);

            return BasicCleanUp(ointm, out omts, pntm, out opts, idx2colr, out colr2idx,
                msg, true, true, true);
        }

        /// <param name="omts">Output</param>
        /// <param name="opts">Output</param>
        /// <param name="mapping">Index to hashset filled with original indices</param>
        /// <param name="inverse_mapping">If `true`, build a colour reverse map, an index to hashset filled with original colours </param>
        public static bool BasicCleanUp(IList<IndexTriangle> imts, out List<IndexTriangle> omts,
            IList<Point3D> ipts, out List<Point3D> opts, KeyedHashset<int, int> idx2colr, out KeyedHashset<int, int> mapping,
            Messenger msg = null,
            bool orient_triangles = true, bool rmv_duplicate = true, bool inverse_mapping = true)
        {
            // Forwards to the full overload and discards the vertex and face maps.
            return BasicCleanUp(imts, out omts, ipts, out opts,
                idx2colr, out mapping, out _, out _, msg,
                orient_triangles, rmv_duplicate, inverse_mapping);
        }

        /// <summary>
        /// Builds the cleaned mesh and two renumbering maps: v2v takes each input vertex to its
        /// final index, and f2f takes each input triangle to its cleaned triangle. Returns false if
        /// cleaning or filtering fails or if either output is empty.
        /// </summary>
        public static bool BasicCleanUp(IList<IndexTriangle> imts, out List<IndexTriangle> omts,
            IList<Point3D> ipts, out List<Point3D> opts, KeyedHashset<int, int> idx2colr, out KeyedHashset<int, int> mapping,
            out int[] v2v, out Dictionary<int, int> f2f,
            Messenger msg = null,
            bool orient_triangles = true, bool rmv_duplicate = true, bool inverse_mapping = true)
        {
            omts = null;
            opts = null;
            mapping = null;
            v2v = null;
            f2f = null;

            msg?.Update("Basic Clean-Up...\n");

            if (!MeshUtility.CleanMesh(ipts, imts, out List<Point3D> cpts, out List<IndexTriangle> cmts,
                out int[] actual, out f2f, rmv_duplicate))
            {
                msg?.Update("null cpts, cmts or f2f\n");
                return false;
            }

            msg?.Update("Triangles: " + imts.Count + " => " + cmts.Count + "\n");

            if (!Filter.FilterOutUnusedVertices(cmts, cpts, out var fmts, out var fpts, out int[] actualv))
            {
                msg?.Update("null fpts or fmts\n");
                return false;
            }

            msg?.Update("Vertices: " + ipts.Count + " => " + fpts.Count + "\n");

            if (orient_triangles)
                MeshUtility.OrientTriangles(fmts);

            // Colours travel with triangles through f2f: input triangle 7 with colours {2, 3} and
            // f2f[7] = 4 gives mapping[4] = {2, 3}. With inverse_mapping this becomes
            // colour-to-index, so 2 and 3 each list 4. With a null idx2colr, mapping stays null.
            if (idx2colr != null)
            {
                mapping = new KeyedHashset<int, int>();
                foreach (var pair in f2f)
                {
                    int k = pair.Key;
                    int v = pair.Value;
                    if (idx2colr.TryGetValue(k, out HashSet<int> found))
                        foreach (int c in found)
                            mapping.Add(v, c);
                }

                if (inverse_mapping)
                {
                    mapping = Misc.ColourToIdx(mapping);
                }
            }

            // Composes the two vertex renumberings: actual maps input vertices to cleaned ones and
            // actualv maps cleaned ones to filtered ones. Vertices whose cleaned index falls
            // outside actualv keep 0.
            v2v = new int[ipts.Count];
            for (int i = 0; i < actual.Length; i++)
            {
                int idx = actual[i];
                if (actualv.IsValidIndex(idx))
                    v2v[i] = actualv[idx];
            }
            
            omts = fmts.ToList();
            opts = fpts.ToList();

            return omts != null && omts.Count > 0 && opts != null && opts.Count > 0;
        }

        public class X
        {
        }
    }

}

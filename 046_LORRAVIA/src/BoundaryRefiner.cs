/*
 * Builds and refines a triangulated boundary mesh, and optionally a tetra mesh, so element sizes
 * follow user settings and user-defined refinement regions. RefineBoundaries drives the sequence.
 * It wraps the coloured mesh in a BoundaryRemesher and shifts its points by an offset, then
 * remeshes once with the user sizes. Only if refinements were supplied does it build the
 * translated region meshes, compute a size per vertex with CreateMetrics, and run a refinement
 * pass and a conditioning pass; the two passes differ in which triangles getHardFs hands over as
 * face constraints. RefineVolume reuses the regions stored in _refinementRegions by that sequence
 * to attach per-vertex metrics to a tetra mesh before refining it.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CM2Util;
using EntityOperators;
using Misc = CM2Util.Misc;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;

#endregion

namespace LORRAVIA
{
    // Design_Mesher.cs
    // Contains all general data for the meshing process
    // including the boundary refinement process
    // Statements regarding the boundary refiner class!
    public class BoundaryRefiner : MeshRefiner
    {
        /// <summary>
        /// Refinement regions as (closed mesh, metric type, size) triples. It stays null until
        /// constructRefinementRegionAndParameter succeeds, and both metric passes and RefineVolume
        /// read it.
        /// </summary>
        protected List<Tuple<devDept.Eyeshot.Entities.Mesh, MeshRefinementSettings.MetricType, double>> _refinementRegions
        {
            get;
            set;
        } = null;

        /// <summary>
        /// Refinement definitions given to the constructor; ConstructBoundaries turns them into
        /// _refinementRegions, and a null or empty list makes RefineBoundaries stop after the first
        /// remesh.
        /// </summary>
        protected IList<IMeshRefinement> _mrs;

        /// <summary>
        /// User mesh settings; when null, applyUserSettings leaves the remesher settings as they
        /// are.
        /// </summary>
        protected MeshSettings userSettings;

        public BoundaryRefiner(IList<IMeshRefinement> mrs,
            MeshSettings user_settings)
        {
            _mrs = mrs;
            userSettings = user_settings;
        }

        /// <summary>
        /// Only a non-null, non-empty list counts as having refinements.
        /// </summary>
        public bool HasAnyMeshRefinement()
        {
            return _mrs != null && _mrs.Any();
        }

        /// <summary>
        /// Picks graded or uniform sizing from the user gradation; the graded branch writes into
        /// BoundaryRemesherSettings and uses the remesher's input points to estimate automatic
        /// sizes.
        /// </summary>
        protected virtual void applyUserSettings(BoundaryRemesher br)
        {
            if (br == null || userSettings == null)
                return;
            if (userSettings.MeshGradation == MeshSettings.Gradation.GRADED)
            {
                gradedSetting(br.BoundaryRemesherSettings,
                                br.IPts,
                                userSettings);

            }
            else
                uniformSetting(br.Settings,
                                userSettings);
        }

        /// <summary>
        /// Fills graded sizes from user limits, where a non-positive user value means unset. With
        /// only a max given, e.g. max 5 and GetSize(pts, 1000) = 0.8, MaxH becomes 5 and MinH 0.8
        /// (capped at 5). With only a min given, MaxH comes from GetSize(pts, 20) but never drops
        /// below MinH. With both or neither given, the default resolutions are stored, and
        /// AutoResolution ends up true only when neither was given.
        /// </summary>
        private void gradedSetting(BoundaryRemesherSettings rset,
            IList<Point3D> pts,
            MeshSettings s,
            double min_resolution = 20,
            double max_resolution = 1000)
        {
            if (rset == null || pts == null || pts.Count == 0 || s == null)
                return;

            rset.Gradation1D = s.OneDGradation;
            rset.Gradation2D = s.TwoDGradation;

            bool has_user_max = s.MaxGradedElementSize > 0,
                 has_user_min = s.MinGradedElementSize > 0;

            if (has_user_max)
            {
                // Keeps MinH no larger than the new MaxH before MinH is possibly replaced below.
                rset.MinH = Math.Min(rset.MinH,
                                     s.MaxGradedElementSize);
                rset.MaxH = s.MaxGradedElementSize;
            }

            if (has_user_min)
                rset.MinH = s.MinGradedElementSize;

            if (has_user_max && !has_user_min)
            {
                double auto_min_h = RemeshSettings.GetSize(pts,
                                                           max_resolution);
                rset.MinH = (auto_min_h < rset.MaxH) ?
                             auto_min_h :
                             rset.MaxH;
            }
            else if (!has_user_max && has_user_min)
            {
                double auto_max_h = RemeshSettings.GetSize(pts,
                                                           min_resolution);
                rset.MaxH = (auto_max_h > rset.MinH) ?
                             auto_max_h :
                             rset.MinH;
            }
            else
            {
                // Reached when both limits are set or neither; with both set the resolutions are
                // stored but AutoResolution is switched off below.
                rset.MinResolution = min_resolution;
                rset.MaxResolution = max_resolution;
            }

            rset.AutoResolution = !(has_user_max | has_user_min);
        }

        /// <summary>
        /// Overload that ignores user sizes and only stores the default resolutions with automatic
        /// sizing on.
        /// </summary>
        protected static void gradedSetting(BoundaryRemesherSettings rset,
                                            double min_resolution = 20,
                                            double max_resolution = 1000)
        {
            if (rset == null)
                return;

            rset.MinResolution = min_resolution;
            rset.MaxResolution = max_resolution;
            rset.AutoResolution = true;
        }

        /// <summary>
        /// Uniform sizing passes one element size as both minimum and maximum.
        /// </summary>
        protected static void uniformSetting(RemeshSettings rset,
                                             MeshSettings s)
        {
            if (rset == null || s == null)
                return;

            setAbsoluteSizes(rset,
                             s.UniformMeshElementSize,
                             s.UniformMeshElementSize);
        }

        /// <summary>
        /// Returns without change for min &gt; max, negative min or non-positive max, so a zero
        /// uniform size keeps the existing sizes and AutoResolution as they were.
        /// </summary>
        protected static void setAbsoluteSizes(RemeshSettings rset,
                                               double min,
                                               double max)
        {
            if (rset == null || min > max || min < 0 || max <= 0)
                return;

            rset.MaxH = max;
            rset.MinH = min;
            rset.AutoResolution = false;
        }

        /// <summary>
        /// A negative value leaves both gradations unchanged; zero is accepted.
        /// </summary>
        protected static void setGradation(BoundaryRemesherSettings rset,
                                           double one_d,
                                           double two_d)
        {
            if (rset == null || one_d < 0 || two_d < 0)
                return;

            rset.Gradation1D = one_d;
            rset.Gradation2D = two_d;
        }

        /// <summary>
        /// Turns full remesh off and automatic resolution on; refineBoundariesOnce calls it at the
        /// start of its pass instead of applying user sizes.
        /// </summary>
        protected virtual void refinementSetting(RemeshSettings rset)
        {
            if (rset == null)
                return;

            rset.FullRemesh = false;    // clockworked

            rset.AutoResolution = true;
        }

        /// <summary>
        /// Returns false with br null when mesh or settings is null. The regions are later
        /// translated by the same offset in constructRefinementRegionAndParameter, so points and
        /// regions share one frame when metrics are computed.
        /// </summary>
        protected virtual bool initialSetup(ColouredMesh cm,
                                            BoundaryRemesherSettings rset,
                                            out BoundaryRemesher br,
                                            devDept.Geometry.Point3D offset = null)
        {
            br = null;

            if (cm == null || rset == null)
                return false;

            br = new BoundaryRemesher(cm,
                                      rset);
            br.TranslateIPts(offset);   // It is important to start with this before potentially storing metrics!

            return true;
        }

        /// <summary>
        /// First pass: checks the progress callback for abort, applies user sizes and runs the
        /// remesher; false on abort, null remesher or failed run.
        /// </summary>
        protected virtual bool initialRemesh(BoundaryRemesher br,
            BoundaryRemesherSettings rset,
            Messenger msg = null,
            Misc.UpdateProgressCallBack pcb = null)
        {

            if (br == null || Misc.Abort(pcb,
                                         -1,
                                         "Preparing Geometry (Conditioning Boundaries) ..."))
                return false;
            applyUserSettings(br);
            return br.Run(msg);
        }

        protected virtual bool refineBoundariesOnce(BoundaryRemesher br,
                                                    BoundaryRemesherSettings rset,
                                                    Messenger msg = null,
                                                    Misc.UpdateProgressCallBack pcb = null)
        {

            if (br == null || Misc.Abort(pcb,
                                         -1,
                                         "Preparing Geometry (Refining Boundaries) ..."))
                return false;

            refinementSetting(rset);

            // Create metric per vertex
            CreateMetrics(br.IMTs,
                          br.IPts,
                          _refinementRegions,
                          out var v2fs,
                          out var vid2metric);

            // Orders the per-vertex sizes by vertex id so list index i is vertex i, with unset
            // vertices left as NaN; if CreateMetrics failed, vid2metric is null and so is this
            // list.
            var tmp_metrics = vid2metric?.OrderBy(kv => kv.Key)?.Select(kv => kv.Value.Item2)?.ToList();

            // Refinement mode with depth 1: the constrained triangles are those outside the set of
            // region-touching triangles after FindConnectedByDepth; null metrics give null
            // constraints.
            br.FaceConstraints = getHardFs(tmp_metrics,
                                           br.IMTs,
                                           true,
                                           1);
            br.Metrics = tmp_metrics;

            return br.Run(msg);
        }

        protected virtual bool conditionBoundariesOnce(BoundaryRemesher br,
                                                       BoundaryRemesherSettings rset,
                                                       Messenger msg = null,
                                                       Misc.UpdateProgressCallBack pcb = null)
        {

            if (br == null || Misc.Abort(pcb,
                                         -1,
                                         "Preparing Geometry (Conditioning Boundaries) ..."))
                return false;

            applyUserSettings(br);

            // Create metric per vertex
            CreateMetrics(br.IMTs,
                          br.IPts,
                          _refinementRegions,
                          out var v2fs,
                          out var vid2metric);

            var tmp_metrics = vid2metric?.OrderBy(kv => kv.Key)?.Select(kv => kv.Value.Item2)?.ToList();

            br.FaceConstraints = getHardFs(tmp_metrics,
                                           br.IMTs,
                                           false,
                                           0);
            // FullRemesh is on exactly when getHardFs gave null or no triangles.
            rset.FullRemesh = br.FaceConstraints == null || !br.FaceConstraints.Any();
            
            return br.Run(msg);
        }

        /// <summary>
        /// Picks triangle ids to hold as face constraints. Triangles touching any vertex with a
        /// positive, non-NaN metric form the influenced set; refinement_zone chooses that set or
        /// its complement. The choice is passed through MeshUtility.Tri.FindConnectedByDepth with
        /// depth, and every triangle id not in its output is returned. Example: 10 triangles, of
        /// which 1, 2 and 3 touch sized vertices, with nothing added by depth: refinement mode
        /// returns the other 7, conditioning mode returns 1, 2 and 3.
        /// </summary>
        protected virtual IEnumerable<int> getHardFs(IList<double> metrics,
                                                     IList<devDept.Geometry.IndexTriangle> mts,
                                                     bool refinement_zone = true,
                                                     int depth = 0)
        {
            if (metrics == null || mts == null)
                return null;
            var v2fs = MeshUtility.Vert.VertToMTMap(mts);
            if (v2fs == null)
                return null;

            // Find mtids influenced by metrics
            List<int> inf_mtids = new List<int>();
            // The metric index is taken as the vertex id, so metrics must be ordered by vertex id,
            // as both callers build them.
            for (int vid = 0; vid < metrics.Count; vid++)
            {
                double m = metrics[vid];
                if(!double.IsNaN(m) &&
                    m > 0 &&
                    v2fs.TryGetValue(vid,
                                     out var inf_fids) &&
                    inf_fids != null)
                    inf_mtids.AddRange(inf_fids);
            }

            var ret_ids = (refinement_zone) ?
                           inf_mtids?.Distinct() :
                           Enumerable.Range(0,
                                            mts.Count)?.Except(inf_mtids.Distinct());
            ret_ids = MeshUtility.Tri.FindConnectedByDepth(ret_ids,
                                                           depth,
                                                           mts,
                                                           v2fs);

            // A null result from the depth step yields every triangle.
            if (ret_ids == null)    // This is the patch condition!
                return Enumerable.Range(0,
                                        mts.Count);

            return Enumerable.Range(0,
                                    mts.Count)?.Except(ret_ids);
        }

        /// <summary>
        /// Runs the whole boundary sequence; it returns true right after the first remesh when no
        /// refinements exist, and false as soon as a step fails or is aborted. br keeps the
        /// remesher created so far even when a later step fails.
        /// </summary>
        public virtual bool RefineBoundaries(ColouredMesh cm,
            BoundaryRemesherSettings rset,
            out BoundaryRemesher br,
            devDept.Geometry.Point3D offset = null,
            Messenger msg = null,
            Misc.UpdateProgressCallBack pcb = null)
        {

            br = null;

            // Create BoundaryRemesher from ColouredMesh info
            if (!initialSetup(cm,
                              rset,
                              out br,
                              offset))
                return false;

            // Conduct inital remesh
            if (!initialRemesh(br,
                               rset,
                               msg,
                               pcb))
                return false;

            // Abort if no metrics needed
            if (!HasAnyMeshRefinement())
                return true;

            // Prepare metric definition
            if (!constructRefinementRegionAndParameter(offset))
                return false;

            // FIRST refine
            br.ContinueFrom(br);

            // Refinement runs before conditioning, and ContinueFrom(br) is called on the same
            // remesher before each of the two passes.
            if (!refineBoundariesOnce(br,
                                      rset,
                                      msg,
                                      pcb))
                return false;

            // reCONDITION of poor elements
            br.ContinueFrom(br);

            // The conditioning run's result is the result of the whole call.
            return conditionBoundariesOnce(br,
                                            rset,
                                            msg,
                                            pcb);
        }

        /// <summary>
        /// Needs _refinementRegions set beforehand, as RefineBoundaries does; with null regions
        /// CreateMetrics fails and false is returned.
        /// </summary>
        public bool RefineVolume(TetraMesh tm,
                                 devDept.Geometry.Point3D offset = null,
                                 Messenger msg = null,
                                 Misc.UpdateProgressCallBack pcb = null)
        {

            if (tm == null)
                return false;

            if (Misc.Abort(pcb,
                           -1,
                           "Preparing Geometry > Meshing (Refining) ..."))
                return false;

            var mts = tm.OMTs.ToArray();
            var pts = tm.OPts.ToArray();

            if (!CreateMetrics(mts,
                               pts,
                               _refinementRegions,
                               out var v2fs,
                               out var vid2metric))
                return false;

            // No vertex got a positive size, so refining is skipped and reported as success.
            if (!vid2metric.Any(kv => !double.IsNaN(kv.Value.Item2) &&
                                      kv.Value.Item2 > 0))
                return true;

            // Stores (vertex id, size) pairs; the position after ordering by key equals the vertex
            // id because the buffer holds keys 0 to n-1, and NaN entries are kept.
            tm.Metrics = vid2metric?.OrderBy(kv => kv.Key)?.Select(kv => kv.Value.Item2)?.Select((m,
                                                                                                  i) =>
                                                                                                     new
                                                                                                         Tuple
                                                                                                         <int, double>
                                                                                                         (i,
                                                                                                          m))
                             .ToArray();

            return tm.Refine(msg);
        }

        protected virtual bool constructRefinementRegionAndParameter(devDept.Geometry.Point3D offset = null)
        {
            // A null result from ConstructBoundaries fails the call; tuples with a null mesh are
            // skipped when translating.
            var tmp = ConstructBoundaries(_mrs);
            if (tmp == null)
                return false;
            // Regions move by the same offset as the remesher points in initialSetup.
            if (offset != null)
            {
                foreach (var mt in tmp)
                    if (mt?.Item1 != null)
                        mt.Item1.Translate(offset.X,
                            offset.Y,
                            offset.Z);
            }
            return (_refinementRegions = tmp) != null;
        }

        /// @brief Create metric per Vertex vector
        public static bool CreateMetrics(IList<devDept.Geometry.IndexTriangle> mts,
                                         IList<Point3D> pts,
                                         IEnumerable<Tuple<devDept.Eyeshot.Entities.Mesh,
                                                           MeshRefinementSettings.MetricType,
                                                           double>> ms,
                                         out EntityOperators.Map.KeyedHashset<int, int> v2fs,
                                         out IDictionary<int, Pair<MeshRefinementSettings.MetricType, double>> vid2metric)
        {
            // Fails with both outputs null when triangles, points or regions are null or empty.
            v2fs = null;
            vid2metric = null;

            if (mts == null || mts.Count == 0 ||
                pts == null || pts.Count == 0 ||
                ms == null || ms.Any() == false)
                return false;
            
            // For TRIA and QUAD mesh
            v2fs = MeshUtility.Vert.VertToMTMap(mts,
                                                pts.Count);
            if (v2fs == null)
                return false;
            // Concurrent copy of the vertex-to-triangle map, read by AverageEdgeLength inside the
            // parallel loop.
            var cv2fs = new System.Collections.Concurrent.ConcurrentDictionary<int, HashSet<int>>(v2fs);

            Benchmark bench = new Benchmark();

            bench.Start("Build RTree");
            
            // Spatial index of the vertex positions, so each region is tested only against points
            // within its bounding box.
            var rtree = RTreeUtility.BuildTree(pts);

            bench.Stop();

            ParallelOptions opt = new ParallelOptions
            {
                MaxDegreeOfParallelism = Environment.ProcessorCount
            };

            // One entry per vertex, starting at (ABSOLUTE, NaN), which means no size yet.
            var buf = metricBuffer(pts.Count);
            if (buf == null)
                return false;
            // A vertex inside several regions with positive sizes keeps the smallest of them,
            // whatever each region's metric type.
            foreach (var m in ms)
            {
                var mesh = m.Item1;
                var met_type = m.Item2;
                var met = m.Item3;

                if (mesh != null &&
                    mesh.Vertices != null &&
                    mesh.Vertices.Any())
                {
                    Point3D ll, ur;
                    // The region's box comes from its vertices; rtree.Intersects gives the
                    // candidate point ids, which IsPointInside then tests exactly.
                    devDept.Geometry.Utility.BoundingBox(mesh.Vertices,
                                                         out ll,
                                                         out ur);
                    var tria_bbox = RTreeUtility.BoxToRect(ll,
                                                           ur);
                    if (tria_bbox != null)
                    {
                        bench.Start("RTree intersect");
                        var rtree_result = rtree.Intersects(tria_bbox);

                        if (rtree_result != null)
                        {
                            bench.Start("Is point inside check - parfor direct");

                            // Each iteration reads and writes the buffer entry of its own vertex
                            // id.
                            System.Threading.Tasks.Parallel.ForEach(rtree_result,
                                        opt,
                                        (vid) =>
                            {
                                var tmp_pt = pts[vid];
                                if (tmp_pt != null &&
                                    mesh.IsPointInside(tmp_pt))
                                {
                                    var metric_pair = buf[vid];

                                    switch (met_type)
                                    {
                                        case MeshRefinementSettings.MetricType.ABSOLUTE:
                                            // lessThan treats a NaN or negative current size as
                                            // unset, so the first positive size is always taken
                                            // and later ones only replace it when smaller.
                                            if (!lessThan(met, metric_pair.Item2))
                                                // Dont set new value
                                                break;

                                            // Set new value
                                            metric_pair.Item1 = MeshRefinementSettings.MetricType.ABSOLUTE;
                                            metric_pair.Item2 = met;

                                            break;
                                        case MeshRefinementSettings.MetricType.RELATIVE:
                                            // A relative size scales the vertex's average adjacent
                                            // edge length: average 2.0 with factor 0.5 gives 1.0,
                                            // which replaces a current 1.5 but not 0.8.
                                            var avg_edge_l = MeshUtility.Edge.AverageEdgeLength(vid,
                                                                                                                   mts,
                                                                                                                   pts,
                                                                                                                   cv2fs);

                                            // A vertex with no measurable average edge length
                                            // keeps its entry.
                                            if(double.IsNaN(avg_edge_l))
                                                break;

                                            var met_rel = avg_edge_l * met;
                                            if (lessThan(met_rel, metric_pair.Item2))
                                            {
                                                // Set new value
                                                metric_pair.Item1 = MeshRefinementSettings.MetricType.RELATIVE;
                                                metric_pair.Item2 = met_rel;
                                            }

                                            break;
                                    }
                                }
                            }
                            );

                            bench.Stop();
                        }
                    }
                }
            }

            bench.Report(false,
                         false);

            // Succeeds only when the buffer has one entry per point; entries still at NaN mean no
            // region covers that vertex.
            return (vid2metric = buf) != null && vid2metric.Count == pts.Count;
        }

        /// <summary>
        /// Returns null for n below 1.
        /// </summary>
        protected static System.Collections.Concurrent.ConcurrentDictionary<int, Pair<MeshRefinementSettings.MetricType, double>> metricBuffer(int n)
        {
            if(n < 1)
                return null;
            return new System.Collections.Concurrent.ConcurrentDictionary<int, Pair<MeshRefinementSettings.MetricType, double>>(
                Enumerable
                .Range(0, n)
                .Select(vid => new KeyValuePair<int, Pair<MeshRefinementSettings.MetricType, double>>(vid, 
                                                                                                        new Pair<MeshRefinementSettings.MetricType, double>(MeshRefinementSettings.MetricType.ABSOLUTE,
                                                                                                            double.NaN))));
        }

        /// <summary>
        /// True when v is below t, with negatives treated as NaN: a NaN or negative t always gives
        /// true, otherwise a NaN or negative v gives false. Examples: (2, NaN) true, (2, 5) true,
        /// (5, 2) false, (-1, 5) false.
        /// </summary>
        protected static bool lessThan(double v, double t)
        {
            double tol = (t < 0) ?
                         double.NaN :
                         t,
                   val = (v < 0) ?
                         double.NaN :
                         v;

            return double.IsNaN(tol) ||
                   val < tol;
        }

        // Metrics defined by regions can overfocus very quickly, thereby leading to hard to solve situations for remesher
        // Edges, that have the size to their metric nearly assigned wont be coarsened, but being focused anyway
        protected void verifySizeAndUpdateMetrics(IList<devDept.Geometry.IndexTriangle> mts,
                                                  IList<devDept.Geometry.Point3D> pts,
                                                  IList<double> metrics,
                                                  EntityOperators.Map.KeyedHashset<int, int> v2fs,
                                                  double relative_tol = 0.01)
        {

            if (mts == null ||
                pts == null ||
                metrics == null ||
                v2fs == null)
                return;
            // Just sets Vertex metrics to NaN, if its too similar to the current edge lengt on avg
            for (int i = 0; i < metrics.Count; i++)
            {
                var m = metrics[i];

                // A NaN m gives a NaN tolerance here, but the check below skips such entries.
                double f_tol = m * relative_tol;

                if (double.IsNaN(m) ||
                    !pts.IsValidIndex(i))
                    continue;

                var avg = MeshUtility.Edge.AverageEdgeLength(i,
                                                             mts,
                                                             pts,
                                                             v2fs);

                if (double.IsNaN(avg))
                    continue;
                // Example: metric 1.0 with tolerance 0.01 allows a gap of 0.01; an average edge of
                // 0.995 differs by 0.005, so the metric is dropped, while 0.98 keeps it.
                if (Math.Abs(m - avg) < f_tol)
                {
                    metrics[i] = double.NaN;
                }
            }
        }
    }
}

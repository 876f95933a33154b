/*
 * Divides input geometry into volume pieces. It builds a coloured boundary map from two node sets,
 * concatenates it into one coloured triangle mesh, computes closed volumes, assigns each resulting
 * domain a source geometry, then collapses domains around pivot volumes into per-pivot meshes. Run
 * drives these steps in order and stops with a Log message at the first failure. The volume step
 * runs as a task alongside a second task that reads VolumeIGN2FWNs, and Run waits for both.
 * Results are held in _dinfo, _d2src, _p2m and _d2cl and exposed through read-only properties,
 * which stay null until Run reaches the matching step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using EntityOperators;
using EntityOperators.Map;
using CM2Util;
using Tuple = System.Tuple;

namespace LORRAVIA
{
    using BoundaryMap = GeometryBoundaryMap;

    public partial class GeometryDivider : GeometryProcessor
    {
        public const double DEFAULT_VOLUME_THRESHOLD = 1;
        /// <summary>
        /// When false, defineROI succeeds without building a region of interest, and the roi stays
        /// null.
        /// </summary>
        public bool DetermineROI = true;
        protected Domain.Info _dinfo; // key id
        /// <summary>
        /// Maps each domain id to its chosen source geometry; it is filled by the find-source step
        /// and pruned by RemovePieces.
        /// </summary>
        protected Dictionary<int, SourceGeomInfo> _d2src;
        /// <summary>
        /// Filled by Boundary.Collapse and exposed as Pivot2Mesh.
        /// </summary>
        protected Dictionary<int, ColouredMesh> _p2m;
        /// <summary>
        /// Filled together with _p2m by Boundary.Collapse and exposed as Domain2Cluster.
        /// </summary>
        protected KeyedHashset<int, int> _d2cl;

        /// <summary>
        /// Relative tolerance passed to validateByDividedVolume; 0.001 accepts a divided total
        /// within 0.1% of the input volume.
        /// </summary>
        public double VolumeDeltaTolerance { get; set; } = 0.001;

        public GeometryDivider(GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) : base(gpa, bw) { }

        public virtual bool Run(IEnumerable<IGraphGeometryNode> igns, IEnumerable<IGraphGeometryNode> spls,
            FindSource find_source = null,
            IEnumerable<IGraphGeometryNode> not_roi = null,
            params Tuple<VolumeCollapsingMethods.GetPivotDelegate, object>[] pivot_params)
        {
            // Progress is reported at 1 with a message, and when Misc.Abort signals a stop, Run
            // returns false before any geometry is collected.
            var pcb = GeomProcArgs.ProgressUpdateCallBack(_bw);
            if (Misc.Abort(pcb, 1, "Collecting Geometries")) return false;

            if (!getColouredBoundaryMap(igns, spls))
            {
                Log = "Invalid input data";
                return false;
            }

            // CleanConcat yields the combined triangles, points and triangle-to-colour table that
            // feed the volume computation.
            if (!ColouredBoundaryMap.CleanConcat(out var imts, out var ipts, out var idx2colr))
            {
                Log = "Invalid input data";
                return false;
            }

            if (ColouredBoundaryMap?.VolumeIGNs == null || ColouredBoundaryMap.UID2IGN == null)
            {
                Log = "Error preparing data for processing";
                return false;
            }

            /////////////////////////
            //// Procedure 1 ////////
            bool find_hull()
            {
                // When DetermineROI is off this always succeeds, and the roi is null.
                if (!defineROI(out var roi, not_roi))
                {
                    Log = "Could not determine region(s) of interest";
                    return false;
                }
                // When _gpa is null, partition settings with the default quality are created here.
                var pset = _gpa ?? new VolumeSkin.PartitionSettings(default(VolumeSkin.PartitionSettings.Quality), null, null, null, false);
                // A non-positive partition size is replaced by the bounding-box diagonal of the
                // input points; for example, corners (0,0,0) and (3,4,0) give 5. If the box
                // corners are null, the size becomes 0.
                if (pset.SizeOfPartitionSpace <= 0) {
                    Utility.BoundingBox(ipts, out Point3D p1, out Point3D p2);
                    pset.SizeOfPartitionSpace = p1 != null && p2 != null? Math.Abs(p1.DistanceTo(p2)) : 0;
                }
                // The box centre is passed to the volume as its offset and later to
                // procPersistentSurface.
                var cn = Misc.GetBoundingBoxCentre(ipts);
                Volume volume = getVolume( imts, ipts, idx2colr, pset, roi, cn, pcb);
                volume.RemoveTriangleDelegate = remove_triangles;
                if (volume == null || !volume.Run(pset?.Msg))
                {
                    Log = "Error finding closed volumes";
                    return false;
                }

                // The domain info must be stored before the checks below, which read _dinfo.D2Vol.
                _dinfo = volume.DInfo;

                /////////////////////////
                //// Procedure 2 //////// to create persistent surface & verticals
                if (!procPersistentSurface(volume, cn))
                {
                    return false;
                }
                // The division is accepted if it yields more pieces than there are input geometry
                // nodes, or if a persistent surface carries a UID from the map's SplUID.
                if (!validateByNumberOfDividePieces() && !validateByPresenceOfNewPersistentSurface())
                {
                    Log = "The divide does not yield any new volume piece. Please ensure that:\n\n" +
                        "1. Surfaces cut through any piece of external boundary\n" +
                        "2. All cutting volumes are watertight";
                    return false;
                }
                if (!validateByDividedVolume(VolumeDeltaTolerance))
                {
                    Log = "There are missing volume pieces which the divided geometries sum up to a total volume less than the original.";
                    return false;
                }
                return true;
            }
            // find_hull and the VolumeIGN2FWNs access run concurrently, and both must return true
            // for Run to continue.
            System.Threading.Tasks.Task<bool> T1 = System.Threading.Tasks.Task.Factory.StartNew(find_hull);
            Task<bool> T2 = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // starts backgroud loading
                return ColouredBoundaryMap?.VolumeIGN2FWNs != null;
            });
            var T_all = System.Threading.Tasks.Task.WhenAll(new Task<bool>[] { T1, T2 });
            T_all.Wait();
            // WhenAll returns one bool per task, in task order; any false ends Run.
            if (T_all.Result.Any(r => !r)) return false;

            /////////////////////////
            //// Procedure 3 ////
            // for the simple (common) set, there's nothing to choose
            if (!(find_source?.Invoke(ColouredBoundaryMap, DomainInfo, out _d2src, pcb) ?? // null-able; default first
                DivideAllOperationNodeExtension.ChooseMaterialAssignment(ColouredBoundaryMap, DomainInfo, out _d2src, pcb)))
            {
                Log = "Error finding source geometries";
                return false;
            }

            ///////////////////////
            //// Procedure 4 ////
            pcb?.Invoke(95, "Cleaning up divided geometries...");
            // This stays null, so Collapse receives no preselected indices.
            HashSet<int> selected_pivot_indices = null;
            // Pivots come from findPivotVolumes, which falls back to every domain when the filters
            // leave nothing.
            if (!Boundary.Collapse(findPivotVolumes(pivot_params),
                                    DomainInfo,
                                   out _p2m, out _d2cl, selected_pivot_indices))
            {
                Log = "Error cleaning up small geometries";
                return false;
            }
            // The final result is the conformity check over the collapsed pivot meshes.
            return conformityCheck(Pivot2Mesh?.Values);
        }
        
        /// <summary>
        /// Callback given to the volume. It returns the input unchanged when no node is an
        /// INotVolumeConstraint. Otherwise it keeps only the triangles that have a colour belonging
        /// to some other node, renumbers them consecutively, and drops vertices that are no longer
        /// referenced.
        /// </summary>
        bool remove_triangles(
            IList<IndexTriangle> in_triangles, IList<Point3D> in_points, KeyedHashset<int, int> in_idx2colr,
            out IList<IndexTriangle> out_triangles, out IList<Point3D> out_points, out KeyedHashset<int, int> out_idx2colr)
        {
            out_triangles = null;
            out_points = null;
            out_idx2colr = null;

            // are there any not_volume_constraints_but?
            if (!ColouredBoundaryMap.IGNs.Any(ign => ign is INotVolumeConstraint)) // no need to filter
            {
                out_triangles = in_triangles;
                out_points = in_points;
                out_idx2colr = in_idx2colr;
                return true;
            }

            if (in_triangles == null || in_points == null || in_idx2colr == null) return false;
            var map = ColouredBoundaryMap.Colr2IGN;
            // A triangle survives if any of its colours maps to a node that is not an
            // INotVolumeConstraint; colours absent from the map count as removable.
            bool keep(IEnumerable<int> colrs)
            {
                foreach(var c in colrs)
                {
                    if (map.TryGetValue(c, out var ign) && !(ign is INotVolumeConstraint)) return true;
                }
                return false;
            }
            if (map == null) return false;

            out_triangles = new List<IndexTriangle>();
            out_idx2colr = new KeyedHashset<int, int>();
            // pick triangles to keep, that is triangles not labelled as to_be_removed
            foreach (var kv in in_idx2colr)
            {
                if (keep(kv.Value))
                {
                    // The new index is the count before adding, so output triangle i and its
                    // colour entry stay aligned.
                    out_idx2colr.Add(out_triangles.Count, kv.Value);
                    out_triangles.Add(in_triangles[kv.Key]);
                }
            }
            // Unused vertices are removed and the triangle indices remapped, and the filter's
            // success flag becomes the result.
            var stat = Filter.FilterOutUnusedVertices(out_triangles, in_points, out var mts, out var pts, out var _);
            out_triangles = mts;
            out_points = pts;
            return stat;
        }

        /// <summary>
        /// Starts with every domain index 0..Count-1 and intersects it with the set each usable
        /// delegate returns for DomainInfo. Entries with a null delegate, a null argument or a null
        /// result are skipped. If the intersection comes out empty, all indices are used again:
        /// filters {1,2} and {3} leave nothing, so every domain becomes a pivot.
        /// </summary>
        protected virtual HashSet<int> findPivotVolumes(Tuple<VolumeCollapsingMethods.GetPivotDelegate,
                                 object>[] pivot_params)
        {
            // Null until source geometries have been chosen.
            if (Domain2Source == null) return null;
            var pvt = Enumerable.Range(0, Domain2Source.Count);
            if (pivot_params != null) foreach(var fp_prms in pivot_params)
            {
                    if (fp_prms?.Item1 != null && fp_prms?.Item2 != null)
                    {
                        var s = fp_prms.Item1(DomainInfo, fp_prms.Item2);
                        if (s != null) pvt = pvt.Intersect(s);
                    }
            }
            return new HashSet<int>(pvt.Any() ? pvt : Enumerable.Range(0, Domain2Source.Count));
        }

        /// <summary>
        /// Returns the UIDs of the objects that are IPersistentSurface, passed through
        /// WhereInstanced; the sequence is evaluated lazily.
        /// </summary>
        public static IEnumerable<string> UIDsOfIPersistentSurface(IEnumerable<object> objs)
        {
            if (objs == null) return null;
            var isurf = objs.OfType<IPersistentSurface>();
            if (isurf == null) return null;
            var usurf = isurf.Select(ip => ip?.UID);
            if (usurf == null) return null;
            return usurf.WhereInstanced();
        }

        #region IGN
        protected virtual bool getColouredBoundaryMap(IEnumerable<IGraphGeometryNode> esns, IEnumerable<IGraphGeometryNode> spls)
        {
            // The persistent-surface UIDs from both sets become the priority list, and the map
            // counts as valid only if it holds at least one node.
            ColouredBoundaryMap =
                FaceColouredBoundaryMap.Create(esns.WhereInstanced(), spls.WhereInstanced(), UIDsOfIPersistentSurface(esns.Concat(spls)));
            return ColouredBoundaryMap?.IGNs != null && ColouredBoundaryMap.IGNs.Count > 0;
        }

        protected virtual bool defineROI(out CM2Util.Shell roi, IEnumerable<IGraphGeometryNode> not_roi = null)
        {
            roi = null;
            return !DetermineROI || ColouredBoundaryMap.CreateROI(out roi, not_roi);
        }

        /// <summary>
        /// Override point for the volume implementation; by default it builds a DividedVolume over
        /// the concatenated mesh and this map.
        /// </summary>
        protected virtual Volume getVolume(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, KeyedHashset<int, int> idx2colr, 
            VolumeSkin.PartitionSettings pset, CM2Util.Shell roi, Point3D offset = null, Misc.UpdateProgressCallBack pcb = null)
            => new DividedVolume(mts, pts, idx2colr, ColouredBoundaryMap, pset, roi, offset, pcb);
        #endregion

        /// <summary>
        /// Compares the total volume of the input geometry nodes that are not persistent surfaces
        /// with the summed domain volumes. With an input of 100 and a divided total of 99.95, delta
        /// is 0.0005 &lt; 0.001 and the check passes. A divided total above the input also passes,
        /// and an empty sum gives NaN and fails.
        /// </summary>
        protected override bool validateByDividedVolume(double tol = 0.001)
        {
            if (ColouredBoundaryMap?.ESNs == null || _dinfo?.D2Vol == null) return false;
            var surfs = ColouredBoundaryMap.ESNs.Where(ign => !(ign is IPersistentSurface)).OfType<GeometryNode>();
            double volume0 = surfs.Any() ? surfs.Sum(gn => gn.Volume) : double.NaN;
            double volume1 = _dinfo.D2Vol.Any() ? _dinfo.D2Vol.Sum(kv => kv.Value) : double.NaN;
            if (double.IsNaN(volume0) || double.IsNaN(volume1)) return false;
            var delta = Math.Abs(volume1 - volume0) / volume0;
            return volume1 > volume0 || delta < tol; // some had big roi, inputs smaller
        }

        /// <summary>
        /// True only if the division produced more domains than there were input geometry nodes
        /// that are not persistent surfaces.
        /// </summary>
        protected override bool validateByNumberOfDividePieces()
        {
            if (ColouredBoundaryMap?.ESNs == null || _dinfo?.D2Vol == null) return false;
            var orininal = ColouredBoundaryMap.ESNs.OfType<GeometryNode>().Where(gn => !(gn is IPersistentSurface)).Count();
            var divided = _dinfo.D2Vol.Count;
            return orininal < divided;
        }

        /// <summary>
        /// True when the UID of any persistent surface is among the map's SplUID.
        /// </summary>
        protected override bool validateByPresenceOfNewPersistentSurface() => 
             PersistentSurfaces != null && ColouredBoundaryMap?.SplUID != null && PersistentSurfaces.Select(kv => kv.Key.UID).Intersect(ColouredBoundaryMap.SplUID).Any();

        #region post trim
        /// <summary>
        /// Drops every domain whose source node is in the given set and returns whether any domain
        /// remains. ToArray snapshots the matches so the dictionary can be changed inside the loop.
        /// </summary>
        public bool RemovePieces(ISet<IGraphGeometryNode> pieces_to_discard)
        {
            foreach(var kv in _d2src.Where(kv => pieces_to_discard.Contains(kv.Value.IGN)).ToArray())
            {
                _d2src.Remove(kv.Key);
            }
            return _d2src.Any();
        }
        public Domain.Info DomainInfo => _dinfo;
        public IReadOnlyDictionary<int, SourceGeomInfo> Domain2Source => _d2src;
        public IReadOnlyDictionary<int, ColouredMesh> Pivot2Mesh => _p2m;
        public KeyedHashset<int, int> Domain2Cluster => _d2cl;

        // use UID insted of ID to fetch meshes
        public KeyedHashset<string, int> SrcUIDToDomainID
        {
            get
            {
                // Groups pivot ids by the UID of their source node. Pivot keys are looked up as
                // domain ids in Domain2Source, and pivots with no mesh or with a null or empty UID
                // are skipped.
                if (Pivot2Mesh == null || Domain2Source == null) return null;
                var uidToID = new KeyedHashset<string, int>();
                foreach (var kv in Pivot2Mesh)
                {
                    var id = kv.Key;
                    if (kv.Value != null && Domain2Source.TryGetValue(id, out var info) && !string.IsNullOrEmpty(info?.IGN?.UID))
                    {
                        uidToID.Add(info.IGN.UID, id);
                    }
                }
                return uidToID;
            }
        }

        /// <summary>
        /// Signature of a custom source-assignment step, which must return true and fill d2src for
        /// Run to continue.
        /// </summary>
        public delegate bool FindSource(ColouredBoundaryMap map, Domain.Info di, out Dictionary<int, SourceGeomInfo> d2src, Misc.UpdateProgressCallBack pcb = null);
        #endregion
    }
}

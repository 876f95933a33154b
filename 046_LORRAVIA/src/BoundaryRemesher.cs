/*
 * Wraps a triangle mesh and its index-to-colour map for the CM2 remesher, adding boundary-specific
 * behaviour to the RemeshX base. Its overrides supply several pieces. Edge constraints come from
 * patch and feature edges derived from the colour map. Automatic min/max sizes come from the
 * per-vertex Metrics when any is positive, else from the settings' resolutions, and applyMinMax
 * also pushes gradation and quality values to the remesher. check_error handles one error code by
 * copying the input back as output.
 */
#region

using System.Collections.Generic;
using System.Linq;
using CM2Util;
using EntityOperators;
using Misc = CM2Util.Misc;
using devDept.Geometry;

#endregion

namespace LORRAVIA
{
    // Remesh.cs
    // Contans all data for remeshing which is being needed for C++ CM2 module
    public class BoundaryRemesher : RemeshX
    {
        #region Constructors

        /// <summary>
        /// Takes triangles and vertices from the coloured mesh and keeps its index-to-colour map,
        /// which DetermineAutoEdgeConstraints and check_error invert.
        /// </summary>
        public BoundaryRemesher(ColouredMesh cm,
                                RemeshSettings rset)
            : this(cm?.Triangles,
                   cm?.Vertices,
                   rset)
        {
            Idx2Colr = cm?.Idx2Colr;
        }

        public BoundaryRemesher(IEnumerable<IndexTriangle> mts,
                                IEnumerable<Point3D> pts,
                                RemeshSettings rset)
            : base(mts,
                   pts,
                   rset)
        {
        }

        #endregion

        /// <summary>
        /// Factory override, so instances made through the base are BoundaryRemesher objects
        /// holding the given data.
        /// </summary>
        public override Remesh Create(IEnumerable<IndexTriangle> mts,
                                      IEnumerable<Point3D> pts,
                                      RemeshSettings rset)
        {
            return new BoundaryRemesher(mts,
                                        pts,
                                        rset);
        }

        /// <summary>
        /// Included vertex ids are the serialized patch and feature edges from PatchEdges, cast to
        /// uint. exc_vids stays null, and false is returned when PatchEdges fails or serialization
        /// gives null.
        /// </summary>
        public override bool DetermineAutoEdgeConstraints(out List<uint> inc_vids,
            out List<uint> exc_vids,
            IEnumerable<int> exc_es_from_mtids = null)
        {
            inc_vids = null;
            exc_vids = null;
            if (!PatchEdges(IMTs,
                            Idx2Colr?.InverseMap(),
                            out var patch_and_feature_edges))
                return false;

            inc_vids = patch_and_feature_edges.Serialize()?
                                              .Select(vid => (uint)vid)?
                                              .ToList();

            return inc_vids != null;
        }

        public override bool DetermineAutoMinMax(out double min_h,
                                                 out double max_h,
                                                 IList<int> mtids = null,
                                                 Messenger msg = null)
        {
            min_h = double.NaN;
            max_h = double.NaN;
            if (BoundaryRemesherSettings == null)
                return false;

            // Example: Metrics {NaN, 0.5, 2.0, 0} give min_h 0.5 and max_h 2.0; with no positive
            // metric, min_h uses MaxResolution and max_h uses MinResolution in GetSize.
            var non_nan_metrics = Metrics?.Where(m => !double.IsNaN(m) &&
                                                      m > 0);
            // If we use metrics, we wont evaluate auto min max
            if (non_nan_metrics != null && non_nan_metrics.Any())
            {
                min_h = non_nan_metrics.Min();
                max_h = non_nan_metrics.Max();
            }
            else
            {
                min_h = RemeshSettings.GetSize(IPts,
                                               BoundaryRemesherSettings.MaxResolution);
                max_h = RemeshSettings.GetSize(IPts,
                                               BoundaryRemesherSettings.MinResolution);
            }

            return !double.IsNaN(min_h) &&
                   !double.IsNaN(max_h);
        }

        #region Protected Methods

        /// <summary>
        /// Short-circuits: gradation is pushed only after the base min/max succeeds, and quality
        /// only after gradation succeeds.
        /// </summary>
        protected override bool applyMinMax(IList<int> mtids = null,
                                            Messenger msg = null)
        {
            return base.applyMinMax(mtids,
                                    msg) &&
                   applyGradationSettings() &&
                   applyQualitySettings();
        }

        protected virtual bool applyGradationSettings()
        {
            var r = Remesher;

            var s = Settings as BoundaryRemesherSettings;
            // Fails when Misc.CommonChecks rejects the remesher or the settings; the cast gives
            // null when Settings is not a BoundaryRemesherSettings.
            if (!Misc.CommonChecks(r,
                                   s))
                return false;

            r.Set(CM2Interop.CM2RemeshCLI.Settings.GRADATION_MESH_1D_SMOOTHING,
                s.Gradation1D);
            r.Set(CM2Interop.CM2RemeshCLI.Settings.GRADATION_MESH_2D_SMOOTHING,
                s.Gradation2D);

            return true;
        }

        protected virtual bool applyQualitySettings()
        {
            var r = Remesher;

            var s = Settings as BoundaryRemesherSettings;
            if (!Misc.CommonChecks(r,
                                   s))
                return false;

            r.Set(CM2Interop.CM2RemeshCLI.Settings.OPTIMIZATION_LEVEL,
                s.OptimLevel);

            r.Set(CM2Interop.CM2RemeshCLI.Settings.SHAPE_QUALITY_THRESHOLD,
                s.ShapeQuality);

            return true;
        }

        /// <summary>
        /// For error code -108, the input triangles, points and inverted colour map become the
        /// output. retval then tells whether all three are non-empty, and false is returned; any
        /// other code returns true with retval false.
        /// </summary>
        protected override bool check_error(out bool retval,
                                             Messenger msg = null)
        {
            retval = false;
            if (ECode == -108)
            {
                _omts = IMTs?.ToList();
                _opts = IPts?.ToList();
                Colr2Idx = Idx2Colr?.InverseMap();

                retval = _omts != null &&
                         _omts.Count > 0 &&
                         _opts != null &&
                         _opts.Count > 0 &&
                         Colr2Idx != null &&
                         Colr2Idx.Count > 0;
                return false;
            }

            return true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null when Settings holds another RemeshSettings type.
        /// </summary>
        public BoundaryRemesherSettings BoundaryRemesherSettings
        {
            get { return Settings as BoundaryRemesherSettings; }
        }

        #endregion
    }
}

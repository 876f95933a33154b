/*
 * Builds and caches the fracture data shown in a DFN preview, extended over the material and
 * control volumes and moved to the chosen placement point. The constructors and the notification
 * methods DFNSelectionChanged, DFNEdited and PlacementPtChanged only set a pending state.
 * GetDFNData then does the matching work through DFNUtil and resets the state to NONE. When a
 * placement shift would carry the DFN box outside the volumes' combined extents, the data is
 * re-extended over the enlarged box before it is moved. Non-empty results are cached per DFN ID,
 * so switching back to a DFN reuses its data instead of extending it again.
 */
using DFN3DModel;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RS3
{
    ///<summary>
    ///Class that has all the data needed to preview the extended DFN
    /// </summary>
    public class DFNPreviewData
    {
        /// <summary>
        /// The work GetDFNData owes on its next call: EXTEND recomputes the extension, PLACE only
        /// moves the data (re-extending if needed), and NONE returns what is stored.
        /// </summary>
        private enum PENDING
        {
            NONE, EXTEND, PLACE
        }
        private DFNApplicationSettings _DFNSettings;

        private IReadOnlyList<GeometryNode> _MaterialVols;
        private IReadOnlyList<Tuple<GeometryNode, List<GeometryNode>>> _ControlVols;

        /// <summary>
        /// Per-ID cache filled by DFNSelectionChanged when it leaves a DFN; a later switch back to
        /// that ID restores the data and skips extension.
        /// </summary>
        private Dictionary<string, IReadOnlyList<DFNData>> _DFNs_Applied { get; set; } =
            new Dictionary<string, IReadOnlyList<DFNData>>();
        private PENDING _IsPending;
        private ILongActionHandler _LongActionHandler;
        /// <summary>
        /// ID of the DFN whose data DFNApplied currently holds; it is the key used when caching in
        /// DFNSelectionChanged.
        /// </summary>
        private string _ID = "";

        public DFNPreviewData(DFNApplicationSettings dfn_settings,
            IReadOnlyList<GeometryNode> mvols,
            IReadOnlyList<Tuple<GeometryNode, List<GeometryNode>>> cvols,
            ILongActionHandler lah)
        {
            _ID = dfn_settings.DFN.ID;
            _DFNSettings = dfn_settings;
            _MaterialVols = mvols;
            _ControlVols = cvols;
            // A fresh preview has no data yet, so the first GetDFNData call must extend.
            _IsPending = PENDING.EXTEND;
            _LongActionHandler = lah;
            DFNApplied = new List<DFNData>();
            WarningMsg = "";
            SetPlacementLabel();
        }

        public DFNPreviewData(DFNApplicationSettings dfn_settings,
            IReadOnlyList<GeometryNode> mvols,
            IReadOnlyList<Tuple<GeometryNode, List<GeometryNode>>> cvols,
            IReadOnlyList<DFNData> dfn_data,
            ILongActionHandler lah) : this(dfn_settings, mvols, cvols, lah)
        {
            // The supplied data is taken as already extended; GetDFNData may still upgrade NONE to
            // PLACE if the placement point is off the box minimum.
            DFNApplied = dfn_data;
            _IsPending = PENDING.NONE;
        }

        public IReadOnlyList<DFNData> GetDFNData(DFNSetModel DFNToUse)
        {
            SetPlacementLabel();
            // Nothing pending but a placement point farther than the tolerance from the box
            // minimum means the stored data still has to be moved; a pending EXTEND is left as is.
            if (_IsPending == PENDING.NONE && ! IsPlacementTrivial(DFNToUse, DFNUtil.PlacementTol))
            {
                _IsPending = PENDING.PLACE;
            }

            // NONE case: the stored data is returned unmoved.
            IReadOnlyList<DFNData> to_be_used = DFNApplied;
            switch (_IsPending)
            {
                case PENDING.EXTEND:
                    DFNUtil.GetExtendedDFNData(
                        DFNToUse,
                        _MaterialVols,
                        _ControlVols,
                        out var extended_dfn_data,
                        _LongActionHandler
                        );
                    // DFNApplied keeps the unplaced extension; the placed result is only returned
                    // and is never written back to DFNApplied.
                    DFNApplied = extended_dfn_data;
                    to_be_used = extended_dfn_data;

                    var pts = ((_DFNSettings.DFN.BoxMin as Point2D).Clone() as Point3D,
                        (_DFNSettings.LocationSmCoords as Point2D).Clone() as Point3D);
                    // The 1e-12 tolerance makes any measurable offset between box minimum and
                    // location trigger placement.
                    if (!DFNUtil.IsPlacementTrivial(pts.Item1, pts.Item2, 1e-12))
                    {
                        // If the shift pushes the box outside the volumes' extents, the
                        // re-extended data replaces DFNApplied before it is moved.
                        if (IsDFNExtrapolated(DFNToUse, pts.Item1, pts.Item2,
                            out var dfn_extrapolated))
                        {
                            DFNApplied = dfn_extrapolated;
                        }
                        to_be_used = DFNUtil.ApplyPlacement(DFNApplied, pts.Item1, pts.Item2);
                    }
                    break;
                case PENDING.PLACE:
                    var new_placement_pt =
                        (_DFNSettings.LocationSmCoords as Point2D).Clone() as Point3D;
                    // Here the origin is DFNToUse's box minimum, whereas the EXTEND case reads it
                    // from the settings' DFN.
                    var orig = (DFNToUse.BoxMin as Point2D).Clone() as Point3D;
                    // 1 case is if the dfn_to_use is moved unsustainably then re-extrapolate
                    if (IsDFNExtrapolated(DFNToUse, orig, new_placement_pt, out var dfn_extrapo))
                    {
                        DFNApplied = dfn_extrapo;
                    }
                    else if(!DFNApplied.Any()) // if dfn_to_use has not been extended yet
                    {
                        // Reached when the placement stays inside the extents but no extension
                        // exists yet, e.g. after switching to an uncached DFN with
                        // PlacementPtChanged called.
                        DFNUtil.GetExtendedDFNData(DFNToUse, _MaterialVols, _ControlVols,
                            out var extended_dfn_data_1, _LongActionHandler);
                        DFNApplied = extended_dfn_data_1;
                    }

                    // 2 apply the placement to the dfn
                    var res = DFNUtil.ApplyPlacement(DFNApplied, orig, new_placement_pt);
                    // A non-empty result also clears any earlier warning.
                    WarningMsg = res.Any() ? "" : "Unexpected error: dfn extrapolation is empty.";
                    to_be_used = res;
                    break;
                case PENDING.NONE:
                    break;
            }

            // Any work is consumed here; later calls return the stored data until a notification
            // sets a state again.
            _IsPending = PENDING.NONE;
            return to_be_used;
        }

        public void DFNSelectionChanged(DFNSetModel DFNToUse)
        {
            // Empty or null lists are not cached, so a DFN whose extension gave nothing is
            // extended again when reselected.
            if (DFNApplied != null && DFNApplied.Any())
            {
                _DFNs_Applied[_ID] = DFNApplied;
            }

            _ID = DFNToUse.ID;
            if (!_DFNs_Applied.ContainsKey(_ID))
            {
                DFNApplied = new List<DFNData>();
                _IsPending = PENDING.EXTEND;
            }
            else
            {
                DFNApplied = _DFNs_Applied[_ID];
                _IsPending = PENDING.NONE;
            }

            WarningMsg = "";
        }

        /// <summary>
        /// DFNEdited forces full re-extension; the stale cache entry for this ID is overwritten on
        /// the next selection change, since the new data is then saved.
        /// </summary>
        public void DFNEdited()
        {
            _IsPending = PENDING.EXTEND;
        }

        public void PlacementPtChanged()
        {
            _IsPending = PENDING.PLACE;
        }

        private bool IsPlacementTrivial(DFNSetModel DFNToUse, double tol)
        {
            var pts = ((_DFNSettings.LocationSmCoords as Point2D).Clone() as Point3D,
                       (DFNToUse.BoxMin as Point2D).Clone() as Point3D);
            return DFNUtil.IsPlacementTrivial(pts.Item1, pts.Item2, tol);
        }

        /// <summary>
        /// Returns true only when the shift from origPt to pt takes the DFN box outside the region
        /// extents and re-extension succeeds; otherwise false with an empty list.
        /// </summary>
        private bool IsDFNExtrapolated(DFNSetModel dfn_to_adapt,
             Point3D origPt, Point3D pt, out IReadOnlyList<DFNData> dfn_extrapolated)
        {
            dfn_extrapolated = new List<DFNData>();
            if (DFNUtil.IsPlacementTrivial(pt, origPt, DFNUtil.PlacementTol))
                return false;

            var control_vol_graphs = _ControlVols.Select(c => c.Item1).ToList();

            // get original dfn's region bounding box
            DFNUtil.GetExtents(_MaterialVols, control_vol_graphs, out var orig_min, out var orig_max);

            // get a clone of dfn_to_adapt's overall bounding box
            var pts = ((dfn_to_adapt.BoxMin as Point2D).Clone() as Point3D,
                       (dfn_to_adapt.BoxMax as Point2D).Clone() as Point3D);

            // compute transformation vector: coordinate of location to another
            var orig_p = new Vector3D(origPt, pt);
            var orig_p_dir = ((Vector2D)orig_p).Clone() as Vector3D;
            // Only the signs of the components are used below, so the length does not matter.
            orig_p_dir.Normalize();

            // shift min if orig_p points in any positive axis direction
            if ((Vector3D.Dot(orig_p_dir, Vector3D.AxisX) > 0) ||
                (Vector3D.Dot(orig_p_dir, Vector3D.AxisY) > 0) ||
                (Vector3D.Dot(orig_p_dir, Vector3D.AxisZ) > 0))
            {
                // E.g. a shift of (5,0,0) lowers min.X by 5 and leaves max alone, growing the box
                // 5 units toward -X; a mixed-sign shift such as (5,-3,0) moves both corners.
                pts.Item1 -= orig_p;
            }

            // shift max if orig_p points in any negative axis direction
            if ((Vector3D.Dot(orig_p_dir, Vector3D.AxisX) < 0) ||
                (Vector3D.Dot(orig_p_dir, Vector3D.AxisY) < 0) ||
                (Vector3D.Dot(orig_p_dir, Vector3D.AxisZ) < 0))
            {
                pts.Item2 -= orig_p;
            }

            // True when the adjusted box fits inside the region on all three axes.
            var x = orig_min.X <= pts.Item1.X && orig_min.Y <= pts.Item1.Y &&
                orig_min.Z <= pts.Item1.Z &&
                pts.Item2.X <= orig_max.X && pts.Item2.Y <= orig_max.Y &&
                pts.Item2.Z <= orig_max.Z;

            if (x) // no need to extrapolate
                return false;

            // The new bounds are the union of the region and the adjusted box.
            var new_min = Aux.GetMinComponents(orig_min, pts.Item1);
            var new_max = Aux.GetMaxComponents(orig_max, pts.Item2);

            //re-extend
            if (DFNUtil.GetExtendedDFNData(
                new DFNSetModel(dfn_to_adapt, true), new_min, new_max,
                out var dfn_extra, _LongActionHandler) == false)
                return false;

            dfn_extrapolated = dfn_extra;

            return true;
        }

        /// <summary>
        /// Extended data for _ID before any placement is applied.
        /// </summary>
        private IReadOnlyList<DFNData> DFNApplied
        {
            get;set;
        }

        public LeaderAndText PlacementLabel
        {
            get;private set;
        }

        public string WarningMsg
        {
            get;private set;
        }

        /// <summary>
        /// An optional point overrides the settings location; the label text is offset by (25,25)
        /// from the leader point.
        /// </summary>
        private void SetPlacementLabel(Point3D p = null)
        {
            var pt = p == null ? 
                (_DFNSettings.LocationSmCoords as Point2D).Clone() as Point3D
                : (p as Point2D).Clone() as Point3D;
            PlacementLabel = new LeaderAndText(
            pt, "Placement", new Font("Courier", 10), Color.Gray,
            new Vector2D(25, 25));
        }
    }
}

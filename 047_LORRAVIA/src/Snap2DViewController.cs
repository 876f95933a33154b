/*
 * Works out where the cursor should snap in a 2D CAD viewport and feeds that point into the
 * viewport's mouse events. For each mouse move or left-button event, GetSnapPoint gathers
 * candidates into static lists: a grid point, an ortho point along the lines through the current
 * ortho origin, and the closest object-snap (OSnap) point for each OSnap type across the viewport
 * entities. The candidate with the highest flag value wins. The handlers pass the snapped point to
 * the base event instead of the raw mouse position, and a SnapPointEntity marks it. When OSnap
 * tracking is active, a 500 ms DispatcherTimer is restarted on every move and draws tracking lines
 * once the cursor rests. The Snap and OSnap state is static, so every instance of this controller
 * shares it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace LORRAVIA
{
    public class Snap2DViewController : CAD2DViewportController
    {
        /// <summary>
        /// Last bit index that GetFlagAdvancePtr visits; GetHighestPriorityType also uses it to
        /// reject values with higher bits set.
        /// </summary>
        private static readonly int _maxBit = NumericExtensions.HighestSetBit(2048u) - 1;

        /// <summary>
        /// Sizes the per-type "closest" lists in OSnap, one slot for each bit of the same OSnap
        /// mask that MaskNonOSnapTypes applies.
        /// </summary>
        private static readonly int _numOSnapFlags =
            NumericExtensions.NumSetBits(2044u);

        /// <summary>
        /// First bit of the OSnap range; it is the starting point for flag walks and the base for
        /// converting between a flag bit and a slot index.
        /// </summary>
        private static readonly int _minOSnapBit =
            NumericExtensions.LowestSetBit(2044u);                  // L = 2

        /*
         * STATIC CLASSES THAT ARE USED TO CONFIGURE THE ARRAYS CONTAINED IN THEM
         * UPON STATIC INITIALIZATION.
         */

        private static class Snap
        {
            /// <summary>
            /// Called at the start of every GetSnapPoint, so candidates from an earlier mouse
            /// position never compete with the current ones.
            /// </summary>
            public static void ResetSnapLists()
            {
                SnapPoints.Clear();
                SnapEntities.Clear();
                OrthosIntersected.Clear();
            }

            /// <summary>
            /// Adds to all three lists together, so index i in each one describes the same OSnap
            /// candidate.
            /// </summary>
            public static void AddSnap(eSnapType type, LORRAVIA2DPoint point, RFC2DEntity ent, bool orthoIntersected)
            {
                SnapPoints.Add(Tuple.Create(point, type));
                SnapEntities.Add(Tuple.Create(ent, type));
                OrthosIntersected.Add(Tuple.Create(orthoIntersected, type));
            }

            /// <summary>
            /// Grid and ortho candidates are added to SnapPoints and SnapEntities only, so these
            /// two stay aligned by index. OrthosIntersected holds only OSnap candidates and is
            /// searched by type, not by index.
            /// </summary>
            public static List<Tuple<LORRAVIA2DPoint, eSnapType>> SnapPoints = new List<Tuple<LORRAVIA2DPoint, eSnapType>>();

            public static List<Tuple<RFC2DEntity, eSnapType>> SnapEntities = new List<Tuple<RFC2DEntity, eSnapType>>();

            public static List<Tuple<bool, eSnapType>> OrthosIntersected = new List<Tuple<bool, eSnapType>>();

        };

        private static class OSnap
        {
            /// <summary>
            /// Squared distance from the mouse to the nearest tracking-entry origin found this
            /// move. double.MaxValue means none has been found yet.
            /// </summary>
            private static double TrackingMinDist;

            private static TrackingLinesEntry TrackingMinEntry;

            /// <summary>
            /// Static initializers run in textual order, and OrthoParams is declared below, so
            /// OSnapParams.OrthoParams starts as null. GetSnapPoint assigns it whenever any OSnap
            /// flag is active.
            /// </summary>
            public static OSnap2DParams OSnapParams = new OSnap2DParams
            {
                OrthoParams = OrthoParams
            };

            public static IntersectedOrthoSnap2DParams OrthoParams = new IntersectedOrthoSnap2DParams();

            /// <summary>
            /// These four lists are written and read by slot index (flag bit minus _minOSnapBit),
            /// so they need one element per OSnap flag before the first SetClosestElement.
            /// </summary>
            public static List<double> ClosestDistances = new List<double>(_numOSnapFlags).InitializeUpToCapacity();

            public static List<LORRAVIA2DPoint> ClosestPoints = new List<LORRAVIA2DPoint>(_numOSnapFlags).InitializeUpToCapacity();

            public static List<RFC2DEntity> ClosestEntities = new List<RFC2DEntity>(_numOSnapFlags).InitializeUpToCapacity();

            public static List<bool> ClosestOrthosIntersected = new List<bool>(_numOSnapFlags).InitializeUpToCapacity();

            // The LORRAVIA2DEntity is actually an IOSnap2DEntity.
            public static Dictionary<RFC2DEntity, OSnapTracking2DParams> PersistentTrackingParams = new Dictionary<RFC2DEntity, OSnapTracking2DParams>();

            // Zero out all the closest tracking pt/entity/distances at the beginning of every mouse move.
            public static void ResetOSnap()
            {
                // double.MaxValue marks an empty slot; GetClosestElement reports false for it, and
                // any real squared distance is smaller.
                ClosestDistances.SetElementsUpToCount(double.MaxValue);
                ClosestPoints.SetElementsUpToCount(null);
                ClosestEntities.SetElementsUpToCount(null);
                ClosestOrthosIntersected.SetElementsUpToCount(false);

                TrackingMinDist = double.MaxValue;
                TrackingMinEntry = default(TrackingLinesEntry);
                // Clearing TrackingParams here means an entity only gets tracking params when
                // AddAllSnappableOSnapPoints looks them up for it.
                OSnapParams.TrackingParams = null;
            }


            // Record the tracking lines for an entity and keep the tracking entry
            // closest to the mouse.
            public static void SetClosestTrackingEntry(RFC2DEntity ent, OSnapTracking2DParams trackingParams)
            {
                var entries = trackingParams.TypeEntries;
                // Overwrites any earlier record for the entity. ResetOSnap never clears this
                // dictionary, so GetOSnapTrackingLines can still find an entity's lines on later
                // moves.
                PersistentTrackingParams[ent] = trackingParams;

                for (int i = 0; i < entries.Count; i++)
                {
                    var entity = entries[i];

                    // Squared distances rank the same as real distances, so no square root is
                    // needed. The strict < keeps the first entry on ties.
                    double d = MousePt.DistanceToSquared(entity.Origin);
                    if (d < TrackingMinDist)
                    {
                        TrackingMinDist = d;
                        TrackingMinEntry = entity;
                    }
                }
            }

            public static Tuple<double, TrackingLinesEntry> GetClosestTrackingEntry()
            {
                return Tuple.Create(TrackingMinDist, TrackingMinEntry);
            }


            // Record the properties associated with an OSnap.
            public static void SetClosestElement(int index, double dist, LORRAVIA2DPoint point, RFC2DEntity ent, bool orthoIntersected)
            {
                ClosestDistances[index] = dist;
                ClosestPoints[index] = point;
                ClosestEntities[index] = ent;
                // The ortho flag accumulates: once any candidate recorded in this slot intersected
                // ortho, it stays true until ResetOSnap, even if a later point replaces the
                // candidate.
                ClosestOrthosIntersected[index] = ClosestOrthosIntersected[index] || orthoIntersected;
            }

            // Get properties associated with OSnap
            public static bool GetClosestElement(int index, out double dist, out LORRAVIA2DPoint point, out RFC2DEntity ent, out bool orthoIntersected)
            {
                dist = ClosestDistances[index];
                point = ClosestPoints[index];
                ent = ClosestEntities[index];
                orthoIntersected = ClosestOrthosIntersected[index];

                // True only if SetClosestElement wrote this slot after the last reset.
                return dist != double.MaxValue;
            }

            /// <summary>
            /// AddAllSnappableOSnapPoints sets WorldPt to the mouse point before each entity query,
            /// so SetClosestTrackingEntry measures against the current position.
            /// </summary>
            private static LORRAVIA2DPoint MousePt { get { return OSnapParams.WorldPt; } }
        };

        public Snap2DViewController(CAD2DViewport viewport) : base(viewport)
        {
        }

        // Output function
        public Tuple<LORRAVIA2DPoint, eSnapType> GetSnapPoint(Snap2DControllerContext context)
        {
            // Each call builds the candidate list from scratch in a fixed order: grid, then ortho,
            // then OSnap. The order matters because GetHighestPrioritySnap keeps the earliest
            // candidate on ties.
            Snap2DViewController.Snap.ResetSnapLists();
            LORRAVIA2DPoint gridPt;
            /////////////////////////////////////////////////////////////
            // Check for a snappable grid point first,
            //////////////////////////////////////////////////////////////
            if (AnySharedFlags(context.ActiveTypes, eSnapType.GRID))
            {
                // If there is a snappable grid point, add it and
                // give it the GRID tag.
                gridPt = GetSnappableGridPoint(context);
                // GetSnappableGridPoint returns null unless the nearest grid point lies within the
                // snap tolerance in device pixels.
                if (gridPt != null)
                {
                    Snap2DViewController.Snap.SnapPoints.Add(new Tuple<LORRAVIA2DPoint, eSnapType>(gridPt, eSnapType.GRID));
                    Snap2DViewController.Snap.SnapEntities.Add(new Tuple<RFC2DEntity, eSnapType>(null, eSnapType.GRID));
                }
            }

            /////////////////////////////////////////////////////////////////
            // Next, check for a snappable ortho point, giving orthoPt non-zero
            // value so that we can check whether we also intersect an osnap
            // below.
            // 
            /////////////////////////////////////////////////////////////////
            LORRAVIA2DPoint orthoPt = null;
            LORRAVIA2DVector hOrthoSnap = null;
            if (AnySharedFlags(context.ActiveTypes, eSnapType.ORTHO))
            {

                // hOrthoSnap receives the direction of the ortho line that was snapped to; the
                // OSnap pass hands it on through OrthoParams.
                var orthoResult = GetSnappableOrthoPoint(context, out hOrthoSnap);

                if (orthoResult != null)
                {
                    Snap2DViewController.Snap.SnapPoints.Add(new Tuple<LORRAVIA2DPoint, eSnapType>(orthoResult, eSnapType.ORTHO));
                    Snap2DViewController.Snap.SnapEntities.Add(new Tuple<RFC2DEntity, eSnapType>(null, eSnapType.ORTHO));
                }

                // orthoPt stays null when ortho is inactive or no ortho point was close. That
                // tells the OSnap pass to drop the ortho params and makes the point comparison in
                // DidSnapIntersectOrtho false.
                orthoPt = orthoResult;
            }

            // Read before the OSnap pass so tracking params are fetched during it, and reused
            // afterwards to decide whether to compute tracking lines.
            bool hasTrackOSnap = AnySharedFlags(context.ActiveTypes, eSnapType.OSNAP_TRACKING);
            if (AnySharedFlags(context.ActiveTypes, eSnapType.OSNAP_ALL))
            {
                // If we didn't snap to ortho, then we should clear the ortho
                // params, making sure there is no leaking context.
                if (orthoPt == null)
                {
                    // Without this, the params from an earlier ortho snap would stay attached, and
                    // entities would report ortho intersections for a line that no longer applies.
                    Snap2DViewController.OSnap.OSnapParams.OrthoParams = null;
                }
                else
                {
                    // Otherwise set values in the ortho params and record a reference to them.
                    Snap2DViewController.OSnap.OrthoParams.Set(context.OrthoOrigin, hOrthoSnap, false);
                    // The same static OrthoParams instance is reset and reused on every call
                    // instead of being allocated per move.
                    Snap2DViewController.OSnap.OSnapParams.OrthoParams = Snap2DViewController.OSnap.OrthoParams;
                }

                // This function checks an all types mask, sees which of the passed snap types is in the mask,
                // and then collects the snappable OSnap points.
                AddAllSnappableOSnapPoints(context, hasTrackOSnap);
            }


            // Returns (null, null, NONE) when no candidate was collected.
            Tuple<LORRAVIA2DPoint, RFC2DEntity, eSnapType> highestSnap = GetHighestPrioritySnap();
            // Find tracking lines to draw with the highest priority OSnap point.
            TrackingLinesEntry trackingEntry;

            if (hasTrackOSnap)
            {
                // The context carries both the validity flag and the lines, and OnSnapMouseMove
                // reads the flag to decide whether to start the tracking timer.
                context.OSnapTrackingLinesAreValid = (GetOSnapTrackingLines(highestSnap, context, out trackingEntry));
                if (context.OSnapTrackingLinesAreValid)
                {
                    context.OSnapTrackingLines = trackingEntry;
                }
            }
            else
            {
                // Clearing the flag stops OnSnapMouseMove from starting the tracking timer with
                // lines left over from an earlier move.
                context.OSnapTrackingLinesAreValid = false;
            }

            // Deconstruct tuple containing highest priority point, entity, and type.
            highestSnap.Deconstruct(out LORRAVIA2DPoint rtPt, out RFC2DEntity entity, out eSnapType rtType);

            // Construct point,type tuple to return, then check for special case.
            var result = Tuple.Create(rtPt, rtType);

            // ORTHO is excluded because that candidate is the ortho point itself. For any other
            // winner, the ORTHO bit is added if the OSnap pass recorded an ortho intersection for
            // that type, or if the point equals the ortho point.
            bool ptIntersectsOrtho = (rtType != eSnapType.ORTHO) && DidSnapIntersectOrtho(highestSnap, orthoPt);
            if (ptIntersectsOrtho)
            {
                // DrawSnapPoint later removes the ORTHO bit again and shows the ortho indicator in
                // addition to the marker for the base type.
                result = new Tuple<LORRAVIA2DPoint, eSnapType>(rtPt, rtType | eSnapType.ORTHO);
            }

            return result;
        }


        // Basic grid point calculation
        private LORRAVIA2DPoint GetSnappableGridPoint(Snap2DControllerContext context)
        {
            // ClosestGridPoint works in world units, while the tolerance check is made in device
            // space through the viewport transform.
            var gridClosestPt = ClosestGridPoint(context.TrackPoint, context.GridSpacing);
            if (CloseEnoughToSnap(context.TrackPoint, gridClosestPt, context.SnapTolerance, context.Transform))
                return gridClosestPt;

            return null;
        }

        private LORRAVIA2DPoint ClosestGridPoint(LORRAVIA2DPoint point, LORRAVIA2DDimensions gridSpacing)
        {
            // Rounds each coordinate to the nearest multiple of the spacing. Example: point (7.6,
            // 3.2) with spacing (2, 2) gives grid coordinates (3.8, 1.6), floors (3, 1) and
            // fractions (0.8, 0.6). Both fractions exceed 0.5, so the result is (4, 2) × 2 = (8,
            // 4).
            var pointInGridSpace = new LORRAVIA2DPoint(point.X / gridSpacing.X, point.Y / gridSpacing.Y);
            // Floor rather than truncation keeps negative coordinates correct: -1.2 floors to -2
            // with fraction 0.8 and rounds to -1. A fraction of exactly 0.5 rounds down.
            var truncatedPt = new LORRAVIA2DPoint(Math.Floor(pointInGridSpace.X), Math.Floor(pointInGridSpace.Y));
            var fractionalPt = pointInGridSpace - truncatedPt;

            var snapX = truncatedPt.X;
            var snapY = truncatedPt.Y;

            if (fractionalPt.X > 0.5)
                snapX += 1.0;

            if (fractionalPt.Y > 0.5)
                snapY += 1.0;

            return new LORRAVIA2DPoint(snapX * gridSpacing.X, snapY * gridSpacing.Y);
        }

        // Basic ortho point calculation
        private LORRAVIA2DPoint GetSnappableOrthoPoint(Snap2DControllerContext context, out LORRAVIA2DVector orthoSnapLine)
        {
            orthoSnapLine = null;

            // Without an ortho origin, no ortho snap is possible and orthoSnapLine stays null.
            if (context.OrthoOrigin == null)
                return null;

            var orthoOrigin = context.OrthoOrigin;
            var mousePoint = context.TrackPoint;

            // hOrthoPoint lies on the horizontal line through the origin, directly above or below
            // the mouse; vOrthoPoint lies on the vertical line, level with the mouse.
            var hOrthoPoint = new LORRAVIA2DPoint(mousePoint.X, orthoOrigin.Y);
            var vOrthoPoint = new LORRAVIA2DPoint(orthoOrigin.X, mousePoint.Y);

            var hOrthoPtIsClose = CloseEnoughToSnap(mousePoint, hOrthoPoint, context.SnapTolerance, context.Transform);
            var vOrthoPtIsClose = CloseEnoughToSnap(mousePoint, vOrthoPoint, context.SnapTolerance, context.Transform);

            // When both are close, the mouse is near the origin itself, and neither line is
            // preferred, so no ortho snap is returned.
            if (hOrthoPtIsClose && vOrthoPtIsClose)
                return null;

            if (hOrthoPtIsClose)
            {
                // The direction returned is the unit vector along the snapped line: (1, 0) for
                // horizontal, (0, 1) for vertical.
                orthoSnapLine = new LORRAVIA2DVector(1, 0);
                return hOrthoPoint;
            }

            if (vOrthoPtIsClose)
            {
                orthoSnapLine = new LORRAVIA2DVector(0, 1);
                return vOrthoPoint;
            }

            return null;
        }

        private void AddAllSnappableOSnapPoints(Snap2DControllerContext context, bool shouldAddOSnapTracking)
        {
            var mousePt = context.TrackPoint;
            var osnapParams = Snap2DViewController.OSnap.OSnapParams;
            var closestDistances = Snap2DViewController.OSnap.ClosestDistances;
            // This ref local aliases osnapParams.TrackingParams, so the TryGetValue below stores
            // each entity's tracking params straight into the params passed to GetOSnapPoint.
            ref var trackingParams = ref osnapParams.TrackingParams;
            var orthoParams = osnapParams.OrthoParams;

            // The reset runs after orthoParams is captured; ResetOSnap does not touch OrthoParams,
            // so the ortho setup from GetSnapPoint survives.
            Snap2DViewController.OSnap.ResetOSnap();

            // Iterate over all the entities, getting the osnap points they offer.
            // We get each type separately since the param passed into the function
            // determines what kind of point it gets. Function returns null
            // if it doesn't find it.
            var supportedOSnaps = MaskNonOSnapTypes(context.ActiveTypes);
            for (int i = 0; i < Viewport.Entities.Count; i++)
            {
                if (!(Viewport.Entities[i] is IOSnap2DEntity ent))
                    continue;

                // Only types that are both active and offered by this entity are queried.
                var supportedTypesThisIteration = (eSnapType)((uint)supportedOSnaps).MaskBits((uint)ent.GetOSnapTypesMask());

                // Skip entities that have no supported OSnaps. This also
                // skips ones that we don't have tracking lines to draw.
                if (supportedTypesThisIteration == eSnapType.NONE)
                    continue;

                // Otherwise, this is the first time we encounter the entity this
                // mouse move, and have to calculate its nearest/nner/perp points...
                osnapParams.InvalidateMousePt = true;

                if (shouldAddOSnapTracking)
                {
                    // Make sure we have permanent records of previously calculated tracking lines.
                    Snap2DViewController.OSnap.PersistentTrackingParams.TryGetValue((RFC2DEntity)ent, out trackingParams);
                }


                // GetFlagAdvancePtr returns NONE for each unset bit and SNAPTYPE_END once the
                // pointer passes _maxBit, which ends the loop.
                var currBit = _minOSnapBit;
                eSnapType currType;
                while ((currType = GetFlagAdvancePtr(supportedTypesThisIteration, ref currBit)) != eSnapType.SNAPTYPE_END)
                {
                    // continue is safe here because GetFlagAdvancePtr has already advanced
                    // currBit.
                    if (currType == eSnapType.NONE)
                        continue;

                    // Reset flag to false every time. Needs to happen at least
                    // once per osnap type that the entity supports.
                    if (orthoParams != null)
                    {
                        orthoParams.OrthoWasIntersected = false;
                    }

                    // Set the iteration relevant data.
                    osnapParams.Type = currType;
                    osnapParams.WorldPt = mousePt;

                    // Get the snap point
                    var pt = ent.GetOSnapPoint(osnapParams);
                    // Only the first type queried for each entity sees InvalidateMousePt set; the
                    // entity's later queries at this mouse point see false.
                    osnapParams.InvalidateMousePt = false;

                    // If there is an osnap point, check its distance vs. the other closest points we've calculated.
                    if (pt != null)
                    {
                        // GetFlagAdvancePtr already moved currBit one past the returned flag's
                        // bit, hence the extra -1. Example: a flag at bit _minOSnapBit + 3 leaves
                        // currBit at _minOSnapBit + 4, which gives slot 3.
                        var index = currBit - _minOSnapBit - 1;
                        var dist = pt.DistanceToSquared(context.TrackPoint);

                        // Strict < keeps the earlier entity when two entities are equally close
                        // for the same type.
                        if (dist < closestDistances[index])
                        {
                            // Read right after this entity's GetOSnapPoint call, because the flag
                            // was cleared just before it.
                            var ortho = (orthoParams != null) && orthoParams.OrthoWasIntersected;
                            Snap2DViewController.OSnap.SetClosestElement(index, dist, pt, (RFC2DEntity)ent, ortho);
                        }
                    }
                }

                // Remember to update the persistent tracking entry with the newly calculated entity if it is minimum.
                if (trackingParams != null && trackingParams.TrackedTypes != eSnapType.NONE)
                {
                    Snap2DViewController.OSnap.SetClosestTrackingEntry((RFC2DEntity)ent, trackingParams);
                }
            }

            // Check constraints, then add en masse to snap list.
            for (int i = 0; i < closestDistances.Count; i++)
            {
                // Slots still at double.MaxValue had no candidate this move and are skipped.
                if (!Snap2DViewController.OSnap.GetClosestElement(i, out var ignored, out var pt, out var ent, out var ortho))
                    continue;

                // Only the closest point of each type is tested against the tolerance, so at most
                // one candidate per OSnap type reaches the snap list.
                bool isCloseEnough = CloseEnoughToSnap(pt, context.TrackPoint, context.SnapTolerance, context.Transform);
                if (isCloseEnough)
                {
                    // i + _minOSnapBit reverses the slot mapping: slot 3 becomes the flag at bit
                    // _minOSnapBit + 3.
                    Snap2DViewController.Snap.AddSnap(
                        GetIthFlag(i + _minOSnapBit),
                        pt,
                        ent,
                        ortho
                    );
                }
            }
        }

        /// <summary>
        /// Picks the candidate with the largest numeric flag value, which is how the eSnapType
        /// values encode priority. Only strictly larger values replace the current best, so on ties
        /// the earliest-added candidate wins.
        /// </summary>
        private Tuple<LORRAVIA2DPoint, RFC2DEntity, eSnapType> GetHighestPrioritySnap()
        {
            var snapPoints = Snap2DViewController.Snap.SnapPoints;
            var snapEntities = Snap2DViewController.Snap.SnapEntities;

            int rtSnapPoint = -1;
            LORRAVIA2DPoint pt = null;
            RFC2DEntity ent = null;
            var type = eSnapType.NONE;

            for (int i = 0; i < snapPoints.Count; i++)
            {
                snapPoints[i].Deconstruct(out LORRAVIA2DPoint iPoint, out eSnapType iType);

                if ((int)iType <= (int)type)
                    continue;

                rtSnapPoint = i;
                pt = iPoint;
                type = iType;
            }

            if (rtSnapPoint != -1)
            {
                // SnapPoints and SnapEntities are filled in step, so the winning index selects the
                // matching entity, or null for grid and ortho.
                ent = snapEntities[rtSnapPoint].Item1;
            }

            return Tuple.Create(pt, ent, type);
        }

        private bool GetOSnapTrackingLines(Tuple<LORRAVIA2DPoint, RFC2DEntity, eSnapType> hSnap, Snap2DControllerContext context, out TrackingLinesEntry linesEntry)
        {
            var mousePoint = context.TrackPoint;
            hSnap.Deconstruct(out LORRAVIA2DPoint hSnappedPt, out RFC2DEntity hEnt, out eSnapType hType);

            // Default to no lines at all.
            linesEntry = default;


            if (hSnappedPt != null && hEnt != null && hType != eSnapType.NONE)
            {
                // Grid and ortho winners fail this test and fall through to the
                // nearest-tracking-entry search.
                bool typeIsOSnap = MaskNonOSnapTypes(hType) != eSnapType.NONE;
                bool hasTrackingInfo = Snap2DViewController.OSnap.PersistentTrackingParams.TryGetValue(hEnt, out var hTrackingParams);
                // Requires stored tracking params for the winning entity, and that they include
                // the winning type.
                bool prevTracksTheType = hasTrackingInfo && AnySharedFlags(hTrackingParams.TrackedTypes, hType);

                if (typeIsOSnap && prevTracksTheType)
                {
                    int i;
                    // Takes the first stored entry whose type matches the winning type.
                    for (i = 0; i < hTrackingParams.TypeEntries.Count; i++)
                        if (hTrackingParams.TypeEntries[i].Type == hType)
                            break;

                    linesEntry = hTrackingParams.TypeEntries[i];
                    return true;
                }
            }

            // Fallback: the tracking entry nearest the mouse this move, used only if its origin is
            // within snap tolerance of the mouse.
            var (minDist, minEntry) = Snap2DViewController.OSnap.GetClosestTrackingEntry();
            if ((minDist != double.MaxValue) && CloseEnoughToSnap(minEntry.Origin, mousePoint, context.SnapTolerance, context.Transform))
            {
                linesEntry = minEntry;
                return true;
            }

            return false;
        }

        private bool DidSnapIntersectOrtho(Tuple<LORRAVIA2DPoint, RFC2DEntity, eSnapType> snap, LORRAVIA2DPoint orthoPoint)
        {
            snap.Deconstruct(out LORRAVIA2DPoint pt, out RFC2DEntity ent, out eSnapType type);

            // The match is by type, because OrthosIntersected holds only OSnap candidates and is
            // not aligned with SnapPoints.
            for (int i = 0; i < Snap2DViewController.Snap.OrthosIntersected.Count; i++)
            {
                var r = Snap2DViewController.Snap.OrthosIntersected[i];
                if (r.Item1 && r.Item2 == type)
                    return true;
            }

            // Second route: the winning point coincides with the ortho point, for example a grid
            // point that lies on the ortho line.
            return pt != null && orthoPoint != null && orthoPoint.IsEqualTo(pt);
        }

        /// <summary>
        /// Compares the two points in device coordinates, axis by axis, with strict inequality, so
        /// the snap zone is a square. With tolerance 12, a device offset of (11, 11) snaps, but
        /// (12, 0) does not.
        /// </summary>
        private static bool CloseEnoughToSnap(LORRAVIA2DPoint wPt1, LORRAVIA2DPoint wPt2, double snapTolerance, DBTransform transform)
        {
            Point dPt1 = wPt1.GetDevicePoint(transform);
            Point dPt2 = wPt2.GetDevicePoint(transform);
            double deltax = dPt1.X - dPt2.X;
            double deltay = dPt1.Y - dPt2.Y;

            return Math.Abs(deltax) < snapTolerance && Math.Abs(deltay) < snapTolerance;
        }

        private static bool AnySharedFlags(eSnapType f1, eSnapType f2)
        {
            return ((uint)f1).AnyCommonBit((uint)f2);
        }

        /// <summary>
        /// Returns the flag for bit ptr if that bit is set in field, otherwise NONE, and always
        /// advances ptr by one. Callers therefore read ptr as one past the returned flag.
        /// </summary>
        private eSnapType GetFlagAdvancePtr(eSnapType field, ref int ptr)
        {
            if (ptr > _maxBit)
                return eSnapType.SNAPTYPE_END;

            var rt = ((uint)field).GetBit(ptr) == 1u ? GetIthFlag(ptr) : eSnapType.NONE;

            ptr++;
            return rt;
        }

        private static eSnapType GetIthFlag(int i)
        {
            return (eSnapType)(1 << i);
        }

        private static eSnapType MaskNonOSnapTypes(eSnapType types)
        {
            // Keeps only the bits set in the mask 2044 used by the OSnap types,
            // dropping grid, ortho and the higher flags.
            return (eSnapType)((uint)types).MaskBits(2044u);
        }

        /// <summary>
        /// Values with bits above _maxBit throw an ArgumentException. Otherwise the result is the
        /// single highest set flag, or NONE for an empty set.
        /// </summary>
        public static eSnapType GetHighestPriorityType(eSnapType types)
        {
            if ((int)types >= (1 << (_maxBit + 1)))
                throw new ArgumentException();

            var index = ((uint)types).HighestSetBit();
            if (index != -1)
                return GetIthFlag(index);

            return eSnapType.NONE;
        }

        /// <summary>
        /// Used by Attach only when the entry has no context yet; it starts with no active snap
        /// types and uses the viewport's current transform.
        /// </summary>
        private Snap2DControllerViewContext GetSnapControllerDefaults()
        {
            return new Snap2DControllerViewContext(new Snap2DControllerContext(eSnapType.NONE, null, null, 12.0, null, null,
                    Viewport.Transform));
        }

        private void OverrideEvent(
            eCADHostMouseEventType type, CAD2DViewportEventOverrider ov,
            CADHostMouseEventWithContextHandler<Tuple<CAD2DViewportControllerEntry, CAD2DViewportEventOverrider>> handler
        )
        {
            // Each override is registered under the SNAP controller type, which Detach later
            // removes with RemoveAllOverrides.
            ov.OverrideEvent(type, eCAD2DViewportControllerType.SNAP, handler);
        }

        private static void AttachOSnapTimer(Snap2DControllerViewContext con)
        {
            // The flag prevents the handler from being added twice, which would make each tick
            // draw the lines twice.
            if (!con.OSnapTrackingTimerAttached)
            {
                con.OSnapTrackingTimer.Tick += con.OSnapTrackingTimerTick;
                con.OSnapTrackingTimerAttached = true;
            }
        }

        private static void DetachOSnapTimer(Snap2DControllerViewContext con)
        {
            // Checked so the handler is removed only if it was added.
            if (con.OSnapTrackingTimerAttached)
            {
                con.OSnapTrackingTimer.Tick -= con.OSnapTrackingTimerTick;
                con.OSnapTrackingTimerAttached = false;
            }
        }

        public override void Attach(CAD2DViewportControllerEntry entry, CAD2DViewportEventOverrider overrider)
        {
            Snap2DControllerViewContext context;
            // An existing context is reused, so active types and other settings survive a detach
            // and re-attach. The timer fields are replaced below in either case.
            if (entry.Context == null)
            {
                entry.Context = context = GetSnapControllerDefaults();
            }
            else
            {
                context = entry.Context as Snap2DControllerViewContext;
            }

            context.OSnapTrackingTimer = new DispatcherTimer();
            context.OSnapTrackingTimer.Interval = TimeSpan.FromMilliseconds(500);
            // The delegate is stored on the context so that AttachOSnapTimer and DetachOSnapTimer
            // add and remove the same delegate instance.
            context.OSnapTrackingTimerTick = OSnapTrackingTimer_Tick;
            // The timer starts detached; OnSnapMouseMove attaches it the first time OSnap tracking
            // is active.
            context.OSnapTrackingTimerAttached = false;

            // Overrider stuff.
            // Override MouseMove to typecheck and modify mouse position if snap-to needed.
            OverrideEvent(eCADHostMouseEventType.MouseMove, overrider, OnSnapMouseMove);
            // Overrider: MouseLeftButtonUp & MouseLeftButtonDown
            OverrideEvent(eCADHostMouseEventType.MouseLeftButtonDown, overrider, OnSnapMouseGeneric);
            OverrideEvent(eCADHostMouseEventType.MouseLeftButtonUp, overrider, OnSnapMouseGeneric);

            // Entity initialization.
            // Show where the highest-priority snap is.
            var snapPtEnt = new SnapPointEntity();
            // The mouse handlers and Detach look up these entities by the same string keys, so the
            // names must stay in sync.
            entry.NamedEntities.Add("SnapPointEntity", snapPtEnt);

            // Show tracking lines from points being snapped.
            var constructionLines = new ConstructionLinesEntity();
            entry.NamedEntities.Add("ConstructionLinesEntity", constructionLines);

            // Grid point setup
            var viewportGrid = Viewport.Grid;
            // The grid is only registered by name, so GetSnapForMouseAction can read its spacing.
            // It is not added to the viewport here, and Detach does not remove it.
            entry.NamedEntities.Add("ViewportGridEntity", viewportGrid);

            // Enable the viewport controller entities.
            Viewport.AddEntity(snapPtEnt);
            Viewport.AddEntity(constructionLines);
            // Makes the viewport notice the two newly added entities straight away.
            Viewport.ForceEntitiesNotification();
        }

        public override void Detach(CAD2DViewportControllerEntry entry, CAD2DViewportEventOverrider overrider)
        {
            // Unhooking the tick handler means a pending tick no longer draws tracking lines after
            // detach.
            DetachOSnapTimer((entry.Context as Snap2DControllerViewContext));

            Viewport.RemoveEntity(entry.NamedEntities["SnapPointEntity"]);
            Viewport.RemoveEntity(entry.NamedEntities["ConstructionLinesEntity"]);
            overrider.RemoveAllOverrides();

            // Runs after RemoveEntity, because the removal needs the named-entity lookups that
            // this clears.
            entry.ClearAllEntities();
        }

        /// <summary>
        /// Loads the current mouse position, grid spacing and ortho origin into the entry's
        /// context, then runs GetSnapPoint on that context.
        /// </summary>
        private static Tuple<LORRAVIA2DPoint, eSnapType> GetSnapForMouseAction(CAD2DViewportControllerEntry entry, Point trackPt)
        {
            var cont = entry.Controller as Snap2DViewController;
            var viewContext = entry.Context as Snap2DControllerViewContext;
            var grid = entry.NamedEntities["ViewportGridEntity"] as ViewportGridEntity;
            var ui = entry.UIEventContainer.getCurrentEvent() as IOrthoSnapEventHandler;

            // An ortho origin exists only while the current UI event implements
            // IOrthoSnapEventHandler. Otherwise it is null, and GetSnappableOrthoPoint returns no
            // ortho snap.
            if (ui != null)
                viewContext.OrthoOrigin = ui.GetOrthoOrigin();
            else
                viewContext.OrthoOrigin = null;

            viewContext.GridSpacing = grid.GetGridSpacing();
            // TrackPoint is the raw mouse point in world units; it is also where
            // HandleSnapMouseMove draws the crosshairs when nothing snaps.
            viewContext.TrackPoint = new LORRAVIA2DPoint(trackPt);
            return cont.GetSnapPoint(viewContext);
        }

        /// <summary>
        /// Passes the event on to the base handler with only the click point set.
        /// </summary>
        private static void CallBaseMouseEvent(eCADHostMouseEventType t, CAD2DViewportEventOverrider ov, Point pt)
        {
            ov.CallBaseMouseEvent(t, new CADHostMouseEventArgs()
            {
                clickPoint = pt
            });
        }

        private static void HandleSnapMouseMove(
            Tuple<CAD2DViewportControllerEntry, CAD2DViewportEventOverrider> context,
            Tuple<LORRAVIA2DPoint, eSnapType> snap, Point pt)
        {
            context.Deconstruct(out CAD2DViewportControllerEntry entry, out CAD2DViewportEventOverrider ov);
            snap.Deconstruct(out LORRAVIA2DPoint snapPt, out eSnapType snapType);

            var ent = entry.NamedEntities["SnapPointEntity"] as SnapPointEntity;
            var context2D = entry.Context as Snap2DControllerContext;

            // With no snap, the marker shows crosshairs at the raw track point and the base
            // handler receives the unmodified mouse point.
            if (snapPt == null)
            {
                DrawSnapPoint(ent, context2D.TrackPoint, eSnapType.NONE);
                CallBaseMouseEvent(eCADHostMouseEventType.MouseMove, ov, pt);
            }
            else
            {
                DrawSnapPoint(ent, snapPt, snapType);
                // The snapped world point is converted back to a system point, so the base handler
                // sees the mouse as if it sat exactly on the snap.
                CallBaseMouseEvent(eCADHostMouseEventType.MouseMove, ov, snapPt.GetSystemPoint());
            }
        }

        private static bool ShouldHandleSnap(
            Tuple<CAD2DViewportControllerEntry, CAD2DViewportEventOverrider> context,
            Point pt)
        {
            context.Deconstruct(out CAD2DViewportControllerEntry entry, out CAD2DViewportEventOverrider ov);

            var ent = entry.NamedEntities["SnapPointEntity"];
            // Snapping applies only while the current UI event implements ISnapEventHandler.
            bool handleSnap = entry.UIEventContainer.getCurrentEvent() is ISnapEventHandler;

            if (handleSnap)
            {
                ent.IsVisible = true;
            }
            else
            {
                ent.IsVisible = false;
                // When snapping does not apply, the marker is hidden and the event is forwarded
                // here with the raw point, so callers must return without forwarding it again.
                CallBaseMouseEvent(ov.LastRoutedMouseEvent, ov, pt);
            }
            return handleSnap;
        }

        private static void OnSnapMouseMove(
            Tuple<CAD2DViewportControllerEntry, CAD2DViewportEventOverrider> context,
            Point pt)
        {
            var entry = context.Item1;
            var con = entry.Context as Snap2DControllerViewContext;
            // This ref local aliases the context's field, so changes made by AttachOSnapTimer and
            // DetachOSnapTimer below are seen by the later checks.
            ref bool trackingTimerAttached = ref con.OSnapTrackingTimerAttached;


            if (!ShouldHandleSnap(context, pt))
            {
                // Stopping the timer keeps tracking lines from appearing while snapping is off.
                if (trackingTimerAttached)
                {
                    con.OSnapTrackingTimer.Stop();
                }

                con.ConstructionLinesEntity?.ClearLines();
                return;
            }

            // The timer handler is attached only while OSNAP_TRACKING is active; turning tracking
            // off also removes lines already drawn.
            if (AnySharedFlags(con.ActiveTypes, eSnapType.OSNAP_TRACKING))
            {
                AttachOSnapTimer(con);
            }
            else
            {
                DetachOSnapTimer(con);
                con.ConstructionLinesEntity?.ClearLines();
            }

            // Prior to update, cancel timer if there is one.
            if (trackingTimerAttached)
            {
                // Stopping here and restarting below after the snap is computed makes the timer a
                // debounce: tracking lines appear only once the cursor has stayed still for the
                // full interval.
                con.OSnapTrackingTimer.Stop();
            }




            //////////////////////////////////////////////////////////
            // ENGINE SECION
            //////////////////////////////////////////////////////////
            var snap = GetSnapForMouseAction(entry, pt);

            // Process tracking lines.
            snap.Deconstruct(out LORRAVIA2DPoint snapPt, out eSnapType snapType);
            // This check must follow GetSnapForMouseAction, because that call updates
            // OSnapTrackingLinesAreValid and OSnapTrackingLines for the current position.
            if (trackingTimerAttached && con.OSnapTrackingLinesAreValid)
            {

                var ent = entry.NamedEntities["ConstructionLinesEntity"] as ConstructionLinesEntity;
                // The tick handler draws into the context's ConstructionLinesEntity, so it must be
                // set before the timer starts.
                con.ConstructionLinesEntity = ent;

                // Associate viewContext with timer and start timer.
                con.OSnapTrackingTimer.Tag = con;
                con.OSnapTrackingTimer.Start();
            }

            // Update snapping indicator entities...
            HandleSnapMouseMove(context, snap, pt);
        }

        private void OSnapTrackingTimer_Tick(object sender, EventArgs _)
        {
            ((DispatcherTimer)sender).Stop();
            // Each tick stops the timer first, so the lines are drawn once per pause. A Tag of any
            // other type ends the tick without drawing.
            if (!(((DispatcherTimer)sender).Tag is Snap2DControllerViewContext c))
            {
                return;
            }

            var lines = c.OSnapTrackingLines;
            var helperLines = c.ConstructionLinesEntity;

            for (int i = 0; i < lines.LineDirs.Count; i++)
            {
                // Every direction in the entry is drawn as a line from the same origin.
                helperLines.AddLine(lines.Origin.GetValuePoint(), lines.LineDirs[i].GetValueVector(), c.Transform, false);
            }

            // One redraw after all lines are added, rather than one per line.
            helperLines.ForceRedraw();
        }

        private static void OnSnapMouseGeneric(
            Tuple<CAD2DViewportControllerEntry, CAD2DViewportEventOverrider> context,
            Point pt)
        {
            // The button events reuse the same snap routing as mouse moves but do not update the
            // marker or the tracking lines.
            if (!ShouldHandleSnap(context, pt))
                return;

            // Regular old touch-everything event.
            context.Deconstruct(out CAD2DViewportControllerEntry entry, out CAD2DViewportEventOverrider ov);

            var snap = GetSnapForMouseAction(entry, pt);
            var snapPt = snap.Item1;

            if (snapPt == null)
            {
                // The event is forwarded under LastRoutedMouseEvent, so the base handler receives
                // the same event type, with the snapped point whenever one exists.
                CallBaseMouseEvent(ov.LastRoutedMouseEvent, ov, pt);
            }
            else
            {
                CallBaseMouseEvent(ov.LastRoutedMouseEvent, ov, snapPt.GetSystemPoint());
            }
        }

        private static void DrawSnapPoint(SnapPointEntity snapPtEnt, LORRAVIA2DPoint snapPt, eSnapType type)
        {
            // The ortho indicator is cleared on every call and set again only when the ORTHO bit
            // is present.
            snapPtEnt.SetOrtho(false, false);
            snapPtEnt.SetTrackPoint(snapPt, false);


            if (AnySharedFlags(type, eSnapType.ORTHO))
            {
                snapPtEnt.SetOrtho(true, false);
                // The ORTHO bit is removed so the switch sees only the base type. Example: ORTHO |
                // OSNAP_ENDPOINT shows the ortho indicator with a larger circle, while ORTHO alone
                // leaves NONE and shows crosshairs.
                type &= ~eSnapType.ORTHO;
            }

            switch (type)
            {
                case eSnapType.NONE:
                {
                    snapPtEnt.SetEntityType(eSnapPointEntityType.CROSSHAIRS, false);
                    break;
                }
                case eSnapType.GRID:
                {
                    snapPtEnt.SetEntityType(eSnapPointEntityType.CIRCLE, false);
                    break;
                }
                case eSnapType.OSNAP_ENDPOINT:
                {
                    snapPtEnt.SetEntityType(eSnapPointEntityType.LARGER_CIRCLE, false);
                    break;
                }
                case eSnapType.OSNAP_NEAREST:
                {
                    snapPtEnt.SetEntityType(eSnapPointEntityType.X, false);
                    break;
                }
                default:
                {
                    // Any remaining type other than the four listed throws, so each new OSnap type
                    // that can win needs its own case here.
                    throw new ArgumentOutOfRangeException(nameof(type));
                }
            }

            // One forced redraw applies the point, ortho and shape changes together.
            snapPtEnt.ForceRedraw();
        }
    }
}

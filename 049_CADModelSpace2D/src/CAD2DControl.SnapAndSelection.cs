/*
 * Handles object snapping, grid snapping and the interactive picking of a path made from pieces of
 * selectable curves on the 2D model plane. A mouse move records which curves lie under the cursor
 * and where the cursor meets the model plane. Each overlay pass then snaps that point to the
 * nearest object snap, or marks a recorded curve intersection, and draws the path picked so far
 * with a rubber-band line to the cursor. A left click turns the snapped point into a new point of
 * the last SubICurveS2D, or starts a new one where the cursor moves onto an adjoining curve at a
 * shared intersection. The intersection table _IdxToXPt, filled by InitializeIntersectionPoints,
 * is shared by the click handler and the overlay, together with the tolerances _tol2D01 and
 * _tol2D005.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Core;
using devDept.Eyeshot;
using MouseButton = System.Windows.Input.MouseButton;
using devDept.Eyeshot.Entities;
using static devDept.Eyeshot.Environment;
using devDept.Eyeshot.Translators;
using devDept.Graphics;
using devDept.Geometry;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;

namespace CADModelSpace2D
{
    public partial class CAD2DControl : CADModelSpace.CADControl
    {
        /// <summary>
        /// When true, the overlay and a click take the nearest object snap from _SnapPoints before
        /// any curve or intersection snapping is tried.
        /// </summary>
        public bool ObjectSnapOn { get; set; }

        public bool GridSnapOn { get; set; }

        /// <summary>
        /// Multiplier applied both to _SnapObjectTol, in screen pixels, for object snaps and to
        /// _tol2D01 for intersection and closing snaps in the path selection.
        /// </summary>
        public double ObjectSnapStickyness { get; set; }

        /// <summary>
        /// Fraction of the grid step within which SnapToGrid pulls a point onto the grid; a step of
        /// 10 with a value of 0.2 gives a reach of 2 model units.
        /// </summary>
        public double GridSnapStickyness { get; set; }

        public double ObjectSnapBaseLength { get; set; }

        /// <summary>The object snaps near the cursor, from the last mouse move.</summary>
        private SnapPoint[] _SnapPoints;

        /// <summary>The snap last shown under the cursor; a click lands on it.</summary>
        private SnapPoint _SnapPoint;

        /// <summary>The snap the current overlay pass found.</summary>
        private SnapPoint _Snap;

        /// <summary>Whether the current position is on an object snap in this overlay pass.</summary>
        private bool _CurrentlySnapping;

        /// <summary>The grid snap tolerance from the last grid snap.</summary>
        private double _SnapGridTol;

        /// <summary>How close the cursor must come to the first point of a polygon to close it.</summary>
        private double _SnapPolygonClosedTol;

        /// <summary>
        /// Squared-distance tolerances of the path selection, from the model size: _tol2D01 for
        /// snapping onto a curve, _tol2D005 for telling two picked points apart.
        /// </summary>
        private double _tol2D01;
        private double _tol2D005;

        /// <summary>The point of the path selection under the cursor, on the model plane.</summary>
        private Point3D _CurrLocationS2D;

        /// <summary>
        /// Projects each snap to the screen and keeps the one with the smallest squared pixel
        /// distance to the mouse. It is returned only if that distance is inside the squared sticky
        /// tolerance, otherwise null. For example, a tolerance of 10 px with stickiness 1.5 allows
        /// 15 px, which is 225 squared, so a snap 12 px away (144) is accepted. An empty array
        /// leaves minDist at double.MaxValue and returns null.
        /// </summary>
        private SnapPoint FindClosestSnapPoint(SnapPoint[] snapPoints)
        {
            double minDist = double.MaxValue;
            int minIdx = 0;
            int iSnapPoint = 0;

            foreach (var s in snapPoints)
            {
                Point3D ObjectSnapPointScreen = base.WorldToScreen(s);
                // The mouse Y is flipped against the control height so it runs in the same
                // vertical direction as the projected snap point.
                Point2D mousePosition = new Point2D(_MouseLocation.X, Size.Height - _MouseLocation.Y);
                double dist = Point2D.DistanceSquared(ObjectSnapPointScreen, mousePosition);

                if (dist < minDist)
                {
                    minIdx = iSnapPoint;
                    minDist = dist;
                }

                iSnapPoint++;
            }

            // The tolerance is squared so it can be compared with the squared distances without
            // taking a square root.
            double _SnapObjectTolScreen = _SnapObjectTol * ObjectSnapStickyness;
            _SnapObjectTolScreen *= _SnapObjectTolScreen;

            if (minDist < _SnapObjectTolScreen)
                return (SnapPoint)snapPoints.GetValue(minIdx);
            else
                return null;
        }

        /// <summary>
        /// On a hit, draws the marker and makes the snap the current position; with no snap in
        /// reach, _CurrentPosition and _CurrentlySnapping are left as they were.
        /// </summary>
        private void UpdateCurrentPositionWithObjectSnapPoint()
        {
            _Snap = FindClosestSnapPoint(_SnapPoints);
            if (_Snap == null)
                return;

            DisplaySnappedVertex(_Snap);
            _CurrentPosition = _Snap;
            _CurrentlySnapping = true;
        }

        /// <summary>
        /// Draws the blue marker for a snap at its screen position, with the shape chosen by snap
        /// type: circle for vertex, cross for edge, circle plus cross for center, square for end,
        /// triangle for mid and a wider rhombus for quad. It also stores the snap in _SnapPoint, so
        /// the marker drawn last is the point a following click uses.
        /// </summary>
        private void DisplaySnappedVertex(SnapPoint snap)
        {
            renderContext.SetLineSize(2, true);
            renderContext.SetColorWireframe(Color.FromArgb(0, 0, 255));
            renderContext.SetState((depthStencilStateType)0);

            Point2D onScreen = WorldToScreen(snap);
            _SnapPoint = snap;

            switch (snap.Type)
            {
                case objectSnapType.Vertex:
                    DrawCircle(new Point((int)onScreen.X, (int)onScreen.Y));
                    break;
                case objectSnapType.Edge:
                    DrawCross(new Point((int)onScreen.X, (int)onScreen.Y));
                    break;
                case objectSnapType.Center:
                    DrawCircle(new Point((int)onScreen.X, (int)onScreen.Y));
                    DrawCross(new Point((int)onScreen.X, (int)onScreen.Y));
                    break;
                case objectSnapType.End:
                    DrawQuad(new Point((int)onScreen.X, (int)onScreen.Y));
                    break;
                case objectSnapType.Mid:
                    DrawTriangle(new Point((int)onScreen.X, (int)onScreen.Y));
                    break;
                case objectSnapType.Quad:
                    renderContext.SetLineSize(3, true);
                    DrawRhombus(new Point((int)onScreen.X, (int)onScreen.Y));
                    break;
            }

            // Restores the 2 px width after the quad case widened the line.
            renderContext.SetLineSize(2, true);
        }

        /// <summary>
        /// Rounds each coordinate to the nearest multiple of the grid step and moves only X and Y
        /// when that grid point is closer than step * GridSnapStickyness. Z is never changed.
        /// Example: step 10 and stickiness 0.3 give a tolerance of 3; the point (12, 19) rounds to
        /// (10, 20) at distance about 2.24, so it is moved and true is returned. The point (15, 15)
        /// rounds to (20, 20) at about 7.07 and is left alone.
        /// </summary>
        private bool SnapToGrid(ref Point3D ptToSnap)
        {
            double step = ActiveViewport.Grid.Step;
            double snapTol = step * GridSnapStickyness;
            // Kept so other code can read the reach of the last grid snap.
            _SnapGridTol = snapTol;

            Point2D gridPt = new Point2D(Math.Round(ptToSnap.X / step) * step, Math.Round(ptToSnap.Y / step) * step);
            if (Point2D.Distance(gridPt, ptToSnap) < snapTol)
            {
                ptToSnap.X = gridPt.X;
                ptToSnap.Y = gridPt.Y;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks for entities crossing a 10 x 10 pixel box around the mouse and takes the first one
        /// found. If that is a block reference, it descends into the block's entities with the
        /// transform composed so far, so the result is the innermost non-block entity and
        /// accumulatedParentTransform holds the placement of that entity. Returns null when nothing
        /// crosses the box.
        /// </summary>
        private Entity GetNestedEntity(Point mousePos, IList<Entity> entList, ref Transformation accumulatedParentTransform)
        {
            int[] idxs = this.GetCrossingEntities(new Rectangle(mousePos.X - 5, mousePos.Y - 5, 10, 10), entList, true, true, accumulatedParentTransform);
            if (idxs != null && idxs.Length != 0)
            {
                if (entList[idxs[0]] is BlockReference)
                {
                    BlockReference blockRef = (BlockReference)entList[idxs[0]];
                    // The block's own transformation is composed onto the parent's so the next
                    // level is tested where it actually lies on screen.
                    accumulatedParentTransform = accumulatedParentTransform * blockRef.GetFullTransformation(Blocks);
                    return GetNestedEntity(mousePos, Blocks[blockRef.BlockName].Entities, ref accumulatedParentTransform);
                }

                return entList[idxs[0]];
            }

            return null;
        }

        /// <summary>
        /// Handles a click while picking a path. It snaps the clicked point, resolves which curve
        /// is meant, and then extends, restarts or continues the list of sub-curves.
        /// </summary>
        private void OnMouseDownSelection2D(MouseButtonEventArgs e)
        {
            if (Mode2D != OperationMode2D.SUBCURVESELECTION)
                return;

            Point p = RenderContextUtility.ConvertPoint(GetMousePosition(e));

            if (e.ChangedButton == MouseButton.Left && (ActionMode == (actionType)9 || ActionMode == (actionType)10 || ActionMode == (actionType)0))
            {
                // Clicks on the viewport toolbar or view cube are not treated as path picks; both
                // must exist for a pick to proceed.
                if (ActiveViewport.ToolBar != null && !ActiveViewport.ToolBar.Contains(p) && ActiveViewport.ViewCubeIcon != null && !ActiveViewport.ViewCubeIcon.Contains(p))
                {
                    var idxs = GetSelectableICurvesNearMouse(p, _dx, _dy);
                    if (idxs.Any())
                    {
                        // The first curve in the pick box is taken as the clicked one, and the
                        // last is used as the partner when looking for an intersection to snap to.
                        int entityIdx = idxs.First();
                        Entity entityUnderMouse = Entities[entityIdx];

                        Point3D snappedPtToAdd;
                        ScreenToPlane(p, _ModelPlane, out snappedPtToAdd);

                        bool isSnapped = false;
                        // An object snap shown in the last overlay pass wins. Otherwise the point
                        // is projected onto the clicked curve and then pulled onto the
                        // intersection of the first and last curves under the mouse if it lies
                        // within the squared tolerance.
                        if (ObjectSnapOn && _SnapPoint != null)
                        {
                            snappedPtToAdd = _SnapPoint;
                            isSnapped = true;
                        }
                        else
                        {
                            double tol = _tol2D01 * ObjectSnapStickyness;
                            snappedPtToAdd = SubICurve.SnapToICurve(snappedPtToAdd, entityUnderMouse);
                            snappedPtToAdd = SnapToXPt(entityIdx, idxs.Last<int>(), snappedPtToAdd, out isSnapped, tol);
                        }

                        // Stored so the rubber-band line and the start-reassignment branch below
                        // use the snapped point.
                        _CurrLocationS2D = snappedPtToAdd;

                        // When the previous pick recorded several candidate curves, the click is
                        // resolved only if exactly one curve is common to both picks. That curve
                        // is then used; with none or several, a message is shown and the method
                        // returns before base.OnMouseDown.
                        if (_SubICurvesS2D.Any() && _SubICurvesS2D.Last<SubICurveS2D>().AltIdxs.Any<int>())
                        {
                            var intersect = idxs.Intersect(_SubICurvesS2D.Last<SubICurveS2D>().AltIdxs);
                            if (intersect.Count() == 1)
                            {
                                entityIdx = intersect.First<int>();
                            }
                            else
                            {
                                // show error message
                                DXMessageBox.Show("There are more than one paths that pass through the selected points. Please select an intermediate point to differentiate.",
                                    "Unclear SubCurve Selection.", MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }
                        }

                        // Three cases follow: the first pick starts a sub-curve, a pick on the
                        // same curve adds a point to it, and a pick on another curve restarts or
                        // continues the path.
                        if (!_SubICurvesS2D.Any())
                        {
                            // snapping to the new startPoint for the first time
                            _SubICurvesS2D.Add(new SubICurveS2D(entityIdx, snappedPtToAdd, idxs));
                        }
                        else if (_SubICurvesS2D.Last<SubICurveS2D>().EntityIdx == entityIdx) // if entity selected is the ICurve already selected
                        {
                            // On a closed curve, a point near the start is replaced by the exact
                            // start. The point is added when it is snapped, or when its squared
                            // distance to the last point exceeds _tol2D005, so a repeated click at
                            // the same place adds nothing.
                            var currSC = _SubICurvesS2D.Last<SubICurveS2D>();
                            double tol2 = _tol2D01 * ObjectSnapStickyness;
                            bool isClosePt;
                            snappedPtToAdd = IsClosePt(currSC, snappedPtToAdd, tol2, out isClosePt);
                            if (isSnapped | isClosePt || Point3D.DistanceSquared(snappedPtToAdd, currSC.pts.Last<Point3D>()) > _tol2D005)
                                currSC.AddPt(snappedPtToAdd, idxs);
                        }
                        else
                        {
                            // The previous sub-curve has a different curve, so the path either
                            // re-anchors its start or moves on to the new curve.
                            var prevSC = _SubICurvesS2D.Last<SubICurveS2D>();

                            // With only a start point so far, a previous curve that intersects the
                            // clicked one keeps its start, which is moved onto the new curve and
                            // followed by the current point; otherwise the click becomes a fresh
                            // start.
                            if (prevSC.AuxPt == null) // only the first point of the next subcurve obtained                         
                            {
                                Tuple<int, int> cIdxs = Tuple.Create<int, int>(entityIdx, prevSC.EntityIdx);
                                if (_IdxToXPt.ContainsKey(cIdxs))// check if it is closing the polygon
                                {
                                    _SubICurvesS2D.RemoveAt(_SubICurvesS2D.Count<SubICurveS2D>() - 1);
                                    _SubICurvesS2D.Add(new SubICurveS2D(entityIdx, prevSC.StartPt, idxs));
                                    _SubICurvesS2D.Last<SubICurveS2D>().AddPt(_CurrLocationS2D, idxs);
                                }
                                else // new start-point selected
                                {
                                    _SubICurvesS2D.RemoveAt(_SubICurvesS2D.Count<SubICurveS2D>() - 1);
                                    _SubICurvesS2D.Add(new SubICurveS2D(entityIdx, _CurrLocationS2D, idxs));
                                }

                            }
                            else if (IsContiguous(entityIdx, prevSC.pts.Last<Point3D>(), 1e-9, out Point3D cpt))
                            {
                                // Reached when the clicked curve meets the previous one at a
                                // recorded intersection lying on the previous last point. The
                                // intersection closes the previous sub-curve, unless it would be a
                                // near duplicate, and starts a new sub-curve that also receives
                                // the clicked point when that point is far enough from it or
                                // snapped. A click matching no case changes nothing.
                                if (prevSC.EndPt == null || isSnapped || Point3D.DistanceSquared(cpt, prevSC.pts.Last<Point3D>()) > _tol2D005)
                                    prevSC.AddPt(cpt, idxs);

                                _SubICurvesS2D.Add(new SubICurveS2D(entityIdx, cpt, idxs));
                                prevSC = _SubICurvesS2D.Last<SubICurveS2D>();

                                if (isSnapped || Point3D.DistanceSquared(cpt, _CurrLocationS2D) > _tol2D005)
                                    prevSC.AddPt(_CurrLocationS2D, idxs);
                            }
                        }
                    }
                }
                    
            }
            
            // Reached for every click in this mode except the ambiguous one above, so the base
            // class still sees the event.
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Only records the curves under the cursor and the raw plane point; snapping is left to
        /// the overlay pass, which reads both.
        /// </summary>
        private void OnMouseMoveSelection2D(MouseEventArgs e)
        {
            if (Mode2D != OperationMode2D.SUBCURVESELECTION)
                return;

            Point mousePos = RenderContextUtility.ConvertPoint(GetMousePosition(e));

            _IdxsUnderMouse = GetSelectableICurvesNearMouse(mousePos, _dx, _dy);
            ScreenToPlane(mousePos, _ModelPlane, out Point3D planePos);

            _CurrLocationS2D = planePos;
        }
        /// <summary>
        /// Draws the selection overlay for the current cursor point. An object snap in reach
        /// replaces _CurrLocationS2D, so the rubber-band line ends on the snap. Otherwise, when two
        /// curves lie under the cursor and meet near it, a marker is drawn at their intersection,
        /// but the cursor point itself is left where it is; the click recomputes that intersection
        /// snap on its own.
        /// </summary>
        private void DrawOverlaySelection2D(DrawSceneParams data)
        {
            if (Mode2D != OperationMode2D.SUBCURVESELECTION)
                return;

            if (_CurrLocationS2D == null)
                return;

            bool isSnapped = false;
            if (ObjectSnapOn)
            {
                if (_SnapPoints != null && _SnapPoints.Length > 0)
                {
                    _Snap = FindClosestSnapPoint(_SnapPoints);
                    if (_Snap != null)
                    {
                        DisplaySnappedVertex(_Snap);
                        _CurrLocationS2D = _Snap;
                        isSnapped = true;


                    }
                }
            }

            double tol = _tol2D01 * ObjectSnapStickyness * 1.0;
            if (!isSnapped && _IdxsUnderMouse.Count() > 1 && IsXPt(_IdxsUnderMouse.First<int>(), _IdxsUnderMouse.Last<int>(), _CurrLocationS2D, out Point3D intpt, tol))
            {
                var snap = new SnapPoint(intpt, objectSnapType.Mid);
                DisplaySnappedVertex(snap);
            }
                        
            DrawPathSelection();
        }

        /// <summary>
        /// Draws each recorded sub-curve as a dashed orange line. A sub-curve with one point is
        /// shown as a straight line from that point to the cursor. Otherwise the part of the curve
        /// between StartPt, AuxPt and the last point is drawn, plus a line from the last point of
        /// the final sub-curve to the cursor. The start of the first drawn sub-curve and the end of
        /// each are collected, then marked: a circle for snap points and a square otherwise.
        /// </summary>
        private void DrawPathSelection()
        {
            Color dark_orange = Color.FromArgb(255, 184, 108, 0);

            renderContext.SetState((blendStateType)15);
            renderContext.SetColorWireframe(Color.FromArgb(255, dark_orange.R, dark_orange.G, dark_orange.B));
            renderContext.SetLineStipple(1, 3855, Viewports[0].Camera);
            renderContext.SetLineSize(4, true);
            renderContext.EnableLineStipple(true);
            // Sized for up to two entries per sub-curve; in practice the first drawn sub-curve
            // adds its start and end, and each later one adds only its end.
            var subpts = new List<Tuple<Point3D, bool>>(_SubICurvesS2D.Count<SubICurveS2D>() * 2);
            foreach (var s in _SubICurvesS2D)
            {
                Entity e = Entities[s.EntityIdx];
                if (e is ICurve)
                {
                    if (s.pts.Any<Point3D>() && s.pts.Count<Point3D>() < 2)
                    {
                        LinearPath ln = new LinearPath(s.pts.First<Point3D>(), _CurrLocationS2D);
                        DrawSubICurve(ln);
                    }
                    else
                    {
                        ICurve iCurve = e as ICurve;
                        Point3D cpt_0 = s.StartPt;
                        Point3D cpt_m = s.AuxPt;
                        Point3D cpt_n = s.pts.Last<Point3D>();

                        IList<ICurve> subICurves = SubICurve.GetSubCurves(iCurve, cpt_0, cpt_m, cpt_n, true);

                        foreach (var subICurve in subICurves)
                        {
                            DrawSubICurve(subICurve);
                        }

                        if (s == _SubICurvesS2D.Last<SubICurveS2D>() && s.pts.Any<Point3D>())
                        {
                            var ln = new LinearPath(s.pts.Last<Point3D>(), _CurrLocationS2D);
                            DrawSubICurve(ln);
                        }

                        if (!subpts.Any<Tuple<Point3D, bool>>())
                        {
                            subpts.Add(Tuple.Create<Point3D, bool>(cpt_0, false));
                        }
                        subpts.Add(Tuple.Create<Point3D, bool>(cpt_n, false));
                    }
                }
            }

            renderContext.EnableLineStipple(false);

            // No collected points means no sub-curve reached two points yet, so only the starting
            // pick is marked.
            if (!subpts.Any<Tuple<Point3D, bool>>() && _SubICurvesS2D.Any<SubICurveS2D>() && _SubICurvesS2D.First<SubICurveS2D>().StartPt != null)
            {
                renderContext.SetLineSize(2, true);
                dark_orange = Color.FromArgb(255, 150, 250);
                renderContext.SetColorWireframe(Color.FromArgb(255, dark_orange.R, dark_orange.G, dark_orange.B));

                var startp = _SubICurvesS2D.First<SubICurveS2D>().StartPt;
                Point3D _MousePositions = WorldToScreen(startp);
                if (startp is SnapPoint)
                    DrawCircle(new Point((int)_MousePositions.X, (int)_MousePositions.Y));
                else
                    DrawQuad(new Point((int)_MousePositions.X, (int)_MousePositions.Y));
            }
            else if (subpts.Count > 1)
            {
                renderContext.SetLineSize(2, true);
                dark_orange = Color.FromArgb(255, 150, 250);
                renderContext.SetColorWireframe(Color.FromArgb(255, dark_orange.R, dark_orange.G, dark_orange.B));


                foreach (var pt in subpts)
                {
                    Point3D _MousePositions = WorldToScreen(pt.Item1);
                    if (pt.Item1 is SnapPoint)
                        DrawCircle(new Point((int)_MousePositions.X, (int)_MousePositions.Y));
                    else if (!pt.Item2 || pt == subpts.First<Tuple<Point3D, bool>>())
                        DrawQuad(new Point((int)_MousePositions.X, (int)_MousePositions.Y));
                    else
                        DrawCross(new Point((int)_MousePositions.X, (int)_MousePositions.Y));
                }
            }
        }

        /// <summary>
        /// Samples the curve at evenly spaced parameter values, projects each sample to the screen
        /// and draws them as one strip. The segment count is the truncated length plus 10, so a
        /// curve of length 25.7 gets 35 segments and 36 points. The spacing is even in parameter,
        /// not in arc length.
        /// </summary>
        private void DrawSubICurve(ICurve curve)
        {
            int domLen = (int)curve.Length() + 10;
            Point3D[] pts = new Point3D[domLen + 1];
            for (int i = 0; i <= domLen; ++i)
                pts[i] = WorldToScreen(curve.PointAt(curve.Domain.ParameterAt(i / (double)domLen)));

            renderContext.DrawLineStrip(pts);
        }

        /// <summary>
        /// Returns true at once when idx is the curve of the last sub-curve. Otherwise it searches
        /// the recorded intersections of the pair (idx, last curve) for the one nearest pt within
        /// the squared tolerance and returns it in ipt. With no sub-curves, no recorded pair or no
        /// point in reach, it returns false with ipt equal to pt.
        /// </summary>
        private bool IsContiguous(int idx, Point3D pt, double tol, out Point3D ipt)
        {
            ipt = pt;
            if (!_SubICurvesS2D.Any())
                return false;

            int jdx = _SubICurvesS2D.Last<SubICurveS2D>().EntityIdx;

            if (jdx == idx)
                return true;

            Tuple<int, int> idx_pair = Tuple.Create<int, int>(idx, jdx);
            bool isPt = false;
            if (_IdxToXPt.ContainsKey(idx_pair))
            {
                var xpts = _IdxToXPt[idx_pair];
                double minMag = double.MaxValue;
                foreach (var xpt in xpts)
                {
                    var diff = Point3D.DistanceSquared(xpt, pt);
                    if (diff < tol && diff < minMag)
                    {
                        minMag = diff;
                        ipt = xpt;
                        isPt = true;
                    }
                }
            }

            return isPt;
        }
        /// <summary>
        /// Builds a box 2|dx| wide and 2|dy| high centred on p and keeps only the selectable curves
        /// crossing it. With dx = 5 and dy = 3, the box starts at (x - 5, y - 3) and is 10 x 6
        /// pixels.
        /// </summary>
        private int[] GetSelectableICurvesNearMouse(Point p, int dx_, int dy_)
        {
            int dx = Math.Abs(dx_);
            int dy = Math.Abs(dy_);

            var mousePos = new Point(p.X - dx, p.Y - dy);
            var idxs = base.GetAllCrossingEntities(new Rectangle(mousePos, new Size(dx + dx, dy + dy)), true);

            return idxs.Where(i => Entities[i] is ICurve && Entities[i].Selectable).ToArray<int>();
        }

        /// <summary>
        /// Gathers the box corners of every selectable curve and returns the size of the box that
        /// encloses them all.
        /// </summary>
        private Size3D GetSelectableICurveBoundingBox()
        {
            List<Point3D> pts = new List<Point3D>();

            foreach (var entity in Entities)
            {
                if (entity is ICurve && entity.Selectable)
                {
                    // A curve without a box is regenerated first so its corners exist.
                    if (entity.BoxMin == null)
                        entity.RegenNoChanges(0.1);
                    pts.Add(entity.BoxMin);
                    pts.Add(entity.BoxMax);
                }
            }

            Utility.BoundingBox(pts, out Point3D BoxMin, out Point3D BoxMax);
            return new Size3D(BoxMin, BoxMax);
        }

        /// <summary>
        /// For each ordered pair of distinct selectable curves, stores their intersection points
        /// under the key (i, j). Both (i, j) and (j, i) are computed, so a lookup works in either
        /// order. A pair that does not intersect gets no entry, which is why ContainsKey serves as
        /// the test for whether two curves meet.
        /// </summary>
        private void InitializeIntersectionPoints()
        {
            for (int i = 0; i < Entities.Count(); i++)
            {
                if ((Entities[i] is ICurve) && (Entities[i].Selectable))
                {
                    for (int j = 0; j < Entities.Count(); j++)
                    {
                        if ((Entities[j] is ICurve) && (Entities[j].Selectable) && (i != j))
                        {
                            ICurve crvi = Entities[i] as ICurve;
                            ICurve crvj = Entities[j] as ICurve;
                            Point3D[] xptij = crvi.IntersectWith(crvj);
                            if (xptij.Any())
                                _IdxToXPt[Tuple.Create<int, int>(i, j)] = xptij;
                        }
                    }
                }
            }
        }

        // Snapping to an intersection between lines
        // for lines selection, we have to pay attention to the order of idx and jdx, because there may be a dedicated path
        private Point3D SnapToXPt(int idx, int jdx, Point3D pt, out bool isSnapped, double tol = 1e-6)
        {
            // A pair with no recorded intersections returns pt unchanged with isSnapped false.
            isSnapped = false;
            Tuple<int, int> idx_pair = Tuple.Create<int, int>(idx, jdx);
            if (!_IdxToXPt.ContainsKey(idx_pair))
                return pt;

            var newpt = pt;
            var xpts = _IdxToXPt[idx_pair];
            // Picks the intersection with the smallest squared distance below tol; tol is a
            // squared distance, so 0.01 reaches 0.1 model units.
            double minMag = double.MaxValue;  // tolerance
            foreach (var xpt in xpts)
            {
                var diff = Point3D.DistanceSquared(xpt, pt);
                if (diff < tol && diff < minMag)
                {
                    minMag = diff;
                    newpt = xpt;
                    isSnapped = true;
                }
            }

            return newpt;
        }

        /// <summary>
        /// Returns whether an intersection of the pair lies within tol; q holds that intersection,
        /// or pt itself when none is in reach.
        /// </summary>
        private bool IsXPt(int idx, int jdx, Point3D pt, out Point3D q, double tol = 1e-6)
        {
            bool isSnapped;
            q = SnapToXPt(idx, jdx, pt, out isSnapped, tol);
            return isSnapped;
        }

        /// <summary>
        /// On a closed curve that already has an AuxPt, a point within the squared tolerance of the
        /// start is replaced by a copy of the start so the path closes exactly on it. Any other
        /// point is returned unchanged.
        /// </summary>
        private Point3D IsClosePt(SubICurveS2D s, Point3D pt, double tol2, out bool isClosePt)
        {
            isClosePt = false;
            ICurve curve = Entities[s.EntityIdx] as ICurve;
            if (curve != null && s.AuxPt != null && curve.IsClosed)
            {
                if (Point3D.DistanceSquared(pt, s.StartPt) < tol2) 
                {
                    // A copy is returned so the new path point is a separate object from StartPt.
                    return ((ICloneable)s.StartPt).Clone() as Point3D;
                } 
            }

            return pt;
        }
    }
}

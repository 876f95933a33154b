/*
 * A 2D CAD viewport control built on CADControl. It keeps one operation mode (draw, edit,
 * annotate, sub-curve selection, region selection or none) and routes mouse-down and overlay
 * drawing to handlers chosen by that mode. Clicked points collect in an observable collection, and
 * its subscribed handlers are tracked so they can all be detached together. Finished entities get
 * a layer and line weight, lose near-duplicate vertices and, if self-intersecting, are split; they
 * are then handed out through NewEntitiesEvent. The overlay shows the cursor projected onto the
 * model plane, snapped when object snap finds candidates, and enlarges the first grid after zoom
 * or pan.
 */
using CADModelSpace;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Tooler.Utils;
using Tooler;

namespace CADModelSpace2D
{
    public partial class CAD2DControl : CADControl
    {
        public CAD2DControl() : base()
        {
            // Mode2D starts as NONE, so mouse-down goes to the base handler and the overlay uses
            // DrawOverlay2DMode until SetOperationMode2D picks another mode.
            Mode2D = OperationMode2D.NONE;
        }

        private AnnotateMode _AnnotateMode { get; set; } = AnnotateMode.NONE;
        private MouseDownMode _MouseDownMode = MouseDownMode.NONE;
        protected Plane _ModelPlane { get; set; } = Plane.XY;
        private Plane _ActiveDrawPlane = Plane.XY;
        private DrawMode _DrawMode { get; set; } = DrawMode.NONE;
        private List<Entity> _ActiveEntities { get; set; } = new List<Entity>();
        private string activeOperationLabel = "";
        private string rmb = " ...";
        private EditMode _EditMode { get; set; } = EditMode.NONE;
        public double tangentsRadius = 10;
        public bool lineTangents = false;
        public bool circleTangents = false;
        public bool trimTangent = false;
        public bool flipTangent = false;
        public double filletRadius = 10;
        private double extensionLength = 500;
        private int[] _IdxsUnderMouse = new int[0];
        /// <summary>
        /// Sub-curves picked during path selection; a non-empty list makes
        /// IsActiveOperationUndoable true in that mode.
        /// </summary>
        private List<SubICurveS2D> _SubICurvesS2D = new List<SubICurveS2D>();
        private Dictionary<Tuple<int, int>, Point3D[]> _IdxToXPt = new Dictionary<Tuple<int, int>, Point3D[]>(new Tuple2CombinatorialEqualityComparer<int>());
        private int _dx = 10;
        private int _dy = 10;

        /// <summary>
        /// Must run before any point or listener call, because _ActivePoints and _ActiveListeners
        /// are created here and stay null until then.
        /// </summary>
        public override void Initialize()
        {
            // The base is initialized first so that the camera, render settings and mouse bindings
            // set below override its defaults.
            base.Initialize();
            Camera.ProjectionMode = projectionType.Orthographic;
            Rendered.SilhouettesDrawingMode = silhouettesDrawingType.LastFrame;
            Rendered.ShowEdges = false;
            _DrawMode = DrawMode.NONE;

            _ActivePoints = new ObservableCollection<Point3D>();
            _ActiveListeners = new List<NotifyCollectionChangedEventHandler>();
            PanOnMouseMiddle();
            // Set so that the first overlay pass fits the grid to the visible area.
            _IsAdjustGrid = true;
        }

        public event EventHandler<NewEntitiesEventArg> NewEntitiesEvent;
        public event EventHandler<EditedEntitiesEventArg> EditedEntitiesEvent;

        /// <summary>
        /// The point is not stored here. It goes to the update routine of the active mode, and
        /// drawing takes precedence over editing, which takes precedence over annotating. When none
        /// of the three modes is active, the point is ignored.
        /// </summary>
        public void AddActivePoint(Point3D pt)
        {
            if (IsDrawingMode)
            {
                UpdateDrawnEntity(pt);
            }
            else if (IsEditMode)
            {
                UpdateEditedEntity(pt);
            }
            else if (IsAnnotateMode)
            {
                UpdateAnnotation(pt);
            }
        }

        /// <summary>
        /// Pops the most recent clicked point into pt. When the collection is empty, pt is null and
        /// no repaint is requested.
        /// </summary>
        public void RmActivePoint(out Point3D pt)
        {
            pt = null;
            if (_ActivePoints.Any())
            {
                pt = _ActivePoints.Last();
                _ActivePoints.RemoveAt(_ActivePoints.Count - 1);
                Invalidate();
            }
        }

        /// <summary>
        /// The handler is both subscribed and remembered so that ClearActionListeners can detach it
        /// later. A handler added twice is stored twice, and clearing removes both subscriptions.
        /// </summary>
        public void AddActionListener(NotifyCollectionChangedEventHandler h)
        {
            _ActivePoints.CollectionChanged += h;
            _ActiveListeners.Add(h);
        }

        public void ClearActionListeners()
        {
            foreach (var h in _ActiveListeners)
            {
                _ActivePoints.CollectionChanged -= h;
            }
            _ActiveListeners.Clear();
        }

        /// <summary>
        /// A curve needs at least three points to close. A clone of the first point becomes the
        /// current position and goes through AddActivePoint, so closing is handled like a click on
        /// that spot. For example, with A, B and C clicked, a copy of A is passed on as the fourth
        /// point.
        /// </summary>
        public void TryCloseICurve()
        {
            if (_ActivePoints.Count > 2)
            {
                _CurrentPosition = _ActivePoints.First().Clone() as Point3D;
                AddActivePoint(_CurrentPosition);
            }
        }

        /// <summary>
        /// A read-only wrapper over the live list, so it reflects later changes to the active
        /// entities.
        /// </summary>
        public IReadOnlyList<Entity> ActiveEntities => _ActiveEntities.AsReadOnly();

        /// <summary>
        /// A snapshot copy: points added or removed afterwards do not appear in the returned list.
        /// </summary>
        public IReadOnlyList<Point3D> ActivePoints => _ActivePoints.ToList().AsReadOnly();

        /// <summary>
        /// Replaces all points. Listeners get one reset notification from Clear, then one add
        /// notification per point.
        /// </summary>
        public void UpdateActivePolyline(IList<Point3D> pts)
        {
            _ActivePoints.Clear();
            foreach (var pt in pts)
            {
                _ActivePoints.Add(pt);
            }
            Invalidate();
        }

        /// <summary>
        /// Shows a rubber-band line from the active circle's center to the cursor, with a size
        /// label. A circle of radius 12.5 reads "R12.500", or "Ø25.000" when the annotate mode is
        /// DIAMETRIC.
        /// </summary>
        private void DrawInteractiveDiametricDim()
        {
            if (_ActiveEntity != null)
            {
                if (_ActiveEntity is Circle)
                {
                    Circle c = _ActiveEntity as Circle;
                    DrawPositionMark(c.Center, 20);
                    renderContext.DrawLine(WorldToScreen(c.Center), WorldToScreen(_CurrentPosition));
                    // XOR is switched off before the text so the label is drawn normally, not
                    // XOR-combined with the scene.
                    renderContext.EnableXOR(false);

                    string text = "R" + c.Radius.ToString("f3");
                    if (_AnnotateMode == AnnotateMode.DIAMETRIC)
                    {
                        text = "Ø" + c.Diameter.ToString("f3");
                    }

                    // Text is placed from the bottom-left corner, so the mouse Y is flipped
                    // against the control height and offset by 5 pixels.
                    DrawText(_MouseLocation.X + 5, Size.Height - _MouseLocation.Y + 5, text, new Font("Tahoma", 8.25f), TextColor, ContentAlignment.BottomLeft);
                }
            }
        }

        /// <summary>
        /// Two cases are handled. The first previews an arc's sweep from its center. The second,
        /// used when the angle is built from two lines, previews a line from the quadrant point to
        /// the cursor.
        /// </summary>
        private void DrawInteractiveAngularDim()
        {
            if (_ActiveEntity != null && _ActiveEntity is Arc && !drawingAngularDimFromLines)
            {
                // Arc is cast to Circle only to read its center and parametric domain.
                Circle c = _ActiveEntity as Circle;
                DrawPositionMark(c.Center, 20);
                renderContext.DrawLine(WorldToScreen(c.Center), WorldToScreen(_CurrentPosition));
                renderContext.EnableXOR(false);

                // The domain length is in radians and is shown in degrees; a half-circle arc with
                // domain length π reads "A 180.000°".
                string text = "A " + Utility.RadToDeg(c.Domain.Length).ToString("f3") + "°";

                DrawText(_MouseLocation.X + 5, Size.Height - _MouseLocation.Y + 5, text, new Font("Tahoma", 8.25f), TextColor, ContentAlignment.BottomLeft);
            }
            else if (drawingAngularDimFromLines && quadrantPoint != null)
            {
                DrawPositionMark(quadrantPoint, 20);
                renderContext.DrawLine(WorldToScreen(quadrantPoint), WorldToScreen(_CurrentPosition));
                renderContext.EnableXOR(false);

                DrawText(_MouseLocation.X + 5, Size.Height - _MouseLocation.Y + 5, "",
                    new Font("Tahoma", 8.25f), TextColor, ContentAlignment.BottomLeft);
            }
        }

        public HashSet<objectSnapType> ActiveSnapModes { get; set; } = new HashSet<objectSnapType>();
        private double _SnapObjectTol = 6.0;


        /// <summary>
        /// The mouse position is kept in render-context coordinates for the overlay. If there is no
        /// current position yet, a viewport action such as pan or zoom is running, or the cursor is
        /// over the viewport toolbar, only the base handler runs.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            _MouseLocation = RenderContextUtility.ConvertPoint(GetMousePosition(e));
            if (_CurrentPosition == null
                || ActionMode != actionType.None
                || ActiveViewport.ToolBar.Contains(_MouseLocation))
            {
                base.OnMouseMove(e);
                return;
            }

            if (ObjectSnapOn)
            {
                // The previous snap point is cleared so that a stale snap is not reused when no
                // new candidate is near the cursor.
                _SnapPoint = null;
                _SnapPoints = GetSnapPoints(_MouseLocation);
            }

            if (Mode2D == OperationMode2D.SUBCURVESELECTION)
            {
                OnMouseMoveSelection2D(e);
            }

            // The back buffer is repainted and swapped on each move so that the overlay follows
            // the cursor.
            PaintBackBuffer();
                SwapBuffers();

            // The label is computed after the repaint, so the frame just drawn still shows the
            // label from the previous move. A non-empty label gets ": " appended so the
            // coordinates can follow it.
            activeOperationLabel = GetActiveOperationLabel();
            if (!string.IsNullOrEmpty(activeOperationLabel))
            {
                activeOperationLabel += ": ";
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Only NONE and REGIONSELECTION fall through to the base mouse-down handler. In the other
        /// four modes the base handler is not called here.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            switch (Mode2D)
            {
                case OperationMode2D.DRAW:
                    OnMouseDownDrawMode(e);
                    break;
                case OperationMode2D.EDIT:
                    OnMouseDownEditMode(e);
                    break;
                case OperationMode2D.ANNOTATE:
                    OnMouseDownAnnotateMode(e);
                    break;
                case OperationMode2D.SUBCURVESELECTION:
                    OnMouseDownSelection2D(e);
                    break;
                default:
                    base.OnMouseDown(e);
                    break;
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // Tells DrawOverlay2DMode to skip the cursor mark and label; the invalidate then
            // removes them from the screen.
            _CursorOutside = true;
            base.OnMouseLeave(e);
            Invalidate();
        }
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            _CursorOutside = false;
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Zooming changes the visible model extents, so any non-zero wheel delta asks for a grid
        /// refit on the next overlay pass.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (Math.Abs(e.Delta) > 0)
            {
                _IsAdjustGrid = true;
            }
            base.OnMouseWheel(e);
        }

        protected override void DrawOverlay(DrawSceneParams p)
        {
            // Nothing is drawn before the control is loaded.
            if (!IsLoaded)
            {
                return;
            }
            try
            {
                // The grid is adjusted before the mode overlay is drawn, so the overlay is drawn
                // over the current grid size.
                AdjustGridSize();
                switch (Mode2D)
                {
                    case OperationMode2D.DRAW:
                        DrawOverlayDrawMode(p);
                        break;
                    case OperationMode2D.EDIT:
                        DrawOverlayEditMode(p);
                        break;
                    case OperationMode2D.ANNOTATE:
                        DrawOverlayAnnotateMode(p);
                        break;
                    case OperationMode2D.SUBCURVESELECTION:
                        DrawOverlaySelection2D(p);
                        break;
                    default:
                        // NONE and REGIONSELECTION share the plain cursor-and-coordinates overlay.
                        DrawOverlay2DMode(p);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Projects the mouse onto the model plane and stores the result as the current position,
        /// replaced by the snap point when snap candidates exist. The cross mark is drawn only when
        /// not snapping, no viewport action is running, the object manipulator is hidden and the
        /// mode is not region selection. The label shows coordinates to two decimals, for example
        /// "X = 3.10, Y = -2.00".
        /// </summary>
        private void DrawOverlay2DMode(DrawSceneParams drawParams)
        {
            if (_CursorOutside)
            {
                return;
            }
            Point3D ptInter;
            ScreenToPlane(_MouseLocation, _ModelPlane, out ptInter);

            _CurrentPosition = ptInter;
            _CurrentlySnapping = false;
            if (ObjectSnapOn && _SnapPoints != null && _SnapPoints.Any())
            {
                UpdateCurrentPositionWithObjectSnapPoint();
            }

            renderContext.SetLineSize(2, true);
            renderContext.EnableXOR(true);
            renderContext.SetState(depthStencilStateType.None);

            if (!_CurrentlySnapping
                && ActionMode == actionType.None
                && !ObjectManipulator.Visible
                && !_CursorOutside
                && Mode2D != OperationMode2D.REGIONSELECTION)
            {
                DrawPositionMark(_CurrentPosition);
            }

            renderContext.EnableXOR(false);

            if (ActionMode == actionType.None && !_CursorOutside)
            {
                DrawText(_MouseLocation.X + 5, Size.Height - _MouseLocation.Y + 5,
                    activeOperationLabel + "X = " + _CurrentPosition.X.ToString("f2") + ", " +
                    "Y = " + _CurrentPosition.Y.ToString("f2"),
                    new Font("Tahoma", 8.25f), TextColor, ContentAlignment.BottomLeft);
            }

            // The base overlay is drawn last, on top of the cursor mark and label.
            base.DrawOverlay(drawParams);
        }

        /// <summary>
        /// A refit is needed after a wheel zoom or Initialize has set the flag. It is also needed
        /// throughout a pan, so the grid is checked on every frame while panning.
        /// </summary>
        private bool IsAdjustGridSize()
        {
            return _IsAdjustGrid || ActionMode == actionType.Pan;
        }

        /// <summary>
        /// Only the first grid is managed, and only when it is visible and not auto-sized. The
        /// top-right and bottom-left screen corners are projected onto the model plane. While
        /// either corner lies outside the grid, Min and Max are doubled, for at most 10 rounds,
        /// which allows up to 1024 times the original size. For example, with Max (100,100) and a
        /// view corner at X 350, Max becomes 200, then 400.
        /// </summary>
        private void AdjustGridSize()
        {
            if (!IsAdjustGridSize())
            {
                return;
            }
            IList<Grid> grids = ActiveViewport.Grids;
            if (grids == null || !grids.Any())
            {
                return;
            }
            Grid ftGrid = grids.First();
            if (ftGrid == null || ftGrid.AutoSize || !ftGrid.Visible)
            {
                return;
            }
            Point3D upptRight;
            ScreenToPlane(new System.Drawing.Point(Convert.ToInt32(ActualWidth), 0), _ModelPlane, out upptRight);
            Point3D lowLeft;
            ScreenToPlane(new System.Drawing.Point(0, Convert.ToInt32(ActualHeight)), _ModelPlane, out lowLeft);
            for (int i = 0, it = 10; (upptRight.X > ftGrid.Max.X || upptRight.Y > ftGrid.Max.Y ||
                                      lowLeft.X < ftGrid.Min.X || lowLeft.Y < ftGrid.Min.Y) &&
                                     i < it; i++)
            {
                // Doubling scales about the origin, so the grid grows outward only while Min is
                // negative and Max is positive. The rebuilt points have Z set to 0.
                ftGrid.Max = new Point3D(ftGrid.Max.X * 2, ftGrid.Max.Y * 2);
                ftGrid.Min = new Point3D(ftGrid.Min.X * 2, ftGrid.Min.Y * 2);
            }
            // Cleared even if 10 rounds were not enough; during a pan the pan action itself
            // triggers the next check.
            _IsAdjustGrid = false;
        }

        /// <summary>
        /// Points get a line weight of 3. Dimensions, leaders and text ignore layerName: they go on
        /// an annotation layer, which is created and registered on first use, and the clicked
        /// points are left untouched. A linear path is cleaned first, and nothing is raised if
        /// cleaning leaves fewer than two vertices. A self-intersecting path is raised as its split
        /// parts in a single event. Every branch ends with a regen and a repaint.
        /// </summary>
        private void AddEntity(Entity entity, string layerName)
        {
            if (entity is devDept.Eyeshot.Entities.Point)
            {
                entity.LineWeightMethod = colorMethodType.byLayer;
                entity.LineWeight = 3f;
            }

            if (entity is Dimension || entity is Leader || entity is Text)
            {
                if (AnnotationLayer == null)
                {
                    AnnotationLayer = new Layer("Dimension", Color.DarkSlateGray);

                }
                if (!Layers.Contains(AnnotationLayer.Name))
                {
                    Layers.TryAdd(AnnotationLayer);
                }

                entity.LineWeightMethod = colorMethodType.byLayer;
                entity.LayerName = AnnotationLayer.Name;
                NewEntitiesEvent?.Invoke(this, new NewEntitiesEventArg(entity));
            }
            else if (entity is LinearPath)
            {
                LinearPath lp = LinearPathRmNearPoints(entity as LinearPath);
                if (lp != null)
                {
                    _ActivePoints.Clear();
                    List<ICurve> prts;
                    if (AuxICurve.IsSelfIntersectingICurve(lp, out prts))
                    {
                        List<Entity> cs = prts.Cast<Entity>().ToList();
                        cs.ForEach(g => g.LayerName = layerName);
                        NewEntitiesEvent?.Invoke(this, new NewEntitiesEventArg(cs));
                    }
                    else
                    {
                        lp.LayerName = layerName;
                        NewEntitiesEvent?.Invoke(this, new NewEntitiesEventArg(lp));
                    }
                }
            }
            else
            {
                _ActivePoints.Clear();
                entity.LayerName = layerName;
                NewEntitiesEvent?.Invoke(this, new NewEntitiesEventArg(entity));
            }
            Entities.Regen();
            Invalidate();
        }

        /// <summary>
        /// Works in two passes. The first pass finds the smallest squared distance between
        /// consecutive vertices. The tolerance is 1% of that value with a floor of 1e-12, so in
        /// practice only consecutive vertices closer than about 1e-6 are dropped. For example,
        /// (0,0),(5,0),(5,0),(9,0) has minimum 0 and tolerance 1e-12, so the repeated vertex is
        /// removed and three remain.
        /// </summary>
        private LinearPath LinearPathRmNearPoints(LinearPath l)
        {
            LinearPath lp = null;
            try
            {
                var vs = l.Vertices;
                if (vs == null || !vs.Any() || vs.Count() < 2) return null;

                var dMin = double.MaxValue;
                int i = 0;
                for (int j = 1; j < vs.Count(); j++)
                {
                    dMin = Math.Min(Point3D.DistanceSquared(vs[i], vs[j]), dMin);
                    i++;
                }
                var tol = Math.Max(dMin * 0.01, 1e-12);
                var rs = new List<Point3D>(vs.Count()) { vs.First().Clone() as Point3D };
                i = 0;
                for (int j = 1; j < vs.Count(); j++)
                {
                    // Each vertex is compared with its predecessor in the original list, not with
                    // the last vertex kept.
                    if (Point3D.DistanceSquared(vs[i], vs[j]) >= tol)
                    {
                        rs.Add(vs[j].Clone() as Point3D);
                    }
                    i++;
                }
                // Returns null for fewer than two input or surviving vertices, and also on any
                // exception; the vertices are cloned, so the input path is not shared.
                lp = rs.Any() && rs.Count() > 1 ? new LinearPath(rs) : null;
            }
            catch (Exception ex)
            {
                var mg = ex.Message;
                lp = null;
            }
            return lp;

        }

        /// <summary>
        /// Applies the same near-vertex filter as LinearPathRmNearPoints to any curve that is an
        /// Entity. The input is returned unchanged when it is not an Entity, has fewer than two
        /// vertices, keeps fewer than two, or throws an exception. Entity types other than
        /// LinearPath and CompositeCurve are also returned unchanged.
        /// </summary>
        private ICurve RemoveNearPoints(ICurve g)
        {
            ICurve r = null;
            try
            {
                if (!(g is Entity))
                    return g;
                var vs = (g as Entity).Vertices;
                if (vs == null || !vs.Any() || vs.Count() < 2) return g;
                var dMin = double.MaxValue;
                int i = 0;
                for (int j = 1; j < vs.Count(); j++)
                {
                    dMin = Math.Min(Point3D.DistanceSquared(vs[i], vs[j]), dMin);
                    i++;
                }
                var tol = Math.Max(dMin * 0.01, 1e-12);
                var rs = new List<Point3D>(vs.Count()) { vs.First().Clone() as Point3D };
                i = 0;
                for (int j = 1; j < vs.Count(); j++)
                {
                    if (Point3D.DistanceSquared(vs[i], vs[j]) >= tol)
                    {
                        rs.Add(vs[j].Clone() as Point3D);
                    }
                    i++;
                }
                if (!rs.Any() || rs.Count() <= 1) return g;
                r = g;
                if (g is LinearPath)
                {
                    Point3D ptMin, ptMax;
                    Utility.BoundingBox(rs, out ptMin, out ptMax);
                    // Regen tolerance is the bounding-box diagonal divided by 500; a diagonal of
                    // 1000 gives 2.
                    tol = ptMin.DistanceTo(ptMax) / 500.0;

                    r = new LinearPath(rs);
                    (r as Entity).LayerName = ActiveLayer.Name;
                    (r as Entity).Regen(tol);
                }
                else if (g is CompositeCurve)
                {
                    Point3D ptMin, ptMax;
                    Utility.BoundingBox(rs, out ptMin, out ptMax);
                    tol = ptMin.DistanceTo(ptMax) / 1000.0;
                    // A composite curve is replaced by a degree-1 global approximation through the
                    // surviving vertices, with tolerance diagonal/1000, split at discontinuities
                    // into its segments.
                    r = new CompositeCurve(Curve.GlobalApproximation(rs, 1, tol).SplitAtDiscontinuities(false));
                    (r as Entity).LayerName = ActiveLayer.Name;
                    (r as Entity).Regen(tol);
                }
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
                r = g;
            }
            return r;
        }



        /// <summary>
        /// Drawing takes precedence over editing; in any other mode the label is empty, so no ": "
        /// prefix is shown.
        /// </summary>
        private string GetActiveOperationLabel()
        {
            if (IsDrawingMode)
            {
                return _DrawMode.GetDescription();
            }
            if (IsEditMode)
            {
                return _EditMode.GetDescription();
            }

            return "";
        }

        protected override Point3D _CurrentPosition { get; set; }
        private System.Drawing.Point _MouseLocation { get; set; }
        private IList<NotifyCollectionChangedEventHandler> _ActiveListeners { get; set; }
        private bool _CursorOutside { get; set; }
        private bool _IsAdjustGrid { get; set; }
        private ObservableCollection<Point3D> _ActivePoints { get; set; }
        private int _ActiveEntityIndex { get; set; }
        /// <summary>
        /// The first active entity or null; the interactive dimension previews read it.
        /// </summary>
        private Entity _ActiveEntity => _ActiveEntities != null && _ActiveEntities.Any() ? _ActiveEntities.First() : null;

        /// <summary>
        /// Draw and edit hints come from their own builders. The two selection modes get a hint
        /// whose id is the mode's numeric value plus 200. Any other mode returns null.
        /// </summary>
        public virtual HintText ActiveOperationHint()
        {
            if (IsDrawingMode)
            {
                return GetDrawHint();
            }
            if (IsEditMode)
            {
                return GetEditHint();
            }
            if (Mode2D == OperationMode2D.SUBCURVESELECTION)
            {
                HintText h = new HintText((int)Mode2D + 200);
                h.Title = "Sub-Curve selection";
                string s = "";
                s += ("Click on curves to select sub-curves." + System.Environment.NewLine);
                s += System.Environment.NewLine;
                s += DoneCancelHint;
                h.Body = s;
                return h;
            }
            if (Mode2D == OperationMode2D.REGIONSELECTION)
            {
                HintText h = new HintText((int)Mode2D + 200);
                h.Title = "Region Selection";
                string s = "";
                s += ("Click on a region to select it." + System.Environment.NewLine);
                s += System.Environment.NewLine;
                s += DoneCancelHint;
                h.Body = s;
                return h;
            }
            return null;
        }

        public string DoneCancelHint =>
            "Press ENTER or right-click Done to finish." + System.Environment.NewLine +
            "Press ESC or right-click Cancel to cancel." + System.Environment.NewLine;

        /// <summary>
        /// Resets every per-command field, clears the selection, cancels the manipulator, detaches
        /// point listeners and returns to NONE. Because SetOperationMode2D runs last, the system
        /// cursor is shown again.
        /// </summary>
        internal void ClearAllPreviousCommandData()
        {
            _ActivePoints.Clear();
            _ActiveEntities.Clear();
            // -1 marks that no entity index is active.
            _ActiveEntityIndex = -1;
            _SnapPoint = null;
            _DrawMode = DrawMode.NONE;
            _EditMode = EditMode.NONE;
            drawingQuadrantPoint = false;
            drawingAngularDimFromLines = false;
            firstLine = null;
            secondLine = null;
            quadrantPoint = null;
            activeOperationLabel = "";
            Entities.ClearSelection();
            ObjectManipulator.Cancel();
            ClearActionListeners();
            ActionMode = actionType.None;
            SetOperationMode2D(OperationMode2D.NONE);
            Invalidate();
        }

        /// <summary>
        /// True when at least one point has been clicked, or when a sub-curve has been picked
        /// during path selection.
        /// </summary>
        public virtual bool IsActiveOperationUndoable =>
            _ActivePoints.Any() ||
            (IsPathSelection && _SubICurvesS2D.Any());


        public HintText AuxHint { get; set; }

        /// <summary>
        /// True in any interactive mode, whether or not anything has been entered yet.
        /// </summary>
        public override bool IsActiveUndoableOperation =>
            (IsDrawingMode || IsEditMode ||
            IsAnnotateMode || IsPathSelection ||
            IsRegionSelection);

        /// <summary>
        /// Polyline and curve drawing can be finished at any time; other draw modes only when no
        /// points are pending. Annotation and both selection modes can always be finished, and
        /// every other case, editing included, returns false.
        /// </summary>
        public override bool IsActiveOperationDoneable
        {
            get
            {
                if (IsDrawingMode)
                {
                    return _DrawMode == DrawMode.POLYLINE ||
                        _DrawMode == DrawMode.CURVE ||
                        (!_ActivePoints.Any());
                }
                if (IsAnnotateMode)
                {
                    return true;
                }
                if (IsPathSelection || IsRegionSelection)
                {
                    return true;
                }
                return false;
            }
        }

        public override bool IsActiveOperation => IsDrawingMode;

        public OperationMode2D Mode2D { get; private set; }

        /// <summary>
        /// Middle-drag pans and Ctrl+middle-drag rotates; RotateOnMouseMiddle swaps the two.
        /// </summary>
        public void PanOnMouseMiddle()
        {
            Rotate.MouseButton = new devDept.Eyeshot.MouseButton(mouseButtonsZPR.Middle, modifierKeys.Ctrl);
            Pan.MouseButton = new devDept.Eyeshot.MouseButton(mouseButtonsZPR.Middle, modifierKeys.None);
        }
        public void RotateOnMouseMiddle()
        {
            Pan.MouseButton = new devDept.Eyeshot.MouseButton(mouseButtonsZPR.Middle, modifierKeys.Ctrl);
            Rotate.MouseButton = new devDept.Eyeshot.MouseButton(mouseButtonsZPR.Middle, modifierKeys.None);
        }


        /// <summary>
        /// Entering sub-curve selection calls InitializePathSelection each time, even when that
        /// mode is already active. The system cursor is hidden in draw, edit and annotate modes and
        /// shown in every other mode.
        /// </summary>
        public void SetOperationMode2D(OperationMode2D mode)
        {
            Mode2D = mode;
            if (Mode2D == OperationMode2D.SUBCURVESELECTION)
            {
                InitializePathSelection();
            }
            bool hideCursor = Mode2D == OperationMode2D.DRAW || Mode2D == OperationMode2D.EDIT ||
                Mode2D == OperationMode2D.ANNOTATE;
            HideCursor(hideCursor);
        }
    }
}

using System;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Input;

using devDept.Eyeshot;
using MouseButton = System.Windows.Input.MouseButton;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot.Entities;
using static devDept.Eyeshot.Environment;

using CADModelSpace;
using Line = devDept.Eyeshot.Entities.Line;

#pragma warning disable 1591 // disables XML Comment Warning

namespace CADModelSpace2D
{
    public partial class CAD2DControl
    {
        #region Annotate Mode...

        /// <summary>
        /// The layer every dimension, text and leader is put on; made on first use.
        /// </summary>
        private Layer AnnotationLayer { get; set; }

        /// <summary>
        /// Text height of new dimensions, texts and leaders, in drawing units.
        /// </summary>
        private double _AnnotationTextHeight = 2.5;

        /// <summary>
        /// An angular dimension between two lines: the lines picked, whether the quadrant point
        /// (which of the four angles between the lines) is being asked for, and that point.
        /// </summary>
        private bool drawingAngularDimFromLines = false;
        private bool drawingQuadrantPoint = false;
        private Line firstLine = null;
        private Line secondLine = null;
        private Point3D quadrantPoint = null;

        /// <summary>
        /// Gets a value indicating whether an annotation command is active.
        /// </summary>
        public bool IsAnnotateMode => _AnnotateMode != AnnotateMode.NONE;

        /// <summary>
        /// Sets the annotation to add. Radial, diametric and angular dimensions start from a
        /// picked arc, circle or line; the others from clicked points.
        /// </summary>
        public void SetAnnotateMode(AnnotateMode mode)
        {
            _AnnotateMode = mode;

            switch (_AnnotateMode)
            {
                case AnnotateMode.RADIAL:

                case AnnotateMode.DIAMETRIC:

                case AnnotateMode.ANGLE:
                    _MouseDownMode = MouseDownMode.SELECT;
                    break;

                case AnnotateMode.NONE:
                    _MouseDownMode = MouseDownMode.NONE;
                    break;

                default:
                    _MouseDownMode = MouseDownMode.POINT;
                    break;
            }
        }

        #endregion

        #region Annotate Mode Draw...

        private void OnMouseDownAnnotateMode(MouseButtonEventArgs e)
        {
            var mouseLocation = RenderContextUtility.ConvertPoint(GetMousePosition(e));

            // Clicks on the viewport toolbar go to the base handler only.
            if (ActiveViewport.ToolBar.Contains(mouseLocation))
            {
                base.OnMouseDown(e);
                return;
            }

            if (ActionMode == actionType.None && e.ChangedButton == MouseButton.Left)
            {
                if (_MouseDownMode == MouseDownMode.SELECT)
                {
                    int index = GetEntityUnderMouseCursor(mouseLocation);
                    if (index >= 0 && index < Entities.Count)
                    {
                        PickAnnotatedEntity(Entities[index]);
                    }
                }
                else
                {
                    // As in the draw mode, an object snap wins over a grid snap.
                    ScreenToPlane(mouseLocation, _ModelPlane, out var point);
                    _CurrentPosition = point;
                    if (ObjectSnapOn && _SnapPoint != null)
                        _CurrentPosition = _SnapPoint;
                    else if (GridSnapOn)
                    {
                        var cur = point;
                        SnapToGrid(ref cur);
                        _CurrentPosition = cur;
                    }
                    UpdateAnnotation(_CurrentPosition);
                }
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                ScreenToPlane(mouseLocation, _ModelPlane, out var point);
                _CurrentPosition = point;
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Takes the entity a radial, diametric or angular dimension measures. Once it is known,
        /// clicks place the dimension.
        /// </summary>
        private void PickAnnotatedEntity(Entity entity)
        {
            switch (_AnnotateMode)
            {
                case AnnotateMode.RADIAL:

                case AnnotateMode.DIAMETRIC:
                    if (entity is Circle)
                    {
                        _ActiveEntities.Add(entity);
                        _MouseDownMode = MouseDownMode.POINT;
                    }
                    break;

                case AnnotateMode.ANGLE:
                    if (entity is Arc && !drawingAngularDimFromLines)
                    {
                        _ActiveEntities.Add(entity);
                        _MouseDownMode = MouseDownMode.POINT;
                    }
                    else if (entity is Line line)
                    {
                        if (firstLine == null)
                        {
                            firstLine = line;
                            drawingAngularDimFromLines = true;
                        }
                        else if (line != firstLine)
                        {
                            secondLine = line;
                            drawingQuadrantPoint = true;
                            _MouseDownMode = MouseDownMode.POINT;
                        }
                    }
                    break;
            }

            Invalidate();
        }

        /// <summary>
        /// Takes the next point of the annotation and adds the annotation once it has all it
        /// needs: linear and aligned dimensions two points and the dimension line's place,
        /// ordinate dimensions the measured point and the leader end, radial, diametric and
        /// angular dimensions the text place, a text its place and a leader three points.
        /// </summary>
        private void UpdateAnnotation(Point3D pt)
        {
            if (!IsAnnotateMode) { return; }

            switch (_AnnotateMode)
            {
                case AnnotateMode.LINEAR:

                case AnnotateMode.ALIGN:
                    _ActivePoints.Add(pt);
                    if (_ActivePoints.Count == 3)
                    {
                        AddEntity(GetLinearDim(_ActivePoints[0], _ActivePoints[1], _ActivePoints[2]), ActiveLayer.Name);
                        _ActivePoints.Clear();
                    }
                    break;

                case AnnotateMode.OHORIZONTAL:

                case AnnotateMode.OVERTICAL:
                    _ActivePoints.Add(pt);
                    if (_ActivePoints.Count == 2)
                    {
                        AddEntity(GetOrdinateDim(_ActivePoints[0], _ActivePoints[1]), ActiveLayer.Name);
                        _ActivePoints.Clear();
                    }
                    break;

                case AnnotateMode.RADIAL:

                case AnnotateMode.DIAMETRIC:
                    if (_ActiveEntity is Circle circle)
                    {
                        Dimension dim = _AnnotateMode == AnnotateMode.DIAMETRIC
                            ? new DiametricDim(circle, pt, _AnnotationTextHeight)
                            : new RadialDim(circle, pt, _AnnotationTextHeight);
                        AddEntity(dim, ActiveLayer.Name);
                        _ActiveEntities.Clear();
                        _MouseDownMode = MouseDownMode.SELECT;
                    }
                    break;

                case AnnotateMode.ANGLE:
                    if (_ActiveEntity is Arc arc)
                    {
                        AddEntity(new AngularDim(arc, pt, _AnnotationTextHeight), ActiveLayer.Name);
                        _ActiveEntities.Clear();
                        _MouseDownMode = MouseDownMode.SELECT;
                    }
                    else if (drawingQuadrantPoint)
                    {
                        // The first click after the lines chooses the angle, the second places the text.
                        if (quadrantPoint == null)
                        {
                            quadrantPoint = pt;
                        }
                        else
                        {
                            Arc between = GetArcBetweenLines(firstLine, secondLine, quadrantPoint);
                            if (between != null)
                            {
                                AddEntity(new AngularDim(between, pt, _AnnotationTextHeight), ActiveLayer.Name);
                            }
                            drawingQuadrantPoint = false;
                            drawingAngularDimFromLines = false;
                            firstLine = null;
                            secondLine = null;
                            quadrantPoint = null;
                            _MouseDownMode = MouseDownMode.SELECT;
                        }
                    }
                    break;

                case AnnotateMode.TEXT:
                    AddEntity(new Text(new Plane(pt, _ModelPlane.AxisX, _ModelPlane.AxisY), "Text", _AnnotationTextHeight), ActiveLayer.Name);
                    break;

                case AnnotateMode.LEADER:
                    _ActivePoints.Add(pt);
                    if (_ActivePoints.Count == 3)
                    {
                        AddEntity(new Leader(_ModelPlane, _ActivePoints.ToList()), ActiveLayer.Name);
                        _ActivePoints.Clear();
                    }
                    break;
            }

            Invalidate();
        }

        /// <summary>
        /// A linear dimension measures along X or Y, whichever the dimension line's place is
        /// farther off to the side of; an aligned one along the line between the two points.
        /// </summary>
        private LinearDim GetLinearDim(Point3D p1, Point3D p2, Point3D position)
        {
            Plane plane = _ModelPlane;
            if (_AnnotateMode == AnnotateMode.ALIGN)
            {
                Vector3D along = new Vector3D(p1, p2);
                if (along.Length > 0)
                {
                    along.Normalize();
                    Vector3D across = Vector3D.Cross(_ModelPlane.AxisZ, along);
                    plane = new Plane(p1, along, across);
                }
            }
            else
            {
                // Placed above or below the points the distance is measured along X, beside
                // them along Y.
                double minX = Math.Min(p1.X, p2.X), maxX = Math.Max(p1.X, p2.X);
                bool beside = position.X < minX || position.X > maxX;
                plane = beside
                    ? new Plane(p1, _ModelPlane.AxisY, Vector3D.Cross(_ModelPlane.AxisZ, _ModelPlane.AxisY))
                    : new Plane(p1, _ModelPlane.AxisX, _ModelPlane.AxisY);
                Point2D a = plane.Project(p1), b = plane.Project(p2);
                // Both extension lines end on the measured axis, so only that coordinate counts.
                p2 = plane.PointAt(b.X, a.Y);
            }
            return new LinearDim(plane, p1, p2, position, _AnnotationTextHeight);
        }

        /// <summary>
        /// The horizontal ordinate dimension gives the X of the point, the vertical one its Y.
        /// </summary>
        private OrdinateDim GetOrdinateDim(Point3D point, Point3D leaderEnd)
        {
            return new OrdinateDim(_ModelPlane, point, leaderEnd, _AnnotateMode == AnnotateMode.OHORIZONTAL, _AnnotationTextHeight);
        }

        /// <summary>
        /// The arc about the lines' crossing point between the two lines, on the side of each
        /// line that the quadrant point lies towards; null when the lines are parallel.
        /// </summary>
        private Arc GetArcBetweenLines(Line l1, Line l2, Point3D quadrant)
        {
            if (l1 == null || l2 == null || quadrant == null) return null;

            Point3D[] crossing = Curve.Intersection(new Line(ExtendedLinePoint(l1, -1e6), ExtendedLinePoint(l1, 1e6)),
                new Line(ExtendedLinePoint(l2, -1e6), ExtendedLinePoint(l2, 1e6)));
            if (crossing == null || !crossing.Any()) return null;
            Point3D center = crossing.First();

            Vector3D toQuadrant = new Vector3D(center, quadrant);
            double radius = toQuadrant.Length;
            if (radius <= 0) return null;

            Vector3D d1 = new Vector3D(l1.StartPoint, l1.EndPoint);
            Vector3D d2 = new Vector3D(l2.StartPoint, l2.EndPoint);
            d1.Normalize();
            d2.Normalize();
            if (Vector3D.Dot(d1, toQuadrant) < 0) d1.Negate();
            if (Vector3D.Dot(d2, toQuadrant) < 0) d2.Negate();

            Point3D start = center + d1 * radius;
            Point3D end = center + d2 * radius;
            // The arc runs counter-clockwise in the model plane, from the first line to the second.
            if (Vector3D.Dot(Vector3D.Cross(d1, d2), _ModelPlane.AxisZ) < 0)
            {
                Point3D t = start; start = end; end = t;
            }
            return new Arc(_ModelPlane, center, start, end);
        }

        private static Point3D ExtendedLinePoint(Line line, double t)
        {
            Vector3D d = new Vector3D(line.StartPoint, line.EndPoint);
            return line.StartPoint + d * t;
        }

        /// <summary>
        /// Draws the annotation being placed, and the cursor cross or selection mark, over the
        /// scene.
        /// </summary>
        private void DrawOverlayAnnotateMode(DrawSceneParams drawParams)
        {
            ScreenToPlane(_MouseLocation, _ModelPlane, out var newPoint);
            _CurrentPosition = newPoint;
            _CurrentlySnapping = false;

            if (ObjectSnapOn && _SnapPoints != null && _SnapPoints.Length > 0)
                UpdateCurrentPositionWithObjectSnapPoint();

            renderContext.SetLineSize(2, true, false);
            renderContext.EnableXOR(true);
            renderContext.SetState(depthStencilStateType.DepthTestFalse_DepthWriteFalse_StencilIgnore);

            if (!_CurrentlySnapping && _MouseDownMode != MouseDownMode.SELECT && ActionMode == actionType.None && !ObjectManipulator.Visible && !_CursorOutside)
            {
                DrawPositionMark(_CurrentPosition);
            }

            string prompt = null;
            switch (_AnnotateMode)
            {
                case AnnotateMode.LINEAR:

                case AnnotateMode.ALIGN:
                    if (_ActivePoints.Count == 1)
                    {
                        renderContext.DrawLine(WorldToScreen(_ActivePoints[0]), WorldToScreen(_CurrentPosition));
                    }
                    else if (_ActivePoints.Count == 2)
                    {
                        DrawCurveOrBlockRef(GetLinearDim(_ActivePoints[0], _ActivePoints[1], _CurrentPosition));
                    }
                    break;

                case AnnotateMode.OHORIZONTAL:

                case AnnotateMode.OVERTICAL:
                    if (_ActivePoints.Count == 1)
                    {
                        DrawCurveOrBlockRef(GetOrdinateDim(_ActivePoints[0], _CurrentPosition));
                    }
                    break;

                case AnnotateMode.RADIAL:

                case AnnotateMode.DIAMETRIC:
                    if (_ActiveEntity == null)
                    {
                        DrawSelectionMark(_MouseLocation);
                        prompt = "Select arc or circle";
                    }
                    else
                    {
                        DrawInteractiveDiametricDim();
                    }
                    break;

                case AnnotateMode.ANGLE:
                    if (_ActiveEntity == null && !drawingQuadrantPoint)
                    {
                        DrawSelectionMark(_MouseLocation);
                        prompt = firstLine == null ? "Select arc or line" : "Select second line";
                    }
                    else
                    {
                        DrawInteractiveAngularDim();
                        if (drawingQuadrantPoint && quadrantPoint == null)
                            prompt = "Select the angle to dimension";
                    }
                    break;

                case AnnotateMode.LEADER:
                    DrawInteractiveLeader();
                    break;
            }

            renderContext.EnableXOR(false);

            if (ActionMode == actionType.None && !_CursorOutside)
            {
                string text = prompt ?? $"{activeOperationLabel}X = {_CurrentPosition.X:f2}, Y = {_CurrentPosition.Y:f2}";
                DrawText(_MouseLocation.X + 5, Size.Height - _MouseLocation.Y + 5, text, new Font("Tahoma", 8.25f), TextColor, ContentAlignment.BottomLeft);
            }

            base.DrawOverlay(drawParams);
        }

        /// <summary>
        /// While drawing, editing or annotating the control draws its own cross at the cursor,
        /// so the system cursor is hidden over it.
        /// </summary>
        private void HideCursor(bool hide)
        {
            if (hide)
            {
                if (_HiddenCursor == null)
                {
                    using (var blank = new Bitmap(32, 32))
                    {
                        _HiddenCursor = new System.Windows.Forms.Cursor(blank.GetHicon());
                    }
                }
                Cursor = _HiddenCursor;
            }
            else
            {
                Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        private static System.Windows.Forms.Cursor _HiddenCursor;

        #endregion
    }
}

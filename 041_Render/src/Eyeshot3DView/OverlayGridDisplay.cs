/*
 * Draws a 2D overlay on an Eyeshot viewport with immediate-mode OpenGL calls: a square grid of
 * lines or dots, horizontal and vertical rulers, red cursor markers in the ruler strips, and the
 * grid plane's X and Y axes clipped to the viewport frame. DrawGridAndRuler drives the main path:
 * CalculateWorldAndScreenStep picks a rounded world spacing and its size in pixels,
 * get_screen_world_locations turns that into screen/world tick pairs stored in _x_locations and
 * _y_locations, and the two Ruler objects draw from the same step. draw_grid then reads those
 * stored lists, so it must run after they are filled. All drawing uses bottom-up pixel
 * coordinates, obtained by subtracting layout Y values from the layout height.
 * SetMaxMinGridPointsByCurrentView separately widens each viewport's Grid extent so it covers the
 * visible area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Graphics;
using OpenGL;

namespace Eyeshot3DView
{
    /// <summary>
    /// Keeps the owning layout for its height, viewport list and invalidation; the stored tick
    /// lists hold only the result of the latest DrawGridAndRuler call.
    /// </summary>
    public class OverlayGridDisplay
    {
        /// <summary>
        /// LINE draws full grid lines across the view; POINT draws one dot at each crossing of an x
        /// and a y tick.
        /// </summary>
        public enum GridStyleEnum { LINE, POINT }

        public enum ViewportBoundary { TOP, BOTTOM, LEFT, RIGHT, NONE }

        public enum ViewportCorner { UpperLeft, UpperRight, LowerLeft, LowerRight }

        private LORRAVIAViewportLayout _vl;
        /// <summary>
        /// Used both as the line width for cursor markers and as the point size for the dotted
        /// grid.
        /// </summary>
        private const float HIGHLIGHT_WIDTH = 1.5f;

        /// <summary>
        /// When false, DrawAxes and DrawGridAndRuler return without drawing anything.
        /// </summary>
        private bool _visible = false;
        /// <summary>
        /// When true, the grid is centred on the grid plane's origin and the step is measured in
        /// that plane; when false, the world origin and world axes are used.
        /// </summary>
        private bool _gridTrackToAxis = false;
        /// <summary>
        /// list of item1 = location in screen coordination, item2 = actually world coordination
        /// </summary>
        private List<Tuple<double, double>> _x_locations;
        /// <summary>
        /// Same pairing as _x_locations, for the vertical direction; both lists are replaced by
        /// DrawGridAndRuler and read by draw_grid.
        /// </summary>
        private List<Tuple<double, double>> _y_locations;
        /// <summary>
        /// Both rulers receive the same centre and steps as the grid, so ruler ticks line up with
        /// grid lines.
        /// </summary>
        private Ruler _horizontal_ruler;
        private Ruler _vertical_ruler;
        /// <summary>
        /// world number format (shown from ruler)
        /// </summary>
        private String _numberFormat = "{0:0.##}";
        /// <summary>
        /// Target number of steps across the viewport height before rounding; e.g. 20 over a view
        /// 500 units tall gives a raw step of 25.
        /// </summary>
        private double _min_ticks = 20.0;
        /// <summary>
        /// World step granularity: the chosen step is a multiple of this and never falls below it.
        /// </summary>
        private double _min_step = 2.0;
        private GridStyleEnum _grid_style = GridStyleEnum.POINT;

        public OverlayGridDisplay(LORRAVIAViewportLayout vl)
        {
            // The layout supplies the height used to flip Y into bottom-up pixels, the viewport
            // list and the client-point conversion.
            _vl = vl;

            _horizontal_ruler = new HorizontalRuler();
            _vertical_ruler = new VerticalRuler();
        }

        #region properties

        public bool Visible
        {
            get { return this._visible; }
            set
            {
                // Invalidating only on a real change avoids a repaint when the same value is set
                // again.
                if (_visible != value)
                {
                    _visible = value;
                    _vl.Invalidate();
                }

            }
        }

        /// <summary>
        /// true to let grid and ruler (rendering based on axis instead of x,y)
        /// </summary>
        public bool GridTrackToAxis
        {
            get { return _gridTrackToAxis; }
            // Unlike Visible, this setter does not invalidate the layout, so the new mode shows at
            // the next repaint.
            set
            {
                _gridTrackToAxis = value;
            }
        }

        public String NumerFormat
        {
            get { return _numberFormat; }
        }

        /// <summary>
        /// Non-positive values are ignored; DrawGridAndRuler may also raise this value so the ruler
        /// strip fits its font.
        /// </summary>
        public int RulerSize
        {
            get
            {
                return RulerSettings.Size;
            }
            set
            {
                if (value > 0)
                {
                    RulerSettings.Size = value;
                }
            }
        }

        public int RulerMajorTickSize
        {
            get
            {
                return RulerSettings.MajorTickSize;
            }
            set
            {
                if (value > 0)
                {
                    RulerSettings.MajorTickSize = value;
                }
            }
        }

        public int RulerMinorTickSize
        {
            get
            {
                return RulerSettings.MinorTickSize;
            }
            set
            {
                if (value > 0)
                {
                    RulerSettings.MinorTickSize = value;
                }
            }
        }

        public int RulerTickSize
        {
            get
            {
                return RulerSettings.TickSize;
            }
            set
            {
                if (value > 0)
                {
                    RulerSettings.TickSize = value;
                }
            }
        }

        /// <summary>
        /// the numbers of space between major ticks and minor (nothing between 2 major ticks). 
        /// e.g.  setting 2 gives  |_._|_._|_._|"XXXX"|_._|_._|_._|_._|"XXXX"|_._|_._|_._|
        /// </summary>
        public int TicksBetweenMajors
        {
            get
            {
                return RulerSettings.TicksBetweenMajors;
            }
            set
            {
                if (value > 0)
                {
                    RulerSettings.TicksBetweenMajors = value;
                }
            }
        }

        /// <summary>
        /// the numbers of space between minor ticks and major (nothing between 2 minor tick). 
        /// e.g. setting 3 gives |_._.|_._.|_._.|_._.| but without any text
        /// </summary>
        public int TicksBetweenMinors
        {
            get
            {
                return RulerSettings.TicksBetweenMinors;
            }
            set
            {
                if (value > 0)
                {
                    RulerSettings.TicksBetweenMinors = value;
                }
            }
        }

        /// <summary>
        /// Rejecting zero keeps the division in CalculateWorldAndScreenStep finite.
        /// </summary>
        public double MinTicks
        {
            get
            {
                return _min_ticks;
            }
            set
            {
                if (value > 0)
                {
                    _min_ticks = value;
                }
            }
        }

        /// <summary>
        /// Rejecting zero keeps the rounding division finite and the chosen step above zero.
        /// </summary>
        public double MinStep
        {
            get
            {
                return _min_step;
            }
            set
            {
                if (value > 0)
                {
                    _min_step = value;
                }
            }
        }

        public GridStyleEnum GridStyle
        {
            get
            {
                return _grid_style;
            }
            set
            {
                _grid_style = value;
            }
        }

        #endregion

        #region public function

        /// <summary>
        /// Draw the grid plane's X (red) and Y (green) axes across the current view
        /// </summary>
        /// <param name="viewport"></param>
        public void DrawAxes(Viewport viewport)
        {
            if (_visible && viewport != null)
            {
                // Viewports too small to hold the ruler strip get no axes.
                if (viewport.Size.Width > RulerSize && viewport.Size.Height > RulerSize)
                {
                    if (viewport.Grid.Plane != null)
                    {
                        // The axis vectors are used as points at their own coordinates, so each
                        // screen line runs from the projected origin toward the projected axis
                        // point.
                        Point3D orig = viewport.Grid.Plane.Origin;
                        Point3D axisX = viewport.Grid.Plane.AxisX.AsPoint;
                        Point3D axisY = viewport.Grid.Plane.AxisY.AsPoint;

                        Point3D originScr = viewport.WorldToScreen(orig);
                        // Depth is dropped so the axis lines and the frame lie in one z=0 plane
                        // for the 2D intersection.
                        originScr.Z = 0;

                        Point3D axisXScr = viewport.WorldToScreen(axisX);
                        axisXScr.Z = 0;

                        Point3D axisYScr = viewport.WorldToScreen(axisY);
                        axisYScr.Z = 0;

                        Point3D lowerLeft = ViewportCornersToPoint3D(viewport, ViewportCorner.LowerLeft);
                        Point3D lowerRight = ViewportCornersToPoint3D(viewport, ViewportCorner.LowerRight);
                        Point3D upperRight = ViewportCornersToPoint3D(viewport, ViewportCorner.UpperRight);
                        Point3D upperLeft = ViewportCornersToPoint3D(viewport, ViewportCorner.UpperLeft);

                        // Frame edges in order bottom, right, top, left;
                        // find_pts_on_viewport_boundary needs exactly these four.
                        Segment3D[] frame = { new Segment3D(lowerLeft, lowerRight), new Segment3D(lowerRight, upperRight), new Segment3D(upperRight, upperLeft), new Segment3D(upperLeft, lowerLeft) };

                        List<Point3D> findPoints;

                        // The two frame crossings become the line ends, so the axis spans the
                        // whole view; X is drawn half-intensity red and Y half-intensity green,
                        // both at alpha 0.8.
                        if (find_pts_on_viewport_boundary(new Segment3D(originScr, axisXScr), frame, out findPoints))
                            drawLine(findPoints.First().X, findPoints.First().Y,
                                    findPoints.Last().X, findPoints.Last().Y,
                                    0.5, 0, 0, 0.8);


                        if (find_pts_on_viewport_boundary(new Segment3D(originScr, axisYScr), frame, out findPoints))
                            drawLine(findPoints.First().X, findPoints.First().Y,
                                    findPoints.Last().X, findPoints.Last().Y,
                                    0, 0.5, 0, 0.8);

                    }

                }
            }
        }


        /// <summary>
        /// Find the view boundary between the line test 
        /// </summary>
        /// <param name="test">test line</param>
        /// <param name="frame"></param>
        /// <param name="found"></param>
        /// <returns></returns>
        bool find_pts_on_viewport_boundary(Segment3D test, IList<Segment3D> frame, out List<Point3D> found)
        {
            // found stays null on invalid input; otherwise it holds every crossing, even when
            // false is returned.
            found = null;
            if (test == null || frame == null || frame.Count != 4)
            {
                return false;
            }

            found = new List<Point3D>();
            for (int i = 0; i < frame.Count; i++)
            {
                var edge = frame[i];
                if (edge != null)
                {

                    Point3D t1, t2;
                    if (Segment3D.Intersection(test, edge, true, out t1, out t2))
                    {
                        // s is the position of the edge-side point t2 along the edge, 0 at its
                        // start and 1 at its end; e.g. a hit at the edge midpoint gives 0.5.
                        double s = edge.Project(t2);

                        // s belong to [0,1] then means the point lies on the edge
                        if (!((s < 0) || (s > 1)))
                        {
                            found.Add(t2);
                        }
                    }
                }
            }

            // A line through a corner is reported by both adjacent edges, which can push the count
            // past two, and then nothing is drawn.
            return found.Count == 2;
        }

        /// <summary>
        /// Draw the grid and ruler (almost only when zoom-out and in to the model)
        /// </summary>
        /// <param name="viewport"></param>
        /// <param name="pt"></param>
        /// <param name="global_offset">scene offset (for rendering correct texts which includes offset for values shown on the ruler)</param>
        public void DrawGridAndRuler(Viewport viewport, Point pt, Vector3D global_offset)
        {
            // Only orthographic views get a grid and rulers, since one pixel step per world step
            // holds only there.
            if (_visible && viewport != null && viewport.Camera.ProjectionMode == projectionType.Orthographic)
            {
                if (viewport.Size.Width > RulerSize && viewport.Size.Height > RulerSize)
                {
                    try
                    {
                        double worldWidthPerTick;
                        double screenWidthPerTick;
                        if (!CalculateWorldAndScreenStep(viewport, viewport.Grid.Plane, out worldWidthPerTick, out screenWidthPerTick))
                        {
                            return;
                        }

                        var font = Render.BaseViewportLayout.getFontForWindowsResolutionScaling(System.Windows.Application.Current.MainWindow, new
                            System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 24, System.Drawing.FontStyle.Regular));
                        // e.g. a scaled font 30 px high with RulerSize 25 gives 32, which is
                        // written back, so this path only ever grows RulerSize.
                        int rulerSize = Math.Max(font.Height + 2, RulerSize);
                        RulerSize = rulerSize;  // set back for rest of calculation


                        var xLeft = viewport.Location.X;
                        var xRight = viewport.Location.X + viewport.Size.Width;
                        // In these bottom-up pixels yLower is the viewport's top edge and yUpper
                        // its bottom edge.
                        var yLower = _vl.Height - viewport.Location.Y;
                        var yUpper = _vl.Height - (viewport.Location.Y + viewport.Size.Height);
                        // The grid centre is the projected plane origin when tracking the plane,
                        // else the projected world origin.
                        var gridCenterInSreenCoord = _gridTrackToAxis ? viewport.WorldToScreen(viewport.Grid.Plane.Origin) : viewport.WorldToScreen(Point3D.Origin);


                        // If the centre cannot be projected, the lists from the previous call stay
                        // in place for draw_grid.
                        if (gridCenterInSreenCoord != null)
                        {
                            // The ruler strips are excluded: x starts RulerSize past the left edge
                            // and y RulerSize above the bottom edge; both axes share one screen
                            // step, so grid cells are square.
                            _x_locations = get_screen_world_locations(gridCenterInSreenCoord.X, screenWidthPerTick, xLeft + RulerSize, xRight, worldWidthPerTick);
                            _y_locations = get_screen_world_locations(gridCenterInSreenCoord.Y, screenWidthPerTick, yUpper + RulerSize, yLower, worldWidthPerTick);
                        }

                        // Draw parameters must be set on both rulers before either draws, because
                        // each Draw reads the other ruler's first location.
                        _horizontal_ruler.SetDrawParametersByViewport(viewport, gridCenterInSreenCoord, _vl.Height, worldWidthPerTick, screenWidthPerTick);
                        _vertical_ruler.SetDrawParametersByViewport(viewport, gridCenterInSreenCoord, _vl.Height, worldWidthPerTick, screenWidthPerTick);
                        // With depth testing off, the overlay draws over the model regardless of
                        // depth; it is not switched back on in this method.
                        gl.Disable(gl.DEPTH_TEST);//Disable the depth test

                        _horizontal_ruler.Draw(viewport, _vl, _vertical_ruler.GetFirstLocation());
                        _vertical_ruler.Draw(viewport, _vl, _horizontal_ruler.GetFirstLocation());

                        _horizontal_ruler.DrawTexts(_vl, viewport.InitialView, global_offset, font);
                        _vertical_ruler.DrawTexts(_vl, viewport.InitialView, global_offset, font);
                        


                        // The grid is drawn after the rulers, from the lists filled above.
                        draw_grid(xLeft + RulerSize, xRight, yUpper + RulerSize, yLower);

                        // Full viewport bounds are passed with the bottom edge first, so the
                        // markers land inside the ruler strips.
                        draw_highlight(xLeft, xRight, yUpper, yLower, RulerSize, pt);

                    }
                    catch (Exception e)
                    {
                        // Any exception ends the overlay for this frame; the message is read but
                        // not reported.
                        var err = e.Message;
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether the view is suitable for a grid and sets worldStep, a rounded spacing in
        /// world units, and screenStep, the same spacing in pixels; both stay 0 when false is
        /// returned or the viewport is not in this layout.
        /// </summary>
        public bool CalculateWorldAndScreenStep(Viewport viewport, Plane plane, out double worldStep, out double screenStep)
        {
            worldStep = screenStep = 0;

            if (plane == null)
            {
                return false;
            }
            // Each flag is true when the view direction has a component above 0.001 along one
            // axis; by the code, plXZ tests Z, plXY tests Y and plYZ tests X.
            bool plXZ = ((Math.Abs(Vector3D.Dot(viewport.Camera.ViewNormal, _gridTrackToAxis ? plane.AxisZ : Vector3D.AxisZ)) > 0.001));
            bool plXY = ((Math.Abs(Vector3D.Dot(viewport.Camera.ViewNormal, _gridTrackToAxis ? plane.AxisY : Vector3D.AxisY)) > 0.001));
            bool plYZ = ((Math.Abs(Vector3D.Dot(viewport.Camera.ViewNormal, _gridTrackToAxis ? plane.AxisX : Vector3D.AxisX)) > 0.001));

            bool draw_grid_and_ruler = (plXY || plXZ || plYZ);
            if (_vl != null && viewport != null && _vl.Viewports.Contains(viewport))
            {
                if (draw_grid_and_ruler)
                {
                    Point3D pMax, pMin;

                    double xLeft = viewport.Location.X;
                    double yLower = _vl.Height - (viewport.Location.Y + viewport.Size.Height);
                    double xRight = viewport.Location.X + viewport.Size.Width;
                    double yUpper = yLower + viewport.Size.Height;

                    // A Z component selects the XY plane, else a Y component selects the XZ plane,
                    // else the YZ plane is used.
                    Vector3D axisX = plXZ ? Vector3D.AxisX : (plXY ? Vector3D.AxisX : Vector3D.AxisY);
                    Vector3D axisY = plXZ ? Vector3D.AxisY : (plXY ? Vector3D.AxisZ : Vector3D.AxisZ);

                    Plane gridPlane = _gridTrackToAxis ? plane : new Plane(Point3D.Origin, axisX, axisY);

                    // get Min and Max points from screen corners
                    viewport.ScreenToPlane(new System.Drawing.Point((int)xRight, (int)yUpper), gridPlane, out pMax);
                    // Opposite viewport corners, in bottom-up pixels, are mapped onto the grid
                    // plane to measure the visible world extent.
                    viewport.ScreenToPlane(new System.Drawing.Point((int)xLeft, (int)yLower), gridPlane, out pMin);

                    // A corner ray that misses the plane, such as in an edge-on view, gives no
                    // step.
                    if (pMax == null || pMin == null) return false;

                    // Only the absolute difference of these projected points is used, so their
                    // order does not matter.
                    var screenMin = gridPlane.Project(pMax);
                    var screenMax = gridPlane.Project(pMin);

                    // Pixels per world unit along the height; e.g. 800 px over 500 units gives
                    // 1.6.
                    double yRatio = (double)viewport.Size.Height / Math.Abs(screenMin.Y - screenMax.Y);

                    double totalHeight = Math.Abs(screenMin.Y - screenMax.Y);


                    // Trace: 500 / 20 = 25; 25 / 2 = 12.5, which Math.Round rounds to even as 12,
                    // times 2 gives 24; the floor keeps 24, and screenStep is 24 × 1.6 = 38.4 px.
                    double worldWidthPerTick = totalHeight / this.MinTicks;
                    worldStep = Math.Round(worldWidthPerTick / this.MinStep) * this.MinStep;
                    // A very small view rounds to 0, and this floor lifts the step back to
                    // MinStep.
                    worldStep = Math.Max(worldStep, this.MinStep);
                    screenStep = worldStep * yRatio;

                }
            }

            return draw_grid_and_ruler;
        }

        #endregion

        #region private function

        private void draw_highlight(double xLeft, double xRight, double yLower, double yUpper, int offset, System.Drawing.Point pt)
        {
            // pt is in screen coordinates; it is converted to layout client pixels and then Y is
            // flipped to bottom-up.
            System.Drawing.Point localPoint = _vl.PointToClient(pt);

            double xPosition = localPoint.X;
            double yPositin = _vl.Height - localPoint.Y;

            gl.Color4d(255, 0, 0, 0);
            gl.LineWidth(HIGHLIGHT_WIDTH);

            // Comparisons are strict on truncated values, so a cursor exactly on an edge gets no
            // marker; the horizontal marker sits in the left strip and the vertical one in the
            // bottom strip, each offset pixels long.
            if ((int)yPositin > yLower && (int)yPositin < yUpper)
            {
                drawLine(xLeft, yPositin, xLeft + offset, yPositin, 1, 0, 0, 0.5);
            }

            if ((int)xPosition > xLeft && (int)xPosition < xRight)
            {
                drawLine(xPosition, yLower, xPosition, yLower + offset, 1, 0, 0, 0.5);
            }
        }

        private void draw_grid(double xLeft, double xRight, double yLower, double yUpper)
        {
            gl.PushMatrix();

            gl.PointSize(HIGHLIGHT_WIDTH);

            // Theme colour bytes are scaled to the 0..1 range expected by Color4d.
            var colorR = LORRAVIA.UserInterface.ThemeControl.GetViewportColor("NodeTextColor").R / 255.0;
            var colorG = LORRAVIA.UserInterface.ThemeControl.GetViewportColor("NodeTextColor").G / 255.0;
            var colorB = LORRAVIA.UserInterface.ThemeControl.GetViewportColor("NodeTextColor").B / 255.0;

            switch (GridStyle)
            {
                case GridStyleEnum.LINE:
                    {
                        foreach (var xLocation in _x_locations)
                        {
                            // Entries outside the bounds are skipped, including the origin entry
                            // that get_screen_world_locations always adds.
                            if (xLocation.Item1 >= xLeft && xLocation.Item1 <= xRight)
                            {
                                drawLine(xLocation.Item1, yLower, xLocation.Item1, yUpper, colorR, colorG, colorB, 0.5);
                            }
                        }
                        foreach (var yLocation in _y_locations)
                        {
                            if (yLocation.Item1 >= yLower && yLocation.Item1 <= yUpper)
                            {
                                drawLine(xLeft, yLocation.Item1, xRight, yLocation.Item1, colorR, colorG, colorB, 0.5);
                            }
                        }
                    }
                    break;
                case GridStyleEnum.POINT:
                    {
                        foreach (var xLocation in _x_locations)
                        {
                            if (xLocation.Item1 >= xLeft && xLocation.Item1 <= xRight)
                                foreach (var yLocation in _y_locations)
                                {
                                    if (yLocation.Item1 >= yLower && yLocation.Item1 <= yUpper)
                                    {
                                        drawPoint(xLocation.Item1, yLocation.Item1, colorR, colorG, colorB, 0.5);

                                    }
                                }
                        }
                    }
                    break;
                default:
                    break;
            }
            // PopMatrix balances the PushMatrix at the start of draw_grid.
            gl.PopMatrix();
        }

        /// <summary>
        /// Each call opens its own Begin/End block and sets its own colour, so no colour carries
        /// over between lines.
        /// </summary>
        private void drawLine(double x1, double y1, double x2, double y2, double colorR, double colorG, double colorB, double alpha = 0.5)
        {
            gl.Begin(gl.LINES);
            gl.Color4d(colorR, colorG, colorB, alpha);
            gl.Vertex2d(x1, y1);
            gl.Vertex2d(x2, y2);
            gl.End();
        }

        private void drawPoint(double x, double y, double colorR, double colorG, double colorB, double alpha = 0.5)
        {
            gl.Begin(gl.POINTS);
            gl.Color4d(colorR, colorG, colorB, alpha);
            gl.Vertex2d(x, y);
            gl.End();
        }

        /// <summary>
        /// Walks from start in steps of screen_step and returns each position strictly inside
        /// (screen_min, screen_max) with its world offset from start; if start lies outside, it
        /// first jumps whole steps past the nearest edge.
        /// </summary>
        private List<Tuple<double, double>> locations(double start, double screen_step, double screen_min, double screen_max, double world_step)
        {
            List<Tuple<double, double>> ret = null;

            // A zero step or an empty range returns null, which callers skip.
            if (Math.Abs(screen_step) > 0 && screen_min < screen_max)
            {
                ret = new List<Tuple<double, double>>();

                double near_edge = 0.0;
                if (start > screen_max)
                {
                    near_edge = screen_max;
                }
                else if (start < screen_min)
                {
                    near_edge = screen_min;
                }

                // e.g. start 1000, screen_max 800, step -40: count = floor(200 / 40) + 1 = 6, so
                // the walk begins at 760; when start lies inside, near_edge stays 0 and count is
                // 1.
                double count = near_edge > 0.0 ? Math.Floor(Math.Abs((start - near_edge) / screen_step)) + 1 : 1;

                double loc = start + count * screen_step;
                // World values advance with the screen steps, so each pair stays matched; with the
                // negated world step the values come out negative.
                double world_static_offset = 0.0 + count * world_step;

                // Positions exactly on an edge are excluded, and a walk heading away from the
                // range adds nothing.
                while (loc > screen_min && loc < screen_max)
                {
                    ret.Add(new Tuple<double, double>(loc, world_static_offset));
                    loc += screen_step;
                    world_static_offset += world_step;
                }
            }

            return ret;
        }

        /// <summary>
        /// Calculate the pixels' tuple (item1) and the world's value (item2) of current view for ruler rendering
        /// </summary>
        /// <param name="start">the screen coordination of the world origin (0,0)</param>
        /// <param name="screen_step"></param>
        /// <param name="screen_min"></param>
        /// <param name="screen_max"></param>
        /// <param name="world_step"></param>
        /// <returns></returns>
        private List<Tuple<double, double>> get_screen_world_locations(double start, double screen_step, double screen_min, double screen_max, double world_step)
        {
            List<Tuple<double, double>> ret = null;
            if (Math.Abs(screen_step) > 0 && screen_min != screen_max)  //only render when scaling is not 0
            {
                ret = new List<Tuple<double, double>>();
                // The origin entry is always first, even when off-screen; draw_grid filters by
                // range.
                ret.Add(new Tuple<double, double>(start, 0));    // the center (screen coord is as same as world coord whose value are 0,0)

                // Negated steps walk toward lower pixels with negative world values; the list ends
                // up as the origin, then the negative side, then the positive side, each moving
                // outward.
                var reverse = locations(start, -screen_step, screen_min, screen_max, -world_step);
                if (reverse != null) ret.AddRange(reverse);   //make sure the value is negative
                var normal = locations(start, screen_step, screen_min, screen_max, world_step);
                if (normal != null) ret.AddRange(normal);  //make sure the value is positive
            }
            return ret;
        }
        #endregion

        #region viewport function

        /// <summary>
        /// return the Point3D which is the corners of the current view (from screen coordinate)
        /// </summary>
        /// <param name="viewport"></param>
        /// <returns></returns>
        public Point3D ViewportCornersToPoint3D(Viewport viewport, ViewportCorner corner)
        {
            Point3D result = null;
            System.Drawing.Point tmp = ViewportCornersToScreen(viewport, corner);
            // Z is left at 0, so the points serve as flat 2D screen positions.
            result = new Point3D(tmp.X, tmp.Y);
            return result;
        }

        /// <summary>
        /// return the System.Drawing.Point which is the corners of the current view (from screen coordinate)
        /// </summary>
        /// <param name="viewport"></param>
        /// <returns></returns>
        public System.Drawing.Point ViewportCornersToScreen(Viewport viewport, ViewportCorner corner)
        {
            // A null layout or viewport yields the default point (0, 0).
            System.Drawing.Point result = new System.Drawing.Point();

            if (_vl != null && viewport != null)
            {
                double xLocation = 0;
                double yLocation = 0;

                switch (corner)
                {
                    case ViewportCorner.UpperLeft:
                        // The code flips Location.Y against the layout height, so upper corners
                        // get the larger bottom-up y.
                        xLocation = viewport.Location.X;
                        yLocation = _vl.Height - viewport.Location.Y;

                        break;
                    case ViewportCorner.UpperRight:
                        xLocation = viewport.Location.X + viewport.Size.Width;
                        yLocation = _vl.Height - viewport.Location.Y;

                        break;
                    case ViewportCorner.LowerLeft:
                        xLocation = viewport.Location.X;
                        yLocation = _vl.Height - (viewport.Location.Y + viewport.Size.Height);

                        break;
                    case ViewportCorner.LowerRight:
                        xLocation = viewport.Location.X + viewport.Size.Width;
                        yLocation = _vl.Height - (viewport.Location.Y + viewport.Size.Height);

                        break;
                }

                result = new System.Drawing.Point((int)xLocation, (int)yLocation);
            }

            return result;
        }

        #endregion

        /// <summary>
        /// For each viewport with a visible grid that is not edge-on, sets Grid.Min and Grid.Max to
        /// the bounds of the four corners projected onto the grid plane, never smaller than the
        /// ±1000 square.
        /// </summary>
        public void SetMaxMinGridPointsByCurrentView()
        {
            if (null != _vl)
            {
                for (int i = 0; i < _vl.Viewports.Count; ++i)
                {
                    Viewport vp = _vl.Viewports[i];

                    // Starting from ±1000 keeps the grid extent at least this square; e.g. corners
                    // spanning x -3000..500 and y -200..800 give Min(-3000, -1000) and Max(1000,
                    // 1000).
                    double min_x = -1000;
                    double max_x = 1000;
                    double min_y = -1000;
                    double max_y = 1000;

                    // Edge-on views (dot product at most 1e-4) and zero-area viewports leave the
                    // grid extent unchanged.
                    bool draw_grid_and_ruler = (Math.Abs(Vector3D.Dot(vp.Camera.ViewNormal, vp.Grid.Plane.AxisZ)) > 1e-4) && (vp.Size.Width * vp.Size.Height > 1e-4);

                    if (vp.Grid.Visible)
                    {
                        if (draw_grid_and_ruler)
                        {
                            foreach (ViewportCorner c in Enum.GetValues(typeof(ViewportCorner)))
                            {
                                var sc = ViewportCornersToScreen(vp, c);
                                Point3D worldCoord = null;
                                // Corners whose ray misses the plane leave worldCoord null and are
                                // skipped below.
                                vp.ScreenToPlane(sc, vp.Grid.Plane, out worldCoord);

                                Point2D pl = null;
                                if (null != worldCoord)
                                {
                                    pl = vp.Grid.Plane.Project(worldCoord);
                                }


                                if (pl != null)
                                {
                                    min_x = pl.X < min_x ? pl.X : min_x;
                                    max_x = pl.X > max_x ? pl.X : max_x;
                                    min_y = pl.Y < min_y ? pl.Y : min_y;
                                    max_y = pl.Y > max_y ? pl.Y : max_y;
                                }

                            }
                            vp.Grid.Max = new Point2D(max_x, max_y);
                            vp.Grid.Min = new Point2D(min_x, min_y);

                        }
                    }
                }
            }
        }
    }
}

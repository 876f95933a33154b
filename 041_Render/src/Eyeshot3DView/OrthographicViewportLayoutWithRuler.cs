/*
 * Draws measurement rulers along two edges of an orthographic Eyeshot viewport, as an OpenGL
 * overlay painted on top of the scene. DrawOverlay projects two window corners, each inset by
 * RulerSize, onto the chosen world plane and picks a power-of-ten tick spacing from the visible
 * span. It hands the world step and the pixel step to drawVerticalRuler and drawHorizontalRuler,
 * which walk outward from the screen position of the world origin. Each ruler returns the screen
 * edges of its strip, and DrawOverlay reuses them for the corner box and drawCursorHighlighter.
 * Mouse moves repaint the back buffer so the red cursor lines track the pointer.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Graphics;
using OpenGL;
using LORRAVIA.UserInterface;
using System;
using System.Drawing;

namespace Eyeshot3DView
{
    public class OrthographicViewportLayoutWithRuler : Render.BaseViewportLayout
    {
        /// <summary>
        /// Selects which world coordinates feed the rulers: XY maps world X and Y, ZX maps X and Z,
        /// and YZ maps Y and Z, to the horizontal and vertical ruler respectively.
        /// </summary>
        public enum rulerPlaneType
        {
            ZX,
            YZ,
            XY
        }
        /// <summary>
        /// Smallest pixel spacing allowed between unit ticks; when the step is 1 world unit and
        /// ticks would fall less than 3 pixels apart, DrawOverlay widens the step to 2.
        /// </summary>
        private const int MIN_SCREEN_WORLD_DISTANCE_FACTOR = 3;

        /// <summary>
        /// When true, DrawOverlay draws only the base overlay and skips the rulers, corner box,
        /// error text and cursor lines.
        /// </summary>
        public bool suppressed = false;

        public rulerPlaneType RulerPlaneMode { get; set; }

        public string ErrorMessage { get; set; }

        public bool VerticalRulerAtRight { get; set; }

        public bool HorizontalRulerAtBottom { get; set; }

        public bool HideCursorHighlighter { get; set; }

        /// <summary>
        /// Labels show at most two decimals and no trailing zeros, e.g. 12.345 prints as 12.35 and
        /// 10 prints as 10.
        /// </summary>
        private string numberFormat = @"{0:0.##}";

        /// <summary>
        /// Width in pixels of each ruler strip; it also insets the corners projected in
        /// DrawOverlay, and Height - RulerSize is the pixel span used for scaling.
        /// </summary>
        public int RulerSize = 20;

        /// <summary>
        /// Tick lengths in pixels, measured from the ruler's inner edge: major ticks get a label,
        /// minor ticks are medium, and all other ticks use RulerTickSize.
        /// </summary>
        public int RulerMajorTickSize = 20;

        public int RulerMinorTickSize = 10;

        public int RulerTickSize = 5;

        /// <summary>
        /// The major test runs first: with 10 and 5, step 10 is major, step 15 is minor, step 13 is
        /// plain and step 20 is major again.
        /// </summary>
        public int TicksBetweenMajors = 10;

        public int TicksBetweenMinors = 5;

        public OrthographicViewportLayoutWithRuler()
        {
            // Licenses the control, then builds the label font from a 9-point sans-serif font via
            // getFontForWindowsResolutionScaling; this reads Application.Current.MainWindow, so a
            // running WPF application is needed.
            Unlock(EyeShotActivationSerialNumber);
            Font = getFontForWindowsResolutionScaling(System.Windows.Application.Current.MainWindow, new Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular));
        }

        public override void ZoomFit()
        {
            // After the base fit, zooms out by Pan.KeysStep, so the fitted view ends a little
            // wider than the tight fit.
            base.ZoomFit();
            ZoomOut(Pan.KeysStep);
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // While ShowFps is off, every mouse move repaints and swaps buffers, so the cursor
            // highlighter drawn in DrawOverlay follows the pointer.
            if (!ShowFps)
            {
                PaintBackBuffer();
                SwapBuffers();
            }
        }

        protected override void DrawOverlay(devDept.Eyeshot.Environment.DrawSceneParams myParams)
        {
            base.DrawOverlay(myParams);
            // The base overlay is already drawn at this point, so suppression hides only the ruler
            // parts.
            if (suppressed)
                return;
            try
            {
                Plane p;
                switch (RulerPlaneMode)
                {
                    case rulerPlaneType.XY:
                        p = Plane.XY;
                        break;
                    case rulerPlaneType.ZX:
                        p = Plane.ZX;
                        break;
                    case rulerPlaneType.YZ:
                        p = Plane.YZ;
                        break;
                    default:
                        throw new NotImplementedException();
                }

                Point3D upperRight3D, lowerLeft3D;
                // These points use window coordinates with y growing downward: (Width, RulerSize)
                // lies near the top-right and (RulerSize, Height) at the bottom-left, each inset
                // by one ruler width.
                ScreenToPlane(new System.Drawing.Point(Width, RulerSize), p, out upperRight3D);
                ScreenToPlane(new System.Drawing.Point(RulerSize, Height), p, out lowerLeft3D);

                // If either projection yields no point, none of the ruler overlay is drawn for
                // this frame.
                if (upperRight3D == null || lowerLeft3D == null)
                    return;

                Point2D lowerLeftWorldCoord, upperRightWorldCoord; // Ruler's lower-left and upper-right corners' world coordinates
                // Keeps only the two world coordinates that lie in the chosen plane: the first is
                // measured by the horizontal ruler, the second by the vertical one.
                switch (RulerPlaneMode)
                {
                    case rulerPlaneType.XY:
                        upperRightWorldCoord = new Point2D(upperRight3D.X, upperRight3D.Y);
                        lowerLeftWorldCoord = new Point2D(lowerLeft3D.X, lowerLeft3D.Y);
                        break;
                    case rulerPlaneType.ZX:
                        upperRightWorldCoord = new Point2D(upperRight3D.X, upperRight3D.Z);
                        lowerLeftWorldCoord = new Point2D(lowerLeft3D.X, lowerLeft3D.Z);
                        break;
                    case rulerPlaneType.YZ:
                        upperRightWorldCoord = new Point2D(upperRight3D.Y, upperRight3D.Z);
                        lowerLeftWorldCoord = new Point2D(lowerLeft3D.Y, lowerLeft3D.Z);
                        break;
                    default:
                        throw new NotImplementedException();
                }

                // worldToScreen is pixels per world unit along the vertical, and screenSize holds
                // the visible vertical world span; e.g. 500 pixels over a 250-unit span gives 2
                // pixels per unit.
                double worldToScreen = (Height - RulerSize) / (upperRightWorldCoord.Y - lowerLeftWorldCoord.Y);
                double screenSize = upperRightWorldCoord.Y - lowerLeftWorldCoord.Y;

                // Takes the order of magnitude of the smaller span: spans of 400 and 250 both
                // floor to 2, so screenStep is 10^(2-1) = 10 world units per tick and worldStep is
                // 10 * 2 = 20 pixels per tick.
                int log10MinSpan = (int)Math.Floor(Math.Log10(upperRightWorldCoord.X - lowerLeftWorldCoord.X));
                int log10MaxSpan = (int)Math.Floor(Math.Log10(screenSize));
                int log10MinSpanSpan = Math.Min(log10MinSpan, log10MaxSpan);

                double screenStep = Math.Pow(10, log10MinSpanSpan - 1);
                double worldStep = screenStep * worldToScreen;

                // Only one-unit steps are widened: a 50-unit span over 100 pixels gives 2 pixels
                // per tick, which is under the factor of 3, so the step becomes 2 units and 4
                // pixels.
                if (screenStep == 1 && worldStep < screenStep * MIN_SCREEN_WORLD_DISTANCE_FACTOR)
                {
                    screenStep++;
                    worldStep = screenStep * worldToScreen;
                }

                // Prepare for rendering ruler lines
                gl.Disable(gl.DEPTH_TEST);
                // Ticks are drawn at 20% opacity in the theme's ViewCubeRingText colour, with
                // depth testing off so scene geometry cannot hide them.
                gl.Color4d(ThemeControl.GetViewportColor("ViewCubeRingText").R / 255.0, ThemeControl.GetViewportColor("ViewCubeRingText").G / 255.0, ThemeControl.GetViewportColor("ViewCubeRingText").B / 255.0, 0.2);
                gl.LineWidth(1);

                // Draw the vertical ruler - left or right depending on user's prefs
                drawVerticalRuler(screenStep, worldStep, lowerLeftWorldCoord, upperRightWorldCoord, out double screenxVTopLeft, out double screenxVTopRight);

                // Draw the horizontal ruler - bottom or top depending on user's prefs
                drawHorizontalRuler(screenStep, worldStep, lowerLeftWorldCoord, upperRightWorldCoord, out double screenyHBGLeft, out double screenyHTopRight);

                // Draw the ruler's enwrapping rectangle
                // NB don't use gl.Rect as it adjusts for integers to aim for coordinates at pixel corners. This results in overlapping lines and a messy appearance.
                gl.Color4d(ThemeControl.GetViewportColor("ViewCubeRingText").R / 255.0, ThemeControl.GetViewportColor("ViewCubeRingText").G / 255.0, ThemeControl.GetViewportColor("ViewCubeRingText").B / 255.0, 0.5);
                // The box spans the vertical strip's x range and the horizontal strip's y range,
                // which is the corner square where both rulers cross; it is drawn after the ticks,
                // so it covers them there.
                gl.Rectd(screenxVTopLeft, screenyHBGLeft, screenxVTopRight, screenyHTopRight);
 
                gl.Color4d(ThemeControl.GetViewportColor("ViewportBackgroundColor").R / 255.0, ThemeControl.GetViewportColor("ViewportBackgroundColor").G / 255.0, ThemeControl.GetViewportColor("ViewportBackgroundColor").B / 255.0, 0.5);
                // A second fill in the background colour, inset by one pixel on each side, leaves
                // a 1-pixel border of the half-opaque text colour.
                gl.Rectd(screenxVTopLeft+1, screenyHBGLeft+1, screenxVTopRight-1, screenyHTopRight-1);

                // Optional overlay error message
                drawErrorMessage();

                // Draw the highlighter for the cursor position
                drawCursorHighlighter(screenxVTopLeft, screenxVTopRight, screenyHBGLeft, screenyHTopRight);
            }
            catch (Exception ex)
            {
                string message = ex.Message;
            }
            base.DrawOverlay(myParams);
        }

        /// <summary>
        /// The first argument is world units per tick and the second is pixels per tick. Returns
        /// the strip's left and right screen x, which DrawOverlay needs for the corner box and the
        /// cursor lines.
        /// </summary>
        private void drawVerticalRuler(double worldStep, double screenStep, Point2D lowerLeftWorldCoord, Point2D upperRightWorldCoord, out double xLeft, out double xRight)
        {
            xLeft = VerticalRulerAtRight ? Width - RulerSize : 0;
            xRight = VerticalRulerAtRight ? Width : RulerSize;

            // Screen position of the world origin, where label 0 goes; overlay y grows upward from
            // 0 at the bottom, which the later checks against 0 and Height assume.
            Point2D worldPoint0 = WorldToScreen(0, 0, 0);
            drawLine(xLeft, 0, xLeft, Height);
            drawLine(xRight, 0, xRight, Height);
            // Labels sit at the strip's left edge, moved right by RulerTickSize when the strip is
            // on the right.
            int xTextPos = (int)(xLeft + (VerticalRulerAtRight ? RulerTickSize : 0));
            DrawText(xTextPos, (int)worldPoint0.Y, string.Format(numberFormat, 0), Font, ThemeControl.GetViewportColor("ViewCubeRingText"), ContentAlignment.TopLeft);

            drawLine(xRight, worldPoint0.Y, xRight - RulerMajorTickSize, worldPoint0.Y);
            // Render the ruler markings at intervals approximating the required interval
            for (int dir = -1; dir <= 1; dir += 2)
            {
                double yWorld = 0;
                double yScreen = 0;
                for (int i = 1; i <= 1000; i++)
                {
                    yWorld += worldStep;
                    yScreen += screenStep;

                    double yScrLoc = dir * yWorld;
                    double worldY = worldPoint0.Y + dir * yScreen;
                    // A direction stops once its tick leaves the window, or after 1000 ticks;
                    // ticks outside the visible world range are skipped but still counted for the
                    // major and minor pattern.
                    if (worldY < 0 && dir < 0 || worldY > Height && dir > 0)
                        break;
                    if (yScrLoc < upperRightWorldCoord.Y && yScrLoc > lowerLeftWorldCoord.Y)
                    {
                        if (i % TicksBetweenMajors == 0)
                        {
                            DrawText(xTextPos, (int)worldY, string.Format(numberFormat, yScrLoc), Font, ThemeControl.GetViewportColor("ViewCubeRingText"), ContentAlignment.TopLeft);
                        }
                        // Ticks start at the strip's inner edge and extend toward the window edge:
                        // rightward for a right strip, leftward for a left one.
                        double majorStartX = VerticalRulerAtRight ? xLeft : xRight;
                        double dirX = VerticalRulerAtRight ? 1 : -1;
                        if (i % TicksBetweenMajors == 0)
                        {
                            drawLine(majorStartX, worldY, majorStartX + dirX * RulerMajorTickSize, worldY);
                        }
                        else if (i % TicksBetweenMinors == 0)
                        {
                            drawLine(majorStartX, worldY, majorStartX + dirX * RulerMinorTickSize, worldY);
                        }
                        else
                        {
                            drawLine(majorStartX, worldY, majorStartX + dirX * RulerTickSize, worldY);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors drawVerticalRuler along x with the same argument order, and returns the bottom
        /// and top screen y of the horizontal strip.
        /// </summary>
        private void drawHorizontalRuler(double worldStep, double screenStep, Point2D lowerLeftWorldCoord, Point2D upperRightWorldCoord, out double yBot, out double yTop)
        {
            yBot = HorizontalRulerAtBottom ? 0 : Height - RulerSize;
            yTop = HorizontalRulerAtBottom ? RulerSize : Height;

            Point2D worldPoint0 = WorldToScreen(0, 0, 0);
            drawLine(0, yBot, Width, yBot);
            drawLine(0, yTop, Width, yTop);
            // Labels rest on the strip's bottom edge, raised by RulerTickSize when the strip is at
            // the top, and are anchored BottomLeft at the tick's x.
            int yTextPos = (int)(yBot + (HorizontalRulerAtBottom ? 0 : RulerTickSize));
            DrawText((int)worldPoint0.X, yTextPos, string.Format(numberFormat, 0), Font, ThemeControl.GetViewportColor("ViewCubeRingText"), ContentAlignment.BottomLeft);

            // The origin gets a major-length tick hanging down from the strip's top edge.
            drawLine(worldPoint0.X, yTop, worldPoint0.X, yTop - RulerMajorTickSize);

            // Render the ruler markings at intervals approximating the required interval
            for (int dir = -1; dir <= 1; dir += 2)
            {
                double yWorld = 0;
                double yScreen = 0;
                for (int i = 1; i <= 1000; i++)
                {
                    yWorld += worldStep;
                    yScreen += screenStep;

                    double xScrLoc = dir * yWorld;
                    double worldX = worldPoint0.X + dir * yScreen;
                    if (worldX < 0 && dir < 0 || worldX > Width && dir > 0)
                        break;
                    if (xScrLoc < upperRightWorldCoord.X && xScrLoc > lowerLeftWorldCoord.X)
                    {
                        if (i % TicksBetweenMajors == 0)
                        {
                            DrawText((int)worldX, yTextPos, string.Format(numberFormat, xScrLoc), Font, ThemeControl.GetViewportColor("ViewCubeRingText"), ContentAlignment.BottomLeft);
                        }
                        // Ticks grow from the inner edge: downward from yTop for a bottom strip,
                        // upward from yBot for a top strip.
                        double majorStartY = HorizontalRulerAtBottom ? yTop : yBot;
                        double dirY = HorizontalRulerAtBottom ? -1 : 1;
                        if (i % TicksBetweenMajors == 0)
                        {
                            drawLine(worldX, majorStartY, worldX, majorStartY + dirY * RulerMajorTickSize);
                        }
                        else if (i % TicksBetweenMinors == 0)
                        {
                            drawLine(worldX, majorStartY, worldX, majorStartY + dirY * RulerMinorTickSize);
                        }
                        else
                        {
                            drawLine(worldX, majorStartY, worldX, majorStartY + dirY * RulerTickSize);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each segment is its own GL_LINES batch in the current colour and line width.
        /// </summary>
        private void drawLine(double x1, double y1, double x2, double y2)
        {
            gl.Begin(gl.LINES);
            gl.Vertex2d(x1, y1);
            gl.Vertex2d(x2, y2);
            gl.End();
        }

        private void drawErrorMessage()
        {
            // Any non-null message is drawn, even an empty one, centred in the window in black.
            if (ErrorMessage != null)
            {
                int x = Width / 2;
                int y = Height / 2;
                DrawText(x, y, ErrorMessage, Font, Color.Black, ContentAlignment.MiddleCenter);
            }
        }

        private void drawCursorHighlighter(double xLeft, double xRight, double yBot, double yTop)
        {
            if (HideCursorHighlighter)
                return;

            // Converts the global mouse position to client coordinates, then flips y to the
            // overlay's bottom-up axis.
            System.Drawing.Point pt = PointToClient(System.Windows.Forms.Control.MousePosition);
            double x = pt.X;
            double y = Height - pt.Y;
            gl.Color4d(1, 0, 0, 1);
            gl.Begin(gl.LINES);
            // Both lines share one red, fully opaque batch. The horizontal line crosses the
            // vertical strip only while the pointer is on the viewport side of the horizontal
            // strip, and the vertical line crosses the horizontal strip only while the pointer is
            // clear of the vertical strip.
            if (HorizontalRulerAtBottom && y > yTop || !HorizontalRulerAtBottom && y < yBot)
            {
                gl.Vertex2d(xLeft, y);
                gl.Vertex2d(xRight, y);

            }
            if (VerticalRulerAtRight && x < xLeft || !VerticalRulerAtRight && x > xRight)
            {
                gl.Vertex2d(x, yBot);
                gl.Vertex2d(x, yTop);
            }
            gl.End();
        }
    }
}

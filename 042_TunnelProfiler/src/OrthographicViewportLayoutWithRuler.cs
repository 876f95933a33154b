/*
 * Draws an overlay on a viewport: rulers along one vertical and one horizontal edge, a square
 * where the two ruler strips cross, an optional centred error message and red marks that follow
 * the cursor. DrawOverlay projects two screen corners onto the chosen principal plane and derives
 * one tick spacing from that visible area. It passes that spacing to the vertical and horizontal
 * ruler methods. Those methods return their strip bounds, which the corner square and cursor
 * highlighter use. Mouse moves force a repaint so the highlighter tracks the cursor.
 */
using devDept.Eyeshot;
using static devDept.Eyeshot.Environment;
using devDept.Geometry;
using OpenGL;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TunnelProfiler
{
    internal class OrthographicViewportLayoutWithRuler : ViewportLayout
    {
        #region Fields and Properties
        /// <summary>
        /// Labels show at most two decimal places, e.g. 2.5 and not 2.500.
        /// </summary>
        private string numberFormat = "{0:0.##}";
        public int RulerSize = 20;
        /// <summary>
        /// This equals RulerSize, so a major tick spans the whole strip width.
        /// </summary>
        public int RulerMajorTickSize = 20;
        public int RulerMinorTickSize = 10;
        public int RulerTickSize = 5;
        /// <summary>
        /// Every 10th tick from the origin is major and gets a label; every 5th that is not major
        /// is minor; the rest use RulerTickSize.
        /// </summary>
        public int TicksBetweenMajors = 10;
        public int TicksBetweenMinors = 5;
        /// <summary>
        /// The property defaults to ZX, the enum member with value 0.
        /// </summary>
        public rulerPlaneType RulerPlaneMode { get; set; }
        /// <summary>
        /// When null, drawErrorMessage draws nothing.
        /// </summary>
        public string ErrorMessage { get; set; }
        public bool VerticalRulerAtRight { get; set; }
        public bool HorizontalRulerAtBottom { get; set; }
        public bool HideCursorHighlighter { get; set; }
        public bool suppressed = false; // Whether Ruler should be displayed or not
        #endregion

        #region Constructor and Methods
        public OrthographicViewportLayoutWithRuler()
        {
            Unlock("YOUR-EYESHOT-LICENSE-KEY");
            Font = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular);
        }

        public override void ZoomFit()
        {
            base.ZoomFit();
            // The view zooms out one pan key step past the fit, leaving a margin around the fitted
            // geometry.
            this.ZoomOut(this.Pan.KeysStep);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Repainting here moves the cursor highlighter with each mouse move; this only runs
            // when ShowFps is false.
            if (!this.ShowFps)
            {
                PaintBackBuffer();
                SwapBuffers();
            }
        }

        protected override void DrawOverlay(DrawSceneParams myParams)
        {
            // An early return here also skips base.DrawOverlay.
            if (suppressed) { return; }

            try
            {
                Point2D upperRightWorldCoord, lowerLeftWorldCoord;
                Plane screenPlane;

                switch (RulerPlaneMode)
                {
                    case rulerPlaneType.XY: screenPlane = Plane.XY; break;
                    case rulerPlaneType.ZX: screenPlane = Plane.ZX; break;
                    case rulerPlaneType.YZ: screenPlane = Plane.YZ; break;
                    default: throw new InvalidOperationException();
                }

                // The code treats these two points as the upper-right and lower-left corners of
                // the area inside the rulers. If either cannot be projected onto the plane,
                // nothing is drawn.
                ScreenToPlane(new Point(Width, RulerSize), screenPlane, out Point3D upp);
                ScreenToPlane(new Point(RulerSize, Height), screenPlane, out Point3D bot);

                if (upp == null || bot == null) { return; }

                // For each plane, its first listed axis becomes the ruler's horizontal value and
                // its second the vertical value; ZX gives horizontal X and vertical Z.
                switch (RulerPlaneMode)
                {
                    case rulerPlaneType.XY:
                        upperRightWorldCoord = new Point2D(upp.X, upp.Y);
                        lowerLeftWorldCoord = new Point2D(bot.X, bot.Y);
                        break;
                    case rulerPlaneType.ZX:
                        upperRightWorldCoord = new Point2D(upp.X, upp.Z);
                        lowerLeftWorldCoord = new Point2D(bot.X, bot.Z);
                        break;
                    case rulerPlaneType.YZ:
                        upperRightWorldCoord = new Point2D(upp.Y, upp.Z);
                        lowerLeftWorldCoord = new Point2D(bot.Y, bot.Z);
                        break;
                    default: throw new InvalidOperationException();
                }

                // worldSpace is pixels per world unit. For example, Height 520, RulerSize 20 and a
                // view 50 units tall give 10 px per unit.
                double worldSpace = (Height - RulerSize) / (upperRightWorldCoord.Y - lowerLeftWorldCoord.Y);
                double viewHeight = upperRightWorldCoord.Y - lowerLeftWorldCoord.Y;
                int widthLog = (int)Math.Floor(Math.Log10(upperRightWorldCoord.X - lowerLeftWorldCoord.X));
                int heightLog = (int)Math.Floor(Math.Log10(viewHeight));
                int smallerLog = Math.Min(widthLog, heightLog);
                // The step is one decade below the smaller visible extent. With width 80 and
                // height 50, both logs floor to 1, so worldStep is 1 and screenStep is 10 px;
                // major labels then fall every 10 units.
                double worldStep = Math.Pow(10, smallerLog - 1);
                double screenStep = worldStep * worldSpace;

                // With depth testing off, ruler lines are drawn over the scene regardless of scene
                // depth.
                gl.Disable(gl.DEPTH_TEST);
                gl.Color4d(0, 0, 0, 0.5);
                gl.LineWidth(1);

                drawVerticalRuler(worldStep, screenStep, lowerLeftWorldCoord, upperRightWorldCoord,
                    out double xLeft, out double xRight);

                drawHorizontalRuler(worldStep, screenStep, lowerLeftWorldCoord, upperRightWorldCoord,
                    out double yBot, out double yTop);

                gl.Color4d(0, 0, 0, 0);
                // xLeft..xRight is the vertical strip and yBot..yTop the horizontal strip, so this
                // rectangle is the corner where they cross. It is drawn as a black square, then
                // filled white 1 px inside to leave an outline.
                gl.Rectd(xLeft, yBot, xRight, yTop);
                gl.Color4d(1, 1, 1, 0);
                gl.Rectd(xLeft + 1, yBot + 1, xRight - 1, yTop - 1);

                drawErrorMessage();

                drawCursorHighlighter(xLeft, xRight, yBot, yTop);
            }
            catch (Exception ex)
            {
                _ = ex.Message;
            }
            base.DrawOverlay(myParams);
        }

        private void drawVerticalRuler(double worldStep, double screenStep, Point2D lowerLeftWorldCoord, Point2D upperRightWorldCoord,
            out double xLeft, out double xRight)
        {
            xLeft = VerticalRulerAtRight ? Width - RulerSize : 0;
            xRight = VerticalRulerAtRight ? Width : RulerSize;

            // Ticks are counted outward from the screen position of the world origin, where the 0
            // label goes.
            Point2D screenCenter = WorldToScreen(0, 0, 0);

            drawLine(xLeft, 0, xLeft, Height);
            drawLine(xRight, 0, xRight, Height);

            int xMajText = (int)(xLeft + (VerticalRulerAtRight ? RulerTickSize : 0));
            DrawText(xMajText, (int)screenCenter.Y, String.Format(numberFormat, 0), Font,
                System.Drawing.Color.Gray, ContentAlignment.TopLeft);
            drawLine(xRight, screenCenter.Y, xRight - RulerMajorTickSize, screenCenter.Y);

            // The first pass walks downward (sign -1), the second upward. Each pass restarts the
            // count so tick numbers stay multiples of worldStep from zero.
            for (int sign = -1; sign <= 1; sign += 2)
            {
                double worldPos = 0;
                double screenPos = 0;
                int tickNumber = 0;

                while (true)
                {
                    worldPos += worldStep;
                    screenPos += screenStep;
                    tickNumber += 1;
                    double worldY = sign * worldPos;
                    double screenY = screenCenter.Y + sign * screenPos;

                    // Ticks outside the world range are still counted, so majors stay aligned. The
                    // pass stops only when the tick leaves the viewport.
                    if (screenY < 0 && sign < 0 || screenY > Height && sign > 0) { break; }

                    if (worldY < upperRightWorldCoord.Y)
                    {
                        if (worldY > lowerLeftWorldCoord.Y)
                        {
                            if (tickNumber % TicksBetweenMajors == 0)
                                DrawText(xMajText, (int)screenY, String.Format(numberFormat, worldY), Font,
                                    System.Drawing.Color.Gray, ContentAlignment.TopLeft);

                            // Ticks grow from the strip edge that faces the scene: from xRight
                            // leftward when the ruler is on the left, from xLeft rightward when it
                            // is on the right.
                            double xBase = VerticalRulerAtRight ? xLeft : xRight;
                            double xTickSign = VerticalRulerAtRight ? 1 : -1;
                            if (tickNumber % TicksBetweenMajors == 0)
                                drawLine(xBase, screenY, xBase + xTickSign * RulerMajorTickSize, screenY);
                            else if (tickNumber % TicksBetweenMinors == 0)
                                drawLine(xBase, screenY, xBase + xTickSign * RulerMinorTickSize, screenY);
                            else
                                drawLine(xBase, screenY, xBase + xTickSign * RulerTickSize, screenY);
                        }
                    }
                }

            }
        }

        private void drawHorizontalRuler(double worldStep, double screenStep, Point2D lowerLeftWorldCoord, Point2D upperRightWorldCoord,
            out double yBot, out double yTop)
        {
            // Overlay y grows upward, so a bottom strip spans 0..RulerSize and a top strip spans
            // Height-RulerSize..Height.
            yBot = HorizontalRulerAtBottom ? 0 : Height - RulerSize;
            yTop = HorizontalRulerAtBottom ? RulerSize : Height;

            Point2D screenCenter = WorldToScreen(0, 0, 0);

            drawLine(0, yBot, Width, yBot);
            drawLine(0, yTop, Width, yTop);

            // Labels sit on the strip's lower edge at the bottom, or RulerTickSize above it at the
            // top.
            int yMajText = (int)(yBot + (HorizontalRulerAtBottom ? 0 : RulerTickSize));
            DrawText((int)screenCenter.X, yMajText, String.Format(numberFormat, 0), Font,
                System.Drawing.Color.Gray, ContentAlignment.BottomLeft);
            drawLine(screenCenter.X, yTop, screenCenter.X, yTop - RulerMajorTickSize);

            for (int sign = -1; sign <= 1; sign += 2)
            {
                double worldPos = 0;
                double screenPos = 0;
                int tickNumber = 0;

                while (true)
                {
                    worldPos += worldStep;
                    screenPos += screenStep;
                    tickNumber += 1;
                    double worldX = sign * worldPos;
                    double screenX = screenCenter.X + sign * screenPos;

                    // Same stepping as the vertical ruler, stopping once the tick passes the left
                    // or right viewport edge.
                    if (screenX < 0 && sign < 0 || screenX > Width && sign > 0) { break; }

                    if (worldX < upperRightWorldCoord.X)
                    {
                        if (worldX > lowerLeftWorldCoord.X)
                        {
                            if (tickNumber % TicksBetweenMajors == 0)
                                DrawText((int)screenX, yMajText, String.Format(numberFormat, worldX), Font,
                                    System.Drawing.Color.Gray, ContentAlignment.BottomLeft);

                            // The inner edge is yTop for a bottom strip, with ticks going down,
                            // and yBot for a top strip, with ticks going up.
                            double yBase = HorizontalRulerAtBottom ? yTop : yBot;
                            double yTickSign = HorizontalRulerAtBottom ? -1 : 1;
                            if (tickNumber % TicksBetweenMajors == 0)
                                drawLine(screenX, yBase, screenX, yBase + yTickSign * RulerMajorTickSize);
                            else if (tickNumber % TicksBetweenMinors == 0)
                                drawLine(screenX, yBase, screenX, yBase + yTickSign * RulerMinorTickSize);
                            else
                                drawLine(screenX, yBase, screenX, yBase + yTickSign * RulerTickSize);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each call issues its own Begin/End pair for one segment, in the current GL colour.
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
            if (ErrorMessage != null)
            {
                int xMid = Width / 2;
                int yMid = Height / 2;
                DrawText(xMid, yMid, ErrorMessage, Font, System.Drawing.Color.Black, ContentAlignment.MiddleCenter);
            }
        }

        private void drawCursorHighlighter(double xLeft, double xRight, double yBot, double yTop)
        {
            if (HideCursorHighlighter) { return; }

            // The cursor comes in as client coordinates with y down, so it is flipped to match the
            // overlay's upward y.
            Point cP = PointToClient(MousePosition);
            double xC = cP.X;
            double yC = Height - cP.Y;
            gl.Color4d(1, 0, 0, 1);
            gl.Begin(gl.LINES);

            // A red mark across the vertical strip at the cursor height is drawn only while the
            // cursor is not over the horizontal strip.
            if ((HorizontalRulerAtBottom && yC > yTop) || (!HorizontalRulerAtBottom && yC < yBot))
            {
                gl.Vertex2d(xLeft, yC);
                gl.Vertex2d(xRight, yC);
            }

            // Likewise, a mark across the horizontal strip at the cursor x is drawn only while the
            // cursor is not over the vertical strip.
            if ((VerticalRulerAtRight && xC < xLeft) || (!VerticalRulerAtRight && xC > xRight))
            {
                gl.Vertex2d(xC, yBot);
                gl.Vertex2d(xC, yTop);
            }
            gl.End();
        }

        /// <summary>
        /// Both switches in DrawOverlay map each member to a Plane and a coordinate pair. Any other
        /// value throws InvalidOperationException.
        /// </summary>
        public enum rulerPlaneType
        {
            ZX = 0,
            YZ = 1,
            XY = 2
        }
        #endregion
    }
}

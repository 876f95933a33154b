using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// static class to keep text drawing methods for the overlay
    /// </summary>
    public static class DrawingOverlay
    {
        /// <summary>
        /// The font family is shared by OverlayTypeface and OverlayFontName so both report the same
        /// font.
        /// </summary>
        static string typefaceFontFamily_ = "Verdana";
        static Typeface typeFace_ = new Typeface(typefaceFontFamily_);
        public static Typeface OverlayTypeface
        {
            get
            {
                return typeFace_;
            }
        }

        public static string OverlayFontName => typefaceFontFamily_;
        const double fontSize_ = 10.0;
        const double labelOffset = 10.0; //pixel offset for the label text 
        const double min_allowable_arc_length = 10.0; //device pixels

        /// <summary>
        /// draws an arc between line segments through the given points and draws the text of the angle measurement
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <param name="point3"></param>
        /// <param name="arc_radius_lb"></param>
        /// <param name="context"></param>
        /// <param name="transform"></param>
        /// <param name="fontBrush"></param>
        /// <param name="pen"></param>
        /// <param name="checkSeg2MinLength"></param>
        /// <returns></returns>
        public static double DrawArcAndText(LORRAVIA2DPoint point1, LORRAVIA2DPoint point2, LORRAVIA2DPoint point3, double arc_radius_lb, DrawingContext context, DBTransform transform, Brush fontBrush, Pen pen, bool checkSeg2MinLength = false)
        {
            //angle of corner in deg
            double angleDeg = Math.Acos(BCGeometry.GetCOSAngle(point1, point2, point3)).ToDegrees();

            //world radius of the arc
            if (Math.Abs(angleDeg) < 1.0) //cannot draw if parallel
                return 0.0;

            // Angles under one degree were rejected above, so dividing by angleRad below stays
            // bounded.
            double angleRad = angleDeg.ToRadians();
            SweepDirection dirSweep = BCGeometry.IsClockwise(point1, point2, point3) ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;


            //start and end points for the screen drawing of the arc
            LORRAVIA2DVector pt1Direction = new LORRAVIA2DVector(point2, point1); // reversed since we want vectors starting from the vertex 
            pt1Direction.Normalize(); //unit vector
            LORRAVIA2DVector pt2Direction = new LORRAVIA2DVector(point2, point3); //vector from the vertex to point 3
            pt2Direction.Normalize(); //unit vector

            //crappy way to compare distance between lines pt1-pt2 and pt2-pt3, compare length of segment only in x and y dirs
            Point viewpt1 = transform.to_device_point(point1);
            Point viewpt2 = transform.to_device_point(point2);
            double viewxdist = Math.Abs(viewpt1.X - viewpt2.X);
            double viewydist = Math.Abs(viewpt1.Y - viewpt2.Y);
            double viewMinArmLen = Math.Sqrt(viewxdist * viewxdist + viewydist * viewydist);

            //this check is for polylines inside confinement boxes.  sinc we are drawing the corner angles
            //if the arm (seg2) is too big compared to the corner to the world boundary (seg1) then we will cause match confusion
            //but we only want to deal with this with polyline1 and the conf box.
            if (checkSeg2MinLength)
            {
                Point viewpt3 = transform.to_device_point(point3);
                viewxdist = Math.Abs(viewpt3.X - viewpt2.X);
                viewydist = Math.Abs(viewpt3.Y - viewpt2.Y);
                viewMinArmLen = Math.Min(viewMinArmLen, Math.Sqrt(viewxdist * viewxdist + viewydist * viewydist));
            }


            //arc radius in device coords *for drawing* radius the maximum the smallest segment in device coords, to be safe
            double arc_radius_ld = arc_radius_lb + labelOffset;
            // The radius is capped at half the shortest arm, so the arc and its label stay within
            // the segments.
            arc_radius_ld = Math.Min(arc_radius_ld, viewMinArmLen * 0.5);


            if (arc_radius_ld <= viewMinArmLen)
            {
                //scale the unit vectors to fit the segment but dont let them be less than 10 device coord pixels
                double scale1 = min_allowable_arc_length / angleRad;
                if (scale1 < arc_radius_ld)
                    scale1 = arc_radius_ld;
                scale1 = Math.Min(scale1, viewMinArmLen);
                // Device y runs downward, so world direction Y is subtracted.
                Point screenpt1 = new Point(viewpt2.X + pt2Direction.X * scale1, viewpt2.Y - pt2Direction.Y * scale1);
                Point screenpt2 = new Point(viewpt2.X + pt1Direction.X * scale1, viewpt2.Y - pt1Direction.Y * scale1);
                //mid point of  the arc
                Point midpt = new Point((screenpt2.X + screenpt1.X) / 2.0, (screenpt2.Y + screenpt1.Y) / 2.0);
                LORRAVIA2DVector labelDirection = new LORRAVIA2DVector(viewpt2, midpt);
                labelDirection.Normalize();
                // Pushes the label past the arc along the bisector, with a larger offset in y than
                // in x.
                Point composedPt = new Point(viewpt2.X + labelDirection.X * (scale1 + 5.0), viewpt2.Y + labelDirection.Y * (scale1 + 10.0));

                //draw the arc

                PathGeometry myPathGeometry = new PathGeometry();

                PathFigure myPathFigure = new PathFigure();
                myPathFigure.StartPoint = screenpt1;

                ArcSegment arcSegment = new ArcSegment
                {
                    Point = screenpt2,
                    Size = new Size(scale1, scale1),
                    SweepDirection = dirSweep,
                    IsLargeArc = false
                };

                myPathFigure.Segments.Add(arcSegment);

                myPathGeometry.Figures.Add(myPathFigure);

                context.DrawGeometry(null, pen, myPathGeometry);

                //draw the text of angle deg
                FormattedText text = new FormattedText(
                    String.Format("{0:0.##}°", angleDeg),
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeFace_,
                    fontSize_,
                    fontBrush,
                    transform.GetDPI()
                );

                LORRAVIA2DVector labelDirToText = new LORRAVIA2DVector(midpt, composedPt);
                labelDirToText.Normalize();
                text.TextAlignment = labelDirToText.X > 0.0 ? TextAlignment.Left : TextAlignment.Right;

                // Shifts the text so its vertical middle sits on the label point.
                composedPt.Y -= text.Height / 2.0; //center it on composed pt y value
                context.DrawText(text, composedPt);

                // The returned radius lets callers draw matching guides; zero means nothing was
                // drawn.
                return scale1; //dev distance to the arc
            }
            else
                return 0.0;

        }

        /// <summary>
        /// draws the length and angle of a cursor segment in a polyline
        /// </summary>
        /// <param name="cp"></param>
        /// <param name="context"></param>
        /// <param name="transform"></param>
        /// <param name="units"></param>
        /// <param name="bDrawLength"></param>
        /// <param name="bDrawAngle"></param>
        public static void DrawLengthAngle(ConstructingPolyline cp, DrawingContext context, DBTransform transform, Units units, bool bDrawLength, bool bDrawAngle)
        {
            if (!bDrawLength && !bDrawAngle)
                return;
            const double OFFSETDIST = 10.0; //device coord pixel offset 

            SolidColorBrush fontBrush = ThemeControl.CurrentModeColorDictionary["ProgramTextLightColor"];
            var degs = cp.PointsForDrawing;

            // These are the start of the current segment and of the one before it. On short point
            // lists either can be null, and the null checks below guard that.
            LORRAVIA2DPoint currSegBeginPt = degs.ElementAtOrDefault(degs.UpperBound() - 1);
            LORRAVIA2DPoint prevSegBeginPt = degs.ElementAtOrDefault(degs.UpperBound() - 2);
            LORRAVIA2DPoint ptLast = degs.LastOrDefault();
            if (ptLast != null && currSegBeginPt != null)
            {

                //text direction will be away from the current segment 
                LORRAVIA2DVector labelDirection = BCGeometry.GetNormalVector(currSegBeginPt, ptLast);

                double deg = BCGeometry.GetPositiveAngleBetween2Points(currSegBeginPt, ptLast, true);
                TextAlignment txtAlignment = TextAlignment.Left;
                // Flips the normal and the text alignment by quadrant, so the label stays on the
                // outer side of the segment and reads away from it.
                if (deg <= 90.0)
                    txtAlignment = TextAlignment.Right;
                else if (deg <= 180.0)
                {
                    labelDirection.X = Math.Abs(labelDirection.X);
                    labelDirection.Y = Math.Abs(labelDirection.Y);
                }
                else if (deg <= 270.0)
                {//do nothing
                }
                else
                {
                    labelDirection.X = -labelDirection.X;
                    labelDirection.Y = -labelDirection.Y;
                    txtAlignment = TextAlignment.Right;
                }

                if (bDrawLength)
                {//linear distance
                    double dist = ptLast.DistanceTo(currSegBeginPt);


                    Point pt = transform.to_device_point(LORRAVIA2DPoint.AverageOf(ptLast, currSegBeginPt).GetSystemPoint());
                    pt.X += labelDirection.X * OFFSETDIST;
                    pt.Y -= labelDirection.Y * OFFSETDIST;

                    FormattedText text = new FormattedText(
                        String.Format("L = {0:0.##}{1}", dist, units?.length(Units.LabelLength.LONG)),
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        typeFace_,
                        fontSize_,
                        fontBrush,
                        transform.GetDPI()
                    );

                    text.TextAlignment = txtAlignment;
                    pt.Y -= text.Height / 2.0;

                    context.DrawText(text, pt);
                }

                if (bDrawAngle)
                {
                    //2 arcs, one w.r.t. last segment and one for last segment - prev segment
                    Pen drawPen = ThemeControl.CurrentModePenDictionary["GreyDashPen"];
                    // The third point lies one unit along the horizontal toward ptLast, so the arc
                    // measures the segment's angle from the horizontal axis.
                    double arcrad1 = DrawArcAndText(ptLast, currSegBeginPt, new LORRAVIA2DPoint(currSegBeginPt.X + (ptLast.X > currSegBeginPt.X ? 1.0 : -1.0), currSegBeginPt.Y), 50.0, context, transform, fontBrush, drawPen);
                    if (prevSegBeginPt != null)
                        DrawArcAndText(ptLast, currSegBeginPt, prevSegBeginPt, 0.0, context, transform, fontBrush, drawPen, true);

                    //draw the dashed line that indicates the orthogonal axis
                    Point orthOrigin = transform.to_device_point(currSegBeginPt);
                    // The horizontal guide points left when the segment heads into the left
                    // half-plane. Its length is the first arc's radius, so it is zero when that
                    // arc was skipped.
                    int xdir = (deg > 90.0 && deg <= 270.0 ? -1 : 1);
                    Point orthx = orthOrigin; orthx.X += xdir * arcrad1;

                    context.DrawLine(drawPen, orthOrigin, orthx);

                }
            }
        }

        /// <summary>
        /// get a world rectangle that will bound the text given
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="text"></param>
        /// <param name="padding"></param>
        /// <returns></returns>
        public const double TextBoxPadding = 3.0;
        public static Rect GetTextboxRect(Point startPoint, FormattedText text, double padding = TextBoxPadding)
        {
            // Pads the rectangle on every side by the given amount around the measured text.
            return new Rect(new Point(startPoint.X - padding, startPoint.Y - padding), new Point(startPoint.X + text.Width + padding, startPoint.Y + text.Height + padding));
        }


        /// <summary>
        /// draws a line from a polyline vertex to an offset location where the one-based vertex index is drawn.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="transform"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="vertexIndex"></param>
        /// <param name="pen"></param>
        /// <param name="textBrush"></param>
        /// <param name="rectBrush"></param>
        const double vertexLabelOffset_ = 8.0; // how much the text should be diagnoal from the actual vertex point
        public static void DrawVertexLabel(DrawingContext context, DBTransform transform, double x, double y, int vertexIndex, Pen pen, Brush textBrush, Brush rectBrush)
        {
            // The index is shown one-based.
            FormattedText text = new FormattedText(String.Format("{0}", vertexIndex + 1),
                                 CultureInfo.CurrentCulture,
                                 FlowDirection.LeftToRight,
                                 typeFace_,
                                 fontSize_, textBrush,
                                 transform.GetDPI());

            Point textStart = new Point(x + vertexLabelOffset_, y - vertexLabelOffset_ - text.Height);
            // The leader line ends just short of the label, near its lower left corner.
            context.DrawLine(pen, new Point(x, y), new Point(textStart.X - 3.0, textStart.Y + 6.0));
            context.DrawRectangle(rectBrush, null, GetTextboxRect(textStart, text));
            context.DrawText(text, textStart);
        }


        /// <summary>
        /// draws the coordinates of a point next to that point
        /// </summary>
        /// <param name="context"></param>
        /// <param name="pt"></param>
        public static void DrawCoordinates(DrawingContext context, DBTransform transform, LORRAVIA2DPoint pt, Brush brush)
        {
            if (pt == null)
                return;

            FormattedText text = new FormattedText(
                String.Format("({0:0.###}, {1:0.###})", pt.X, pt.Y),
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeFace_,
                fontSize_,
                brush,
                transform.GetDPI()
            );

            Point dpt = transform.to_device_point(pt);
            // Places the text above and to the right of the point, clear of the cursor.
            dpt.Y -= (text.Height + 6.0);
            dpt.X += 6.0;
            context.DrawText(text, dpt);
        }


    }
}

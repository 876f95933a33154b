using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Holds infinite guide lines in world coordinates, draws them across the whole view, marks
    /// every pairwise crossing, and offers nearest and endpoint snaps onto them.
    /// </summary>
    public class ConstructionLinesEntity : RFC2DNonIntersectableEntity, IOSnap2DEntity
    {
        /// <summary>
        /// when drawing the intersection markers (for Ortho snap mode) how long should each arm be (in pixels)
        /// </summary>
        const double INTERSECTION_MARKER_ARM_SIZE = 3.0; 

        /// <summary>
        /// custom 2d vector line to allow proper hashing of this value-type data structure 
        /// </summary>
        internal struct VectorLine2D : IEquatable<VectorLine2D>
        {
            /// <summary>
            /// origin of the vector line
            /// </summary>
            public LORRAVIA2DValuePoint Origin;
            /// <summary>
            /// direction of the vector line
            /// </summary>
            public LORRAVIA2DValueVector Dir;

            /// <summary>
            /// creates an instance based on a pt and a direction
            /// </summary>
            /// <param name="pt"></param>
            /// <param name="dir"></param>
            public VectorLine2D(LORRAVIA2DValuePoint pt, LORRAVIA2DValueVector dir)
            {
                this.Origin = pt;
                this.Dir = dir;
            }


            /// <summary>
            /// hash code calc for dictionary lookups
            /// </summary>
            /// <returns></returns>
            public override int GetHashCode()
            {
                // Overflow is allowed to wrap here, so large hash codes cannot throw inside a
                // checked build.
                unchecked
                {
                    int hash = 373;
                    // The hash mixes origin and direction, so two equal lines with different
                    // origins can land in different buckets and the set may not find them as
                    // duplicates.
                    hash = 37 * hash + Origin.Get2DComparableHashCode();
                    hash = 37 * hash + Dir.Get2DComparableHashCode();
                    return hash;
                }
            }

            /// <summary>
            /// determines whether the point lies on this line (to compare user-input pt with the has key for this entity)
            /// </summary>
            /// <param name="point"></param>
            /// <returns></returns>
            private bool LiesOnThisLine(LORRAVIA2DValuePoint point)
            {
                return (Origin.X - point.X).IsEqualTo(Dir.X) && (Origin.Y - point.Y).IsEqualTo(Dir.Y);
            }


            /// <summary>
            /// determines if the two vectors are equal
            /// </summary>
            /// <param name="other"></param>
            /// <returns></returns>
            public bool Equals(VectorLine2D other)
            {
                // Lines with different directions are never equal, so a reversed direction such as
                // (1,0) against (-1,0) counts as a different line.
                if (this.Dir.IsEqualTo(other.Dir))
                {
                    if (this.LiesOnThisLine(other.Origin))
                        return true;
                    else
                        return this.Origin.IsEqualTo(other.Origin);
                }
                else
                    return false;
            }
        }




        private Pen DashedLinePen => ThemeControl.CurrentModePenDictionary["ConstructionLinesEntityDashes"];
        private Pen MarkerPen => ThemeControl.CurrentModePenDictionary["ConstructionLinesEntityMarkers"];

        private eConstructionLineStyle _lineStyle;

        private List<VectorLine2D> _wlines;
        private HashSet<VectorLine2D> _wlinesHashed; // faster lookup
        private List<LORRAVIA2DValuePoint> _wintersections; // cached for quick drawing 

        /// <summary>
        /// constructor
        /// </summary>
        public ConstructionLinesEntity()
        {
            _lineStyle = eConstructionLineStyle.DASHES;
            _wlines = new List<VectorLine2D>();
            _wlinesHashed = new HashSet<VectorLine2D>();
            _wintersections = new List<LORRAVIA2DValuePoint>();
        }

        public void ForceRedraw()
        {
            this.EntityVisualizationChanged(this);
        }

        public void SetLineStyle(eConstructionLineStyle style, bool triggerRedraw = false)
        {
            if (this._lineStyle != style)
            {
                this._lineStyle = style;
                if (triggerRedraw)
                    this.ForceRedraw();
            }
        }


        /// <summary>
        /// get my system that DBTransform can use
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="transform"></param>
        /// <returns></returns>
        private LORRAVIA2DValuePoint GetDPoint(LORRAVIA2DValuePoint pt, DBTransform transform)
        {
            double x, y;
            transform.to_device_point(pt.X, pt.Y, out x, out y, false);
            return new LORRAVIA2DValuePoint(x, y);
        }

        /// <summary>
        /// get my system that DBTransform can use
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="transform"></param>
        /// <returns></returns>
        private Point GetDDrawPoint(LORRAVIA2DValuePoint pt, DBTransform transform)
        {
            double x, y;
            transform.to_device_point(pt.X, pt.Y, out x, out y, false);
            return new Point(x, y);
        }


        /// <summary>
        /// this function will return a start and end point for the screen portion of the world line based on the extents and directin of the vector line
        /// </summary>
        /// <param name="wvLine"></param>
        /// <param name="transform"></param>
        /// <param name="vextents"></param>
        /// <param name="wextents"></param>
        /// <param name="windorigin"></param>
        /// <returns></returns>
        private Tuple<Point, Point> GetScreenLine(VectorLine2D wvLine, DBTransform transform, Point vextents, Point wextents, Point windorigin)
        {
            LORRAVIA2DValueVector dir = wvLine.Dir;
            LORRAVIA2DValuePoint pt = wvLine.Origin;


            //get the origin point of the line as dev xy
            LORRAVIA2DValuePoint ddpt = GetDPoint(pt, transform);
            double x1, y1, x2, y2;


            //each case depends on the view size and the direction of the line
            if (dir.X.IsEqualTo(0.0))//vert line
                return Tuple.Create(new Point(ddpt.X, 0.0), new Point(ddpt.X, vextents.Y));
            else if (dir.Y.IsEqualTo(0.0))//horiz line
                return Tuple.Create(new Point(0.0, ddpt.Y), new Point(vextents.X, ddpt.Y));
            else//lines sloped
            {
                // Neither component is zero here, so the slope is finite and nonzero.
                double slope = dir.Y / dir.X;
                //prefer edges that cross left and right edges of view. if those are unacceptible (slope steep) then use the top and bottom edges
                if (Math.Abs(slope) < 1)  //then it crosses the left and right edges
                {
                    y1 = pt.Y + (windorigin.X - pt.X) * slope;
                    y2 = pt.Y + (windorigin.X + wextents.X - pt.X) * slope;

                    return Tuple.Create(
                        new Point(0.0, transform.to_device_y(y1)),
                        new Point(vextents.X, transform.to_device_y(y2)));
                }
                else //slope too steep, cross the top and bottom
                {
                    x1 = pt.X + (windorigin.Y - pt.Y) / slope; //from flipping the slope equation above
                    // The subtraction assumes world y decreases from the window origin toward the
                    // bottom edge of the view.
                    x2 = pt.X + (windorigin.Y - wextents.Y - pt.Y) / slope;

                    return Tuple.Create(
                        new Point(transform.to_device_x(x1), 0.0),
                        new Point(transform.to_device_x(x2), vextents.Y));

                }
            }
        }




        /// <summary>
        /// get the inetsection point for two vector lines
        /// if they are colinear then return null 
        /// </summary>
        /// <param name="vLine1"></param>
        /// <param name="vLine2"></param>
        /// <returns></returns>
        private LORRAVIA2DValuePoint IntersectVectorLines(VectorLine2D vLine1, VectorLine2D vLine2)
        {
            // This is the 2D cross product of the two directions; zero means the lines are
            // parallel or the same line, so no single crossing exists.
            double dot = -(vLine1.Dir.X) * (vLine2.Dir.Y) + (vLine2.Dir.X) * (vLine1.Dir.Y);
            // Parallel pairs return NaNPoint, which GetIntersections filters out by checking X for
            // NaN.
            if (dot.IsEqualTo(0.0))//parallel
                return LORRAVIA2DValuePoint.NaNPoint;

            // Solves Origin1 + Dir1*t1 = Origin2 + Dir2*t2 for t1 by Cramer's rule. Example:
            // origin (0,0) dir (1,0) against origin (2,-1) dir (0,1) gives dot 1 and t1 2, so the
            // crossing is (2,0).
            double t1 = (vLine2.Dir.Y * (vLine1.Origin.X - vLine2.Origin.X) + vLine2.Dir.X * (vLine2.Origin.Y - vLine1.Origin.Y)) / dot;
            return new LORRAVIA2DValuePoint(
                vLine1.Origin.X + vLine1.Dir.X * t1,
                vLine1.Origin.Y + vLine1.Dir.Y * t1);
        }




        /// <summary>
        /// intersect this line with all the other lines that are registered and return a list of intersection world points
        /// </summary>
        /// <param name="vLine"></param>
        /// <returns></returns>
        private List<LORRAVIA2DValuePoint> GetIntersections(VectorLine2D vLine)
        {
            List<LORRAVIA2DValuePoint> newIntersectionPoints = new List<LORRAVIA2DValuePoint>();
            for (int i = 0; i < _wlines.Count; i++)
            {
                LORRAVIA2DValuePoint pt = IntersectVectorLines(vLine, _wlines[i]);
                if (!pt.X.IsNaN())
                    newIntersectionPoints.Add(pt);
            }

            return newIntersectionPoints;
        }




        /// <summary>
        /// add a new construction line to the entity and draw it
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="dir"></param>
        /// <param name="transform"></param>
        /// <param name="triggerRedraw">include this property so that if this call is part of a sequence, we avoid the weird flashing when it redrawn after each iteration</param>
        public void AddLine(LORRAVIA2DValuePoint origin, LORRAVIA2DValueVector dir, DBTransform transform, bool triggerRedraw = false)
        {

            VectorLine2D vLine = new VectorLine2D(origin, dir);
            // Duplicates are skipped before intersections are added, so a repeated line never adds
            // extra markers.
            if (_wlinesHashed.Contains(vLine))//already have this line, do not add
                return;

            //add vline to the line collections
            _wlines.Add(vLine);
            _wlinesHashed.Add(vLine);

            // Crossings are computed against the list that already holds the new line. It is
            // parallel to itself, so it adds nothing; every other line adds at most one point.
            // Each pair is therefore counted once.
            _wintersections.AddRange(this.GetIntersections(vLine));

            //if this is the first line then make sure the entity is visible
            if (_wlines.Count > 0)
            {
                this.IsVisible = true;
                // Redraw is opt-in so a batch of adds can refresh the view once at the end.
                if (triggerRedraw)
                    this.ForceRedraw();
            }
        }


        public void ClearLines()
        {
            this._wlines.Clear();
            this._wlinesHashed.Clear();
            this._wintersections.Clear();
            // Hiding the entity raises the visualization change through IsVisible, so a separate
            // redraw is not needed.
            this.IsVisible = false;
        }


        /// <summary>
        /// draw the lines as dashed lines
        /// </summary>
        /// <param name="context"></param>
        /// <param name="transform"></param>
        private void DrawDashedLines(DrawingContext context, DBTransform transform)
        {
            Point vextents = transform.get_view_extent();
            Point wextents = transform.to_world_dimensions(vextents);
            Point windorigin = transform.get_wind_origin();
            for (int i = 0; i < _wlines.Count; i++)
            {
                (var first, var second) = GetScreenLine(_wlines[i], transform, vextents, wextents, windorigin);
                context.DrawLine(DashedLinePen, first, second);
            }
        }


        /// <summary>
        /// draw the markers for intersections of the lines
        /// </summary>
        /// <param name="context"></param>
        /// <param name="transform"></param>
        private void DrawIntersectionMarkers(DrawingContext context, DBTransform transform)
        {
            for (int i = 0; i < _wintersections.Count; i++)
            {
                Point pt = GetDDrawPoint(_wintersections[i], transform);
                context.DrawLine(MarkerPen, pt.GetOffsetPoint(-INTERSECTION_MARKER_ARM_SIZE, 0.0), pt.GetOffsetPoint(INTERSECTION_MARKER_ARM_SIZE, 0.0));
                context.DrawLine(MarkerPen, pt.GetOffsetPoint(0.0, -INTERSECTION_MARKER_ARM_SIZE), pt.GetOffsetPoint(0.0, INTERSECTION_MARKER_ARM_SIZE));
            }

        }


        /// <summary>
        /// draw on the canvas, the lines of this entity
        /// </summary>
        /// <param name="context"></param>
        /// <param name="transform"></param>
        public override void DrawEntity(DrawingContext context, DBTransform transform)
        {
            if (_wlines != null)
            {
                // Intersection markers are drawn whatever the line style, so a non-dash style
                // shows only the crosses.
                if (this._lineStyle == eConstructionLineStyle.DASHES)
                    this.DrawDashedLines(context, transform);
                //each line intersection will produce a marker (cross on the intersection)
                this.DrawIntersectionMarkers(context, transform);
            }
        }



        public eSnapType GetOSnapTypesMask()
        {
            eSnapType mask = 0L;
            mask |= eSnapType.OSNAP_NEAREST;
            mask |= eSnapType.OSNAP_ENDPOINT;
            // With no lines the method returns OSNAP_ALL, not the nearest and endpoint mask built
            // above.
            if (this._wlines == null || this._wlines.Count == 0)//then no lines, no snaps
                return eSnapType.OSNAP_ALL;

            // The mask built above is combined with this fixed bit pattern by MaskBits.
            uint bitMask = 2044;
            return (eSnapType)bitMask.MaskBits((uint)mask);
        }
        public LORRAVIA2DPoint GetOSnapPoint(OSnap2DParams oSnapParams)
        {
            switch (oSnapParams.Type)
            {
                case eSnapType.OSNAP_NEAREST:
                    {
                        IntersectedOrthoSnap2DParams orthoParams = oSnapParams.OrthoParams;
                        LORRAVIA2DValuePoint worldpt = oSnapParams.WorldPt.GetValuePoint();
                        double mindist = Double.MaxValue;
                        LORRAVIA2DValuePoint minpt = LORRAVIA2DValuePoint.NaNPoint;
                        VectorLine2D vMinLine = default(VectorLine2D);

                        //project all points onto all lines and take the minimum of all
                        for (int i = 0; i < this._wlines.Count; i++)
                        {
                            VectorLine2D vLine = this._wlines[i];

                            LORRAVIA2DValuePoint projectedPt = LORRAVIA2DValuePoint.NaNPoint;
                            double d = 0.0;
                            BCGeometry.ProjectionToLine(worldpt, vLine.Origin, vLine.Dir, ref projectedPt, ref d);

                            //see if this point is closer
                            if (d < mindist)
                            {
                                mindist = d;
                                minpt = projectedPt;
                                vMinLine = vLine;
                            }
                        }

                        //if we have to deal with IOrthoSnapEntity requests do that...
                        if (orthoParams == null)
                        {
                            //return it
                            if (!minpt.X.IsNaN())
                                return new LORRAVIA2DPoint(minpt.X, minpt.Y);
                        }
                        else
                        {
                            //find the ortho projection of this point of the line and compare to the given ortho line origin
                            //get the orthogonal direction opposite of the allowed direction and compare pt and ortholine origin
                            LORRAVIA2DPoint orthoSnapProjection = null;
                            LORRAVIA2DVector snapLine = orthoParams.SnapLine;
                            LORRAVIA2DPoint snapLOrigin = orthoParams.SnapLineOrigin;


                            // Only snap lines along an axis are handled; any other direction
                            // throws.
                            if (snapLine.X.IsEqualTo(0.0))//allow segments parallel with the Y axis
                            {
                                double ypar;
                                double xpar = snapLOrigin.X; //the world line will be vertical at this point

                                //calc the point from the vline with this x
                                if (vMinLine.Dir.X.IsEqualTo(0.0))//then its parallel
                                {
                                    ypar = EntitySnap2D.GetParallelSegmentOrthoInterY(minpt, worldpt, xpar);
                                }
                                else //calc equal to the line at this x
                                {
                                    // The guarding branch checked that Dir.X is not zero. A zero
                                    // Dir.Y gives a slope of zero, which still yields a valid y.
                                    double slope = vMinLine.Dir.Y / vMinLine.Dir.X; //should not be zero or infinity, guaranteeded by code above
                                    ypar = vMinLine.Origin.Y + (xpar - vMinLine.Origin.X) * slope;

                                }

                                if (!ypar.IsNaN())
                                    orthoSnapProjection = new LORRAVIA2DPoint(xpar, ypar);
                            }
                            else if (snapLine.Y.IsEqualTo(0.0))//allow segments parallel with the X axis
                            {
                                double xpar;
                                double ypar = snapLOrigin.Y; //the world line will be horizontal at this point

                                //calc the point from the vline with this y
                                if (vMinLine.Dir.Y.IsEqualTo(0.0))//then its parallel
                                {
                                    xpar = EntitySnap2D.GetParallelSegmentOrthoInterX(minpt, worldpt, ypar);
                                }
                                else //calc equal to the line at this y
                                {
                                    double slope = vMinLine.Dir.X / vMinLine.Dir.Y; //should not be zero or infinity, guaranteeded by code above
                                    xpar = vMinLine.Origin.X + (ypar - vMinLine.Origin.Y) * slope;
                                }


                                if (!xpar.IsNaN())
                                    orthoSnapProjection = new LORRAVIA2DPoint(xpar, ypar);

                            }

                            else //not dealing with this
                                throw new NotImplementedException("Did not expect non-orthogonal Ortho snap line.");


                            // Tells the caller that the ortho line met a construction line, so it
                            // can use this result.
                            if (orthoSnapProjection != null)
                                orthoParams.OrthoWasIntersected = true;

                            return orthoSnapProjection;
                        }
                    }
                    break;

                case eSnapType.OSNAP_ENDPOINT:
                    {

                        // Endpoints here are the cached intersection points, not the ends of the
                        // lines.
                        LORRAVIA2DValuePoint flinepoint = EntitySnap2D.GetOSnapEndpoint<LORRAVIA2DValuePoint>(oSnapParams, this._wintersections, -1);
                        return new LORRAVIA2DPoint(flinepoint.X, flinepoint.Y);

                    }
            }

            return null;
        }

    }
}

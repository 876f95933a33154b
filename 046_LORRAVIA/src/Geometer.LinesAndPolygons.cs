using System;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System.Linq;


namespace LORRAVIA
{

    public static partial class Geometer
    {

        /// <summary>
        /// This method tests whether a mesh is geometrically to within a tolerance vertical.
        /// A mesh almost perfectly vertical will be all points on the same x, and y
        /// </summary>
        /// <param name="m">input mesh</param>
        /// <param name="percentage_vertical_tolerance">the percentage threshold for failing to be considered possibly vertical mesh </param>
        /// <param name="degrees_from_vertical_tolerance">the absolute tolerance for a triangle's normal to be outside of  </param>
        public static bool IsMeshNearVertical(Mesh m, double percentage_vertical_tolerance, double degrees_from_vertical_tolerance = 10)
        {
            //ok we need to use the normals of the mesh here
            var count_vertical = 0;
            // For an empty mesh the ratio below is 0/0 = NaN, and the method returns false. The
            // ratio is a fraction, so 0.8 requires more than 80% of the faces.
            foreach (var t in m.Triangles)
            {
                Vector3D n;
                GetNormal(t, m.Vertices, out n);
                // A face counts when its normal is within the given degrees of horizontal, that
                // is, when the face is near vertical. Example: 10 degrees gives |n.Z| < 0.1736.
                // The test reads n.Z as the component of a unit normal.
                if (Math.Abs(n.Z) < Math.Sin(degrees_from_vertical_tolerance.ToRadians()))
                {
                    count_vertical++;
                }
            }

            //return bool
            return (((double)count_vertical) / m.Triangles.Count()) > percentage_vertical_tolerance;
        }

        public static bool IsVectorNearVertical(Vector3D vector, double radians_z_vertical_tolerance = 10)
        {
            if (vector == null)
                return false;

            // Z is compared against the value as given, with no angle conversion. A null vector
            // counts as not vertical.
            return System.Math.Abs(vector.Z) < radians_z_vertical_tolerance;
        }


        public static IEnumerable<Vector3D> GetMeshNormals(Mesh m)
        {
            foreach (var t in m.Triangles)
            {
                Vector3D n;
                GetNormal(t, m.Vertices, out n);
                // The normals are produced lazily, one per triangle, in triangle order.
                yield return n;
            }
        }

        //-----------------------------------------------------------------------------
        // Useful Functions
        //-----------------------------------------------------------------------------

        public static double GetBCEpsilon(double x1, double y1, double x2, double y2)
        {
            // This returns the larger of BCGEOMETRY_EPS and the largest |coordinate| *
            // BCGEOMETRY_EPS. With coordinates up to 500, it returns 500 * BCGEOMETRY_EPS.
            double b, e = BCGEOMETRY_EPS;

            b = x1 * BCGEOMETRY_EPS;
            if (b < 0) b = -b;
            if (b > e) e = b;

            b = x2 * BCGEOMETRY_EPS;
            if (b < 0) b = -b;
            if (b > e) e = b;

            b = y1 * BCGEOMETRY_EPS;
            if (b < 0) b = -b;
            if (b > e) e = b;

            b = y2 * BCGEOMETRY_EPS;
            if (b < 0) b = -b;
            if (b > e) e = b;

            return e;
        }







        //returns 1 if point is exactly on line, 
        //        0 if point is not on line,
        //        When returning 1: 
        //            if tval is not NULL, tval is set to the parameter value of pt on line(pt1,pt2)
        //                - if pt == pt1, *tval == 0
        //                - if pt == pt2, *tval == 1
        //                - if pt==pt1+t*(pt2-pt1), then *tval == t

        /* Note: this function is unstable. Ignores angles < pi/4, uses some kind of weird formula for points
         * not falling on the endpoints (indeterminable parameterization, guaranteed to be wrong), uses 
         * arbitrary epsilon parameters, etc. Revise to implement something more robust.
        */
        //This is changed to just be a point on a line function,
        public static bool isPointOnInfiniteLine(Point2D pt, SingleItemBuffer<double> tval,
                                    Point2D pt1, Point2D pt2, double myeps = 0)
        {
            bool retval_bool;
            double eps;

            // Zero selects the default tolerance, so an exact zero tolerance can't be requested.
            if (myeps != 0.0)
                eps = myeps;
            else
                eps = 1.490116119385e-008;

            Vector2D vec1to2 = new Vector2D(pt1, pt2);

            Vector2D vec1topt = new Vector2D(pt1, pt);

            double mag = vec1to2.LengthSquared;
            double distComp = vec1topt.LengthSquared;

            // eps is compared against squared lengths here and at the next check, but against a
            // plain distance below. A line shorter than sqrt(eps) counts as degenerate and never
            // matches.
            if (mag < eps)
            {
                retval_bool = false;
            }
            else
            {
                double normalDistFromLineToPt;

                if (distComp < eps)
                {
                    normalDistFromLineToPt = 0;
                }
                else
                {
                    //use cross product
                    normalDistFromLineToPt = System.Math.Abs(vec1to2.X * vec1topt.Y - vec1topt.X * vec1to2.Y);
                    // The cross product gives the area of the parallelogram, and dividing by
                    // |pt2-pt1| gives the perpendicular distance. Example: line (0,0)-(2,0) and pt
                    // (1,3) give 6 / 2 = 3.
                    normalDistFromLineToPt /= System.Math.Sqrt(mag); // normalization step
                }

                if (normalDistFromLineToPt < eps)
                {//pt is on the line.
                    retval_bool = true;

                    if (tval != null)
                    {
                        //so we're going to give a valid tval too

                        //Set 'tval' to (signed) distance along line
                        var sign = Vector2D.Dot(vec1to2, vec1topt) < 0 ? -1 : 1;
                        // This is |pt-pt1| / |pt2-pt1|, negative when pt lies behind pt1. With
                        // line (0,0)-(2,0), pt (1,0) gives 0.5 and pt (-1,0) gives -0.5.
                        tval.Value = sign * System.Math.Sqrt(distComp / mag);
                    }
                }
                else
                {
                    retval_bool = false;
                }
            }
            return retval_bool;
        }


        /* LineIntersection2D()
        Input: 
            line1, line2  2 2D lines
        Output: 
            xi, yi        (xi,yi) is intersection pt, if it exists, otherwise it's undefined
                *Note if the point is off the end of the line, it will return the intersection
                point on the infinite intersection of the lines
            tt            tt is where (x,y) lies on line1, 
                            - if (x,y) == line1.esP, tt=0
                            - if (x,y) == line1.ePt, tt=1.0
                            - if (x,y)==line1.sPt+t*(line1.ePt-lin1.sPt), then tt = t
            ss            ss is where (x,y) on line 2, same as tt

         Return Codes:

            0    Lines are parallel (or approx parallel)

            1    The 2 lines crossed inside the line segments 
                    (aka LINE_INTERSECTION_LINE_SEGMENT)

            2    the 2 lines crossed outside of the line segments, but on
                    the infinite lines (aka type = LINE_INTERSECTION_INF_LINE)
            */
        public static int LineIntersection(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4, SingleItemBuffer<double> x, SingleItemBuffer<double> y, SingleItemBuffer<double> tt, double myeps = 0, SingleItemBuffer<double> ss = null, LineType type = LineType.LineSegment)
        {
            double denom, aa, bb, cc, minEps;
            double dx, dy, ex, ey, fx, fy;


            double me = 0;


            //* Calculate distances in each direction 
            dx = x2 - x1;
            dy = y2 - y1;
            ex = x4 - x3;
            ey = y4 - y3;
            fx = x3 - x1;
            fy = y3 - y1;


            denom = dx * ey - dy * ex;

            // Adjust eps to be relative to segments' lengths.
            //
            if (myeps != 0)
            {
                me = myeps;
            }
            else
            {
                // The tolerance scales with the largest coordinate delta. For example, segments
                // spanning 1000 units get 1000 * BCGEOMETRY_EPS.
                me = BCGEOMETRY_EPS * System.Math.Abs(ex);
                aa = BCGEOMETRY_EPS * System.Math.Abs(ey);
                if (aa > me)
                    me = aa;
                aa = BCGEOMETRY_EPS * System.Math.Abs(dx);
                if (aa > me)
                    me = aa;
                aa = BCGEOMETRY_EPS * System.Math.Abs(dy);
                if (aa > me)
                    me = aa;

                // Ensure some eps is used, even in the unlikely event that all line 
                // segment has all zero coordinates!
                //
                if (0 == me)
                    me = BCGEOMETRY_EPS;
            }

            // Absolute determinator is weighted to relative-ness of eps.  This
            // ensures DetsHaveSameSign() works correctly.  
            //
            if (System.Math.Abs(denom) < 0.01 * me)
                return 0;

            // Calculate Segment parameters
            //
            aa = (fx * ey - fy * ex) / denom;
            bb = (fx * dy - fy * dx) / denom;


            double x12 = x1 + (dx) * (aa);
            double x34 = x3 + (ex) * (bb);
            double y12 = y1 + (dy) * (aa);
            double y34 = y3 + (ey) * (bb);

            // The two computed points agree only up to rounding, so the average is used. x, y and
            // tt must be non-null. A return of 0 leaves all of them unwritten.
            x.Value = 0.5 * (x12 + x34);
            y.Value = 0.5 * (y12 + y34);


            bool retVal, retVal2;
            double distX, distY;

            // Detect and correct potential numerical problems.  Assume segments are the 
            // way we want them to be: (x1,y1)-(x2,y2), (x3,y3)-(x4,y4).  If we don't 
            // override epsilon, calculate some rough eps for each segment in question, 
            // and set minEps to the largest of these.
            //
            minEps = me;
            if (myeps == 0)
            {
                minEps = Geometer.GetBCEpsilon(x1, y1, x2, y2);
                cc = Geometer.GetBCEpsilon(x3, y3, x4, y4);
                if (cc > minEps)
                    minEps = cc;
            }

            distX = x1 - x.Value;
            distX = distX < 0 ? -distX : distX;
            distY = y1 - y.Value;
            distY = distY < 0 ? -distY : distY;
            // This snaps the parameters to exact endpoint values, so the rounding block below and
            // callers can test with ==. Later checks overwrite earlier ones: if a tiny segment has
            // both ends within minEps, aa ends up 1.
            if (distX < minEps && distY < minEps)
                aa = 0.0;
            distX = x2 - x.Value;
            distX = distX < 0 ? -distX : distX;
            distY = y2 - y.Value;
            distY = distY < 0 ? -distY : distY;
            if (distX < minEps && distY < minEps)
                aa = 1.0;

            distX = x3 - x.Value;
            distX = distX < 0 ? -distX : distX;
            distY = y3 - y.Value;
            distY = distY < 0 ? -distY : distY;
            if (distX < minEps && distY < minEps)
                bb = 0;
            distX = x4 - x.Value;
            distX = distX < 0 ? -distX : distX;
            distY = y4 - y.Value;
            distY = distY < 0 ? -distY : distY;
            if (distX < minEps && distY < minEps)
                bb = 1;

            // Check bounds.
            //
            tt.Value = aa;    //just set it, because we only need 1 at a time right now.
            if (ss != null)
                ss.Value = bb;

            // With LineType.Line, the first line is infinite: aa is never range-checked and only bb
            // must fall in [0,1]. With LineType.LineSegment both must.
            retVal = (type == LineType.Line) ? true : (aa >= 0 && aa <= 1);
            retVal2 = (bb >= 0 && bb <= 1) ? true : false;

            if (retVal && retVal2)
            {
                // Snap to line segment endpoints when close.  Also ensures that
                // (e.g.) if two segments share an endpoint, they will cross at
                // that exact point, regardless of (finite precision) rounding.
                // (Also: round joint/touch crossings correctly.)
                // This is also useful for polygon clipping with Sutherland-Hodgman.
                //
                const bool shouldRound = true;

                if (shouldRound)
                {
                    // The order decides which endpoint wins when several are snapped. Segment 1's
                    // ends take precedence over segment 2's.
                    if (aa == 0)
                    {
                        x.Value = x1;
                        y.Value = y1;
                    }
                    else if (aa == 1.0)
                    {
                        x.Value = x2;
                        y.Value = y2;
                    }
                    else if (bb == 0)
                    {
                        x.Value = x3;
                        y.Value = y3;
                    }
                    else if (bb == 1)
                    {
                        x.Value = x4;
                        y.Value = y4;
                    }
                }

                return 1;
            }

            // The infinite lines cross, but outside the required range. x, y and tt still hold the
            // crossing.
            return 2;

        }


        //this might behave differently on screen (openGL) and in exports... really should test it
        public static int LineIntersectionHandlingParallel(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4, SingleItemBuffer<double> x, SingleItemBuffer<double> y, SingleItemBuffer<double> tt, double myeps = 0, SingleItemBuffer<double> ss = null)

        {
            var p1 = new Point2D(x1, y1);
            var p2 = new Point2D(x2, y2);
            var p3 = new Point2D(x3, y3);
            var p4 = new Point2D(x4, y4);
            var sBuf = ss ?? new SingleItemBuffer<double>();

            //x, y, tt, ss, no real point using these, used within the function.
            if (AreSegmentsParallel(p1, p2, p3, p4))
            {
                // In the parallel case only collinear overlap is reported, and the point returned
                // is a segment endpoint. First p1 is tried on segment 3-4. sBuf ensures a buffer
                // exists even when the caller passes no ss.
                if (Geometer.isPointOnInfiniteLine(p1, sBuf, p3, p4, 0) && 0 <= sBuf.Value && sBuf.Value <= 1.0)
                {
                    x.Value = p1.X;
                    y.Value = p1.Y;
                    tt.Value = 0;
                    return 1;
                }
                else if (Geometer.isPointOnInfiniteLine(p3, tt, p1, p2, 0) && 0 <= tt.Value && tt.Value <= 1.0)
                {
                    x.Value = p3.X;
                    y.Value = p3.Y;
                    if (ss != null)
                        ss.Value = 0;
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                // Non-crossing segments use the default LineType.LineSegment, so a return of 2 means the
                // crossing lies outside at least one segment.
                return LineIntersection(x1, y1, x2, y2, x3, y3, x4, y4, x, y, tt, myeps, ss);
            }
        }
        public static bool AreSegmentsParallel(Point2D s1p1, Point2D s1p2, Point2D s2p1, Point2D s2p2)
        {
            Vector2D vec1 = new Vector2D(s1p1, s1p2);
            Vector2D vec2 = new Vector2D(s2p1, s2p2);

            //taken from   arePointsOnSameLine:
            return (System.Math.Abs(vec1.X * vec2.Y - vec2.X * vec1.Y) < 1.490116119385e-008);

        }





        /* Check if InfiniteLine1 ( p1 ,p2) and InfiniteLine2(p3,p4) intersect in 3D.
           Parameters:
           p1  (input) 1st point on line A
           p2  (input) 2nd point on line A
           p3  (input) 1st point on line B
           p4  (input) 2nd point on line B
           p12 (output) (x,y,z) of point on line A that lies on intersection of 2 lines.
           p34 (output) (x,y,z) of point on line B that lies on intersection of 2 lines.
           t12 (output) ratio that indicates where along line 1 intersection occurs.
           t34 (output) ratio that indicates where along line 2 intersection occurs.
              if p = p1 + t12 * (p2-p1), t12 = 0.0;
              if p = p3 + t34 * (p4-p3), t34 = 0.0
           eps (optional input) absolute tolerance for the calculation.
              If zero, 2.22e-16 is used.

           Return Code:
           0 -  InfiniteLine1 and InfiniteLine2 segments lie in planes parallel or no intersect.
           1 -  InfiniteLine1 and InfiniteLine2 segments intersection lies both on both infinite lines
                
                Line 1 : p  =  p1 + t12 (p2 - p1)
                Line 2 : p  =  p3 + t34 (p4 - p3)

           NOTE:  This routine is not numerically stable and can give bad results if
                  lines are close to parallel.
        */
        public static bool LineLineIntersect3D(
            Point3D p1, Point3D p2, Point3D p3, Point3D p4,
            out Point3D p12, out Point3D p34, out double t12, out double t34,
            double eps = 0)
        {
            if (eps == 0)
            {
                eps = 2.220446049250313e-016;
            }
            p12 = new Point3D();
            p34 = new Point3D();
            t12 = t34 = 0;
            Point3D p13, p21, p43;
            //these are just aliases.
            double q1343, q2121, q4321, q1321, d;

            p13 = new Point3D();
            p21 = new Point3D();
            p43 = new Point3D();

            // The names don't match what they hold: p13 is p1-p3, p21 is the direction of line B
            // (p4-p3), and p43 is the direction of line A (p2-p1).
            p13.X = (p1.X - p3.X);
            p13.Y = (p1.Y - p3.Y);
            p13.Z = (p1.Z - p3.Z);
            p21.X = (p4.X - p3.X);
            p21.Y = (p4.Y - p3.Y);
            p21.Z = (p4.Z - p3.Z);
            // A zero-length line B has no direction. This check also ensures that one component is
            // at least eps, so q2121 is at least eps squared and the division for t34 is never by
            // zero.
            if ((p21.X < eps && p21.X > -eps) && (p21.Y < eps && p21.Y > -eps) && (p21.Z < eps && p21.Z > -eps))
                return false;

            p43.X = p2.X - p1.X;
            p43.Y = p2.Y - p1.Y;
            p43.Z = p2.Z - p1.Z;
            if ((p43.X < eps && p43.X > -eps) && (p43.Y < eps && p43.Y > -eps) && (p43.Z < eps && p43.Z > -eps))
                return false;


            q1343 = p13.X * p21.X + p13.Y * p21.Y + p13.Z * p21.Z;
            q4321 = p21.X * p43.X + p21.Y * p43.Y + p21.Z * p43.Z;
            q1321 = p13.X * p43.X + p13.Y * p43.Y + p13.Z * p43.Z;
            q2121 = p21.X * p21.X + p21.Y * p21.Y + p21.Z * p21.Z;
            // d is |B|^2 |A|^2 - (A.B)^2, which is zero for parallel lines, so near-parallel input
            // leaves here with false.
            d = (q2121 * (p43.X * p43.X + p43.Y * p43.Y + p43.Z * p43.Z) - q4321 * q4321);

            if (d < eps && d > -eps)
                return false;

            t12 = (q1343 * q4321 - q1321 * q2121) / d;

            t34 = (q1343 + q4321 * t12) / q2121;

            p12.X = p1.X + (t12 * p43.X);
            p12.Y = p1.Y + (t12 * p43.Y);
            p12.Z = p1.Z + (t12 * p43.Z);
            p34.X = p3.X + (t34 * p21.X);
            // The p12 and p34 are the closest points of the two lines, not a shared point. Skew
            // lines still return true: A (0,0,0)-(1,0,0) and B (0,1,1)-(0,2,1) give t12 = 0, t34 =
            // -1, p12 = (0,0,0) and p34 = (0,0,1), which are 1 apart. Callers must compare p12 and
            // p34 themselves.
            p34.Y = p3.Y + (t34 * p21.Y);
            p34.Z = p3.Z + (t34 * p21.Z);

            return true;
        }

        /// <summary>
        /// this function needs help - it either is inconsistently found or something.
        /// </summary>
        public static bool RayLineSegmentIntersect(Point3D r0, Point3D r1, Point3D l1, Point3D l2,
    out Point3D pt, double eps)
        {
            pt = null;
            if (eps <= 0)
            {
                eps = 1.490116119385e-008;
            }
            SingleItemBuffer<double> tt = new SingleItemBuffer<double>();
            SingleItemBuffer<double> ss = new SingleItemBuffer<double>();

            bool inter;
            Point3D intPt12, intPt34;

            // When l1 lies on the ray's line, the segment is collinear with the ray. On a hit this
            // branch sets pt to a point shared by the ray and the segment.
            if (isPointOnInfiniteLine(l1, tt, r0, r1, eps))
            {

                // l1 lies behind the ray start. The segment still reaches the ray only if l2 lies
                // on the line at or ahead of the start.
                if (tt.Value < -eps)
                {
                    if (isPointOnInfiniteLine(l2, tt, r0, r1, eps))
                    {
                        if (tt.Value < -eps)
                        {
                            inter = false;
                        }
                        else
                        {
                            inter = true;
                            pt = new Point3D(r0.X, r0.Y, r0.Z);
                        }
                    }
                    else
                    {
                        inter = false;
                    }
                }
                else
                {
                    inter = true;
                    pt = new Point3D(l1.X, l1.Y, l1.Z);
                }
            }
            else
            {

                double x, y;
                inter = LineLineIntersect3D(r0, r1, l1, l2,
                              out intPt12, out intPt34, out x, out y, eps);
                tt.Value = x;
                ss.Value = y;

                if (inter)
                {
                    //IMPORTANT  Here is the fix for robustness:  The FPU may find
                    //                (within Geometer::BCGEOMETRY_EPS) that the LineLineIntersect3D
                    //                routines found an intersection.  Yet it may still not
                    //                be within eps of either line run, and they may not
                    //                be within eps of each other.  Filter this out.
                    //                This will improve robustness of any test that uses
                    //                bool retval = IntersectRayPoly3D.
                    //
                    if (Point3D.DistanceSquared(intPt12, intPt34) < eps)
                    {
                        //rho returns a neg distance for pts on tail side of
                        // ray base - we only want to consider forward pts
                        //
                        if (tt.Value < -eps)
                            inter = false;

                        // ss is the parameter on l1-l2. Allowing eps beyond 0 and 1 lets hits at
                        // the segment ends count.
                        if (ss.Value < -eps || (1 + eps) < ss.Value)
                            inter = false;
                    }
                    else
                    {
                        inter = false;
                    }
                    if (inter)
                    {
                        pt = intPt12;
                    }
                }
            }

            return inter;
        }








        //-----------------------------------------------------------------------------
        // Desc  : Determine if given list of 3d points are coplanar. If they are,
        //         then optionally fill and return the corresponding Plane as well.
        //-----------------------------------------------------------------------------
        public static bool IsCoplanar(IEnumerable<Point3D> pts, double tol,
        SingleItemBuffer<Plane> planeOut = null)
        {
            // pts is enumerated twice, once here and once in the loop.
            var plane = Utility.FitPlane(pts.ToList());

            // Check distance of each point to the plane
            bool isCoplanar = true;
            foreach (var pp in pts)
            {
                var pt = new Point(pp);
                isCoplanar &= pt.IsInPlane(plane, tol);
                if (!isCoplanar)
                    break;
            }

            // planeOut is written only when the points are coplanar. Otherwise it keeps its old
            // value.
            if (isCoplanar && planeOut != null)
            {
                planeOut.Value = plane;
            }
            return isCoplanar;
        }





        //returns true if the point is inside polygon
        //        false if the point is outside the polygon 
        //        if the point is on the boundary, returns edgeflag == 1
        public static bool InsidePolygon(Point2D testPoint, IList<Point2D> polygon,
        int edgeflag, double myeps = 0
)
        {
            //note that this function relies on isPointOnInfiniteLine to work, and it 
            //will return 'edgeFlag' if testPoint is on the polygon's border.

            int npol = polygon.Count;
            int inside_poly = 0;

            //the inside/outside determination for a point not on the polygon is determined
            //by the number of crossings that a casted horizonal ray crosses the polygon boundary.  If there's an odd amount, it's inside, an even amount, it's outside.


            bool breakOut = false;
            for (int i = 0; i < npol; i++) //i is p1 index, j is p2 index
            {

                if (!breakOut)
                {

                    Point2D p1 = new Point2D(polygon[i].X, polygon[i].Y);
                    Point2D p2 = new Point2D(polygon[(i + 1) % npol].X, polygon[(i + 1) % npol].Y);
                    // A nonzero edgeflag enables the boundary test. 1 reports a boundary point as
                    // inside, and any other nonzero value reports it as outside.
                    if (edgeflag != 0)
                    {
                        SingleItemBuffer<double> tval = new SingleItemBuffer<double>();
                        if (Geometer.isPointOnInfiniteLine(testPoint, tval, p1, p2,
                                                  myeps)
                        && 0 <= tval.Value && tval.Value <= 1)
                        {
                            inside_poly = edgeflag == 1 ? 1 : 0;
                            breakOut = true;
                        }
                    }

                    if (!breakOut)
                    {
                        // A horizontal ray is cast to the left (xInt < testPoint.X), and crossings
                        // are counted. Edges whose p2 lies exactly on the ray's row go to the
                        // vertex handling below, so a vertex on the ray is never counted twice.
                        if (testPoint.Y != p2.Y)
                        {
                            // Swapping makes p1 the upper end, so the strict test below can skip
                            // edges that only touch the row.
                            if (p2.Y > p1.Y)
                            {
                                Point2D temp = p1;
                                p1 = p2;
                                p2 = temp;
                            }

                            if ((testPoint.Y > p2.Y) && (testPoint.Y < p1.Y))
                            {
                                double xInt = (p1.Y - p2.Y == 0.0) ? p1.X : p1.X - (p1.X - p2.X) * (p1.Y - testPoint.Y) / (p1.Y - p2.Y);

                                if (xInt < testPoint.X)
                                {
                                    ++inside_poly;
                                }
                            }
                        }
                        else if (p2.X < testPoint.X)
                        {
                            // This is a horizontal edge on the ray's row. It counts only if the
                            // test point lies strictly between its ends.
                            if (p1.Y == p2.Y)
                            {
                                if ((p1.X > testPoint.X && p2.X < testPoint.X) ||
                                (p1.X < testPoint.X && p2.X > testPoint.X))
                                {
                                    ++inside_poly;
                                }
                            }
                            else
                            {
                                // Vertex p2 lies on the ray to the left. This walks forward to the
                                // next vertex off the ray's row and counts one crossing only if
                                // the boundary passes from one side of the row to the other.
                                // max_loop bounds the wrap-around to two passes over the polygon.
                                int first = i;
                                const int max_loop = 2;
                                int i_loop = 0;
                                while (i_loop < max_loop)
                                {
                                    if ((first) >= npol - 1)
                                    {
                                        first = -1;
                                        ++i_loop;
                                    }

                                    int second = first + 1;

                                    // first + 2 is the vertex after p2 on the first pass.
                                    double yInt = polygon[(second + 1) % npol].Y;
                                    if (yInt != testPoint.Y)
                                    {

                                        if (!(((p1.Y > testPoint.Y) && (yInt < testPoint.Y)) ||
                                        ((p1.Y < testPoint.Y) && (testPoint.Y < yInt))))
                                        {
                                            break;
                                        }

                                        ++inside_poly;
                                        break;
                                    }

                                    ++first;

                                }
                            }
                        }
                    }
                }
            }
            return (inside_poly % 2 != 0);

        }

        public static bool CanLinesIntersect(Point2D p1, Point2D p2, Point2D p3, Point2D p4, out double t, out double s)
        {
            t = double.NaN;
            s = double.NaN;

            // This is a cheap bounding-box rejection done before any division.
            if (p1.X < p3.X && p1.X < p4.X && p2.X < p3.X && p2.X < p4.X)
            {
                return false;
            }
            if (p1.X > p3.X && p1.X > p4.X && p2.X > p3.X && p2.X > p4.X)
            {
                return false;
            }
            if (p1.Y < p3.Y && p1.Y < p4.Y && p2.Y < p3.Y && p2.Y < p4.Y)
            {
                return false;
            }
            if (p1.Y > p3.Y && p1.Y > p4.Y && p2.Y > p3.Y && p2.Y > p4.Y)
            {
                return false;
            }

            //* Calculate distances in each direction 
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            double ex = p4.X - p3.X;
            double ey = p4.Y - p3.Y;
            double fx = p3.X - p1.X;
            double fy = p3.Y - p1.Y;

            double det = dx * ey - dy * ex;
            // Parallel or collinear segments, including overlapping ones, return false.
            if (Math.Abs(det) > 0.000001)
            {
                t = (fx * ey - fy * ex) / det;
                if (t < -0.000001)
                {
                    return false;
                }
                if (t > 1.0000001)
                {
                    return false;
                }
                s = (fx * dy - fy * dx) / det;
                if (s < -0.000001)
                {
                    return false;
                }
                if (s > 1.0000001)
                {
                    return false;
                }
            }
            else //parallel lines
            {
                return false;
            }

            // Snapping is asymmetric: within 1e-6 of 0, but within 1e-5 of 1. For example, t =
            // 0.999995 becomes 1.
            if (t < 0.000001) t = 0;
            if (t > 0.99999) t = 1;
            if (s < 0.000001) s = 0;
            if (s > 0.99999) s = 1;

            return true;
        }


        public static bool DoLinesIntersectIncludeEnds(Point2D p1, Point2D p2,
        Point2D p3, Point2D p4, out bool hit_ends)
        {
            double s;
            double t;
            bool cross = false;

            hit_ends = false;
            if (CanLinesIntersect(p1, p2, p3, p4, out t, out s))
            {
                if (t >= 0 && t <= 1 && s >= 0 && s <= 1)
                {
                    cross = true;
                    // hit_ends is set only when the segments meet end to end. The snapping in
                    // CanLinesIntersect makes the exact comparisons here work.
                    if ((0 == s) && (0 == t)) hit_ends = true;
                    if ((1 == s) && (0 == t)) hit_ends = true;
                    if ((0 == s) && (1 == t)) hit_ends = true;
                    if ((1 == s) && (1 == t)) hit_ends = true;
                }
            }
            return (cross);
        }

        /// <summary>
        /// This is awful function for one of numerous reasons as packaged, and should not be used
        /// </summary>
        public static bool CanAnyPolylinesIntersectPolygon(List<Point3D[]> polylineList, List<Point3D[]> polygonList,
                                                              out List<IList<Point3D>> endPoints,
                                                              out List<ePolylinePolygonIntersectionType>
                                                                  intersectionTypePerPolyline)
        {
            endPoints = new List<IList<Point3D>>();
            intersectionTypePerPolyline = new List<ePolylinePolygonIntersectionType>();

            foreach (var polyline in polylineList)
            {
                var intersectionPoints = new List<Point3D>();
                var numseg = polyline.Length;
                // A polyline of one point has no segments and is marked NONE.
                for (int i = 0; i < numseg - 1; i++)
                {
                    bool intersects = false;
                    foreach (var polygon in polygonList)
                    {
                        // Polygons with fewer than 3 points are skipped.
                        if (polygon.Length > 2)
                        {
                            for (int j = 0; j < polygon.Length; j++)
                            {
                                // Only X and Y are used; Z is ignored.
                                var p1_x = polygon[j].X;
                                var p1_y = polygon[j].Y;
                                var p2_x = polygon[(j + 1) % polygon.Length].X;
                                var p2_y = polygon[(j + 1) % polygon.Length].Y;
                                var TT = new SingleItemBuffer<double>();
                                var x = new SingleItemBuffer<double>();
                                var y = new SingleItemBuffer<double>();
                                var SS = new SingleItemBuffer<double>();
                                if (LineIntersection(polyline[i].X, polyline[i].Y, polyline[i + 1].X, polyline[i + 1].Y, p1_x, p1_y, p2_x, p2_y, x, y, TT, 0, SS, LineType.LineSegment) == 1)
                                    intersects = true;
                            }
                        }
                    }
                    if (intersects)
                    {
                        intersectionPoints.Add(polyline[i]);
                        intersectionPoints.Add(polyline[i + 1]);
                    }
                }

                if (intersectionPoints.Count > 0)
                {
                    // Each crossing segment adds both of its endpoints, so Count / 2 is the number
                    // of crossing segments. BOTH means every segment crossed.
                    intersectionTypePerPolyline.Add((intersectionPoints.Count / 2 == numseg - 1) ? ePolylinePolygonIntersectionType.POLYLINE_INTERSECTION_TOTAL : ePolylinePolygonIntersectionType.POLYLINE_INTERSECTION_PARTIAL);
                    // endPoints gets an entry only for polylines that cross, so its indexes don't
                    // line up with intersectionTypePerPolyline.
                    endPoints.Add(intersectionPoints);
                }
                else
                {
                    intersectionTypePerPolyline.Add(ePolylinePolygonIntersectionType.POLYLINE_INTERSECTION_NONE);
                }
            }

            return intersectionTypePerPolyline.Any(it =>
                           it != ePolylinePolygonIntersectionType.POLYLINE_INTERSECTION_NONE);
        }



        //this test doesn't cover the instance where a polygon twice covers another polygon. 
        public static bool DoPolygonsIntersect(IList<Point2D> p1, IList<Point2D> p2)
        {
            bool retval = false;
            //first check for any instances of the points on one polygon being inside the other polygon.
            for (int i = 0; i < p1.Count; ++i)
            {
                // A vertex on the other polygon's boundary counts, because edgeflag is 1.
                if (Geometer.InsidePolygon(p1[i], p2, 1, 0))
                {
                    retval = true;
                    break;
                }
            }
            if (!retval)
            {
                for (int i = 0; i < p2.Count; ++i)
                {
                    if (Geometer.InsidePolygon(p2[i], p1, 1, 0))
                    {
                        retval = true;
                        break;
                    }
                }
            }
            if (!retval)
            {
                bool edgeflag;
                // Edge crossings catch overlaps where neither polygon has a vertex inside the
                // other. The break leaves only the inner loop, but retval stays true.
                for (int i = 0; i < p1.Count; ++i)
                {
                    for (int j = 0; j < p2.Count; ++j)
                    {
                        if (Geometer.DoLinesIntersectIncludeEnds(p1[i], p1[(i + 1) % p1.Count], p2[j], p2[(j + 1) % p2.Count], out edgeflag))
                        {
                            retval = true;
                            break;
                        }
                    }
                }
            }

            return retval;
        }






        //Eyeshot has other objects for rotation computations (namely Geometry.Transformation).  In many cases however, we only care about the angles between two directions- this is the most naïve implementation.
        public static double getRotationAngle(Vector3D fromOrientation, Vector3D toOrientation)
        {
            // The result is in radians, in [0, pi]; for example, (1,0,0) and (0,1,0) give pi/2. A
            // zero-length vector gives NaN, and so does a rounded ratio just above 1.
            return (Math.Acos(Vector3D.Dot(fromOrientation, toOrientation) / (fromOrientation.Length * toOrientation.Length)));
        }






        /// <summary>
        /// return "!IsOpenSurface(e)
        /// or more instructively:
        /// Returns true unless e is a Region or an open mesh/solid/brep/surface.
        /// </summary>
        /// <param name="e"></param>
        public static bool IsVolume(this Entity e)
        {
            return !IsOpenSurface(e);
        }


        /// <summary>
        /// Returns true if e is a curve.
        /// </summary>
        /// <param name="e"></param>
        public static bool IsContour(Entity e)
        {
            return e is ICurve;
        }

        /// <summary>
        /// Returns true if e is a Region, or an open mesh/solid/brep/surface.
        /// </summary>
        public static bool IsOpenSurface(Entity e)
        {
            // Entity types not listed here are never open, so IsVolume returns true for curves and
            // other types.
            if (e is Region)
            {
                return true;
            }
            else if (e is Mesh)
            {
                if (!(e as Mesh).IsClosed)
                {
                    return true;
                }
            }
            else if (e is Solid)
            {
                if (!(e as Solid).IsClosed)
                {
                    return true;
                }
            }
            else if (e is Brep)
            {
                if (!(e as Brep).IsClosed)
                {
                    return true;
                }
            }
            else if (e is Surface)
            {
                // A surface is open unless it is closed in both U and V.
                if (!(e as Surface).IsClosedU || !(e as Surface).IsClosedV)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether all triangles of the Mesh in question are
        /// co-planar (always true if the surface in question is Single Plane,
        /// and co-planar to specified tolerance</summary>
        /// <param name="e">The entity to detect single plane-ness to co-planer tolerance</param>
        /// <param name="pln">out: Best-estimate for the plane</param>
        /// <returns>true iff the surface is open and all triangles are co-planar
        /// to within tolerance. </returns>
        public static bool IsOpenSurfacePlanar(Entity e, out Plane pln)
        {
            pln = null;
            // A closed entity returns false with pln null.
            if (!IsOpenSurface(e))
                return false;

            Mesh m = ConvertToMesh(e);

            if (m == null)
                return false;

            List<ICurve> boundaries = getBoundingCurves(m);

            if (boundaries.Count() <= 0)
                return false; // Shouldn't happen

            // The tolerance and the plane both come from the first boundary, and every other
            // boundary is tested against that plane.
            double tol = getTolerance(boundaries.First());

            bool coplanar = boundaries.First().IsPlanar(tol,
                                               out pln); //pln will be set here
            for (int i = 1; i < boundaries.Count(); i++)
            {
                // pln is valid only when true is returned.
                if (!coplanar)
                    break;
                coplanar &= boundaries[i].IsInPlane(pln, tol);
            }

            return coplanar;
        }

        /// <summary>
        /// Determines whether all triangles of the surface in question are
        /// co-planar (always true given that single plane surface is tested,
        /// and checked to make sure it's a surface.
        /// </summary>
        /// <param name="e">surface entity</param>
        /// <returns>true iff all triangles are co-planar to within tolerance.</returns>
        public static bool IsOpenSurfacePlanar(Entity e)
        {
            Plane tmp_pln = null; //wantonly discarded 'return' argument
            return IsOpenSurfacePlanar(e, out tmp_pln);
        }
    }

}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace EntityOperators
{
    using devDept.Eyeshot;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using System.Windows.Forms;
    using static CustomVector;
    using Point = System.Drawing.Point;

    /// <summary>
    /// Cursor snapping helpers. Screen positions come in as WinForms coordinates (origin top-left)
    /// and are flipped with Height - Y before being compared with WorldToScreen output, whose
    /// origin is bottom-left.
    /// </summary>
    public static class Guide
    {
        /// <summary>
        /// Absolute tolerance used for parallel checks and for deciding whether two lines actually
        /// meet. It is not scaled to model size, so huge or tiny models may need a different value.
        /// </summary>
        public const double GUIDE_EPSILON = 2.220446049250313E-13d;
        /// <summary>
        /// Compares a world point and an already flipped screen point in pixels. When any input is
        /// null, d stays double.MaxValue, so callers that keep a minimum distance never pick it.
        /// </summary>
        private static bool points_look_close_in_2D(Model vl, Point3D pt3d, Point2D pt2d, double tol, out double d)
        {
            d = double.MaxValue;
            if (vl == null || pt3d == null || pt2d == null) return false;
            d = CustomVector.AbsDist(vl.Viewports[vl.ActiveViewportIndex].WorldToScreen(pt3d), pt2d);
            return d < tol;
        }
        /// <summary>
        /// Finds the closest points between the two infinite lines through the segments, using the
        /// standard closest-point solution for lines P0 + t*dir. The returned point lies on edge,
        /// and its distance is measured to the closest point on adjacent. When the lines are
        /// parallel, the denominator adjacentDotAdjacent*edgeDotEdge - adjacentDotEdge*adjacentDotEdge
        /// is 0, so edgeParam and adjacentParam become NaN or infinity and the distance does too.
        /// Callers filter those out.
        /// </summary>
        public static void ClosestPointBetweenVectors(Segment3D edge, Segment3D adjacent, out PointDistance pt_d, out bool on_segment, int id = -1)
        {
            pt_d = null;
            on_segment = false;
            if (edge != null && adjacent != null)
            {
                Vector3D adjacentDir = new Vector3D(adjacent.P0, adjacent.P1);
                Vector3D edgeDir = new Vector3D(edge.P0, edge.P1);
                Vector3D v = new Vector3D(edge.P0, adjacent.P0);
                double adjacentDotAdjacent = Vector3D.Dot(adjacentDir, adjacentDir);
                double adjacentDotEdge = Vector3D.Dot(adjacentDir, edgeDir);
                double edgeDotEdge = Vector3D.Dot(edgeDir, edgeDir);
                double adjacentDotOffset = Vector3D.Dot(adjacentDir, v);
                double edgeDotOffset = Vector3D.Dot(edgeDir, v);
                // edgeParam is the parameter along edge: 0 gives P0 and 1 gives P1. For example,
                // edge (0,0,0)-(2,0,0) and a pick ray crossing x=1 give edgeParam = 0.5.
                double edgeParam = (adjacentDotAdjacent * edgeDotOffset - adjacentDotEdge * adjacentDotOffset) / (adjacentDotAdjacent * edgeDotEdge - adjacentDotEdge * adjacentDotEdge);
                Point3D p = edge.P0 + edgeDir * edgeParam;
                double adjacentParam = (adjacentDotEdge * edgeDotOffset - edgeDotEdge * adjacentDotOffset) / (adjacentDotAdjacent * edgeDotEdge - adjacentDotEdge * adjacentDotEdge);
                Point3D p2 = adjacent.P0 + adjacentDir * adjacentParam;
                double dist = new Vector3D(p, p2).Length;
                pt_d = new PointDistance(p, dist) { ID = id };
                // Only edge's parameter is checked. The pick ray counts as unbounded, so how far
                // along it the point lies does not matter.
                on_segment = (edgeParam >= 0.0 && edgeParam <= 1.0);
            }
        }
        public static void MousePointToSegment3D(Model vl, Point pt, out Segment3D seg)
        {
            seg = null;
            MousePointToPoint3Ds(vl, pt, out Point3D a, out Point3D b);
            if(a != null && b!=null) seg = new Segment3D(a,b);
        }
        public static void MousePointToLine(Model vl, Point pt, out Line l)
        {
            l = null;
            MousePointToPoint3Ds(vl, pt, out Point3D a, out Point3D b);
            if (a != null && b != null) l = new Line(a, b);
        }
        /// <summary>
        /// Builds the pick ray through the cursor. a lies on the camera near plane and b on the far
        /// plane, so a always comes before b along the view direction.
        /// </summary>
        public static void MousePointToPoint3Ds(Model vl, Point pt, out Point3D a, out Point3D b)
        {
            a = null;
            b = null;
            if (vl == null) return;
            Viewport viewport = vl.Viewports[vl.ActiveViewportIndex];
            viewport.ScreenToPlane(pt, viewport.Camera.NearPlane, out a);
            viewport.ScreenToPlane(pt, viewport.Camera.FarPlane, out b);
        }
        /// <summary>
        /// Returns one candidate per edge, with ID set to the edge's index in input, so a later
        /// pick can be mapped back. The distance is in world units between the edge and the pick
        /// ray, not in pixels.
        /// </summary>
        public static void PointToICurveEstimate(Model v, Point mouse, IList<Segment3D> input, bool requires_on_segment_criterium, out List<PointDistance> pt_d)
        {
            pt_d = null;
            if (v == null || input == null || input.Count == 0)
                return;
            MousePointToSegment3D(v, mouse, out Segment3D segment);
            if (segment == null)
                return;
            pt_d = new List<PointDistance>();
            for (int i = 0; i < input.Count; i++)
            {
                ClosestPointBetweenVectors(input[i], segment, out PointDistance pd, out bool on_segment, i);
                if (!requires_on_segment_criterium || on_segment)
                {
                    // Parallel edge and ray give NaN or infinite distances. Those must be dropped
                    // here, because a NaN compares false and would never win the minimum but could
                    // still slip into the list.
                    if (pd != null && !double.IsNaN(pd.Distance) && !double.IsInfinity(pd.Distance))
                        pt_d.Add(pd);
                }
            }
        }
        /// <summary>
        /// Vertex variant: each point is measured to the nearest point of the bounded near-far ray
        /// segment. The point stored is the vertex itself, not its projection on the ray.
        /// </summary>
        public static void PointToICurveEstimate(Model v, Point mouse, IList<Point3D> input, out List<PointDistance> pt_d)
        {
            pt_d = null;
            if (v == null || input == null || input.Count == 0) return;
            MousePointToSegment3D(v, mouse, out Segment3D segment);
            if (segment == null) return;
            pt_d = new List<PointDistance>();
            for (int i = 0; i < input.Count; i++)
            {
                Point3D p = input[i];
                Point3D pi = segment.PointAt(segment.ClosestPointTo(p));
                if (pi != null)
                {
                    PointDistance pd = new PointDistance(p, pi.DistanceTo(p)) { ID = i };
                    pt_d.Add(pd);
                }
            }
        }
        public static bool ProcessGuides(Model viewport, Point pt2d, IList<Point3D> guides, double display_limit, double valid_range, ref Point3D pt3d, ref int found, ref Point3D end_pt)
        {
            PointToICurveEstimate(viewport, pt2d, guides, out List<PointDistance> pt_d);
            return find_min_pd(pt_d, viewport, pt2d, display_limit, valid_range, ref pt3d, ref found, ref end_pt);
        }
        public class PointDistance
        {
            public Point3D Point;
            public double Distance;
            public int ID;
            public PointDistance(Point3D pt, double distance)
            {
                Point = pt;
                Distance = distance;
                ID = -1;
            }
        }
        public const double SCALAR_FOR_INTERSECTION_TOLERANCE = 5d;
        public const double INTERSECTION_TOLERANCE_FOR_2D = 2d;

        public static bool ProcessGuides(Model viewport, Point pt2d, IList<Segment3D> guides, double display_limit, double valid_range, bool requires_on_segment_criterium, ref Point3D pt3d, ref int found, ref Point3D end_pt)
        {
            PointToICurveEstimate(viewport, pt2d, guides, requires_on_segment_criterium, out List<PointDistance> pt_d);
            return find_min_pd(pt_d, viewport, pt2d, display_limit, valid_range, ref pt3d, ref found, ref end_pt);
        }
        /// <summary>
        /// Picks the candidate with the smallest world distance to the ray, then judges it by its
        /// on-screen pixel distance to the cursor. display_limit only updates found and end_pt, for
        /// example to show a hint, while valid_range controls pt3d and the return value. found and
        /// end_pt keep their old values when the pick is out of range.
        /// </summary>
        private static bool find_min_pd(List<PointDistance> pt_d, Model viewport, Point pt2d, double display_limit, double valid_range, ref Point3D pt3d, ref int found, ref Point3D end_pt)
        {
            if (pt_d == null || pt_d.Count == 0)
                return false;
            PointDistance selected = null;
            double minimal = double.MaxValue;
            for (int i = 0; i < pt_d.Count; i++)
            {
                if (minimal > pt_d[i].Distance)
                {
                    minimal = pt_d[i].Distance;
                    selected = pt_d[i];
                }
            }
            if (selected == null)
                return false;
            // Flips Y so the cursor matches WorldToScreen's bottom-left origin.
            Point2D ptt = new Point2D(pt2d.X, viewport.Size.Height - pt2d.Y);
            Point3D vertex = viewport.Viewports[viewport.ActiveViewportIndex].WorldToScreen(selected.Point);
            double dist = CustomVector.AbsDist(ptt, vertex);
            if (dist < display_limit)
            {
                found = selected.ID;
                end_pt = (Point3D)(selected.Point as Point2D).Clone();
            }
            bool result = false;
            if (dist < valid_range)
            {
                pt3d = (Point3D)(selected.Point as Point2D).Clone();
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Shows a guide within five times the snap tolerance but snaps only within tol. With tol =
        /// 10 px, the guide shows up to 50 px away and snaps below 10 px. Edges are treated as
        /// infinite lines here (false), so extensions can be snapped.
        /// </summary>
        public static bool NearestGuide(Model viewport, IList<Segment3D> guides, Point pt2d, double tol, ref Point3D pt3d, ref int index, ref Point3D end_pt)
        {
            double display_limit = tol * Guide.SCALAR_FOR_EXTENSION_DISPLAY_TOLERANCE;
            Point3D local_out = null;
            bool found = Guide.ProcessGuides(viewport, pt2d, guides, display_limit, tol, false, ref local_out, ref index, ref end_pt);
            if (found)
            {
                pt3d = (Point3D)(local_out as Point2D).Clone();
            }
            return found;
        }
        public const double SCALAR_FOR_EXTENSION_DISPLAY_TOLERANCE = 5d;

        public static bool NearestGuide(Model vl, IList<Point3D> gs, Point pt2d, double tol, ref Point3D pt3d, ref int index, ref Point3D end_pt)
        {
            double display_limit = tol * Guide.SCALAR_FOR_EXTENSION_DISPLAY_TOLERANCE;
            Point3D local_out = null;
            bool found = Guide.ProcessGuides(vl, pt2d, gs, display_limit, tol, ref local_out, ref index, ref end_pt);
            if (found)
            {
                pt3d = (Point3D)(local_out as Point2D).Clone();
            }
            return found;
        }
        /// <summary>
        /// Returns -1 when nothing lies within tol pixels. Display and snap use the same limit
        /// here, so index and hit_pt are set together.
        /// </summary>
        public static int NearestEdge(Model vl, IList<Segment3D> es, Point pt, bool requires_on_segment_criterium, double tol, out Point3D hit_pt)
        {
            hit_pt = null;
            int index = -1;
            Point3D end_pt = null;
            ProcessGuides(vl, pt, es, tol, tol, requires_on_segment_criterium, ref hit_pt, ref index, ref end_pt);
            return index;
        }
        public static int NearestVertex(Model vl, IList<Point3D> vs, Point pt, double tol, out Point3D hit_pt)
        {
            hit_pt = null;
            int index = -1;
            Point3D end_pt = null;
            ProcessGuides(vl, pt, vs, tol, tol, ref hit_pt, ref index, ref end_pt);
            return index;
        }
        /// <summary>
        /// Returns the crossing only if the two lines actually meet, meaning their closest points
        /// are within GUIDE_EPSILON. Skew or parallel lines give null.
        /// </summary>
        private static Point3D line_intersection(Point3D a0, Point3D a1, Point3D b0, Point3D b1)
        {

            Vector3D a = new Vector3D(a0, a1);
            Vector3D b = new Vector3D(b0, b1);
            Utility.Intersect3DLines(a0, a, b0, b, out double a_factor, out double b_factor, out Point3D ptmid);
            Point3D p = a0 + a * a_factor;
            Point3D q = b0 + b * b_factor;
            return (Point3D.Distance(p, q) < GUIDE_EPSILON && ptmid != null) ? ptmid : null;
        }
        /// <summary>
        /// Looks for where the line at primary crosses any other line, and keeps the crossing
        /// nearest the cursor on screen. adaptive_range is shrunk to the winning pixel distance, so
        /// a later snap test has to be closer to win. primary must be a valid index into lines.
        /// </summary>
        public static bool LineCrossing(Model viewport, ref int primary, ref int secondary, IList<Segment3D> lines, ref Point3D pt3d, Point2D pt2d, ref double adaptive_range)
        {
            if (primary == -1 || lines == null) return false;
            Tuple<Point3D, double, int> mytuple = new Tuple<Point3D, double, int>(null, double.MaxValue, -1);
            Segment3D primaryLine = lines[primary];
            for (int i = 0; i < lines.Count; i++)
            {
                if (primary == i) continue;
                Segment3D secondaryLine = lines[i];
                Point3D local_pt3d = line_intersection(primaryLine.P0, primaryLine.P1, secondaryLine.P0, secondaryLine.P1);
                if (local_pt3d == null) continue;
                // The flip uses viewport.Height here, while other places use Size.Height. Both
                // describe the same control height.
                Point2D pt = new Point2D(pt2d.X, viewport.Height - pt2d.Y);
                if (points_look_close_in_2D(viewport, local_pt3d, pt, adaptive_range, out double dist) && mytuple.Item2 > dist)
                    mytuple = new Tuple<Point3D, double, int>(local_pt3d, dist, i);
            }
            bool result = mytuple.Item3 != -1;
            if (result)
            {
                pt3d = (Point3D)(mytuple.Item1 as Point2D).Clone();
                adaptive_range = mytuple.Item2;
                secondary = mytuple.Item3;
            }
            return result;
        }
        /// <summary>
        /// Intersects the infinite line through the segment with the plane. s is the parameter
        /// along P0-&gt;P1, so 0 &lt;= s &lt;= 1 means the hit lies within the segment. A line
        /// parallel to the plane (|n·d| &lt;= GUIDE_EPSILON) returns false with s = 0.
        /// </summary>
        public static bool InfiniteLineIntersectingWithPlane(Plane plane, Segment3D segment, out Point3D pt, out double s)
        {
            pt = null;
            s = 0.0;
            if (plane != null && segment != null)
            {
                Vector3D lineVector = new Vector3D(segment.P0, segment.P1);
                Vector3D v2 = new Vector3D(plane.Origin, segment.P0);
                double denominator = Vector3D.Dot(plane.AxisZ, lineVector);
                double numerator = Vector3D.Dot(plane.AxisZ, v2);
                if (Math.Abs(denominator) > GUIDE_EPSILON)
                {
                    s = -1.0 * numerator / denominator;
                    pt = segment.P0 + s * lineVector;
                }
            }
            return (pt != null);
        }

        /// <summary>
        /// The segment is treated as an infinite line, so hits beyond its ends are accepted. On
        /// success valid_range becomes the pixel distance, for the same chaining as LineCrossing.
        /// </summary>
        public static bool SurfaceCrossing(Model viewport, Segment3D primary, ref Point3D pt3d, Point2D pt2d, Plane pln, ref double valid_range)
        {
            if (!InfiniteLineIntersectingWithPlane(pln, primary, out Point3D ipt, out double s))
                return false;
            Point2D pt = new Point2D(pt2d.X, viewport.Height - pt2d.Y);
            bool isClose = points_look_close_in_2D(viewport, ipt, pt, valid_range, out double dist);
            if (isClose)
            {
                pt3d = (Point3D)(ipt as Point2D).Clone();
                valid_range = dist;
            }
            return isClose;
        }
        /// <summary>
        /// Rounds the in-plane coordinates to the nearest multiple of step. For example, (7.4,
        /// -2.6) with step 5 gives (5, -5). step &lt;= 0 returns false. The result is built from
        /// the plane axes, so it assumes they are unit length.
        /// </summary>
        public static bool GetClosestGridVertex(Point3D input, Plane plane, double step, out Point3D pt)
        {
            bool found = false;
            pt = null;
            if (input != null && plane != null)
            {
                Point2D projected = plane.Project(input);
                if (projected != null && step > 0 )
                {
                    double x = (Math.Round(projected.X / step)) * step;
                    double y = (Math.Round(projected.Y / step)) * step;
                    pt = (x * plane.AxisX) + (y * plane.AxisY) + plane.Origin;
                    found = true;
                }
            }
            return found;
        }
        /// <summary>
        /// pt3d must already be a world position, for example a prior snap. It is only replaced
        /// when the nearest grid vertex shows up within valid_range pixels, which then shrinks to
        /// that distance.
        /// </summary>
        public static bool NearestViewportGridPoint(Model viewport, ref Point3D pt3d, Point pt2d, ref double valid_range)
        {
            Point3D grid_pt = null;
            bool isClose = false;
            if (viewport != null)
            {
                double dist = double.MaxValue;
                devDept.Eyeshot.Grid grid = viewport.Viewports[viewport.ActiveViewportIndex].Grid;
                if(GetClosestGridVertex(pt3d, grid.Plane, grid.Step, out grid_pt))
                    isClose = points_look_close_in_2D(viewport, grid_pt, new Point2D(pt2d.X, viewport.Size.Height - pt2d.Y), valid_range, out dist);
                if (isClose)
                {
                    valid_range = dist;
                    pt3d = (Point3D)(grid_pt as Point2D).Clone();
                }
            }
            return isClose;
        }

        /// <summary>
        /// With two_dimensional set, returns plane-local (u, v, 0) instead of the world point on
        /// the plane.
        /// </summary>
        public static Point3D ProjectedPoint3D(Plane plane, Point3D pt, bool two_dimensional = false)
        {
            Point3D pt_result = null;
            if(plane!=null && pt != null)
            {
                Point2D newpoint = plane.Project(pt);
                pt_result = two_dimensional? new Point3D(newpoint.X, newpoint.Y,0) : plane.PointAt(newpoint);
            }
            return pt_result;
        }
        public static List<Point3D> ProjectedPoint3Ds(this Plane plane, IList<Point3D> pts, bool two_dimensional = false)
        {
            List<Point3D> pts_result = null;
            if (plane != null && pts != null)
            {
                pts_result = new List<Point3D>();
                foreach (Point3D p in pts)
                {
                    Point3D pt = ProjectedPoint3D(plane, p, two_dimensional);
                    if (pt != null)
                        pts_result.Add(pt);
                }
            }
            return pts_result;
        }
        /// <summary>
        /// Null segments or endpoints are skipped, not kept, so the output can be shorter than sgs
        /// and indices may no longer match.
        /// </summary>
        public static List<Segment3D> ProjectedSegment3Ds(Plane plane, IList<Segment3D> sgs, bool two_dimensional = false)
        {
            if (plane == null|| sgs == null)
                return null;
            List<Segment3D> sgs_result = new List<Segment3D>();
            foreach (Segment3D seg in sgs.Where(sg => sg?.P0 != null && sg.P1 != null))
            {
                Point3D p0 = ProjectedPoint3D(plane, seg.P0, two_dimensional);
                Point3D p1 = ProjectedPoint3D(plane, seg.P1, two_dimensional);
                if (p0 != null && p1 != null)
                    sgs_result.Add(new Segment3D(p0, p1));
            }
            return sgs_result;
        }
        /// <summary>
        /// Builds the plane through the edge's tip that is normal to the edge, cuts it with plane,
        /// and returns the vector from the tip to the nearest point on that cut line. Returns null
        /// when the two planes do not meet, such as when the edge lies along plane's normal.
        /// </summary>
        public static Vector3D EdgeNormalToPlane(Vector3D edge, Plane plane)
        {
            Vector3D normalized = null;
            if (edge != null && plane != null && !edge.IsZero)
            {
                Plane edge_infinite_plane = new Plane(edge.AsPoint, edge);
                Plane.Intersection(plane, edge_infinite_plane, out Segment3D intersection);
                Point3D a = null;
                if (intersection != null)
                    a = intersection.PointAt(intersection.Project(edge.AsPoint));
                if(a != null)
                    normalized = new Vector3D(edge.AsPoint, a);
            }
            return normalized;
        }
        public static string OutputLabel(Vector3D input, Plane plane)
        {
            string result = null;
            if (plane == null)
                plane = Plane.XY;
            if (input != null)
            {
                // Normalizes the caller's vector in place, so the caller's instance is changed.
                input.Normalize();

                if (Vector3D.AreParallel(input, plane.AxisX)) result = "X(U) Axis";
                else if (Vector3D.AreParallel(input, plane.AxisY)) result = "Y(V) Axis";
                else if (Vector3D.AreParallel(input, plane.AxisZ)) result = "Z(W) Axis";
                else result = "Vector " + input.ToString();
            }
            return result;
        }
        /// <summary>
        /// globalOffset is added to each coordinate before formatting, so displayed values are in
        /// global, not model, coordinates.
        /// </summary>
        public static string ParsePoint(Point3D input, Vector3D globalOffset, int decimals = -1)
        {
            Vector3D globalOffsetCurrent = (globalOffset != null) ? globalOffset : Point3D.Origin.AsVector;
            return ((input != null) ? ParseCoordinates(input.X + globalOffsetCurrent.X, input.Y + globalOffsetCurrent.Y, input.Z + globalOffsetCurrent.Z, decimals) : "");
        }
        public static string ParseVector(Vector3D input, int decimals = -1)
        {
            return ((input != null) ? ParseCoordinates(input.X, input.Y, input.Z, decimals) : "");
        }
        /// <summary>
        /// A negative decimals value uses the default ToString. Both branches follow the current
        /// culture, so the separator may be a comma, which clashes with the ", " delimiter.
        /// </summary>
        private static string ParseCoordinates(double x, double y, double z, int decimals = -1)
        {
            string result = String.Empty;
            if (decimals >= 0)
            {
                string specifier = "F" + decimals.ToString();
                result = x.ToString(specifier) + ", " + y.ToString(specifier) + ", " + z.ToString(specifier);
            }
            else
            {
                result = x.ToString() + ", " + y.ToString() + ", " + z.ToString();
            }
            return result;
        }
        /// <summary>
        /// Keeps the origin but swaps in canonical axes when the normal is along ±X, ±Y or ±Z, so U
        /// and V always follow world axes. Otherwise the input is returned as it is, without a
        /// copy.
        /// </summary>
        public static Plane PlaneAlign(this Plane input)
        {
            Plane plane = input;
            if (input != null)
            {
                Point3D origin = input.Origin;
                Vector3D axisZ = input.AxisZ;
                Vector3D a = (-1.0 * axisZ);
                foreach (Plane alignedPlane in new Plane[]
                {
                    UV_Aligned_XY_Plane,
                    UV_Aligned_YZ_Plane,
                    UV_Aligned_ZX_Plane
                })
                {
                    if (Vector3D.AreCoincident(axisZ, alignedPlane.AxisZ) || Vector3D.AreCoincident(a, alignedPlane.AxisZ))
                    {
                        plane = new Plane(origin, alignedPlane.AxisX, alignedPlane.AxisY);
                        break;
                    }
                }
            }
            return plane;
        }
        public static Plane UV_Aligned_XY_Plane { get => new Plane(Point3D.Origin, Vector3D.AxisX, Vector3D.AxisY); }
        public static Plane UV_Aligned_YZ_Plane { get => new Plane(Point3D.Origin, Vector3D.AxisY, Vector3D.AxisZ); }
        /// <summary>
        /// Axis order X, Z gives a normal of X×Z = -Y, not +Y. PlaneAlign accepts either sign.
        /// </summary>
        public static Plane UV_Aligned_ZX_Plane { get => new Plane(Point3D.Origin, Vector3D.AxisX, Vector3D.AxisZ); }
        /// <summary>
        /// Snaps a direction onto a world axis when it is parallel to one. An opposite direction
        /// also collapses to the positive axis, so the sign is lost. Otherwise it returns a
        /// normalized copy.
        /// </summary>
        public static Vector3D DirectionAlign(this Vector3D input)
        {
            Vector3D result = null;
            if (input != null)
            {
                result = (Vector3D)input.Clone();
                result.Normalize();
                foreach (Vector3D checker in new Vector3D[]
                {
                    Vector3D.AxisX,
                    Vector3D.AxisY,
                    Vector3D.AxisZ
                })
                {
                    if (Vector3D.AreParallel(input, checker))
                    {
                        result = checker;
                        break;
                    }
                }
            }
            return result;
        }
    }
}

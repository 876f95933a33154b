/*
 * Supplies static planar geometry routines over WPF Point values: tolerant comparisons, polygon
 * orientation, point-to-line distance, point-in-polygon tests, segment and edge intersection,
 * polyline clipping and boundary simplification. The intersection code is layered.
 * ClipPolylineInRegion densifies a polyline through LineSegmentAndPolylineIntersections, which
 * calls LineSegmentsIntersection, which relies on IsPointOnLine and PointToLineDistance; it then
 * keeps pieces by testing their midpoints with IsPointInRegion. SimplifyBoundaries runs
 * FindCoincidentVertices and then DouglasPeuckerSimplification on each loop. All three share a
 * list of keep flags indexed like the loop's points. No state is shared between calls beyond the
 * constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using devDept.Geometry;

namespace LORRAVIA
{
    public class Geometry2DHelper
    {
        #region Helper Functions 帮助函数
        /// <summary>
        /// A tight tolerance, about the square root of double machine epsilon. EdgeInteraction uses
        /// it to decide that both ends of the second edge lie on the first edge's line, and as
        /// slack in its interval and bounding-box tests; most other comparisons use
        /// DISTANCE_TOLERANCE.
        /// </summary>
        public const double SQRT_EPSILON = 1.49012e-08;
        /// <summary>
        /// The default coordinate tolerance for point equality, collinearity and ordering tests.
        /// IsPointInRegion, IsPointOnTopOfBoundary, EdgeInteraction and FindCoincidentVertices use
        /// it directly instead of their epsilon parameters.
        /// </summary>
        public const double DISTANCE_TOLERANCE = 1e-5;

        /// <summary>
        /// Feeds SimplifyBoundaries' default percentage of points to keep, max(100 / count * 30,
        /// 20). A 60-point loop keeps 50 percent, a 200-point loop falls to the 20 percent floor,
        /// and a loop of 30 or fewer points gets 100 percent or more.
        /// </summary>
        public const int BOUNDARY_SIMPLIFY_MIN = 30;

        /// <summary>
        /// 判定二维多边形边点是否为顺时针
        /// </summary>
        /// <param name="boundary">多边形边界</param>
        /// <returns>点的顺序是否为顺时针（是，true; 否，false)</returns>
        public static bool is_clock_wise(List<Point> boundary)
        {
            //多边形边点个数
            int last_point_index = boundary.Count - 1;
            // An empty list counts as not clockwise.
            if (last_point_index < 0)
                return false;

            //计算是否是顺时针
            double area = 0;
            // Sums (x_prev - x_i)(y_prev + y_i) over every edge, including the wrap from the last
            // point back to the first. This gives twice the signed area, positive for
            // counterclockwise order with the y axis pointing up. For (0,0),(1,0),(1,1),(0,1) only
            // the edge (1,1)->(0,1) contributes, giving 2, so the result is false. A zero sum,
            // from collinear or repeated points, returns true. A closing point repeated at the end
            // only adds a zero-length edge, so open and closed lists give the same answer.
            for (int i = 0; i <= last_point_index; i++)
            {
                //前一个和当前点
                var current_prev_index = i > 0 ? i - 1 : last_point_index;
                Point prev_point = boundary.ElementAt<Point>(current_prev_index);
                Point point = boundary.ElementAt<Point>(i);
                area += (prev_point.X - point.X) * (prev_point.Y + point.Y);
            }
            if (area > 0)
                return false;
            else
                return true;
        }
        /// <summary>
        /// 计算点到线段所在直线的距离
        /// </summary>
        /// <param name="point">测试点信息</param>
        /// <param name="edge">线段信息</param>
        /// <param name="projectionPoint">投影点</param>
        /// <returns></returns>
        public static double PointToLineDistance(Point point, Tuple<Point, Point> edge, out Point projectionPoint)
        {
            //线段起止点
            var vertex1 = edge.Item1;
            var vertex2 = edge.Item2;
            //投影点初始化
            projectionPoint = new Point();

            //求两个端点距离
            double dist_edge = Math.Pow(vertex1.X - vertex2.X, 2) + Math.Pow(vertex1.Y - vertex2.Y, 2);

            //线段长度如果为0，那么返回到端点的距离
            if (dist_edge == 0)
            {
                // dist_edge is the squared length, which the coefficient divides by directly, so
                // no square root is needed. When it is exactly zero the edge has no direction, so
                // the distance falls back to the distance to that single point, which is also
                // returned as the projection.
                projectionPoint = vertex2;
                return Distance(point, vertex2);
            }

            //计算投影系数
            double coefficient = ((point.X - vertex1.X) * (vertex2.X - vertex1.X) + (point.Y - vertex1.Y) * (vertex2.Y - vertex1.Y)) / dist_edge;

            //计算投影点
            projectionPoint = new Point
            {
                X = vertex1.X + coefficient * (vertex2.X - vertex1.X),
                Y = vertex1.Y + coefficient * (vertex2.Y - vertex1.Y)
            };

            // The coefficient is not clamped to 0..1, so the projection can fall beyond either
            // end, and the result is the distance to the infinite line rather than to the segment.
            // For edge (0,0)-(2,0) and point (3,1): coefficient (3*2)/4 = 1.5, projection (3,0),
            // distance 1.
            return Distance(point, projectionPoint);
        }
        /// <summary>
        /// 检测三点是否共线
        /// </summary>
        /// <param name="point1">点1</param>
        /// <param name="point2">点2</param>
        /// <param name="point3">点3</param>
        /// <returns></returns>
        public static bool AreThreePointsOnOneLine(Point point1, Point point2, Point point3)
        {
            //特殊情况处理，当两点x轴坐标一致时，就直接判断是否共线，不在进行数学计算
            if (point1.X == point2.X && point2.X == point3.X)
                return true;
            // These X tests use exact equality, not the tolerance. Three equal X values mean a
            // vertical line and pass; exactly two equal X values return false before any distance
            // is measured. Otherwise point1 is measured against the infinite line through point2
            // and point3, so it may lie outside that pair's span: (5,5) with (0,0) and (1,1) gives
            // distance 0 and returns true.
            if (point1.X == point2.X || point2.X == point3.X)
                return false;
            //投影点
            Point projectionPoint;

            //计算第一个点到另外两个点构成的线段的距离
            if (PointToLineDistance(point1, Tuple.Create(point2, point3),out projectionPoint)<DISTANCE_TOLERANCE)
                return true;
            return false;
        }
        /// <summary>
        /// 判断点是否在线段上
        /// </summary>
        /// <param name="point">点坐标</param>
        /// <param name="v1">线段起始点</param>
        /// <param name="v2">线段终止点</param>
        /// <param name="epsilon">点误差范围</param>
        /// <returns></returns>
        public static PointOnLine IsPointOnLine(Point point, Point v1, Point v2, double epsilon = 1e-5)
        {
            // Classifies the point against v1-v2 in two steps. First its distance to the devDept
            // segment must be under epsilon. Then the value from Segment2D.Project, treated as a
            // fraction along v1 to v2 (0 at v1, 1 at v2), picks the case.
            Segment2D seg = new Segment2D(v1.X, v1.Y, v2.X, v2.Y);
            Point2D p0 = new Point2D(point.X, point.Y);

            if (p0.DistanceTo(seg) < epsilon)
            {
                var ratio = seg.Project(p0);
                // The same epsilon is applied to this fraction as to the distance, so the endpoint
                // band grows with segment length. Fractions within epsilon of 0 or 1 are
                // endpoints. Those strictly between, by more than epsilon, are interior. Anything
                // else is reported as on the extended line.
                if (Equals(ratio, 0.0, epsilon) || Equals(ratio, 1.0, epsilon))
                    return PointOnLine.OnLineEnding;

                if (Greater(ratio, 0.0, epsilon) && Smaller(ratio, 1.0, epsilon))
                    return PointOnLine.OnLineSegment;

                return PointOnLine.OnInfinityLine;
            }
            // The point lies farther than epsilon from the segment.
            return PointOnLine.NotOnLine;
        }

        /// <summary>
        /// 判断点是否在区域内，采用射线与多边形交点数量来判定
        /// </summary>
        /// <param name="point">点坐标</param>
        /// <param name="boundary">边界</param>
        /// <returns>在区域内，返回1；在边界上，返回0；外部返回-1</returns>
        public static int IsPointInRegion(Point point, Point[] boundary)
        {

            //交点数量，分别存储左侧和右侧数量
            int numN = 0, numP = 0;
            //遍历多边形的所有顶点数据进行计算
            for (int i = 0; i < boundary.Length - 1; i++)
            {
                //遍历一条线段
                var vertex1 = boundary[i];
                // Edges are consecutive pairs without wrapping, so the polygon is closed only if
                // the array repeats its first point at the end. The test runs along the vertical
                // line through the point. numN collects edges crossing that line above the point
                // and numP those crossing below, each signed by whether the edge runs right (+) or
                // left (-). The point is inside only when both sums end nonzero.
                var vertex2 = boundary[i + 1];
                //多边形边部分
                if (vertex1.X - point.X > DISTANCE_TOLERANCE && vertex2.X - point.X > -DISTANCE_TOLERANCE)
                {
                    // Skips an edge when its first vertex lies right of point.X by more than the
                    // tolerance and its second vertex is not left of point.X by more than the
                    // tolerance.
                    continue;
                }
                else if (point.X - vertex1.X > DISTANCE_TOLERANCE && point.X - vertex2.X > DISTANCE_TOLERANCE)
                {
                    // Skips an edge lying entirely left of point.X.
                    continue;
                }
                else if (Equals(vertex1.X, point.X, DISTANCE_TOLERANCE) && Equals(vertex2.X, point.X, DISTANCE_TOLERANCE))
                {
                    // An edge that is vertical at point.X decides the result only when the point
                    // lies within its Y span, whichever way the edge runs; otherwise it
                    // contributes nothing.
                    if (vertex1.Y - point.Y > -DISTANCE_TOLERANCE && point.Y - vertex2.Y > -DISTANCE_TOLERANCE)
                    {
                        //在边上
                        return 0;
                    }
                    else if (point.Y - vertex1.Y > -DISTANCE_TOLERANCE && vertex2.Y - point.Y > -DISTANCE_TOLERANCE)
                    {
                        //在边上
                        return 0;
                    }
                }
                //多边形边不是垂直于X轴
                else
                {
                    //根据两个端点的坐标计算方程 Y=kX+b
                    double k = (vertex1.Y - vertex2.Y) / (vertex1.X - vertex2.X);
                    // The edge spans point.X and is not vertical there, so y_on_edge is the edge's
                    // height on the vertical line through the point.
                    double b = vertex1.Y - k * vertex1.X;
                    //边的y坐标
                    double y_on_edge = k * point.X + b;

                    #region 计算射线与边的交点数量
                    //射线经过多边形边的端点
                    int numOnline = 0;
                    // A crossing at an edge endpoint counts 1 instead of 2, so two edges meeting
                    // at a vertex on this vertical line can add up to one full crossing of 2.
                    if (Equals(vertex1.X, point.X, DISTANCE_TOLERANCE) || Equals(vertex2.X, point.X, DISTANCE_TOLERANCE))
                        numOnline = 1;
                    else
                        numOnline = 2;
                    //射线从左往右遍历根据多边形边的方向进行加减
                    if (vertex1.X - vertex2.X > DISTANCE_TOLERANCE)
                    {
                        // For an edge running right to left, subtract from numN if the edge is
                        // above the point and from numP if it is below. When the point lies on the
                        // edge within the tolerance, report the boundary at once.
                        if (y_on_edge - point.Y > DISTANCE_TOLERANCE)
                            numN = numN - numOnline;
                        else if (point.Y - y_on_edge > DISTANCE_TOLERANCE)
                            numP = numP - numOnline;
                        else
                            return 0;
                    }
                    else if (vertex2.X - vertex1.X > DISTANCE_TOLERANCE)
                    {
                        // A left-to-right edge adds instead. For the closed unit square
                        // (0,0),(1,0),(1,1),(0,1),(0,0) and point (0.5,0.5), the bottom edge runs
                        // right below the point, so numP = 2. The top edge runs left above it, so
                        // numN = -2, and the vertical sides are skipped. Both sums are nonzero, so
                        // 1 is returned. For (2,0.5) every edge is skipped, both stay 0, and -1 is
                        // returned.
                        if (y_on_edge - point.Y > DISTANCE_TOLERANCE)
                            numN = numN + numOnline;
                        else if (point.Y - y_on_edge > DISTANCE_TOLERANCE)
                            numP = numP + numOnline;
                        else
                            return 0;
                    }
                    #endregion
                }
            }
            //交点结果判断
            if (numN == 0 || numP == 0)
            {
                //点在区域外
                return -1;
            }
            //点在区域内
            return 1;
        }
        /// <summary>
        /// 剪去polyline外的区域
        /// </summary>
        /// <param name="polyline">多段线</param>
        /// <param name="region">区域边界</param>
        /// <param name="epsilon">差错</param>
        /// <returns>位于区域内的多段线集合</returns>
        public static IList<IList<Point>> ClipPolylineInRegion(List<Point> polyline, List<Point> region, double epsilon = 1e-5)
        {
            // Returns an empty list, never null, for null input or a polyline of fewer than two
            // points.
            IList<IList<Point>> result = new List<IList<Point>>();
            if (polyline != null && region != null)
            {
                // The first pass builds lstNewPolyline: the polyline with every crossing against
                // region inserted in order along each segment. Each resulting sub-segment can then
                // be classified by a single midpoint test.
                List<Point> lstNewPolyline = new List<Point>();

                //在polyline上插入与区域边界的交点
                for (int i = 0; i < polyline.Count - 1; i++)
                {
                    //索引为i的点
                    Point currentVertex = polyline[i];
                    //索引为i+1的点
                    Point nextVertex = polyline[i + 1];

                    //与region的交点信息
                    List<Point> crossVertices;
                    // Region is non-null here, so the call returns the current vertex, the sorted
                    // crossings and, last, a point at the next vertex. That last entry is dropped
                    // because the next iteration starts at the same point; the final vertex is
                    // appended separately after the last segment.
                    if (LineSegmentAndPolylineIntersections(currentVertex, nextVertex, region, out crossVertices, epsilon))
                    {
                        //去除最后一个点
                        crossVertices.RemoveAt(crossVertices.Count - 1);

                        //添加到新的线段部分
                        lstNewPolyline.AddRange(crossVertices);
                    }
                    else
                    {
                        //添加当前点
                        lstNewPolyline.Add(currentVertex);
                    }

                    //最后一个点，需要添加
                    if (i == polyline.Count - 2)
                        lstNewPolyline.Add(nextVertex);
                }

                // The second pass keeps each sub-segment whose midpoint IsPointInRegion reports as
                // strictly inside; midpoints on the boundary (0) are dropped like outside ones.
                // Region serves both as an open polyline and as a boundary array, and neither
                // routine wraps. Its closing edge is therefore seen only if its last point repeats
                // the first.
                List<Point> currentPolyline = null;
                Point[] arRegion = region.ToArray();

                for (int i = 0; i < lstNewPolyline.Count - 1; i++)
                {
                    //索引为i的点
                    Point currentVertex = lstNewPolyline[i];
                    //索引为i+1的点
                    Point nextVertex = lstNewPolyline[i + 1];

                    //线段中点
                    Point middlePoint = new Point((currentVertex.X + nextVertex.X) / 2, (currentVertex.Y + nextVertex.Y) / 2);
                    //中点处于region内部，那么该线段就属于region内部
                    if (IsPointInRegion(middlePoint, arRegion) == 1)
                    {
                        //语句块1
                        if (currentPolyline == null)
                        {
                            // Start a piece at the first kept sub-segment.
                            currentPolyline = new List<Point>();
                            currentPolyline.Add(currentVertex);
                            currentPolyline.Add(nextVertex);
                        }
                        else if (UniqueVertexDictionary.AreTwoPointsEqual(currentPolyline.Last(), currentVertex, epsilon))
                        {
                            // Extend the current piece when the sub-segment continues from its
                            // last point.
                            currentPolyline.Add(nextVertex);
                        }
                        else
                        {
                            // A gap of dropped sub-segments ends the current piece, which is
                            // stored before a new one begins. For (-1,0.5)->(2,0.5) against the
                            // closed unit square, the densified list is
                            // (-1,0.5),(0,0.5),(1,0.5),(2,0.5). Only the middle midpoint is
                            // inside, giving one piece (0,0.5)-(1,0.5).
                            result.Add(currentPolyline);
                            //语句块1
                            currentPolyline = new List<Point>();
                            currentPolyline.Add(currentVertex);
                            currentPolyline.Add(nextVertex);
                        }
                    }
                }
                // Store the piece still open when the scan ends.
                if (currentPolyline != null)
                    result.Add(currentPolyline);
            }
            return result;
        }
        /// <summary>
        /// 判断边界上的点是否位于边界顶部
        /// </summary>
        /// <param name="point"></param>
        /// <param name="boundary"></param>
        /// <returns></returns>
        public static bool IsPointOnTopOfBoundary(Point point, Point[] boundary)
        {
            // Contains uses exact Point equality, so the point must be one of the boundary's
            // vertices, with no tolerance; otherwise the result is false.
            if (!boundary.Contains(point))
                return false;
            // Checks that no edge passes above the point at its X. As in IsPointInRegion, edges
            // are consecutive pairs without wrapping.
            for (int i = 0; i < boundary.Length - 1; i++)
            {
                //遍历一条线段
                var vertex1 = boundary[i];
                var vertex2 = boundary[i + 1];

                //点为线段端点时，只判断垂直线段
                if (vertex1.Equals(point) || vertex2.Equals(point))
                {
                    // When the point is an end of this edge (matched exactly), only a vertical
                    // edge can rule it out, and only if its other end is higher by more than the
                    // tolerance. Sloped edges meeting at the vertex are skipped.
                    if (Equals(vertex1.X, vertex2.X, DISTANCE_TOLERANCE) && (Greater(vertex1.Y, point.Y, DISTANCE_TOLERANCE) || Greater(vertex2.Y, point.Y, DISTANCE_TOLERANCE)))
                        return false;
                    continue;
                }
                //多边形边部分
                if (Greater(vertex1.X, point.X, DISTANCE_TOLERANCE) && Greater(vertex2.X, point.X, DISTANCE_TOLERANCE))
                {
                    // The edge lies wholly right of the point.
                    continue;
                }
                else if (Smaller(vertex1.X, point.X, DISTANCE_TOLERANCE) && Smaller(vertex2.X, point.X, DISTANCE_TOLERANCE))
                {
                    // The edge lies wholly left of the point.
                    continue;
                }
                //垂直
                else if (Equals(vertex1.X, point.X, DISTANCE_TOLERANCE) && Equals(vertex2.X, point.X, DISTANCE_TOLERANCE))
                {
                    //点Y坐标未同时大于线段两个端点的y坐标，则点不在顶部
                    if (!Greater(point.Y, vertex1.Y, DISTANCE_TOLERANCE) || !Greater(point.Y, vertex2.Y, DISTANCE_TOLERANCE))
                    {
                        // A vertical edge at point.X that is not below the point at both ends, by
                        // more than the tolerance, rules it out.
                        return false;
                    }
                }
                //多边形边不是垂直于X轴
                else
                {
                    //根据两个端点的坐标计算方程 Y=kX+b
                    double k = (vertex1.Y - vertex2.Y) / (vertex1.X - vertex2.X);
                    double b = vertex1.Y - k * vertex1.X;
                    //边的y坐标
                    double y_on_edge = k * point.X + b;

                    //点位于该边下方，则点不在顶部
                    if (!GreaterOrEquals(point.Y, y_on_edge, DISTANCE_TOLERANCE))
                    {
                        // A sloped edge spanning point.X whose height there exceeds the point's Y
                        // by more than the tolerance means the point is not on top. For vertex
                        // (1,0) and edge (0,2)-(2,2), y_on_edge is 2, so the result is false.
                        return false;
                    }
                }
            }
            // No edge lies above the point at its X.
            return true;
        }

        /// <summary>
        /// equal function of double
        /// </summary>
        /// <param name="d1"></param>
        /// <param name="d2"></param>
        /// <param name="epsilon">小于该值则认为相等</param>
        /// <returns></returns>
        public static bool Equals(double d1, double d2, double epsilon = 1e-5)
        {
            //小于该值则认为相等
            if (Math.Abs(d1 - d2) <= epsilon)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Greater function of double
        /// </summary>
        /// <param name="d1"></param>
        /// <param name="d2"></param>
        /// <param name="epsilon">大于该值则认为大于</param>
        /// <returns></returns>
        public static bool Greater(double d1, double d2, double epsilon = 1e-5)
        {
            //大于该值则认为大于
            if (d1 - d2 > epsilon)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Smaller function of double
        /// </summary>
        /// <param name="d1"></param>
        /// <param name="d2"></param>
        /// <param name="epsilon">大于该值则认为小于</param>
        /// <returns></returns>
        public static bool Smaller(double d1, double d2, double epsilon = 1e-5)
        {
            //大于该值则认为小于
            if (d2 - d1 > epsilon)
                return true;
            else
                return false;
        }
        /// <summary>
        /// GreaterOrEquals function of double
        /// </summary>
        /// <param name="d1"></param>
        /// <param name="d2"></param>
        /// <param name="epsilon">大于该值则认为大于</param>
        /// <returns></returns>
        public static bool GreaterOrEquals(double d1, double d2, double epsilon = 1e-5)
        {
            //大于该值则认为大于
            if (d1 - d2 >= -epsilon)
                return true;
            else
                return false;
        }

        /// <summary>
        /// SmallerOrEquals function of double
        /// </summary>
        /// <param name="d1"></param>
        /// <param name="d2"></param>
        /// <param name="epsilon">大于该值则认为小于</param>
        /// <returns></returns>
        public static bool SmallerOrEquals(double d1, double d2, double epsilon = 1e-5)
        {
            //大于该值则认为小于
            if (d2 - d1 >= -epsilon)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 限制范围
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static double Clamp(double value, double min, double max)
        {
            // Tests min before max. When min exceeds max, a value below min returns min and any
            // other value returns max: Clamp(4, 5, 3) is 5 and Clamp(6, 5, 3) is 3.
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// 计算两条线段的位置关系
        /// </summary>
        /// <param name="edge1"></param>
        /// <param name="edge2"></param>
        /// <param name="edge1Segments">得到的第一条边的线段集合</param>
        /// <param name="edge2Segments">得到的第二条边的线段集合</param>
        /// <param name="epsilon">差错</param>
        /// <returns></returns>
        public static EdgesInteractState EdgeInteraction(Tuple<Point, Point> edge1, Tuple<Point, Point> edge2,
            out List<Tuple<Point, Point>> edge1Segments,
            out List<Tuple<Point, Point>> edge2Segments, double epsilon = 1e-5)
        {
            //结果状态初始化
            var result = EdgesInteractState.None;
            // Both lists exist before any return, so callers always get non-null lists. They are
            // empty whenever None or Parallel is returned.
            edge1Segments = new List<Tuple<Point, Point>>();
            edge2Segments = new List<Tuple<Point, Point>>();

            //线段起止点
            var vertex1 = edge1.Item1;
            var vertex2 = edge1.Item2;
            var vertex3 = edge2.Item1;
            var vertex4 = edge2.Item2;
            //用于存储两个直现的交点
            Point intersectPoint = new Point();

            // The distances from edge2's ends to edge1's infinite line drive the classification.
            // Both under SQRT_EPSILON means collinear (Overlap). Equal distances plus a projection
            // as long as edge2 itself means parallel at an offset. A shared endpoint gives None;
            // anything else is a candidate crossing. The length check matters: for edge1
            // (0,0)-(2,2) and edge2 (0,2)-(2,0) both distances are √2, but both ends project to
            // (1,1). The projected length 0 differs from 2.83, so the edges are not parallel.
            var projectDistance1 = PointToLineDistance(vertex3, edge1, out var projectionPoint1);
            var projectDistance2 = PointToLineDistance(vertex4, edge1, out var projectionPoint2);

            if (projectDistance1 < SQRT_EPSILON && projectDistance2 < SQRT_EPSILON)
            {
                result = EdgesInteractState.Overlap;
            }
            else if (Equals(projectDistance1, projectDistance2, DISTANCE_TOLERANCE) && Equals(Distance(projectionPoint1, projectionPoint2), Distance(vertex3, vertex4), DISTANCE_TOLERANCE))
            {
                result = EdgesInteractState.Parallel;
            }
            //有共同的点
            else if (UniqueVertexDictionary.AreTwoPointsEqual(vertex1, vertex3, DISTANCE_TOLERANCE) || UniqueVertexDictionary.AreTwoPointsEqual(vertex2, vertex3, DISTANCE_TOLERANCE) || UniqueVertexDictionary.AreTwoPointsEqual(vertex1, vertex4, DISTANCE_TOLERANCE) || UniqueVertexDictionary.AreTwoPointsEqual(vertex2, vertex4, DISTANCE_TOLERANCE))
            {
                // Edges that share an endpoint without being collinear end as None with empty
                // lists, although the line intersection is still computed below.
                result = EdgesInteractState.None;
            }
            else
            {
                result = EdgesInteractState.Intersect;
            }

            //边的斜率和截距
            double k1 = 0, intercept1 = 0;
            //边的斜率和截距
            double k2 = 0, intercept2 = 0;

            //垂直边1
            bool bIsVertical1 = false;
            //垂直边2
            bool bIsVertical2 = false;

            // Each edge gets slope-intercept form y = k x + b. An edge whose ends share X within
            // tolerance is flagged vertical instead, because k would divide by a near-zero
            // difference.
            if (Equals(vertex1.X, vertex2.X, DISTANCE_TOLERANCE))
            {
                bIsVertical1 = true;
            }
            else
            {
                k1 = (vertex1.Y - vertex2.Y) / (vertex1.X - vertex2.X);
                intercept1 = vertex1.Y - k1 * vertex1.X;
            }

            if (Equals(vertex3.X, vertex4.X, DISTANCE_TOLERANCE))
            {
                bIsVertical2 = true;
            }
            else
            {
                k2 = (vertex3.Y - vertex4.Y) / (vertex3.X - vertex4.X);
                intercept2 = vertex3.Y - k2 * vertex3.X;
            }

            // The line intersection matters only for the Intersect case; when both edges are
            // flagged vertical it is left unset.
            if (!(bIsVertical1 & bIsVertical2))
            {
                //不存在两条直线都垂直
                if (bIsVertical1)
                {
                    // Edge1 is vertical, so the crossing lies at its X on edge2's line.
                    intersectPoint.X = vertex1.X;
                    intersectPoint.Y = vertex1.X * k2 + intercept2;
                }
                else if (bIsVertical2)
                {
                    // Edge2 is vertical, so the crossing lies at its X on edge1's line.
                    intersectPoint.X = vertex3.X;
                    intersectPoint.Y = vertex3.X * k1 + intercept1;
                }
                else
                {
                    // Solves k1 x + b1 = k2 x + b2. For y = x and y = -x + 2, x = (2 - 0) / (1 +
                    // 1) = 1 and y = 1.
                    intersectPoint.X = (intercept2 - intercept1) / (k1 - k2);
                    intersectPoint.Y = intersectPoint.X * k1 + intercept1;
                }
            }

            if (result == EdgesInteractState.Parallel)
            {
                //两条边平行
                return result;
            }
            // Collinear edges are split along their shared line. Each edge's ends are sorted by Y
            // when both edges are vertical and by X otherwise; s marks the larger end and b the
            // smaller. In this overload the shared stretch goes into edge1Segments together with
            // edge1's leftovers. edge2Segments gets only the parts of edge2 outside edge1, so the
            // shared stretch appears once.
            if (result == EdgesInteractState.Overlap)
            {
                //两条边都垂直
                if (bIsVertical1 & bIsVertical2)
                {
                    //存储起始和终止的y坐标
                    double sy1 = Math.Max(vertex1.Y, vertex2.Y), by1 = Math.Min(vertex1.Y, vertex2.Y);
                    double sy2 = Math.Max(vertex3.Y, vertex4.Y), by2 = Math.Min(vertex3.Y, vertex4.Y);

                    //存储具体起始终止的边索引
                    var s1 = Equals(vertex1.Y, sy1, DISTANCE_TOLERANCE) ? vertex1 : vertex2;
                    var b1 = Equals(vertex1.Y, by1, DISTANCE_TOLERANCE) ? vertex1 : vertex2;
                    var s2 = Equals(vertex3.Y, sy2, DISTANCE_TOLERANCE) ? vertex3 : vertex4;
                    var b2 = Equals(vertex3.Y, by2, DISTANCE_TOLERANCE) ? vertex3 : vertex4;

                    //两条线段不相交
                    if (by1 - sy2 >= -SQRT_EPSILON || by2 - sy1 >= -SQRT_EPSILON)
                    {
                        return EdgesInteractState.None;
                    }
                    //两条线段相同
                    if (Equals(by1, by2, DISTANCE_TOLERANCE) && Equals(sy1, sy2, DISTANCE_TOLERANCE))
                    {
                        // Same span: edge1 alone stands for both edges.
                        edge1Segments.Add(edge1);
                        return result;
                    }

                    //edge2比edge1短
                    if (by2 - by1 > -SQRT_EPSILON && sy1 - sy2 > -SQRT_EPSILON)
                    {
                        // Edge2 lies within edge1, so edge1 is cut into a top leftover, the shared
                        // part and a bottom leftover, skipping leftovers of zero length. For edge1
                        // (0,0)-(0,10) and edge2 (0,2)-(0,5) this gives (0,10)-(0,5), (0,5)-(0,2)
                        // and (0,2)-(0,0), with edge2Segments left empty.
                        if (!UniqueVertexDictionary.AreTwoPointsEqual(s1, s2, DISTANCE_TOLERANCE))
                        {
                            edge1Segments.Add(new Tuple<Point, Point>(s1, s2));
                        }

                        edge1Segments.Add(new Tuple<Point, Point>(s2, b2));

                        if (!UniqueVertexDictionary.AreTwoPointsEqual(b1, b2, DISTANCE_TOLERANCE))
                        {
                            edge1Segments.Add(new Tuple<Point, Point>(b2, b1));
                        }
                        return result;
                    }
                    else if (by1 - by2 > -SQRT_EPSILON && sy2 - sy1 > -SQRT_EPSILON)
                    {
                        // Edge1 lies within edge2: edge1 is kept whole as the shared part, and
                        // edge2's leftovers above and below go to edge2Segments.
                        if (!UniqueVertexDictionary.AreTwoPointsEqual(s1, s2, DISTANCE_TOLERANCE))
                        {
                            edge2Segments.Add(new Tuple<Point, Point>(s2, s1));
                        }

                        edge1Segments.Add(new Tuple<Point, Point>(s1, b1));

                        if (!UniqueVertexDictionary.AreTwoPointsEqual(b1, b2, DISTANCE_TOLERANCE))
                        {
                            edge2Segments.Add(new Tuple<Point, Point>(b1, b2));
                        }
                        return result;
                    }
                    //两条边部分重合
                    else if (sy1 - sy2 > SQRT_EPSILON && by1 - by2 > SQRT_EPSILON)
                    {
                        // Partial overlap with edge1 higher. Edge1's top leftover and the shared
                        // part s2-b1 go to edge1Segments; edge2's bottom leftover b1-b2 goes to
                        // edge2Segments.
                        edge1Segments.Add(new Tuple<Point, Point>(s1, s2));
                        edge1Segments.Add(new Tuple<Point, Point>(s2, b1));

                        edge2Segments.Add(new Tuple<Point, Point>(b1, b2));
                        return result;
                    }
                    else if (sy2 - sy1 > SQRT_EPSILON && by2 - by1 > SQRT_EPSILON)
                    {
                        // Partial overlap with edge2 higher. The shared part s1-b2 and edge1's
                        // bottom leftover go to edge1Segments; edge2's top leftover s2-s1 goes to
                        // edge2Segments.
                        edge1Segments.Add(new Tuple<Point, Point>(s1, b2));
                        edge1Segments.Add(new Tuple<Point, Point>(b2, b1));

                        edge2Segments.Add(new Tuple<Point, Point>(s2, s1));
                        return result;
                    }
                    // Reached when none of the containment or partial tests matched within their
                    // tolerances.
                    return EdgesInteractState.None;
                }
                //非垂直线段判断
                else
                {

                    //存储起始和终止的X坐标
                    double sx1 = Math.Max(vertex1.X, vertex2.X), bx1 = Math.Min(vertex1.X, vertex2.X);
                    double sx2 = Math.Max(vertex3.X, vertex4.X), bx2 = Math.Min(vertex3.X, vertex4.X);

                    //存储具体起始终止的边索引
                    var s1 = Equals(vertex1.X, sx1, DISTANCE_TOLERANCE) ? vertex1 : vertex2;
                    var b1 = Equals(vertex1.X, bx1, DISTANCE_TOLERANCE) ? vertex1 : vertex2;
                    var s2 = Equals(vertex3.X, sx2, DISTANCE_TOLERANCE) ? vertex3 : vertex4;
                    var b2 = Equals(vertex3.X, bx2, DISTANCE_TOLERANCE) ? vertex3 : vertex4;

                    //两条线段不相交
                    if (bx1 - sx2 >= -SQRT_EPSILON || bx2 - sx1 >= -SQRT_EPSILON)
                    {
                        return EdgesInteractState.None;
                    }
                    //两条线段相同
                    if (Equals(bx1, bx2, DISTANCE_TOLERANCE) && Equals(sx1, sx2, DISTANCE_TOLERANCE))
                    {
                        edge1Segments.Add(edge1);
                        return result;
                    }

                    //edge2比edge1短
                    if (bx2 - bx1 > -SQRT_EPSILON && sx1 - sx2 > -SQRT_EPSILON)
                    {
                        // Edge2 lies within edge1 along X, so edge1 is cut into up to three
                        // pieces.
                        if (!UniqueVertexDictionary.AreTwoPointsEqual(s1, s2, DISTANCE_TOLERANCE))
                        {
                            edge1Segments.Add(new Tuple<Point, Point>(s1, s2));
                        }

                        edge1Segments.Add(new Tuple<Point, Point>(s2, b2));

                        if (!UniqueVertexDictionary.AreTwoPointsEqual(b2, b1, DISTANCE_TOLERANCE))
                        {
                            edge1Segments.Add(new Tuple<Point, Point>(b2, b1));
                        }
                        return result;
                    }
                    else if (bx1 - bx2 > -SQRT_EPSILON && sx2 - sx1 > -SQRT_EPSILON)
                    {
                        // Edge1 lies within edge2 along X, so edge2's leftovers on either side go
                        // to edge2Segments.
                        if (!UniqueVertexDictionary.AreTwoPointsEqual(s2, s1, DISTANCE_TOLERANCE))
                        {
                            edge2Segments.Add(new Tuple<Point, Point>(s2, s1));
                        }

                        edge1Segments.Add(new Tuple<Point, Point>(s1, b1));

                        if (!UniqueVertexDictionary.AreTwoPointsEqual(b1, b2, DISTANCE_TOLERANCE))
                        {
                            edge2Segments.Add(new Tuple<Point, Point>(b1, b2));
                        }

                        return result;
                    }
                    //两条边部分重合
                    else if (sx1 - sx2 > SQRT_EPSILON && bx1 - bx2 > SQRT_EPSILON)
                    {
                        // Partial overlap with edge1 reaching further right: shared part s2-b1.
                        edge1Segments.Add(new Tuple<Point, Point>(s1, s2));
                        edge1Segments.Add(new Tuple<Point, Point>(s2, b1));
                        edge2Segments.Add(new Tuple<Point, Point>(b1, b2));
                        return result;
                    }
                    else if (sx2 - sx1 > SQRT_EPSILON && bx2 - bx1 > SQRT_EPSILON)
                    {
                        // Partial overlap with edge2 reaching further right: shared part s1-b2.
                        edge1Segments.Add(new Tuple<Point, Point>(s1, b2));
                        edge1Segments.Add(new Tuple<Point, Point>(b2, b1));
                        edge2Segments.Add(new Tuple<Point, Point>(s2, s1));
                        return result;
                    }
                    return EdgesInteractState.None;
                }
            }
            else if (result == EdgesInteractState.Intersect)
            {
                //交点坐标
                double intersectX = intersectPoint.X;
                // The line crossing counts only if it lies in both edges' bounding boxes, each
                // widened by SQRT_EPSILON. A crossing of the extended lines outside either edge
                // gives None at the end of this branch.
                double intersectY = intersectPoint.Y;
                //交点必须要需要求的交点在边的长度范围内
                if (intersectX - Math.Min(vertex1.X, vertex2.X) > -SQRT_EPSILON &&
                   Math.Max(vertex1.X, vertex2.X) - intersectX > -SQRT_EPSILON &&
                   intersectY - Math.Min(vertex1.Y, vertex2.Y) > -SQRT_EPSILON &&
                   Math.Max(vertex1.Y, vertex2.Y) - intersectY > -SQRT_EPSILON &&
                    intersectX - Math.Min(vertex3.X, vertex4.X) > -SQRT_EPSILON &&
                   Math.Max(vertex3.X, vertex4.X) - intersectX > -SQRT_EPSILON &&
                   intersectY - Math.Min(vertex3.Y, vertex4.Y) > -SQRT_EPSILON &&
                   Math.Max(vertex3.Y, vertex4.Y) - intersectY > -SQRT_EPSILON)
                {
                    // Checks whether the crossing coincides with an endpoint of edge1
                    // (vertex1Equal) or of edge2 (vertex2Equal). Meeting at an endpoint of both is
                    // a touch rather than a cut, and gives None.
                    bool vertex1Equal = false, vertex2Equal = false;
                    //两个端点重合的情况下
                    if (UniqueVertexDictionary.AreTwoPointsEqual(vertex1, intersectPoint, DISTANCE_TOLERANCE) || UniqueVertexDictionary.AreTwoPointsEqual(vertex2, intersectPoint, DISTANCE_TOLERANCE))
                    {
                        vertex1Equal = true;
                    }
                    if (UniqueVertexDictionary.AreTwoPointsEqual(vertex3, intersectPoint, DISTANCE_TOLERANCE) || UniqueVertexDictionary.AreTwoPointsEqual(vertex4, intersectPoint, DISTANCE_TOLERANCE))
                    {
                        vertex2Equal = true;
                    }
                    if (vertex1Equal & vertex2Equal)
                    {
                        return EdgesInteractState.None;
                    }
                    else if (vertex1Equal)
                    {
                        // Edge2 is cut at edge1's endpoint into two pieces, each running from one
                        // of edge2's ends to that point; edge1 is returned whole.
                        if (UniqueVertexDictionary.AreTwoPointsEqual(vertex1, intersectPoint, DISTANCE_TOLERANCE))
                        {
                            edge2Segments.Add(new Tuple<Point, Point>(vertex3, vertex1));
                            edge2Segments.Add(new Tuple<Point, Point>(vertex4, vertex1));
                        }
                        else
                        {
                            edge2Segments.Add(new Tuple<Point, Point>(vertex3, vertex2));
                            edge2Segments.Add(new Tuple<Point, Point>(vertex4, vertex2));
                        }
                        edge1Segments.Add(edge1);
                        return result;
                    }
                    else if (vertex2Equal)
                    {
                        // The mirror case: edge1 is cut at edge2's endpoint, and edge2 is returned
                        // whole.
                        if (UniqueVertexDictionary.AreTwoPointsEqual(vertex3, intersectPoint, DISTANCE_TOLERANCE))
                        {
                            edge1Segments.Add(new Tuple<Point, Point>(vertex1, vertex3));
                            edge1Segments.Add(new Tuple<Point, Point>(vertex2, vertex3));
                        }
                        else
                        {
                            edge1Segments.Add(new Tuple<Point, Point>(vertex1, vertex4));
                            edge1Segments.Add(new Tuple<Point, Point>(vertex2, vertex4));
                        }
                        edge2Segments.Add(edge2);
                        return result;
                    }
                    else
                    {
                        // Interior crossing: both edges are cut in two, each piece running from an
                        // original end toward the crossing, so each edge's second piece is
                        // reversed. For edge1 (0,0)-(2,2) and edge2 (0,2)-(2,0) this gives
                        // (0,0)-(1,1) and (2,2)-(1,1), then (0,2)-(1,1) and (2,0)-(1,1).
                        edge1Segments.Add(new Tuple<Point, Point>(vertex1, intersectPoint));
                        edge1Segments.Add(new Tuple<Point, Point>(vertex2, intersectPoint));

                        edge2Segments.Add(new Tuple<Point, Point>(vertex3, intersectPoint));
                        edge2Segments.Add(new Tuple<Point, Point>(vertex4, intersectPoint));
                        return result;
                    }
                }
                return EdgesInteractState.None;
            }
            //没有关系
            return EdgesInteractState.None;
        }

        /// <summary>
        /// 计算两条线段的位置关系
        /// </summary>
        /// <param name="edge1"></param>
        /// <param name="edge2"></param>
        /// <param name="edge1Segments">得到的第一条边的线段集合</param>
        /// <param name="edge2Segments">得到的第二条边的线段集合</param>
        /// <param name="common">公共边</param>
        /// <param name="epsilon">差错</param>
        /// <returns></returns>
        public static EdgesInteractState EdgeInteraction(Tuple<Point, Point> edge1, Tuple<Point, Point> edge2,
            out List<Tuple<Point, Point>> edge1Segments,
            out List<Tuple<Point, Point>> edge2Segments,
            out Tuple<Point, Point> common, double epsilon = 1e-5)
        {
            //结果状态初始化
            var result = EdgesInteractState.None;
            edge1Segments = new List<Tuple<Point, Point>>();
            edge2Segments = new List<Tuple<Point, Point>>();
            // Classification and splitting match the overload above, except that the shared
            // stretch of collinear edges goes to common instead of edge1Segments. common is
            // non-null exactly when Overlap is returned, and the lists then hold only the
            // leftovers.
            common = null;

            //线段起止点
            var vertex1 = edge1.Item1;
            var vertex2 = edge1.Item2;
            var vertex3 = edge2.Item1;
            var vertex4 = edge2.Item2;
            //用于存储两个直现的交点
            Point intersectPoint = new Point();

            var projectDistance1 = PointToLineDistance(vertex3, edge1, out var projectionPoint1);
            var projectDistance2 = PointToLineDistance(vertex4, edge1, out var projectionPoint2);

            if (projectDistance1 < SQRT_EPSILON && projectDistance2 < SQRT_EPSILON)
            {
                result = EdgesInteractState.Overlap;
            }
            else if (Equals(projectDistance1, projectDistance2, DISTANCE_TOLERANCE) && Equals(Distance(projectionPoint1, projectionPoint2), Distance(vertex3, vertex4), DISTANCE_TOLERANCE))
            {
                result = EdgesInteractState.Parallel;
            }
            //有共同的点
            else if (UniqueVertexDictionary.AreTwoPointsEqual(vertex1, vertex3, DISTANCE_TOLERANCE) || UniqueVertexDictionary.AreTwoPointsEqual(vertex2, vertex3, DISTANCE_TOLERANCE) || UniqueVertexDictionary.AreTwoPointsEqual(vertex1, vertex4, DISTANCE_TOLERANCE) || UniqueVertexDictionary.AreTwoPointsEqual(vertex2, vertex4, DISTANCE_TOLERANCE))
            {
                result = EdgesInteractState.None;
            }
            else
            {
                result = EdgesInteractState.Intersect;
            }

            //边的斜率和截距
            double k1 = 0, intercept1 = 0;
            //边的斜率和截距
            double k2 = 0, intercept2 = 0;

            //垂直边1
            bool bIsVertical1 = false;
            //垂直边2
            bool bIsVertical2 = false;

            if (Equals(vertex1.X, vertex2.X, DISTANCE_TOLERANCE))
            {
                bIsVertical1 = true;
            }
            else
            {
                k1 = (vertex1.Y - vertex2.Y) / (vertex1.X - vertex2.X);
                intercept1 = vertex1.Y - k1 * vertex1.X;
            }

            if (Equals(vertex3.X, vertex4.X, DISTANCE_TOLERANCE))
            {
                bIsVertical2 = true;
            }
            else
            {
                k2 = (vertex3.Y - vertex4.Y) / (vertex3.X - vertex4.X);
                intercept2 = vertex3.Y - k2 * vertex3.X;
            }

            if (!(bIsVertical1 & bIsVertical2))
            {
                //不存在两条直线都垂直
                if (bIsVertical1)
                {
                    intersectPoint.X = vertex1.X;
                    intersectPoint.Y = vertex1.X * k2 + intercept2;
                }
                else if (bIsVertical2)
                {
                    intersectPoint.X = vertex3.X;
                    intersectPoint.Y = vertex3.X * k1 + intercept1;
                }
                else
                {
                    intersectPoint.X = (intercept2 - intercept1) / (k1 - k2);
                    intersectPoint.Y = intersectPoint.X * k1 + intercept1;
                }
            }

            if (result == EdgesInteractState.Parallel)
            {
                //两条边平行
                return result;
            }
            if (result == EdgesInteractState.Overlap)
            {
                //两条边都垂直
                if (bIsVertical1 & bIsVertical2)
                {
                    //存储起始和终止的y坐标
                    double sy1 = Math.Max(vertex1.Y, vertex2.Y), by1 = Math.Min(vertex1.Y, vertex2.Y);
                    double sy2 = Math.Max(vertex3.Y, vertex4.Y), by2 = Math.Min(vertex3.Y, vertex4.Y);

                    //存储具体起始终止的边索引
                    var s1 = Equals(vertex1.Y, sy1, DISTANCE_TOLERANCE) ? vertex1 : vertex2;
                    var b1 = Equals(vertex1.Y, by1, DISTANCE_TOLERANCE) ? vertex1 : vertex2;
                    var s2 = Equals(vertex3.Y, sy2, DISTANCE_TOLERANCE) ? vertex3 : vertex4;
                    var b2 = Equals(vertex3.Y, by2, DISTANCE_TOLERANCE) ? vertex3 : vertex4;

                    //两条线段不相交
                    if (by1 - sy2 >= -SQRT_EPSILON || by2 - sy1 >= -SQRT_EPSILON)
                    {
                        return EdgesInteractState.None;
                    }
                    //两条线段相同
                    if (Equals(by1, by2, DISTANCE_TOLERANCE) && Equals(sy1, sy2, DISTANCE_TOLERANCE))
                    {
                        // Same span: common is edge1 and both lists stay empty.
                        common = edge1;
                        return result;
                    }

                    //edge2比edge1短
                    if (by2 - by1 > -SQRT_EPSILON && sy1 - sy2 > -SQRT_EPSILON)
                    {
                        if (!UniqueVertexDictionary.AreTwoPointsEqual(s1, s2, DISTANCE_TOLERANCE))
                        {
                            edge1Segments.Add(new Tuple<Point, Point>(s1, s2));
                        }

                        // Edge2 lies within edge1, so common is edge2's span and edge1Segments
                        // holds only edge1's nonzero leftovers above and below it.
                        common = Tuple.Create(s2, b2);

                        if (!UniqueVertexDictionary.AreTwoPointsEqual(b1, b2, DISTANCE_TOLERANCE))
                        {
                            edge1Segments.Add(new Tuple<Point, Point>(b2, b1));
                        }
                        return result;
                    }
                    else if (by1 - by2 > -SQRT_EPSILON && sy2 - sy1 > -SQRT_EPSILON)
                    {
                        if (!UniqueVertexDictionary.AreTwoPointsEqual(s1, s2, DISTANCE_TOLERANCE))
                        {
                            edge2Segments.Add(new Tuple<Point, Point>(s2, s1));
                        }

                        // Edge1 lies within edge2, so common is edge1's span and edge2's leftovers
                        // go to edge2Segments.
                        common = Tuple.Create(s1, b1);

                        if (!UniqueVertexDictionary.AreTwoPointsEqual(b1, b2, DISTANCE_TOLERANCE))
                        {
                            edge2Segments.Add(new Tuple<Point, Point>(b1, b2));
                        }
                        return result;
                    }
                    //两条边部分重合
                    else if (sy1 - sy2 > SQRT_EPSILON && by1 - by2 > SQRT_EPSILON)
                    {
                        edge1Segments.Add(new Tuple<Point, Point>(s1, s2));
                        // Partial overlap: common runs from edge2's top down to edge1's bottom.
                        common = Tuple.Create(s2, b1);
                        edge2Segments.Add(new Tuple<Point, Point>(b1, b2));
                        return result;
                    }
                    else if (sy2 - sy1 > SQRT_EPSILON && by2 - by1 > SQRT_EPSILON)
                    {
                        // Partial overlap the other way: common runs from edge1's top down to
                        // edge2's bottom.
                        common = Tuple.Create(s1, b2);
                        edge1Segments.Add(new Tuple<Point, Point>(b2, b1));

                        edge2Segments.Add(new Tuple<Point, Point>(s2, s1));
                        return result;
                    }
                    return EdgesInteractState.None;
                }
                //非垂直线段判断
                else
                {

                    //存储起始和终止的X坐标
                    double sx1 = Math.Max(vertex1.X, vertex2.X), bx1 = Math.Min(vertex1.X, vertex2.X);
                    double sx2 = Math.Max(vertex3.X, vertex4.X), bx2 = Math.Min(vertex3.X, vertex4.X);

                    //存储具体起始终止的边索引
                    var s1 = Equals(vertex1.X, sx1, DISTANCE_TOLERANCE) ? vertex1 : vertex2;
                    var b1 = Equals(vertex1.X, bx1, DISTANCE_TOLERANCE) ? vertex1 : vertex2;
                    var s2 = Equals(vertex3.X, sx2, DISTANCE_TOLERANCE) ? vertex3 : vertex4;
                    var b2 = Equals(vertex3.X, bx2, DISTANCE_TOLERANCE) ? vertex3 : vertex4;

                    //两条线段不相交
                    if (bx1 - sx2 >= -SQRT_EPSILON || bx2 - sx1 >= -SQRT_EPSILON)
                    {
                        return EdgesInteractState.None;
                    }
                    //两条线段相同
                    if (Equals(bx1, bx2, DISTANCE_TOLERANCE) && Equals(sx1, sx2, DISTANCE_TOLERANCE))
                    {
                        common = edge1;
                        return result;
                    }

                    //edge2比edge1短
                    if (bx2 - bx1 > -SQRT_EPSILON && sx1 - sx2 > -SQRT_EPSILON)
                    {
                        if (!UniqueVertexDictionary.AreTwoPointsEqual(s1, s2, DISTANCE_TOLERANCE))
                        {
                            edge1Segments.Add(new Tuple<Point, Point>(s1, s2));
                        }
                        // Same as the vertical case, with s and b chosen by X.
                        common = Tuple.Create(s2, b2);
                        if (!UniqueVertexDictionary.AreTwoPointsEqual(b1, b2, DISTANCE_TOLERANCE))
                        {
                            edge1Segments.Add(new Tuple<Point, Point>(b2, b1));
                        }
                        return result;
                    }
                    else if (bx1 - bx2 > -SQRT_EPSILON && sx2 - sx1 > -SQRT_EPSILON)
                    {
                        if (!UniqueVertexDictionary.AreTwoPointsEqual(s2, s1, DISTANCE_TOLERANCE))
                        {
                            edge2Segments.Add(new Tuple<Point, Point>(s2, s1));
                        }

                        common = Tuple.Create(s1, b1);

                        if (!UniqueVertexDictionary.AreTwoPointsEqual(b1, b2, DISTANCE_TOLERANCE))
                        {
                            edge2Segments.Add(new Tuple<Point, Point>(b1, b2));
                        }

                        return result;
                    }
                    //两条边部分重合
                    else if (sx1 - sx2 > SQRT_EPSILON && bx1 - bx2 > SQRT_EPSILON)
                    {
                        edge1Segments.Add(new Tuple<Point, Point>(s1, s2));
                        common = Tuple.Create(s2, b1);
                        edge2Segments.Add(new Tuple<Point, Point>(b1, b2));
                        return result;
                    }
                    else if (sx2 - sx1 > SQRT_EPSILON && bx2 - bx1 > SQRT_EPSILON)
                    {
                        common = Tuple.Create(s1, b2);
                        edge1Segments.Add(new Tuple<Point, Point>(b2, b1));

                        edge2Segments.Add(new Tuple<Point, Point>(s2, s1));
                        return result;
                    }
                    return EdgesInteractState.None;
                }
            }
            else if (result == EdgesInteractState.Intersect)
            {
                //交点坐标
                double intersectX = intersectPoint.X;
                double intersectY = intersectPoint.Y;
                //交点必须要需要求的交点在边的长度范围内
                if (intersectX - Math.Min(vertex1.X, vertex2.X) > -SQRT_EPSILON &&
                   Math.Max(vertex1.X, vertex2.X) - intersectX > -SQRT_EPSILON &&
                   intersectY - Math.Min(vertex1.Y, vertex2.Y) > -SQRT_EPSILON &&
                   Math.Max(vertex1.Y, vertex2.Y) - intersectY > -SQRT_EPSILON &&
                    intersectX - Math.Min(vertex3.X, vertex4.X) > -SQRT_EPSILON &&
                   Math.Max(vertex3.X, vertex4.X) - intersectX > -SQRT_EPSILON &&
                   intersectY - Math.Min(vertex3.Y, vertex4.Y) > -SQRT_EPSILON &&
                   Math.Max(vertex3.Y, vertex4.Y) - intersectY > -SQRT_EPSILON)
                {
                    bool vertex1Equal = false, vertex2Equal = false;
                    //两个端点重合的情况下
                    if (UniqueVertexDictionary.AreTwoPointsEqual(vertex1, intersectPoint, DISTANCE_TOLERANCE) || UniqueVertexDictionary.AreTwoPointsEqual(vertex2, intersectPoint, DISTANCE_TOLERANCE))
                    {
                        vertex1Equal = true;
                    }
                    if (UniqueVertexDictionary.AreTwoPointsEqual(vertex3, intersectPoint, DISTANCE_TOLERANCE) || UniqueVertexDictionary.AreTwoPointsEqual(vertex4, intersectPoint, DISTANCE_TOLERANCE))
                    {
                        vertex2Equal = true;
                    }
                    // The crossing cases match the first overload; common stays null here.
                    if (vertex1Equal & vertex2Equal)
                    {
                        return EdgesInteractState.None;
                    }
                    //第一条线段的一个端点为交点
                    else if (vertex1Equal)
                    {
                        if (UniqueVertexDictionary.AreTwoPointsEqual(vertex1, intersectPoint, DISTANCE_TOLERANCE))
                        {
                            edge2Segments.Add(new Tuple<Point, Point>(vertex3, vertex1));
                            edge2Segments.Add(new Tuple<Point, Point>(vertex4, vertex1));
                        }
                        else
                        {
                            edge2Segments.Add(new Tuple<Point, Point>(vertex3, vertex2));
                            edge2Segments.Add(new Tuple<Point, Point>(vertex4, vertex2));
                        }
                        edge1Segments.Add(edge1);
                        return result;
                    }
                    //第二条线段的一个端点为交点
                    else if (vertex2Equal)
                    {
                        if (UniqueVertexDictionary.AreTwoPointsEqual(vertex3, intersectPoint, DISTANCE_TOLERANCE))
                        {
                            edge1Segments.Add(new Tuple<Point, Point>(vertex1, vertex3));
                            edge1Segments.Add(new Tuple<Point, Point>(vertex2, vertex3));
                        }
                        else
                        {
                            edge1Segments.Add(new Tuple<Point, Point>(vertex1, vertex4));
                            edge1Segments.Add(new Tuple<Point, Point>(vertex2, vertex4));
                        }
                        edge2Segments.Add(edge2);
                        return result;
                    }
                    else
                    {
                        edge1Segments.Add(new Tuple<Point, Point>(vertex1, intersectPoint));
                        edge1Segments.Add(new Tuple<Point, Point>(vertex2, intersectPoint));

                        edge2Segments.Add(new Tuple<Point, Point>(vertex3, intersectPoint));
                        edge2Segments.Add(new Tuple<Point, Point>(vertex4, intersectPoint));
                        return result;
                    }
                }
                return EdgesInteractState.None;
            }
            //没有关系
            return EdgesInteractState.None;
        }

        /// <summary>
        /// 计算两条线段的位置关系
        /// </summary>
        /// <param name="v1">线段起始端点</param>
        /// <param name="v2">线段截至端点</param>
        /// <param name="v3">线段起始端点</param>
        /// <param name="v4">线段截至端点</param>
        /// <param name="newPtOnSeg1">第一条线段上的新点集合</param>
        /// <param name="newPtOnSeg2">第二条线段上的新点集合</param>
        /// <param name="epsilon">差错</param>
        /// <returns></returns>
        public static EdgesInteractState LineSegmentsIntersection(Point v1, Point v2, Point v3, Point v4,
             out List<Point> newPtOnSeg1,
            out List<Point> newPtOnSeg2,
            double epsilon = 1e-5)
        {
            //存储两条线段的新交点
            newPtOnSeg1 = new List<Point>();
            // Each list reports points that are new to its segment: the other segment's ends, or
            // the crossing, lying strictly inside it. A point is never reported as new to a
            // segment that already has it as an endpoint.
            newPtOnSeg2 = new List<Point>();

            //先判断两线段是否共线
            PointOnLine p1 = IsPointOnLine(v3, v1, v2, epsilon);
            PointOnLine p2 = IsPointOnLine(v4, v1, v2, epsilon);
            // If both ends of v3-v4 are on v1-v2's line (segment, ends or extension), the segments
            // are collinear, and each gets the other's ends that fall strictly inside it. Overlap
            // needs at least one such point. Disjoint collinear segments, segments touching end to
            // end, and identical segments (all four points are endpoints) therefore return None.
            if ((p1 != PointOnLine.NotOnLine) && (p2 != PointOnLine.NotOnLine))
            {
                PointOnLine p3 = IsPointOnLine(v1, v3, v4, epsilon);
                PointOnLine p4 = IsPointOnLine(v2, v3, v4, epsilon);
                if (p1 == PointOnLine.OnLineSegment)
                    newPtOnSeg1.Add(v3);
                if (p2 == PointOnLine.OnLineSegment)
                    newPtOnSeg1.Add(v4);
                if (p3 == PointOnLine.OnLineSegment)
                    newPtOnSeg2.Add(v1);
                if (p4 == PointOnLine.OnLineSegment)
                    newPtOnSeg2.Add(v2);
                //重合
                if ((newPtOnSeg1.Count + newPtOnSeg2.Count) > 0)
                    return EdgesInteractState.Overlap;
                return EdgesInteractState.None;  //不重合
            }

            //再判断两条直线是否平行
            var seg = Tuple.Create(v1, v2);
            // Same parallel test as in EdgeInteraction, but using epsilon: equal offsets of v3 and
            // v4 from v1-v2's line, and a projection as long as v3-v4.
            var projectDistance1 = PointToLineDistance(v3, seg, out var projectPoint1);
            var projectDistance2 = PointToLineDistance(v4, seg, out var projectPoint2);

            if (Equals(projectDistance1, projectDistance2, epsilon) && Equals(Distance(projectPoint1, projectPoint2), Distance(v3, v4), epsilon))
            {
                return EdgesInteractState.Parallel;
            }

            //求两条线段交点坐标
            double k1 = 0, b1 = 0;//边的斜率
            double k2 = 0, b2 = 0;//边的斜率
            bool bIsVertical1 = false;//垂直边1
            bool bIsVertical2 = false;//垂直边2
            // Each segment gets slope-intercept form, or a vertical flag when its ends share X
            // within epsilon.
            if (Equals(v1.X, v2.X, epsilon))
            {
                bIsVertical1 = true;
            }
            else
            {
                k1 = (v1.Y - v2.Y) / (v1.X - v2.X);
                b1 = v1.Y - k1 * v1.X;
            }
            if (Equals(v3.X, v4.X, epsilon))
            {
                bIsVertical2 = true;
            }
            else
            {
                k2 = (v3.Y - v4.Y) / (v3.X - v4.X);
                b2 = v3.Y - k2 * v3.X;
            }
            Point intersectionPt = new Point();
            //两条直线都不垂直
            if (!bIsVertical1 && !bIsVertical2)
            {
                intersectionPt.X = (b2 - b1) / (k1 - k2);
                intersectionPt.Y = intersectionPt.X * k1 + b1;
            }
            //存在垂直的直线
            else if (bIsVertical1)
            {
                intersectionPt.X = v1.X;
                intersectionPt.Y = v1.X * k2 + b2;
            }
            else if (bIsVertical2)
            {
                intersectionPt.X = v3.X;
                intersectionPt.Y = v3.X * k1 + b1;
            }
            // The crossing of the two lines is classified against each segment with IsPointOnLine.
            PointOnLine newPos1 = IsPointOnLine(intersectionPt, v1, v2, epsilon);
            PointOnLine newPos2 = IsPointOnLine(intersectionPt, v3, v4, epsilon);
            // Interior of both: the point is new to both segments. For v1 (0,0), v2 (4,0), v3
            // (1,-1), v4 (1,1) the crossing (1,0) lies a quarter along the first segment and
            // halfway along the second, so both lists get (1,0).
            if (newPos1 == PointOnLine.OnLineSegment && newPos2 == PointOnLine.OnLineSegment)
            {
                newPtOnSeg1.Add(intersectionPt);
                newPtOnSeg2.Add(intersectionPt);
                return EdgesInteractState.Intersect;//在线段中间相交
            }
            // Interior of segment 1 at an end of segment 2: only segment 1 gains a point, since
            // segment 2 already has it as a vertex.
            if (newPos1 == PointOnLine.OnLineSegment && newPos2 == PointOnLine.OnLineEnding)
            {
                newPtOnSeg1.Add(intersectionPt);
                return EdgesInteractState.Intersect;//一条线段的中间和另一条线段的端点相交
            }
            if (newPos1 == PointOnLine.OnLineEnding && newPos2 == PointOnLine.OnLineSegment)
            {
                newPtOnSeg2.Add(intersectionPt);
                return EdgesInteractState.Intersect;//一条线段的中间和另一条线段的端点相交
            }

            // Touches at two endpoints and crossings beyond either segment both give None with
            // empty lists.
            return EdgesInteractState.None;   //两线段在延长线上相交
        }
        /// <summary>
        /// 计算线段和polyline的交点情况
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <param name="polyline"></param>
        /// <param name="lineSegmentWithIntersections">线段和polyline的交点集合</param>
        /// <param name="epsilon">差错</param>
        /// <returns>polyline是否存在</returns>
        public static bool LineSegmentAndPolylineIntersections(Point v1, Point v2, List<Point> polyline, out List<Point> lineSegmentWithIntersections, double epsilon = 1e-5)
        {
            // The output is the segment v1-v2 expanded into a point sequence. It stays empty and
            // false is returned only for a null polyline.
            lineSegmentWithIntersections = new List<Point>();
            if (polyline != null)
            {
                //相交的交点结果
                List<Point> res = new List<Point>();
                // Each consecutive pair of polyline points is an edge, with no wrap, and only
                // points new to v1-v2 (newPtOnSeg1) are kept. A crossing at a polyline vertex is
                // found once for each edge ending there, and nothing here removes such repeats.
                // Collinear overlaps contribute the polyline vertices that fall inside v1-v2.
                for (int i = 0; i < polyline.Count - 1; i++)
                {
                    //索引为i的点
                    Point currentVertex = polyline[i];
                    //索引为i+1的点
                    Point nextVertex = polyline[i + 1];

                    //计算交点
                    List<Point> testResult, _;
                    LineSegmentsIntersection(v1, v2, currentVertex, nextVertex, out testResult, out _, epsilon);
                    if (testResult.Count > 0)
                        res.AddRange(testResult);
                }

                // Sorts the points along the direction from v1 to v2. A vertical segment is sorted
                // by Y, any other by X, descending when the segment runs toward smaller values.
                if (Equals(v1.X, v2.X, epsilon))
                {
                    if (Greater(v1.Y, v2.Y, epsilon))
                        res = res.OrderByDescending(pt => pt.Y).ToList();
                    else
                        res = res.OrderBy(pt => pt.Y).ToList();
                }
                else if (Greater(v1.X, v2.X, epsilon))
                {
                    res = res.OrderByDescending(pt => pt.X).ToList();
                }
                else
                {
                    res = res.OrderBy(pt => pt.X).ToList();
                }

                //先添加线段端点

                if (res.Count < 1 || !UniqueVertexDictionary.AreTwoPointsEqual(v1, res.First(), epsilon))
                    lineSegmentWithIntersections.Add(v1);

                //添加相交结果
                lineSegmentWithIntersections.AddRange(res);

                // v1 and v2 bracket the sequence unless the first or last crossing already matches
                // them under AreTwoPointsEqual. With no crossings the result is just [v1, v2], and
                // true is still returned.
                if (res.Count < 1 || !UniqueVertexDictionary.AreTwoPointsEqual(v2, res.Last(), epsilon))
                    lineSegmentWithIntersections.Add(v2);

                return true;
            }
            return false;
        }
        /// <summary>
        /// 计算两点距离
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        public static double Distance(Point point1, Point point2)
        {
            return Math.Sqrt(Math.Pow(point1.X - point2.X, 2) + Math.Pow(point1.Y - point2.Y, 2));
        }
        /// <summary>
        /// Builds a contour tree and returns the regions that CollectOneLevelContourLoops gathers
        /// from it.
        /// </summary>
        public static List<PolygonWithHoles> ProduceLstContourRegionsFromBoundaries(List<List<Point>> lstBoundaries, bool closeBoundary = true)
        {
            //Construct the contour tree at first
            ContourTreeNode contourTree = new ContourTreeNode();
            // The root holds no contour. Each accepted list is wrapped in its own node and handed
            // to AddContour.
            contourTree.Contour = null;

            foreach (List<Point> contour in lstBoundaries)
            {
                // Only lists of more than 3 points are accepted. A shorter list makes the whole
                // call return null, even after earlier contours were added, so a closed triangle
                // (3 points plus the repeated first) passes and an open one does not. When
                // closeBoundary is true and the ends differ under exact Point equality, the first
                // point is appended to the caller's own list, modifying the input in place.
                if (contour.Count > 3)
                {
                    //if the contour is not closed, close it at first.
                    if (!contour.First().Equals(contour.Last()) & closeBoundary)
                        contour.Add(contour.First());

                    ContourTreeNode tmpNode = new ContourTreeNode();
                    tmpNode.Contour = contour;
                    //add to the contourTree
                    contourTree.AddContour(tmpNode);
                }
                else
                {
                    return null;//points are not more than three
                }
            }
            return contourTree.CollectOneLevelContourLoops();
        }
        /// <summary>
        /// 检测表面是否为全部共线，即是否为直线
        /// </summary>
        /// <param name="listDisplayed">表面上点的列表</param>
        /// <returns></returns>
        public static bool CheckSurfaceColinear(IList<Point3D> listDisplayed)
        {
            //flag value to indicate whether the surface has 3 or more collinear vertices
            bool surfaceCollinearFlag = true;
            // Only X and Y are used, through the Point2D cast. The list needs at least two points,
            // since the first two are read without a check.
            var vertex1 = new Point2D(((Point2D)listDisplayed.ElementAt(0)).X, ((Point2D)listDisplayed.ElementAt(0)).Y);
            var vertex2 = new Point2D(((Point2D)listDisplayed.ElementAt(1)).X, ((Point2D)listDisplayed.ElementAt(1)).Y);

            // The reference direction comes from the first two points and is normalized, so the
            // cross products below are sines of angles.
            var vector1 = Vector2D.Subtract(vertex1, vertex2);

            vector1.Normalize();

            // Returns true as soon as some point leaves the line through the first two points, and
            // false when every point stays on it. With exactly two points the loop does not run
            // and false is returned.
            int side = listDisplayed.Count;
            for (int i = 2; i < side; i++)
            {
                vertex2 = new Point2D(((Point2D)listDisplayed.ElementAt(i)).X, ((Point2D)listDisplayed.ElementAt(i)).Y);

                var vector2 = Vector2D.Subtract(vertex1, vertex2);
                vector2.Normalize();

                // The cross product of two unit vectors is the sine of the angle between them, so
                // a point counts as off the line once that sine exceeds DISTANCE_TOLERANCE. For
                // (0,0),(1,0),(2,1) the directions (-1,0) and (-2,-1)/√5 give |0.447| > 1e-5.
                if (Math.Abs(vector1.X * vector2.Y - vector1.Y * vector2.X) > DISTANCE_TOLERANCE)
                {
                    //if the point is not collinear
                    surfaceCollinearFlag = false;
                    break;
                }
            }

            //if 3 or more vertices of the area are not collinear then result = true 
            if (surfaceCollinearFlag)
                return false;
            else
                return true;
        }

        /// <summary>
        /// 检测表面是否为全部共线，即是否为直线
        /// </summary>
        /// <param name="listDisplayed">表面上点的列表</param>
        /// <returns></returns>
        public static bool CheckSurfaceColinear(IList<Point2D> listDisplayed)
        {
            //flag value to indicate whether the surface has 3 or more collinear vertices
            bool surfaceCollinearFlag = true;
            // The same test for Point2D input, without the cast.
            var vertex1 = new Point2D(listDisplayed.ElementAt(0).X, listDisplayed.ElementAt(0).Y);
            var vertex2 = new Point2D(listDisplayed.ElementAt(1).X, listDisplayed.ElementAt(1).Y);

            var vector1 = Vector2D.Subtract(vertex1, vertex2);

            vector1.Normalize();

            int side = listDisplayed.Count;
            for (int i = 2; i < side; i++)
            {
                vertex2 = new Point2D(listDisplayed.ElementAt(i).X, listDisplayed.ElementAt(i).Y);

                var vector2 = Vector2D.Subtract(vertex1, vertex2);
                vector2.Normalize();

                if (Math.Abs(vector1.X * vector2.Y - vector1.Y * vector2.X) > DISTANCE_TOLERANCE)
                {
                    //if the point is not collinear
                    surfaceCollinearFlag = false;
                    break;
                }
            }

            //if 3 or more vertices of the area are not collinear then result = true 
            if (surfaceCollinearFlag)
                return false;
            else
                return true;
        }

        /// <summary>
        /// 检测表面的点是否存在重复
        /// </summary>
        /// <param name="pointList">表面上点的列表</param>
        /// <returns></returns>
        public static bool CheckSurfaceMatchingPoints(IList<Point3D> pointList)
        {
            // True when Utility.GetUniqueVertices returns as many points as were given.
            return Utility.GetUniqueVertices(pointList.ToList()).Count == pointList.Count;
        }
        /// <summary>
        /// 检测表面的点是否存在重复
        /// </summary>
        /// <param name="pointList">表面上点的列表</param>
        /// <returns></returns>
        public static bool CheckSurfaceMatchingPoints(IList<Point2D> pointList)
        {
            // True when no two points are equal under Point2D's own equality; no tolerance is
            // applied.
            return pointList.Distinct().Count() == pointList.Count;
        }

        /// <summary>
        /// 简化Boundary
        /// </summary>
        /// <param name="arPolys">边界</param>
        /// <param name="other_entities">其他的边界集合，为了保证边界之间的占点不改变</param>
        /// <param name="epsilon"></param>
        /// <param name="simplification_type"></param>
        /// <returns></returns>
        public static bool SimplifyBoundaries(ref List<List<Point>> arPolys, List<List<Point>> other_entities, double epsilon = -1,
            eSimplificationType simplification_type = eSimplificationType.PERCENTAGE)
        {
            //判断是否简化了边界
            bool bReturnBoundariesSimplified = false;


            // Each loop is simplified on its own and edited in place: polygon_points_from_loop is
            // the same list object as arPolys[loop_index], so removals reach the caller. In
            // PERCENTAGE mode epsilon is the percentage of points to keep, and the default -1
            // switches to the BOUNDARY_SIMPLIFY_MIN formula. In DISTANCE mode a non-negative
            // epsilon is used as given.
            for (int loop_index = 0; loop_index < arPolys.Count; loop_index++)
            {
                //每个闭合区域对应的边界点集合
                List<Point> polygon_points_from_loop = arPolys[loop_index];

                //本边界使用的简化阈值
                double loop_epsilon = epsilon;

                //基于点数量比例来简化
                if (simplification_type == eSimplificationType.PERCENTAGE)
                {
                    //是否输入了简化比例
                    loop_epsilon = epsilon == -1 ? Math.Max(100.0 / polygon_points_from_loop.Count * BOUNDARY_SIMPLIFY_MIN, 20.0) : epsilon;
                }
                //基于自定义距离阈值来简化边
                else if (epsilon < 0)
                {
                    // In DISTANCE mode with a negative epsilon, the tolerance is 0.0001 of the
                    // larger bounding-box side, so a 500 by 200 loop gets 0.05.
                    double min_x = double.MaxValue, min_y = double.MaxValue, max_x = double.MinValue, max_y = double.MinValue;
                    foreach (Point p in polygon_points_from_loop)
                    {
                        if (p.X < min_x)
                            min_x = p.X;
                        if (p.Y < min_y)
                            min_y = p.Y;
                        if (p.X > max_x)
                            max_x = p.X;
                        if (p.Y > max_y)
                            max_y = p.Y;
                    }

                    //最大距离X
                    double max_dist_x = max_x - min_x;
                    //最大距离Y
                    double max_dist_y = max_y - min_y;

                    loop_epsilon = ((max_dist_x > max_dist_y) ? max_dist_x : max_dist_y) * 0.0001;
                }

                //跳过没有点的边界
                if (polygon_points_from_loop.Any())
                {
                    //新建对每个边界点是否需要在简化中保留点
                    List<bool> polygon_loop_index_to_keep_or_remove = new List<bool>(polygon_points_from_loop.Count);

                    // One keep flag per point, all false at first. Loops of one or two points are
                    // left as they are.
                    int point_count = polygon_points_from_loop.Count;//每个边界点数量

                    //边界点多于2个才进行简化
                    if (point_count > 2)
                    {
                        int point_index;
                        int start_index = -1;
                        int end_index = -1;
                        for (point_index = 0; point_index < point_count; point_index++)
                            polygon_loop_index_to_keep_or_remove.Add(false);

                        //Simplify from the start to the end
                        start_index = 0;
                        // The whole loop is one range from the first index to the last, and both
                        // ends are kept. For a loop whose last point repeats the first, that point
                        // survives at both ends.
                        end_index = point_count - 1;

                        //添加额外的相交信息，确保hole和boundary不存在交点
                        if (other_entities != null)
                            FindCoincidentVertices(ref polygon_points_from_loop, ref polygon_loop_index_to_keep_or_remove, other_entities);

                        //入口在这里
                        if (DouglasPeuckerSimplification(ref polygon_points_from_loop, ref polygon_loop_index_to_keep_or_remove, start_index, end_index, simplification_type, loop_epsilon))
                        {
                            // Removal runs from the last index down, so the indices of points not
                            // yet visited stay valid. Vertices flagged by FindCoincidentVertices
                            // survive, because the simplification only sets flags to true.
                            for (point_index = point_count - 1; point_index >= 0; point_index--)
                            {
                                //要简化的点删除
                                if (polygon_loop_index_to_keep_or_remove[point_index] == false)
                                {
                                    arPolys[loop_index].RemoveAt(point_index);
                                    bReturnBoundariesSimplified = true;
                                }
                            }
                        }
                    }//end of if > 2
                }
            }//end of for polygon loop
            // True if any point was removed from any loop.
            return bReturnBoundariesSimplified;
        }

        /// <summary>
        /// 为了保证边界不交叉，Hole和Boundary点之间的相交点要保留，不能进行简化
        /// </summary>
        /// <param name="arPoints"></param>
        /// <param name="arNewIndex"></param>
        /// <param name="other_entities"></param>
        public static void FindCoincidentVertices(ref List<Point> arPoints, ref List<bool> arNewIndex, List<List<Point>> other_entities)
        {
            //该边界中存在点
            if (arPoints.Any())
            {
                int i, j;
                //最小x
                double min_x = double.MaxValue;
                //最小y
                double min_y = double.MaxValue;
                //最大x
                double max_x = double.MinValue;
                //最大y
                double max_y = double.MinValue;
                // A flag list of the wrong length is replaced by a new all-false one, which
                // reaches the caller through ref. Otherwise existing true flags stay, since this
                // method only sets flags to true.
                int array_size = arNewIndex.Count;
                int point_count = arPoints.Count;
                //数组大小不符合，需要进行重排
                if (array_size != point_count)
                {
                    arNewIndex = new List<bool>(point_count);
                    for (i = 0; i < point_count; i++)
                        arNewIndex.Add(false);
                }

                //计算源边界点的最小x，y和最大x，y
                for (i = 0; i < point_count; i++)
                {
                    if (arPoints[i].X < min_x)
                    {
                        min_x = arPoints[i].X;
                    }
                    if (arPoints[i].Y < min_y)
                    {
                        min_y = arPoints[i].Y;
                    }
                    if (arPoints[i].X > max_x)
                    {
                        max_x = arPoints[i].X;
                    }
                    if (arPoints[i].Y > max_y)
                    {
                        max_y = arPoints[i].Y;
                    }
                }

                //源boundary的x和y方向范围
                double dif_x = max_x - min_x;
                double dif_y = max_y - min_y;

                // The bounding box is widened on each side by 0.1 percent of its larger side (0.5
                // for a 500 by 200 loop), and serves as a cheap filter before point-by-point
                // comparison.
                double atol = ((dif_x > dif_y) ? dif_x : dif_y) * 0.001;
                //边界，x和y取min要略小，x和y取max要略大
                min_x -= atol; max_x += atol; min_y -= atol; max_y += atol;

                // Points are matched with UniqueVertexDictionary.AreTwoPointsEqual at this
                // tolerance.
                double dist_tolerance = DISTANCE_TOLERANCE;

                //比较hole和boundary的共同点
                foreach (List<Point> var in other_entities)//遍历每个hole或者boundary
                {
                    int count = var.Count;
                    //每个点和boundary进行比较
                    for (i = 0; i < count; i++)
                    {
                        Point p = var[i];
                        //hole中点的x，y取值包含在boundary取值范围之内
                        if ((p.X > min_x) && (p.X < max_x) && (p.Y > min_y) && (p.Y < max_y))
                        {
                            // Every loop vertex matching this point is marked to keep, so a point
                            // shared with a hole or another boundary is never dropped by
                            // DouglasPeuckerSimplification.
                            for (j = 0; j < point_count; j++)
                            {
                                //比较两个点的坐标是否在误差范围内
                                if (UniqueVertexDictionary.AreTwoPointsEqual(arPoints[j], p, dist_tolerance))
                                {
                                    arNewIndex[j] = true;//不进行简化，直接保留
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Douglas-peuker方法的简化方法
        /// </summary>
        /// <param name="arPoints">原始点集合</param>
        /// <param name="arNewIndex">是否简化的点集合</param>
        /// <param name="start">开始下标</param>
        /// <param name="end">结束下标</param>
        /// <param name="simplification_type">简化类型</param>
        /// <param name="maxeps">简化阈值</param>
        /// <returns></returns>
        public static bool DouglasPeuckerSimplification(ref List<Point> arPoints,
                                                        ref List<bool> arNewIndex,
                                                       int start,
                                                       int end,
                                                       eSimplificationType simplification_type = eSimplificationType.PERCENTAGE,
                                                       double maxeps = -1)
        {
            // 源boundary的x和y的坐标的最小值和最大值
            double min_x = double.MaxValue;
            double min_y = double.MaxValue;
            double max_x = double.MinValue;
            double max_y = double.MinValue;

            int i, j, k, m;
            int mx_indx;
            int found_max = 0;
            //源边界点数量
            int point_count = arPoints.Count;
            int num_new_points = 0;
            //最少要达到的点数量
            int minNumPointsAcceptable = 2;
            bool ret_val = false;

            #region //比较点数量，确保get_maxeps
            // Six or more points are simplified; five or fewer are all kept, and false is
            // returned.
            if (point_count > 5)//使用点数量比计算具体简化方式
            {
                //按照点数量简化
                if (simplification_type == eSimplificationType.PERCENTAGE)
                {
                    //maxeps类型可能会改变
                    minNumPointsAcceptable = (int)(point_count * maxeps / 100);

                    // In PERCENTAGE mode maxeps is the percent of points to keep, with a floor of
                    // 5 points. 200 points at 20 gives 40, and the default -1 gives a negative
                    // count that is raised to 5. In DISTANCE mode the minimum stays 2.
                    if (minNumPointsAcceptable < 5)
                        minNumPointsAcceptable = 5;
                }

                //初始化每个点的距离
                List<double> arPtsDist = new List<double>(point_count);
                for (i = 0; i < point_count; i++)
                {
                    arPtsDist.Add(0);
                }
                //保留点的下标
                List<int> arIndex = new List<int>();

                for (i = 0; i < point_count; i++)
                {
                    // Points at or before start and at or after end are always kept.
                    if (i <= start || i >= end)
                        arNewIndex[i] = true;//端点保留

                    #region //计算x，y的最大和最小值

                    //distance calculation
                    if (maxeps < 0)
                    {
                        if (arPoints[i].X < min_x)
                            min_x = arPoints[i].X;
                        if (arPoints[i].Y < min_y)
                            min_y = arPoints[i].Y;
                        if (arPoints[i].X > max_x)
                            max_x = arPoints[i].X;
                        if (arPoints[i].Y > max_y)
                            max_y = arPoints[i].Y;
                    }

                    #endregion
                }

                // A negative maxeps becomes 0.0001 of the larger bounding-box side. This affects
                // only DISTANCE mode, since PERCENTAGE has already turned maxeps into a point
                // count.
                if (maxeps < 0)
                {
                    double dif_x = max_x - min_x;
                    double dif_y = max_y - min_y;
                    maxeps = ((dif_x > dif_y) ? dif_x : dif_y) * 0.0001;//选择accu值
                }

                //if we found a max >= maxeps, we have found a new point

                found_max = 1;

                // Greedy refinement. Each pass collects the kept indices in order and measures
                // every unkept point against the chord between its kept neighbours. It then keeps
                // the single farthest unkept point in the whole range. Passes repeat until one
                // adds nothing, so points are added one at a time instead of by recursive
                // splitting.
                while (found_max == 1)
                {
                    found_max = 0;
                    arIndex.Clear();

                    #region 清空arPtsDist数组

                    for (i = start; i <= end; i++)
                    {
                        arPtsDist[i] = 0;
                        if (arNewIndex[i])
                            arIndex.Add(i);
                    }

                    #endregion

                    int num_req = arIndex.Count;

                    #region 点到线段的最短距离

                    //distance calculation
                    for (i = 0; i < num_req - 1; i++)
                    {
                        k = arIndex[i];
                        m = arIndex[i + 1];

                        // Distance from point j to the segment from k to m, computed with devDept
                        // 3D types at z = 0.
                        for (j = k + 1; j < m; j++)
                        {
                            devDept.Geometry.Point3D p0 = new devDept.Geometry.Point3D(arPoints[j].X, arPoints[j].Y);
                            devDept.Geometry.Segment3D line = new devDept.Geometry.Segment3D(new devDept.Geometry.Point3D(arPoints[k].X, arPoints[k].Y),
                                new devDept.Geometry.Point3D(arPoints[m].X, arPoints[m].Y));
                            double d2 = p0.DistanceTo(line);
                            arPtsDist[j] = d2;
                        }
                    }

                    #endregion

                    #region 简化点，只保留该线段划分后新的点数据，存储在arNewIndex中

                    double dist_max = -1;
                    mx_indx = -1;
                    // num_new_points starts at 2 for start and end, then counts kept interior
                    // points.
                    num_new_points = 2;

                    //计算距离最大的点，并且设置为没删除点
                    for (i = start + 1; i < end; i++)
                    {
                        //尚未保留的点
                        if (arNewIndex[i] == false)
                        {
                            //arPtsDist[i]存储中间点到线段的最小距离
                            if (arPtsDist[i] > dist_max)
                            {
                                //新数组的最大距离
                                dist_max = arPtsDist[i];
                                //新数组的对应最大下标
                                mx_indx = i;
                            }
                        }

                        //统计保留的点数量
                        if (arNewIndex[i])
                        {
                            //新的数组数量计算
                            num_new_points += 1;
                        }
                    }

                    #endregion

                    #region 是否应该按照线段方式简化

                    //按照点数量比例简化
                    if (simplification_type == eSimplificationType.PERCENTAGE)
                    {
                        //简化点数量小于设定的范围
                        if (num_new_points < minNumPointsAcceptable)
                        {
                            // PERCENTAGE stops once enough points are kept, whatever their
                            // distances. For 10 points at maxeps 50, 5 points are needed. The
                            // passes that see 2, 3 and 4 kept points each add the farthest one,
                            // and the pass that sees 5 adds none, leaving five points flagged for
                            // removal.
                            if ((mx_indx >= 0))
                            {
                                //最大距离对应的点位置(i)放入新的数组中，剔除每个线段的两点，
                                arNewIndex[mx_indx] = true;//点没有被删除
                                found_max = 1;//找出最大值
                            }//end of if mx_indx >= 0
                        }//end of if num_new_points < minNumPointsAcceptable
                    }
                    else
                    {//按照阈值简化线段上的点，可以超出简化的最大点数

                        //若是距离大于设置的阈值，放入新的数组中
                        if (dist_max > maxeps)
                        {
                            // DISTANCE adds the farthest point only while its distance exceeds
                            // maxeps, so the loop ends once every unkept point lies within maxeps
                            // of its chord.
                            if ((mx_indx >= 0))
                            {
                                arNewIndex[mx_indx] = true;//点没有被删除
                                found_max = 1;//找出最大值
                            }//end of if mx_indx >= 0
                        }

                        //如果距离小于设置的阈值，同时新数组的点数量小于最小数量，放入新的数组中
                        if ((found_max == 0) && (num_new_points < minNumPointsAcceptable))
                        {
                            if ((mx_indx >= 0))
                            {
                                arNewIndex[mx_indx] = true;
                                found_max = 1;
                            }//end of if mx_indx >= 0
                        }//end of if num_new_points < minNumPointsAcceptable
                    }
                    #endregion
                }//end of while

                #endregion
            }
            else//点数不多于5个，不进行简化
            {
                for (i = 0; i < point_count; i++)
                    arNewIndex[i] = true;
            }

            // True means at least one flag is still false, which SimplifyBoundaries reads as
            // points to remove.
            ret_val = false;
            //存在未保留的点，认为简化过点
            if (point_count == arNewIndex.Count)
            {
                for (i = 0; i < point_count; i++)
                {
                    if (arNewIndex[i] == false)
                    {
                        ret_val = true;
                        break;
                    }//end of if
                }//end of for
            }

            return ret_val;

        }
        #endregion

        #region Enum 枚举
        /// <summary>
        /// Selects how DouglasPeuckerSimplification stops. PERCENTAGE keeps a minimum share of the
        /// points, given as a percent. DISTANCE keeps adding points until none deviates from its
        /// chord by more than the tolerance.
        /// </summary>
        public enum eSimplificationType
        {
            PERCENTAGE = 0,
            DISTANCE = 1,
        }
        #endregion
    }
}

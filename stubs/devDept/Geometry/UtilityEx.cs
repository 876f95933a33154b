// Stand-in for devDept.Geometry.UtilityEx (outside library not served by any registry):
// triangulations, convex hulls, curve chaining and circle tangents, computed for real
// (Delaunay in the XY plane, monotone-chain and incremental hulls). Meshing a region to an
// element size is a kernel operation: the stand-in gives the region's plain triangulation.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;

namespace devDept.Geometry
{
    public static class UtilityEx
    {
        #region Triangulation

        public static Mesh Triangulate(IList<Point3D> points) => Triangulate(points, Mesh.natureType.Plain);

        /// <summary>The Delaunay triangulation of the points seen from above (in XY); each keeps its Z.</summary>
        public static Mesh Triangulate(IList<Point3D> points, Mesh.natureType nature) =>
            new Mesh(points.Select(p => (Point3D)p.Clone()).ToList(), Delaunay(points), nature);

        /// <summary>The polygon with holes, triangulated (ear clipping in its plane).</summary>
        public static Mesh Triangulate(IList<Point3D> outer, IList<IList<Point3D>> inner) =>
            Mesh.CreatePlanar(outer, inner ?? new List<IList<Point3D>>(), Mesh.natureType.Plain);

        /// <summary>
        /// The 2D polygon with holes, triangulated: the vertices (boundary then holes) and
        /// counter-clockwise triangles; false when the boundary has fewer than three points.
        /// </summary>
        public static bool Triangulate(IList<Point2D> boundary, IList<IList<Point2D>> holes, bool addPoints, out Point2D[] vertices, out IndexTriangle[] triangles)
        {
            vertices = null;
            triangles = null;
            if (boundary == null || boundary.Count < 3)
            {
                return false;
            }
            IList<IList<Point3D>> holes3D = (holes ?? new List<IList<Point2D>>()).Select(h => (IList<Point3D>)h.Select(p => new Point3D(p.X, p.Y, 0)).ToList()).ToList();
            Mesh m = Mesh.CreatePlanar(boundary.Select(p => new Point3D(p.X, p.Y, 0)).ToList(), holes3D, Mesh.natureType.Plain);
            vertices = m.Vertices.Select(p => new Point2D(p.X, p.Y)).ToArray();
            triangles = m.Triangles.Select(t => (IndexTriangle)t.Clone()).ToArray();
            foreach (IndexTriangle t in triangles)
            {
                Point2D a = vertices[t.V1], b = vertices[t.V2], c = vertices[t.V3];
                if ((b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y) < 0)
                {
                    int v = t.V2;
                    t.V2 = t.V3;
                    t.V3 = v;
                }
            }
            return triangles.Length > 0;
        }

        /// <summary>
        /// The Delaunay triangulation (in XY) of the boundary, the hole outlines and the extra
        /// points, keeping the triangles inside the boundary and outside the holes. The edges are
        /// not forced into the result.
        /// </summary>
        public static Mesh Triangulate(IList<Point3D> boundary, IList<IList<Point3D>> holes, IList<Point3D> points, IList<Segment3D> edges)
        {
            var all = new List<Point3D>(boundary);
            if (holes != null)
            {
                foreach (IList<Point3D> h in holes)
                {
                    all.AddRange(h);
                }
            }
            if (points != null)
            {
                all.AddRange(points);
            }
            Point2D[] outer = boundary.Select(p => new Point2D(p.X, p.Y)).ToArray();
            List<Point2D[]> holes2D = (holes ?? new List<IList<Point3D>>()).Select(h => h.Select(p => new Point2D(p.X, p.Y)).ToArray()).ToList();
            var kept = new List<IndexTriangle>();
            foreach (IndexTriangle t in Delaunay(all))
            {
                var c = new Point2D((all[t.V1].X + all[t.V2].X + all[t.V3].X) / 3, (all[t.V1].Y + all[t.V2].Y + all[t.V3].Y) / 3);
                if (Utility.PointInPolygon(c, outer) && !holes2D.Any(h => Utility.PointInPolygon(c, h)))
                {
                    kept.Add(t);
                }
            }
            return new Mesh(all.Select(p => (Point3D)p.Clone()).ToList(), kept, Mesh.natureType.Plain);
        }

        /// <summary>The region's triangulation; the element size and the count are not used (no refinement).</summary>
        public static Mesh Triangulate(Region region, double elementSize, int count) => region.ConvertToMesh();

        /// <summary>
        /// Bowyer-Watson Delaunay triangulation in XY (points sorted by X, so triangles whose
        /// circumcircle lies wholly to the left are done with). Points repeating an earlier point's
        /// X and Y are left out. Triangles are counter-clockwise seen from +Z.
        /// </summary>
        private static List<IndexTriangle> Delaunay(IList<Point3D> points)
        {
            var result = new List<IndexTriangle>();
            int n = points.Count;
            if (n < 3)
            {
                return result;
            }
            var seen = new HashSet<(double, double)>();
            var order = Enumerable.Range(0, n).Where(i => seen.Add((points[i].X, points[i].Y)))
                .OrderBy(i => points[i].X).ThenBy(i => points[i].Y).ToList();
            double minX = order.Min(i => points[i].X), maxX = order.Max(i => points[i].X);
            double minY = order.Min(i => points[i].Y), maxY = order.Max(i => points[i].Y);
            double span = Math.Max(Math.Max(maxX - minX, maxY - minY), 1e-9) * 20;
            double midX = (minX + maxX) / 2, midY = (minY + maxY) / 2;
            var xs = new double[n + 3];
            var ys = new double[n + 3];
            for (int i = 0; i < n; i++)
            {
                xs[i] = points[i].X;
                ys[i] = points[i].Y;
            }
            xs[n] = midX - span; ys[n] = midY - span;
            xs[n + 1] = midX + span; ys[n + 1] = midY - span;
            xs[n + 2] = midX; ys[n + 2] = midY + span;

            var open = new List<Tri> { new Tri(n, n + 1, n + 2, xs, ys) };
            var done = new List<Tri>();
            var edges = new Dictionary<(int, int), int>();
            foreach (int p in order)
            {
                double px = xs[p], py = ys[p];
                edges.Clear();
                for (int k = open.Count - 1; k >= 0; k--)
                {
                    Tri t = open[k];
                    double dx = px - t.Cx;
                    if (dx > 0 && dx * dx > t.R2)
                    {
                        done.Add(t);
                        open.RemoveAt(k);
                        continue;
                    }
                    double dy = py - t.Cy;
                    if (dx * dx + dy * dy <= t.R2 * (1 + 1e-12))
                    {
                        AddEdge(edges, t.A, t.B);
                        AddEdge(edges, t.B, t.C);
                        AddEdge(edges, t.C, t.A);
                        open.RemoveAt(k);
                    }
                }
                foreach (var e in edges)
                {
                    if (e.Value == 1)
                    {
                        open.Add(new Tri(e.Key.Item1, e.Key.Item2, p, xs, ys));
                    }
                }
            }
            foreach (Tri t in done.Concat(open))
            {
                if (t.A >= n || t.B >= n || t.C >= n)
                {
                    continue;
                }
                double area2 = (xs[t.B] - xs[t.A]) * (ys[t.C] - ys[t.A]) - (xs[t.C] - xs[t.A]) * (ys[t.B] - ys[t.A]);
                if (area2 == 0)
                {
                    continue;
                }
                result.Add(area2 > 0 ? new IndexTriangle(t.A, t.B, t.C) : new IndexTriangle(t.A, t.C, t.B));
            }
            return result;
        }

        private static void AddEdge(Dictionary<(int, int), int> edges, int a, int b)
        {
            var key = a < b ? (a, b) : (b, a);
            edges.TryGetValue(key, out int count);
            edges[key] = count + 1;
        }

        /// <summary>A triangle of the Delaunay sweep with its circumcircle.</summary>
        private sealed class Tri
        {
            public readonly int A, B, C;
            public readonly double Cx, Cy, R2;

            public Tri(int a, int b, int c, double[] xs, double[] ys)
            {
                A = a;
                B = b;
                C = c;
                double ax = xs[a], ay = ys[a], bx = xs[b], by = ys[b], cx = xs[c], cy = ys[c];
                double d = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
                if (d == 0)
                {
                    // Collinear: a circle that holds everything, so the triangle is replaced at once.
                    Cx = (ax + bx + cx) / 3;
                    Cy = (ay + by + cy) / 3;
                    R2 = double.MaxValue;
                    return;
                }
                double a2 = ax * ax + ay * ay, b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
                Cx = (a2 * (by - cy) + b2 * (cy - ay) + c2 * (ay - by)) / d;
                Cy = (a2 * (cx - bx) + b2 * (ax - cx) + c2 * (bx - ax)) / d;
                R2 = (ax - Cx) * (ax - Cx) + (ay - Cy) * (ay - Cy);
            }
        }

        #endregion

        #region Convex hulls

        /// <summary>The convex hull of the points, counter-clockwise from the lowest-leftmost one; when <paramref name="closed"/> the first point is repeated at the end.</summary>
        public static Point2D[] ConvexHull2D(IList<Point2D> points, bool closed)
        {
            List<Point2D> hull = Hull(points.Select(p => new Point2D(p.X, p.Y)).ToList(), p => p.X, p => p.Y);
            if (closed && hull.Count > 0)
            {
                hull.Add((Point2D)hull[0].Clone());
            }
            return hull.ToArray();
        }

        /// <summary>The convex hull of the points as a closed polyline in the XY plane.</summary>
        public static LinearPath ConvexHull2D(IList<Point2D> points) =>
            new LinearPath(ConvexHull2D(points, true).Select(p => new Point3D(p.X, p.Y, 0)).ToArray());

        /// <summary>The convex hull of the points seen from above (XY) as a closed polyline through the hull points, each keeping its Z.</summary>
        public static LinearPath ConvexHull2D(Point3D[] points)
        {
            List<Point3D> hull = Hull(points.Select(p => (Point3D)p.Clone()).ToList(), p => p.X, p => p.Y);
            if (hull.Count > 0)
            {
                hull.Add((Point3D)hull[0].Clone());
            }
            return new LinearPath(hull.ToArray());
        }

        /// <summary>Andrew's monotone chain: hull points counter-clockwise, collinear ones left out.</summary>
        private static List<T> Hull<T>(List<T> pts, Func<T, double> x, Func<T, double> y)
        {
            pts = pts.OrderBy(x).ThenBy(y).ToList();
            if (pts.Count < 3)
            {
                return pts;
            }
            double Cross(T o, T a, T b) => (x(a) - x(o)) * (y(b) - y(o)) - (y(a) - y(o)) * (x(b) - x(o));
            var hull = new List<T>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                IEnumerable<T> seq = pass == 0 ? pts : Enumerable.Reverse(pts);
                foreach (T p in seq)
                {
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0)
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            return hull;
        }

        /// <summary>
        /// The 3D convex hull of the points as a closed mesh of outward-facing triangles over the
        /// hull points (incremental construction); null when the points are all in one plane.
        /// <paramref name="tolerance"/> is how far outside a face a point must be to count (0: a
        /// tolerance relative to the points' extent).
        /// </summary>
        public static Mesh ConvexHull(IList<Point3D> points, double tolerance = 0, bool smooth = false, bool weld = true)
        {
            var pts = Utility.GetUniqueVertices(points);
            if (pts.Count < 4)
            {
                return null;
            }
            Utility.BoundingBox(pts, out Point3D min, out Point3D max);
            double eps = tolerance > 0 ? tolerance : 1e-10 * Math.Max(1, Point3D.Distance(min, max));
            // A first tetrahedron: two far-apart points, the farthest from their line, the farthest from their plane.
            int i0 = 0, i1 = 0;
            for (int i = 1; i < pts.Count; i++)
            {
                if (pts[i].X < pts[i0].X) i0 = i;
                if (pts[i].X > pts[i1].X) i1 = i;
            }
            if (i0 == i1)
            {
                i1 = Enumerable.Range(0, pts.Count).OrderByDescending(i => Point3D.DistanceSquared(pts[i], pts[i0])).First();
            }
            var line = new Segment3D(pts[i0], pts[i1]);
            int i2 = Enumerable.Range(0, pts.Count).OrderByDescending(i => line.DistanceTo(pts[i]) * (line.Length > 0 ? 1 : 0) + (line.Length > 0 ? 0 : Point3D.Distance(pts[i], pts[i0]))).First();
            var n012 = new Vector3D(pts[i0], pts[i1], pts[i2]);
            if (n012.Length <= eps)
            {
                return null;
            }
            var pe = new PlaneEquation(pts[i0], n012);
            int i3 = Enumerable.Range(0, pts.Count).OrderByDescending(i => Math.Abs(pe.DistanceTo(pts[i]))).First();
            if (Math.Abs(pe.DistanceTo(pts[i3])) <= eps)
            {
                return null;
            }
            var faces = new List<int[]>();
            if (pe.DistanceTo(pts[i3]) > 0)
            {
                faces.Add(new[] { i0, i2, i1 });
                faces.Add(new[] { i0, i1, i3 });
                faces.Add(new[] { i1, i2, i3 });
                faces.Add(new[] { i2, i0, i3 });
            }
            else
            {
                faces.Add(new[] { i0, i1, i2 });
                faces.Add(new[] { i1, i0, i3 });
                faces.Add(new[] { i2, i1, i3 });
                faces.Add(new[] { i0, i2, i3 });
            }
            for (int p = 0; p < pts.Count; p++)
            {
                if (p == i0 || p == i1 || p == i2 || p == i3)
                {
                    continue;
                }
                var visible = faces.Where(f => new PlaneEquation(pts[f[0]], new Vector3D(pts[f[0]], pts[f[1]], pts[f[2]])).DistanceTo(pts[p]) > eps).ToList();
                if (visible.Count == 0)
                {
                    continue;
                }
                // Horizon: directed edges of visible faces whose reverse is not on a visible face.
                var visibleEdges = new HashSet<(int, int)>();
                foreach (int[] f in visible)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        visibleEdges.Add((f[k], f[(k + 1) % 3]));
                    }
                }
                foreach (int[] f in visible)
                {
                    faces.Remove(f);
                }
                foreach (var e in visibleEdges)
                {
                    if (!visibleEdges.Contains((e.Item2, e.Item1)))
                    {
                        faces.Add(new[] { e.Item1, e.Item2, p });
                    }
                }
            }
            // Keep only the hull points, renumbered.
            var index = new Dictionary<int, int>();
            var vertices = new List<Point3D>();
            var triangles = new List<IndexTriangle>();
            int Map(int i)
            {
                if (!index.TryGetValue(i, out int j))
                {
                    j = vertices.Count;
                    index.Add(i, j);
                    vertices.Add((Point3D)pts[i].Clone());
                }
                return j;
            }
            foreach (int[] f in faces)
            {
                triangles.Add(new IndexTriangle(Map(f[0]), Map(f[1]), Map(f[2])));
            }
            return new Mesh(vertices, triangles, smooth ? Mesh.natureType.Smooth : Mesh.natureType.Plain);
        }

        #endregion

        #region Frustum

        /// <summary>
        /// True when each of the first <paramref name="count"/> vertices is inside the frustum: on
        /// the positive side of every plane (each plane's normal pointing inwards).
        /// </summary>
        public static bool AllVerticesInFrustum(devDept.Eyeshot.FrustumParams data, IList<Point3D> vertices, int count)
        {
            for (int i = 0; i < count; i++)
            {
                foreach (PlaneEquation plane in data.Frustum)
                {
                    if (plane.DistanceTo(vertices[i]) < 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        #endregion

        #region Curves and circles

        /// <summary>
        /// Reorders the curves into a chain, each starting where the one before ends (the nearest
        /// free end is taken), and reverses those that run the wrong way.
        /// </summary>
        public static void SortAndOrient(IList<ICurve> curves)
        {
            if (curves == null || curves.Count < 2)
            {
                return;
            }
            var free = curves.Skip(1).ToList();
            var chain = new List<ICurve> { curves[0] };
            while (free.Count > 0)
            {
                Point3D end = chain[chain.Count - 1].EndPoint;
                ICurve best = null;
                bool reverse = false;
                double bestDistance = double.MaxValue;
                foreach (ICurve c in free)
                {
                    double ds = Point3D.Distance(end, c.StartPoint), de = Point3D.Distance(end, c.EndPoint);
                    if (ds < bestDistance)
                    {
                        best = c;
                        bestDistance = ds;
                        reverse = false;
                    }
                    if (de < bestDistance)
                    {
                        best = c;
                        bestDistance = de;
                        reverse = true;
                    }
                }
                if (reverse)
                {
                    best.Reverse();
                }
                free.Remove(best);
                chain.Add(best);
            }
            for (int i = 0; i < chain.Count; i++)
            {
                curves[i] = chain[i];
            }
        }

        /// <summary>
        /// The lines touching both circles (in the first circle's XY level): the two outer
        /// tangents, then the two inner ones when the circles are apart; each runs from its
        /// touching point on the first circle to that on the second.
        /// </summary>
        public static Line[] GetLinesTangentToTwoCircles(Circle c1, Circle c2)
        {
            var lines = new List<Line>();
            double dx = c2.Center.X - c1.Center.X, dy = c2.Center.Y - c1.Center.Y, d = Math.Sqrt(dx * dx + dy * dy);
            if (d == 0)
            {
                return lines.ToArray();
            }
            double ux = dx / d, uy = dy / d, z = c1.Center.Z;
            foreach (int s in new[] { 1, -1 })
            {
                // Unit normal n of the line: n . (c2 - c1) = s r2 - r1.
                double a = (s * c2.Radius - c1.Radius) / d;
                if (a * a > 1)
                {
                    continue;
                }
                double h = Math.Sqrt(Math.Max(0, 1 - a * a));
                foreach (int k in new[] { 1, -1 })
                {
                    double nx = a * ux - k * h * uy, ny = a * uy + k * h * ux;
                    var p1 = new Point3D(c1.Center.X - c1.Radius * nx, c1.Center.Y - c1.Radius * ny, z);
                    var p2 = new Point3D(c2.Center.X - s * c2.Radius * nx, c2.Center.Y - s * c2.Radius * ny, z);
                    lines.Add(new Line(p1, p2));
                    if (h == 0)
                    {
                        break;
                    }
                }
            }
            return lines.ToArray();
        }

        /// <summary>
        /// The circles of the given radius (in the first circle's XY level) touching both circles
        /// from outside, or, when <paramref name="flip"/> is set, holding both inside. Trimming
        /// to arcs is not done here: <paramref name="trim"/> is not used.
        /// </summary>
        public static Circle[] GetCirclesTangentToTwoCircles(Circle c1, Circle c2, double radius, bool trim, bool flip)
        {
            double d1 = flip ? radius - c1.Radius : radius + c1.Radius;
            double d2 = flip ? radius - c2.Radius : radius + c2.Radius;
            var result = new List<Circle>();
            double dx = c2.Center.X - c1.Center.X, dy = c2.Center.Y - c1.Center.Y, d = Math.Sqrt(dx * dx + dy * dy);
            if (d == 0 || d1 < 0 || d2 < 0 || d > d1 + d2 || d < Math.Abs(d1 - d2))
            {
                return result.ToArray();
            }
            // Centres: where the circles of radius d1 about c1 and d2 about c2 meet.
            double a = (d1 * d1 - d2 * d2 + d * d) / (2 * d);
            double h = Math.Sqrt(Math.Max(0, d1 * d1 - a * a));
            double mx = c1.Center.X + a * dx / d, my = c1.Center.Y + a * dy / d;
            result.Add(new Circle(new Point3D(mx - h * dy / d, my + h * dx / d, c1.Center.Z), radius));
            if (h > 0)
            {
                result.Add(new Circle(new Point3D(mx + h * dy / d, my - h * dx / d, c1.Center.Z), radius));
            }
            return result.ToArray();
        }

        #endregion
    }
}

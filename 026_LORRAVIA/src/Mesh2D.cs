using System;
using System.Collections.Generic;
using System.Linq;
using Dallatix.RTree;

namespace LORRAVIA
{
    /// <summary>
    /// A 2D triangular mesh of a region bounded by an exterior polygon, with closed interior
    /// boundaries and open interfaces inside it. The mesh is a Delaunay triangulation of the
    /// boundary nodes only (no internal nodes are added) into which every boundary segment is
    /// then forced as an edge, so the triangles fall into closed regions.
    ///
    /// Points 0 to 3 are the corners of a frame around the region; triangles using them, and
    /// triangles outside the exterior polygon, are exterior. Triangles form a circular linked list
    /// starting at Triangles; edge E1 joins P1 and P2, E2 joins P2 and P3, E3 joins P3 and P1, and
    /// each TEdge knows the triangles on both of its sides. The non-exterior triangles are also
    /// kept in the fast element store, in list order.
    /// </summary>
    public class Mesh2D : CAD2DGeometryNode
    {
        public enum nodeType
        {
            /// <summary>
            /// Only the boundary nodes are meshed.
            /// </summary>
            NOINTERNAL
        }

        public enum elementType
        {
            /// <summary>
            /// Three-node triangles.
            /// </summary>
            TRIANGLE
        }

        /// <summary>
        /// The frame is this fraction of the region's size away from the region on each side.
        /// </summary>
        private const double FRAME_MARGIN = 0.1;

        protected nodeType node_type = nodeType.NOINTERNAL;
        protected elementType element_type = elementType.TRIANGLE;

        public List<TPoint> Points { get; } = new List<TPoint>();

        /// <summary>
        /// First triangle of the circular list; null before meshing.
        /// </summary>
        public Triangle Triangles { get; protected set; }

        /// <summary>
        /// Node indices of the exterior polygon, in order.
        /// </summary>
        public List<int> ExteriorNodes { get; } = new List<int>();

        /// <summary>
        /// The closed interior boundaries as meshed, and their node indices.
        /// </summary>
        public List<List<LORRAVIA2DPoint>> Interiors { get; } = new List<List<LORRAVIA2DPoint>>();
        public List<List<int>> InteriorNodes { get; } = new List<List<int>>();

        /// <summary>
        /// The open interfaces as meshed, and their node indices.
        /// </summary>
        public List<List<LORRAVIA2DPoint>> Interfaces { get; } = new List<List<LORRAVIA2DPoint>>();
        public List<List<int>> InterfaceNodes { get; } = new List<List<int>>();

        /// <summary>
        /// The fast element store: one element per non-exterior triangle; null when there is none.
        /// </summary>
        protected List<fastelement> fast;

        /// <summary>
        /// R-tree of the fast elements by their boxes; built on demand by Build_RTree.
        /// </summary>
        protected RTree<int> p_RTree;
        protected List<int> rtree_hits = new List<int>();

        /// <summary>
        /// Extents of the exterior polygon.
        /// </summary>
        protected double left, right, lower, upper;
        protected LORRAVIA2DRect bound_rect = new LORRAVIA2DRect();

        protected Mesh2D()
        {
        }

        public Mesh2D(string name, IStagedProject stagedProject) : base(name, stagedProject)
        {
        }

        public LORRAVIA2DRect GetExtents()
        {
            return new LORRAVIA2DRect(new LORRAVIA2DPoint(bound_rect.Left, bound_rect.Top), new LORRAVIA2DPoint(bound_rect.Right, bound_rect.Bottom));
        }

        /// <summary>
        /// Drops the mesh; with notify the views are told to redraw.
        /// </summary>
        public void ResetMesh(bool notify)
        {
            Points.Clear();
            Triangles = null;
            ExteriorNodes.Clear();
            Interiors.Clear();
            InteriorNodes.Clear();
            Interfaces.Clear();
            InterfaceNodes.Clear();
            fast = null;
            p_RTree = null;
            rtree_hits.Clear();
            left = right = lower = upper = 0.0;
            bound_rect = new LORRAVIA2DRect();
            if (notify)
            {
                ForceVisualizationUpdate();
            }
        }

        /// <summary>
        /// Meshes the region inside the exterior polyline, with the secondary polylines inside it
        /// as boundaries: closed ones as interiors, open ones as interfaces. Coincident vertices
        /// become one node. The polylines are expected to meet only at vertices, as the geometry
        /// rules leave them. An exterior of fewer than three vertices leaves no mesh.
        /// </summary>
        public void MeshPolylines(Polyline2DNode exterior, IList<Polyline2DNode> secondaryNodes)
        {
            ResetMesh(false);

            List<LORRAVIA2DPoint> exteriorPoints = exterior?.Polyline?.PointsForDrawing;
            if (exteriorPoints == null || exteriorPoints.Count < 3)
            {
                ForceVisualizationUpdate();
                return;
            }

            left = exteriorPoints.Min(p => p.X);
            right = exteriorPoints.Max(p => p.X);
            lower = exteriorPoints.Min(p => p.Y);
            upper = exteriorPoints.Max(p => p.Y);
            bound_rect = new LORRAVIA2DRect(new LORRAVIA2DPoint(left, upper), new LORRAVIA2DPoint(right, lower));

            double size = Math.Max(right - left, upper - lower);
            double eps = Math.Max(size, 1.0) * 1e-9;
            double margin = Math.Max(size, 1.0) * FRAME_MARGIN;
            Points.Add(new TPoint(left - margin, lower - margin));
            Points.Add(new TPoint(right + margin, lower - margin));
            Points.Add(new TPoint(right + margin, upper + margin));
            Points.Add(new TPoint(left - margin, upper + margin));

            ExteriorNodes.AddRange(addNodes(exteriorPoints, eps));
            foreach (Polyline2DNode node in secondaryNodes ?? new List<Polyline2DNode>())
            {
                List<LORRAVIA2DPoint> pts = node?.Polyline?.PointsForDrawing;
                if (pts == null || pts.Count < 2)
                {
                    continue;
                }
                List<int> nodes = addNodes(pts, eps);
                if (node.Polyline.IsPolygon && pts.Count > 2)
                {
                    Interiors.Add(new List<LORRAVIA2DPoint>(pts));
                    InteriorNodes.Add(nodes);
                }
                else
                {
                    Interfaces.Add(new List<LORRAVIA2DPoint>(pts));
                    InterfaceNodes.Add(nodes);
                }
            }

            // A node of one boundary lying on a segment of another becomes a node of both, so the
            // boundary lists name the very edges of the mesh.
            refine(ExteriorNodes, true, eps);
            InteriorNodes.ForEach(nodes => refine(nodes, true, eps));
            InterfaceNodes.ForEach(nodes => refine(nodes, false, eps));

            foreach (int n in ExteriorNodes.Concat(InteriorNodes.SelectMany(l => l)).Concat(InterfaceNodes.SelectMany(l => l)))
            {
                Points[n].flag = true;
            }

            var triangulation = new Triangulation(Points, eps);
            foreach (var segment in boundarySegments(includeInterfaces: true))
            {
                triangulation.InsertConstraint(segment.Item1, segment.Item2);
            }

            buildTriangles(triangulation.Triangles);
            ForceVisualizationUpdate();
        }

        public void GetNode(int index, LORRAVIA2DPoint point)
        {
            point.Set(Points[index].X, Points[index].Y);
        }

        /// <summary>
        /// The m_fast_triangle_id of the triangles across edges P1P2, P2P3 and P3P1; -1 where no
        /// triangle is there.
        /// </summary>
        public void AttachedTriangles(Triangle T, out int T12id, out int T23id, out int T31id)
        {
            T12id = find_triangle_on_other_side(T, T.E1)?.m_fast_triangle_id ?? -1;
            T23id = find_triangle_on_other_side(T, T.E2)?.m_fast_triangle_id ?? -1;
            T31id = find_triangle_on_other_side(T, T.E3)?.m_fast_triangle_id ?? -1;
        }

        /// <summary>
        /// The triangle sharing edge E with T; null on the outside of the mesh.
        /// </summary>
        public Triangle find_triangle_on_other_side(Triangle T, TEdge E)
        {
            if (E == null)
            {
                return null;
            }
            return E.Head.T == T ? E.Tail.T : E.Head.T;
        }

        /// <summary>
        /// True when the edge between nodes n1 and n2 is a segment of the exterior or of an
        /// interior boundary, or, with includeInterfaces, of an interface. isExterior tells
        /// whether it is on the exterior.
        /// </summary>
        public bool IsBoundaryEdge(int n1, int n2, bool includeInterfaces, out bool isExterior)
        {
            isExterior = false;
            foreach (var segment in boundarySegments(includeInterfaces, exteriorOnly: false))
            {
                if (segment.Item1 == n1 && segment.Item2 == n2 || segment.Item1 == n2 && segment.Item2 == n1)
                {
                    isExterior = isExteriorSegment(n1, n2);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the segment between nodes p1 and p2, in either direction, is in one of the
        /// segment lists.
        /// </summary>
        protected bool CheckLineSegment(int p1, int p2,
            List<Tuple<int, int>> Exterior_USet,
            List<Tuple<int, int>> Interior_USet,
            List<Tuple<int, int>> Interface_USet)
        {
            bool matches(Tuple<int, int> s) => s.Item1 == p1 && s.Item2 == p2 || s.Item1 == p2 && s.Item2 == p1;
            return Exterior_USet.Any(matches) || Interior_USet.Any(matches) || Interface_USet.Any(matches);
        }

        #region Fast element store

        public int GetNumFastElements()
        {
            return fast?.Count ?? 0;
        }

        /// <summary>
        /// The nodes of element id go into element; material is its triangle's material at the
        /// stage.
        /// </summary>
        public void FastGetElement(int id, Stage stage, out PropertyData material, ref int[] element)
        {
            fastelement fe = fast[id];
            Array.Copy(fe.nodes, element, Math.Min(fe.nodes.Length, element.Length));
            material = fe.pTriangle.getPropertyAt(stage);
        }

        /// <summary>
        /// Drops the fast element store, and with it the R-tree over it.
        /// </summary>
        public void RemoveFastGetElement()
        {
            fast = null;
            p_RTree = null;
        }

        /// <summary>
        /// Gives every triangle of region r the id r in m_fast_element_id.
        /// </summary>
        protected void mark_all_triangles_regions_as_fast_id(List<List<Triangle>> arRegionTriangles)
        {
            for (int r = 0; r < arRegionTriangles.Count; r++)
            {
                foreach (Triangle T in arRegionTriangles[r])
                {
                    T.m_fast_element_id = r;
                }
            }
        }

        public bool RTree_exists()
        {
            return p_RTree != null;
        }

        /// <summary>
        /// Indexes the fast elements by the boxes of their triangles.
        /// </summary>
        public void Build_RTree()
        {
            p_RTree = new RTree<int>();
            if (fast == null)
            {
                return;
            }
            for (int i = 0; i < fast.Count; i++)
            {
                int[] n = fast[i].nodes;
                double minX = Math.Min(Points[n[0]].X, Math.Min(Points[n[1]].X, Points[n[2]].X));
                double maxX = Math.Max(Points[n[0]].X, Math.Max(Points[n[1]].X, Points[n[2]].X));
                double minY = Math.Min(Points[n[0]].Y, Math.Min(Points[n[1]].Y, Points[n[2]].Y));
                double maxY = Math.Max(Points[n[0]].Y, Math.Max(Points[n[1]].Y, Points[n[2]].Y));
                p_RTree.Add(new Rectangle(new[] { minX, minY }, new[] { maxX, maxY }), i);
            }
        }

        #endregion

        /// <summary>
        /// Node indices of the points; a point within eps of an existing node (frame corners
        /// excepted) reuses that node.
        /// </summary>
        private List<int> addNodes(List<LORRAVIA2DPoint> pts, double eps)
        {
            var nodes = new List<int>(pts.Count);
            foreach (LORRAVIA2DPoint p in pts)
            {
                int found = -1;
                for (int i = 4; i < Points.Count; i++)
                {
                    if (Math.Abs(Points[i].X - p.X) <= eps && Math.Abs(Points[i].Y - p.Y) <= eps)
                    {
                        found = i;
                        break;
                    }
                }
                if (found == -1)
                {
                    Points.Add(new TPoint(p.X, p.Y));
                    found = Points.Count - 1;
                }
                // A repeated vertex in a row adds no segment.
                if (nodes.Count == 0 || nodes[nodes.Count - 1] != found)
                {
                    nodes.Add(found);
                }
            }
            return nodes;
        }

        /// <summary>
        /// Inserts into the node list every other node lying inside one of its segments, in order
        /// along the segment.
        /// </summary>
        private void refine(List<int> nodes, bool closed, double eps)
        {
            int segments = closed ? nodes.Count : nodes.Count - 1;
            var refined = new List<int>(nodes.Count);
            for (int i = 0; i < segments; i++)
            {
                int a = nodes[i], b = nodes[(i + 1) % nodes.Count];
                refined.Add(a);
                TPoint pa = Points[a], pb = Points[b];
                double dx = pb.X - pa.X, dy = pb.Y - pa.Y;
                double length2 = dx * dx + dy * dy;
                if (length2 == 0.0)
                    continue;
                var onSegment = new List<(double along, int node)>();
                for (int n = 4; n < Points.Count; n++)
                {
                    if (n == a || n == b)
                        continue;
                    double along = ((Points[n].X - pa.X) * dx + (Points[n].Y - pa.Y) * dy) / length2;
                    double offset = Math.Abs((Points[n].X - pa.X) * dy - (Points[n].Y - pa.Y) * dx) / Math.Sqrt(length2);
                    if (along > 0.0 && along < 1.0 && offset <= eps)
                        onSegment.Add((along, n));
                }
                refined.AddRange(onSegment.OrderBy(o => o.along).Select(o => o.node));
            }
            if (!closed && nodes.Count > 0)
            {
                refined.Add(nodes[nodes.Count - 1]);
            }
            nodes.Clear();
            nodes.AddRange(refined);
        }

        /// <summary>
        /// The segments of the exterior, the interiors and, optionally, the interfaces.
        /// </summary>
        private IEnumerable<Tuple<int, int>> boundarySegments(bool includeInterfaces, bool exteriorOnly = false)
        {
            foreach (var s in closedSegments(ExteriorNodes))
                yield return s;
            if (exteriorOnly)
                yield break;
            foreach (var ring in InteriorNodes)
                foreach (var s in closedSegments(ring))
                    yield return s;
            if (includeInterfaces)
                foreach (var line in InterfaceNodes)
                    for (int i = 0; i + 1 < line.Count; i++)
                        yield return Tuple.Create(line[i], line[i + 1]);
        }

        private static IEnumerable<Tuple<int, int>> closedSegments(List<int> ring)
        {
            for (int i = 0; i < ring.Count; i++)
            {
                int next = ring[(i + 1) % ring.Count];
                if (next != ring[i])
                    yield return Tuple.Create(ring[i], next);
            }
        }

        private bool isExteriorSegment(int n1, int n2)
        {
            return closedSegments(ExteriorNodes).Any(s => s.Item1 == n1 && s.Item2 == n2 || s.Item1 == n2 && s.Item2 == n1);
        }

        /// <summary>
        /// Even-odd test of the point against the exterior polygon.
        /// </summary>
        private bool insideExterior(double x, double y)
        {
            bool inside = false;
            for (int i = 0, j = ExteriorNodes.Count - 1; i < ExteriorNodes.Count; j = i++)
            {
                TPoint a = Points[ExteriorNodes[i]], b = Points[ExteriorNodes[j]];
                if ((a.Y > y) != (b.Y > y) && x < (b.X - a.X) * (y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// Makes the linked triangles, their shared edges and the fast element store from the
        /// counter-clockwise node triples.
        /// </summary>
        private void buildTriangles(List<int[]> triples)
        {
            var edges = new Dictionary<(int, int), TEdge>();
            TEdge edgeFor(int a, int b, Triangle T)
            {
                var key = a < b ? (a, b) : (b, a);
                if (edges.TryGetValue(key, out TEdge e))
                {
                    // The second triangle runs the edge the other way, from its head.
                    e.Head.T = T;
                    return e;
                }
                e = new TEdge(a, b);
                e.Tail.T = T;
                edges[key] = e;
                return e;
            }

            fast = new List<fastelement>();
            Triangle first = null, previous = null;
            int triangleId = 0;
            foreach (int[] t in triples)
            {
                var T = new Triangle(StagedProject, null) { P1 = t[0], P2 = t[1], P3 = t[2] };
                T.E1 = edgeFor(t[0], t[1], T);
                T.E2 = edgeFor(t[1], t[2], T);
                T.E3 = edgeFor(t[2], t[0], T);

                double cx = (Points[t[0]].X + Points[t[1]].X + Points[t[2]].X) / 3.0;
                double cy = (Points[t[0]].Y + Points[t[1]].Y + Points[t[2]].Y) / 3.0;
                T.exterior = t[0] < 4 || t[1] < 4 || t[2] < 4 || !insideExterior(cx, cy);
                T.interior = !T.exterior;
                T.m_fast_triangle_id = triangleId++;
                if (!T.exterior)
                {
                    T.m_fast_element_id = fast.Count;
                    var fe = new fastelement { pTriangle = T };
                    fe.nodes[0] = t[0];
                    fe.nodes[1] = t[1];
                    fe.nodes[2] = t[2];
                    fast.Add(fe);
                }

                if (first == null)
                {
                    first = T;
                }
                else
                {
                    previous.Next = T;
                    T.Previous = previous;
                }
                previous = T;
            }

            if (first != null)
            {
                previous.Next = first;
                first.Previous = previous;
            }
            Triangles = first;
        }

        /// <summary>
        /// Delaunay triangulation of the nodes inside the frame of nodes 0 to 3 (Bowyer-Watson),
        /// into which boundary segments are then forced by flipping the edges they cross.
        /// Triangles are node triples in counter-clockwise order.
        /// </summary>
        private class Triangulation
        {
            private readonly List<TPoint> _points;
            private readonly double _eps;
            public readonly List<int[]> Triangles = new List<int[]>();

            public Triangulation(List<TPoint> points, double eps)
            {
                _points = points;
                _eps = eps;
                Triangles.Add(new[] { 0, 1, 2 });
                Triangles.Add(new[] { 0, 2, 3 });
                for (int i = 4; i < points.Count; i++)
                {
                    insertPoint(i);
                }
            }

            private double orient(int a, int b, int c)
            {
                TPoint pa = _points[a], pb = _points[b], pc = _points[c];
                return (pb.X - pa.X) * (pc.Y - pa.Y) - (pb.Y - pa.Y) * (pc.X - pa.X);
            }

            private bool inCircumcircle(int[] t, int p)
            {
                TPoint a = _points[t[0]], b = _points[t[1]], c = _points[t[2]], d = _points[p];
                double adx = a.X - d.X, ady = a.Y - d.Y;
                double bdx = b.X - d.X, bdy = b.Y - d.Y;
                double cdx = c.X - d.X, cdy = c.Y - d.Y;
                double det = (adx * adx + ady * ady) * (bdx * cdy - cdx * bdy)
                           - (bdx * bdx + bdy * bdy) * (adx * cdy - cdx * ady)
                           + (cdx * cdx + cdy * cdy) * (adx * bdy - bdx * ady);
                return det > 0.0;
            }

            private void insertPoint(int p)
            {
                var bad = Triangles.Where(t => inCircumcircle(t, p)).ToList();
                if (bad.Count == 0)
                {
                    // On the circle of every triangle around it; the containing one is used.
                    bad = Triangles.Where(t => orient(t[0], t[1], p) >= 0 && orient(t[1], t[2], p) >= 0 && orient(t[2], t[0], p) >= 0).Take(1).ToList();
                }

                // The cavity's outline: edges of bad triangles that no other bad triangle shares.
                var count = new Dictionary<(int, int), int>();
                foreach (var t in bad)
                    for (int k = 0; k < 3; k++)
                    {
                        var key = edgeKey(t[k], t[(k + 1) % 3]);
                        count[key] = count.TryGetValue(key, out int n) ? n + 1 : 1;
                    }

                foreach (var t in bad)
                    Triangles.Remove(t);
                foreach (var t in bad)
                    for (int k = 0; k < 3; k++)
                    {
                        int a = t[k], b = t[(k + 1) % 3];
                        if (count[edgeKey(a, b)] == 1)
                            Triangles.Add(new[] { a, b, p });
                    }
            }

            private static (int, int) edgeKey(int a, int b) => a < b ? (a, b) : (b, a);

            private bool hasEdge(int a, int b) => Triangles.Any(t => Array.IndexOf(t, a) >= 0 && Array.IndexOf(t, b) >= 0);

            /// <summary>
            /// Forces the segment a-b into the triangulation; a node lying on the segment splits
            /// it in two.
            /// </summary>
            public void InsertConstraint(int a, int b)
            {
                if (a == b || hasEdge(a, b))
                    return;

                TPoint pa = _points[a], pb = _points[b];
                double length = Math.Sqrt((pb.X - pa.X) * (pb.X - pa.X) + (pb.Y - pa.Y) * (pb.Y - pa.Y));
                for (int n = 4; n < _points.Count; n++)
                {
                    if (n == a || n == b)
                        continue;
                    TPoint pn = _points[n];
                    double along = ((pn.X - pa.X) * (pb.X - pa.X) + (pn.Y - pa.Y) * (pb.Y - pa.Y)) / (length * length);
                    if (along > 0.0 && along < 1.0 && Math.Abs(orient(a, b, n)) / length <= _eps)
                    {
                        InsertConstraint(a, n);
                        InsertConstraint(n, b);
                        return;
                    }
                }

                // Flip the edges crossing a-b until none is left; an edge whose quadrilateral is
                // not convex is put back and tried again after the others.
                var crossing = new Queue<(int, int)>(crossingEdges(a, b));
                int guard = 100 * (crossing.Count + 1) * (crossing.Count + 1);
                while (crossing.Count > 0 && guard-- > 0)
                {
                    var (u, v) = crossing.Dequeue();
                    int[] t1 = Triangles.FirstOrDefault(t => containsDirected(t, u, v));
                    int[] t2 = Triangles.FirstOrDefault(t => containsDirected(t, v, u));
                    if (t1 == null || t2 == null)
                        continue;
                    int w1 = t1.First(x => x != u && x != v);
                    int w2 = t2.First(x => x != u && x != v);
                    // The quadrilateral u, w2, v, w1 is convex when w1 and w2 lie on opposite
                    // sides of u-v and u and v on opposite sides of w1-w2.
                    if (orient(w1, w2, u) * orient(w1, w2, v) >= 0.0)
                    {
                        crossing.Enqueue((u, v));
                        continue;
                    }
                    Triangles.Remove(t1);
                    Triangles.Remove(t2);
                    Triangles.Add(ccw(w1, w2, u));
                    Triangles.Add(ccw(w2, w1, v));
                    if (!(w1 == a || w1 == b || w2 == a || w2 == b) && segmentsCross(a, b, w1, w2))
                        crossing.Enqueue((w1, w2));
                }
            }

            private int[] ccw(int a, int b, int c) => orient(a, b, c) > 0.0 ? new[] { a, b, c } : new[] { a, c, b };

            private static bool containsDirected(int[] t, int u, int v)
            {
                for (int k = 0; k < 3; k++)
                    if (t[k] == u && t[(k + 1) % 3] == v)
                        return true;
                return false;
            }

            private bool segmentsCross(int a, int b, int c, int d)
            {
                return orient(a, b, c) * orient(a, b, d) < 0.0 && orient(c, d, a) * orient(c, d, b) < 0.0;
            }

            private IEnumerable<(int, int)> crossingEdges(int a, int b)
            {
                var seen = new HashSet<(int, int)>();
                foreach (var t in Triangles)
                    for (int k = 0; k < 3; k++)
                    {
                        int u = t[k], v = t[(k + 1) % 3];
                        if (u == a || u == b || v == a || v == b)
                            continue;
                        if (segmentsCross(a, b, u, v) && seen.Add(edgeKey(u, v)))
                            yield return (u, v);
                    }
            }
        }
    }
}

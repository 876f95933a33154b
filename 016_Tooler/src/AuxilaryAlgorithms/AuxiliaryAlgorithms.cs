/*
 * Provides tolerance-based equality comparers for doubles, points and vectors, and a router that
 * finds paths along a set of curves. GraphDijkstra.BuildGraph turns the curves' vertices into a
 * weighted graph, merging vertices that share a tolerance cell, and projects a start point onto
 * the nearest curve. Each AugmentPath call projects a new point and splices the previous and new
 * picks into the graph beside their curve spans. It then runs Dijkstra between them, raises the
 * weights of the edges it used, and appends the route to a growing point list that is refitted as
 * one curve. BuildGraph must run before AugmentPath, and the pick list and result points persist
 * across calls until the next BuildGraph.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using ImVader;
using ImVader.Algorithms;
using ImVader.Algorithms.ShortestPaths;
using System;
using System.Collections.Generic;
using System.Linq;
using static AuxilaryAlgorithms.PointEqualityComparer;

namespace AuxilaryAlgorithms
{
    /// <summary>
    /// Two doubles match when they round to the same value at three decimals, and the hash comes
    /// from that same rounded value, so matching values always hash alike. For example, 1.2344 and
    /// 1.2341 both give 1.234 and match, while 1.2344 and 1.2346 give 1.234 and 1.235 and differ.
    /// </summary>
    public sealed class DoubleEqualityComparer : IEqualityComparer<double>
    {
        public bool Equals(double x, double y)
        {
            return Math.Round(x, 3) == Math.Round(y, 3);
        }
        public int GetHashCode(double f)
        {
            double r = Math.Round(f, 3);
            return r.GetHashCode();
        }
    }

    /// <summary>
    /// The tolerance is the width of a grid cell on each axis. With the default 1E-04, X = 0.00012
    /// maps to round(10000001.2) = 10000001 and X = 0.00014 maps to the same cell, but X = 0.00016
    /// maps to 10000002. Matching is by cell, so two points closer than the tolerance can still
    /// fall on opposite sides of a cell boundary.
    /// </summary>
    public sealed class PointEqualityComparer : IEqualityComparer<Point3D>
    {
        private readonly double tolerance_;
        public PointEqualityComparer(double tolerance = 1.0E-04)
        {
            tolerance_ = tolerance;
        }
        /// <summary>
        /// Two points are equal when each coordinate falls in the same tolerance cell, so points
        /// whose hashes merely collide stay apart.
        /// </summary>
        public bool Equals(Point3D x, Point3D y)
        {
            return Math.Round((x.X + 1E3) / tolerance_) == Math.Round((y.X + 1E3) / tolerance_)
                && Math.Round((x.Y + 4E3) / tolerance_) == Math.Round((y.Y + 4E3) / tolerance_)
                && Math.Round((x.Z + 8E3) / tolerance_) == Math.Round((y.Z + 8E3) / tolerance_);
        }

        /// <summary>
        /// Each coordinate is shifted by a fixed offset, divided by the tolerance and rounded
        /// before hashing, so points in the same tolerance cells share a hash and a dictionary key.
        /// </summary>
        public int GetHashCode(Point3D pt)
        {
            double tolerance = tolerance_;
            double shifted1000 = Math.Round((pt.X + 1E3) / tolerance);
            double shifted4000 = Math.Round((pt.Y + 4E3) / tolerance);
            double shifted8000 = Math.Round((pt.Z + 8E3) / tolerance);
            int hashCode = unchecked((23 * 128 + shifted1000.GetHashCode()) * 64 + shifted4000.GetHashCode()) * 32 + shifted8000.GetHashCode();
            return hashCode;
        }
    }

    /// <summary>
    /// Applies the same per-axis cell rule as the point comparer to vector components, so vectors
    /// match only when all three components land in the same cells.
    /// </summary>
    public sealed class VectorEqualityComparer : IEqualityComparer<Vector3D>
    {
        private readonly double tolerance_;
        public VectorEqualityComparer(double tolerance = 1.0E-04)
        {
            tolerance_ = tolerance;
        }
        public bool Equals(Vector3D x, Vector3D y)
        {
            return Math.Round((x.X + 1E3) / tolerance_) == Math.Round((y.X + 1E3) / tolerance_)
                && Math.Round((x.Y + 4E3) / tolerance_) == Math.Round((y.Y + 4E3) / tolerance_)
                && Math.Round((x.Z + 8E3) / tolerance_) == Math.Round((y.Z + 8E3) / tolerance_);
        }

        public int GetHashCode(Vector3D pt)
        {
            double tolerance = tolerance_;
            double shifted1000 = Math.Round((pt.X + 1E3) / tolerance);
            double shifted4000 = Math.Round((pt.Y + 4E3) / tolerance);
            double shifted8000 = Math.Round((pt.Z + 8E3) / tolerance);
            int hashCode = unchecked((23 * 128 + shifted1000.GetHashCode()) * 64 + shifted4000.GetHashCode()) * 32 + shifted8000.GetHashCode();
            return hashCode;
        }
    }

    /// <summary>
    /// Holds the result of projecting a point onto the curves: the foot point, the index of the
    /// chosen curve in the entity list (-1 when no curve accepted the point), and the curve
    /// parameter at the foot.
    /// </summary>
    public class ProjectionData
    {
        public Point3D point;
        public int polyline_indx;
        public double parametrized_location;
        public ProjectionData(Point3D point_, int polyline_indx_, double parametrized_location_)
        {
            point = point_;
            polyline_indx = polyline_indx_;
            parametrized_location = parametrized_location_;
        }
    }

    public class GraphDijkstra
    {
        /// <summary>
        /// Each curve vertex and each inserted pick is a vertex here. Every link is stored as two
        /// directed edges of equal weight, so the graph behaves as undirected.
        /// </summary>
        private DirectedListGraph<int, WeightedEdge> graph;
        private List<Entity> graph_entities;
        /// <summary>
        /// Maps a position to its vertex id through the tolerance comparer, so nearly coincident
        /// vertices of different curves resolve to one id.
        /// </summary>
        private Dictionary<Point3D, int> point_lookup;
        private Dictionary<int, Point3D> backpoint_lookup;
        /// <summary>
        /// Maps a (from, to) vertex pair to the edge id returned by AddEdge, so AugmentPath can
        /// find the reverse of a traversed edge. If a pair is added again, its entry now holds the
        /// newer edge id.
        /// </summary>
        private Dictionary<Tuple<int, int>, int> edge_lookup;

        /// <summary>
        /// The pick where the next route starts: first the projected start point, then each
        /// previous exit.
        /// </summary>
        private ProjectionData projected_entry;
        private ProjectionData projected_exit;
        private List<Point3D> points;
        /// <summary>
        /// The next free vertex id for picks that do not coincide with an existing vertex. It is
        /// incremented after each new pick vertex.
        /// </summary>
        private int added_vertex_start;

        public List<Point3D> GetResultingPoints() { return points; }

        private void PrintPoints(List<Point3D> points)
        {
            foreach (Point3D pt in points)
            {
            }
        }

        /// <summary>
        /// Projects the point onto every curve and keeps the nearest foot point whose parameter
        /// lies inside that curve's domain. For example, with feet 2.0 and 0.5 away, the second
        /// curve wins. The index stays -1 when no curve qualifies, and in that case the returned
        /// point is a copy of the input.
        /// </summary>
        private ProjectionData ProjectPointIntoViewport(Point3D world)
        {
            double min_dist = Double.MaxValue;

            Point3D min_projected_point = new Point3D();
            int min_entity_indx = -1;
            double parametrized_location = 0;

            // A null input yields a default point with index -1, which callers treat as a failed
            // projection.
            if (world == null)
                return new ProjectionData(min_projected_point, min_entity_indx, parametrized_location);

            min_projected_point = new Point3D(world.X, world.Y, world.Z);
            for (int i = 0; i < graph_entities.Count; i++)
            {
                var entity = graph_entities[i];
                if (entity is ICurve)
                {
                    ICurve curve = entity as ICurve;

                    double parameter;
                    curve.Project(world, out parameter);

                    // A parameter outside [t0, t1] means the point projects past the curve's ends,
                    // so that curve is not considered.
                    if (parameter >= curve.Domain.t0 && parameter <= curve.Domain.t1)
                    {
                        Point3D projected_point = (entity as ICurve).PointAt(parameter);
                        double current_dist = projected_point.DistanceTo(world);

                        // The strict comparison keeps the earlier curve when two distances are
                        // equal.
                        if (current_dist < min_dist)
                        {
                            min_dist = current_dist;
                            min_projected_point = projected_point;
                            parametrized_location = parameter;
                            min_entity_indx = i;
                        }
                    }
                }
            }
            return new ProjectionData(min_projected_point, min_entity_indx, parametrized_location);
        }

        /// <summary>
        /// Splices a projected pick into the graph between the two neighbours that bound it on its
        /// curve, and records the pick in aux. Item1 is false when the pick has no curve. Item2 and
        /// Item3 are the right and left neighbours, given as curve vertex indices or, when an
        /// earlier pick was used, as graph vertex ids.
        /// </summary>
        private Tuple<bool, int, int> InsertPointIntoGraph(ProjectionData projected_)
        {
            if (projected_.polyline_indx == -1)
                return new Tuple<bool, int, int>(false, -1, -1);

            var entity = graph_entities[projected_.polyline_indx];
            List<Point3D> entity_verts = entity.Vertices.ToList();

            double next_vertex_param = 0, prev_vertex_param = 0;
            // If no span of vertices brackets the parameter, the pick is linked to vertices 0 and
            // 1 of the curve.
            int left_pt = 0, right_pt = 1;
            int left_exists = 0, right_exists = 1;
            int link_pt;

            double test;
            for (int i = 0; i < entity_verts.Count - 1; i++)
            {
                (entity as ICurve).Project(projected_.point, out test);

                (entity as ICurve).Project(entity_verts[i], out prev_vertex_param);
                (entity as ICurve).Project(entity_verts[i + 1], out next_vertex_param);
                // On a closed curve the first vertex equals the last, so its projection can return
                // t1 instead of t0. Likewise the last vertex can return t0. These checks map the
                // ends back so the first and last spans are not inverted.
                if (i == 0 && Math.Abs(prev_vertex_param - (entity as ICurve).Domain.t1) < 1E-9)
                    prev_vertex_param = (entity as ICurve).Domain.t0;
                if (i + 1 == (entity_verts.Count - 1) && Math.Abs(next_vertex_param - (entity as ICurve).Domain.t0) < 1E-9)
                    next_vertex_param = (entity as ICurve).Domain.t1;

                // Orders the two parameters so the bracket test below can treat them as an
                // interval.
                if (prev_vertex_param > next_vertex_param)
                {
                    var tmp = next_vertex_param;
                    var loc = prev_vertex_param;
                    prev_vertex_param = tmp;
                    next_vertex_param = loc;
                }

                if ((projected_.parametrized_location >= prev_vertex_param && projected_.parametrized_location <= next_vertex_param) ||
                    (projected_.parametrized_location <= prev_vertex_param && projected_.parametrized_location >= next_vertex_param))
                {
                    right_pt = i + 1;
                    left_pt = i;
                    break;
                }
            }
            // Picks already inserted on the same span sit between the new point and a curve
            // vertex, so the new point links to that pick rather than to the curve vertex beyond
            // it. A pick at the same parameter, or on another curve, is skipped.
            foreach (var obj in aux)
            {
                // When several earlier picks qualify on one side, the last one in the list sets
                // that side's link.
                if (Math.Abs(obj.parametrized_location - projected_.parametrized_location) < 1E-9 ||
                    obj.polyline_indx != projected_.polyline_indx)
                    continue;
                else if (obj.parametrized_location < projected_.parametrized_location &&
                    obj.parametrized_location >= prev_vertex_param && obj.parametrized_location <= next_vertex_param)
                {
                    left_pt = -1;
                    left_exists = point_lookup[obj.point];
                    double cur_left_param = obj.parametrized_location;
                }
                else if (obj.parametrized_location > projected_.parametrized_location &&
                    obj.parametrized_location >= prev_vertex_param && obj.parametrized_location <= next_vertex_param)
                {
                    right_pt = -1;
                    right_exists = point_lookup[obj.point];
                    double cur_right_param = obj.parametrized_location;
                }
            }

            link_pt = -1;
            // A pick that lands on an existing curve vertex or earlier pick (within the comparer's
            // cell) reuses that vertex id instead of adding a new vertex.
            if (point_lookup.ContainsKey(projected_.point))
            {
                link_pt = point_lookup[projected_.point];
            }
            else
            {
                link_pt = added_vertex_start;
                graph.AddVertex(link_pt, link_pt);
                added_vertex_start++;
                point_lookup[projected_.point] = link_pt;
                backpoint_lookup[link_pt] = projected_.point;
            }


            double distance;
            // The weight factor is 1, so each link's weight is the straight-line distance between
            // its ends.
            distance = 1;

            // A right_pt of -1 means an earlier pick lies between this pick and the span's right
            // vertex, so the link goes to that pick instead. This keeps the chain of picks along a
            // span ordered.
            if (right_pt != -1)
            {
                int linkage_id_1 = graph.AddEdge(new WeightedEdge(point_lookup[entity_verts[right_pt]], link_pt, distance * entity_verts[right_pt].DistanceTo(backpoint_lookup[link_pt])));
                int linkage_id_2 = graph.AddEdge(new WeightedEdge(link_pt, point_lookup[entity_verts[right_pt]], distance * entity_verts[right_pt].DistanceTo(backpoint_lookup[link_pt])));

                edge_lookup[new Tuple<int, int>(point_lookup[entity_verts[right_pt]], link_pt)] = linkage_id_1;
                edge_lookup[new Tuple<int, int>(link_pt, point_lookup[entity_verts[right_pt]])] = linkage_id_2;
            }
            else if (right_exists != -1)
            {
                int linkage_id_1 = graph.AddEdge(new WeightedEdge(right_exists, link_pt, distance * (backpoint_lookup[right_exists]).DistanceTo(backpoint_lookup[link_pt])));
                int linkage_id_2 = graph.AddEdge(new WeightedEdge(link_pt, right_exists, distance * (backpoint_lookup[right_exists]).DistanceTo(backpoint_lookup[link_pt])));


                edge_lookup[new Tuple<int, int>(right_exists, link_pt)] = linkage_id_1;
                edge_lookup[new Tuple<int, int>(link_pt, right_exists)] = linkage_id_2;

                // From here right_pt holds a graph vertex id rather than an index into the curve's
                // vertices.
                right_pt = right_exists;
            }

            if (left_pt != -1)
            {
                int linkage_id_3 = graph.AddEdge(new WeightedEdge(point_lookup[entity_verts[left_pt]], link_pt, distance * (entity_verts[left_pt]).DistanceTo(backpoint_lookup[link_pt])));
                int linkage_id_4 = graph.AddEdge(new WeightedEdge(link_pt, point_lookup[entity_verts[left_pt]], distance * (entity_verts[left_pt]).DistanceTo(backpoint_lookup[link_pt])));

                edge_lookup[new Tuple<int, int>(point_lookup[entity_verts[left_pt]], link_pt)] = linkage_id_3;
                edge_lookup[new Tuple<int, int>(link_pt, point_lookup[entity_verts[left_pt]])] = linkage_id_4;
            }
            else if (left_exists != -1)
            {
                int linkage_id_3 = graph.AddEdge(new WeightedEdge(left_exists, link_pt, distance * (backpoint_lookup[left_exists]).DistanceTo(backpoint_lookup[link_pt])));
                int linkage_id_4 = graph.AddEdge(new WeightedEdge(link_pt, left_exists, distance * (backpoint_lookup[left_exists]).DistanceTo(backpoint_lookup[link_pt])));

                edge_lookup[new Tuple<int, int>(left_exists, link_pt)] = linkage_id_3;
                edge_lookup[new Tuple<int, int>(link_pt, left_exists)] = linkage_id_4;

                left_pt = left_exists;
            }


            if (left_pt == -1 || right_pt == -1)
                return new Tuple<bool, int, int>(false, -1, -1);

            // Recording the pick lets later insertions on the same span link to it instead of
            // skipping past it.
            aux.Add(projected_);
            return new Tuple<bool, int, int>(true, right_pt, left_pt);
        }

        /// <summary>
        /// Resets the result points and pick list, then rebuilds the vertex ids, reverse lookup and
        /// edges from the given curves. It also records the projected start point as the first
        /// result point. Each entity is used as an ICurve, so the list is expected to hold curves
        /// only.
        /// </summary>
        public void BuildGraph(List<Entity> pivot_entities, Point3D current)
        {
            // The clears run before the early return, so even a rejected call empties the previous
            // result. The old graph and lookups are left in place in that case.
            points.Clear();
            aux.Clear();
            if (pivot_entities == null || pivot_entities.Count == 0 || current == null)
                return;

            graph_entities = pivot_entities;

            projected_entry = ProjectPointIntoViewport(current);
            // A copy is stored so the result list does not share the projection's point object.
            points.Add(new Point3D(projected_entry.point.X, projected_entry.point.Y, projected_entry.point.Z));

            point_lookup = new Dictionary<Point3D, int>(new PointEqualityComparer());
            backpoint_lookup = new Dictionary<int, Point3D>();
            for (int i = 0; i < graph_entities.Count; i++)
            {
                List<Point3D> transformed_graph_pts = new List<Point3D>(graph_entities[i].Vertices);
                // On a closed curve the last vertex repeats the first, so it is dropped before ids
                // are assigned.
                if ((graph_entities[i] as ICurve).IsClosed)
                    transformed_graph_pts.Remove(transformed_graph_pts.Last());
                for (int j = 0; j < transformed_graph_pts.Count; j++)
                {
                    // Ids come from the current dictionary size, so each new key takes the next id
                    // in order; a vertex shared by two curves is a single key and keeps its id,
                    // which is how separate curves join into one network.
                    int hash = point_lookup.Count;
                    if (!point_lookup.ContainsKey(transformed_graph_pts[j]))
                        point_lookup[transformed_graph_pts[j]] = hash;
                }
            }
            // Builds the reverse map. Each id maps back to the first position that created it.
            foreach (var pair in point_lookup)
            {
                backpoint_lookup[pair.Value] = pair.Key;
            }
            // Each vertex is reached through its shared id. For example, curve A (0,0),(1,0),(1,1)
            // gets ids 0, 1, 2, and curve B (1,1),(2,1) reuses 2 and adds 3. This joins A and B
            // into one network.
            graph = new DirectedListGraph<int, WeightedEdge>(point_lookup.Count + 1);
            edge_lookup = new Dictionary<Tuple<int, int>, int>();
            for (int i = 0; i < graph_entities.Count; i++)
            {
                List<Point3D> transformed_graph_pts = new List<Point3D>(graph_entities[i].Vertices);

                double graph_factor = 1.0f;
                // The repeated last vertex of a closed curve is dropped only when it resolves to
                // the same id as the first. The closing edge below then supplies that final
                // segment.
                if ((graph_entities[i] as ICurve).IsClosed && point_lookup[graph_entities[i].Vertices.First()] == point_lookup[graph_entities[i].Vertices.Last()])
                    transformed_graph_pts.Remove(transformed_graph_pts.Last());

                for (int j = 0; j < transformed_graph_pts.Count() - 1; j++)
                {
                    // Consecutive vertices are linked both ways, weighted by their straight-line
                    // distance.
                    int linkage_id_1 = graph.AddEdge(new WeightedEdge(point_lookup[transformed_graph_pts[j]], point_lookup[transformed_graph_pts[j + 1]], graph_factor * transformed_graph_pts[j].DistanceTo(transformed_graph_pts[j + 1])));
                    int linkage_id_2 = graph.AddEdge(new WeightedEdge(point_lookup[transformed_graph_pts[j + 1]], point_lookup[transformed_graph_pts[j]], graph_factor * transformed_graph_pts[j].DistanceTo(transformed_graph_pts[j + 1])));

                    edge_lookup[new Tuple<int, int>(point_lookup[transformed_graph_pts[j]], point_lookup[transformed_graph_pts[j + 1]])] = linkage_id_1;
                    edge_lookup[new Tuple<int, int>(point_lookup[transformed_graph_pts[j + 1]], point_lookup[transformed_graph_pts[j]])] = linkage_id_2;
                }

                // For a closed square listed as five vertices, four remain after the drop. This
                // gives three span edges plus this closing edge, each in both directions.
                if ((graph_entities[i] as ICurve).IsClosed)
                {
                    int linkage_id_f = graph.AddEdge(new WeightedEdge(point_lookup[transformed_graph_pts[0]], point_lookup[transformed_graph_pts.Last()], graph_factor * transformed_graph_pts[0].DistanceTo(transformed_graph_pts.Last())));
                    int linkage_id_b = graph.AddEdge(new WeightedEdge(point_lookup[transformed_graph_pts.Last()], point_lookup[transformed_graph_pts[0]], graph_factor * transformed_graph_pts[0].DistanceTo(transformed_graph_pts.Last())));

                    edge_lookup[new Tuple<int, int>(point_lookup[transformed_graph_pts[0]], point_lookup[transformed_graph_pts.Last()])] = linkage_id_f;
                    edge_lookup[new Tuple<int, int>(point_lookup[transformed_graph_pts.Last()], point_lookup[transformed_graph_pts[0]])] = linkage_id_b;
                }
            }

            // Pick vertices take ids after those already counted by the graph, so they cannot
            // collide with curve vertex ids.
            added_vertex_start = graph.VertexCount;
        }

        /// <summary>
        /// Picks already spliced into the current graph, in insertion order. BuildGraph clears this
        /// list.
        /// </summary>
        private List<ProjectionData> aux = new List<ProjectionData>();
        /// <summary>
        /// Routes from the previous pick to the projection of the new point. Each call appends to
        /// the shared point list and returns a curve fitted to every point gathered since
        /// BuildGraph. It returns null when either pick cannot be placed on a curve.
        /// </summary>
        public ICurve AugmentPath(Point3D current)
        {

            projected_exit = ProjectPointIntoViewport(current);
            // The entry pick is inserted again on each call. After the first call it is the
            // previous exit, so its vertex id is reused.
            if (!InsertPointIntoGraph(projected_entry).Item1)
                return null;
            if (!InsertPointIntoGraph(projected_exit).Item1)
                return null;


            List<Point3D> dijkstraPoints = new List<Point3D>();

            int start_node = point_lookup[projected_entry.point];
            int end_node = point_lookup[projected_exit.point];

            // The path's edges run from the entry to the exit. Only each edge's end point is
            // collected, because the start is already the last result point.
            var path = new Dijkstra<int, WeightedEdge>(graph, start_node).PathTo(end_node);
            foreach (var edge in path)
            {
                dijkstraPoints.Add(backpoint_lookup[edge.To]);
                var prev_edge = graph.GetEdge(edge_lookup[new Tuple<int, int>(edge.From, edge.To)]);
                // Raising both directions of each used edge to 1000 makes later routes avoid
                // segments already travelled. A detour is taken whenever its total length is below
                // those raised weights.
                edge.Weight = 1000;
                graph.GetEdge(edge_lookup[new Tuple<int, int>(edge.To, edge.From)]).Weight = 1000;
            }
            // The exit becomes the next call's entry, so successive calls chain into one
            // continuous route.
            projected_entry = projected_exit;

            foreach (var pt in dijkstraPoints)
            {
                // Skips a point equal to the last stored one, so consecutive duplicates are not
                // passed to the curve fit.
                if (!points.Any() || points.Last() != pt)
                {
                    points.Add(new Point3D(pt.X, pt.Y, pt.Z));
                }
            }
            // The fit covers the whole accumulated route, not just this call's segment. If the
            // first attempt returns null, it is retried with the smaller third argument.
            ICurve result = Curve.GlobalApproximation(points, 2, 0.01);
            if (result == null)
                result = Curve.GlobalApproximation(points, 2, 1E-6);
            return result;
        }

        /// <summary>
        /// Only the result list is created here. The graph and lookups stay null until BuildGraph
        /// runs, so AugmentPath must not be called before it.
        /// </summary>
        public GraphDijkstra()
        {
            points = new List<Point3D>();
        }
    }
}

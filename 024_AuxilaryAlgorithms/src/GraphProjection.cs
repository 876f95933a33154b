/*
 * Routes a path across a network of curves. BuildGraph turns the vertices of the given curve
 * entities into a two-way weighted graph, merging points within 0.0001, and projects a start point
 * onto the nearest curve. Each AugmentPath call does four things: it projects a new point, splices
 * the previous and new projections into the graph beside their curve neighbours, runs Dijkstra
 * between them, and fits a degree-2 curve through all route points so far. BuildGraph must run
 * first. Edges a route uses become expensive, and each call's end becomes the next call's start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using ImVader.Algorithms.ShortestPaths;
using System.Diagnostics;
using devDept.Eyeshot.Entities;
using ImVader;

namespace AuxilaryAlgorithms
{
    /// <summary>
    /// Result of projecting a point onto the curve set: the nearest point found, the index of its
    /// entity in the curve list (-1 when no curve accepted the point) and its curve parameter.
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
        /// Holds one vertex per distinct curve vertex, then extra vertices for inserted
        /// projections; every edge is added in both directions.
        /// </summary>
        private DirectedListGraph<int, WeightedEdge> graph;
        private List<Entity> graph_entities;
        /// <summary>
        /// Maps points to vertex ids through PointEqualityComparer at 0.0001 tolerance, so nearly
        /// equal points share an id; backpoint_lookup is the inverse map.
        /// </summary>
        private Dictionary<Point3D, int> point_lookup;
        private Dictionary<int, Point3D> backpoint_lookup;
        /// <summary>
        /// Maps a (from, to) id pair to the edge index returned by AddEdge, so AugmentPath can
        /// reach both directions of a route edge to change their weight.
        /// </summary>
        private Dictionary<Tuple<int, int>, int> edge_lookup;
        /// <summary>
        /// Start of the next route; each AugmentPath replaces it with that call's end projection.
        /// </summary>
        private ProjectionData projected_entry;
        private ProjectionData projected_exit;
        /// <summary>
        /// Route points accumulated across calls, beginning with the first projection from
        /// BuildGraph; the fitted curve is built from these.
        /// </summary>
        private List<Point3D> points;

        /// <summary>
        /// Next free vertex id for inserted projections; BuildGraph sets it to the vertex count
        /// after the curve vertices.
        /// </summary>
        private int added_vertex_start = 0;
        /// <summary>
        /// Projections inserted since the last BuildGraph, used to link a new projection to an
        /// earlier one lying in the same span.
        /// </summary>
        private List<ProjectionData> aux = new List<ProjectionData>();

        public GraphDijkstra()
        {
            points = new List<Point3D>();
        }

        public List<Point3D> GetResultingPoints()
        {
            return points;
        }

        private void PrintPoints(List<Point3D> points)
        {
            foreach (var point in points)
            {
                Debug.WriteLine(point.X + "\t" + point.Y + "\t" + point.Z);
            }
        }

        // project point into entities
        private ProjectionData ProjectPointIntoViewport(Point3D world)
        {
            // global minimum distance
            double min_dist = double.MaxValue;

            // initial values of the result
            var point = new Point3D();
            // Stays -1 when no curve accepts the point, which makes InsertPointIntoGraph report
            // failure.
            var polylineStartIndx = -1;
            var parametrized_location_ = 0.0;


            // A null input gives a default point with index -1.
            if (world == null)
                return new ProjectionData(point, polylineStartIndx, parametrized_location_);

            point = new Point3D(world.X, world.Y, world.Z);

            // iterate polyline and find best point on all of them
            for (int entity_indx = 0; entity_indx < graph_entities.Count; entity_indx++)
            {
                var entity = graph_entities[entity_indx];

                // Entities that are not curves are passed over.
                if (entity is ICurve)
                {
                    ICurve curve = (entity as ICurve);

                    double region = 0;
                    // Project gives the parameter of the closest curve point; a parameter outside
                    // the domain means this curve has no usable foot, so it is skipped.
                    curve.Project(world, out region);

                    if (region < curve.Domain.t0 || region > curve.Domain.t1)
                        continue;

                    Point3D curve_at = (entity as ICurve).PointAt(region);
                    double length = curve_at.DistanceTo(world);

                    // Strictly less keeps the earlier curve when two are equally near.
                    if (length < min_dist)
                    {
                        min_dist = length;
                        point = curve_at;
                        parametrized_location_ = region;
                        polylineStartIndx = entity_indx;
                    }
                }
            }

            return new ProjectionData(point, polylineStartIndx, parametrized_location_);
        }


        /// <summary>
        /// Splices a projection into the graph. It finds the vertex span holding its parameter,
        /// narrows either span end to an earlier inserted point inside the span, and gets a vertex
        /// id, reusing one within tolerance. It then adds two-way edges weighted by straight-line
        /// distance to both neighbours. Returns false when the projection has no curve.
        /// </summary>
        private Tuple<bool, int, int> InsertPointIntoGraph(ProjectionData projected_)
        {
            // system is not able to project points on viewport
            if (projected_.polyline_indx == -1)
                return new Tuple<bool, int, int>(false, -1, -1);

            var graph_entity = graph_entities[projected_.polyline_indx];
            var curve_points = graph_entity.Vertices.ToList();

            // Parameters of the current span's ends; after the loop they hold the matching span,
            // or the last span tried when none matches.
            double first_point_reg = 0,
                   second_point_reg = 0;

            // Span end positions in the curve's vertex list, defaulting to the first span (0, 1)
            // when no span matches; secfon and finsec take graph ids of earlier inserted points
            // that replace an end.
            int first_point_pos = 0,
                 second_point_pos = 1,

                 secfon = 0,
                 finsec = 1;

            double fin = 0.0,
                  sec = 0.0;


            for (int entity_st_indx = 0; entity_st_indx < curve_points.Count - 1; entity_st_indx++)
            {
                (graph_entity as ICurve).Project(projected_.point, out double temp);
                (graph_entity as ICurve).Project(curve_points[entity_st_indx], out first_point_reg);
                (graph_entity as ICurve).Project(curve_points[entity_st_indx + 1], out second_point_reg);

                if (entity_st_indx == 0)
                {

                    // On a closed curve the first vertex may project to the domain end t1; using
                    // t0 makes the first span start at the domain start.
                    if (Math.Abs(first_point_reg - (graph_entity as ICurve).Domain.t1) < 1E-9)
                    {
                        first_point_reg = (graph_entity as ICurve).Domain.t0;
                    }
                }

                if (entity_st_indx + 1 == curve_points.Count - 1)
                {
                    // Likewise the last vertex of a closed curve may project to t0, so the last
                    // span is made to end at t1.
                    if (Math.Abs(second_point_reg - (graph_entity as ICurve).Domain.t0) < 1E-9)
                    {
                        second_point_reg = (graph_entity as ICurve).Domain.t1;
                    }
                }

                // A span can run against the parameter direction; swapping makes first_point_reg
                // the lower bound for the test below.
                if (first_point_reg > second_point_reg)
                {
                    var temp1 = second_point_reg;
                    var temp2 = first_point_reg;

                    first_point_reg = temp1;
                    second_point_reg = temp2;
                }

                // For vertex parameters 0, 1 and 2 and a projection at 1.4, span [0, 1] fails and
                // span [1, 2] matches, giving positions 1 and 2; the break keeps the first match,
                // so a parameter on a shared bound picks the earlier span.
                if ((projected_.parametrized_location >= first_point_reg && projected_.parametrized_location <= second_point_reg) ||
                     ((projected_.parametrized_location <= first_point_reg) && (projected_.parametrized_location >= second_point_reg)))
                {
                    first_point_pos = entity_st_indx;
                    second_point_pos = (entity_st_indx + 1);

                    fin = first_point_reg;
                    sec = second_point_reg;
                    break;
                }
            }

            foreach (var aux_point in aux)
            {
                // A point at the same parameter is the same vertex and gives no neighbour; a point
                // on another curve is on no span of this one.
                if (Math.Abs(aux_point.parametrized_location - projected_.parametrized_location) < 1E-9 ||
                    aux_point.polyline_indx != projected_.polyline_indx)
                {
                    continue;
                }
                // An earlier point below the projection inside the span replaces the lower vertex:
                // with span [1, 2], projection 1.4 and an earlier point at 1.2, the lower edge
                // goes to that point's id. When several qualify, a later one in aux overrides an
                // earlier one.
                if ((aux_point.parametrized_location < projected_.parametrized_location) 
                    && (aux_point.parametrized_location >= first_point_reg
                    && aux_point.parametrized_location <= second_point_reg))
                {
                    first_point_pos = -1;
                    secfon = point_lookup[aux_point.point];
                    fin = aux_point.parametrized_location;
                }
                else if ((aux_point.parametrized_location > projected_.parametrized_location)
                         && (aux_point.parametrized_location >= first_point_reg
                         && aux_point.parametrized_location <= second_point_reg))
                {
                    // Same for the upper side: an earlier point above the projection inside the
                    // span replaces the upper vertex.
                    second_point_pos = -1;
                    finsec = point_lookup[aux_point.point];
                    sec = aux_point.parametrized_location;
                }
            }

            var first_indx = first_point_pos == -1 ? secfon : first_point_pos;
            var second_indx = second_point_pos == -1 ? finsec : second_point_pos;

            int my_point_lookup = -1;

            // A point already present within tolerance, such as a curve vertex or an earlier
            // projection, reuses its id and adds no vertex.
            if (point_lookup.ContainsKey(projected_.point))
            {
                my_point_lookup = point_lookup[projected_.point];
            }
            else
            {
                // New ids follow all existing vertices; recording the point in both lookups lets
                // later insertions and path reconstruction find it.
                my_point_lookup = added_vertex_start;
                graph.AddVertex(my_point_lookup, my_point_lookup);
                added_vertex_start++;
                point_lookup[projected_.point] = my_point_lookup;
                backpoint_lookup[my_point_lookup] = projected_.point;
            }

            double weight_coef_ = 1.0;


            // Lower neighbour is a curve vertex; the span's own edge between its two vertices
            // stays, so the projection adds a detour beside it.
            if (first_point_pos != -1)
            {
                int ind1 = graph.AddEdge(new WeightedEdge(point_lookup[curve_points[first_point_pos]], my_point_lookup,
                                weight_coef_ * curve_points[first_point_pos].DistanceTo(backpoint_lookup[my_point_lookup])));
                int ind2 = graph.AddEdge(new WeightedEdge(my_point_lookup, point_lookup[curve_points[first_point_pos]],
                                    weight_coef_ * curve_points[first_point_pos].DistanceTo(backpoint_lookup[my_point_lookup])));

                edge_lookup[new Tuple<int, int>(point_lookup[curve_points[first_point_pos]], my_point_lookup)] = ind1;
                edge_lookup[new Tuple<int, int>(my_point_lookup, point_lookup[curve_points[first_point_pos]])] = ind2;
            }
            else if (secfon != -1)
            {
                // Lower neighbour is an earlier inserted point; first_point_pos takes its graph id
                // so the return value carries it.
                int ind1 = graph.AddEdge(new WeightedEdge(secfon, my_point_lookup, weight_coef_ *
                                          backpoint_lookup[secfon].DistanceTo(backpoint_lookup[my_point_lookup])));
                int ind2 = graph.AddEdge(new WeightedEdge(my_point_lookup, secfon, weight_coef_ *
                                         backpoint_lookup[secfon].DistanceTo(backpoint_lookup[my_point_lookup])));

                edge_lookup[new Tuple<int, int>(secfon, my_point_lookup)] = ind1;
                edge_lookup[new Tuple<int, int>(my_point_lookup, secfon)] = ind2;

                first_point_pos = secfon;
            }

            // Upper neighbour is a curve vertex, linked both ways like the lower one.
            if (second_point_pos != -1)
            {
                int ind1 = graph.AddEdge(new WeightedEdge(point_lookup[curve_points[second_point_pos]], my_point_lookup,
                            weight_coef_ * curve_points[second_point_pos].DistanceTo(backpoint_lookup[my_point_lookup])));
                int ind2 = graph.AddEdge(new WeightedEdge(my_point_lookup, point_lookup[curve_points[second_point_pos]],
                            weight_coef_ * curve_points[second_point_pos].DistanceTo(backpoint_lookup[my_point_lookup])));

                edge_lookup[new Tuple<int, int>(point_lookup[curve_points[second_point_pos]], my_point_lookup)] = ind1;
                edge_lookup[new Tuple<int, int>(my_point_lookup, point_lookup[curve_points[second_point_pos]])] = ind2;
            }

            else if (finsec != -1)
            {
                // Upper neighbour is an earlier inserted point; second_point_pos takes its graph
                // id.
                int ind1 = graph.AddEdge(new WeightedEdge(finsec, my_point_lookup,
                                                          weight_coef_ * backpoint_lookup[finsec].DistanceTo(
                                                              backpoint_lookup[my_point_lookup])));
                int ind2 = graph.AddEdge(new WeightedEdge(my_point_lookup, finsec,
                                                          weight_coef_ * backpoint_lookup[finsec].
                                                              DistanceTo(backpoint_lookup[my_point_lookup])));

                edge_lookup[new Tuple<int, int>(finsec, my_point_lookup)] = ind1;
                edge_lookup[new Tuple<int, int>(my_point_lookup, finsec)] = ind2;

                second_point_pos = finsec;
            }

            // If either side got no neighbour, insertion fails and the projection is not recorded;
            // in debug builds the assertion fires first.
            if (second_point_pos == -1 || first_point_pos == -1)
            {
                Debug.Assert(false);
                return new Tuple<bool, int, int>(false, -1, -1);
            }

            // Item2 and Item3 are vertex-list positions for curve-vertex neighbours but graph ids
            // for inserted-point neighbours.
            aux.Add(projected_);
            return new Tuple<bool, int, int>(true, first_point_pos, second_point_pos);
        }

        // first build graph
        public void BuildGraph(List<Entity> pivot_entities, Point3D current)
        {
            // Old results are dropped before the input check, so even an early return leaves no
            // previous route or inserted points.
            points.Clear();
            aux.Clear();

            // On null or empty input the graph and lookups are not reset.
            if (pivot_entities == null || pivot_entities.Count == 0 || current == null)
                return;

            graph_entities = pivot_entities;
            // The start projection is only inserted into the graph on the first AugmentPath.
            projected_entry = ProjectPointIntoViewport(current);

            points.Add(new Point3D(projected_entry.point.X, projected_entry.point.Y, projected_entry.point.Z));
            point_lookup = new Dictionary<Point3D, int>(new PointEqualityComparer(tolerance: 0.0001));
            backpoint_lookup = new Dictionary<int, Point3D>();

            // Every entity must be an ICurve, since IsClosed is read through an as-cast; the last
            // vertex of a closed curve is left out of id assignment.
            for (var i = 0; i < graph_entities.Count; i++)
            {
                var entities_point = graph_entities[i].Vertices.ToList();
                if ((graph_entities[i] as ICurve).IsClosed)
                {
                    entities_point.Remove(entities_point.Last());
                }

                for (var j = 0; j < entities_point.Count; j++)
                {
                    // A point already in the lookup (a vertex shared by two curves) keeps its
                    // index, which joins the curves into one network; a new point gets the next.
                    var count = point_lookup.Count;
                    if (!point_lookup.ContainsKey(entities_point[j]))
                        point_lookup[entities_point[j]] = count;
                }
            }

            foreach (var item in point_lookup)
            {
                backpoint_lookup[item.Value] = item.Key;
            }

            graph = new DirectedListGraph<int, WeightedEdge>(point_lookup.Count + 1);
            edge_lookup = new Dictionary<Tuple<int, int>, int>();

            for (var i = 0; i < graph_entities.Count; i++)
            {
                var entity_points = graph_entities[i].Vertices.ToList();
                var weight_coef = 1.0;

                // When a closed curve's last vertex shares the first vertex's id, it is dropped so
                // no zero-length edge forms; the closing edge below then joins the first and the
                // new last vertex.
                if ((graph_entities[i] as ICurve).IsClosed && point_lookup[graph_entities[i].Vertices.First()] == point_lookup[graph_entities[i].Vertices.Last()])
                {
                    entity_points.Remove(entity_points.Last());
                }

                // Each consecutive pair gets an edge each way weighted by their distance, e.g.
                // (0,0,0) and (3,4,0) give two edges of weight 5, with both indices stored.
                for (var j = 0; j < (entity_points.Count() - 1); j++)
                {
                    var p1_ind = graph.AddEdge(
                        new WeightedEdge(point_lookup[entity_points[j]], point_lookup[entity_points[j + 1]],
                                         weight_coef * entity_points[j].DistanceTo(entity_points[j + 1])));
                    var p2_ind = graph.AddEdge(
                        new WeightedEdge(point_lookup[entity_points[j + 1]], point_lookup[entity_points[j]],
                                         weight_coef * entity_points[j].DistanceTo(entity_points[j + 1])));

                    edge_lookup[new Tuple<int, int>(point_lookup[entity_points[j]], point_lookup[entity_points[j + 1]])] = p1_ind;
                    edge_lookup[new Tuple<int, int>(point_lookup[entity_points[j + 1]], point_lookup[entity_points[j]])] = p2_ind;
                }

                // Closed curves get the wrap-around edge from the last kept vertex back to the
                // first.
                if ((graph_entities[i] as ICurve).IsClosed)
                {
                    int first_last_p_ind_1 = graph.AddEdge(new WeightedEdge(point_lookup[entity_points[0]], point_lookup[entity_points.Last()], weight_coef * entity_points[0].DistanceTo(entity_points.Last())));
                    int first_last_p_ind_2 = graph.AddEdge(new WeightedEdge(point_lookup[entity_points.Last()], point_lookup[entity_points[0]], weight_coef * entity_points[0].DistanceTo(entity_points.Last())));

                    edge_lookup[new Tuple<int, int>(point_lookup[entity_points[0]], point_lookup[entity_points.Last()])] = first_last_p_ind_1;
                    edge_lookup[new Tuple<int, int>(point_lookup[entity_points.Last()], point_lookup[entity_points[0]])] = first_last_p_ind_2;
                }
            }

            // Inserted projections take ids from here on, after the curve vertices.
            added_vertex_start = graph.VertexCount;
        }

        /// <summary>
        /// Requires a BuildGraph call with input; returns null when either projection cannot be
        /// inserted.
        /// </summary>
        public ICurve AugmentPath(Point3D current)
        {
            projected_exit = ProjectPointIntoViewport(current);

            // The entry is inserted again on each call; its point is already in the lookup then,
            // so its existing id is reused.
            var res1 = InsertPointIntoGraph(projected_entry);
            if (!res1.Item1) return null;

            var res2 = InsertPointIntoGraph(projected_exit);
            if (!res2.Item1) return null;

            var dejkstra_res = new List<Point3D>();
            ICurve resulting_curve;

            var source_indx = point_lookup[projected_entry.point];
            var target_indx = point_lookup[projected_exit.point];

            var dijkstra = new Dijkstra<int, WeightedEdge>(graph, source_indx);
            var path = dijkstra.PathTo(target_indx);

            foreach (var edge in path)
            {
                // Only each edge's end point is collected; the start is already the last point of
                // the running list.
                dejkstra_res.Add(backpoint_lookup[edge.To]);
                WeightedEdge forward_1 = graph.GetEdge(edge_lookup[new Tuple<int, int>(edge.From, edge.To)]);
                // Each route edge and its reverse get weight 1000, so a later call prefers any
                // other route cheaper than that; a reused segment of length 2 now costs 1000
                // either way.
                edge.Weight = 1000.0;

                WeightedEdge forward_2 = graph.GetEdge(edge_lookup[new Tuple<int, int>(edge.To, edge.From)]);
                forward_2.Weight = 1000.0;
            }

            // The end of this route becomes the start of the next, chaining successive calls into
            // one path.
            projected_entry = projected_exit;

            foreach (var point in dejkstra_res)
            {
                // A point equal to the current last one is skipped, so consecutive repeats are not
                // added.
                if (points.Any() && points.Last() == point)
                    continue;
                points.Add(new Point3D(point.X, point.Y, point.Z));
            }

            // The whole accumulated list is fitted with a degree-2 approximation at tolerance
            // 0.01, then at 1e-6 if that gives null; the result may still be null.
            resulting_curve = Curve.GlobalApproximation(points, 2, 0.01);
            if (resulting_curve == null)
            {
                resulting_curve = Curve.GlobalApproximation(points, 2, 1 * Math.Pow(10, -6));
            }

            return resulting_curve;
        }
    }
}

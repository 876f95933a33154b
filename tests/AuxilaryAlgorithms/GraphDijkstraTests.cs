/*
 * Exercises route building on a graph made from curves. BuildGraph takes the curves and a start
 * pick, each AugmentPath call extends the route to a further pick, and GetResultingPoints gives
 * the route's vertices. The cases cover taking the shorter way round a closed loop, crossing from
 * one curve to another at a shared vertex, and a pick on a curve the route can't reach.
 */
using System.Collections.Generic;
using AuxilaryAlgorithms;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Xunit;

namespace Tests.AuxilaryAlgorithms
{
    public class GraphDijkstraTests
    {
        /// <summary>
        /// Compares the counts first, so the loop can't index past either list, then compares each
        /// coordinate to nine decimal places so tiny floating-point differences don't fail the
        /// test.
        /// </summary>
        private static void AssertPoints(IList<Point3D> actual, params Point3D[] expected)
        {
            Assert.Equal(expected.Length, actual.Count);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i].X, actual[i].X, 9);
                Assert.Equal(expected[i].Y, actual[i].Y, 9);
                Assert.Equal(expected[i].Z, actual[i].Z, 9);
            }
        }

        [Fact]
        public void AugmentPath_RoutesTheShortWayRoundALoop()
        {
            // A closed square; the picks snap to (2,0) on the bottom side and (0,3) on the left
            // side, so the short way is 5 long through the corner (0,0), the long way 35.
            var square = new LinearPath(new Point3D(0, 0, 0), new Point3D(10, 0, 0), new Point3D(10, 10, 0),
                new Point3D(0, 10, 0), new Point3D(0, 0, 0));
            var graph = new GraphDijkstra();
            graph.BuildGraph(new List<Entity> { square }, new Point3D(2, -1, 0));

            ICurve route = graph.AugmentPath(new Point3D(-1, 3, 0));

            Assert.NotNull(route);
            AssertPoints(graph.GetResultingPoints(),
                new Point3D(2, 0, 0), new Point3D(0, 0, 0), new Point3D(0, 3, 0));
        }

        [Fact]
        public void AugmentPath_PassesFromOneCurveToAnotherThroughTheirSharedVertex()
        {
            var bottom = new LinearPath(new Point3D(0, 0, 0), new Point3D(10, 0, 0));
            var right = new LinearPath(new Point3D(10, 0, 0), new Point3D(10, 10, 0));
            var graph = new GraphDijkstra();
            graph.BuildGraph(new List<Entity> { bottom, right }, new Point3D(5, -1, 0));

            // The picks (5,-1) and (11,6) snap to (5,0) on the bottom curve and (10,6) on the
            // right one, so the route has to turn at the corner (10,0) that both curves share.
            graph.AugmentPath(new Point3D(11, 6, 0));

            AssertPoints(graph.GetResultingPoints(),
                new Point3D(5, 0, 0), new Point3D(10, 0, 0), new Point3D(10, 6, 0));
        }

        [Fact]
        public void AugmentPath_ToACurveNotJoinedToTheRouteAddsNoPoint()
        {
            var lower = new LinearPath(new Point3D(0, 0, 0), new Point3D(10, 0, 0));
            var upper = new LinearPath(new Point3D(0, 20, 0), new Point3D(10, 20, 0));
            var graph = new GraphDijkstra();
            graph.BuildGraph(new List<Entity> { lower, upper }, new Point3D(2, -1, 0));
            graph.AugmentPath(new Point3D(8, -1, 0));

            // The route so far runs (2,0) to (8,0) on the lower curve; the upper curve shares no
            // vertex with it, so the expected points stay the same two.
            graph.AugmentPath(new Point3D(5, 21, 0));

            AssertPoints(graph.GetResultingPoints(), new Point3D(2, 0, 0), new Point3D(8, 0, 0));
        }
    }
}

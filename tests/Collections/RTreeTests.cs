/*
 * Exercises the R-tree both through RTreeUtility's point and triangle builders and directly,
 * through Add, Intersects, Nearest, Search and Count. Small fixtures come from Grid, and the
 * asserts work out its indices and coordinates by hand. The last test checks the tree against
 * brute-force answers from Overlaps and Distance over the same boxes, so those two helpers define
 * what the queries are expected to return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallatix.RTree;
using devDept.Geometry;
using LORRAVIA;
using Xunit;
using Point = Dallatix.RTree.Point;
using Rectangle = Dallatix.RTree.Rectangle;

namespace Tests.Collections
{
    /// <summary>
    /// The R-tree of 046 (Dallatix.RTree) as its callers query it: point lookups through
    /// RTreeUtility, triangle candidates at a point, and the vertex snapping of the meshers
    /// (Nearest within a radius).
    /// </summary>
    public class RTreeTests
    {
        /// <summary>
        /// Builds n * n points row by row: point i * n + j lies at (i, j) times spacing, with z
        /// cycling 0, 0.1, 0.2 so the set is not flat. For example, Grid(15, 1.0)[100] is i = 6, j
        /// = 10, at (6, 10, 0.1).
        /// </summary>
        private static List<Point3D> Grid(int n, double spacing)
        {
            var pts = new List<Point3D>();
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    pts.Add(new Point3D(i * spacing, j * spacing, 0.1 * ((i + j) % 3)));
            return pts;
        }

        /// <summary>
        /// FBXUtility's point lookup: a tree of unique points, then each input point found by index.
        /// </summary>
        [Fact]
        public void BuildTreeOfUniquePoints_FindsEachPointWithinTolerance()
        {
            List<Point3D> grid = Grid(15, 1.0);
            var input = new List<Point3D>(grid);
            // Repeats, one exact and one just inside the tolerance.
            input.Add(new Point3D(grid[17].X, grid[17].Y, grid[17].Z));
            // 2e-7 is below the 1e-6 tolerance, so this copy merges with grid[100] and the
            // distinct list stays at 225 points.
            input.Add(new Point3D(grid[100].X + 2e-7, grid[100].Y, grid[100].Z));

            RTree<int> tree = RTreeUtility.BuildTree(input, out IList<Point3D> distinct, true, 1e-6);
            List<int> found = RTreeUtility.FindPoints(tree, new[] { grid[17], grid[100], new Point3D(0.5, 0.5, 0) }, distinct);

            Assert.Equal(grid.Count, distinct.Count);
            Assert.Equal(grid.Count, tree.Count);
            // Same, not Equal: the distinct list keeps the first object seen, which is the
            // original grid point and not the later copy.
            Assert.Same(grid[17], distinct[found[0]]);
            Assert.Same(grid[100], distinct[found[1]]);
            // (0.5, 0.5, 0) lies between grid points, far outside the tolerance, so FindPoints
            // gives -1.
            Assert.Equal(-1, found[2]);
        }

        /// <summary>
        /// A point query returns every triangle whose box holds the point, touching included.
        /// </summary>
        [Fact]
        public void TriangleTree_PointQuery_GivesEveryTriangleTouchingThePoint()
        {
            // Flattened to z = 0, so each triangle's box is just its unit square in the plane.
            List<Point3D> pts = Grid(6, 1.0).Select(p => new Point3D(p.X, p.Y, 0)).ToList();
            var triangles = new List<IndexTriangle>();
            for (int i = 0; i < 5; i++)
                for (int j = 0; j < 5; j++)
                {
                    // Square (i, j) has corners v, v + 1, v + 6 and v + 7. The two triangles split
                    // it along the v to v + 7 diagonal, and each has the whole square as its box.
                    int v = i * 6 + j;
                    triangles.Add(new IndexTriangle(v, v + 6, v + 7));
                    triangles.Add(new IndexTriangle(v, v + 7, v + 1));
                }

            RTree<int> tree = RTreeUtility.BuildTree(triangles, pts);
            // (2, 2) is vertex 14, a corner of four squares, so eight triangle boxes touch it.
            List<int> atInnerVertex = tree.Intersects(RTreeUtility.PointToRect(new Point3D(2, 2, 0)));
            List<int> outside = tree.Intersects(RTreeUtility.PointToRect(new Point3D(7, 2, 0)));

            // The four unit squares around (2, 2), two triangles each.
            Assert.Equal(8, atInnerVertex.Distinct().Count());
            Assert.All(atInnerVertex, t =>
            {
                var corners = new[] { pts[triangles[t].V1], pts[triangles[t].V2], pts[triangles[t].V3] };
                Assert.InRange(2.0, corners.Min(p => p.X), corners.Max(p => p.X));
                Assert.InRange(2.0, corners.Min(p => p.Y), corners.Max(p => p.Y));
            });
            // Equal to the distinct count above, so no triangle is reported twice.
            Assert.Equal(8, atInnerVertex.Count);
            // x = 7 is past the mesh's edge at 5.
            Assert.Empty(outside);
        }

        /// <summary>
        /// TriangleMesher and Triangulation snap a point to the vertices whose small boxes lie
        /// within a radius, taking the nearest first.
        /// </summary>
        [Fact]
        public void Nearest_GivesTheItemsWithinTheRadius_NearestFirst()
        {
            const double eps = 1e-3;
            var tree = new RTree<Point3D>();
            List<Point3D> pts = Grid(12, 0.01).Select(p => new Point3D(p.X, p.Y, 0)).ToList();
            foreach (Point3D p in pts)
                tree.Add(new Rectangle(p.X - eps, p.Y - eps, p.X + eps, p.Y + eps, p.Z - eps, p.Z + eps), p);

            // The query lies inside the box of (0.05, 0.05), and every other box is at least
            // 0.0086 away, beyond 4 * eps. With radius 0.02 the order follows the gaps: 0.0086 to
            // (0.06, 0.05), 0.0087 to (0.05, 0.04), then 0.0093 and 0.0094 to the other two
            // neighbours.
            List<Point3D> near = tree.Nearest(new Point(0.0504, 0.0497, 0.0), 4 * eps);
            List<Point3D> wider = tree.Nearest(new Point(0.0504, 0.0497, 0.0), 0.02);

            // pts[i * 12 + j] lies at (0.01 i, 0.01 j).
            Assert.Same(pts[5 * 12 + 5], Assert.Single(near));
            Assert.Same(pts[5 * 12 + 5], wider[0]);
            Assert.Same(pts[6 * 12 + 5], wider[1]);
            Assert.Same(pts[5 * 12 + 4], wider[2]);
            Assert.Empty(tree.Nearest(new Point(1.0, 1.0, 0.0), 4 * eps));
        }

        /// <summary>
        /// With many entries (several levels of nodes after splits), the queries match a plain
        /// scan of all boxes.
        /// </summary>
        [Fact]
        public void ManyEntries_QueriesMatchAScanOfAllBoxes()
        {
            // A fixed seed makes a failing query replayable.
            var random = new Random(7);
            var boxes = new List<Rectangle>();
            var tree = new RTree<int>();
            for (int i = 0; i < 2000; i++)
            {
                double x = random.NextDouble() * 100, y = random.NextDouble() * 100, z = random.NextDouble() * 10;
                var box = new Rectangle(x, y, x + random.NextDouble() * 3, y + random.NextDouble() * 3, z, z + random.NextDouble());
                boxes.Add(box);
                tree.Add(box, i);
            }

            for (int q = 0; q < 50; q++)
            {
                double x = random.NextDouble() * 100, y = random.NextDouble() * 100;
                var query = new Rectangle(x, y, x + 8, y + 8, 0, 5);
                // The query's low corner, raised to z = 5, serves both Nearest and the Distance
                // helper.
                double[] at = { x, y, 5 };
                var point = new Point(at[0], at[1], at[2]);

                var expectedHits = Enumerable.Range(0, boxes.Count).Where(i => Overlaps(boxes[i], query));
                var expectedNear = Enumerable.Range(0, boxes.Count).Where(i => Distance(boxes[i], at) <= 2.0)
                    .OrderBy(i => Distance(boxes[i], at));

                Assert.Equal(expectedHits, tree.Intersects(query).OrderBy(i => i));
                // Compared by distance rather than index, because boxes at equal distance may come
                // back in any order; every box holding the point is at distance 0.
                Assert.Equal(expectedNear.Select(i => Distance(boxes[i], at)),
                    tree.Nearest(point, 2.0).Select(i => Distance(boxes[i], at)));
                // Search is compared against a count of the even-numbered hits, so here it returns
                // how many intersecting entries the predicate accepts.
                Assert.Equal(expectedHits.Count(i => i % 2 == 0), tree.Search(query, i => i % 2 == 0));
            }
            Assert.Equal(boxes.Count, tree.Count);
        }

        private static bool Overlaps(Rectangle a, Rectangle b)
        {
            double[] amin = a.getMinimumArray(), amax = a.getMaximumArray(), bmin = b.getMinimumArray(), bmax = b.getMaximumArray();
            // Uses closed intervals on all three axes, so boxes that only touch count as
            // overlapping.
            return Enumerable.Range(0, 3).All(d => amax[d] >= bmin[d] && amin[d] <= bmax[d]);
        }

        private static double Distance(Rectangle r, double[] p)
        {
            double[] min = r.getMinimumArray(), max = r.getMaximumArray();
            return Math.Sqrt(Enumerable.Range(0, 3).Sum(d =>
            {
                // Per-axis gap from the point to the nearer face, 0 when the point is inside; for
                // example x = 5 against [1, 3] gives 2.
                double gap = p[d] < min[d] ? min[d] - p[d] : (p[d] > max[d] ? p[d] - max[d] : 0.0);
                return gap * gap;
            }));
        }
    }
}

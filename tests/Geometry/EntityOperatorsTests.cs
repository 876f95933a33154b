/*
 * Checks mesh and curve helpers on small inputs whose answers can be worked out by hand: a box, a
 * flat grid, a plane and a segment, two tetrahedra, a half circle and a short polyline. Grid
 * builds the flat mesh that the patch-edge and path-split facts use, making a new one on each
 * call; every other fact builds its own input, so the facts share no state.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using Xunit;

namespace Tests.Geometry
{
    public class EntityOperatorsTests
    {
        /// <summary>
        /// A flat 2 x 2 grid of unit squares in the XY plane, two triangles a square; vertex
        /// (i, j) is j * 3 + i.
        /// </summary>
        private static Mesh Grid()
        {
            var pts = new List<Point3D>();
            for (int j = 0; j < 3; j++)
                for (int i = 0; i < 3; i++)
                    pts.Add(new Point3D(i, j, 0));
            var mts = new List<IndexTriangle>();
            for (int j = 0; j < 2; j++)
                for (int i = 0; i < 2; i++)
                {
                    // For square (i, j), a is its lower-left corner, b lower-right, c = a + 4
                    // upper-right and d = a + 3 upper-left; for square (0, 0) that gives 0, 1, 4,
                    // 3.
                    int a = j * 3 + i, b = a + 1, c = a + 4, d = a + 3;
                    // Both triangles share the diagonal a-c and run counterclockwise seen from +Z,
                    // so every triangle of the grid faces up.
                    mts.Add(new IndexTriangle(a, b, c));
                    mts.Add(new IndexTriangle(a, c, d));
                }
            return new Mesh(pts, mts);
        }

        [Fact]
        public void MeshPatches_SplitsABoxIntoItsSixFlatFaces()
        {
            var box = Mesh.CreateBox(2, 3, 4);

            List<Mesh> patches = new ControlMesh(box).MeshPatches();

            Assert.Equal(6, patches.Count);
            foreach (var patch in patches)
            {
                // Each face keeps its two triangles on its own four corners, all on one plane.
                Assert.Equal(2, patch.Triangles.Length);
                Assert.Equal(4, patch.Vertices.Length);
                Plane plane = Custom.GetPlane(patch);
                // Every corner lies on its patch's own plane to 9 decimals, which could not hold
                // if a patch took in triangles from two faces.
                Assert.All(patch.Vertices, v => Assert.Equal(0, plane.DistanceTo(v), 9));
            }
            // The six faces together cover the box surface: 2 * (2*3 + 2*4 + 3*4) = 52.
            Assert.Equal(52, patches.Sum(p => Custom.GetArea(p.Triangles, p.Vertices)), 9);
        }

        [Fact]
        public void PatchEdges_OfAFlatGridAreItsBoundaryOnly()
        {
            // No crease inside a flat surface: only the 8 outline edges bound patches.
            HashSet<(int, int)> edges = new ControlMesh(Grid()).PatchEdges();

            // The outline has four sides of two unit edges each, hence 8.
            Assert.Equal(8, edges.Count);
            Assert.Contains((0, 1), edges);
            // (1, 4) is the inner edge between squares (0, 0) and (1, 0), flat on both sides, so
            // it bounds no patch.
            Assert.DoesNotContain((1, 4), edges);
        }

        [Fact]
        public void GetPlane_OfAMeshFollowsTheWindingOfItsFirstTriangle()
        {
            // The first triangle of the box is its bottom, wound to face down.
            Plane plane = Custom.GetPlane(Mesh.CreateBox(1, 1, 1));

            // The plane's normal is AxisZ, (0, 0, -1) for the downward bottom, and the point (0.3,
            // 0.7, 0) on that bottom lies in the plane.
            Assert.Equal(-1, plane.AxisZ.Z, 9);
            Assert.Equal(0, plane.DistanceTo(new Point3D(0.3, 0.7, 0)), 9);
        }

        [Fact]
        public void InfiniteLineIntersectingWithPlane_FindsTheHitAndItsParameter()
        {
            var plane = new Plane(new Point3D(0, 0, 2), Vector3D.AxisZ);
            var segment = new Segment3D(new Point3D(1, 1, 0), new Point3D(1, 1, 4));

            // The segment runs from z = 0 to z = 4 and the plane sits at z = 2, so s = (2 - 0) /
            // (4 - 0) = 0.5 and the hit has z = 2.
            Assert.True(Guide.InfiniteLineIntersectingWithPlane(plane, segment, out Point3D pt, out double s));
            Assert.Equal(0.5, s, 9);
            Assert.Equal(2, pt.Z, 9);
        }

        [Fact]
        public void InfiniteLineIntersectingWithPlane_ParallelLineHasNoHit()
        {
            var plane = new Plane(new Point3D(0, 0, 2), Vector3D.AxisZ);
            var segment = new Segment3D(new Point3D(0, 0, 0), new Point3D(5, 3, 0));

            // Both ends have z = 0, so the line runs parallel to the plane z = 2 and never meets
            // it; the outputs are then expected to be null and 0.
            Assert.False(Guide.InfiniteLineIntersectingWithPlane(plane, segment, out Point3D pt, out double s));
            Assert.Null(pt);
            Assert.Equal(0, s);
        }

        [Fact]
        public void FacesOnEitherSideOfPath_SplitsTheFacesAlongThePath()
        {
            var grid = Grid();

            // The path runs along the middle row of vertices, y = 1.
            GeodesicUtility.FacesOnEitherSideOfPath(grid, new[] { 3, 4, 5 }, out List<int> forward, out List<int> reverse);

            // The 8 triangles split 4 and 4, with no triangle on both lists.
            Assert.Equal(4, forward.Count);
            Assert.Equal(4, reverse.Count);
            Assert.Empty(forward.Intersect(reverse));
            // Each side keeps to one side of the path.
            double side(int mtid) => MeshUtilityCentreY(grid, mtid) - 1;
            // Every triangle lies wholly in the row below y = 1 or the row above it, so its
            // centroid's Y minus 1 is never 0 and its sign gives the side.
            Assert.True(forward.All(t => side(t) < 0) || forward.All(t => side(t) > 0));
            Assert.True(reverse.All(t => side(t) * side(forward[0]) < 0));
        }

        private static double MeshUtilityCentreY(Mesh m, int mtid)
        {
            var t = m.Triangles[mtid];
            return (m.Vertices[t.V1].Y + m.Vertices[t.V2].Y + m.Vertices[t.V3].Y) / 3;
        }

        [Fact]
        public void FilterOutUnusedVertices_RenumbersTheUsedVerticesInOrder()
        {
            var pts = new List<Point3D> { new Point3D(9, 9, 9), new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0) };
            var mts = new List<IndexTriangle> { new IndexTriangle(1, 2, 3) };

            // Point 0, (9, 9, 9), is used by no triangle, so it maps to -1 and points 1, 2, 3
            // shift to 0, 1, 2, renumbering the triangle with them.
            Assert.True(Filter.FilterOutUnusedVertices(mts, pts, out var omts, out var opts, out int[] v2v));
            Assert.Equal(new[] { -1, 0, 1, 2 }, v2v);
            Assert.Equal(3, opts.Count);
            Assert.Equal(new IndexTriangle(0, 1, 2), omts.Single());
        }

        [Fact]
        public void FilterOutUnusedVertices_FailsWithoutATriangle()
        {
            var pts = new List<Point3D> { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0) };

            // No triangle uses any point, so the call returns false, and both outputs come back as
            // empty lists rather than null.
            Assert.False(Filter.FilterOutUnusedVertices(new List<IndexTriangle>(), pts, out var omts, out var opts, out _));
            Assert.Empty(omts);
            Assert.Empty(opts);
        }

        [Fact]
        public void FilterOutUnusedVertices_DropsTrianglesOnANullOrMissingPoint()
        {
            var pts = new List<Point3D> { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0), null };
            var mts = new List<IndexTriangle> { new IndexTriangle(0, 1, 2), new IndexTriangle(1, 2, 3), new IndexTriangle(0, 1, 9) };

            // (1, 2, 3) uses the null point 3 and (0, 1, 9) an index past the four points, so both
            // are dropped and point 3 maps to -1.
            Assert.True(Filter.FilterOutUnusedVertices(mts, pts, out var omts, out var opts, out int[] v2v));
            Assert.Equal(new[] { 0, 1, 2, -1 }, v2v);
            Assert.Equal(new IndexTriangle(0, 1, 2), omts.Single());
        }

        [Fact]
        public void DiscretizedArc_ByChordLength_GivesArcLengthOverChordSegments()
        {
            // A half circle of radius 10 is 31.4 long, so chords of 1 make 31 segments.
            List<Point3D> pts = CustomArc.DiscretizedArc(new Point3D(10, 0, 0), new Point3D(0, 10, 0), new Point3D(-10, 0, 0), Plane.XY, new System.Tuple<int, double>(0, 1.0));

            Assert.Equal(32, pts.Count);
        }

        [Fact]
        public void RemoveColinearPolylineEdges_DropsRepeatsAndStraightThroughVertices()
        {
            var path = new LinearPath(new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(1, 0, 0),
                new Point3D(2, 0, 0), new Point3D(2, 2, 0));

            LinearPath cleaned = path.RemoveColinearPolylineEdges();

            // (1, 0, 0) is listed twice and lies on the straight run from (0, 0, 0) to (2, 0, 0),
            // so only the start, the corner and the end remain.
            Assert.Equal(new[] { new Point3D(0, 0, 0), new Point3D(2, 0, 0), new Point3D(2, 2, 0) }, cleaned.Vertices);
        }

        [Fact]
        public void FindSkin_MapsEachFaceToTheVertexOppositeIt()
        {
            // Two tetrahedra sharing the face (1, 2, 3); the map is read as the opposite vertex
            // when the skin normals are fixed (CM2Util Volume.FixNormals).
            var tets = new List<(int, int, int, int)> { (0, 1, 2, 3), (1, 2, 3, 4) };

            // Two tetrahedra have 8 faces; the shared face appears twice, so the 6 in the skin are
            // the unshared ones, while tri2ov still keeps the shared face with both of its
            // opposite vertices, 0 and 4.
            List<IndexTriangle> skin = MeshUtility.Tri.FindSkin(tets, out var tri2ov, true);

            Assert.Equal(6, skin.Count);
            Assert.Equal(new[] { 3 }, tri2ov[(0, 1, 2)]);
            Assert.Equal(new[] { 3 }, tri2ov[(1, 2, 4)]);
            Assert.Equal(new[] { 0, 4 }, tri2ov[(1, 2, 3)].OrderBy(v => v));
        }

        [Fact]
        public void BenchmarkReport_SumsEqualTimesOfOneEvent()
        {
            // Stopping twice records the same elapsed time twice under the event name "".
            var timer = new Benchmark();
            timer.Start();
            System.Threading.Thread.Sleep(20);
            timer.Stop();
            timer.Stop();

            // The expected text is built from ElapsedMilliseconds read after both stops, doubled
            // and turned into seconds, e.g. 21 ms gives 2 * 21 / 1000.0 = 0.042, followed by a
            // newline.
            Assert.Equal("Total time " + (2 * timer.ElapsedMilliseconds / 1000.0) + "\n", timer.Report(false, true));
        }
    }
}

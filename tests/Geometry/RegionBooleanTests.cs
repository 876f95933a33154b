using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using Xunit;

namespace Tests.Geometry
{
    /// <summary>
    /// Region booleans as 006's CustomRegion calls them, on regions in a vertical plane (worked in
    /// the plane's coordinates and mapped back). 046's tunnel sequencing (SequenceNode.DivideRegions,
    /// over Region.PlanarRegions) builds a SequenceParameters for each piece, whose sections are
    /// DependencyObjects that Mono's WindowsBase cannot hash, so it does not run here.
    /// </summary>
    public class RegionBooleanTests
    {
        /// <summary>A closed square path in the vertical plane y = 2, x and z from the corner.</summary>
        private static LinearPath Square(double x, double z, double size) => new LinearPath(
            new Point3D(x, 2, z), new Point3D(x + size, 2, z), new Point3D(x + size, 2, z + size), new Point3D(x, 2, z + size), new Point3D(x, 2, z));

        private static double Area(Region region)
        {
            region.Regen(0);
            return Custom.GetArea(region.Triangles, region.Vertices);
        }

        [Fact]
        public void DivideRegion_ByAnOverlappingClosedPath_GivesTheDifferenceThenTheIntersection()
        {
            var input = new Region(Square(0, 0, 10));

            List<Region> pieces = CustomRegion.DivideRegion(input, Square(5, 5, 10));

            // The input less the square (an L of 75), then their common square (25), in the plane.
            Assert.Equal(new[] { 75.0, 25.0 }, pieces.Select(p => System.Math.Round(Area(p), 9)));
            Assert.All(pieces.SelectMany(p => p.Vertices), v => Assert.Equal(2, v.Y, 9));
            Assert.True(pieces[1].IsPointInside(new Point3D(7, 2, 7)));
            Assert.False(pieces[0].IsPointInside(new Point3D(7, 2, 7)));
            Assert.True(pieces[0].IsPointInside(new Point3D(2, 2, 8)));

            // A path inside the region cuts a hole: the difference keeps it as a second contour.
            pieces = CustomRegion.DivideRegion(input, Square(3, 3, 2));
            Assert.Equal(2, pieces[0].ContourList.Count);
            Assert.Equal(new[] { 96.0, 4.0 }, pieces.Select(p => System.Math.Round(Area(p), 9)));

            // A path away from the region leaves it whole, with no common part.
            pieces = CustomRegion.DivideRegion(input, Square(20, 0, 5));
            Assert.Equal(new[] { 100.0 }, pieces.Select(p => System.Math.Round(Area(p), 9)));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using BlockModel;
using devDept.Geometry;
using Xunit;

namespace Tests.BlockModel
{
    /// <summary>
    /// The polygon that 020's block-triangle projection builds from the points where a block cuts
    /// a surface triangle: the points sorted round their centre and fanned from it.
    /// </summary>
    public class BlockTriangleIntersectionTests
    {
        [Fact]
        public void PolygonWithThreeCollinearLeadingPointsFansIntoItsOwnArea()
        {
            // A 2 x 2 square whose first three points lie on one edge (two crossings on it).
            var points = new List<Point3D> { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(2, 0, 0), new Point3D(2, 2, 0), new Point3D(0, 2, 0) };

            Assert.True(BlockTriangleIntersectionProjectionApproach.TriangularPolygon.TryBuildTriangularPolygonFromVertices(points, out var polygon));

            var v = polygon.Vertices;
            double area = polygon.Triangles.Sum(t => Vector3D.Cross(new Vector3D(v[t.V1], v[t.V2]), new Vector3D(v[t.V1], v[t.V3])).Length / 2);
            Assert.Equal(4.0, area, 9);
        }
    }
}

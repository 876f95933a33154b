using System.Collections.Generic;
using devDept.Geometry;
using LORRAVIA;
using Xunit;

namespace Tests.Geometry
{
    /// <summary>
    /// The planar loop mesher as 046 TetGenMesher hands it a face loop with an element size.
    /// </summary>
    public class DelaunayPlanarTests
    {
        [Fact]
        public void Triangulate_WithElementSize_KeepsATiltedLoopOnItsPlane()
        {
            // A closed square on the tilted plane z = x.
            var loop = new List<Point3D> { new Point3D(0, 0, 0), new Point3D(1, 0, 1), new Point3D(1, 1, 1), new Point3D(0, 1, 0), new Point3D(0, 0, 0) };

            new DelaunayPlanar(loop).Triangulate(0.5, out Point3D[] vertices, out IndexTriangle[] triangles);

            Assert.NotEmpty(triangles);
            Assert.All(vertices, v => Assert.Equal(v.X, v.Z, 9));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using Xunit;

namespace Tests.Geometry
{
    /// <summary>
    /// The 2D boundary-constrained mesher the programs' GetV1BCMesher give, as Add Surface From
    /// Existing Contours (032 GeometryCommands.RemeshAndSurfaces.cs) hands it to 046's contour
    /// mesher, and as 046's polygon mesher hands it a boundary.
    /// </summary>
    public class ContourMesherTests
    {
        [Fact]
        public void ContourMesher_SquareContourWithAContourInside_GivesTheSurfaceOverTheSquare()
        {
            var curves = new List<ICurve>
            {
                new LinearPath(new Point3D(0, 0, 0), new Point3D(10, 0, 0), new Point3D(10, 10, 0), new Point3D(0, 10, 0), new Point3D(0, 0, 0)),
                new Line(new Point3D(4, 3, 5), new Point3D(6, 7, 5)),
            };

            Mesh mesh = ContourLinesProjectedToXYMesher.RunContourLinesProjectedToXYMesher(curves, new V1BCMesher(), false, 5, 0, null);

            // The triangles, counterclockwise from above, cover the square once; the inner
            // contour's ends are vertices at its height.
            Point3D[] v = mesh.Vertices;
            Assert.Equal(100, mesh.Triangles.Sum(t => ((v[t.V2].X - v[t.V1].X) * (v[t.V3].Y - v[t.V1].Y) - (v[t.V3].X - v[t.V1].X) * (v[t.V2].Y - v[t.V1].Y)) / 2), 9);
            Assert.Contains(new Point3D(4, 3, 5), v);
            Assert.Contains(new Point3D(10, 10, 0), v);
        }

        [Fact]
        public void PolygonMesher_EmptyBoundary_IsRefused()
        {
            Assert.Throws<ArgumentException>(() => PolygonWithHolesBCMesher.TriangulatePolygonWithHoles(new V1BCMesher(), new PolygonWithHoles(), out _, out _));
        }
    }
}

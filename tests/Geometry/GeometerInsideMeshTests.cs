using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using Xunit;

namespace Tests.Geometry
{
    public class GeometerInsideMeshTests
    {
        /// <summary>
        /// A point in the plane of a face and inside that face's bounding box, but away from the
        /// face, is outside the closed mesh (as tetrahedron.cs and PolylineQueryNode.Sampling.cs ask).
        /// </summary>
        [Fact]
        public void InsideMesh_PointInFacePlaneOutsideTheFace_IsExterior()
        {
            var mesh = new Mesh(
                new[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0), new Point3D(0, 0, 1) },
                new[] { new IndexTriangle(0, 2, 1), new IndexTriangle(0, 1, 3), new IndexTriangle(0, 3, 2), new IndexTriangle(1, 2, 3) });

            Assert.Equal(GeometricContainment.EXTERIOR, Geometer.InsideMesh(new Point3D(0.8, 0.8, 0), mesh));
        }
    }
}

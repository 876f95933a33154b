/*
 * Checks three Eyeshot extension methods: a mesh's volume computed from its triangles, and a
 * point's distance from, and projection onto, a plane given by a point and a normal.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EyeshotExtensions;
using Xunit;

namespace Tests.Geometry
{
    public class EyeshotExtensionsTests
    {
        [Fact]
        public void ApproximateVolume_OfABoxIsItsVolumeWhateverTheWinding()
        {
            var box = Mesh.CreateBox(2, 3, 4);
            // A 2 by 3 by 4 box should give 2 * 3 * 4 = 24.
            Assert.Equal(24, box.ApproximateVolume(), 9);

            // Flipping the normals reverses every triangle's winding, and the volume must still
            // come back positive.
            box.FlipNormal();
            Assert.Equal(24, box.ApproximateVolume(), 9);
        }

        [Fact]
        public void ApproximateVolume_OfAMeshWithoutTrianglesIsNaN()
        {
            var empty = new Mesh(new[] { new Point3D(0, 0, 0) }, new IndexTriangle[0]);

            // With one vertex and no triangles the result is NaN, not 0.
            Assert.True(double.IsNaN(empty.ApproximateVolume()));
        }

        [Fact]
        public void DistanceFromPlane_AndProjectOnToPlane()
        {
            var pt = new Point3D(1, 2, 5);
            var origin = new Point3D(0, 0, 1);
            var normal = new Vector3D(0, 0, 2); // not unit: normalised first

            // The plane is z = 1, so the point at z = 5 is 4 away, and its projection keeps X and
            // Y and drops Z to 1.
            Assert.Equal(4, pt.DistanceFromPlane(origin, normal), 9);
            Point3D projected = pt.ProjectOnToPlane(origin, normal);
            Assert.Equal(new Point3D(1, 2, 1), projected);
        }
    }
}

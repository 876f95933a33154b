/*
 * Sends one triangle whose second node result is NaN through the contour splitter: the triangle
 * must be flagged as needing decomposition, and every vertex the builder then produces must have
 * three non-NaN coordinates.
 */
using System;
using devDept.Geometry;
using LORRAVIA.Contour;
using Xunit;

namespace Tests.Geometry
{
    /// <summary>
    /// The contour triangle splitter (032) that cuts a result triangle at the contour range bounds.
    /// </summary>
    public class DecomposedTriangleBuilderTests
    {
        [Fact]
        public void Build_TriangleWithANaNNodeResult_GivesNoNaNVertex()
        {
            var vertices = new[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0) };
            var values = new[] { 0.5, double.NaN, 0.5 };
            Assert.True(TriangleBuilder.TriangleNeedsDecomposed(values, 0, 1));

            var builder = new DecomposedTriangleBuilder(0, 0, 1);
            builder.Build(new IndexTriangle(0, 1, 2), vertices, values, 0, null, new Point3D());

            // An empty vertex list would pass the NaN check below trivially, so a non-empty result
            // is required first.
            Assert.NotEmpty(builder.Vertices);
            Assert.All(builder.Vertices, p => Assert.False(double.IsNaN(p.X) || double.IsNaN(p.Y) || double.IsNaN(p.Z)));
        }
    }
}

/*
 * Checks the sphere generator. Each test calls SetFunction and then GenerateSphere before reading
 * outputVertices and outputIndexedTriangles. The first test checks that every vertex lies on the
 * unit sphere. The second checks, for two shapes, that every triangle winds counterclockwise when
 * seen from outside.
 */
using System;
using LORRAVIA;
using Xunit;

namespace Tests.Geometry
{
    public class SpherecalcTests
    {
        [Fact]
        public void Dodecahedron_BaseVerticesLieOnTheUnitSphere()
        {
            var calc = new Spherecalc();
            calc.SetFunction(false, 1, 3);
            calc.GenerateSphere();

            foreach (var v in calc.outputVertices)
            {
                Assert.Equal(1.0, Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z), 9);
            }
        }

        [Theory]
        [InlineData(2)]
        [InlineData(3)]
        public void Counterclockwise_TrianglesFaceOutward(int shape)
        {
            var calc = new Spherecalc();
            calc.SetFunction(false, 2, shape);
            calc.GenerateSphere();

            var v = calc.outputVertices;
            foreach (var t in calc.outputIndexedTriangles)
            {
                var a = v[t.v1Indx];
                var b = v[t.v2Indx];
                var c = v[t.v3Indx];
                // Normal (b - a) x (c - a) against the direction to the triangle's centre.
                double nx = (b.y - a.y) * (c.z - a.z) - (b.z - a.z) * (c.y - a.y);
                double ny = (b.z - a.z) * (c.x - a.x) - (b.x - a.x) * (c.z - a.z);
                double nz = (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
                // The sum of the three corners is three times the triangle's centre. A positive
                // dot product with the normal therefore means the normal points away from the
                // origin, which is outward for a shape centred there.
                Assert.True(nx * (a.x + b.x + c.x) + ny * (a.y + b.y + c.y) + nz * (a.z + b.z + c.z) > 0);
            }
        }
    }
}

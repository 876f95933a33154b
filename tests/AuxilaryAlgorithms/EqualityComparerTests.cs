using System.Collections.Generic;
using devDept.Geometry;
using Xunit;

namespace Tests.AuxilaryAlgorithms
{
    /// <summary>
    /// The tolerance comparers that key the point and vector lookups (024 GraphProjection, 046
    /// NonUniformLoad): far-apart keys whose hashes happen to collide stay distinct, and keys
    /// within the tolerance are one key.
    /// </summary>
    public class EqualityComparerTests
    {
        [Fact]
        public void PointComparer_KeepsPointsWithCollidingHashesApart()
        {
            var points = new HashSet<Point3D>(new global::AuxilaryAlgorithms.PointEqualityComparer())
            {
                new Point3D(0, 0, 16), new Point3D(0, 0.25, 0),
            };

            Assert.Equal(2, points.Count);
        }

        [Fact]
        public void PointComparer_MergesPointsWithinItsTolerance()
        {
            // GraphProjection keys its curve vertices with a 0.0001 comparer.
            var points = new HashSet<Point3D>(new global::AuxilaryAlgorithms.PointEqualityComparer(tolerance: 0.0001))
            {
                new Point3D(0, 0, 0), new Point3D(0.00003, 0, 0),
            };

            Assert.Single(points);
        }

        [Fact]
        public void VectorComparer_KeepsVectorsWithCollidingHashesApart()
        {
            var vectors = new HashSet<Vector3D>(new global::AuxilaryAlgorithms.VectorEqualityComparer())
            {
                new Vector3D(0, 0, 16), new Vector3D(0, 0.25, 0),
            };

            Assert.Equal(2, vectors.Count);
        }

        [Fact]
        public void CellComparer_KeepsPointsWithCollidingHashesApart()
        {
            var loads = new Dictionary<Point3D, double>(new LORRAVIA.PointEqualityComparer(0.0001))
            {
                { new Point3D(0, 0, 128), 1.0 },
            };

            Assert.False(loads.ContainsKey(new Point3D(0, 2, 0)));
        }
    }
}

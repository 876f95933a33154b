using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using LORRAVIA;
using LORRAVIAInterpolation;
using Xunit;

namespace Tests.Interpolation
{
    /// <summary>
    /// The pore pressures of 054's compute file: PWPPointSetBuilder asks a PWPInterpolationContext
    /// (046) for each mesh node's value, and the context builds a LORRAVIAInterpolation.Interpolator
    /// from the point set's dimension, plane and method over the model box, initialises it with the
    /// set's points and queries it. PWPPointSetData holds WPF colours, so neither it nor the context
    /// can be built under Mono; these tests build the interpolator and feed it the points as the
    /// context does. It hands on to EvviVik.Interpolator and its native interpolators.
    /// </summary>
    public class PWPInterpolationTests
    {
        private static readonly Point3D BoxMin = new Point3D(-20, -20, -20), BoxMax = new Point3D(20, 20, 20);

        /// <summary>As PWPInterpolationContext.createInterpolator and interpolate_at.</summary>
        private static Interpolator Ready(bool is3D, Plane2DType plane, LORRAVIAInterpolationType method, IEnumerable<InterpolationPoint> points, Point3D min, Point3D max)
        {
            var interpolator = new Interpolator(is3D, plane, method, min, max);
            Assert.True(interpolator.InitializeInterpolation(points.ToList()));
            return interpolator;
        }

        [Fact]
        public void PlaneOfPressures_GivesThePlanesValueBetweenThePoints()
        {
            Func<double, double, double, double> pressure = (x, y, z) => 100 + 2 * x - 3 * y + 0.5 * z;
            var points = new List<InterpolationPoint>();
            foreach (double x in new[] { 0.0, 10 })
                foreach (double y in new[] { 0.0, 10 })
                    foreach (double z in new[] { 0.0, 10 })
                        points.Add(new InterpolationPoint(x, y, z, pressure(x, y, z)));
            points.Add(new InterpolationPoint(4, 6, 3, pressure(4, 6, 3)));

            var interpolator = Ready(true, Plane2DType.XY_VALUES, LORRAVIAInterpolationType.MULTI_QUADRATIC, points, BoxMin, BoxMax);

            Assert.Equal(pressure(2.5, 7, 4), interpolator.InterpolateAtPoint(new Point3D(2.5, 7, 4)), 6);
            Assert.Equal(pressure(9, 1, 8), interpolator.InterpolateAtPoint(new Point3D(9, 1, 8)), 6);
            Assert.Equal(pressure(4, 6, 3), interpolator.InterpolateAtPoint(new Point3D(4, 6, 3)), 6);
        }

        [Fact]
        public void TwoDimensionalSet_IsReadInItsPlane_AndInverseDistanceWeighsThePoints()
        {
            // An XZ set: X and elevation Z carry the values, Y is not read.
            var points = new[] { new InterpolationPoint(0, 0, 0, 0), new InterpolationPoint(10, 0, 0, 10),
                new InterpolationPoint(0, 0, 10, 0), new InterpolationPoint(10, 0, 10, 10) };
            var kriging = Ready(false, Plane2DType.XZ, LORRAVIAInterpolationType.KRIGING, points, BoxMin, BoxMax);
            Assert.Equal(10, kriging.InterpolateAtPoint(new Point3D(10, 15, 10)), 9);
            Assert.Equal(5, kriging.InterpolateAtPoint(new Point3D(5, -7, 5)), 9);

            // The same points in a YZ set are read along Y: X is not read.
            var yz = points.Select(p => new InterpolationPoint(0, p.X, p.Z, p.CommonValue));
            Assert.Equal(10, Ready(false, Plane2DType.YZ, LORRAVIAInterpolationType.KRIGING, yz, BoxMin, BoxMax).InterpolateAtPoint(new Point3D(-3, 10, 0)), 9);

            // Inverse distance in a plane weighs every point: halfway between 0 and 10 it gives 5
            // (nearest neighbour would give one of them).
            var inverseDistance = Ready(false, Plane2DType.XZ, LORRAVIAInterpolationType.INVERSE_DISTANCE_TO_POWER, points, BoxMin, BoxMax);
            Assert.Equal(5, inverseDistance.InterpolateAtPoint(new Point3D(5, 0, 0)), 9);
            Assert.Equal(10, inverseDistance.InterpolateAtPoint(new Point3D(10, 0, 10)), 9);
        }

        [Fact]
        public void Hybrid_InterpolatesInABox_AFlatBoxTakesKriging_AndAnInvertedBoxIsRefused()
        {
            var points = new[] { new InterpolationPoint(0, 0, 5, 1), new InterpolationPoint(10, 0, 5, 3),
                new InterpolationPoint(0, 10, 5, 5), new InterpolationPoint(10, 10, 5, 7) };

            // Hybrid, the point sets' default, and the methods that fall back to it give values in a box.
            var hybrid = Ready(true, Plane2DType.XY_VALUES, LORRAVIAInterpolationType.THIN_PLATE_SPLINE, points, BoxMin, BoxMax);
            Assert.Equal(3, hybrid.InterpolateAtPoint(new Point3D(10, 0, 5)), 9);

            // A box with no height is a plane section: hybrid is swapped for ordinary kriging.
            var flat = Ready(true, Plane2DType.XY_VALUES, LORRAVIAInterpolationType.HYBRID, points, new Point3D(0, 0, 5), new Point3D(10, 10, 5));
            Assert.Equal(5, flat.InterpolateAtPoint(new Point3D(0, 10, 5)), 9);
            Assert.Equal(4, flat.InterpolateAtPoint(new Point3D(5, 5, 5)), 9);

            Assert.Throws<ArgumentException>(() => new Interpolator(true, Plane2DType.XY_VALUES, LORRAVIAInterpolationType.KRIGING, BoxMax, BoxMin));
        }
    }
}

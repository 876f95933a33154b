// Stand-in for RFCInterpolation3DCLI, the native engine's interpolator in space (not to be had):
// inverse distance, multiquadric and kriging interpolate for real (ScatteredInterpolation); hybrid,
// whose native blend is not to be had, is ordinary kriging, the method the suite's own interpolator
// puts in its place on a plane section; for the other methods setting up the data reports failure.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RFCInterpolationInterop
{
    public class RFCInterpolation3DCLI : IDisposable
    {
        private readonly ScatteredInterpolation _interpolation;

        /// <summary>
        /// The method and the bounds of the interpolation grid along x, y and z (the points are
        /// interpolated directly, so the bounds are not needed here).
        /// </summary>
        public RFCInterpolation3DCLI(RFCInterpolationTypeCLI.InterpolationType3DManaged type, double minX, double maxX, double minY, double maxY, double minZ, double maxZ)
        {
            switch (type)
            {
                case RFCInterpolationTypeCLI.InterpolationType3DManaged.inverse_distance: _interpolation = new ScatteredInterpolation(ScatteredInterpolation.Method.InverseDistance); break;
                case RFCInterpolationTypeCLI.InterpolationType3DManaged.multiquadric: _interpolation = new ScatteredInterpolation(ScatteredInterpolation.Method.Multiquadric); break;
                case RFCInterpolationTypeCLI.InterpolationType3DManaged.hybrid:
                case RFCInterpolationTypeCLI.InterpolationType3DManaged.kriging: _interpolation = new ScatteredInterpolation(ScatteredInterpolation.Method.Kriging); break;
                default: _interpolation = new ScatteredInterpolation(null); break;
            }
        }

        /// <summary>
        /// Takes the points (parallel coordinate lists) and their values; false when the method is
        /// not computed here or the points can't be interpolated. The grid resolution is the native
        /// engine's: the points are interpolated directly here.
        /// </summary>
        public bool initialize_interpolation_3D(List<double> x, List<double> y, List<double> z, List<double> values, int resolution)
        {
            return _interpolation.Initialize(x.Select((p, i) => new[] { p, y[i], z[i] }).ToArray(), values);
        }

        /// <summary>
        /// The interpolated value at (x, y, z); throws when setting up has not succeeded.
        /// </summary>
        public double interpolate_at(double x, double y, double z)
        {
            return _interpolation.At(new[] { x, y, z });
        }

        public void Dispose()
        {
        }
    }
}

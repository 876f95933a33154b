// Stand-in for RFCInterpolation3DCLI, the native engine's interpolator in space (not to be had): it
// takes the method and the grid bounds; setting up the data reports failure and nothing is
// interpolated.
using System;
using System.Collections.Generic;

namespace RFCInterpolationInterop
{
    public class RFCInterpolation3DCLI : IDisposable
    {
        /// <summary>
        /// The method and the bounds of the interpolation grid along x, y and z.
        /// </summary>
        public RFCInterpolation3DCLI(RFCInterpolationTypeCLI.InterpolationType3DManaged type, double minX, double maxX, double minY, double maxY, double minZ, double maxZ)
        {
        }

        /// <summary>
        /// Would hand the points (parallel coordinate lists), their values and the grid resolution to
        /// the engine; not available, so it reports failure.
        /// </summary>
        public bool initialize_interpolation_3D(List<double> x, List<double> y, List<double> z, List<double> values, int resolution)
        {
            return false;
        }

        /// <summary>
        /// Would return the interpolated value at (x, y, z); not available, so it throws.
        /// </summary>
        public double interpolate_at(double x, double y, double z)
        {
            throw new NotSupportedException("The native interpolation engine is not available.");
        }

        public void Dispose()
        {
        }
    }
}

// Stand-in for RFCInterpolation2DCLI, the native engine's interpolator over a plane (not to be
// had): it takes the method and the grid bounds; setting up the data reports failure and nothing
// is interpolated.
using System;
using System.Collections.Generic;

namespace RFCInterpolationInterop
{
    public class RFCInterpolation2DCLI : IDisposable
    {
        /// <summary>
        /// The method and the bounds of the interpolation grid along the two plane axes.
        /// </summary>
        public RFCInterpolation2DCLI(RFCInterpolationTypeCLI.InterpolationType2DManaged type, double minU, double maxU, double minV, double maxV)
        {
        }

        /// <summary>
        /// Would hand the points (parallel coordinate lists) and their values to the engine; not
        /// available, so it reports failure.
        /// </summary>
        public bool initialize_interpolation_2D(List<double> u, List<double> v, List<double> values)
        {
            return false;
        }

        /// <summary>
        /// Would return the interpolated value at (u, v); not available, so it throws.
        /// </summary>
        public double interpolate_at(double u, double v)
        {
            throw new NotSupportedException("The native interpolation engine is not available.");
        }

        public void Dispose()
        {
        }
    }
}

// Stand-in for RFCInterpolation2DCLI, the native engine's interpolator over a plane (not to be
// had): nearest neighbour, power law (inverse distance), multiquadric and kriging interpolate for
// real (ScatteredInterpolation); for the other methods setting up the data reports failure.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RFCInterpolationInterop
{
    public class RFCInterpolation2DCLI : IDisposable
    {
        private readonly ScatteredInterpolation _interpolation;

        /// <summary>
        /// The method and the bounds of the interpolation grid along the two plane axes (the points
        /// are interpolated directly, so the bounds are not needed here).
        /// </summary>
        public RFCInterpolation2DCLI(RFCInterpolationTypeCLI.InterpolationType2DManaged type, double minU, double maxU, double minV, double maxV)
        {
            switch (type)
            {
                case RFCInterpolationTypeCLI.InterpolationType2DManaged.nearest_neighbour: _interpolation = new ScatteredInterpolation(ScatteredInterpolation.Method.NearestNeighbour); break;
                case RFCInterpolationTypeCLI.InterpolationType2DManaged.power_law: _interpolation = new ScatteredInterpolation(ScatteredInterpolation.Method.InverseDistance); break;
                case RFCInterpolationTypeCLI.InterpolationType2DManaged.multiquadric: _interpolation = new ScatteredInterpolation(ScatteredInterpolation.Method.Multiquadric); break;
                case RFCInterpolationTypeCLI.InterpolationType2DManaged.kriging: _interpolation = new ScatteredInterpolation(ScatteredInterpolation.Method.Kriging); break;
                default: _interpolation = new ScatteredInterpolation(null); break;
            }
        }

        /// <summary>
        /// Takes the points (parallel coordinate lists) and their values; false when the method is
        /// not computed here or the points can't be interpolated.
        /// </summary>
        public bool initialize_interpolation_2D(List<double> u, List<double> v, List<double> values)
        {
            return _interpolation.Initialize(u.Select((x, i) => new[] { x, v[i] }).ToArray(), values);
        }

        /// <summary>
        /// The interpolated value at (u, v); throws when setting up has not succeeded.
        /// </summary>
        public double interpolate_at(double u, double v)
        {
            return _interpolation.At(new[] { u, v });
        }

        public void Dispose()
        {
        }
    }
}

using System.Collections.Generic;
using devDept.Geometry;
using LORRAVIA;

namespace LORRAVIAInterpolation
{
    /// <summary>
    /// The managed entry to the native interpolation library: set up for 2D or 3D data in a
    /// plane, a method and the model bounds, initialised with the measured points, then queried
    /// point by point. The native library is not part of this source, so initialisation reports
    /// failure and callers fall back to their "no value" result.
    /// </summary>
    public class Interpolator
    {
        public Interpolator(bool is3D, Plane2DType plane2D, LORRAVIAInterpolationType method,
            Point3D minPoint, Point3D maxPoint)
        {
            Is3D = is3D;
            Plane2D = plane2D;
            Method = method;
            MinPoint = minPoint;
            MaxPoint = maxPoint;
        }

        public bool Is3D { get; }

        public Plane2DType Plane2D { get; }

        public LORRAVIAInterpolationType Method { get; }

        public Point3D MinPoint { get; }

        public Point3D MaxPoint { get; }

        /// <summary>
        /// Hands the measured points to the native library. Returns false: the library is not
        /// available in this build.
        /// </summary>
        public bool InitializeInterpolation(List<InterpolationPoint> points)
        {
            return false;
        }

        /// <summary>
        /// The interpolated value at <paramref name="pt"/>; only valid after a successful
        /// initialisation, which this build never has, so it gives double.MaxValue, the callers'
        /// "no value".
        /// </summary>
        public double InterpolateAtPoint(Point3D pt)
        {
            return double.MaxValue;
        }
    }
}

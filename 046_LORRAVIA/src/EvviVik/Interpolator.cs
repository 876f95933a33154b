using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using LORRAVIA;
using RFCInterpolationInterop;
using System.Collections.Concurrent;
using EntityOperators;
using Deswik.Entities.Cad;

namespace EvviVik
{
    /// <summary>
    /// Wraps a native 2D or 3D interpolator chosen at construction; exactly one of the two native
    /// objects is set, selected by _is3D.
    /// </summary>
    public class Interpolator : IInterpolator<double, Point3D>
    {
        public class InterpolationFailedException : Exception
        {
            public InterpolationFailedException() : base() { }
            public InterpolationFailedException(string message) : base(message) { }
        }

        /// <summary>
        /// Use to interpolate 2D (XY, XZ, or YZ plane) or 3D data. Set via interpolator constructor.
        /// </summary>
        private RFCInterpolation2DCLI _interpolator2D;

        /// <summary>
        /// Use to interpolate 2D (XY, XZ, or YZ plane) or 3D data. Set via interpolator constructor.
        /// </summary>
        private RFCInterpolation3DCLI _interpolator3D;

        private Plane2DType _planeType;

        private bool _is3D;

        /// <summary>
        /// Maps the shared method enum onto the 2D native set. Hybrid becomes nearest neighbour
        /// here, while the 3D mapping keeps it hybrid.
        /// </summary>
        private RFCInterpolationTypeCLI.InterpolationType2DManaged
            ConvertInterpolationType2D(RFCInterpolationType interpolationType)
        {
            switch (interpolationType)
            {
                case RFCInterpolationType.HybridAuto:
                    return RFCInterpolationTypeCLI.InterpolationType2DManaged.nearest_neighbour;
                case RFCInterpolationType.Kriging:
                    return RFCInterpolationTypeCLI.InterpolationType2DManaged.kriging;
                case (RFCInterpolationType.HardysMultiQuadratic):
                    return RFCInterpolationTypeCLI.InterpolationType2DManaged.multiquadric;
                // The 2D set's inverse distance is its power law.
                case RFCInterpolationType.InverseDistance:
                    return RFCInterpolationTypeCLI.InterpolationType2DManaged.power_law;
                // Any method without a 2D equivalent, such as thin-plate spline, falls back to
                // nearest neighbour without notice.
                default:
                    return RFCInterpolationTypeCLI.InterpolationType2DManaged.nearest_neighbour;

            }
        }

        private RFCInterpolationTypeCLI.InterpolationType3DManaged
            ConvertInterpolationType3D(RFCInterpolationType interpolation_type)
        {
            switch (interpolation_type)
            {
                case RFCInterpolationType.HybridAuto:
                    return RFCInterpolationTypeCLI.InterpolationType3DManaged.hybrid;
                case RFCInterpolationType.Kriging:
                    return RFCInterpolationTypeCLI.InterpolationType3DManaged.kriging;
                case RFCInterpolationType.HardysMultiQuadratic:
                    return RFCInterpolationTypeCLI.InterpolationType3DManaged.multiquadric;
                case RFCInterpolationType.InverseDistance:
                    return RFCInterpolationTypeCLI.InterpolationType3DManaged.inverse_distance;
                // Any method not listed here falls back to hybrid.
                default:
                    return RFCInterpolationTypeCLI.InterpolationType3DManaged.hybrid;
            }
        }

        /// <summary>
        /// Passed only to the 3D initialisation; 2D interpolation ignores it.
        /// </summary>
        public int WaterResolution { get; set; } = 1;

        /// <summary>
        /// Creates a new Interpolator instance.
        /// </summary>
        /// <param name="is3D">True to begin 3D interpolation. False to begin 2D interpolation.</param>
        /// <param name="planeType">2D interpolation plane type. Ignored when <code>is3D</code> is true.</param>
        /// <param name="interpolationType">Interpolation method.</param>
        /// <param name="minPoint">Min point of interpolation grid in the 2D plane or 3D space.</param>
        /// <param name="maxPoint">Max point of interpolation grid in the 2D plane or 3D space.</param>
        /// <exception cref="ArgumentNullException">Thrown if minPoint or maxPoint is null.</exception>
        /// <exception cref="ArgumentException">Thrown if minPoint is greater than maxPoint.</exception>
        public Interpolator(bool is3D, Plane2DType? planeType, RFCInterpolationType interpolationType, Point3D minPoint,
            Point3D maxPoint, Dictionary<string, string> Issues = null)
        {
            if (minPoint == null)
                throw new ArgumentNullException("minPoint");
            if (maxPoint == null)
                throw new ArgumentNullException("maxPoint");
            if (maxPoint.X < minPoint.X || maxPoint.Y < minPoint.Y || maxPoint.Z < minPoint.Z)
                throw new ArgumentException("The coordinates of minPoint should not be greater than those of maxPoint");

            _is3D = is3D;

            if (_is3D)
            {
                // A 3D box with a zero extent on any axis is really a plane, e.g. min (0,0,5) and
                // max (10,10,5). Hybrid is swapped for ordinary kriging on such a box and the swap
                // is reported through Issues when a dictionary is given.
                if (maxPoint.X - minPoint.X <= 0 || maxPoint.Y - minPoint.Y <= 0 || maxPoint.Z - minPoint.Z <= 0)
                {
                    if (interpolationType == RFCInterpolationType.HybridAuto)
                    {
                        interpolationType = RFCInterpolationType.Kriging;
                        if (Issues != null)
                        {
                            Issues["Hybrid Incompatible"] =
                                "Hybrid interpolation method is not recommended for xy/xz/yz plane sections and may result in the water grid not being exported. Kriging interpolation will be used";
                        }
                    }
                }
            }

            if (_is3D)
            {
                _interpolator3D = new RFCInterpolation3DCLI(ConvertInterpolationType3D(interpolationType),
                    minPoint.X, maxPoint.X, minPoint.Y, maxPoint.Y, minPoint.Z, maxPoint.Z);
                return;
            }
            
            // XZ_PLANE reads X and Z, YZ_PLANE reads Y and Z. The same mapping must be kept in
            // InitializeInterpolation and InterpolateAtPoint, or points are projected onto a
            // different plane from the grid bounds.
            _planeType = planeType ?? Plane2DType.XZ_PLANE;
            switch (_planeType)
            {
                case Plane2DType.XZ_PLANE:
                    _interpolator2D = new RFCInterpolation2DCLI(ConvertInterpolationType2D(interpolationType),
                        minPoint.X, maxPoint.X, minPoint.Z, maxPoint.Z);
                    break;
                case Plane2DType.YZ_PLANE:
                    _interpolator2D = new RFCInterpolation2DCLI(ConvertInterpolationType2D(interpolationType),
                        minPoint.Y, maxPoint.Y, minPoint.Z, maxPoint.Z);
                    break;
                // Any other plane type takes the X/Y axes.
                default:
                    _interpolator2D = new RFCInterpolation2DCLI(ConvertInterpolationType2D(interpolationType),
                        minPoint.X, maxPoint.X, minPoint.Y, maxPoint.Y);
                    break;
            }
        }

        /// <summary>
        /// Releases the interpolator resources.
        /// </summary>
        ~Interpolator()
        {
            // The native objects are released only by the finalizer, so they live until garbage
            // collection runs.
            _interpolator2D?.Dispose();
            _interpolator3D?.Dispose();
        }

        /// <summary>
        /// Initializes an interpolat(or/ion)
        /// </summary>
        public bool InitializeInterpolation(List<Point3D> points, List<double> values)
        {
            // The points and values lists must be the same length and in the same order, because
            // they are split into parallel coordinate lists for the native call.
            if (_is3D)
                return _interpolator3D.initialize_interpolation_3D(
                    points.Select(p => p.X).ToList(), points.Select(p => p.Y).ToList(),
                    points.Select(p => p.Z).ToList(), values, WaterResolution);

            switch (_planeType)
            {
                case Plane2DType.XZ_PLANE:
                    return _interpolator2D.initialize_interpolation_2D(
                        points.Select(p => p.X).ToList(), points.Select(p => p.Z).ToList(), values);
                case Plane2DType.YZ_PLANE:
                    return _interpolator2D.initialize_interpolation_2D(
                        points.Select(p => p.Y).ToList(), points.Select(p => p.Z).ToList(), values);
                default:
                    return _interpolator2D.initialize_interpolation_2D(
                        points.Select(p => p.X).ToList(), points.Select(p => p.Y).ToList(), values);
            }
        }

        /// <summary>
        /// Flattens the point data into parallel lists, taking CommonVal as the value to
        /// interpolate.
        /// </summary>
        public bool InitializeInterpolation(List<InterpolationPoint3DData> pointData)
        {
            List<Point3D> points = new List<Point3D>(pointData.Count);
            List<double> values = new List<double>(pointData.Count);

            foreach (InterpolationPoint3DData p in pointData)
            {
                points.Add(new Point3D(p.X, p.Y, p.Z));
                values.Add(p.CommonVal);
            }

            return InitializeInterpolation(points, values);
        }

        public bool InitializeInterpolation(IList<InterpolationPoint> pointData)
        {
            List<Point3D> points = new List<Point3D>(pointData.Count);
            List<double> values = new List<double>(pointData.Count);

            foreach (var p in pointData)
            {
                points.Add(new Point3D(p.X, p.Y, p.Z));
                values.Add(p.CommonValue);
            }

            return InitializeInterpolation(points, values);
        }

        /// <summary>
        /// InitializeInterpolation must have been called first. In 3D any native failure is
        /// rethrown as InterpolationFailedException without the original message. The 2D path lets
        /// exceptions through unchanged.
        /// </summary>
        public double InterpolateAtPoint(Point3D point)
        {
            if (_is3D)
            {
                try
                {
                    return _interpolator3D.interpolate_at(point.X, point.Y, point.Z);
                }
                catch (Exception)
                {
                    throw new InterpolationFailedException();
                }
            }

            // Uses the same axis pair per plane as the constructor and initialisation.
            switch (_planeType)
            {
                case Plane2DType.XZ_PLANE:
                    return _interpolator2D.interpolate_at(point.X, point.Z);
                case Plane2DType.YZ_PLANE:
                    return _interpolator2D.interpolate_at(point.Y, point.Z);
                default:
                    return _interpolator2D.interpolate_at(point.X, point.Y);
            }
        }

        /// <summary>
        /// Performs a trilinear interpolation.
        /// </summary>
        public static double trilin_interp(Point3D pointAt, double value000, double value001, double value010, double value011,
            double value100, double value101, double value110, double value111, Point3D minPoint, Point3D maxPoint)
        {
            // Normalises each coordinate to 0..1 within the box. The division has no guard, so a
            // zero-width axis gives NaN or infinity. Example: X = 2.5 with a box from 0 to 10
            // gives xd = 0.25.
            double xd = (pointAt.X - minPoint.X) / (maxPoint.X - minPoint.X);
            double yd = (pointAt.Y - minPoint.Y) / (maxPoint.Y - minPoint.Y);
            double zd = (pointAt.Z - minPoint.Z) / (maxPoint.Z - minPoint.Z);

            double omxd = 1.0 - xd;

            double omyd = 1.0 - yd;

            // Each valueABC is the value at the corner with x = A, y = B and z = C. Blending along
            // X first: with value000 = 0, value100 = 8 and xd = 0.25, val00 = 0 * 0.75 + 8 * 0.25
            // = 2.
            double val00 = value000 * omxd + value100 * xd;

            double val01 = value001 * omxd + value101 * xd;

            double val10 = value010 * omxd + value110 * xd;

            double val11 = value011 * omxd + value111 * xd;

            // Then the values are blended along Y, and the final line blends along Z.
            double val0 = val00 * omyd + val10 * yd;

            double val1 = val01 * omyd + val11 * yd;

            return val0 * (1.0 - zd) + val1 * (zd);
        }
    }
}

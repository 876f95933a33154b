using devDept.Geometry;
using EvviVik;

namespace LORRAVIAInterpolation
{
    /// <summary>
    /// The pore-pressure point sets' interpolator: 046's EvviVik.Interpolator, built from a point
    /// set's dimension, plane and method, initialised with its measured points
    /// (InitializeInterpolation of a list of InterpolationPoint), then queried point by point
    /// (InterpolateAtPoint).
    /// </summary>
    public class Interpolator : EvviVik.Interpolator
    {
        /// <summary>
        /// The interpolator's method for each LORRAVIAInterpolationType, in the order of its members.
        /// </summary>
        private static readonly RFCInterpolationType[] Methods =
        {
            RFCInterpolationType.HybridAuto, RFCInterpolationType.ThinPlateSpline, RFCInterpolationType.LocalTPS,
            RFCInterpolationType.ModifiedChugh, RFCInterpolationType.Kriging, RFCInterpolationType.InverseDistance,
            RFCInterpolationType.HardysMultiQuadratic, RFCInterpolationType.RBFGaussian
        };

        /// <summary>
        /// XZ and YZ have the numbers of EvviVik's XZ_PLANE and YZ_PLANE; XY_VALUES is neither, so a
        /// 2D set in it is read along X and Y.
        /// </summary>
        public Interpolator(bool is3D, Plane2DType plane2D, LORRAVIAInterpolationType method,
            Point3D minPoint, Point3D maxPoint)
            : base(is3D, (EvviVik.Plane2DType)plane2D, Methods[(int)method], minPoint, maxPoint)
        {
        }
    }
}

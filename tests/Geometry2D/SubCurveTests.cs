using System;
using System.Linq;
using CADModelSpace2D;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Xunit;

namespace Tests.Geometry2D
{
    /// <summary>
    /// The part of a closed curve picked by start, auxiliary and end points (049 SubICurve), as the
    /// 2D control's path selection hands it the clicked points.
    /// </summary>
    public class SubCurveTests
    {
        /// <summary>
        /// A circle of radius 10 picked at 0.5 rad, then just outside the curve at 1 rad, then at
        /// 5.5 rad: the part through the auxiliary point is the 5 rad arc, not the 2π - 5 rad rest.
        /// </summary>
        [Fact]
        public void AuxiliaryPointSlightlyOffAClosedCurve_KeepsThePartThroughIt()
        {
            var circle = new Circle(new Point3D(0, 0, 0), 10);
            Point3D At(double a, double r) => new Point3D(r * Math.Cos(a), r * Math.Sin(a), 0);

            var pieces = SubICurve.GetSubCurves(circle, At(0.5, 10), At(1.0, 10.01), At(5.5, 10));

            Assert.Equal(50, pieces.Sum(p => p.Length()), 6);
        }

        /// <summary>
        /// The same picks kept as a tunnel sequence's subcurve (044 SequenceSubCurve, built from the
        /// 2D control's picks in 057's BCSSequenceViewModel).
        /// </summary>
        [Fact]
        public void SequenceSubCurve_AuxiliaryPointSlightlyOffAClosedCurve_KeepsThePartThroughIt()
        {
            var circle = new Circle(new Point3D(0, 0, 0), 10);
            Point3D At(double a, double r) => new Point3D(r * Math.Cos(a), r * Math.Sin(a), 0);

            var pieces = TunnelDesigner.SequenceSubCurve.GetSubCurves(circle, At(0.5, 10), At(1.0, 10.01), At(5.5, 10));

            Assert.Equal(50, pieces.Sum(p => p.Length()), 6);
        }
    }
}

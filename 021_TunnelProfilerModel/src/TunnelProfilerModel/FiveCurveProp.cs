/*
 * Holds the eight dimensions of a five-curve tunnel profile as doubles for editing: overall height
 * and width, the crown, invert, sidewall, shoulder and haunch radii, and the sidewall axis height
 * above the invert. Each property gets a group, a label and a default through
 * System.ComponentModel attributes. The copy constructor copies every dimension after the base
 * class copies its own, and Clone is built on it, so a dimension added here must also be copied
 * there.
 */
using System.ComponentModel;

namespace TunnelProfilerModel
{
    public class FiveCurveProp : ProfileWithTopHeadingProperties
    {
        /// <summary>
        /// These initializers set the real starting values, while the DefaultValue attributes only
        /// declare them. The two must change together; both currently read 10.5, 15, 10, 20, 8, 5,
        /// 3 and 4.5.
        /// </summary>
        double fiveCurveHeight = 10.5, fiveCurveWidth = 15, fiveCurveCRadius = 10, fiveCurveIRadius = 20, fiveCurveSideRadius = 8,
                fiveCurveShoulderRadius = 5, fiveCurveHRadius = 3, fiveCurveAxis = 4.5;

        public FiveCurveProp() : base("Five Curve", 1, 60) { }

        public FiveCurveProp(FiveCurveProp other) : base(other)
        {
            Height = other.Height;
            Width = other.Width;
            Crown = other.Crown;
            invert = other.invert;
            Sidewall = other.Sidewall;
            Shoulder = other.Shoulder;
            Haunch = other.Haunch;
            SidewallAxis = other.SidewallAxis;
        }
        public override object Clone()
        {
            return new FiveCurveProp(this);
        }

        [Category("Five Curve Properties")]
        [DisplayName("Overall Height Crown to Invert")]
        [DefaultValue(10.5)]
        public double Height { get => fiveCurveHeight; set => fiveCurveHeight = value; }
        [Category("Five Curve Properties")]
        [DisplayName("Overall Width")]
        [DefaultValue(15d)]
        public new double Width { get => fiveCurveWidth; set => fiveCurveWidth = value; }
        [Category("Five Curve Properties")]
        [DisplayName("Crown Radius")]
        [DefaultValue(10d)]
        public double Crown { get => fiveCurveCRadius; set => fiveCurveCRadius = value; }
        [Category("Five Curve Properties")]
        [DisplayName("Invert Radius")]
        [DefaultValue(20d)]
        public double invert { get => fiveCurveIRadius; set => fiveCurveIRadius = value; }
        [Category("Five Curve Properties")]
        [DisplayName("Sidewall Radius")]
        [DefaultValue(8d)]
        public double Sidewall { get => fiveCurveSideRadius; set => fiveCurveSideRadius = value; }
        [Category("Five Curve Properties")]
        [DisplayName("Shoulder Radius")]
        [DefaultValue(5d)]
        public double Shoulder { get => fiveCurveShoulderRadius; set => fiveCurveShoulderRadius = value; }
        [Category("Five Curve Properties")]
        [DisplayName("Haunch Radius")]
        [DefaultValue(3d)]
        public double Haunch { get => fiveCurveHRadius; set => fiveCurveHRadius = value; }
        [Category("Five Curve Properties")]
        [DisplayName("Sidewall Axis Above Invert")]
        [DefaultValue(4.5)]
        public double SidewallAxis { get => fiveCurveAxis; set => fiveCurveAxis = value; }

    }
}

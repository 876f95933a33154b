/*
 * Holds a three-curve profile's crown radius, crown arc, haunch radius and invert radius as
 * doubles for editing, grouped and labelled through System.ComponentModel attributes. The field
 * initializers match the DefaultValue attributes. threeCurve reads all four values together with
 * the centre. The copy constructor copies them after the base copy, and Clone relies on it.
 */
using System.ComponentModel;
using devDept.Geometry;

namespace TunnelProfilerModel
{
    public class ThreeCurveProp : ProfileWithTopHeadingProperties
    {
        double threeCurveCRadius = 9;
        double threeCurveArc = 190;
        double threeCurveHRadius = 4;
        double threeCurveIRadius = 18;
        
        public ThreeCurveProp():base("Three Curve", 1, 35) { }

        public override object Clone()
        {
            return new ThreeCurveProp(this);
        }

        public ThreeCurveProp(ThreeCurveProp other) : base(other)
        {
            Radius = other.Radius;
            Arc = other.Arc;
            Haunch = other.Haunch;
            invert = other.invert;
        }

        [Category("Three Curve Properties")]
        [DisplayName("Crown Radius")]
        [DefaultValue(9d)]
        public double Radius { get => threeCurveCRadius; set => threeCurveCRadius = value; }

        /// <summary>
        /// threeCurve halves this value and passes it through Utility.DegToRad as the crown's
        /// starting angle from vertical, so 190 yields DegToRad(95).
        /// </summary>
        [Category("Three Curve Properties")]
        [DisplayName("Crown Arc")]
        [DefaultValue(190d)]
        public double Arc { get => threeCurveArc; set => threeCurveArc = value; }

        /// <summary>
        /// threeCurve rejects a profile whose invert radius is within 1e-9 of this value.
        /// </summary>
        [Category("Three Curve Properties")]
        [DisplayName("Haunch Radius")]
        [DefaultValue(4d)]
        public double Haunch { get => threeCurveHRadius; set => threeCurveHRadius = value; }

        [Category("Three Curve Properties")]
        [DisplayName("Invert Radius")]
        [DefaultValue(18d)]
        public double invert { get => threeCurveIRadius; set => threeCurveIRadius = value; }
    }
}

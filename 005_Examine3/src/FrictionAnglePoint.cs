/*
 * Holds one point of a curve that pairs a deviatoric plastic strain with a friction angle in
 * degrees, with clone, reset, XML read/write and unit conversion. fromXML and toXML use the same
 * two keys, so a point written by one reads back through the other.
 */
using LORRAVIA;
using System.ComponentModel;



namespace Examine3
{
    public class FrictionAnglePoint
    {
        [DisplayName("dev. Plastic Strain")]
        public double PlasticStrain { get; set; }

        [DisplayName("Friction Angle (deg)")]
        public double FrictionAngle { get; set; }

        public FrictionAnglePoint()
        {
            restoreDefault();
        }

        /// <summary>
        /// Builds a new point and copies both values into it, so later edits to either point stay
        /// separate.
        /// </summary>
        public FrictionAnglePoint clone()
        {
            FrictionAnglePoint result = new FrictionAnglePoint();

            result.FrictionAngle = this.FrictionAngle;
            result.PlasticStrain = this.PlasticStrain;

            return result;
        }

        public void restoreDefault()
        {
            PlasticStrain = 1.0;
            FrictionAngle = 1.0;
        }

        /// <summary>
        /// Each value is looked up by the same key that toXML writes, with the current value passed
        /// to Item together with the key.
        /// </summary>
        public void fromXML(XObjectElement xFrictionAngle, XDocumentWithMetadata xDoc)
        {
            PlasticStrain = xFrictionAngle.Item("PlasticStrain", PlasticStrain);
            FrictionAngle = xFrictionAngle.Item("FrictionAngle", FrictionAngle);
        }

        public XObjectElement toXML(XObjectElement xFrictionAngle, XDocumentWithMetadata xDoc)
        {
            xFrictionAngle.Item("PlasticStrain", PlasticStrain);
            xFrictionAngle.Item("FrictionAngle", FrictionAngle);

            return xFrictionAngle;
        }

        /// <summary>
        /// Only the strain goes through the unit conversion; the friction angle is in degrees and
        /// stays as it is when units change.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            PlasticStrain = Units.SpecialConversions(PlasticStrain, oldUnit, newUnit, Unit.UnitType.UNITLESS, 3);
        }
    }
}

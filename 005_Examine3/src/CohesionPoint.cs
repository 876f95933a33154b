/*
 * Holds one point of a curve that pairs a deviatoric plastic strain with a cohesion value, with
 * clone, reset, XML read/write and unit conversion. fromXML and toXML use the same two keys, so a
 * point written by toXML reads back into the same fields.
 */
using LORRAVIA;
using System.ComponentModel;
using devDept.Eyeshot.Translators;

namespace Examine3
{
    public class CohesionPoint
    {
        [DisplayName("dev. Plastic Strain")]
        public double PlasticStrain { get; set; }

        [DisplayName("cp : Cohesion (%u) : %pressure")]    //pressure
        public double Cohesion { get; set; }

        /// <summary>
        /// Starting through restoreDefault means a new point and a reset point hold the same
        /// values.
        /// </summary>
        public CohesionPoint()
        {
            restoreDefault();
        }

        /// <summary>
        /// Builds a fresh point and copies both values, so editing the copy leaves this point
        /// unchanged.
        /// </summary>
        public CohesionPoint clone()
        {
            CohesionPoint result = new CohesionPoint();

            result.Cohesion = this.Cohesion;
            result.PlasticStrain = this.PlasticStrain;

            return result;
        }

        public void restoreDefault()
        {
            PlasticStrain = 1.0;
            Cohesion = 1.0;
        }

        /// <summary>
        /// Reads each value by the key that toXML writes, passing the current value to Item
        /// together with the key.
        /// </summary>
        public void fromXML(XObjectElement xCohesion, XDocumentWithMetadata xDoc)
        {
            PlasticStrain = xCohesion.Item("PlasticStrain", PlasticStrain);
            Cohesion = xCohesion.Item("Cohesion", Cohesion);
        }

        /// <summary>
        /// Writes into the element it is given and returns that same element so the caller can keep
        /// using it.
        /// </summary>
        public XObjectElement toXML(XObjectElement xCohesion, XDocumentWithMetadata xDoc)
        {
            xCohesion.Item("PlasticStrain", PlasticStrain);
            xCohesion.Item("Cohesion", Cohesion);

            return xCohesion;
        }

        /// <summary>
        /// The strain is dimensionless; the cohesion is converted as a pressure.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            PlasticStrain = Units.SpecialConversions(PlasticStrain, oldUnit, newUnit, Unit.UnitType.UNITLESS, 3);
            Cohesion = Units.SpecialConversions(Cohesion, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }
    }
}

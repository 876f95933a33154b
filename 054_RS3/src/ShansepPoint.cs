/*
 * Holds one point made of depth, elevation, Pc and overconsolidation ratio values. It offers
 * cloning, a reset to zeros, reading and writing under keys that match the property names, and
 * unit conversion of the values that carry units.
 */
using LORRAVIA;
using System.ComponentModel;

namespace RS3
{
    public class ShansepPoint : PropertyChangedRaiser, IXMLConvertible
    {
        [DisplayName("sp : Depth (%u) : %length")] public double Depth { get; set; }
        [DisplayName("sp : Elevation (%u) : %length")] public double Elevation { get; set; }
        [DisplayName("sp : Pc (%u) : %pressure")] public double Pc { get; set; }
        [DisplayName("OCR")] public double OverconsolidationRatio { get; set; }

        public ShansepPoint()
        {
            restoreDefault();
        }

        /// <summary>
        /// Copies all four values into a new point.
        /// </summary>
        public ShansepPoint clone()
        {
            return new ShansepPoint
            {
                Depth = Depth,
                Elevation = Elevation,
                Pc = Pc,
                OverconsolidationRatio = OverconsolidationRatio
            };
        }

        public void restoreDefault()
        {
            Depth = 0;
            Elevation = 0;
            Pc = 0;
            OverconsolidationRatio = 0;
        }

        /// <summary>
        /// Each read passes the field's current value along with its key. The constructor zeros
        /// every field first, so a new point supplies zeros to these reads.
        /// </summary>
        public void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            Depth = xStageFactors.Item("Depth", Depth);
            Elevation = xStageFactors.Item("Elevation", Elevation);
            Pc = xStageFactors.Item("Pc", Pc);
            OverconsolidationRatio = xStageFactors.Item("OverconsolidationRatio", OverconsolidationRatio);
        }

        /// <summary>
        /// Writes the same four keys that fromXML reads, and returns the element it was given.
        /// </summary>
        public XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("Depth", Depth);
            xStageFactors.Item("Elevation", Elevation);
            xStageFactors.Item("Pc", Pc);
            xStageFactors.Item("OverconsolidationRatio", OverconsolidationRatio);
            return xStageFactors;
        }

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Depth and Elevation are converted as lengths and Pc as a pressure.
            // OverconsolidationRatio is a plain ratio, so it is not converted and stays unchanged.
            Depth = Units.SpecialConversions(Depth, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
            Elevation = Units.SpecialConversions(Elevation, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
            Pc = Units.SpecialConversions(Pc, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }
    }
}

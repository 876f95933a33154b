/*
 * Holds one row of a depth-based table: depth, elevation, preconsolidation pressure Pc and
 * overconsolidation ratio. The properties are auto-properties, so setting them raises no
 * notification. clone, restoreDefault and the XML methods each cover all four values, with the
 * property names as keys. ConvertToUnit converts Depth, Elevation and Pc.
 */
using LORRAVIA;
using System.ComponentModel;


namespace Slide3
{
    public class SHANSEPPoints : PropertyChangedRaiser, IXMLConvertible
    {
        [DisplayName("sp : Depth (%u) : %length")]
        public double Depth { get; set; }
        [DisplayName("sp : Elevation (%u) : %length")]
        public double Elevation { get; set; }
        [DisplayName("sp : Pc (%u) : %pressure")]
        public double Pc { get; set; }
        [DisplayName("OCR")]
        public double OverconsolidationRatio { get; set; }


        /// <summary>
        /// Zeroes all four values.
        /// </summary>
        public SHANSEPPoints() : base() { restoreDefault(); }

        /// <summary>
        /// Copies all four doubles, so the copy is independent of the original.
        /// </summary>
        public SHANSEPPoints clone()
        {
            SHANSEPPoints result = new SHANSEPPoints();
            result.Depth = this.Depth;
            result.Elevation = this.Elevation;
            result.Pc = this.Pc;
            result.OverconsolidationRatio = this.OverconsolidationRatio;
            return result;
        }

        public void restoreDefault()
        {
            this.Depth = 0;
            this.Elevation = 0;
            this.Pc = 0;
            this.OverconsolidationRatio = 0;
        }

        /// <summary>
        /// Each read passes the current value as its fallback.
        /// </summary>
        public void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            this.Depth = xStageFactors.Item("Depth", this.Depth);
            this.Elevation = xStageFactors.Item("Elevation", this.Elevation);
            this.Pc = xStageFactors.Item("Pc", this.Pc);
            this.OverconsolidationRatio = xStageFactors.Item("OverconsolidationRatio", this.OverconsolidationRatio);
        }

        public XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("Depth", this.Depth);
            xStageFactors.Item("Elevation", this.Elevation);
            xStageFactors.Item("Pc", this.Pc);
            xStageFactors.Item("OverconsolidationRatio", this.OverconsolidationRatio);

            return xStageFactors;
        }

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Depth and Elevation are converted as VERY_SMALL_LENGTH and Pc as PRESSURE.
            // OverconsolidationRatio is left as it is.
            Depth = Units.SpecialConversions(Depth, oldUnit, newUnit, Unit.UnitType.VERY_SMALL_LENGTH, 3);
            Elevation = Units.SpecialConversions(Elevation, oldUnit, newUnit, Unit.UnitType.VERY_SMALL_LENGTH, 3);
            Pc = Units.SpecialConversions(Pc, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }
    }
}

/*
 * Holds one stress-history point: depth, elevation, Pc and overconsolidation ratio. Each point can
 * be stored to and read from XML under matching keys, converted between unit systems, and
 * described to the export and property-tree code.
 */
using devDept.Eyeshot.Entities;
using System.ComponentModel;
using devDept.Geometry;

namespace LORRAVIA
{
    public class SHANSEPPoints : PropertyChangedRaiser, IXMLConvertible, IExportablePoint
    {
        [ImportExportProperty(null, "Depth")]
        [DisplayName("sp : Depth (%u) : %length")]
        public double Depth { get; set; }

        [ImportExportProperty(null, "Elevation")]
        [DisplayName("sp : Elevation (%u) : %length")]
        public double Elevation { get; set; }

        [ImportExportProperty(null, "Pc")]
        [DisplayName("sp : Pc (%u) : %pressure")]
        public double Pc { get; set; }

        [ImportExportProperty("Overconsolidation Ratio", "OverconsolidationRatio")]
        [DisplayName("OCR")]
        public double OverconsolidationRatio { get; set; }

        public SHANSEPPoints() {
            // A new point starts with every value at zero.
            restoreDefault();
        }

        /// <summary>
        /// Returns an independent copy of the four values.
        /// </summary>
        public SHANSEPPoints clone() {
            return new SHANSEPPoints {
                Depth = Depth,
                Elevation = Elevation,
                Pc = Pc,
                OverconsolidationRatio = OverconsolidationRatio
            };
        }

        public void restoreDefault() {
            Depth = 0;
            Elevation = 0;
            Pc = 0;
            OverconsolidationRatio = 0;
        }

        public void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            // Reads back the same keys that toXML writes, so a saved point restores field for
            // field.
            Depth = xStageFactors.Item("Depth", Depth);
            Elevation = xStageFactors.Item("Elevation", Elevation);
            Pc = xStageFactors.Item("Pc", Pc);
            OverconsolidationRatio = xStageFactors.Item("OverconsolidationRatio", OverconsolidationRatio);
        }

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
            // The ratio is left unconverted because it has no unit. Depth and elevation convert as
            // lengths and Pc as a pressure.
            Depth = Units.SpecialConversions(Depth, oldUnit, newUnit, Unit.UnitType.LENGTH);
            Elevation = Units.SpecialConversions(Elevation, oldUnit, newUnit, Unit.UnitType.LENGTH);
            Pc = Units.SpecialConversions(Pc, oldUnit, newUnit, Unit.UnitType.PRESSURE);
        }

        // returns the file name to use on csv export.
        public string GetExportFileName() {
            // Every point returns the same fixed export name.
            return "SHANSEPStressHistoryPoints";
        }

        public RFCPropertyTree buildTree() {
            // The tree lists the ratio before Pc, which differs from the order in which the
            // properties are declared.
            RFCPropertyTree ret = new RFCPropertyTree("SHANSEPPoints");
            ret.AddNodeToRoot("Depth");
            ret.AddNodeToRoot("Elevation");
            ret.AddNodeToRoot("OverconsolidationRatio");
            ret.AddNodeToRoot("Pc");

            return ret;
        }
    }
}

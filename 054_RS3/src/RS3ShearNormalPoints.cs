/*
 * Holds one point of a shear/normal strength function: an effective normal value with its peak and
 * residual shear, all treated as pressures. A new point starts zeroed by restoreDefault, and clone
 * copies the three values into a fresh instance. fromXML and toXML read and write them under the
 * keys Normal, Shear and ResidualShear. ConvertToUnit rescales all three together, and buildTree
 * lists the same three property names for display.
 */
using LORRAVIA;
using LORRAVIA.IO;
using LORRAVIA.IO.CSV;
using System.ComponentModel;

namespace RS3
{
    public class RS3ShearNormalPoints : PropertyChangedRaiser, IXMLConvertible, IExportablePoint
    {
        [ImportExportProperty("Effective Normal", "Normal")]
        [DisplayName("snp : Effective Normal (%u) : %pressure")]
        public double Normal { get; set; }

        [ImportExportProperty(null, "Shear")]
        [DisplayName("snp : Shear (%u) : %pressure")]
        public double Shear { get; set; }

        [ImportExportProperty("Residual Shear", "ResidualShear")]
        [DisplayName("snp : Residual Shear (%u) : %pressure")]
        public double ResidualShear { get; set; }

        public RS3ShearNormalPoints()
        {
            restoreDefault();
        }

        /// <summary>
        /// Copies the values into a new point rather than sharing this one, so a function's copy
        /// logic can edit its points without touching the source.
        /// </summary>
        public virtual RS3ShearNormalPoints clone()
        {
            return new RS3ShearNormalPoints()
            {
                Normal = this.Normal,
                Shear = this.Shear,
                ResidualShear = this.ResidualShear,
            };
        }

        public void restoreDefault()
        {
            Normal = 0;
            Shear = 0;
            ResidualShear = 0;
        }

        /// <summary>
        /// Keys here must match those written by toXML; the current value is passed along with each
        /// key.
        /// </summary>
        public void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            Normal = xStageFactors.Item("Normal", this.Normal);
            Shear = xStageFactors.Item("Shear", this.Shear);
            ResidualShear = xStageFactors.Item("ResidualShear", this.ResidualShear);
        }

        public XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("Normal", this.Normal);
            xStageFactors.Item("Shear", this.Shear);
            xStageFactors.Item("ResidualShear", this.ResidualShear);

            return xStageFactors;
        }

        public void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
        {

            Normal = Units.SpecialConversions(Normal, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            Shear = Units.SpecialConversions(Shear, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            ResidualShear = Units.SpecialConversions(ResidualShear, oldUnit, newUnit, Unit.UnitType.PRESSURE);

        }

        public string GetExportFileName()
        {
            // Returns the same fixed name for every point, whatever its values.
            return "shear_normal_function_file";
        }

        public RFCPropertyTree buildTree()
        {
            // creates a tree of entity properties to display in one of the entity property lists
            RFCPropertyTree tree = new RFCPropertyTree("RS3ShearNormalPoints");
            // Node names must match the property names exactly.
            tree.AddNodeToRoot("Normal");
            tree.AddNodeToRoot("Shear");
            tree.AddNodeToRoot("ResidualShear");
            return tree;

        }
    }
}

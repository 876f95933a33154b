/*
 * Holds one row of a table of undrained strength against effective vertical stress, with both
 * values starting at zero. clone copies both values into a new object, and unit conversion
 * rescales both as pressures. In XML the vertical stress is kept under VerticalStress and the
 * undrained strength under Shear; a key missing on read leaves the current value in place. The
 * export methods give a fixed file name and a tree with the two properties as root nodes.
 */
#region

using System.ComponentModel;
using LORRAVIA;
using LORRAVIA.IO.CSV;

#endregion

namespace Slide3
{
    public class UndrainedVerticalStressPoints : PropertyChangedRaiser,
                                                 IXMLConvertible,
                                                 IExportablePoint
    {
        [ImportExportProperty("Effective Vertical Stress", "VerticalStress")]
        [DisplayName("snp : Effective Vertical Stress (%u) : %pressure")]
        public double VerticalStress { get; set; }

        [ImportExportProperty("Undrained Strength", "UndrainedStrength")]
        [DisplayName("snp : Undrained Strength (%u) : %pressure")]
        public double UndrainedStrength { get; set; }

        public UndrainedVerticalStressPoints()
        {
            restoreDefault();
        }

        public UndrainedVerticalStressPoints clone()
        {
            UndrainedVerticalStressPoints point = new UndrainedVerticalStressPoints
                                                  {
                                                      VerticalStress   = VerticalStress,
                                                      UndrainedStrength = UndrainedStrength,
                                                  };

            return point;
        }

        /// <summary>
        /// The constructor calls this, so zero is also the fallback for keys missing on XML read.
        /// </summary>
        public void restoreDefault()
        {
            VerticalStress  = 0.0;
            UndrainedStrength = 0.0;
        }

        #region IXMLConvertible Interface

        public void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            VerticalStress  = xStageFactors.Item("VerticalStress", VerticalStress);
            // The undrained strength is read from the Shear key, the same key toXML writes it to,
            // so saved files round-trip. Renaming the key on only one side would lose the value on
            // reload.
            UndrainedStrength = xStageFactors.Item("Shear", UndrainedStrength);
        }

        public XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("VerticalStress", VerticalStress);
            xStageFactors.Item("Shear", UndrainedStrength);

            return xStageFactors;
        }

        #endregion

        #region IUnitConvertable Interface

        /// <summary>
        /// Both values are stresses, so both use the pressure unit type.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            VerticalStress  = Units.SpecialConversions(VerticalStress, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            UndrainedStrength = Units.SpecialConversions(UndrainedStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE);
        }

        #endregion

        #region IExportablePoint Interface

        public string GetExportFileName()
        {
            return "undrained_vertical_stress_function_file";
        }

        public RFCPropertyTree buildTree()
        {
            RFCPropertyTree tree = new RFCPropertyTree(nameof(ShearNormalPoints));

            tree.AddNodeToRoot(nameof(VerticalStress));
            tree.AddNodeToRoot(nameof(UndrainedStrength));

            return tree;
        }

        #endregion
    }
}

/*
 * Holds one pair of normal and shear stress for a shear/normal function table, with both values
 * starting at zero. clone copies both values into a new object. XML uses the keys Normal and Shear
 * and keeps the current value when a key is missing on read. Unit conversion rescales both values
 * as pressures, and the export methods give a fixed file name and a two-node tree.
 */
#region

using System.ComponentModel;
using LORRAVIA;
using LORRAVIA.IO.CSV;

#endregion

namespace Slide3
{
    public class ShearNormalPoints : PropertyChangedRaiser,
                                     IXMLConvertible,
                                     IExportablePoint
    {
        [ImportExportProperty("Effective Normal", "Normal")]
        [DisplayName("snp : Effective Normal (%u) : %pressure")]
        public double Normal { get; set; }

        [ImportExportProperty(null, "Shear")]
        [DisplayName("snp : Shear (%u) : %pressure")]
        public double Shear { get; set; }

        public ShearNormalPoints()
        {
            restoreDefault();
        }

        public ShearNormalPoints clone()
        {
            ShearNormalPoints point = new ShearNormalPoints
                                      {
                                          Normal = Normal,
                                          Shear  = Shear,
                                      };

            return point;
        }

        /// <summary>
        /// The constructor calls this, so zero is also the fallback for any key missing on XML
        /// read.
        /// </summary>
        public void restoreDefault()
        {
            Normal = 0.0;
            Shear  = 0.0;
        }

        #region IXMLConvertible Interface

        public void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            Normal = xStageFactors.Item("Normal", Normal);
            Shear  = xStageFactors.Item("Shear", Shear);
        }

        public XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("Normal", Normal);
            xStageFactors.Item("Shear", Shear);

            return xStageFactors;
        }

        #endregion

        #region IUnitConvertable Interface

        /// <summary>
        /// Both values are stresses, so both are converted with the pressure unit type.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            Normal = Units.SpecialConversions(Normal, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            Shear  = Units.SpecialConversions(Shear, oldUnit, newUnit, Unit.UnitType.PRESSURE);
        }

        #endregion

        #region IExportablePoint Interface

        public string GetExportFileName()
        {
            return "shear_normal_function_file";
        }

        public RFCPropertyTree buildTree()
        {
            // Root nodes follow declaration order: Normal, then Shear.
            RFCPropertyTree tree = new RFCPropertyTree(nameof(ShearNormalPoints));

            tree.AddNodeToRoot(nameof(Normal));
            tree.AddNodeToRoot(nameof(Shear));

            return tree;
        }

        #endregion
    }
}

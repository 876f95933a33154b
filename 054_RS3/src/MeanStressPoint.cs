/*
 * Holds one point pairing a mean stress with a plastic strain, supporting CSV export and import,
 * XML save and load, unit conversion and a property-tree description. The constructor applies the
 * defaults, and clone copies both values into a new instance. The XML reader and writer use the
 * same two keys, so a save and reload keeps both values.
 */
using LORRAVIA;
using LORRAVIA.IO.CSV;

using System;
using System.ComponentModel;

namespace RS3
{
    public class MeanStressPoint : IExportablePoint
    {
        #region CSV EXPORT/IMPORT
        [ImportExportProperty("Plastic Strain", "PlasticStrain")]
        [DisplayName("Vol. Plastic Strain")]
        public Double PlasticStrain { get; set; }
        [ImportExportProperty("Mean Stress", "MeanStress")]
        [DisplayName("msp : Mean Stress (%u) : %pressure")]
        public Double MeanStress { get; set; }
        #endregion

        #region CONSTRUCTOR

        public MeanStressPoint()
        {
            restoreDefault();
        }

        public MeanStressPoint clone()
        {
            return new MeanStressPoint()
            {
                MeanStress = MeanStress,
                PlasticStrain = PlasticStrain
            };
        }

        public void restoreDefault()
        {
            PlasticStrain = 1.0;
            // Both values default to 1.0.
            MeanStress = 1.0;
        }

        public void fromXML(XObjectElement xMeanStress, XDocumentWithMetadata xDoc)
        {
            PlasticStrain = xMeanStress.Item("PlasticStrain",PlasticStrain);
            MeanStress = xMeanStress.Item("MeanStress",MeanStress);
        }

        public XObjectElement toXML(XObjectElement xMeanStress, XDocumentWithMetadata xDoc)
        {
            // These keys must match those read in fromXML.
            xMeanStress.Item("PlasticStrain",PlasticStrain);
            xMeanStress.Item("MeanStress",MeanStress);

            return xMeanStress;
        }

        #endregion

        #region UNIT SYSTEM CHANGE CONVERSION
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {

            PlasticStrain = Units.SpecialConversions(PlasticStrain, oldUnit, newUnit, Unit.UnitType.UNITLESS, 3);
            // Mean stress is a pressure, unlike the dimensionless plastic strain.
            MeanStress = Units.SpecialConversions(MeanStress, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }
        #endregion

        #region METHODS

        public String GetExportFileName()
        {
            // Fixed name returned for this point type's export file.
            return "MeanStressPoints";
        }

        public RFCPropertyTree buildTree()
        {
            var tree = new RFCPropertyTree("MeanStressPoint");
            // Unlike the XML order, the tree lists mean stress before plastic strain; node names
            // match the XML keys.
            tree.AddNodeToRoot("MeanStress");
            tree.AddNodeToRoot("PlasticStrain");

            return tree;
        }
        #endregion
    }
}

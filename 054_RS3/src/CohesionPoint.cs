/*
 * Holds one point pairing a cohesion value with a plastic strain, supporting CSV export and
 * import, XML save and load, unit conversion and a property-tree description. A new point starts
 * at the default values, and clone copies both values into a fresh instance. The XML reader and
 * writer use the same two keys, so a save followed by a load restores both values.
 */
using LORRAVIA;
using LORRAVIA.IO.CSV;

using System;
using System.ComponentModel;

namespace RS3
{
    public class CohesionPoint : IExportablePoint
    {
        #region CSV EXPORT/IMPORT
        [ImportExportProperty("Plastic Strain", "PlasticStrain")]
        [DisplayName("dev. Plastic Strain")]
        public Double PlasticStrain { get; set; }
        [ImportExportProperty(null, "Cohesion")]
        [DisplayName("cp : Cohesion (%u) : %pressure")]
        public Double Cohesion { get; set; }
        #endregion

        #region CONSTRUCTOR

        public CohesionPoint()
        {
            restoreDefault();
        }

        public CohesionPoint clone()
        {
            return new CohesionPoint()
            {
                Cohesion = Cohesion,
                PlasticStrain = PlasticStrain
            };
        }

        public void restoreDefault()
        {
            // Both defaults are 1.0; the constructor uses them, and so does any caller resetting
            // the point.
            PlasticStrain = 1.0;
            Cohesion = 1.0;
        }

        public void fromXML(XObjectElement xCohesion, XDocumentWithMetadata xDoc)
        {
            PlasticStrain = xCohesion.Item("PlasticStrain", PlasticStrain);
            Cohesion = xCohesion.Item("Cohesion", Cohesion);
        }

        public XObjectElement toXML(XObjectElement xCohesion, XDocumentWithMetadata xDoc)
        {
            xCohesion.Item("PlasticStrain", PlasticStrain);
            xCohesion.Item("Cohesion", Cohesion);

            return xCohesion;
        }

        #endregion

        #region UNIT SYSTEM CHANGE CONVERSION
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {

            PlasticStrain = Units.SpecialConversions(PlasticStrain, oldUnit, newUnit, Unit.UnitType.UNITLESS, 3);
            // Cohesion is a pressure, unlike the dimensionless plastic strain.
            Cohesion = Units.SpecialConversions(Cohesion, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }
        #endregion

        #region METHODS

        public String GetExportFileName()
        {
            // Fixed name returned for this point type's export file.
            return "CohesionPoints";
        }

        public RFCPropertyTree buildTree()
        {
            var tree = new RFCPropertyTree("CohesionPoint");
            // The tree lists plastic strain before cohesion, and its node names match the XML
            // keys.
            tree.AddNodeToRoot("PlasticStrain");
            tree.AddNodeToRoot("Cohesion");

            return tree;
        }
        #endregion
    }
}

/*
 * Holds one point pairing a friction angle in degrees with a plastic strain, supporting CSV export
 * and import, XML save and load, unit conversion and a property-tree description. The constructor
 * applies the defaults, and clone copies both values into a new instance. The XML reader and
 * writer share the same two keys, so a save and reload keeps both values.
 */
using LORRAVIA;
using LORRAVIA.IO.CSV;

using System;
using System.ComponentModel;

namespace RS3
{
    public class FrictionAnglePoint : IExportablePoint
    {
        #region CSV EXPORT/IMPORT
        [ImportExportProperty("Plastic Strain", "PlasticStrain")]
        [DisplayName("dev. Plastic Strain")]
        public Double PlasticStrain { get; set; }
        [ImportExportProperty("Friction Angle", "FrictionAngle")]
        [DisplayName("Friction Angle (deg)")]
        public Double FrictionAngle { get; set; }
        #endregion

        #region CONSTRUCTOR

        public FrictionAnglePoint()
        {
            restoreDefault();
        }

        public FrictionAnglePoint clone()
        {
            return new FrictionAnglePoint()
            {
                FrictionAngle = FrictionAngle,
                PlasticStrain = PlasticStrain
            };
        }

        public void restoreDefault()
        {
            PlasticStrain = 1.0;
            // Both values default to 1.0.
            FrictionAngle = 1.0;
        }

        public void fromXML(XObjectElement xFrictionAngle, XDocumentWithMetadata xDoc)
        {
            PlasticStrain = xFrictionAngle.Item("PlasticStrain", PlasticStrain);
            FrictionAngle = xFrictionAngle.Item("FrictionAngle",FrictionAngle);
        }

        public XObjectElement toXML(XObjectElement xFrictionAngle, XDocumentWithMetadata xDoc)
        {
            xFrictionAngle.Item("PlasticStrain",PlasticStrain);
            xFrictionAngle.Item("FrictionAngle",FrictionAngle);

            return xFrictionAngle;
        }

        #endregion

        #region UNIT SYSTEM CHANGE CONVERSION
        /// <summary>
        /// Only plastic strain passes through the unit conversion; the friction angle keeps its
        /// stored value in every unit system.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {

            // friction angle is measured in degrees not a unit type
            PlasticStrain = Units.SpecialConversions(PlasticStrain, oldUnit, newUnit, Unit.UnitType.UNITLESS, 3);
        }
        #endregion

        #region METHODS

        public String GetExportFileName()
        {
            // Fixed name returned for this point type's export file.
            return "FrictionAnglePoints";
        }

        public RFCPropertyTree buildTree()
        {
            var tree = new RFCPropertyTree("FrictionAnglePoint");
            // Node names match the XML keys, with plastic strain first.
            tree.AddNodeToRoot("PlasticStrain");
            tree.AddNodeToRoot("FrictionAngle");

            return tree;
        }
        #endregion
    }
}

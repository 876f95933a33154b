/*
 * Holds one point of a user-defined support function, a distance paired with a capacity, and
 * carries it through defaults, cloning, XML, unit conversion and a property tree. Its DisplayName
 * strings are the same strings UserDefinedSupport returns as allowed entries.
 */
using System.ComponentModel;

namespace LORRAVIA
{
    public class UserDefSupportPoints : PropertyChangedRaiser, IXMLConvertible, IExportablePoint
    {
        public UserDefSupportPoints()
        {
            restoreDefault();
        }

        [ImportExportProperty(propertyName: "Distance")]
        [DisplayName("udsp : Distance (%u) : %length")]
        public double Distance { get; set; }

        [ImportExportProperty(propertyName: "Capacity")]
        [DisplayName("udsp : Capacity (%u) : %force")]
        public double Capacity { get; set; }

        /// <summary>
        /// Produces a separate point with the same two values, which UserDefinedSupport uses to
        /// copy its point lists.
        /// </summary>
        public UserDefSupportPoints clone()
        {
            return new UserDefSupportPoints()
            {
                Distance = this.Distance,
                Capacity = this.Capacity
            };
        }

        public void restoreDefault()
        {
            Distance = 0.0;
            Capacity = 0.0;
        }

        /// <summary>
        /// Reads the same two keys that toXML writes, Distance and Capacity.
        /// </summary>
        public void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            Distance = xStageFactors.Item("Distance", Distance);
            Capacity = xStageFactors.Item("Capacity", Capacity);
        }

        public XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("Distance", Distance);
            xStageFactors.Item("Capacity", Capacity);
            return xStageFactors;
        }

        /// <summary>
        /// Distance is converted as a length and Capacity as a force, matching the unit tags in
        /// their display names.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            Distance = Units.SpecialConversions(Distance, oldUnit, newUnit, Unit.UnitType.LENGTH);
            Capacity = Units.SpecialConversions(Capacity, oldUnit, newUnit, Unit.UnitType.FORCE);
        }

        public string GetExportFileName()
        {
            return "user_defined_support_function_file";
        }

        public RFCPropertyTree buildTree()
        {
            RFCPropertyTree tree = new RFCPropertyTree("UserDefSupportPoints");
            tree.AddNodeToRoot("Distance");
            tree.AddNodeToRoot("Capacity");
            return tree;
        }
    }
}

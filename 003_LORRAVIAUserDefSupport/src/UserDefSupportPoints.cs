/*
 * Holds one support point as a Distance and Capacity pair of doubles. It can copy itself, reset
 * both values to zero, read and write them as XML items, convert them between unit systems and
 * list both as nodes of a property tree. The Distance and Capacity names are repeated as XML keys,
 * as import/export keys, in the display names and as tree node names.
 */
using System;
using LORRAVIA.IO.CSV;
using LORRAVIA.Unit;

namespace LORRAVIA.UserDefSupport
{
    [Serializable]
    public class UserDefSupportPoints : PropertyChangedRaiser, IXMLConvertible, IExportablePoint
    {
        //Constructor
        public UserDefSupportPoints()
        {
            // Sets both values to zero, so a new point starts at Distance 0 and Capacity 0.
            this.restoreDefault();
        }
        /// <summary>
        /// Copies only the two values. The copy gets no links to property-change listeners of this
        /// point.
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
            this.Distance = 0;
            this.Capacity = 0;
        }

        public void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            // The current value is passed as the fallback argument to each lookup, so calling
            // restoreDefault first gives a fallback of zero.
            this.Distance = xStageFactors.Item("Distance", Distance);
            this.Capacity = xStageFactors.Item("Capacity", Capacity);
        }

        /// <summary>
        /// Writes both values into the element it is given and returns that same element, so
        /// callers can chain the result.
        /// </summary>
        public XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("Distance", this.Distance);
            xStageFactors.Item("Capacity", this.Capacity);
            return xStageFactors;
        }

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Each value is converted on its own with its own unit type through
            // Units.SpecialConversions. A second call with the same units converts again.
            this.Distance = Units.SpecialConversions(this.Distance, oldUnit, newUnit, LORRAVIA.Unit.UnitType.ANGLE, 3);
            this.Capacity = Units.SpecialConversions(this.Capacity, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
        }

        public string GetExportFileName()
        {
            return "user_defined_support_function_file";
        }

        public RFCPropertyTree buildTree()
        {
            RFCPropertyTree root = new RFCPropertyTree("UserDefSupportPoints");
            root.AddNodeToRoot("Distance", eRFCPropertyTreeFilters.NONE);
            root.AddNodeToRoot("Capacity", eRFCPropertyTreeFilters.NONE);

            return root;
        }

        /// <summary>
        /// The display-name text must match the strings that UserDefinedSupport.AllowedEntries
        /// returns.
        /// </summary>
        [ImportExportProperty(null, "Distance")]
        [System.ComponentModel.DisplayName("udsp : Distance (%u) : %length")]
        public double Distance { get; set; }

        [ImportExportProperty(null, "Capacity")]
        [System.ComponentModel.DisplayName("udsp : Capacity (%u) : %force")]
        public double Capacity { get; set; }

    }
}

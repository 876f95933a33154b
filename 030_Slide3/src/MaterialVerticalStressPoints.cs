/*
 * Stores one material's ID and vertical stress factor, and can copy, reset, and read or write them
 * as XML. SHANSEPStrength keeps a list of these, cloning each one when it is copied and passing
 * unit changes on to each.
 */
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Holds the status of SHANSEP's dependent stress type values needed to create the strength lookup table
    /// </summary>
    public class MaterialVerticalStressPoints : PropertyChangedRaiser, IXMLConvertible
    {
        public string MaterialID { get; set; }
        public double VerticalStressFactor { get; set; }

        public MaterialVerticalStressPoints()
        {
            // A new item starts with an empty ID and a factor of 1; SHANSEPStrength.fromXML
            // creates items this way and then reads their values.
            restoreDefault();
        }
        public MaterialVerticalStressPoints(string id, double factor)
        {
            MaterialID = id;
            VerticalStressFactor = factor;
        }
        /// <summary>
        /// The copy is a separate object, so editing it leaves this item unchanged.
        /// </summary>
        public MaterialVerticalStressPoints clone()
        {
            return new MaterialVerticalStressPoints()
            {
                MaterialID = MaterialID,
                VerticalStressFactor = VerticalStressFactor
            };
        }

        public void restoreDefault()
        {
            MaterialID = "";
            VerticalStressFactor = 1;
        }

        public void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
                MaterialID = xStageFactors.Item("MaterialID", MaterialID);
                VerticalStressFactor = xStageFactors.Item("VerticalStressFactor", VerticalStressFactor);
        }

        /// <summary>
        /// Writes under the same two keys that fromXML reads, then returns the element it was
        /// given.
        /// </summary>
        public XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("MaterialID", MaterialID);
            xStageFactors.Item("VerticalStressFactor", VerticalStressFactor);
            return xStageFactors;
        }

        /// <summary>
        /// Leaves both values unchanged when the units change.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {}
    }
}

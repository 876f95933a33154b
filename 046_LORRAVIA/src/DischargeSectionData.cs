/*
 * Holds a named, coloured discharge-section property. Every constructor passes the same property
 * type and file label to the base, XML reading and writing defer entirely to the base, and Clone
 * goes through the copy constructor.
 */
using System.Windows.Media;

namespace LORRAVIA
{
    public class DischargeSectionData : PropertyData
    {
        #region constructors

        public DischargeSectionData(string name, Color colour)
            : base(name, colour, "Discharge Section", null)
        {
            FileLabel = "Discharge Section";
        }

        public DischargeSectionData(string name, Color colour, bool isPonded, bool isRu)
            : base(name, colour, "Discharge Section", null)
        {

            FileLabel = "Discharge Section";
        }

        /// <summary>
        /// Copies the name, colour and property type from w.
        /// </summary>
        public DischargeSectionData(DischargeSectionData w)
            : base(w.Name, w.Colour, w.PropertyType, null)
        {
            FileLabel = "Discharge Section";
        }

        /// <summary>
        /// The default instance has an empty name and opaque black.
        /// </summary>
        public DischargeSectionData()
            : base("", Color.FromArgb(255, 0, 0, 0), "Discharge Section", null)
        {
            FileLabel = "Discharge Section";
        }

        public override string GetContextIndependentIconPath()
        {
            return "/ScientificComputing;component/Icons/Entities/discharge_section.ico";
        }

        #endregion

        private static Color[] _DEFAULT_COLOURS = new Color[]
            {
                Color.FromArgb(255, 0, 145, 80)
            };

        public override void copyProperties(PropertyData other)
        {
        }

        public override void fromXML(XObjectElement xWaterData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xWaterData, xDoc);
        }

        public override XObjectElement toXML(XObjectElement xWaterData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xWaterData, xDoc);

            return xWaterData;
        }

        public static Color getDefaultColor() { return _DEFAULT_COLOURS[0]; }
        /// <summary>
        /// The index wraps by the array length, so with the single entry every non-negative index
        /// returns that colour.
        /// </summary>
        public static Color getDefaultColor(int indx)
        { return _DEFAULT_COLOURS[indx % _DEFAULT_COLOURS.Length]; }

        public override object Clone()
        {
            return new DischargeSectionData(this);
        }
    }
}

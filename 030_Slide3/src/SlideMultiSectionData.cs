
/*
 * Slide's multi-section property container stamps a fixed file label at construction and supplies
 * the factory for Slide single sections, leaving XML reading and writing to the base class.
 */
namespace Slide3
{
    /// <summary>
    /// A subclass of <see cref="RFC.MultiSectionData"/>. Wraps individual Slide sections.
    /// Handles instantiating <see cref="SlideSingleSectionData"/>.
    /// </summary>
    public class SlideMultiSectionData : LORRAVIA.MultiSectionData
    {
        public const string SLIDE_MULTI_SECTION_DATA_STRING = "Slide Multi-Section Data";

        public SlideMultiSectionData() : base()
        {
            FileLabel = SLIDE_MULTI_SECTION_DATA_STRING;
        }

        /// <summary>
        /// Creates each child section with this container's ID and starts its slope failure
        /// direction at Auto.
        /// </summary>
        protected override LORRAVIA.SingleSectionData InstantiateSectionChild()
        {
            SlideSingleSectionData section = new SlideSingleSectionData(ID);
            section.SlopeFailureDirection = SlideSingleSectionData.SlopeDirection.Auto; // Autofill value for new props
            return section;
        }

        public override void fromXML(LORRAVIA.XObjectElement xPropertyData, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            base.fromXML(xPropertyData, xDoc);
        }

        /// <summary>
        /// Adds nothing to the base output and returns the base result as is.
        /// </summary>
        public override LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xPropertyData, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            xPropertyData = base.toXML(xPropertyData, xDoc);
            return xPropertyData;
        }
    }
}

namespace LORRAVIA
{
    /// <summary>
    /// The title block printed as the header or the footer of each page of a printed document:
    /// its design, an optional custom text (which may hold auto text, see PrintAutoText) and the
    /// title block image (logo) it shows.
    /// </summary>
    public class TitleBlock
    {
        public enum titleBlockDesign
        {
            /// <summary>
            /// No title block.
            /// </summary>
            [DescriptionWithFileLabel("None", "None")]
            kNone,
            /// <summary>
            /// One row: the project title and the custom text.
            /// </summary>
            [DescriptionWithFileLabel("Simple", "Simple")]
            kSimple,
            /// <summary>
            /// The detailed block: project details, revision table, custom text and image.
            /// </summary>
            [DescriptionWithFileLabel("Detailed", "Detailed")]
            kLORRAVIA,
        }

        public titleBlockDesign design_type { get; set; }

        /// <summary>
        /// Whether the custom text is printed; null counts as not.
        /// </summary>
        public bool? use_custom_text { get; set; }

        public string custom_text_string { get; set; } = "";

        /// <summary>
        /// Index of the image in the workspace's title block images; -1 for none.
        /// </summary>
        public int selected_image_index { get; set; } = -1;

        public TitleBlock(titleBlockDesign design)
        {
            design_type = design;
        }
    }
}

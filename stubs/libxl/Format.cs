// Stand-in for Format (outside library not served by any registry): a cell format of an XmlBook,
// applied to each cell written with it.
using ClosedXML.Excel;

namespace libxl
{
    public class Format
    {
        internal Format()
        {
        }

        public Font font { get; set; }

        public AlignH alignH { get; set; } = AlignH.ALIGNH_GENERAL;

        public FillPattern fillPattern { get; set; } = FillPattern.FILLPATTERN_NONE;

        internal void ApplyTo(IXLStyle style)
        {
            if (font != null)
            {
                style.Font.Bold = font.bold;
            }
            if (alignH == AlignH.ALIGNH_LEFT)
            {
                style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
            }
            if (fillPattern == FillPattern.FILLPATTERN_SOLID)
            {
                style.Fill.PatternType = XLFillPatternValues.Solid;
            }
        }
    }
}

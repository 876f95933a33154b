// Stand-in for AlignH (outside library not served by any registry): the horizontal alignments of
// a Format that the suite uses, and the default.
namespace libxl
{
    public enum AlignH
    {
        ALIGNH_GENERAL,
        ALIGNH_LEFT
    }
}

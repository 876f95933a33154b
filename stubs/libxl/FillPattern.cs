// Stand-in for FillPattern (outside library not served by any registry): the cell fill patterns
// of a Format that the suite uses, and the default.
namespace libxl
{
    public enum FillPattern
    {
        FILLPATTERN_NONE,
        FILLPATTERN_SOLID
    }
}

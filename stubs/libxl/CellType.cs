// Stand-in for CellType (outside library not served by any registry): the kinds of cell content
// that Sheet.cellType reports.
namespace libxl
{
    public enum CellType
    {
        CELLTYPE_EMPTY,
        CELLTYPE_NUMBER,
        CELLTYPE_STRING,
        CELLTYPE_BOOLEAN,
        CELLTYPE_BLANK,
        CELLTYPE_ERROR
    }
}

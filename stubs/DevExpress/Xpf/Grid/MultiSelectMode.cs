// Stand-in for DevExpress.Xpf.Grid.MultiSelectMode (outside library not served by any registry):
// how many rows or cells may be selected together.
namespace DevExpress.Xpf.Grid
{
    public enum MultiSelectMode
    {
        None,
        Row,
        Cell,
        MultipleRow,
        MultipleColumn
    }
}

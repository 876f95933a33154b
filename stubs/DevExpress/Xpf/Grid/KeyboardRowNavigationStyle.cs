// Stand-in for the type of DevExpress.Xpf.Grid.TreeListView.KeyboardRowNavigationStyle (outside
// library not served by any registry): whether the keyboard moves between rows or cells.
namespace DevExpress.Xpf.Grid
{
    public enum KeyboardRowNavigationStyle
    {
        Cell,
        Row,
        RowFocus
    }
}

// Stand-in for DevExpress.Xpf.Grid.GridMenuType (outside library not served by any registry):
// the menus of a grid view.
namespace DevExpress.Xpf.Grid
{
    public enum GridMenuType
    {
        Column,
        RowCell
    }
}

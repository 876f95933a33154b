// Stand-in for DevExpress.Xpf.Grid.GridSelectionChangedEventHandler (outside library not served by
// any registry).
namespace DevExpress.Xpf.Grid
{
    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);
}

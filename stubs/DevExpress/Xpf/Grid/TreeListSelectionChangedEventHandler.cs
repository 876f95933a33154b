// Stand-in for DevExpress.Xpf.Grid.TreeListSelectionChangedEventHandler (outside library not served
// by any registry).
namespace DevExpress.Xpf.Grid
{
    public delegate void TreeListSelectionChangedEventHandler(object sender, TreeListSelectionChangedEventArgs e);
}

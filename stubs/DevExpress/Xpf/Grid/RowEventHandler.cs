// Stand-in for DevExpress.Xpf.Grid.RowEventHandler (outside library not served by any registry).
namespace DevExpress.Xpf.Grid
{
    public delegate void RowEventHandler(object sender, RowEventArgs e);
}

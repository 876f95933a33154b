// Stand-in for DevExpress.Xpf.Grid.RowAllowEventHandler (outside library not served by any registry).
namespace DevExpress.Xpf.Grid
{
    public delegate void RowAllowEventHandler(object sender, RowAllowEventArgs e);
}

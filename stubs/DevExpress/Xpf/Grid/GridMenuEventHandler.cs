// Stand-in for DevExpress.Xpf.Grid.GridMenuEventHandler (outside library not served by any
// registry).
namespace DevExpress.Xpf.Grid
{
    public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);
}

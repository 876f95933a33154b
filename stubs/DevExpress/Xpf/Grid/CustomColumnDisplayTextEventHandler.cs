// Stand-in for DevExpress.Xpf.Grid.CustomColumnDisplayTextEventHandler (outside library not served by any registry).
namespace DevExpress.Xpf.Grid
{
    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);
}

// Stand-in for DevExpress.Xpf.Bars.ItemClickEventHandler (outside library not served by any
// registry).
namespace DevExpress.Xpf.Bars
{
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);
}

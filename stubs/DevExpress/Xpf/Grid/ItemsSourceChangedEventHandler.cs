// Stand-in for DevExpress.Xpf.Grid.ItemsSourceChangedEventHandler (outside library not served by any registry).
namespace DevExpress.Xpf.Grid
{
    public delegate void ItemsSourceChangedEventHandler(object sender, ItemsSourceChangedEventArgs e);
}

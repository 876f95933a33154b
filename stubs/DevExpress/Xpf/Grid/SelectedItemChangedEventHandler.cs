// Stand-in for DevExpress.Xpf.Grid.SelectedItemChangedEventHandler (outside library not served by
// any registry).
namespace DevExpress.Xpf.Grid
{
    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);
}

// Stand-in for DevExpress.Xpf.Core.TabControlSelectionChangingEventHandler (outside library not
// served by any registry).
namespace DevExpress.Xpf.Core
{
    public delegate void TabControlSelectionChangingEventHandler(object sender, TabControlSelectionChangingEventArgs e);
}

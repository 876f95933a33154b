// Stand-in for DevExpress.Xpf.LayoutControl.LayoutGroupView (outside library not served by any
// registry): how a layout group shows itself.
namespace DevExpress.Xpf.LayoutControl
{
    public enum LayoutGroupView
    {
        Group,
        GroupBox,
        Tabs
    }
}

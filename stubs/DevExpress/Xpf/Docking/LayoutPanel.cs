// Stand-in for DevExpress.Xpf.Docking.LayoutPanel (outside library not served by any registry):
// a docked panel showing its content.
namespace DevExpress.Xpf.Docking
{
    public class LayoutPanel : BaseLayoutItem
    {
    }
}

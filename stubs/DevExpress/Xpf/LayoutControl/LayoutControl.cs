// Stand-in for DevExpress.Xpf.LayoutControl.LayoutControl (outside library not served by any
// registry): the root group of a layout.
namespace DevExpress.Xpf.LayoutControl
{
    public class LayoutControl : LayoutGroup
    {
    }
}

// Stand-in for DevExpress.Xpf.Bars.BarButtonItem (outside library not served by any registry):
// a plain command item.
namespace DevExpress.Xpf.Bars
{
    public class BarButtonItem : BarItem
    {
    }
}

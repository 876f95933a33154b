// Stand-in for DevExpress.Xpf.Bars.BarEditItem (outside library not served by any registry):
// a bar item that holds an editor.
namespace DevExpress.Xpf.Bars
{
    public class BarEditItem : BarItem
    {
    }
}

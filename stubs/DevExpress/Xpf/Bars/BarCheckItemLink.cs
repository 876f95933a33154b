// Stand-in for DevExpress.Xpf.Bars.BarCheckItemLink (outside library not served by any registry):
// a link to a BarCheckItem.
namespace DevExpress.Xpf.Bars
{
    public class BarCheckItemLink : BarItemLink
    {
    }
}

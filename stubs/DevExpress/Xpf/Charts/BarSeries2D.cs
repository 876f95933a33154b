// Stand-in for DevExpress.Xpf.Charts.BarSeries2D (outside library not served by any registry):
// a series whose points are drawn as bars.
namespace DevExpress.Xpf.Charts
{
    public abstract class BarSeries2D : XYSeries2D
    {
    }
}

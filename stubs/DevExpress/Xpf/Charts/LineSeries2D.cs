// Stand-in for DevExpress.Xpf.Charts.LineSeries2D (outside library not served by any registry):
// points joined by a line.
namespace DevExpress.Xpf.Charts
{
    public class LineSeries2D : XYSeries2D
    {
    }
}

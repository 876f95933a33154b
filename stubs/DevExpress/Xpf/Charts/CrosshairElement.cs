// Stand-in for DevExpress.Xpf.Charts.CrosshairElement (outside library not served by any
// registry): a series point the chart's crosshair is on.
namespace DevExpress.Xpf.Charts
{
    public class CrosshairElement
    {
        public CrosshairElement(SeriesPoint seriesPoint)
        {
            SeriesPoint = seriesPoint;
        }

        public SeriesPoint SeriesPoint { get; }
    }
}

// Stand-in for DevExpress.Xpf.Charts.BarStackedSeries2D (outside library not served by any
// registry): points drawn as bars stacked on those of the other stacked series.
namespace DevExpress.Xpf.Charts
{
    public class BarStackedSeries2D : BarSeries2D
    {
        /// <summary>The width of a bar in units of the x axis.</summary>
        public double BarWidth { get; set; } = 0.6;
    }
}

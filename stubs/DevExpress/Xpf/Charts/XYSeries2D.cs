// Stand-in for DevExpress.Xpf.Charts.XYSeries2D (outside library not served by any registry):
// a series plotted against the x and y axes.
namespace DevExpress.Xpf.Charts
{
    public abstract class XYSeries2D : Series
    {
        /// <summary>The text of the crosshair label of a point; "{HINT}" stands for its ToolTipHint.</summary>
        public string CrosshairLabelPattern { get; set; }
    }
}

// Stand-in for DevExpress.Xpf.Charts.SeriesPoint (outside library not served by any registry):
// one point of a series: its argument (x) and value (y).
namespace DevExpress.Xpf.Charts
{
    public class SeriesPoint
    {
        public SeriesPoint(double argument, double value)
        {
            NumericalArgument = argument;
            Argument = argument.ToString(System.Globalization.CultureInfo.CurrentCulture);
            Value = value;
        }

        public string Argument { get; }

        public double NumericalArgument { get; }

        public double Value { get; }

        /// <summary>The text shown when the pointer rests on the point.</summary>
        public object ToolTipHint { get; set; }
    }
}

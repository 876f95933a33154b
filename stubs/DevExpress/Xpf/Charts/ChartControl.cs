// Stand-in for DevExpress.Xpf.Charts.ChartControl (outside library not served by any registry):
// draws its XY diagram: a frame scaled to the points of all series, each line series as a line
// and each bar series as bars of BarWidth (stacked bars on one another), with value labels where
// a series asks for them and the series names in a legend.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace DevExpress.Xpf.Charts
{
    [ContentProperty(nameof(Diagram))]
    public class ChartControl : Control
    {
        private static readonly Brush[] Palette = { Brushes.SteelBlue, Brushes.IndianRed, Brushes.SeaGreen, Brushes.DarkOrange, Brushes.MediumPurple, Brushes.Goldenrod };

        /// <summary>
        /// This is a plain property here, unlike the DevExpress dependency property, so it cannot
        /// be bound, and setting it does not redraw the chart.
        /// </summary>
        public Diagram Diagram { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            var area = new Rect(40, 10, Math.Max(0, ActualWidth - 50), Math.Max(0, ActualHeight - 30));
            dc.DrawRectangle(Brushes.White, new Pen(Brushes.Gray, 1), area);
            var series = Diagram?.Series.ToList() ?? new List<Series>();
            var points = series.SelectMany(s => s.Points).ToList();
            if (points.Count == 0 || area.Width <= 0 || area.Height <= 0)
                return;
            double xMin = points.Min(p => p.NumericalArgument), xMax = points.Max(p => p.NumericalArgument);
            double yMin = Math.Min(0, points.Min(p => p.Value)), yMax = Math.Max(0, StackedMax(series));
            if (xMax <= xMin) { xMin -= 0.5; xMax += 0.5; }
            if (yMax <= yMin) { yMin -= 0.5; yMax += 0.5; }
            Func<double, double> sx = x => area.Left + (x - xMin) / (xMax - xMin) * area.Width;
            Func<double, double> sy = y => area.Bottom - (y - yMin) / (yMax - yMin) * area.Height;
            var stackTop = new Dictionary<double, double>();
            var stackBottom = new Dictionary<double, double>();
            for (int i = 0; i < series.Count; i++)
            {
                var brush = Palette[i % Palette.Length];
                var pen = new Pen(brush, 2);
                var ordered = series[i].Points.OrderBy(p => p.NumericalArgument).ToList();
                if (series[i] is BarStackedSeries2D bars)
                {
                    foreach (var p in ordered)
                    {
                        var stack = p.Value >= 0 ? stackTop : stackBottom;
                        double baseValue;
                        stack.TryGetValue(p.NumericalArgument, out baseValue);
                        stack[p.NumericalArgument] = baseValue + p.Value;
                        double half = bars.BarWidth / 2;
                        dc.DrawRectangle(brush, null, new Rect(new Point(sx(p.NumericalArgument - half), sy(baseValue)), new Point(sx(p.NumericalArgument + half), sy(baseValue + p.Value))));
                    }
                }
                else
                {
                    // Every series that is not a BarStackedSeries2D is drawn as a line through its
                    // points in argument order, whereas in DevExpress each series type has its own
                    // look.
                    for (int k = 1; k < ordered.Count; k++)
                        dc.DrawLine(pen, new Point(sx(ordered[k - 1].NumericalArgument), sy(ordered[k - 1].Value)), new Point(sx(ordered[k].NumericalArgument), sy(ordered[k].Value)));
                }
                if (series[i].LabelsVisibility)
                {
                    foreach (var p in ordered)
                        dc.DrawText(Text(p.Value.ToString("G4", CultureInfo.CurrentCulture), brush), new Point(sx(p.NumericalArgument), sy(p.Value) - 14));
                }
                if (!string.IsNullOrEmpty(series[i].DisplayName))
                    dc.DrawText(Text(series[i].DisplayName, brush), new Point(area.Right - 120, area.Top + 4 + 14 * i));
            }
            // Only the two ends of each axis get a label here, where DevExpress draws tick marks
            // and labels along the axes.
            dc.DrawText(Text(yMax.ToString("G4", CultureInfo.CurrentCulture), Brushes.Black), new Point(2, area.Top));
            dc.DrawText(Text(yMin.ToString("G4", CultureInfo.CurrentCulture), Brushes.Black), new Point(2, area.Bottom - 12));
            dc.DrawText(Text(xMin.ToString("G4", CultureInfo.CurrentCulture), Brushes.Black), new Point(area.Left, area.Bottom + 2));
            dc.DrawText(Text(xMax.ToString("G4", CultureInfo.CurrentCulture), Brushes.Black), new Point(area.Right - 40, area.Bottom + 2));
        }

        /// <summary>The highest value, with the bars of stacked series added up at each argument.</summary>
        private static double StackedMax(List<Series> series)
        {
            var stacked = series.OfType<BarStackedSeries2D>().SelectMany(s => s.Points).Where(p => p.Value > 0)
                .GroupBy(p => p.NumericalArgument).Select(g => g.Sum(p => p.Value));
            var others = series.Where(s => !(s is BarStackedSeries2D)).SelectMany(s => s.Points).Select(p => p.Value);
            return stacked.Concat(others).DefaultIfEmpty(0).Max();
        }

        private FormattedText Text(string text, Brush brush)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}

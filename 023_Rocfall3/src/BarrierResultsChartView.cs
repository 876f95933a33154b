/*
 * Draws barrier results as bars along the barrier's length, reading its settings from the setup
 * model attached to the first evaluation context. On each refresh it recomputes the bar values
 * through BarrierResultsModel.GetBarChartValues, stores them in that setup model, rebuilds the
 * context's data and sets the titles before the base redraw. Each bar's width is the barrier
 * length divided by the bin count, and polyLineLength carries that length between the rebuild and
 * series creation. Copying to the clipboard recomputes the values again and writes them out as
 * tab-separated text.
 */
using DevExpress.Xpf.Charts;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Rocfall3
    {
    public class BarrierResultsChartView : ChartView
        {
        #region private vars
        /// <summary>
        /// Total barrier length used to size the bars; set from the constructor argument and
        /// overwritten by each rebuild.
        /// </summary>
        double polyLineLength;
        #endregion
        public BarrierResultsChartView(Workspace workspace,
            object projectViewContext,
            Project project,
            IChartFactory chartFactory,
            List<IGraphableEvaluationContext> contexts,
            List<IGraphable> graphables,
            double polyLength,
            bool multi_pane = false)
            : base(workspace,
                  projectViewContext,
                  project,
                  chartFactory,
                  contexts,
                  graphables,
                  false,
                  multi_pane)
            {
            polyLineLength = polyLength;
            // Runs after polyLineLength is assigned because defineSeries reads that field to size
            // the bars.
            createChart(chartFactory, contexts, graphables, multi_pane); //shortcut to create bar series for barrier results
            }

        #region public Methods
        public void RebuildChartValues()
            {
            // Only the first context is used; if it is not this context type, or its rcm is not a
            // bar-graph setup model, nothing changes.
            Rocfall3LocalEvaluationContext context = chart.contexts_to_graph.FirstOrDefault() as Rocfall3LocalEvaluationContext;
            if (context != null)
                {
                BarrierBarGraphChartSetupModel bdrgraph = context.rcm as BarrierBarGraphChartSetupModel;
                if (bdrgraph != null)
                    {
                    List<double> xvalues, yvalues;
                    BarrierResultsModel.GetBarChartValues(bdrgraph.Options,
                                    bdrgraph.barrierResultsNode.barrierResultsModel,
                                    bdrgraph.barrierResultsNode.polyline_points,
                                    out xvalues, out yvalues,
                                    out int numberOfValues,
                                    out double totalLength);
                    bdrgraph.xValues = xvalues;
                    bdrgraph.yValues = yvalues;
                    bdrgraph.totalBarrierLength = totalLength;
                    bdrgraph.numberOfValues = numberOfValues;
                    // Keeps the field in step with the recomputed length so that bars defined
                    // later match the new barrier length.
                    polyLineLength = totalLength;
                    // The data is rebuilt only after the new lists and counts are stored on the
                    // setup model.
                    context.BarrierDataType.RebuildData();
                    }
                }
            }

        public override void RefreshChart()
            {
            // Values come first so that the titles and the base redraw use the recomputed data.
            RebuildChartValues();
            SetTitles();
            base.RefreshChart();
            }

        private static string AddOrdinal(int number)
            {
            // Zero and negative numbers get no suffix, so 0 gives "0".
            if (number <= 0) return number.ToString();

            // 11, 12 and 13 take "th" in any hundred, so 112 gives "112th" rather than "112nd".
            switch (number % 100)
                {
                case 11:
                case 12:
                case 13:
                    return number + "th";
                }

            // Otherwise the last digit decides: 21 gives "21st", 52 gives "52nd", 43 gives "43rd"
            // and 90 gives "90th".
            switch (number % 10)
                {
                case 1:
                    return number + "st";
                case 2:
                    return number + "nd";
                case 3:
                    return number + "rd";
                default:
                    return number + "th";
                }
            }

        protected void SetTitles()
            {
            Rocfall3LocalEvaluationContext context = chart.contexts_to_graph.FirstOrDefault() as Rocfall3LocalEvaluationContext;
            if (context != null)
                {
                string barrier_name = null;
               
                // Generic x title, kept when the context's rcm is not the bar-graph setup model.
                chart.settings.x_title = $"Length Along Barrier ({context.Rocfall3Proj.Units.length(Units.LabelLength.LONG)})";                
                BarrierBarGraphChartSetupModel bdr = context.rcm as BarrierBarGraphChartSetupModel;
                if (bdr != null)
                    {
                    // A missing results node or barrier node leaves the name null, which
                    // interpolates as empty text.
                    barrier_name = bdr.barrierResultsNode?.Barrier_Node?.Name;
                    chart.settings.x_title = $"Length Along {barrier_name} ({context.Rocfall3Proj.Units.length(Units.LabelLength.LONG)})";                    
                    BarrierResultsModel.getChartLabels(bdr.Options, bdr.units, out string label, out string unitslabel, out bool usePercentileLabel);
                    chart.settings.y_title = $"Max {label}";
                    // The percentile choice comes from the context's data object, not from the
                    // setup model; with percentile 90 the title reads "Max 90th Percentile"
                    // followed by the label.
                    if (context.BarrierDataType.usePercentileLabel)
                        chart.settings.title = $"Max {AddOrdinal(context.BarrierDataType.percentileNumber)} Percentile {label}";
                    else
                        chart.settings.title = $"Max {label}";
                    chart.settings.title += $" vs. {chart.settings.x_title}";
                    // Units are appended to the y title only when the label call returned a
                    // non-empty unit string.
                    if (!string.IsNullOrEmpty(unitslabel))
                        chart.settings.y_title += $" ({unitslabel})";
                    }
                }
            }

        protected override XYSeries2D defineSeries(IGraphable graphable)
            { // you end up calling this within the process to draw new chart.
            BarStackedSeries2D newSeries = new BarStackedSeries2D();

            BarStackedSeries2D newSeries2_Negative = new BarStackedSeries2D();

            // The visibility of the bar labels follows the chart setting show_labels through a
            // binding.
            Binding showLabelsBinding = CreateChartBinding(chart.settings, "show_labels");
            BindingOperations.SetBinding(newSeries, BarSeries2D.LabelsVisibilityProperty, showLabelsBinding);
            BindingOperations.SetBinding(newSeries2_Negative, BarSeries2D.LabelsVisibilityProperty, showLabelsBinding);

            Rocfall3LocalEvaluationContext context = this.chart.contexts_to_graph.FirstOrDefault() as Rocfall3LocalEvaluationContext;
            if (context != null)
                {
                BarrierBarGraphChartSetupModel bdr = context.rcm as BarrierBarGraphChartSetupModel;
                if (bdr != null)
                    {
                    // One bar spans one bin, so a 50-unit barrier with 10 bins gives bars 5 units
                    // wide.
                    newSeries.BarWidth = polyLineLength / bdr.numberOfBins;
                    newSeries2_Negative.BarWidth = polyLineLength / bdr.numberOfBins;
                    }
                }
            // The crosshair shows each point's hint text, which formatToolTipHint fills in.
            newSeries.CrosshairLabelPattern = "{HINT}";
            newSeries2_Negative.CrosshairLabelPattern = "{HINT}";

            return newSeries;
            }

        protected override void formatCrosshairLabelPattern(IGraphable graphable, bool multipleGraphableObjects, XYSeries2D series, string numberFormat, int contextIndex)
            {
            // This function needs to be over-ridden but for this case we don't care about the arguments or want any different behavior.
            }

        protected override void formatToolTipHint(SeriesPoint newPoint, string numberFormat, string sampleXStringValue, double sampleYNumericValue)
            {
            // The hint has two lines, the x title with the x value and then the y title with the y
            // value formatted by numberFormat.
            newPoint.ToolTipHint = string.Format("{0}: " + sampleXStringValue + "\n{1}: {2:" + numberFormat + "}", chart.settings.x_title, chart.settings.y_title, sampleYNumericValue);
            }

        public override void CopyChartDataToClipboard()
            {
            CopyChartDataToClipboardBarrierResults();            
            }
            private void CopyChartDataToClipboardBarrierResults()
            {            
            // The clipboard is cleared first, so the early returns below leave it empty.
            Clipboard.Clear();            
            List<double> xValues, yValues;
            Rocfall3LocalEvaluationContext context = chart.contexts_to_graph.FirstOrDefault() as Rocfall3LocalEvaluationContext;
            if (context != null)
                {
                BarrierBarGraphChartSetupModel bdr = context.rcm as BarrierBarGraphChartSetupModel;
                if (bdr != null)
                    {                    
                    // Values are recomputed from the current options and node instead of reading
                    // the lists stored on the setup model.
                    BarrierResultsModel.GetBarChartValues(
                bdr.Options,
                bdr.barrierResultsNode.barrierResultsModel,
                bdr.barrierResultsNode.polyline_points,   
                out xValues, out yValues, out int numberOfValues, out double totalLength);
                
                // Null or empty results leave the clipboard cleared and write nothing.
                if (xValues == null || yValues == null)
                    return;

                if (!xValues.Any() || !yValues.Any())
                      return;
                #region Create a new string for the clipboard
                // Create a string builder to store the numbers separated by new line
                var newString = new System.Text.StringBuilder();


                // The layout is the chart title, a blank line, the project title and file location
                // rows, a blank line, a header row, and then one tab-separated row per x value.
                newString.Append($"{chart.settings.title}");
                newString.Append(Environment.NewLine);
                newString.Append(Environment.NewLine);
                newString.Append($"{"Project Title:"}\t");
                newString.Append($"{base.Proj.Title}\t");
                newString.Append(Environment.NewLine);
                newString.Append($"{"Filename:"}\t");
                newString.Append($"{base.Proj.Location}\t");
                newString.Append(Environment.NewLine);
                newString.Append(Environment.NewLine);
                newString.Append($"{chart.settings.x_title}\t");

                // Impact angle gets two y columns, positive and then negative; every other result
                // type gets one.
                if (bdr.Options.SelectedOption == BarrierResultsOptions.BarrierResultType.ImpactAngle)
                    newString.Append($"{chart.settings.y_title} (positive)\t {chart.settings.y_title} (negative)\t");
                else
                    newString.Append($"{chart.settings.y_title}\t");
                newString.Append(Environment.NewLine);


                for (int i = 0; i < xValues.Count; i++)
                    {
                    // For impact angle, yValues holds two entries per x value, so row 3 reads
                    // yValues[6] and yValues[7]; this needs yValues to hold at least twice as many
                    // entries as xValues.
                    if (bdr.Options.SelectedOption == BarrierResultsOptions.BarrierResultType.ImpactAngle)
                        newString.Append($"{xValues[i]}\t{yValues[i * 2]}\t{yValues[i * 2 + 1]}");
                    else
                        newString.Append($"{xValues[i]}\t{yValues[i]}");
                    newString.Append(Environment.NewLine);
                    }                

                // An exception from setting the text is swallowed, so a failed copy gives no
                // message and leaves the clipboard cleared.
                try
                    {
                    Clipboard.SetText(newString.ToString());
                    }
                catch (Exception) // IT DOESN"T SEEM TO HURT INSPITE OF THE ERROR THAT IS GENERATED.
                    {
                    }
                #endregion
                }
                }
        }
        }
        #endregion
    }

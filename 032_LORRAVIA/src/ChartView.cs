using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Charts;

namespace LORRAVIA
{
    /// <summary>
    /// A document view showing a chart: one series per graphable and evaluation context, each
    /// point being a sample of the graphable (its identifier as argument, its value as value).
    /// </summary>
    public class ChartView : DocumentViewModel
    {
        #region Chart model

        /// <summary>
        /// Titles and options of a chart.
        /// </summary>
        public class ChartSettings : PropertyChangedRaiser
        {
            private string _title = "";
            public string title
            {
                get { return _title; }
                set { _set_field_and_notify_if_changed(ref _title, value); }
            }

            private string _x_title = "";
            public string x_title
            {
                get { return _x_title; }
                set { _set_field_and_notify_if_changed(ref _x_title, value); }
            }

            private string _y_title = "";
            public string y_title
            {
                get { return _y_title; }
                set { _set_field_and_notify_if_changed(ref _y_title, value); }
            }

            private bool _show_labels;
            public bool show_labels
            {
                get { return _show_labels; }
                set { _set_field_and_notify_if_changed(ref _show_labels, value); }
            }
        }

        /// <summary>
        /// What a chart graphs and how.
        /// </summary>
        public class ChartModel
        {
            public List<IGraphableEvaluationContext> contexts_to_graph = new List<IGraphableEvaluationContext>();
            public List<IGraphable> graphables_to_graph = new List<IGraphable>();
            public bool multi_pane;
            public ChartSettings settings = new ChartSettings();
        }

        #endregion

        #region Fields

        protected ChartModel chart;
        protected IChartFactory _chartFactory;

        #endregion

        #region Construction

        /// <summary>
        /// With createChart false, the subclass builds the chart itself once it is set up.
        /// </summary>
        public ChartView(Workspace workspace,
            object projectViewContext,
            Project project,
            IChartFactory chartFactory,
            List<IGraphableEvaluationContext> contexts,
            List<IGraphable> graphables,
            bool createChart = true,
            bool multi_pane = false)
            : base(workspace, project, "Chart")
        {
            ProjectViewContext = projectViewContext as ProjectViewContext;
            _chartFactory = chartFactory;
            chart = new ChartModel
            {
                contexts_to_graph = contexts ?? new List<IGraphableEvaluationContext>(),
                graphables_to_graph = graphables ?? new List<IGraphable>(),
                multi_pane = multi_pane,
            };
            chart.settings.title = chart.contexts_to_graph.FirstOrDefault()?.ChartTitle ?? "";
            if (createChart)
            {
                this.createChart(chartFactory, chart.contexts_to_graph, chart.graphables_to_graph, multi_pane);
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// The chart control showing the chart.
        /// </summary>
        public ChartControl ChartControl { get; private set; }

        /// <summary>
        /// The titles and options of the chart.
        /// </summary>
        public ChartSettings Settings
        {
            get { return chart.settings; }
        }

        /// <summary>
        /// Builds the chart again from the current samples of its graphables.
        /// </summary>
        public virtual void RefreshChart()
        {
            createChart(_chartFactory, chart.contexts_to_graph, chart.graphables_to_graph, chart.multi_pane);
        }

        /// <summary>
        /// Puts the chart's series on the clipboard as tab-separated text: for each series its
        /// name, then one argument and value per line.
        /// </summary>
        public virtual void CopyChartDataToClipboard()
        {
            Clipboard.Clear();
            var diagram = ChartControl?.Diagram;
            if (diagram == null)
            {
                return;
            }
            var text = new StringBuilder();
            text.AppendLine(chart.settings.title);
            text.AppendLine();
            foreach (Series series in diagram.Series)
            {
                text.AppendLine(series.DisplayName);
                text.AppendLine(chart.settings.x_title + "\t" + chart.settings.y_title);
                foreach (SeriesPoint point in series.Points)
                {
                    text.AppendLine(point.Argument + "\t" + point.Value);
                }
                text.AppendLine();
            }
            try
            {
                Clipboard.SetText(text.ToString());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A picture of the chart as it is shown (at its rendered size, or 800 x 600 while it is
        /// not shown); with copyToClipboard it is also put on the clipboard.
        /// </summary>
        public ImageSource ChartToImageSource(bool copyToClipboard)
        {
            if (ChartControl == null)
            {
                return null;
            }
            double width = ChartControl.ActualWidth > 0 ? ChartControl.ActualWidth : 800;
            double height = ChartControl.ActualHeight > 0 ? ChartControl.ActualHeight : 600;
            if (ChartControl.ActualWidth <= 0)
            {
                ChartControl.Measure(new Size(width, height));
                ChartControl.Arrange(new Rect(0, 0, width, height));
                ChartControl.UpdateLayout();
            }
            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(ChartControl);
            bitmap.Freeze();
            if (copyToClipboard)
            {
                Clipboard.SetImage(bitmap);
            }
            return bitmap;
        }

        #endregion

        #region Building the chart

        /// <summary>
        /// Builds the chart control: for each context and graphable, the series defineSeries makes,
        /// filled with the graphable's samples in that context.
        /// </summary>
        protected void createChart(IChartFactory chartFactory, List<IGraphableEvaluationContext> contexts, List<IGraphable> graphables, bool multi_pane)
        {
            _chartFactory = chartFactory;
            chart.contexts_to_graph = contexts ?? new List<IGraphableEvaluationContext>();
            chart.graphables_to_graph = graphables ?? new List<IGraphable>();
            chart.multi_pane = multi_pane;

            string numberFormat = (ProjectViewContext as INumberFormatSource)?.getChartNumberFormat() ?? "F3";
            bool multipleGraphables = chart.graphables_to_graph.Count > 1;
            var diagram = new XYDiagram2D();

            for (int contextIndex = 0; contextIndex < chart.contexts_to_graph.Count; contextIndex++)
            {
                IGraphableEvaluationContext context = chart.contexts_to_graph[contextIndex];
                foreach (IGraphable graphable in chart.graphables_to_graph)
                {
                    XYSeries2D series = defineSeries(graphable);
                    series.DisplayName = chart.contexts_to_graph.Count > 1
                        ? graphable.getGraphableLabel() + " (" + context.Label + ")"
                        : graphable.getGraphableLabel();
                    formatCrosshairLabelPattern(graphable, multipleGraphables, series, numberFormat, contextIndex);

                    graphable.setGraphableLocalContext(context);
                    if (graphable.generateGraphableSampleValues())
                    {
                        IGraphableSampleIdentifier previous = null;
                        int count = graphable.getGraphableTotalNumSamples();
                        for (int i = 0; i < count; i++)
                        {
                            IGraphableSampleIdentifier sampleID = graphable.getGraphableSampleID(i, previous);
                            previous = sampleID;
                            GraphableDataValue argument = sampleID?.DataValue;
                            GraphableDataValue value = graphable.getGraphableSampleValue(i);
                            if (argument == null || value == null)
                            {
                                continue;
                            }
                            var point = new SeriesPoint(argument.NumericValue, value.NumericValue);
                            string argumentText = argument.StringValue ?? argument.NumericValue.ToString(numberFormat);
                            formatToolTipHint(point, numberFormat, argumentText, value.NumericValue);
                            series.Points.Add(point);
                        }
                    }
                    diagram.Series.Add(series);
                }
            }

            ChartControl = new ChartControl { Diagram = diagram };
            RaisePropertyChanged(nameof(ChartControl));
        }

        /// <summary>
        /// The series a graphable is drawn with; a line with its labels shown as the settings say.
        /// </summary>
        protected virtual XYSeries2D defineSeries(IGraphable graphable)
        {
            var series = new LineSeries2D();
            BindingOperations.SetBinding(series, Series.LabelsVisibilityProperty, CreateChartBinding(chart.settings, nameof(ChartSettings.show_labels)));
            return series;
        }

        /// <summary>
        /// The crosshair label of a series: the value in the chart's number format, after the
        /// graphable's name when several graphables are shown.
        /// </summary>
        protected virtual void formatCrosshairLabelPattern(IGraphable graphable, bool multipleGraphableObjects, XYSeries2D series, string numberFormat, int contextIndex)
        {
            string prefix = multipleGraphableObjects ? graphable.getGraphableLabel() + ": " : "";
            series.CrosshairLabelPattern = prefix + "{V:" + numberFormat + "}";
        }

        /// <summary>
        /// The tool tip of a point: its argument, then its value in the chart's number format.
        /// </summary>
        protected virtual void formatToolTipHint(SeriesPoint newPoint, string numberFormat, string sampleXStringValue, double sampleYNumericValue)
        {
            newPoint.ToolTipHint = string.Format("{0}: {1}\n{2}: {3}", chart.settings.x_title, sampleXStringValue, chart.settings.y_title, sampleYNumericValue.ToString(numberFormat));
        }

        /// <summary>
        /// A one-way binding to a chart setting.
        /// </summary>
        protected Binding CreateChartBinding(object source, string path)
        {
            return new Binding(path) { Source = source, Mode = BindingMode.OneWay };
        }

        #endregion
    }
}

namespace LORRAVIA
{
    /// <summary>
    /// The tool pane with the options of the active chart view; it is shown while a chart view is
    /// active.
    /// </summary>
    public class ChartViewOptionsViewModel : ToolViewModel
    {
        private readonly Workspace _workspace;

        public ChartViewOptionsViewModel(Workspace workspace) : base("Chart Options")
        {
            _workspace = workspace;
            _workspace.PersistentPropertyChangedExtended += OnActiveDocumentViewChanged;
        }

        /// <summary>
        /// The active chart view, or null when the active document is no chart.
        /// </summary>
        public ChartView ActiveChartView
        {
            get { return _workspace?.ActiveDocumentView as ChartView; }
        }

        private void OnActiveDocumentViewChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.Properties.ContainsKey(nameof(Workspace.ActiveDocumentView)))
            {
                RaisePropertyChanged(nameof(ActiveChartView));
            }
        }
    }
}

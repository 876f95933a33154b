namespace LORRAVIA
{
    /// <summary>
    /// The tool pane shown while a polyline is drawn, in place of the properties pane.
    /// </summary>
    public class LineDrawViewModel : ToolViewModel
    {
        private readonly Workspace _workspace;

        public LineDrawViewModel(Workspace workspace) : base("Line Draw")
        {
            _workspace = workspace;
        }

        /// <summary>
        /// The document view the line is drawn in.
        /// </summary>
        public DocumentViewModel ActiveDocumentView
        {
            get { return _workspace?.ActiveDocumentView; }
        }
    }
}

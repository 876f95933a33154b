using System.Windows.Controls;

namespace LORRAVIA.View.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// View for displaying summary of the imported rows.
    /// </summary>
    public partial class LineSegmentImportSummaryView : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public LineSegmentImportSummaryView()
        {
            // Loads the summary layout; all content comes from bindings.
            InitializeComponent();
        }
    }
}

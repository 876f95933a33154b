using System.Windows.Controls;

namespace LORRAVIA.View.ImportPilesFromCSV
{
    /// <summary>
    /// This View allow users to view before importing the CSV File.
    /// Users can also do grid header and Starting at row edits.
    /// </summary>
    public partial class CSVFileImportAndOptionSelectionViewPiles : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public CSVFileImportAndOptionSelectionViewPiles()
        {
            // Loads the CSV preview and the header and start row options.
            InitializeComponent();
        }
    }
}

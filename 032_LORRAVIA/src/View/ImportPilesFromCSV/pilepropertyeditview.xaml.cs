using System.Windows.Controls;

namespace LORRAVIA.View.ImportPilesFromCSV
{
    /// <summary>
    /// Displays a view for editing imported pile properties
    /// </summary>
    public partial class PilePropertyEditView : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public PilePropertyEditView()
        {
            // Loads the pile property editing layout.
            InitializeComponent();
        }
    }
}

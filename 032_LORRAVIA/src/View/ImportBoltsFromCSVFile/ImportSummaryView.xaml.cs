using System.Windows.Controls;

namespace LORRAVIA.View.ImportBoltsFromCSVFile
{
    /// <summary>
    /// Interaction logic for ImportSummaryView.xaml
    /// </summary>
    public partial class ImportSummaryView : UserControl
    {
        /// <summary>
        /// Layout and bindings come entirely from the XAML.
        /// </summary>
        public ImportSummaryView()
        {
            InitializeComponent();
        }
    }
}

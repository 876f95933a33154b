/*
 * Code-behind for a user control that only loads its XAML-defined content when constructed, adding
 * no behaviour of its own.
 */
using LORRAVIA.ViewModel.ImportBoltsFromCSVFile;
using System.Windows.Controls;

namespace LORRAVIA.View.ImportBoltsFromCSVFile
{
    /// <summary>
    /// Interaction logic for CSVFileImportAndOptionSelectionView.xaml
    /// </summary>
    public partial class CSVFileImportAndOptionSelectionView : UserControl
    {
        public CSVFileImportAndOptionSelectionView()
        {
            InitializeComponent();
        }
    }
}

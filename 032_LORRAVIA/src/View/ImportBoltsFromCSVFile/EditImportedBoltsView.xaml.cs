/*
 * Code-behind for a user control that only loads its XAML-defined layout when constructed, with no
 * further logic.
 */
using System.Windows.Controls;

namespace LORRAVIA.View.ImportBoltsFromCSVFile
{
    /// <summary>
    /// Interaction logic for EditImportedBoltsView.xaml
    /// </summary>
    public partial class EditImportedBoltsView : UserControl
    {
        public EditImportedBoltsView()
        {
            InitializeComponent();
        }
    }
}

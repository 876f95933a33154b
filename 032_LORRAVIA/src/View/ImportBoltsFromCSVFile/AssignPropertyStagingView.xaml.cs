/*
 * Code-behind for a user control that only loads its XAML-defined layout through
 * InitializeComponent, adding no logic.
 */
using System.Windows.Controls;

namespace LORRAVIA.View.ImportBoltsFromCSVFile
{
    /// <summary>
    /// Interaction logic for AssignPropertyStagingView.xaml
    /// </summary>
    public partial class AssignPropertyStagingView : UserControl
    {
        public AssignPropertyStagingView()
        {
            InitializeComponent();
        }
    }
}

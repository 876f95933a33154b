/*
 * Code-behind for a user control that only loads its XAML-defined layout, with no logic.
 */
using System.Windows.Controls;

namespace LORRAVIA.View.ImportBoltsFromCSVFile
{
    /// <summary>
    /// Interaction logic for SnapBoltsSettingView.xaml
    /// </summary>
    public partial class SnapBoltsSettingView : UserControl
    {
        public SnapBoltsSettingView()
        {
            InitializeComponent();
        }
    }
}

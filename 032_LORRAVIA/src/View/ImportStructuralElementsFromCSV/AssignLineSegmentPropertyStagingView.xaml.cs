/*
 * Code-behind for a WPF user control that only loads its XAML component; its behaviour comes from
 * the markup and the bound data context.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.View.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// Interaction logic for AssignLineSegmentPropertyStagingView.xaml
    /// </summary>
    public partial class AssignLineSegmentPropertyStagingView : UserControl
    {
        public AssignLineSegmentPropertyStagingView()
        {
            InitializeComponent();
        }
    }
}

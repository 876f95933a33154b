/*
 * Code-behind for a WPF user control that only initialises its XAML-defined content; all display
 * and editing behaviour sits in markup and bindings.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.View.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// Interaction logic for EditImportedLineSegmentStructuralElementView.xaml
    /// </summary>
    public partial class EditImportedLineSegmentStructuralElementView : UserControl
    {
        public EditImportedLineSegmentStructuralElementView()
        {
            InitializeComponent();
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace CADModelSpace2D
{
    /// <summary>
    /// Interaction logic for SnappingView.xaml
    /// </summary>
    public partial class SnappingView : UserControl
    {
        /// <summary>
        /// Loads the XAML layout of the snapping panel.
        /// </summary>
        public SnappingView()
        {
            InitializeComponent();
            
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace CADModelSpace2D
{
    /// <summary>
    /// Interaction logic for AnnotateView.xaml
    /// </summary>
    public partial class AnnotateView : UserControl
    {
        public AnnotateView()
        {
            // Loads the XAML layout of the annotate panel.
            InitializeComponent();

        }
    }
}

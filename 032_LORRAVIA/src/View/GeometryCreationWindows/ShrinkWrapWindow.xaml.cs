using System.Windows.Controls;

namespace LORRAVIA.View.GeometryCreationWindows
{
    /// <summary>
    /// Interaction logic for ShrinkWrapWindow.xaml
    /// </summary>
    public partial class ShrinkWrapWindow : UserControl
    {
        /// <summary>
        /// Layout and bindings come entirely from the XAML.
        /// </summary>
        public ShrinkWrapWindow()
        {
            InitializeComponent();
        }
    }
}

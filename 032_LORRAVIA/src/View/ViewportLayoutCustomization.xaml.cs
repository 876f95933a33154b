using System.Windows.Controls;

namespace LORRAVIA.View
{
    /// <summary>
    /// Interaction logic for ViewportLayoutCustomization.xaml
    /// </summary>
    public partial class ViewportLayoutCustomization : UserControl
    {
        /// <summary>
        /// Layout and bindings come entirely from the XAML.
        /// </summary>
        public ViewportLayoutCustomization()
        {
            InitializeComponent();
        }
    }
}

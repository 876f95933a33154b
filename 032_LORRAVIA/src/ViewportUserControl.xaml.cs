/*
 * Sets the view model as DataContext before loading the XAML. It then places the model's
 * LocalViewportLayout into ViewportHost, which exists only after InitializeComponent.
 */
using LORRAVIA.UserInterface;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for ViewportUserControl.xaml
    /// </summary>
    public partial class ViewportUserControl : UserControl
    {
        public ViewportUserControl(ViewportControlViewModel viewModel)
        {
            this.DataContext = viewModel;
            InitializeComponent();
            ViewportHost.Child = viewModel.LocalViewportLayout;
        }
    }
}

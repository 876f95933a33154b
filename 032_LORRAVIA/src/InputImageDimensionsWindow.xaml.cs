/*
 * Modal dialog whose bindings read and write ScaleValue, which starts at 1, through a DataContext
 * set to the window itself; OK sets DialogResult to true.
 */
using LORRAVIA.UserInterface;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for InputImageDimensionsWindow.xaml
    /// </summary>
    public partial class InputImageDimensionsWindow : Window
    {
        public InputImageDimensionsWindow()
        {
            ScaleValue = 1;
            this.DataContext = this;

            InitializeComponent();
        }
        public double ScaleValue { get; set; }

        private void okayButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}

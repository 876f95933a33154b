/*
 * A window displays a block of text set through SetText, with buttons to copy that text to the
 * clipboard or close the window.
 */
namespace CADModelSpace
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for DetailsWindow.xaml
    /// </summary>
    public partial class DetailsWindow : Window
    {
        public DetailsWindow()
        {
            this.InitializeComponent();
        }

        public void SetText(string t)
        {
            this.contentTextBox.Text = t;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CopyToClipboardButton_OnClick(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(this.contentTextBox.Text);
        }
    }
}

/*
 * A dialog asking for a name under which to save viewport settings. OK accepts only a name that is
 * not already in the collection passed in. Cancel ends the dialog with View_Name set to null.
 * Closing unregisters the View_Answer name.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for ViewNameWindow.xaml
    /// </summary>
    public partial class ViewNameWindow : Window
    {
        public string View_Name;

        ObservableCollection<string> saved_names;

        public ViewNameWindow(ObservableCollection<string> saved_view_names)
        {
            InitializeComponent();
            saved_names = saved_view_names;
            this.Closing += ViewNameWindow_Closing;
        }

        private void ViewNameWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.UnregisterName("View_Answer");
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            View_Name = View_Answer.Text;
            // The match is exact and case-sensitive. On a duplicate the dialog stays open, but
            // View_Name already holds the rejected text.
            if (saved_names.Contains(View_Name))
            {
                MessageBox.Show("There are already saved viewport settings with that name. Please enter another.",
                    "Duplicate Names", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                this.DialogResult = true;
            }
            
        }

        /// <summary>
        /// Cancel also sets DialogResult to true, so a caller can only tell it from OK by View_Name
        /// being null.
        /// </summary>
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            View_Name = null;
            this.DialogResult = true;
        }
    }
}

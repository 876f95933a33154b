/*
 * Lets the user pick one name from a list of saved views and hands it back through Chosen_Name. OK
 * is enabled only while a list item is selected, and both buttons set DialogResult to true, so a
 * caller tells Cancel from OK by Chosen_Name being null.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for LoadNameWindow.xaml
    /// </summary>
    public partial class LoadNameWindow : Window
    {
        public string Chosen_Name { get; set; }
        public LoadNameWindow(ObservableCollection<string> parameter)
        {
            InitializeComponent();
            Saved_View_List.ItemsSource = parameter;
            OK_Button.IsEnabled = false;
            this.Closing += LoadNameWindow_Closing;
        }

        private void LoadNameWindow_Closing(object sender, CancelEventArgs e)
        {
            UnregisterName(nameof(OK_Button));
            UnregisterName(nameof(Saved_View_List));
        }
        void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem is not null here, because Changed_Selection enables OK only while an
            // item is selected.
            Chosen_Name = Saved_View_List.SelectedItem.ToString();
            DialogResult = true;
        }
        void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            Chosen_Name = null;
            DialogResult = true;
        }

        private void Changed_Selection(object sender,SelectionChangedEventArgs args)
        {
            OK_Button.IsEnabled = Saved_View_List.SelectedItem != null;
        }
    }
}

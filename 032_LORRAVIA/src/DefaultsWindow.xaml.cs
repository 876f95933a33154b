using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// Asks what the Defaults button of a settings dialog should do: restore the program defaults,
    /// or store the current settings as the user's defaults. OK closes it with DialogResult true;
    /// Cancel leaves it false.
    /// </summary>
    public partial class DefaultsWindow : Window
    {
        public DefaultsWindow(Window owner)
        {
            Owner = owner;
            InitializeComponent();
        }

        /// <summary>
        /// True when the current settings are to become the defaults; false when the program
        /// defaults are to be restored.
        /// </summary>
        public bool make_current_settings_default
        {
            get { return MakeCurrentSettingsDefaultRadioButton.IsChecked == true; }
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}

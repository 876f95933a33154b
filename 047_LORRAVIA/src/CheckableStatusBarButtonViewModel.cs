namespace LORRAVIA
{
    /// <summary>
    /// A status-bar toggle button; the command's can-execute check keeps IsChecked in step with
    /// the state it toggles.
    /// </summary>
    public class CheckableStatusBarButtonViewModel : StatusBarButtonViewModel
    {
        private bool _isChecked;

        public CheckableStatusBarButtonViewModel(LORRAVIADisplaySettings displaySettings) : base(displaySettings)
        {
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _set_field_and_notify_if_changed(ref _isChecked, value); }
        }
    }
}

namespace LORRAVIA
{
    /// <summary>
    /// A menu item shown with a check mark; the command keeps IsChecked in step with its state.
    /// </summary>
    public class CheckableMenuItemModel : MenuItemModel
    {
        private bool _isChecked;

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _set_field_and_notify_if_changed(ref _isChecked, value); }
        }
    }
}

namespace LORRAVIA
{
    /// <summary>
    /// A command model shown as a toggle; the command keeps IsChecked in step with its state.
    /// </summary>
    public class CheckableUICommandModel : UICommandModel
    {
        private bool _isChecked;

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _set_field_and_notify_if_changed(ref _isChecked, value); }
        }
    }
}

namespace LORRAVIA
{
    /// <summary>
    /// An item of a main or context menu: the command model it shows and sends.
    /// </summary>
    public class MenuItemModel : PropertyChangedRaiser, IUICommandWidget
    {
        private UICommandModel _buttonUICommand;

        public UICommandModel ButtonUICommand
        {
            get { return _buttonUICommand; }
            set { _set_field_and_notify_if_changed(ref _buttonUICommand, value); }
        }
    }
}

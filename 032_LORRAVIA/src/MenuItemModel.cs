using System.Windows.Input;

namespace LORRAVIA
{
    /// <summary>
    /// An item of a main or context menu: the command model it shows and sends.
    /// </summary>
    public class MenuItemModel : PropertyChangedRaiser, IUICommandWidget
    {
        private UICommandModel _buttonUICommand;
        private ICommand _command;

        public UICommandModel ButtonUICommand
        {
            get { return _buttonUICommand; }
            set { _set_field_and_notify_if_changed(ref _buttonUICommand, value); }
        }

        /// <summary>
        /// The items of the submenu the item opens; empty for an item that sends a command.
        /// </summary>
        public MenuItemModelList Items { get; } = new MenuItemModelList();

        /// <summary>
        /// Sends the command of ButtonUICommand with the parameter the command lists read: this
        /// item as the sender and the workspace's active document view as the object to work on,
        /// taken each time the command is asked, so it follows the active view. Null for a
        /// submenu.
        /// </summary>
        public ICommand Command
        {
            get
            {
                if (ButtonUICommand?.Command == null)
                {
                    return null;
                }
                return _command ?? (_command = new RelayCommand(p => ButtonUICommand.Command.Execute(CommandParameter), p => ButtonUICommand.Command.CanExecute(CommandParameter)));
            }
        }

        private UICommandParameter CommandParameter
        {
            get { return new UICommandParameter { Sender = this, ActiveObject = Workspace.This?.ActiveDocumentView }; }
        }
    }
}

using System;
using System.Windows.Input;

namespace LORRAVIA
{
    /// <summary>
    /// A command object of the main menus and toolbars that works on the workspace it was made
    /// for. WPF asks CanExecute again whenever the CommandManager suggests it.
    /// </summary>
    public abstract class UICommand : ICommand
    {
        protected UICommand(Workspace context)
        {
            WorkspaceContext = context;
        }

        /// <summary>
        /// The workspace the command works on.
        /// </summary>
        public Workspace WorkspaceContext { get; private set; }

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public abstract void Execute(object parameter);

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}

/*
 * Base for the dialog's commands: every command can execute unless a subclass overrides
 * CanExecute, and subclasses call OnCanExecutedChanged so bound controls query CanExecute again.
 */
using System;
using System.Windows.Input;

namespace ImageSegmentation.Commands
{
    public abstract class CommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public abstract void Execute(object parameter);
        protected void OnCanExecutedChanged()
        {
            CanExecuteChanged?.Invoke(this, new EventArgs());
        }
    }
}

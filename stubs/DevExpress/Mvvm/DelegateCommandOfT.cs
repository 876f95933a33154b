// Stand-in for DevExpress.Mvvm.DelegateCommand<T> (outside library not served by any registry):
// a command that runs an action on its parameter, if the optional check allows; a parameter of
// another type is converted to T first (null when it cannot be). CanExecuteChanged follows WPF's
// requery of commands.
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(T parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
                _execute(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(Convert(parameter));
        }

        void ICommand.Execute(object parameter)
        {
            Execute(Convert(parameter));
        }

        private static T Convert(object parameter)
        {
            if (parameter is T typed)
                return typed;
            if (parameter == null)
                return default(T);
            var converter = TypeDescriptor.GetConverter(typeof(T));
            return converter.CanConvertFrom(parameter.GetType()) ? (T)converter.ConvertFrom(parameter) : default(T);
        }
    }
}

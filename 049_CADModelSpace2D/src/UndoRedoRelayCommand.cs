using System;
using LORRAVIA;

namespace CADModelSpace
{
    /// <summary>
    /// A relay command that also knows how to undo and redo what it did. Undo and redo are given
    /// the parameter stored with the command in its UndoRedoCommandItem.
    /// </summary>
    public class UndoRedoRelayCommand : RelayCommand
    {
        private readonly Action<object> _undo;
        private readonly Action<object> _redo;

        public UndoRedoRelayCommand(Action<object> execute, Action<object> undo, Action<object> redo, Predicate<object> canExecute)
            : base(execute, canExecute)
        {
            _undo = undo;
            _redo = redo;
        }

        public void Undo(object parameter)
        {
            _undo?.Invoke(parameter);
        }

        public void Redo(object parameter)
        {
            _redo?.Invoke(parameter);
        }
    }
}

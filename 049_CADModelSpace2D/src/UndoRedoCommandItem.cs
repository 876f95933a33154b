namespace CADModelSpace
{
    /// <summary>
    /// One step of the model space history: the command that did it and the parameter its undo
    /// and redo are given (such as the entities it added or removed).
    /// </summary>
    public class UndoRedoCommandItem
    {
        public UndoRedoCommandItem(UndoRedoRelayCommand command, object parameter)
        {
            Command = command;
            Parameter = parameter;
        }

        public UndoRedoRelayCommand Command { get; }

        public object Parameter { get; }
    }
}

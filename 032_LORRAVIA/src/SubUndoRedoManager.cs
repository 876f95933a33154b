namespace LORRAVIA
{
    /// <summary>
    /// The part of a project's history made while a window is open: it undoes and redoes on the
    /// project's undo manager, but only as far back as the actions done since it was created.
    /// PropertyChanged is raised whenever that part changes.
    /// </summary>
    public class SubUndoRedoManager : PropertyChangedRaiser
    {
        private readonly UndoRedoManager _parent;
        private int _undoCount;
        private int _redoCount;

        public SubUndoRedoManager(UndoRedoManager parent)
        {
            _parent = parent;
            if (_parent != null)
            {
                _parent.PropertyChangedExtended += OnParentChanged;
            }
        }

        public bool CanUndo()
        {
            return _undoCount > 0 && _parent != null && _parent.CanUndo();
        }

        public bool CanRedo()
        {
            return _redoCount > 0 && _parent != null && _parent.CanRedo();
        }

        public bool UndoAction()
        {
            return CanUndo() && _parent.UndoAction();
        }

        public bool RedoAction()
        {
            return CanRedo() && _parent.RedoAction();
        }

        /// <summary>
        /// Follows the steps of the project's manager, whoever made them.
        /// </summary>
        private void OnParentChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "DoAction":
                    _undoCount++;
                    _redoCount = 0;
                    break;
                case "UndoAction":
                    if (_undoCount > 0)
                    {
                        _undoCount--;
                        _redoCount++;
                    }
                    break;
                case "RedoAction":
                    if (_redoCount > 0)
                    {
                        _redoCount--;
                        _undoCount++;
                    }
                    break;
                default:
                    return;
            }
            RaisePropertyChanged(args.PropertyName);
        }
    }
}

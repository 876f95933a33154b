using System.Windows.Input;

namespace LORRAVIA
{
    /// <summary>
    /// The commands of the Edit and File menus that work on the active project as a whole: undo
    /// and redo (one step, or back to an entry of the undo/redo list), the project settings, print
    /// preview, and the context menu's Done and Cancel of the running interactive operation. A
    /// program changes any of them by overriding the matching method.
    /// </summary>
    public abstract class AdminCommands : CommandList
    {
        protected AdminCommands(Workspace ws) : base(ws)
        {
        }

        #region Undo and redo

        private RelayCommand _undoCommand;
        public ICommand UndoCommand
        {
            get { return _undoCommand ?? (_undoCommand = new RelayCommand(p => OnUndo(p), p => CanUndo(p))); }
        }

        private RelayCommand _redoCommand;
        public ICommand RedoCommand
        {
            get { return _redoCommand ?? (_redoCommand = new RelayCommand(p => OnRedo(p), p => CanRedo(p))); }
        }

        private RelayCommand _undoFromListCommand;
        /// <summary>
        /// Undoes back to (and including) the action named by the sending UICommandModelWithID.
        /// </summary>
        public ICommand UndoFromListCommand
        {
            get { return _undoFromListCommand ?? (_undoFromListCommand = new RelayCommand(p => OnUndoFromList(p), p => CanUndo(p))); }
        }

        private RelayCommand _redoFromListCommand;
        /// <summary>
        /// Redoes up to (and including) the action named by the sending UICommandModelWithID.
        /// </summary>
        public ICommand RedoFromListCommand
        {
            get { return _redoFromListCommand ?? (_redoFromListCommand = new RelayCommand(p => OnRedoFromList(p), p => CanRedo(p))); }
        }

        /// <summary>
        /// An idle active project with something to undo.
        /// </summary>
        protected virtual bool CanUndo(object p)
        {
            return GetCommandParameterActiveObject(true, p, out Project proj) && proj.ActiveOperation == Project.IDLE_OPERATION
                && proj.CurrentUndoRedoManager != null && proj.CurrentUndoRedoManager.CanUndo();
        }

        protected virtual void OnUndo(object p)
        {
            if (GetCommandParameterActiveObject(false, p, out Project proj))
            {
                proj.CurrentUndoRedoManager?.UndoAction();
            }
        }

        /// <summary>
        /// An idle active project with something to redo.
        /// </summary>
        protected virtual bool CanRedo(object p)
        {
            return GetCommandParameterActiveObject(true, p, out Project proj) && proj.ActiveOperation == Project.IDLE_OPERATION
                && proj.CurrentUndoRedoManager != null && proj.CurrentUndoRedoManager.CanRedo();
        }

        protected virtual void OnRedo(object p)
        {
            if (GetCommandParameterActiveObject(false, p, out Project proj))
            {
                proj.CurrentUndoRedoManager?.RedoAction();
            }
        }

        protected virtual void OnUndoFromList(object parameter)
        {
            if (!GetCommandParameterActiveObject(false, parameter, out Project proj) || proj.CurrentUndoRedoManager == null
                || !GetCommandUIModel(parameter, out UICommandModel cmdModel) || !(cmdModel is UICommandModelWithID cmdModelDetailed))
            {
                return;
            }
            UndoRedoManager manager = proj.CurrentUndoRedoManager;
            // Only undoes when the action is still in the undo list.
            for (int i = 0; i < manager.UndoStack.Count; i++)
            {
                if (manager.UndoStack[i].ID == cmdModelDetailed.IDParam)
                {
                    string undone = null;
                    while (undone != cmdModelDetailed.IDParam && manager.CanUndo())
                    {
                        undone = manager.UndoStack[manager.UndoStack.Count - 1].ID;
                        if (!manager.UndoAction())
                        {
                            break;
                        }
                    }
                    return;
                }
            }
        }

        protected virtual void OnRedoFromList(object parameter)
        {
            if (!GetCommandParameterActiveObject(false, parameter, out Project proj) || proj.CurrentUndoRedoManager == null
                || !GetCommandUIModel(parameter, out UICommandModel cmdModel) || !(cmdModel is UICommandModelWithID cmdModelDetailed))
            {
                return;
            }
            UndoRedoManager manager = proj.CurrentUndoRedoManager;
            // Only redoes when the action is still in the redo list.
            for (int i = 0; i < manager.RedoStack.Count; i++)
            {
                if (manager.RedoStack[i].ID == cmdModelDetailed.IDParam)
                {
                    string redone = null;
                    while (redone != cmdModelDetailed.IDParam && manager.CanRedo())
                    {
                        redone = manager.RedoStack[manager.RedoStack.Count - 1].ID;
                        if (!manager.RedoAction())
                        {
                            break;
                        }
                    }
                    return;
                }
            }
        }

        #endregion

        #region Project settings and print preview

        private RelayCommand _projectSettingsCommand;
        public ICommand ProjectSettingsCommand
        {
            get
            {
                return _projectSettingsCommand ?? (_projectSettingsCommand = new RelayCommand(
                    p =>
                    {
                        if (GetCommandParameterActiveObject(false, p, out Project proj))
                        {
                            ExecProjectSettings(proj);
                        }
                    },
                    p => GetCommandParameterActiveObject(true, p, out Project proj) && proj.ActiveOperation == Project.IDLE_OPERATION));
            }
        }

        private RelayCommand _printPreviewCommand;
        public ICommand PrintPreviewCommand
        {
            get
            {
                return _printPreviewCommand ?? (_printPreviewCommand = new RelayCommand(
                    p => ExecPrintPreview(),
                    p => AssertValidCommandParameter(p, UICommandParameterType.OperateOnActiveObject)));
            }
        }

        /// <summary>
        /// Shows the project settings of the project.
        /// </summary>
        protected abstract void ExecProjectSettings(Project proj);

        /// <summary>
        /// Shows the print preview of the active view.
        /// </summary>
        protected abstract void ExecPrintPreview();

        #endregion

        #region Done and Cancel of the context menu

        private RelayCommand _doneContextMenuCommand;
        public ICommand DoneContextMenuCommand
        {
            get { return _doneContextMenuCommand ?? (_doneContextMenuCommand = new RelayCommand(p => OnDoneContextMenuCommand(p), p => CanDoneContextMenuCommand(p))); }
        }

        private RelayCommand _cancelContextMenuCommand;
        public ICommand CancelContextMenuCommand
        {
            get { return _cancelContextMenuCommand ?? (_cancelContextMenuCommand = new RelayCommand(p => OnCancelContextMenuCommand(p), p => CanCancelContextMenuCommand(p))); }
        }

        /// <summary>
        /// Enabled while an interactive operation listens for Done.
        /// </summary>
        protected virtual bool CanDoneContextMenuCommand(object parameter)
        {
            return DoneMenuCommand.CanExecute(parameter);
        }

        protected virtual void OnDoneContextMenuCommand(object parameter)
        {
            DoneMenuCommand.Execute(parameter);
        }

        /// <summary>
        /// Enabled while an interactive operation listens for Cancel.
        /// </summary>
        protected virtual bool CanCancelContextMenuCommand(object parameter)
        {
            return CancelMenuCommand.CanExecute(parameter);
        }

        protected virtual void OnCancelContextMenuCommand(object parameter)
        {
            CancelMenuCommand.Execute(parameter);
        }

        #endregion
    }
}

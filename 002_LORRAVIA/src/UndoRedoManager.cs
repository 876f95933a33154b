using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// The undo and redo history of a container (a project, or the preview geometry). An action is
    /// done with its pre-actions before it and its post-actions after it, and undone the other way
    /// round; the container's own pre and post hooks run around each of these steps. Each step is
    /// announced as an extended property change named "DoAction", "UndoAction" or "RedoAction",
    /// whose new value is the action concerned.
    /// </summary>
    public class UndoRedoManager : PropertyChangedRaiser
    {
        #region Enums

        /// <summary>
        /// Whether the computed results still match the model. INVALID is set by edits and is
        /// taken back when the edit is undone; FORCE_INVALID and COMPUTE_FILE are set from outside
        /// and stay until the results are computed again.
        /// </summary>
        public enum eComputeValid
        {
            VALID,
            INVALID,
            FORCE_INVALID,
            COMPUTE_FILE,
        }

        #endregion

        #region Fields

        /// <summary>
        /// The container whose history this is.
        /// </summary>
        protected IUndoRedoContainer _container;

        private eComputeValid _computeValid = eComputeValid.VALID;

        #endregion

        #region Construction

        public UndoRedoManager(IUndoRedoContainer container)
        {
            _container = container;
            UndoStackWritable = new List<UndoableAction>();
            RedoStackWritable = new List<UndoableAction>();
        }

        #endregion

        #region Stacks

        /// <summary>
        /// The done actions, the most recent last.
        /// </summary>
        protected List<UndoableAction> UndoStackWritable { get; private set; }

        /// <summary>
        /// The undone actions, the most recently undone last.
        /// </summary>
        protected List<UndoableAction> RedoStackWritable { get; private set; }

        /// <summary>
        /// The done actions, the most recent last.
        /// </summary>
        public IReadOnlyList<UndoableAction> UndoStack
        {
            get { return UndoStackWritable; }
        }

        /// <summary>
        /// The undone actions, the most recently undone last.
        /// </summary>
        public IReadOnlyList<UndoableAction> RedoStack
        {
            get { return RedoStackWritable; }
        }

        public bool CanUndo()
        {
            return UndoStackWritable.Count > 0;
        }

        public bool CanRedo()
        {
            return RedoStackWritable.Count > 0;
        }

        /// <summary>
        /// Forgets the done actions; they can no longer be undone.
        /// </summary>
        public void ClearUndo()
        {
            UndoStackWritable.Clear();
            updateContainerModified();
            RaisePropertyChanged("UndoStack");
        }

        /// <summary>
        /// Forgets the undone actions; they can no longer be redone.
        /// </summary>
        public void ClearRedo()
        {
            RedoStackWritable.Clear();
            RaisePropertyChanged("RedoStack");
        }

        #endregion

        #region Compute validity

        /// <summary>
        /// True while the computed results match the model.
        /// </summary>
        public bool IsComputeValid
        {
            get { return _computeValid == eComputeValid.VALID; }
        }

        public void setIsComputeValid(eComputeValid value)
        {
            if (_computeValid != value)
            {
                var old = _computeValid;
                _computeValid = value;
                RaisePropertyChanged("IsComputeValid", old, value);
            }
        }

        #endregion

        #region Do, undo, redo

        /// <summary>
        /// Does the action and, when it succeeds, puts it on the undo stack and forgets the undone
        /// actions. False when the action (or one of its pre or post actions) failed; what was done
        /// of it is then undone.
        /// </summary>
        public virtual bool DoAction(UndoableAction action)
        {
            if (action == null)
            {
                return false;
            }
            prepareAction(action);

            _container?.DoPreActions(action);
            bool res = doWithSubActions(action);
            _container?.DoPostActions(action);

            if (res)
            {
                pushDone(action);
            }
            return res;
        }

        /// <summary>
        /// Does the action's own work on a background worker of the long action handler, showing
        /// the description; its pre-actions are done before, its post-actions after, here. Returns
        /// false when the work could not be started (onComplete is then not called). When the work
        /// ends, a successful action goes on the undo stack, then onComplete is called with the
        /// worker as sender.
        /// </summary>
        public virtual bool DoActionAsync(UndoableAction action, ILongActionHandler longActionHandler, EventHandler<RunWorkerCompletedEventArgs> onComplete = null, CancelEventHandler cancellationSource = null, string description = "", bool allowProgress = false, bool allowCancel = false)
        {
            if (action == null || longActionHandler == null)
            {
                return false;
            }
            prepareAction(action);

            _container?.DoPreActions(action);
            if (!doActions(action.PreActions))
            {
                _container?.DoPostActions(action);
                return false;
            }

            bool workDone = false;
            DoWorkEventHandler work = (sender, e) =>
            {
                var worker = sender as RFCBackgroundWorker;
                // A geometry processing action reports through an AsyncActionArg the worker holds
                // while it runs (it sets the exit state and message; onComplete reads it). Other
                // actions leave the worker's result to the bool set below, which the worker takes
                // when the run was not cancelled.
                AsyncActionArg result = null;
                if (worker != null && action is ICM2GeomProc)
                {
                    result = new AsyncActionArg(_container);
                    worker.Result = result;
                }
                if (action is IAsyncAction asyncAction)
                {
                    asyncAction.Worker = worker;
                }
                workDone = action.Do();
                if (result != null)
                {
                    result.Success = workDone;
                }
                e.Result = workDone;
            };
            EventHandler<RunWorkerCompletedEventArgs> complete = (sender, e) =>
            {
                bool res = workDone && !e.Cancelled && e.Error == null;
                if (res)
                {
                    res = doActions(action.PostActions);
                    if (!res)
                    {
                        action.Undo();
                    }
                }
                if (!res)
                {
                    undoActions(action.PreActions);
                }
                _container?.DoPostActions(action);
                if (res)
                {
                    pushDone(action);
                }
                onComplete?.Invoke(sender, e);
            };

            longActionHandler.SetupLongAction(description, allowProgress, allowCancel, cancellationSource);
            if (!longActionHandler.DoLongActionModeless(work, null, complete))
            {
                undoActions(action.PreActions);
                _container?.DoPostActions(action);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Undoes the most recent action and puts it on the redo stack.
        /// </summary>
        public virtual bool UndoAction()
        {
            if (!CanUndo())
            {
                return false;
            }
            int z = UndoStackWritable.Count - 1;
            var toBeUndone = UndoStackWritable[z];

            _container?.DoPreActions(toBeUndone);
            bool res = undoWithSubActions(toBeUndone);
            _container?.DoPostActions(toBeUndone);

            RedoStackWritable.Add(toBeUndone);
            UndoStackWritable.RemoveAt(z);

            // The results that were valid before the edit are valid again once it is undone.
            if (res && _computeValid == eComputeValid.INVALID && toBeUndone.ComputeValid)
            {
                setIsComputeValid(eComputeValid.VALID);
            }
            if (res)
            {
                updateContainerModified();
            }
            RaisePropertyChanged("UndoAction", null, toBeUndone, null);
            return res;
        }

        /// <summary>
        /// Does the most recently undone action again and puts it back on the undo stack.
        /// </summary>
        public virtual bool RedoAction()
        {
            if (!CanRedo())
            {
                return false;
            }
            int z = RedoStackWritable.Count - 1;
            var toBeRedone = RedoStackWritable[z];

            toBeRedone.ComputeValid = IsComputeValid;
            _container?.DoPreActions(toBeRedone);
            bool res = doWithSubActions(toBeRedone);
            _container?.DoPostActions(toBeRedone);

            RedoStackWritable.RemoveAt(z);
            if (res)
            {
                UndoStackWritable.Add(toBeRedone);
                updateContainerModified();
            }
            RaisePropertyChanged("RedoAction", null, toBeRedone, null);
            return res;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Marks the container modified unless its history is back at the state it was saved in.
        /// </summary>
        protected void updateContainerModified()
        {
            if (_container == null)
            {
                return;
            }
            string topID = UndoStackWritable.Count > 0 ? UndoStackWritable[UndoStackWritable.Count - 1]?.ID : "";
            _container.IsModified = (topID ?? "") != (_container.CleanActionID ?? "");
        }

        /// <summary>
        /// Lets the container add its automatic pre and post actions (once per action) and notes
        /// whether the results were valid before it.
        /// </summary>
        private void prepareAction(UndoableAction action)
        {
            if (!action.AddedAutomaticPreActions)
            {
                _container?.AddPreActions(action);
                action.AddedAutomaticPreActions = true;
            }
            if (!action.AddedAutomaticPostActions)
            {
                _container?.AddPostActions(action);
                action.AddedAutomaticPostActions = true;
            }
            action.ComputeValid = IsComputeValid;
        }

        private void pushDone(UndoableAction action)
        {
            UndoStackWritable.Add(action);
            RedoStackWritable.Clear();
            updateContainerModified();
            RaisePropertyChanged("DoAction", null, action, null);
        }

        /// <summary>
        /// Pre-actions, the action, post-actions; on a failure what was done is undone.
        /// </summary>
        private static bool doWithSubActions(UndoableAction action)
        {
            if (!doActions(action.PreActions))
            {
                return false;
            }
            if (!action.Do())
            {
                undoActions(action.PreActions);
                return false;
            }
            if (!doActions(action.PostActions))
            {
                action.Undo();
                undoActions(action.PreActions);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Post-actions backwards, the action, pre-actions backwards.
        /// </summary>
        private static bool undoWithSubActions(UndoableAction action)
        {
            bool res = undoActions(action.PostActions);
            res = action.Undo() && res;
            res = undoActions(action.PreActions) && res;
            return res;
        }

        private static bool doActions(List<UndoableAction> actions)
        {
            if (actions == null)
            {
                return true;
            }
            for (int i = 0; i < actions.Count; i++)
            {
                if (actions[i] != null && !doWithSubActions(actions[i]))
                {
                    for (int j = i - 1; j >= 0; j--)
                    {
                        if (actions[j] != null)
                        {
                            undoWithSubActions(actions[j]);
                        }
                    }
                    return false;
                }
            }
            return true;
        }

        private static bool undoActions(List<UndoableAction> actions)
        {
            bool res = true;
            if (actions == null)
            {
                return res;
            }
            for (int i = actions.Count - 1; i >= 0; i--)
            {
                if (actions[i] != null)
                {
                    res = undoWithSubActions(actions[i]) && res;
                }
            }
            return res;
        }

        #endregion
    }
}

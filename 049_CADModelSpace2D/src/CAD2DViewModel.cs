/*
 * Acts as the view model for a 2D CAD drawing surface, building on CADViewModel and coordinating
 * child view models for drawing, editing, annotation, snapping and selection. Initialize must run
 * after construction: it stores the CAD2DControl, subscribes to its new-entity and edited-entity
 * events, wires the child view models to the shared entity list, selection and status bar, and
 * routes undo, redo, done and end events to handlers here. Delete, cut, copy and paste are
 * undoable commands whose forward steps push an UndoRedoCommandItem onto the shared UndoRedoStack.
 * Pasted entities stay transient until a Done settles them; an End removes any that are still
 * unsettled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Media;
using System.Windows.Input;



using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;
using LORRAVIA;
using Tooler.Utils;
using System.ComponentModel;
using devDept.Eyeshot.Translators;
using CADModelSpace;
using DevExpress.Xpf.Core;


namespace CADModelSpace2D
{
    public class CAD2DViewModel : CADViewModel
    {
        /// <summary>
        /// Child view models are created here but stay unwired until Initialize passes them the
        /// control and the shared entity and selection view models.
        /// </summary>
        public CAD2DViewModel() : base()
        {
            Caption = "CAD2D Model";
            SelectionVM = new Selection2DViewModel();

            DrawVM = new DrawViewModel();
            EditVM = new EditViewModel();
            AnnotateVM = new AnnotateViewModel();
            SnappingVM = new SnappingViewModel();

            // Starts with an empty undo/redo stack built from null stacks; InitializeModelData
            // replaces it with stacks that were saved earlier.
            _UndoRedoer = new UndoRedoStack(null, null);
        }

        public virtual void Initialize(CAD2DControl cadMV)
        {
            // The base setup runs first, so StatusVM, DisplayVM, EntitiesVM and ContextMenu used
            // below are set up by the time this method touches them.
            base.Initialize(cadMV);

            _CAD2DMV = cadMV;

            StatusVM.IdleToolTip = "Navigation: " + Environment.NewLine +
                "      Middle Mouse Button = Pan" + Environment.NewLine +
                "      Mouse Wheel = Zoom +/-";
            StatusVM.UpdateStatusBar(this, StatusBarData.Idle);

            // Entities drawn or edited on the control reach EntitiesVM only through these two
            // handlers, so the entity list and the control stay in step.
            _CAD2DMV.NewEntitiesEvent += NewEntitiesAddedEvent;
            _CAD2DMV.EditedEntitiesEvent += EntitiesEditedEvent;
            _UpdateStatusBar += StatusVM.UpdateStatusBar;

            DisplayVM.RotateButtonVisible = false;
            DisplayVM.GridNumberOfLinesVisibility = Visibility.Hidden;
            DisplayVM.BottomColor = Colors.White;
            DisplayVM.TopColor = Colors.White;
            DisplayVM.RotateButtonVisible = false;
            DisplayVM.GridAlwaysBehind = true;

            // The navigation tooltip and middle-button behaviour follow the rotate button's
            // visibility from now on; the values set just above only fix the starting state.
            DisplayVM.PropertyChanged += DisplayVMPropertyChanged;

            // Each child view model gets the same EntitiesVM, SelectionVM and status bar callback,
            // so a selection made in one tool can be seen by the others.
            DrawVM.Initialize(cadMV, EntitiesVM, SelectionVM, EditVM, ContextMenu, StatusVM.UpdateStatusBar);
            EditVM.Initialize(cadMV, EntitiesVM, SelectionVM, StatusVM.UpdateStatusBar);
            AnnotateVM.Initialize(cadMV, EntitiesVM, SelectionVM, StatusVM.UpdateStatusBar);
            SnappingVM.Initialize(cadMV);

            _OnUndoEvent += OnUndo;
            _OnRedoEvent += OnRedo;

            // Undo or redo during an action that is still running fans out to DrawVM, AnnotateVM
            // and Selection2DVM in that order; OnUndo and OnRedo handle undo and redo of completed
            // steps.
            _OnUndoActiveActionEvent += DrawVM.UndoActiveActionEvent;
            _OnRedoActiveActionEvent += DrawVM.RedoActiveActionEvent;
            _OnUndoActiveActionEvent += AnnotateVM.UndoActiveActionEvent;
            _OnRedoActiveActionEvent += AnnotateVM.RedoActiveActionEvent;
            _OnUndoActiveActionEvent += Selection2DVM.UndoActiveActionEvent;
            _OnRedoActiveActionEvent += Selection2DVM.RedoActiveActionEvent;

            // Every undoable step from the child tools is pushed onto this view model's single
            // UndoRedoStack, so undo order spans all tools.
            DrawVM.AddUndoableCommand += AddUndoableCommand;
            EditVM.AddUndoableCommand += AddUndoableCommand;
            AnnotateVM.AddUndoableCommand += AddUndoableCommand;

            _OnDoneEvent += OnDoneEvent;
            _OnEndEvent += OnEndEvent;

            // Runs last, after every handler above is attached, so any events the control raises
            // here reach them.
            _CAD2DMV.EndAction();
        }

        private void DisplayVMPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to RotateButtonVisible matters here; every other DisplayVM property
            // change is ignored.
            if (e.PropertyName == "RotateButtonVisible")
            {
                if (DisplayVM.RotateButtonVisible)
                {
                    StatusVM.IdleToolTip = "Navigation: " + Environment.NewLine +
                        "      Middle Mouse Button = Rotate" + Environment.NewLine +
                        "      Ctrl + Middle Mouse Button = Pan" + Environment.NewLine +
                        "      Shift + Middle Mouse Button = Zoom " + Environment.NewLine +
                        "      Mouse Wheel = Zoom +/-";

                    // With rotation enabled the middle button rotates, and pan and zoom move to
                    // Ctrl and Shift modifiers; the tooltip text is changed to match.
                    _CAD2DMV.RotateOnMouseMiddle();
                }
                else
                {
                    StatusVM.IdleToolTip = "Navigation: " + Environment.NewLine +
                        "      Middle Mouse Button = Pan" + Environment.NewLine +
                        "      Mouse Wheel = Zoom +/-";

                    _CAD2DMV.PanOnMouseMiddle();
                }
            }
        }

        ///<summary>
        /// This does not set entities selected/rendered
        /// </summary>
        public virtual void InitializeModelData(IList<Entity> e, Stack<UndoRedoCommandItem> u, Stack<UndoRedoCommandItem> r)
        {
            // The entities are added without selection or rendering flags; the two stacks become
            // the undo and redo history in place of the current one.
            EntitiesVM.AddRange(e);
            _UndoRedoer = new UndoRedoStack(u, r);
            _CAD2DMV.Invalidate();
        }

        /// <summary>
        /// Yields null if SelectionVM is not a Selection2DViewModel; the constructor assigns one,
        /// so the cast works for this class.
        /// </summary>
        public Selection2DViewModel Selection2DVM { get { return SelectionVM as Selection2DViewModel; } }
        public DrawViewModel DrawVM { get; }
        public EditViewModel EditVM { get; }
        public AnnotateViewModel AnnotateVM { get; }
        public SnappingViewModel SnappingVM { get; }

        protected override void InitializeContextMenu()
        {
            string closeImagePath = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", @"Icons/ContextMenu", @"right-click-cancel.svg");
            string copyImagePath = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", @"Icons/ContextMenu", @"right-click-copy.svg");
            string cutImagePath = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", @"Icons/ContextMenu", @"right-click-cut.svg");
            string deleteImagePath = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", @"Icons/ContextMenu", @"right-click-delete.svg");
            string doneImagePath = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", @"Icons/ContextMenu", @"right-click-done.svg");
            string editImagePath = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", @"Icons/ContextMenu", @"right-click-edit.svg");
            string pasteImagePath = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", @"Icons/ContextMenu", @"right-click-paste.svg");
            string redoIconPath = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", @"Icons/ContextMenu", @"right-click-redo.svg");
            string undoIconPath = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", @"Icons/ContextMenu", @"right-click-undo.svg");

            AuxVisualElements.GetSVGRelativeURI("CADModelSpace", @"Icons", @"threelines.svg");

            // Creating the context menu and its items to be shown
            var doneCmd = new ContextMenuItem("Done", doneImagePath, DoneCommand);
            var cancel = new ContextMenuItem("Cancel", closeImagePath, EndCommand);

            var edit = new ContextMenuItem("Edit", editImagePath, EditCommand);

            var cut = new ContextMenuItem("Cut", cutImagePath, CutUndoRedoCommand);
            var copy = new ContextMenuItem("Copy", copyImagePath, CopyUndoRedoCommand);
            var paste = new ContextMenuItem("Paste", pasteImagePath, PasteUndoRedoCommand);
            var delete = new ContextMenuItem("Delete", deleteImagePath, DeleteUndoRedoCommand);



            var undo = new ContextMenuItem("Undo", undoIconPath, UndoCommand);
            var redo = new ContextMenuItem("Redo", redoIconPath, RedoCommand);

            ContextMenu.AddItem(doneCmd);
            ContextMenu.AddItem(cancel);
            ContextMenu.AddSeparator();

            ContextMenu.AddItem(edit);
            ContextMenu.AddSeparator();

            ContextMenu.AddItem(undo);
            ContextMenu.AddItem(redo);

            ContextMenu.AddSeparator();

            ContextMenu.AddItem(cut);
            ContextMenu.AddItem(copy);
            ContextMenu.AddItem(paste);
            ContextMenu.AddItem(delete);
        }

        private void NewEntitiesAddedEvent(object sender, NewEntitiesEventArg e)
        {
            EntitiesVM.AddRange(e.NewEntities);

            // This flag tells OnEndEvent that the current action has produced entities, so
            // cancelling it still finishes through Done instead of dropping them.
            HasNewEntities = e.NewEntities.Any();

            // Outside continuous draw, each batch of new entities finishes the action at once; in
            // continuous draw OnDoneEvent may restart the polyline or curve tool.
            if (!DrawVM.IsContinuousDraw)
            {
                DoneCommand.Execute(this);
            }
        }

        private void EntitiesEditedEvent(object sender, EditedEntitiesEventArg e)
        {
            EntitiesVM.EntitiesEdited(e);
        }

        /// <summary>
        /// Subclasses can subscribe to these: delete and redo-of-delete raise _OnDeleteDone, while
        /// the other edits and undo/redo raise _OnEditDone with the name of the handler that ran,
        /// such as "OnCut" or "UnPaste".
        /// </summary>
        protected event EventHandler _OnDeleteDone;
        protected event EventHandler<string> _OnEditDone;

        protected override bool CanUndo
        {
            get
            {
                // While the control reports an undoable operation in progress, undo refers to
                // DrawVM's steps within that operation, not to the completed-command stack.
                if (!_CAD2DMV.IsActiveUndoableOperation)
                {
                    return _UndoRedoer.CanUndo();
                }

                return IsActiveOperationUndoable();
            }
        }
        protected override bool CanRedo
        {
            get
            {
                // Redo follows the same split as CanUndo: DrawVM's steps while an operation is
                // active, otherwise the stack.
                if (!_CAD2DMV.IsActiveUndoableOperation)
                {
                    return _UndoRedoer.CanRedo();
                }

                return IsActiveOperationRedoable();
            }
        }

        protected CAD2DControl _CAD2DMV;
        protected UndoRedoStack _UndoRedoer { get; set; }

        bool IsActiveOperationRedoable()
        {
            return DrawVM.CanActiveOperationRedo;
        }

        bool IsActiveOperationUndoable()
        {
            return DrawVM.CanActiveOperationUndo;
        }

        /// <summary>
        /// Set by NewEntitiesAddedEvent and cleared by both OnDoneEvent and OnEndEvent.
        /// </summary>
        protected bool HasNewEntities;

        private RelayCommand _MouseMoveCmd;
        public RelayCommand MouseMoveCommand
        {
            get
            {
                // The command is created the first time it is asked for, and the same instance is
                // returned afterwards.
                if (_MouseMoveCmd == null)
                {
                    _MouseMoveCmd = new RelayCommand(p => OnMouseMove(p), p => CanMouseMove(p));
                }

                return _MouseMoveCmd;
            }
        }
        bool CanMouseMove(object parameter)
        {
            return _CAD2DMV != null;
        }
        void OnMouseMove(object parameter)
        {
            // Only a (CADControl, MouseEventArgs) tuple is handled; any other parameter returns
            // without touching the status bar.
            if (!(parameter is Tuple<CADControl, MouseEventArgs>))
            {
                return;
            }

            // While no 2D operation is running, each mouse move refreshes the idle status text;
            // during an operation the active tool keeps the status bar.
            if (_CAD2DMV.Mode2D == CAD2DControl.OperationMode2D.NONE)
            {
                InvokeUpdateStatusBar(this, StatusBarData.Idle);
            }
        }

        #region DELETE, CUT, COPY, PASTE
        /// <summary>
        /// Holds entities added by OnPaste until OnDoneEvent settles them or ClearTransientEntities
        /// removes them from the model on End.
        /// </summary>
        List<Entity> _TransientEntities = new List<Entity>();

        private UndoRedoRelayCommand _DeleteCmd;
        public UndoRedoRelayCommand DeleteUndoRedoCommand
        {
            get
            {
                if (_DeleteCmd == null)
                {
                    _DeleteCmd = new UndoRedoRelayCommand(
                        p => OnDelete(p), p => UnDelete(p), p => ReDelete(p), p=> CanDelete(p)
                        );
                }

                return _DeleteCmd;
            }
        }
        /// <summary>
        /// Delete, cut and copy all need the control, at least one selected entity, and the
        /// geometry tools shown.
        /// </summary>
        bool CanDelete(object parameter)
        {
            return _CAD2DMV != null && AnyEntitiesSelected() && IsGeometryToolVisible == Visibility.Visible;
        }
        void OnDelete(object parameter)
        {
            // The selected entities are collected before DeleteSelected runs, so undo can add back
            // exactly those entities.
            List<Entity> editedEntities = _CAD2DMV.Entities.Where(g => g.Selected).ToList();
            EntitiesVM.DeleteSelected();
            _CAD2DMV.Invalidate();

            InvokeUpdateStatusBar(this, DeleteStatusBar);
            AddUndoableCommand(this, new UndoRedoCommandItem(DeleteUndoRedoCommand, editedEntities));

            _OnDeleteDone?.Invoke(this, null);
        }
        void UnDelete(object parameter)
        {
            // The undo and redo handlers expect an entity collection, such as the list stored in
            // the command item; any other parameter shows an error box and changes nothing.
            if (!(parameter is IEnumerable<Entity>))
            {
                DXMessageBox.Show("Undo: ",
                             "Incorrect usage. ", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            EntitiesVM.AddRange(parameter as IEnumerable<Entity>);
            _CAD2DMV.Invalidate();
            _OnEditDone?.Invoke(this, "UnDelete");
        }
        void ReDelete(object parameter)
        {
            if (!(parameter is IEnumerable<Entity>))
            {
                DXMessageBox.Show("Redo",
                             "Incorrect usage. ", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Redo of a delete passes true to RemoveRange, unlike the cut and paste handlers, and
            // then calls EntitiesVM.RedoDone.
            EntitiesVM.RemoveRange(parameter as IEnumerable<Entity>, true);
            EntitiesVM.RedoDone();
            _CAD2DMV.Invalidate();
            _OnDeleteDone?.Invoke(this, null);
        }


        private UndoRedoRelayCommand _CutCmd;
        public UndoRedoRelayCommand CutUndoRedoCommand
        {
            get
            {
                if (_CutCmd == null)
                {
                    _CutCmd = new UndoRedoRelayCommand(
                        p => OnCut(p), p => UnCut(p), p => ReCut(p), CanCut
                        );
                }

                return _CutCmd;
            }
        }
        bool CanCut(object parameter)
        {
            return _CAD2DMV != null && AnyEntitiesSelected() && IsGeometryToolVisible == Visibility.Visible;
        }

        /// <summary>
        /// Shared by cut and copy, so it holds whichever of the two ran last; CanPaste enables
        /// Paste only when it is non-empty.
        /// </summary>
        IList<devDept.Eyeshot.Entities.Entity> _CutOrCopySelection;
        void OnCut(object parameter)
        {
            // The selection is captured before CutSelection runs, so the undo record holds the
            // entities that were cut.
            _CutOrCopySelection = _CAD2DMV.Entities.Where(g => g.Selected).ToList();
            EntitiesVM.CutSelection();
            _CAD2DMV.Invalidate();

            InvokeUpdateStatusBar(this, CutStatusBar);
            AddUndoableCommand(this, new UndoRedoCommandItem(CutUndoRedoCommand, _CutOrCopySelection));
            _OnEditDone?.Invoke(this, "OnCut");
        }
        void UnCut(object parameter)
        {
            if (!(parameter is IEnumerable<Entity>))
            {
                DXMessageBox.Show("Undo: ",
                             "Incorrect usage. ", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            EntitiesVM.AddRange(parameter as IEnumerable<Entity>);
            _CAD2DMV.Invalidate();
            _OnEditDone?.Invoke(this, "UnCut");
        }
        void ReCut(object parameter)
        {
            if (!(parameter is IEnumerable<Entity>))
            {
                DXMessageBox.Show("Redo",
                             "Incorrect usage. ", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Redoing a cut removes the recorded entities again, passing false to RemoveRange.
            EntitiesVM.RemoveRange(parameter as IEnumerable<Entity>, false);
            _CAD2DMV.Invalidate();
            _OnEditDone?.Invoke(this, "ReCut");
        }



        private UndoRedoRelayCommand _CopyCmd;
        public UndoRedoRelayCommand CopyUndoRedoCommand
        {
            get
            {
                if (_CopyCmd == null)
                {
                    _CopyCmd = new UndoRedoRelayCommand(
                        p => OnCopy(p), p => UnCopy(p), p => ReCopy(p), CanCopy
                        );
                }

                return _CopyCmd;
            }
        }
        bool CanCopy(object parameter)
        {
            return _CAD2DMV != null && AnyEntitiesSelected() && IsGeometryToolVisible == Visibility.Visible;
        }

        void OnCopy(object parameter)
        {
            _CutOrCopySelection = _CAD2DMV.Entities.Where(g => g.Selected).ToList();
            EntitiesVM.CopySelection();
            _CAD2DMV.Invalidate();

            InvokeUpdateStatusBar(this, CopyStatusBar);
            AddUndoableCommand(this, new UndoRedoCommandItem(CopyUndoRedoCommand, _CutOrCopySelection));
            _OnEditDone?.Invoke(this, "OnCopy");
        }
        void UnCopy(object parameter)
        {
            if (!(parameter is IEnumerable<Entity>))
            {
                DXMessageBox.Show("Undo: ",
                             "Incorrect usage. ", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Undoing a copy only clears the selection, and the entity list is left as it is.
            EntitiesVM.ClearSelection();
            _CAD2DMV.Invalidate();
            _OnEditDone?.Invoke(this, "UnCopy");
        }
        void ReCopy(object parameter)
        {
            if (!(parameter is IEnumerable<Entity>))
            {
                DXMessageBox.Show("Redo",
                             "Incorrect usage. ", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Each recorded entity is marked selected first, so CopySelection on the control's
            // entity list copies the same set again.
            foreach (Entity entity in (parameter as IEnumerable<Entity>))
            {
                entity.Selected = true;
            }
            _CAD2DMV.Entities.CopySelection();
            _CAD2DMV.Invalidate();
            _OnEditDone?.Invoke(this, "ReCopy");
        }

        private UndoRedoRelayCommand _PasteCmd;
        public UndoRedoRelayCommand PasteUndoRedoCommand
        {
            get
            {
                if (_PasteCmd == null)
                {
                    _PasteCmd = new UndoRedoRelayCommand(
                        p => OnPaste(p), p => UnPaste(p), p => RePaste(p), CanPaste
                        );
                }

                return _PasteCmd;
            }
        }
        bool CanPaste(object parameter)
        {
            // Besides the control and geometry tools, Paste needs a prior cut or copy in this view
            // model that captured at least one entity.
            return _CAD2DMV != null && _CutOrCopySelection != null && _CutOrCopySelection.Any() && IsGeometryToolVisible == Visibility.Visible;
        }

        void OnPaste(object parameter)
        {
            // The new entities are found by comparing counts, which works because Paste appends
            // them to the end of the list. For example, 10 entities before and 13 after gives
            // GetRange(10, 3), the entities at indices 10 to 12; if nothing is added the range is
            // empty.
            int entCountBeforePaste = _CAD2DMV.Entities.Count();

            EntitiesVM.Paste();
            _CAD2DMV.Invalidate();

            int entCountAfterPaste = _CAD2DMV.Entities.Count();

            List<Entity> newEntities = new List<Entity>(_CAD2DMV.Entities.ToList().GetRange(entCountBeforePaste, entCountAfterPaste - entCountBeforePaste));
            // Pasted entities are tracked as transient so that ClearTransientEntities removes them
            // when the action is cancelled, unless a Done has settled them by then.
            _TransientEntities.AddRange(newEntities);

            foreach (Entity entity in newEntities)
            {
                // Each pasted entity has its EntityData cleared, so it carries none of the data
                // attached to the entity it was copied from.
                entity.EntityData = null;
            }

            InvokeUpdateStatusBar(this, PasteStatusBar);
            AddUndoableCommand(this, new UndoRedoCommandItem(PasteUndoRedoCommand, newEntities));

            // Only the pasted entities are left selected, so the move command started next acts on
            // them alone.
            EntitiesVM.ClearSelection();
            foreach (Entity entity in newEntities)
            {
                entity.Selected = true;
            }



            EditVM.MoveCommand.Execute(null);


            // The first vertex of the first pasted entity becomes the move's base point; the guard
            // skips this when nothing was pasted or that entity has no vertices. A clone is
            // passed, so the active point is a separate object from the entity's vertex.
            if (newEntities.Any() && newEntities.First().Vertices.Any())
            {
                _CAD2DMV.AddActivePoint(newEntities.First().Vertices.First().Clone() as Point3D);
            }
        }
        void UnPaste(object parameter)
        {
            if (!(parameter is IEnumerable<Entity>))
            {
                DXMessageBox.Show("Undo: ",
                             "Incorrect usage. ", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Undoing a paste removes the pasted entities, and redo adds the same instances back.
            EntitiesVM.RemoveRange(parameter as IEnumerable<Entity>, false);
            _CAD2DMV.Invalidate();
            _OnEditDone?.Invoke(this, "UnPaste");
        }
        void RePaste(object parameter)
        {
            if (!(parameter is IEnumerable<Entity>))
            {
                DXMessageBox.Show("Redo",
                             "Incorrect usage. ", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            EntitiesVM.AddRange(parameter as IEnumerable<Entity>);
            _CAD2DMV.Invalidate();
            _OnEditDone?.Invoke(this, "RePaste");
        }
        #endregion

        #region UNDO REDO
        public virtual void ClearUndoRedo()
        {
            _UndoRedoer.Clear();
        }

        void OnUndo(object sender, object e)
        {
            // Returns early when the stack is empty, so the status bar and the _OnEditDone
            // subscribers only see undos that actually run.
            if (!_UndoRedoer.CanUndo())
            {
                return;
            }

            // The status bar shows "Undo" before the stack runs the stored command's undo step.
            InvokeUpdateStatusBar(this, UndoStatusBar);
            _UndoRedoer.Undo();
            _OnEditDone?.Invoke(this, "OnUndo");
        }

        void OnRedo(object sender, object e)
        {
            if (!_UndoRedoer.CanRedo())
            {
                return;
            }

            InvokeUpdateStatusBar(this, RedoStatusBar);
            _UndoRedoer.Redo();
            _OnEditDone?.Invoke(this, "OnRedo");
        }

        protected void AddUndoableCommand(object sender, UndoRedoCommandItem e)
        {
            // Every undoable step from this class and its child tools comes through here.
            _UndoRedoer.Add(e);
        }
        #endregion

        #region OBSERVERS
        protected virtual void OnDoneEvent(object sender, object e)
        {
            // A path selection still in progress is ended first, before the action itself ends.
            if (_CAD2DMV.IsPathSelection)
            {
                _CAD2DMV.EndPathSelection();
            }

            //get currrent draw mode and after stopping draw with escape catch last used draw mode to enable repeat last draw on right mouse button
            CAD2DControl.DrawMode mode = _CAD2DMV.GetDrawMode();
            _CAD2DMV.EndAction();

            // After the action ends, entity listeners and the selection state are reset, and
            // transient draw entities and the close-curve menu item are removed.
            HasNewEntities = false;

            EntitiesVM.ClearCollectionChangedListeners();
            EntitiesVM.ClearEditEntityListeners();

            SelectionVM.RestoreSelectionState();

            DrawVM.ClearTransientEntities();
            ContextMenu.RemoveItem(DrawVM.CloseICurveContextMenuItem);
            // A completed action settles pasted entities, so they stay in the model.
            _TransientEntities.Clear();


            InvokeUpdateStatusBar(this, StatusBarData.Idle);

            // Continuous drawing restarts only the polyline and curve tools; every other draw mode
            // simply ends.
            if (DrawVM.IsContinuousDraw)
            {
                if (mode == CAD2DControl.DrawMode.POLYLINE)
                {
                    DrawVM.PolyLineCommand.Execute(null);
                }
                else if (mode == CAD2DControl.DrawMode.CURVE)
                {
                    DrawVM.CurveCommand.Execute(null);
                }
            }
        }

        protected virtual void OnEndEvent(object sender, object e)
        {
            // Previous command data is cleared first; if the action has already produced entities,
            // it is finished through DoneCommand before the cleanup below.
            _CAD2DMV.ClearAllPreviousCommandData();

            if (HasNewEntities)
            {
                DoneCommand.Execute(this);
                HasNewEntities = false;
            }

            EntitiesVM.ClearCollectionChangedListeners();
            EntitiesVM.ClearEditEntityListeners();

            SelectionVM.RestoreSelectionState();
            DrawVM.ClearTransientEntities();
            ContextMenu.RemoveItem(DrawVM.CloseICurveContextMenuItem);
            // Any pasted entities not settled by a Done are taken out of the model here, which
            // makes cancelling a paste-and-move undo the paste.
            ClearTransientEntities();

            InvokeUpdateStatusBar(this, StatusBarData.Idle);

            // The snap tolerance is recomputed on each End.
            SnappingVM.UpdateSnapTol();
        }

        void ClearTransientEntities()
        {
            // Passes false to RemoveRange, the same flag the undo of a paste uses, then empties
            // the list so the same entities are not removed twice.
            EntitiesVM.RemoveRange(_TransientEntities, false);
            _TransientEntities.Clear();
        }
        #endregion

        #region STATUSBAR
        /// <summary>
        /// These status bar entries carry only a caption: the remaining text is empty and the unit
        /// is UNITLESS.
        /// </summary>
        private StatusBarData UndoStatusBar = new StatusBarData("Undo", String.Empty, string.Empty, null, Unit.UnitType.UNITLESS, null, null);
        private StatusBarData RedoStatusBar = new StatusBarData("Redo", String.Empty, string.Empty, null, Unit.UnitType.UNITLESS, null, null);

        private StatusBarData CopyStatusBar = new StatusBarData("Copy", String.Empty, string.Empty, null, Unit.UnitType.UNITLESS, null, null);
        private StatusBarData PasteStatusBar = new StatusBarData("Paste", String.Empty, string.Empty, null, Unit.UnitType.UNITLESS, null, null);
        private StatusBarData CutStatusBar = new StatusBarData("Cut", String.Empty, string.Empty, null, Unit.UnitType.UNITLESS, null, null);
        private StatusBarData DeleteStatusBar = new StatusBarData("Delete", String.Empty, string.Empty, null, Unit.UnitType.UNITLESS, null, null);
        #endregion


        #region GEOMETRY TOOLS
        /// <summary>
        /// The default value of Visibility is Visible, so the geometry tools count as visible until
        /// the property is first set otherwise.
        /// </summary>
        Visibility _IsGeometryToolVisible;
        public Visibility IsGeometryToolVisible
        {
            get
            {
                return _IsGeometryToolVisible;

            }
            set
            {
                // Only a real change updates state and raises PropertyChanged; edit in the status
                // bar and import in file IO are enabled only while the tools are Visible, and
                // Delete, Cut, Copy and Paste check this same value.
                if (_IsGeometryToolVisible != value)
                {
                    _IsGeometryToolVisible = value;
                    StatusVM.IsEditEnabled = _IsGeometryToolVisible == Visibility.Visible;
                    FileIOVM.IsImportEnabled = _IsGeometryToolVisible == Visibility.Visible; 
                    RaisePropertyChanged("IsGeometryToolVisible");
                }
            }
        }
        #endregion
    }
}

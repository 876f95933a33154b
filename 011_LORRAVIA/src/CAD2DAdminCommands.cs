/*
 * Supplies the 2D workspace's admin commands. Undo and redo come at two levels: the project's
 * ActionManager, and the current in-progress event of the active document's view context. The
 * context-menu Done and Cancel commands act on that event when there is one and otherwise fall
 * back to the base behaviour. Commands are created lazily and cached in fields. The project
 * settings dialog writes its edited stage list back to the project only when it closes with a
 * positive result.
 */
using System.Windows;
using System.Windows.Input;

namespace LORRAVIA
{
    public class CAD2DAdminCommands : AdminCommands
    {
        public CAD2DAdminCommands(Workspace ws) : base(ws)
        {
        }

        /// <summary>
        /// Opens the grouped property window for the project's settings as a modal dialog. On a
        /// positive close, it rebuilds the project's stage list from the stages control inside that
        /// window.
        /// </summary>
        protected override void ExecProjectSettings(Project proj)
        {
            // we're going to want the multi-group screen
            // also we're going to want the stages property
            // using generating property list
            GroupedPropertyWindow projectSettingsWindow = new GroupedPropertyWindow(Application.Current.MainWindow, proj as ICAD2DStagedProject, proj?.Units, (proj as CAD2DProject).ProjectSettings, "Project Settings", false, false, true, false, 600d, 400d);
            // The handler is attached before ShowDialog, which blocks until the window closes, so
            // the stage update runs while the dialog is closing.
            projectSettingsWindow.Closing += (sender, args) =>
            {
                if (projectSettingsWindow.ModelessResult)
                {
                    if (projectSettingsWindow.userControlLookup.ContainsKey("LORRAVIA.StagesUserControl"))
                    {
                        if (projectSettingsWindow.userControlLookup["LORRAVIA.StagesUserControl"].Item1 is StagesUserControl stageUserControl)
                        {
                            System.Collections.Generic.List<Stage> newStages = new System.Collections.Generic.List<Stage>();
                            // Stages are collected in the order the control's wrappers hold them,
                            // and that order is the one passed to UpdateStages.
                            foreach (StageWrapper stage in stageUserControl?.wrapped_stages)
                            {
                                newStages.Add(stage.stage_);
                            }
                            (proj as ICAD2DStagedProject)?.UpdateStages(newStages);
                        }
                    }
                }
            };
            projectSettingsWindow.ShowDialog();
        }

        private RelayCommand _UndoEventActionCommand;
        public ICommand UndoEventActionCommand
        {
            // The RelayCommand is made on first access and reused afterwards, with execute and
            // can-execute routed to the methods below.
            get { return _UndoEventActionCommand ?? (_UndoEventActionCommand = new RelayCommand(p => { OnUndoEventActionCommand(p); }, p => { return CanUndoEventActionCommand(p); })); }
        }

        /// <summary>
        /// Enabled only when the active document has a current event that reports an undo step. A
        /// null anywhere in the chain leaves result null, which compares unequal to true.
        /// </summary>
        protected bool CanUndoEventActionCommand(object parameter)
        {
            bool? result = false;
            if (GetCommandParameterActiveObject(true, parameter, out CAD2DDocumentViewModel docVM))
            {
                result = docVM?.CADProjectViewContext?.getCurrentEvent()?.IsAnyUndo();
            }
            return result == true;
        }

        /// <summary>
        /// This undoes within the current event, separate from the project-level OnUndo, which goes
        /// through ActionManager.
        /// </summary>
        protected void OnUndoEventActionCommand(object parameter)
        {
            if (!GetCommandParameterSenderAndActiveObject(false, parameter, out IUICommandWidget sender, out CAD2DDocumentViewModel docVM))
            {
                return;
            }

            docVM?.CADProjectViewContext?.getCurrentEvent()?.Undo();
        }

        private RelayCommand _RedoEventActionCommand;
        public ICommand RedoEventActionCommand
        {
            get { return _RedoEventActionCommand ?? (_RedoEventActionCommand = new RelayCommand(p => { OnRedoEventActionCommand(p); }, p => { return CanRedoEventActionCommand(p); })); }
        }

        /// <summary>
        /// Mirrors CanUndoEventActionCommand, but asks the current event for a redo step.
        /// </summary>
        protected bool CanRedoEventActionCommand(object parameter)
        {
            bool? result = false;
            if (GetCommandParameterActiveObject(true, parameter, out CAD2DDocumentViewModel docVM))
            {
                result = docVM?.CADProjectViewContext?.getCurrentEvent()?.IsAnyRedo();
            }
            return result == true;
        }

        protected void OnRedoEventActionCommand(object parameter)
        {
            if (!GetCommandParameterSenderAndActiveObject(false, parameter, out IUICommandWidget sender, out CAD2DDocumentViewModel docVM))
            {
                return;
            }

            docVM?.CADProjectViewContext?.getCurrentEvent()?.Redo();
        }

        private RelayCommand _printPreviewBatchCommand;

        public ICommand PrintPreviewBatchCommand
        {
            // Cached the same way as the undo and redo commands, with enablement checked by
            // CanPrintPreview.
            get { return _printPreviewBatchCommand ?? (_printPreviewBatchCommand = new RelayCommand(p =>
            {
                OnPrintPreviewBatch(p);
            }, p => { return CanPrintPreview(p); })); }
        }

        private bool CanPrintPreview(object parameter)
        {
            // Enablement depends only on the parameter being valid for operating on the active
            // object.
            return AssertValidCommandParameter(parameter, UICommandParameterType.OperateOnActiveObject);
        }

        private void OnPrintPreviewBatch(object parameter)
        {
            (WorkspaceContext as CAD2DWorkspace).PrintPreviewBatch();
        }

        protected override bool CanUndo(object p)
        {
            // The project-level ActionManager is queried only if an active CAD2DProject was
            // resolved, because && stops at the first false.
            return GetCommandParameterActiveObject(true, p, out CAD2DProject proj) && proj.ActionManager.AnyToUndo;
        }

        protected override void OnUndo(object p)
        {
            GetCommandParameterActiveObject(false, p, out CAD2DProject proj);
            proj.ActionManager.Undo();
        }

        protected override bool CanRedo(object p)
        {
            return GetCommandParameterActiveObject(true, p, out CAD2DProject proj) && proj.ActionManager.AnyToRedo;
        }

        protected override void OnRedo(object p)
        {
            GetCommandParameterActiveObject(false, p, out CAD2DProject proj);
            proj.ActionManager.Redo();
        }

        /// <summary>
        /// Undoes steps until the entry with the ID carried by the chosen list item. Any command
        /// model without an ID throws ArgumentException.
        /// </summary>
        protected override void OnUndoFromList(object parameter)
        {
            GetCommandParameterActiveObject(false, parameter, out CAD2DProject proj);
            GetCommandUIModel(parameter, out UICommandModel cmdModel);

            if (!(cmdModel is UICommandModelWithID cmdModelDetailed))
            {
                throw new System.ArgumentException();
            }
            proj.ActionManager.UndoUntil(cmdModelDetailed.IDParam);

        }

        /// <summary>
        /// Same as OnUndoFromList, but redoes steps up to the chosen ID.
        /// </summary>
        protected override void OnRedoFromList(object parameter)
        {
            GetCommandParameterActiveObject(false, parameter, out CAD2DProject proj);
            GetCommandUIModel(parameter, out UICommandModel cmdModel);

            if (!(cmdModel is UICommandModelWithID cmdModelDetailed))
            {
                throw new System.ArgumentException();
            }
            proj.ActionManager.RedoUntil(cmdModelDetailed.IDParam);
        }

        protected override void ExecPrintPreview()
        {
            (WorkspaceContext as CAD2DWorkspace).PrintPreview();
        }

        /// <summary>
        /// The base check is used only when no current event can be reached. If an event exists and
        /// CanComplete returns false, the command is disabled without asking the base.
        /// </summary>
        protected override bool CanDoneContextMenuCommand(object parameter)
        {
            bool? result = false;
            if (GetCommandParameterActiveObject(true, parameter, out CAD2DDocumentViewModel docVM))
            {
                result = docVM?.CADProjectViewContext?.getCurrentEvent()?.CanComplete();
            }
            if (!result.HasValue)
            {
                return base.CanDoneContextMenuCommand(parameter);
            }
            return result == true;
        }

        /// <summary>
        /// The base Done behaviour runs when there is no current event or when CompleteEvent
        /// returns false. A successful completion skips it.
        /// </summary>
        protected override void OnDoneContextMenuCommand(object parameter)
        {
            if (!GetCommandParameterSenderAndActiveObject(false, parameter, out IUICommandWidget sender, out CAD2DDocumentViewModel docVM))
            {
                return;
            }

            bool? operationSuccessful = docVM?.CADProjectViewContext?.getCurrentEvent()?.CompleteEvent();
            if (!operationSuccessful.HasValue || !operationSuccessful.Value)
            {
                base.OnDoneContextMenuCommand(parameter);
            }
        }

        /// <summary>
        /// With a current event, the operation is cancelled and then the event is cleaned up, in
        /// that order. Without one, the base cancel runs instead.
        /// </summary>
        protected override void OnCancelContextMenuCommand(object parameter)
        {
            if (!GetCommandParameterSenderAndActiveObject(false, parameter, out IUICommandWidget sender, out CAD2DDocumentViewModel docVM))
            {
                return;
            }

            if (docVM?.CADProjectViewContext?.getCurrentEvent() != null)
            {
                docVM?.CADProjectViewContext?.getCurrentEvent()?.CancelOperation();
                docVM.CADProjectViewContext?.getCurrentEvent()?.Cleanup();
            }
            else
            {
                base.OnCancelContextMenuCommand(parameter);
            }
        }
    }
}

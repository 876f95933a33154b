/*
 * Exposes selection-related ICommands for the UI, plus static handlers for 3D selection groups.
 * The 2D commands are created lazily on first access and act on the active document view's
 * CAD2DProjectViewContext, looked up again on each call through Workspace.This. Each CanX method
 * also pushes the current checked state to the bound UI widgets, so the query that enables a
 * button keeps its toggle display up to date. The OnX methods each flip one flag on the view or
 * its active selection mode. The 3D handlers work on the CAD3DProject taken from the command
 * parameter and its GeometryDisplayControl.
 */
using LORRAVIA.UserInterface;
using System.Linq;
using System.Windows.Input;

namespace LORRAVIA
{
    public class SelectionCommands : CommandList
    {
        public SelectionCommands(Workspace ws) : base(ws)
        {
        }

        /// <summary>
        /// Created on first get and then reused, so every binding shares the same RelayCommand
        /// instance.
        /// </summary>
        private RelayCommand _selectOnlyInsideDragSelectionCommand;
        public ICommand SelectOnlyInsideDragSelectionCommand
        {
            get
            {
                if (_selectOnlyInsideDragSelectionCommand == null)
                {
                    _selectOnlyInsideDragSelectionCommand = new RelayCommand(
                        (p) => { OnChangeSelectionPreference(); },
                        (p) => { return CanChangeSelectionPreference(p); });
                }
                return _selectOnlyInsideDragSelectionCommand;
            }
        }

        public bool CanChangeSelectionPreference(object parameter)
        {
            var viewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
            // The single | still evaluates SetCheckedAllPossibleUIModels when
            // GetCommandParameterSender has returned true, so the checked state is refreshed on
            // every query. With no CAD2D context the value passed is null and the command is
            // disabled.
            return (GetCommandParameterSender(true, parameter, out IUICommandWidget commandModel)
                    | SetCheckedAllPossibleUIModels(parameter, commandModel, viewContext?.viewContext.SearchInsideOnly))
                    && viewContext != null;
        }

        public void OnChangeSelectionPreference()
        {
            var viewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;

            // Flips SearchInsideOnly on the inner viewContext without a null check;
            // CanChangeSelectionPreference is what returns false when no CAD2D context is active.
            viewContext.viewContext.SearchInsideOnly = !viewContext.viewContext.SearchInsideOnly;
        }



        private RelayCommand _selectNodesCommand;
        public ICommand SelectNodesCommand
        {
            get
            {
                if (_selectNodesCommand == null)
                {
                    _selectNodesCommand = new RelayCommand(
                        (p) => { OnSelectNodes(); },
                        (p) => { return CanSelectNodes(p); });
                }
                return _selectNodesCommand;
            }
        }
        public bool CanSelectNodes(object parameter)
        {
            // The checked state mirrors whether nodes are being selected. The command is enabled
            // when no event is running, or when the running event is a SelectionBasedEventHandler
            // whose selection is unfinished and which accepts nodes. Any other running event, a
            // missing context or a failed sender lookup disables it, the last without updating the
            // checked state.
            if (GetCommandParameterSender(true, parameter, out IUICommandWidget commandModel))
            {
                var viewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
                if (viewContext != null)
                {
                    SetCheckedAllPossibleUIModels(parameter, commandModel, viewContext.Selection.ActiveSelectionMode.IsSelectingNodes());
                    var currentEvent = viewContext.getCurrentEvent();
                    if (currentEvent == null)
                    {
                        return true;
                    }
                    if (currentEvent is SelectionBasedEventHandler someEvent)
                    {
                        return (!someEvent.IsSelectionComplete() &&
                                someEvent.IsSelectingType(eSelectionMode.SelectNodes));
                    }
                }
            }

            return false;
        }

        public void OnSelectNodes()
        {
            var viewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;

            // Relies on CanSelectNodes having returned false when no CAD2D context is active,
            // since the context is used without a check.
            viewContext.Selection.ActiveSelectionMode.ToggleSelectingNodes();
        }

        private RelayCommand _selectVerticesCommand;
        public ICommand SelectVerticesCommand
        {
            get
            {
                if (_selectVerticesCommand == null)
                {
                    _selectVerticesCommand = new RelayCommand(
                        (p) => { OnSelectVertices(); },
                        (p) => { return CanSelectVertices(p); });
                }
                return _selectVerticesCommand;
            }
        }
        public bool CanSelectVertices(object parameter)
        {
            // Same rules as CanSelectNodes, applied to vertex selection and SelectVertices.
            if (GetCommandParameterSender(true, parameter, out IUICommandWidget commandModel))
            {
                var viewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
                if (viewContext != null)
                {
                    SetCheckedAllPossibleUIModels(parameter, commandModel, viewContext.Selection.ActiveSelectionMode.IsSelectingVertices());
                    var currentEvent = viewContext.getCurrentEvent();
                    if (currentEvent == null)
                    {
                        return true;
                    }
                    if (currentEvent is SelectionBasedEventHandler someEvent)
                    {
                        return (!someEvent.IsSelectionComplete() &&
                                someEvent.IsSelectingType(eSelectionMode.SelectVertices));
                    }
                }
            }

            return false;
        }

        public void OnSelectVertices()
        {
            var viewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;

            // Relies on CanSelectVertices having returned false when no CAD2D context is active,
            // since the context is used without a check.
            viewContext.Selection.ActiveSelectionMode.ToggleSelectingVertices();
        }

        private RelayCommand _selectSegmentsCommand;
        public ICommand SelectSegmentsCommand
        {
            get
            {
                if (_selectSegmentsCommand == null)
                {
                    _selectSegmentsCommand = new RelayCommand(
                        (p) => { OnSelectSegments(); },
                        (p) => { return CanSelectSegments(p); });
                }
                return _selectSegmentsCommand;
            }
        }
        public bool CanSelectSegments(object parameter)
        {
            // Same rules as CanSelectNodes, applied to segment selection and SelectSegments.
            if (GetCommandParameterSender(true, parameter, out IUICommandWidget commandModel))
            {
                var viewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
                if (viewContext != null)
                {
                    SetCheckedAllPossibleUIModels(parameter, commandModel, viewContext.Selection.ActiveSelectionMode.IsSelectingSegments());
                    var currentEvent = viewContext.getCurrentEvent();
                    if (currentEvent == null)
                    {
                        return true;
                    }
                    if (currentEvent is SelectionBasedEventHandler someEvent)
                    {
                        return (!someEvent.IsSelectionComplete() &&
                                someEvent.IsSelectingType(eSelectionMode.SelectSegments));
                    }
                }
            }

            return false;
        }

        public void OnSelectSegments()
        {
            var viewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;

            // Relies on CanSelectSegments having returned false when no CAD2D context is active,
            // since the context is used without a check.
            viewContext.Selection.ActiveSelectionMode.ToggleSelectingSegments();
        }

        #region Selection groups (3D)

        /// <summary>
        /// The stored selection groups of a 3D project can be edited when it has any.
        /// </summary>
        public static bool can_edit_selection_groups(object parameter)
        {
            // If GeomGraph or its display control is null, the comparison becomes null > 0, which
            // is false, so the command is disabled instead of throwing.
            return GetCommandParameterActiveObject(false, parameter, out CAD3DProject proj)
                && proj.GeomGraph?.GeometryDisplayControl?.selection_group_ids.Length > 0;
        }

        /// <summary>
        /// Opens the selection groups dialog. Its edits are made on copies; on OK the groups
        /// removed there are removed from the project and the renamed ones take their new names.
        /// </summary>
        public static void edit_selection_groups(object parameter)
        {
            if (!GetCommandParameterActiveObject(false, parameter, out CAD3DProject proj))
                return;

            var activePieces = proj.GeomGraph.GeometryDisplayControl;
            var viewModel = new LORRAVIA.ViewModel.SelectionGroupsEditWindowViewModel(proj);
            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(viewModel);
            if (!viewModel.DialogResult)
                return;

            // Maps each group the dialog kept to its possibly edited name; duplicate groupIDs in
            // the dialog result would make ToDictionary throw.
            var kept = viewModel.selection_groups.ToDictionary(w => w.groupID, w => w.groupName);
            // Walks the project's groups, not the dialog's: an id present in the dialog result is
            // renamed and any other is removed, while dialog entries with no matching project id
            // have no effect.
            foreach (string id in activePieces.selection_group_ids)
            {
                var group = activePieces.selection_group_by_id(id);
                if (kept.TryGetValue(id, out string name))
                    group.name = name;
                else
                    activePieces.remove_selection(group);
            }
        }

        /// <summary>
        /// The current selection of a 3D project can be stored as a group when something is
        /// selected.
        /// </summary>
        public static bool can_add_selection_groups(object parameter)
        {
            // A missing GeomGraph or display control makes the comparison false, so nothing is
            // added without both.
            return GetCommandParameterActiveObject(false, parameter, out CAD3DProject proj)
                && proj.GeomGraph?.GeometryDisplayControl?.SelectedGeometry.Count > 0;
        }

        /// <summary>
        /// Stores the current selection as a new group, under a name the user gives (by default
        /// "Selection Group N", N one more than the number of groups). Cancelling stores nothing.
        /// </summary>
        public static void add_selection_groups(object parameter)
        {
            if (!GetCommandParameterActiveObject(false, parameter, out CAD3DProject proj))
                return;

            var activePieces = proj.GeomGraph.GeometryDisplayControl;
            // The default name counts existing groups: with two groups stored, the popup offers
            // "Selection Group 3".
            var popup = new EditTextPopup(RFCApp.CurrentRFCApp.MainWindow, "Selection Group " + (activePieces.selection_group_ids.Length + 1), "Add Selection Group");
            popup.ShowDialog();
            // Cancelling, or confirming an empty or whitespace-only name, leaves the project
            // unchanged.
            if (!popup.ModelessResult || string.IsNullOrWhiteSpace(popup.new_ent_name))
                return;

            // The group is created first to get its id, then filled with a ToList copy of the
            // current selection rather than the live collection.
            string id = activePieces.add_selection_group(popup.new_ent_name);
            activePieces.save_selection(id, activePieces.SelectedGeometry.ToList(), false);
        }

        #endregion
    }
}

using System.Windows.Input;

namespace LORRAVIA
{
    public class SelectionCommands : CommandList
    {
        public SelectionCommands(Workspace ws) : base(ws)
        {
        }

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
            // The non-short-circuiting | makes SetCheckedAllPossibleUIModels run every time, so
            // the check state stays in sync whatever the sender result.
            return GetCommandParameterSender(true, parameter, out IUICommandWidget commandModel)
                    | SetCheckedAllPossibleUIModels(parameter, commandModel, viewContext?.viewContext.SearchInsideOnly);
        }

        public void OnChangeSelectionPreference()
        {
            var viewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;

            // Assumes an active 2D view; with none, viewContext is null and this throws.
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
        /// <summary>
        /// Enabled with no event running, or while a selection-based event still collecting accepts
        /// nodes. The check state is refreshed before anything is returned.
        /// </summary>
        public bool CanSelectNodes(object parameter)
        {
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
                    // Any other kind of running event disables this mode switch.
                    if (currentEvent is SelectionBasedEventHandler someEvent)
                    {
                        return (!someEvent.IsSelectionComplete() &&
                                someEvent.IsSelectingType(eSelectionMode.Nodes));
                    }
                }
            }

            return false;
        }

        public void OnSelectNodes()
        {
            var viewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;

            // Assumes an active 2D view exists; the command's enabled check is expected to prevent
            // calls without one.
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
        /// <summary>
        /// Same rules as CanSelectNodes, for vertices.
        /// </summary>
        public bool CanSelectVertices(object parameter)
        {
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
                                someEvent.IsSelectingType(eSelectionMode.Vertices));
                    }
                }
            }

            return false;
        }

        public void OnSelectVertices()
        {
            var viewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;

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
        /// <summary>
        /// Same rules as CanSelectNodes, for segments.
        /// </summary>
        public bool CanSelectSegments(object parameter)
        {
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
                                someEvent.IsSelectingType(eSelectionMode.Segments));
                    }
                }
            }

            return false;
        }

        public void OnSelectSegments()
        {
            var viewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;

            viewContext.Selection.ActiveSelectionMode.ToggleSelectingSegments();
        }
    }
}

using System.Collections.Generic;
using System.Windows.Input;

namespace LORRAVIA
{
    /// <summary>
    /// A document view of a project, shown as a document tab of the main window. Several views can
    /// show the same project; each has its own project view context.
    /// </summary>
    public abstract class DocumentViewModel : PropertyChangedRaiser
    {
        protected DocumentViewModel(Workspace workspace, Project project, string title)
        {
            WorkspaceContext = workspace;
            Proj = project;
            _title = title;
            DefaultToolbarVisibility = new Dictionary<string, bool>();
        }

        /// <summary>
        /// The workspace the view belongs to.
        /// </summary>
        public Workspace WorkspaceContext { get; private set; }

        /// <summary>
        /// The project the view shows.
        /// </summary>
        public Project Proj { get; private set; }

        private ProjectViewContext _projectViewContext;
        /// <summary>
        /// What this view shows of its project.
        /// </summary>
        public ProjectViewContext ProjectViewContext
        {
            get { return _projectViewContext; }
            protected set
            {
                if (_projectViewContext != value)
                {
                    var old = _projectViewContext;
                    _projectViewContext = value;
                    RaisePropertyChanged(nameof(ProjectViewContext), old, value);
                }
            }
        }

        private string _title;
        /// <summary>
        /// The caption of the document tab.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _set_field_and_notify_if_changed(ref _title, value); }
        }

        /// <summary>
        /// Whether a toolbar (by name) shows while no view mode says otherwise.
        /// </summary>
        public Dictionary<string, bool> DefaultToolbarVisibility { get; private set; }

        private RelayCommand _closeCommand;
        /// <summary>
        /// Closes this view in its workspace.
        /// </summary>
        public ICommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new RelayCommand(p => WorkspaceContext?.CloseDocumentView(this))); }
        }

        /// <summary>
        /// Unhooks the view from its project before it is dropped.
        /// </summary>
        public virtual void DetachListeners()
        {
        }

        /// <summary>
        /// Handles a line typed into the console while this view is active; returns the feedback
        /// to show.
        /// </summary>
        public virtual string OnConsoleEntry(object sender, ConsoleEntryEventArgs args)
        {
            return "";
        }
    }
}

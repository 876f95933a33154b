using System;
using System.Windows;
using System.Windows.Input;

namespace LORRAVIA
{
    /// <summary>
    /// Opening and saving projects. Each program writes its own project file, so it supplies the
    /// file filter and the writer; the steps around them (choosing the file, post-processing,
    /// marking the project saved) are here.
    /// </summary>
    public abstract class PersistenceCommands : CommandList
    {
        private RelayCommand _openCommand, _saveCommand, _saveAsCommand;

        protected PersistenceCommands(Workspace ws) : base(ws)
        {
        }

        /// <summary>
        /// Opens a project file the user picks; a file that fails to open is reported.
        /// </summary>
        public ICommand OpenCommand => _openCommand ?? (_openCommand = new RelayCommand(p =>
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = ProjectFileFilter };
            if (dlg.ShowDialog() == true && !WorkspaceContext.OpenProject(dlg.FileName))
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, "Failed to open " + dlg.FileName);
            }
        }));

        /// <summary>
        /// Saves the active project to its file (Save As when it has none).
        /// </summary>
        public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new RelayCommand(p => Save(WorkspaceContext, WorkspaceContext.ActiveProject, false, false), p => WorkspaceContext.ActiveProject != null));

        /// <summary>
        /// Saves the active project to a file the user picks.
        /// </summary>
        public ICommand SaveAsCommand => _saveAsCommand ?? (_saveAsCommand = new RelayCommand(p => Save(WorkspaceContext, WorkspaceContext.ActiveProject, true, false), p => WorkspaceContext.ActiveProject != null));

        /// <summary>
        /// The open and save dialog filter of the program's project files.
        /// </summary>
        protected abstract string ProjectFileFilter { get; }

        /// <summary>
        /// Writes the project to the file; optimizeForFileSize asks for the smallest file.
        /// </summary>
        protected abstract bool SaveProject(Project project, string location, bool optimizeForFileSize, out string log);

        /// <summary>
        /// Saves the project to its file, or to a file the user picks when saveAs is set or the
        /// project has none yet. True when the project was saved; a failure is shown to the user.
        /// </summary>
        public bool Save(Workspace workspace, Project project, bool saveAs, bool optimizeForFileSize)
        {
            if (project == null)
            {
                return false;
            }

            string location = project.Location;
            if (saveAs || project.IsNewNoLocation || string.IsNullOrEmpty(location))
            {
                var dlg = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = ProjectFileFilter,
                    AddExtension = true,
                    FileName = project.Title ?? "",
                };
                if (dlg.ShowDialog() != true)
                {
                    return false;
                }
                location = dlg.FileName;
            }

            // The program writers put the files kept beside the project file (results, compute
            // flags) at project.Location, so the project takes its new location before it is
            // written, and gets its old one back when the write fails.
            string oldLocation = project.Location;
            bool wasNewNoLocation = project.IsNewNoLocation;
            project.Location = location;
            if (!SaveProject(project, location, optimizeForFileSize, out string log))
            {
                project.Location = oldLocation;
                project.IsNewNoLocation = wasNewNoLocation;
                System.Windows.MessageBox.Show(Application.Current?.MainWindow, "Error saving " + location + (string.IsNullOrEmpty(log) ? "" : Environment.NewLine + Environment.NewLine + log));
                return false;
            }
            // The workspace keeps each open project under its location: from now on the new one.
            if (oldLocation != project.Location && workspace.ProjectsViews.TryGetValue(oldLocation ?? "", out var views) && views.Item1 == project)
            {
                workspace.ProjectsViews.Remove(oldLocation ?? "");
                workspace.ProjectsViews[project.Location] = views;
            }

            var (success, message) = project.SavePostProcess(oldLocation, location);
            if (!success)
            {
                System.Windows.MessageBox.Show(Application.Current?.MainWindow, message);
                return false;
            }
            project.LastFileSaveTime = DateTime.Now;
            project.notifyAfterSave();
            return true;
        }
    }
}

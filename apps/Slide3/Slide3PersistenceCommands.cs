using System.Windows;
using System.Windows.Input;
using LORRAVIA;
using Slide3.IO;

namespace Slide3
{
    /// <summary>
    /// New, Open, Save and Save As of Slide3 projects.
    /// </summary>
    public class Slide3PersistenceCommands : PersistenceCommands
    {
        private int _newCount;
        private RelayCommand _newCommand, _openCommand, _saveCommand, _saveAsCommand;

        public Slide3PersistenceCommands(Workspace ws) : base(ws)
        {
        }

        protected override string ProjectFileFilter => "Slide3 files (*." + PersisterConstants.Slide_PROJECT_EXTENSION + ")|*." + PersisterConstants.Slide_PROJECT_EXTENSION;

        protected override bool SaveProject(Project project, string location, bool optimizeForFileSize, out string log)
        {
            (bool saved, string message) = FileIOV2.save_overwrite(location, (SlideProject)project);
            log = message;
            return saved;
        }

        /// <summary>
        /// A new project with one stage and the default properties, not yet saved to a file.
        /// </summary>
        public ICommand NewCommand => _newCommand ?? (_newCommand = new RelayCommand(p =>
        {
            string name = "Project" + (++_newCount);
            var project = new SlideProject(name, true, true, new LORRAVIAProgressWindowHandler(), name);
            project.Title = name;
            WorkspaceContext.AddProject(project);
        }));

        public ICommand OpenCommand => _openCommand ?? (_openCommand = new RelayCommand(p =>
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = ProjectFileFilter };
            if (dlg.ShowDialog() == true && !WorkspaceContext.OpenProject(dlg.FileName))
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, "Failed to open " + dlg.FileName);
            }
        }));

        public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new RelayCommand(p => Save(WorkspaceContext, WorkspaceContext.ActiveProject, false, false), p => WorkspaceContext.ActiveProject != null));

        public ICommand SaveAsCommand => _saveAsCommand ?? (_saveAsCommand = new RelayCommand(p => Save(WorkspaceContext, WorkspaceContext.ActiveProject, true, false), p => WorkspaceContext.ActiveProject != null));
    }
}

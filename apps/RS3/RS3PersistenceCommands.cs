using System.Windows.Input;
using LORRAVIA;
using RS3.IO;

namespace RS3
{
    /// <summary>
    /// New, Open, Save and Save As of RS3 projects.
    /// </summary>
    public class RS3PersistenceCommands : PersistenceCommands
    {
        private int _newCount;
        private RelayCommand _newCommand;

        public RS3PersistenceCommands(Workspace ws) : base(ws)
        {
        }

        protected override string ProjectFileFilter => "RS3 files (*." + PersisterConstants.RS3_3_ARCHIVE_EXTENSION + ")|*." + PersisterConstants.RS3_3_ARCHIVE_EXTENSION;

        protected override bool SaveProject(Project project, string location, bool optimizeForFileSize, out string log)
        {
            (bool saved, string message) = FileIO.save_overwrite(location, (RS3Project)project);
            log = message;
            return saved;
        }

        /// <summary>
        /// A new project with one stage and the default properties, not yet saved to a file.
        /// </summary>
        public ICommand NewCommand => _newCommand ?? (_newCommand = new RelayCommand(p =>
        {
            string name = "Project" + (++_newCount);
            var project = new RS3Project(name, true, true, new LORRAVIAProgressWindowHandler(), name);
            project.Title = name;
            WorkspaceContext.AddProject(project);
        }));
    }
}

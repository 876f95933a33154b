using System.Windows.Input;
using LORRAVIA;
using Examine3.IO;

namespace Examine3
{
    /// <summary>
    /// New, Open, Save and Save As of Examine3 projects.
    /// </summary>
    public class Examine3PersistenceCommands : PersistenceCommands
    {
        private int _newCount;
        private RelayCommand _newCommand;

        public Examine3PersistenceCommands(Workspace ws) : base(ws)
        {
        }

        protected override string ProjectFileFilter => "Examine3 files (*." + PersisterConstants.EXAMINE3_ZIP_EXTENSION + ")|*." + PersisterConstants.EXAMINE3_ZIP_EXTENSION;

        protected override bool SaveProject(Project project, string location, bool optimizeForFileSize, out string log)
        {
            (bool saved, string message) = FileIOV2.save_overwrite(location, (Examine3Project)project);
            log = message;
            return saved;
        }

        /// <summary>
        /// A new project with one stage and the default properties, not yet saved to a file.
        /// </summary>
        public ICommand NewCommand => _newCommand ?? (_newCommand = new RelayCommand(p =>
        {
            string name = "Project" + (++_newCount);
            var project = new Examine3Project(name, true, true, new LORRAVIAProgressWindowHandler(), name);
            project.Title = name;
            WorkspaceContext.AddProject(project);
        }));
    }
}

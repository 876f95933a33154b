using System.Windows.Input;
using LORRAVIA;

namespace Rocfall3
{
    /// <summary>
    /// New, Open, Save and Save As of Rocfall3 projects.
    /// </summary>
    public class Rocfall3PersistenceCommands : PersistenceCommands
    {
        private int _newCount;
        private RelayCommand _newCommand;

        public Rocfall3PersistenceCommands(Workspace ws) : base(ws)
        {
        }

        protected override string ProjectFileFilter => "Rocfall3 files (*." + PersisterConstants.ROCFALL3_ZIP_EXTENSION + ")|*." + PersisterConstants.ROCFALL3_ZIP_EXTENSION;

        protected override bool SaveProject(Project project, string location, bool optimizeForFileSize, out string log)
        {
            return Persister.SaveProject((Rocfall3Project)project, location, out log);
        }

        /// <summary>
        /// A new project with one stage and the default properties, not yet saved to a file.
        /// </summary>
        public ICommand NewCommand => _newCommand ?? (_newCommand = new RelayCommand(p =>
        {
            string name = "Project" + (++_newCount);
            var project = new Rocfall3Project(name, true, true, new LORRAVIAProgressWindowHandler(), name);
            project.Title = name;
            WorkspaceContext.AddProject(project);
        }));
    }
}

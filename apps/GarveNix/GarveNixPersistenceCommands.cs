using System.Windows.Input;
using LORRAVIA;

namespace GarveNix
{
    /// <summary>
    /// New, Open, Save and Save As of GarveNix projects.
    /// </summary>
    public class GarveNixPersistenceCommands : PersistenceCommands
    {
        private int _newCount;
        private RelayCommand _newCommand;

        public GarveNixPersistenceCommands(Workspace ws) : base(ws)
        {
        }

        protected override string ProjectFileFilter => "GarveNix files (*." + PersisterConstants.GARVENIX_ZIP_EXTENSION + ")|*." + PersisterConstants.GARVENIX_ZIP_EXTENSION;

        protected override bool SaveProject(Project project, string location, bool optimizeForFileSize, out string log)
        {
            return Persister.SaveProject((GarveNixProject)project, location, out log);
        }

        /// <summary>
        /// A new project with one stage and the default properties, not yet saved to a file.
        /// </summary>
        public ICommand NewCommand => _newCommand ?? (_newCommand = new RelayCommand(p =>
        {
            string name = "Project" + (++_newCount);
            var project = new GarveNixProject(name, true, true, new LORRAVIAProgressWindowHandler(), ((GarveNixWorkspace)WorkspaceContext).DefaultsProvider, name);
            project.Title = name;
            WorkspaceContext.AddProject(project);
        }));
    }
}

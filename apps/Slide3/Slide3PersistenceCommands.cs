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
        private RelayCommand _newCommand;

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
    }
}

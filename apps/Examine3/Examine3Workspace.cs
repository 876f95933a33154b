using System.Windows;
using System.Windows.Input;
using devDept.Eyeshot;
using LORRAVIA;

namespace Examine3
{
    /// <summary>
    /// The open Examine3 projects with their document views, and the command lists of the main window.
    /// </summary>
    public class Examine3Workspace : CAD3DWorkspace
    {
        private readonly ModelAwareToolbarTray _toolbars = new ModelAwareToolbarTray();
        private readonly RotateSettings _rotationDefaults = new RotateSettings();
        private ICommand _meshCommand, _computeCommand;

        public Examine3Workspace(RFCApp app) : base(app)
        {
            _sweep_command_list = new SweepCommands(this);
            _annotationCommandList = new AnnotationCommands(this);
            _primitiveGeometryCommandList = new PrimitiveGeometryCommands(this);
            _geometryCommandList = new Examine3GeometryCommands(this);
            _windowCommandList = new WindowCommands(this);
            persistence_commands = new Examine3PersistenceCommands(this);
        }

        public override ICAD3DProject ActiveCADProject => ActiveProject as ICAD3DProject;

        public override ModelAwareToolbarTray GetMainWindowToolbars() => _toolbars;

        public override MenuItemModelList GetMainWindowMenuItems() => (Application.Current?.MainWindow as IMainWindow3D)?.MenuItemList;

        /// <summary>
        /// Meshes the active project's model in the background (Examine3Mesh.BeginConstructMesh);
        /// the mesh's post-processing then writes the compute file to the temporary folder.
        /// </summary>
        public override ICommand MeshCommand => _meshCommand ?? (_meshCommand = new RelayCommand(
            p => ((Examine3Project)ActiveProject).Examine3ModelGraph.SurfaceMesh.BeginConstructMesh(),
            p => ActiveProject is Examine3Project project && project.ActiveOperation == "Idle"));

        /// <summary>
        /// Saves the active project and copies beside it the compute file the meshing wrote to the
        /// temporary folder (Persister.SaveComputeFromTemp); with none written there yet, writes
        /// it directly (Persister.SaveComputeFile).
        /// </summary>
        public override ICommand ComputeCommand => _computeCommand ?? (_computeCommand = CreateComputeCommand<Examine3Project>((Examine3Project project, string location, out string log) =>
            Persister.SaveComputeFromTemp(project, location, out log) || (log == null && Persister.SaveComputeFile(project, location, out log))));

        protected override void SetRotationSettingsDefaults(RotateSettings value)
        {
            _rotationDefaults.RotationMode = value.RotationMode;
            _rotationDefaults.RotationCenter = value.RotationCenter;
            _rotationDefaults.Speed = value.Speed;
            _rotationDefaults.KeysStep = value.KeysStep;
            _rotationDefaults.ShowCenter = value.ShowCenter;
        }

        protected override void GetRotationSettingsDefaults(RotateSettings value)
        {
            value.RotationMode = _rotationDefaults.RotationMode;
            value.RotationCenter = _rotationDefaults.RotationCenter;
            value.Speed = _rotationDefaults.Speed;
            value.KeysStep = _rotationDefaults.KeysStep;
            value.ShowCenter = _rotationDefaults.ShowCenter;
        }

        /// <summary>
        /// Reads an Examine3 file (archive or legacy); the reader's notices are shown.
        /// </summary>
        protected override Project LoadProject(string location)
        {
            Examine3Project project = Persister.OpenProject(location, new LORRAVIAProgressWindowHandler(), out string log);
            if (!string.IsNullOrEmpty(log))
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, log, project == null ? "Failed to open" : "Opened with notices");
            }
            return project;
        }

        protected override DocumentViewModel CreateDocumentView(Project project)
        {
            return new Examine3DocumentViewModel(this, (Examine3Project)project);
        }
    }
}

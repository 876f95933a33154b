/*
 * Plugs RS3 into the shared 3D workspace. The constructor fills the inherited command-list fields,
 * and the overrides supply the toolbars, the menu, meshing, compute, file loading and a document
 * view for each project. Rotation defaults live in one private RotateSettings: the Set method
 * copies values into it, and the Get method copies them back out. The mesh and compute commands
 * are built on first access and reused after that.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using devDept.Eyeshot;
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// The open RS3 projects with their document views, and the command lists of the main window.
    /// </summary>
    public class RS3Workspace : CAD3DWorkspace
    {
        private readonly ModelAwareToolbarTray _toolbars = new ModelAwareToolbarTray();
        private readonly RotateSettings _rotationDefaults = new RotateSettings();
        /// <summary>
        /// Both stay null until their property is first read. The property then builds the command
        /// once and returns that same instance on every later read.
        /// </summary>
        private ICommand _meshCommand, _computeCommand;

        /// <summary>
        /// Geometry and persistence get the RS3 subclasses; the other lists get the shared classes.
        /// Unlike Rocfall3, RS3 also sets a bolt command list here.
        /// </summary>
        public RS3Workspace(RFCApp app) : base(app)
        {
            _sweep_command_list = new SweepCommands(this);
            _annotationCommandList = new AnnotationCommands(this);
            _primitiveGeometryCommandList = new PrimitiveGeometryCommands(this);
            _geometryCommandList = new RS3GeometryCommands(this);
            _windowCommandList = new WindowCommands(this);
            _boltCommandList = new BoltCommands(this);
            persistence_commands = new RS3PersistenceCommands(this);
        }

        public override ICAD3DProject ActiveCADProject => ActiveProject as ICAD3DProject;

        public override ModelAwareToolbarTray GetMainWindowToolbars() => _toolbars;

        /// <summary>
        /// Returns null when there is no application, no main window, or a main window that is not
        /// an IMainWindow3D, because each step uses ?. or as.
        /// </summary>
        public override MenuItemModelList GetMainWindowMenuItems() => (Application.Current?.MainWindow as IMainWindow3D)?.MenuItemList;

        /// <summary>
        /// Meshes the active project's model in the background (CreateMeshAction with the
        /// project's mesh settings, undoable), once the model has an external; what the meshing
        /// reports is shown when it ends.
        /// </summary>
        public override ICommand MeshCommand => _meshCommand ?? (_meshCommand = new RelayCommand(p =>
        {
            // The cast relies on the can-execute check below, which only passes when the active
            // project is an RS3Project that is idle and already has an external.
            var project = (RS3Project)ActiveProject;
            var action = new CreateMeshAction(project, project.MeshSetting);
            // Runs when the background work completes and reads action.Log at that moment, so it
            // shows what the meshing wrote; an empty log shows nothing.
            EventHandler<RunWorkerCompletedEventArgs> showLog = (sender, args) =>
            {
                if (!string.IsNullOrEmpty(action.Log))
                {
                    MessageBox.Show(Application.Current.MainWindow, action.Log, "Mesh");
                }
            };
            // When DoActionAsync returns false, the user is told at once that the model was not
            // meshed; otherwise only showLog reports, once the work ends.
            if (!project.UndoRedoManager.DoActionAsync(action, project.LongActionHandler, showLog, action.GeomArgs.CancelHandler(), "Mesh the model", true, true))
            {
                MessageBox.Show(Application.Current.MainWindow, "The model was not meshed.", "Mesh");
            }
        }, p => ActiveProject is RS3Project project && project.ActiveOperation == "Idle" && project.GeomGraph.External != null));

        /// <summary>
        /// Saves the active project and writes its compute file (Persister.SaveComputeFile).
        /// </summary>
        public override ICommand ComputeCommand => _computeCommand ?? (_computeCommand = CreateComputeCommand<RS3Project>(Persister.SaveComputeFile));

        /// <summary>
        /// Copies the five properties into the private instance rather than storing value itself,
        /// so the stored object is never the caller's object.
        /// </summary>
        protected override void SetRotationSettingsDefaults(RotateSettings value)
        {
            _rotationDefaults.RotationMode = value.RotationMode;
            _rotationDefaults.RotationCenter = value.RotationCenter;
            _rotationDefaults.Speed = value.Speed;
            _rotationDefaults.KeysStep = value.KeysStep;
            _rotationDefaults.ShowCenter = value.ShowCenter;
        }

        /// <summary>
        /// The reverse copy fills the caller's object from the stored defaults, so a property added
        /// here must also be added to the Set method.
        /// </summary>
        protected override void GetRotationSettingsDefaults(RotateSettings value)
        {
            value.RotationMode = _rotationDefaults.RotationMode;
            value.RotationCenter = _rotationDefaults.RotationCenter;
            value.Speed = _rotationDefaults.Speed;
            value.KeysStep = _rotationDefaults.KeysStep;
            value.ShowCenter = _rotationDefaults.ShowCenter;
        }

        /// <summary>
        /// Reads an RS3 file (archive or legacy); the reader's notices are shown.
        /// </summary>
        protected override Project LoadProject(string location)
        {
            // project is null when the read fails. The message title then reads "Failed to open",
            // and that null is returned to the caller.
            RS3Project project = Persister.OpenProject(location, new LORRAVIAProgressWindowHandler(), out string log);
            if (!string.IsNullOrEmpty(log))
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, log, project == null ? "Failed to open" : "Opened with notices");
            }
            return project;
        }

        protected override DocumentViewModel CreateDocumentView(Project project)
        {
            // The cast throws InvalidCastException if the project passed in is not an RS3Project.
            return new RS3DocumentViewModel(this, (RS3Project)project);
        }
    }
}

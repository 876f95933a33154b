/*
 * Runs the GarveNix workspace: it builds the command lists the main window binds to, creates a
 * defaults reader over the app's defaults directory, and opens and shows projects.
 * GarveNixPersistenceCommands reads DefaultsProvider when New runs, and LoadProject passes it to
 * Persister.OpenProject, so new and opened projects both get the saved defaults. Rotation defaults
 * live in a private RotateSettings that is copied into and out of.
 */
using System.Windows;
using devDept.Eyeshot;
using LORRAVIA;

namespace GarveNix
{
    /// <summary>
    /// The open GarveNix projects with their document views, and the command lists of the main window.
    /// </summary>
    public class GarveNixWorkspace : CAD3DWorkspace
    {
        private readonly ModelAwareToolbarTray _toolbars = new ModelAwareToolbarTray();
        /// <summary>
        /// Set copies the five rotation fields into this private instance and Get copies them back
        /// onto the caller's object, so no caller's instance is ever kept or shared.
        /// </summary>
        private readonly RotateSettings _rotationDefaults = new RotateSettings();

        public GarveNixWorkspace(RFCApp app) : base(app)
        {
            _sweep_command_list = new SweepCommands(this);
            _annotationCommandList = new AnnotationCommands(this);
            _primitiveGeometryCommandList = new PrimitiveGeometryCommands(this);
            _geometryCommandList = new GarveNixGeometryCommands(this);
            _windowCommandList = new WindowCommands(this);
            _boltCommandList = new BoltCommands(this);
            persistence_commands = new GarveNixPersistenceCommands(this);
            // New reads this property at execution time, by casting WorkspaceContext, so it only
            // needs to be set before any command runs.
            DefaultsProvider = new DefaultsFileIO(app.get_app_string(eRFC_AppStrings.DEFAULTS_DIRECTORY_NAME));
        }

        /// <summary>
        /// Reads the project settings the user saved as defaults into new and opened projects.
        /// </summary>
        public IDefaultsIO DefaultsProvider { get; }

        public override ICAD3DProject ActiveCADProject => ActiveProject as ICAD3DProject;

        public override ModelAwareToolbarTray GetMainWindowToolbars() => _toolbars;

        /// <summary>
        /// Yields null when there is no application, or when the main window does not implement
        /// IMainWindow3D.
        /// </summary>
        public override MenuItemModelList GetMainWindowMenuItems() => (Application.Current?.MainWindow as IMainWindow3D)?.MenuItemList;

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
        /// Reads a GarveNix file; the reader's notices are shown.
        /// </summary>
        protected override Project LoadProject(string location)
        {
            GarveNixProject project = Persister.OpenProject(location, new LORRAVIAProgressWindowHandler(), DefaultsProvider, out string log);
            // A null or empty log shows no dialog; when the open fails, the caption says so and
            // null is returned.
            if (!string.IsNullOrEmpty(log))
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, log, project == null ? "Failed to open" : "Opened with notices");
            }
            return project;
        }

        protected override DocumentViewModel CreateDocumentView(Project project)
        {
            // The cast throws InvalidCastException for any project that is not a GarveNixProject.
            return new GarveNixDocumentViewModel(this, (GarveNixProject)project);
        }
    }
}

/*
 * Plugs Rocfall3 into the shared 3D workspace. The constructor fills the inherited command-list
 * fields, with Rocfall3 subclasses for geometry and persistence, and the overrides supply
 * toolbars, the menu, file loading through Persister.OpenProject and a document view for each
 * project. This workspace sets no bolt list and no mesh or compute command.
 */
using System.Windows;
using devDept.Eyeshot;
using LORRAVIA;

namespace Rocfall3
{
    /// <summary>
    /// The open Rocfall3 projects with their document views, and the command lists of the main window.
    /// </summary>
    public class Rocfall3Workspace : CAD3DWorkspace
    {
        private readonly ModelAwareToolbarTray _toolbars = new ModelAwareToolbarTray();
        private readonly RotateSettings _rotationDefaults = new RotateSettings();

        public Rocfall3Workspace(RFCApp app) : base(app)
        {
            _sweep_command_list = new SweepCommands(this);
            _annotationCommandList = new AnnotationCommands(this);
            _primitiveGeometryCommandList = new PrimitiveGeometryCommands(this);
            _geometryCommandList = new Rocfall3GeometryCommands(this);
            _windowCommandList = new WindowCommands(this);
            persistence_commands = new Rocfall3PersistenceCommands(this);
        }

        public override ICAD3DProject ActiveCADProject => ActiveProject as ICAD3DProject;

        public override ModelAwareToolbarTray GetMainWindowToolbars() => _toolbars;

        public override MenuItemModelList GetMainWindowMenuItems() => (Application.Current?.MainWindow as IMainWindow3D)?.MenuItemList;

        /// <summary>
        /// Copies the five properties into the private instance instead of keeping value, so the
        /// stored object stays separate from the caller's.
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
        /// The reverse copy; a property added to one of these two methods must be added to the
        /// other.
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
        /// Reads a Rocfall3 file; the reader's notices are shown.
        /// </summary>
        protected override Project LoadProject(string location)
        {
            // A null project means the read failed: the title becomes "Failed to open" and null is
            // returned.
            Rocfall3Project project = Persister.OpenProject(location, new LORRAVIAProgressWindowHandler(), out string log);
            if (!string.IsNullOrEmpty(log))
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, log, project == null ? "Failed to open" : "Opened with notices");
            }
            return project;
        }

        protected override DocumentViewModel CreateDocumentView(Project project)
        {
            // The cast throws InvalidCastException for any project that is not a Rocfall3Project.
            return new Rocfall3DocumentViewModel(this, (Rocfall3Project)project);
        }
    }
}

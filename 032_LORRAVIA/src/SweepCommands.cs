using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    /// <summary>
    /// The commands of sweeping geometry along a path.
    /// </summary>
    public class SweepCommands : CommandList
    {
        private readonly SweepWindowCollection _sweepWindows = new SweepWindowCollection();
        private RelayCommand _sweepGeomCommand;

        public SweepCommands(Workspace ws) : base(ws)
        {
        }

        /// <summary>
        /// Sweeps a profile (a curve or open surface of the active project) along a path (a curve)
        /// with the project's sweep window, previewing the sweep while the window is open; OK adds
        /// the sweep through the undo manager (SweepGeomAction). Enabled while the project is idle
        /// and holds a curve.
        /// </summary>
        public ICommand SweepGeomCommand
        {
            get { return _sweepGeomCommand ?? (_sweepGeomCommand = new RelayCommand(OnSweepGeom, CanSweepGeom)); }
        }

        private bool CanSweepGeom(object parameter)
        {
            return GetCommandParameterActiveObject(true, parameter, out CADDocumentViewModel view)
                && view.Proj.ActiveOperation == "Idle" && !view.CADProj.GeomGraph.GeometryNodesCurves.IsEmpty;
        }

        /// <summary>
        /// The profile options are the curves and open surfaces the window takes, the path options
        /// the curves; a selected node is chosen first, the path differing from the profile.
        /// </summary>
        private void OnSweepGeom(object parameter)
        {
            GetCommandParameterActiveObject(false, parameter, out CADDocumentViewModel view);
            Project proj = view.Proj;
            CAD3DGraph geom_graph = view.CADProj.GeomGraph;
            var paths = new ObservableCollection<GeometryNode>(geom_graph.GeometryNodesCurves.Cast<GeometryNode>().Where(gn => !(gn is BoundaryApplicationGeometryNode) && gn.CleanEntity is ICurve));
            var profiles = new ObservableCollection<GeometryNode>(paths.Concat(geom_graph.GeometryNodesSurfaces.Cast<GeometryNode>().Where(gn => !(gn is BoundaryApplicationGeometryNode))));
            GeometryNode profile = profiles.FirstOrDefault(gn => gn.IsSelected) ?? profiles.FirstOrDefault();
            GeometryNode path = paths.FirstOrDefault(gn => gn != profile && gn.IsSelected) ?? paths.FirstOrDefault(gn => gn != profile);
            if (path == null)
            {
                MessageBox.Show("You need a profile curve or surface and a path curve for sweeping.");
                return;
            }

            proj.ActiveOperation = "Sweep";
            SweepWindow sweepWin = _sweepWindows.AddWindow(proj);
            WorkspaceContext.AddModelessWindow(proj, sweepWin);
            sweepWin.ProfileOptions = profiles;
            sweepWin.PathOptions = paths;
            sweepWin.SelectedProfile = profile;
            sweepWin.SelectedPath = path;

            geom_graph.TemporaryGeom.SetPreview(sweepWin.Preview, true, true, null, false, null);
            sweepWin.DataChanged += (sender, args) =>
            {
                geom_graph.TemporaryGeom.SetPreview(sweepWin.Preview, false, true, null, false, null);
            };
            sweepWin.Closing += (sender, args) =>
            {
                geom_graph.TemporaryGeom.EndPreview();
                _sweepWindows.RemoveWindow(proj);
                if (sweepWin.ModelessResult)
                {
                    var action = new SweepGeomAction(geom_graph, sweepWin.SelectedProfile, sweepWin.SelectedPath,
                        sweepWin.IsCloseVolume, sweepWin.IsReversePath, sweepWin.ProfilePosition,
                        sweepWin.ProfileNormal, sweepWin.ProfileRollAngleRadians);
                    if (!proj.UndoRedoManager.DoAction(action))
                    {
                        MessageBox.Show("Error sweeping.\n\n" + action.Log);
                    }
                }
                proj.ActiveOperation = "";
            };

            sweepWin.Show();
        }
    }
}

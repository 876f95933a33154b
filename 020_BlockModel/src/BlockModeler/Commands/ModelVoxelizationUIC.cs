/*
 * Command that turns the external volume of the geometry graph into block model functions through
 * a dialog. It gathers the vertices of every mesh among the external volume's leaves, finds their
 * bounding box, and derives two voxel size settings from it: one by count per axis and one by
 * length per axis. It then builds a voxelizer and previewer for those leaves and shows the dialog
 * while the project is marked busy. If the dialog is accepted, the cached or newly generated
 * result is applied as one undoable action. The project is set back to idle when the dialog closes
 * and again on cleanup.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using devDept.Eyeshot.Entities;
using LORRAVIA;
using LORRAVIA.GenericViewModel;
using static LORRAVIA.UICommandList;
using devDept.Geometry;
using BlockModel;
using BlockModeler.ViewModel;
using EyeshotExtensions;

namespace BlockModeler.Commands
{
    public class ModelVoxelizationUIC : ShowOnIdleUIC
    {
        public ModelVoxelizationUIC(Workspace workspace, string name) : base(workspace, name, -1) { }

        public override bool CanExecute(object parameter)
        {
            // The command is available only when the geometry graph has an external volume.
            return GeomGraph?.External != null && base.CanExecute(parameter);
        }

        public override void Execute(object parameter)
        {
            var proj = (base.CADView?.ProjectViewContext as CADProjectViewContext);

            // Get the leaves of the external volume
            var leaves = GeomGraph.getExternalVolumeLeaves();

            (double x, double y, double z) min = default, max = default;
            GeometryToBlockModelConverter.DetermineOrientedBoundingBox(
                // The points come from all the leaves
                leaves.Select(gn => gn.CleanEntity)
                // Select only the solid entities in it
                .OfType<Mesh>()
                // Grab all their vertices
                .SelectMany(mesh => mesh.Vertices),
                0,
                out _, out _, out _, out min, out max
            );

            // Now we set up the voxel sizes
            var minVoxels = new ImmutableXYZ<int>(1, 1, 1);
            // Voxel counts per axis are limited to 1 through 500, with 20 as the default.
            var maxVoxels = new ImmutableXYZ<int>(500, 500, 500);

            var defaultVoxels = new MutableXYZ<int>(20, 20, 20);

            var voxelSizeDivision = new DivisionBasedVoxelSize(defaultVoxels, minVoxels, maxVoxels);

            // The extent of the bounding box on each axis.
            var blockSizeDefault = new ImmutableXYZ<double>(
                max.x - min.x,
                max.y - min.y,
                max.z - min.z);

            // The smallest voxel length is the extent split into the maximum count, e.g. an extent
            // of 100 gives 0.2.
            var voxelSizeAbsoluteMin = new ImmutableXYZ<double>(
                blockSizeDefault.X / maxVoxels.X,
                blockSizeDefault.Y / maxVoxels.Y,
                blockSizeDefault.Z / maxVoxels.Z);
            // The default length equals 20 of the smallest voxels, i.e. extent / 25, so an extent
            // of 100 gives 4, the same as the 20-voxel count default.
            var defaultLength = new MutableXYZ<double>(
                voxelSizeAbsoluteMin.X * defaultVoxels.X,
                voxelSizeAbsoluteMin.Y * defaultVoxels.Y,
                voxelSizeAbsoluteMin.Z * defaultVoxels.Z);

            var voxelSizeLength = new LengthBasedVoxelSize(defaultLength, voxelSizeAbsoluteMin, blockSizeDefault);

            var voxelizer = BlockModel.GeometryNodeVoxelizer.Create(leaves);

            var voxelization_previewer = new GeometryNodeVoxelizationPreviewer(
                voxelizer,
                leaves,
                (proj as StagedProjectViewContext)?.CurrentStage
                );

            // Construct the dialog
            var viewModel = new VoxelizeModelViewModel(base.ICADProj.Units, voxelization_previewer, voxelSizeDivision, voxelSizeLength, true);

            // The project stays busy while the dialog is open; both Closing and OnCleanup below
            // return it to idle.
            SetProjectToBusy(Proj, "Voxelize Model");

            viewModel.Closing += (_, _) =>
            {
                if (viewModel.DialogResult)
                {
                    // A result already computed for the preview is reused; otherwise the voxelized
                    // geometries are generated now.
                    var functions = viewModel.CachedResultOfVoxelization ?? voxelization_previewer.GenerateAndColourVoxelizedGeometries();
                    var action = new global::BlockModel.VoxelizeExternalAction(GeomGraph, functions);
                    // If the undo system does not perform the action, its log is shown to the
                    // user.
                    var did_action = UndoRedo.DoAction(action);
                    if (!did_action)
                    {
                        MessageBox.Show(action.Log);
                    }
                }
                SetProjectToIdle(Proj);
            };

            viewModel.OnCleanup += (_, _) => SetProjectToIdle(Proj);

            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(viewModel, true, false, null);
        }
    }
}

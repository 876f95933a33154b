/*
 * Crops external pieces with one selected closed mesh. Execute stores the selected node and the
 * user's keep-outside choice in fields, and the action factory passed to RunPartitionExternal
 * reads those fields to build CropExternalAction, so they must be set before the run starts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EntityOperators;

namespace LORRAVIA
{
    public class CropExternalUIC : GeometryCommands.PartitionExternalUIC, ICommandLineUIC
    {
        GeometryNode _cropper = null;
        bool _keep_pieces_outside_external = false;
        public CropExternalUIC(Workspace context) : base(context, "Crop External Pieces")
        {

        }



        public override bool CanExecute(object parameter)
        {
            // Exactly one distinct selected node is required; Execute takes it as the cropper.
            return UID2GN.Count == 1 && base.CanExecute(parameter);
        }

        public override void Execute(object parameter)
        {
            _cropper = UID2GN.Values.First();
            // Returns without a message when MeshUtility.IsClosed rejects the triangles of the
            // cropper's entity taken as a Mesh.
            if (!MeshUtility.IsClosed((_cropper.CleanEntity as devDept.Eyeshot.Entities.Mesh)?.Triangles))
            {
                return;
            }
            MessageBoxResult res = MessageBox.Show("Do you want to keep the parts outside of External?", "Cropping External", MessageBoxButton.YesNoCancel);
            if (res == MessageBoxResult.Cancel)
                return;
            // Yes sets the flag and No clears it; Cancel has already returned, before the project
            // was marked busy.
            _keep_pieces_outside_external = (res == MessageBoxResult.Yes);

            Project proj = SetProjectToBusy(Proj);
            if (!GeometryCommands.PartitionExternalUIC.RunPartitionExternal(ICADProj, action, complete(), this.CommandName))
            {
                SetProjectToIdle(proj);
            }
        }
        protected PartitionExternalAction action(IEnumerable<IGraphGeometryNode> inactv_exps = null, IEnumerable<IGraphGeometryNode> inactv_spls = null)
        {
            return new CropExternalAction(_cropper, _keep_pieces_outside_external, GeomGraph);
        }
    }
}
